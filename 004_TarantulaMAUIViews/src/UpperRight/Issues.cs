/*
 * Turns a finished or running crawl into a table of issue rows, each with a label, a category, a
 * priority, an affected count and that count's share of all links. GetAllSectionData takes fresh
 * snapshots from Controller.Spider, counts links, pages and images that match each check, then
 * empties SectionData and refills it through AddSections, which drops rows whose count is zero. It
 * runs once in OnInitialized and again on every tick of the shared upper-right timer.
 * BuildRenderTree and RenderIssueRow draw the queue filtered by the selected category, and
 * ExportCSV writes the same filtered rows to a file. A row click or an arrow key goes through
 * SelectFilter, which sends a JSON filter to the parent through SelectedData.
 */
using Page = TarantulaDb.PageManager.Page;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System.Timers;
using Invoke=Tarantula_MAUI.Models.Invoke;
using System.Text;
using Tarantula_MAUI.Views.Components;
using System.Collections.Concurrent;
using static TarantulaDb.LinkHeaderManager;
using static TarantulaDb.LinkManager;
using static TarantulaDb.PageImageManager;
using static TarantulaDb.PageManager;
using CommunityToolkit.Maui.Storage;

namespace Tarantula_MAUI.Views.UpperRight
{
    public class Issues : BaseComponent
    {
        /// <summary>
        /// Taken by AddSections, GetCategoryCount, GetImages, the per-item counting loops in
        /// GetAllSectionData and SelectFilter, so those blocks never interleave with one another
        /// across the timer thread and the UI.
        /// </summary>
        private readonly object locker = new object();
        private string SelectedRow = string.Empty;
        /// <summary>
        /// -1 means no row has been chosen yet. From -1, ArrowDown moves to the first row, or to
        /// the first row of the chosen category; ArrowUp does nothing until the index is above 0.
        /// </summary>
        private int SelectedRowIndex = -1;
        /// <summary>
        /// Starts at Total, which shows the rows of all three real categories. The category buttons
        /// change it through SetSelectedCategory.
        /// </summary>
        private Category SelectedCategory = Category.Total;
        /// <summary>
        /// Set only by SelectItem.
        /// </summary>
        private RightPanelData SelectedItem;

        /// <summary>
        /// Filled by the element reference capture when the table is drawn, and passed to
        /// RemoveSelectedClassFromAllRows in SelectFilter. The table is drawn only when SectionData
        /// has rows, so until then this holds its default value.
        /// </summary>
        ElementReference IssuesTableRef;

        /// <summary>
        /// Rows in display order. The order of the AddSections calls decides the order in which
        /// rows are drawn, exported and numbered for SelectedRowIndex. A parent may bind this
        /// queue, but every refresh clears and refills it.
        /// </summary>
        [Parameter]
        public ConcurrentQueue<RightPanelData> SectionData { get; set; } = new();
        /// <summary>
        /// Rows already queued by AddSections. RightPanelData declares no equality of its own, so
        /// Contains compares by reference, and every refresh passes newly created instances.
        /// </summary>
        public HashSet<RightPanelData> AddedSectionData { get; set; } = new();
        /// <summary>
        /// Type text of the row last picked in SelectFilter. RenderIssueRow gives the "selected"
        /// class to rows whose Type equals it.
        /// </summary>
        public string SectionValType { get; set; } = string.Empty;
        /// <summary>
        /// Section of a row. SelectFilter turns it into the section name and the response-code
        /// filter it sends to the parent. Values that its switch does not list fall back to their
        /// own lowercased name.
        /// </summary>
        public enum Sections
        {
            Internal=1,
            External=2,
            SecurityData=3,
            ResponseCodeData=4,
            ResponseCodeDataInternal=5,
            ResponseCodeDataExternal=6,
            ULR=7,
            PageTitles=8,
            MetaDescriptions=9,
            MetaKeywords=10,
            Headings=11,
            HeadingsData=12,
            ContentData=13,
            ImageData=14,
            Canonicals=15,
            PaginationData=16,
            Directives=17,
            HrefLangs=18,
            JavaScriptData=19,
            HtmlAMP=20,
            StructuredData=21,
            SiteMapsData=22,
            SpeedData=23,
            CustomSearchData=24,
            AnalyticsData=25,
            SearchConsoleData=26,
        }

        /// <summary>
        /// Issues, Warnings and Opportunity are the kinds given to rows. Total is never passed to
        /// AddSections in this class; it only acts as the filter that shows all three kinds.
        /// </summary>
        public enum Category
{
    Issues = 1,
    Warnings = 2,
    Opportunity = 3,
    Total=4
}

  /// <summary>
  /// Shown by name, with an icon, in the table and by name in the CSV. No code in this class sorts
  /// by these numbers, so their order has no effect.
  /// </summary>
  public enum Priority
{
    High = 1,
    Low = 2,
    Medium=3
}

        [Parameter]
        public string SelectedType { get; set; }
        [Parameter]
        public EventCallback<string> SelectedData { get; set; }
        /// <summary>
        /// Raised by SelectItem with the chosen row's Type.
        /// </summary>
        public EventCallback<string> SelectedTypeChanged { get; set; }
        [Inject]
        private CommunityToolkit.Maui.Storage.IFileSaver FileSave { get; set; }
        [Inject]
        private Invoke InvokeService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private Invoke Invoke { get; set; }
        /// <summary>
        /// These four lists are snapshots that the Get* methods replace at the start of each
        /// GetAllSectionData run. They are reassigned, not changed in place, so a loop over an
        /// earlier list is not affected.
        /// </summary>
        public List<Link> Links { get; set; } = new List<TarantulaDb.LinkManager.Link>();
        public List<Page> Pages { get; set; } = new List<TarantulaDb.PageManager.Page>();
        public List<Spider.Site.PageInfo> PageInfos { get; set; } = new List<Spider.Site.PageInfo>();
        public List<PageImage> Images { get; set; } = new List<PageImage>();
        /// <summary>
        /// Titles keyed by link Id. Each value is the deserialized Title dictionary, merged across
        /// refreshes by GetPageTitles and flattened for the duplicate-title count.
        /// </summary>
        private ConcurrentDictionary<int, Dictionary<string, string>> PageTitlesList { get; set; } = new();
        /// <summary>
        /// Meta descriptions keyed by link Id, merged in the same way by GetMetaDescription. It is
        /// read only by the three meta description length counts.
        /// </summary>
        private ConcurrentDictionary<int, Dictionary<string, string>> MetaDescriptionList { get; set; } = new();

        /// <summary>
        /// One table row. PercentageAndCount holds the affected count as Key and its whole-percent
        /// share of TotalLinksCount as Value. Type holds the translated label, which SelectFilter
        /// also uses to find the row's position.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public KeyValuePair<int, double> PercentageAndCount { get; set; }
            public Category category { get; set; }
            public Sections Sections { get; set; }
            public Priority Priority { get; set; }
        }

        /// <summary>
        /// Hooks Timer_Elapsed to the timer shared by the upper-right area. It then builds the rows
        /// once, so the first render does not have to wait for a tick.
        /// </summary>
        protected override void OnInitialized()
        {
            Globals.ConnectTimer(new System.Timers.ElapsedEventHandler(Timer_Elapsed), Globals.Areas.UpperRight);
            GetAllSectionData();
        }

        /// <summary>
        /// Resizing is requested only on the first render, with the same id that BuildRenderTree
        /// gives the table. The table exists at that moment only if SectionData already had rows.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await InvokeService.MakeTableResize("UR-Issues");
            }
        }

        /// <summary>
        /// Stores the row and raises SelectedTypeChanged with its Type text.
        /// </summary>
        private async void SelectItem(RightPanelData item)
        {
            SelectedItem = item;
            await SelectedTypeChanged.InvokeAsync(SelectedItem.Type);
        }

        /// <summary>
        /// The buttons call this through an EventCallback, so Blazor re-renders afterwards, and the
        /// rows, button highlight and counts follow the new category.
        /// </summary>
        private void SetSelectedCategory(Category category)
        {
            SelectedCategory = category;
        }

        /// <summary>
        /// Gives the count shown on each category button. Total counts rows of the three real kinds
        /// with a count above zero, so it equals the sum of the other three buttons: 3 Issues, 5
        /// Warnings and 2 Opportunity rows show Total 10.
        /// </summary>
        private int GetCategoryCount(Category category)
        {
            lock (locker)
            {
                if (category == Category.Total)
                {
                    return SectionData.Count(data => data.PercentageAndCount.Key > 0 && (data.category == Category.Issues || data.category == Category.Warnings || data.category == Category.Opportunity));
                }

                return SectionData.Count(data => data.category == category && data.PercentageAndCount.Key > 0);
            }
        }
        /// <summary>
        /// Copies the crawl's link values into a list so that the counting loop does not walk the
        /// live collection. With no spider the list is empty, and every link-based count stays 0.
        /// </summary>
        private void GetLinks()
        {
            Links = Controller.Spider != null ? Controller.Spider.Links.Values.ToList() : new List<Link>();
        }
        /// <summary>
        /// Snapshot used by the loop that counts mixed content, protocol-relative links and forms.
        /// It is empty without a spider.
        /// </summary>
        private void GetPages()
        {
            Pages = Controller.Spider != null ? Controller.Spider.Pages.Values.ToList() : new List<Page>();
        }
        /// <summary>
        /// Snapshot walked by the loop that counts headers, titles, meta tags, headings, canonicals
        /// and AMP. It is empty without a spider.
        /// </summary>
        private void GetPageInfos()
        {
            PageInfos = Controller.Spider != null ? Controller.Spider.PageInfos.Values.ToList() : new List<Spider.Site.PageInfo>();
        }
        /// <summary>
        /// Flattens every page's image list into one list under the lock. The fallback branch of
        /// the image counts reads this list when the LINQ image block throws.
        /// </summary>
        private void GetImages()
        {

            lock (locker)
            {
                Images = Controller.Spider != null
? Controller.Spider.PageImages.SelectMany(kv => kv.Value).ToList()
: new List<PageImage>();

            }

        }
        /// <summary>
        /// Builds PageTitlesList from each page's serialized Title. A null or empty Title gives an
        /// empty dictionary, and a null result from deserializing is replaced by one as well.
        /// </summary>
        private void GetPageTitles()
        {
            if (Controller.Spider != null && Controller.Spider.PageInfos != null)
            {
                // ToList snapshots PageInfos while crawling continues. AddOrUpdate merges new keys
                // into an existing dictionary, so keys seen earlier are never removed.
                // GetMetaDescription follows the same rule.
                foreach (var pageInfo in Controller.Spider.PageInfos.ToList())
                {
                    // Keyed by the link's Id, the same key that the duplicate-title lookup matches
                    // against PageInfos.
                    int Key = pageInfo.Key.Id;
                    var TitlesListData = !string.IsNullOrEmpty(pageInfo.Value.Page.Title)
                        ? Globals.DeserializeToDictionary(pageInfo.Value.Page.Title) ?? new()
                        : new();

                    // For a new key, the freshly built dictionary is stored as it is. For a known
                    // key, its entries are copied onto the stored dictionary, replacing values
                    // under the same keys.
                    PageTitlesList.AddOrUpdate(Key, TitlesListData, (key, oldValue) =>
                    {
                        foreach (var kvp in TitlesListData)
                        {
                            oldValue[kvp.Key] = kvp.Value;
                        }
                        return oldValue;
                    });
                }
            }
        }
        /// <summary>
        /// Does the same work as GetPageTitles, but reads each page's MetaDescription into
        /// MetaDescriptionList.
        /// </summary>
        private void GetMetaDescription()
        {
            if (Controller.Spider != null && Controller.Spider.PageInfos != null)
            {
                foreach (var pageInfo in Controller.Spider.PageInfos.ToList())
                {
                    // Keyed by the link's Id, which the meta length filters look up with
                    // ContainsKey.
                    int Key = pageInfo.Key.Id;
                    var MetaDescriptionListData = !string.IsNullOrEmpty(pageInfo.Value.Page.MetaDescription)
                  ? Globals.DeserializeToDictionary(pageInfo.Value.Page.MetaDescription) ?? new()
                  : new();

                    MetaDescriptionList.AddOrUpdate(Key, MetaDescriptionListData, (key, oldValue) =>
                    {
                        foreach (var kvp in MetaDescriptionListData)
                        {
                            oldValue[kvp.Key] = kvp.Value;
                        }
                        return oldValue;
                    });
                }
            }
        }
        /// <summary>
        /// Recomputes every count and rebuilds SectionData. The Get* calls must run first, because
        /// the counts read the lists and dictionaries they fill. Several counts still read
        /// Controller.Spider directly. A block wrapped in try that throws stops at that point and
        /// logs, so counts it had not yet assigned stay 0; the image block has a per-image fallback
        /// instead.
        /// </summary>
        private void GetAllSectionData()
        {
            GetLinks();
            GetPages();
            GetPageInfos();
            GetImages();
            GetPageTitles();
            GetMetaDescription();
            // Every row object here starts empty. GetData later sets its Type and count, so only
            // the arguments passed with it to AddSections decide what row it becomes.
            RightPanelData internalDataReturn = new RightPanelData();
            RightPanelData externalDataReturn = new RightPanelData();
            RightPanelData opensInNewTalbDataReturn = new RightPanelData();
            RightPanelData insecureUrlDataReturn = new RightPanelData();
            RightPanelData formHttpsDataReturn = new RightPanelData();
            RightPanelData protocolRelativeResourceLinksDataReturn = new RightPanelData();
            RightPanelData missingHstsHeaderDataReturn = new RightPanelData();
            RightPanelData missingContentSecurityPolicyHeaderDataReturn = new RightPanelData();
            RightPanelData missingMissingXContentTypeOptionsHeaderDataReturn = new RightPanelData();
            RightPanelData missingMissingXFrameOptionsHeaderDataReturn = new RightPanelData();
            // Counters for the security rows. Each counter is shown under the term key it is
            // paired with in the AddSections calls at the end.
            int opensInNewTab = 0;
            int insecureUrl = 0;
            int opensInNewTalbLink = 0;
            int mixedContent = 0;
            int formHttpsCount = 0;
            int protocolRelativeResourceLinks = 0;
            int missingHstsHeader = 0;
            int missingContentSecurityPolicyHeader = 0;
            int missingMissingXContentTypeOptionsHeader = 0;
            int missingMissingXFrameOptionsHeader = 0;


            RightPanelData blockedByRobotsDataReturn = new RightPanelData();
            RightPanelData noResponseDataReturn = new RightPanelData();
            RightPanelData redirection3xXDataReturn = new RightPanelData();
            RightPanelData clientErrorDataReturn = new RightPanelData();
            RightPanelData serverErrorDataReturn = new RightPanelData();         

            RightPanelData urlNonAscciiDataReturn = new RightPanelData();
            RightPanelData urlUnderscizebollsDataReturn = new RightPanelData();
            RightPanelData urlUppercaseDataReturn = new RightPanelData();
            RightPanelData urlSlashesDataReturn = new RightPanelData();
            RightPanelData urlSpaceDataReturn = new RightPanelData();
            RightPanelData urlParametersDataReturn = new RightPanelData();
            RightPanelData urlRepetutivePathDataReturn = new RightPanelData();
            RightPanelData urlLenghtOver115DataReturn = new RightPanelData();

            RightPanelData titlesMissingDataReturn = new RightPanelData();
            RightPanelData duplicateTitlesDataReturn = new RightPanelData();
            RightPanelData overh60CharactersDataReturn = new RightPanelData();
            RightPanelData below30CharactersDataReturn = new RightPanelData();
            RightPanelData below200PixelsDataReturn = new RightPanelData();
            RightPanelData sameAsH1DataReturn = new RightPanelData();
            RightPanelData multipleDataReturn = new RightPanelData();
            RightPanelData outsideHeadDataReturn = new RightPanelData();

            RightPanelData metaDescriptionMissingDataReturn = new RightPanelData();
            RightPanelData over155CharactersDataReturn = new RightPanelData();
            RightPanelData below70CharactersDataReturn = new RightPanelData();
            RightPanelData over985PixelsDataReturn = new RightPanelData();
            RightPanelData multipleMetaDataReturn = new RightPanelData();
            RightPanelData outsideMetaHeadDataReturn = new RightPanelData();

            RightPanelData metaKeywordsMissingDataReturn = new RightPanelData();
            RightPanelData multipleMetaKeywordsMissingDataReturn = new RightPanelData();

            RightPanelData headingMissingDataReturn = new RightPanelData();
            RightPanelData headingMultipleDataReturn = new RightPanelData();
            RightPanelData headingMissing1AboveSubHeadingsReturn = new RightPanelData();

            RightPanelData exactDuplicatesDataReturn = new RightPanelData();
            RightPanelData lowContentReturn = new RightPanelData();
            RightPanelData soft404DataReturn = new RightPanelData();
            RightPanelData difficultDataReturn = new RightPanelData();
            RightPanelData veryDifficultDataReturn = new RightPanelData();

            RightPanelData ImageOver100kbDataReturn = new RightPanelData();
            RightPanelData missAltTextDataReturn = new RightPanelData();
            RightPanelData missAltDataReturn = new RightPanelData();
            RightPanelData over100DataReturn = new RightPanelData();
            RightPanelData missSizeDataReturn = new RightPanelData();

            RightPanelData canonicalRefferencingDataReturn = new RightPanelData();
            RightPanelData canonicalizedDataReturn = new RightPanelData();
            RightPanelData missingCanonicalDataReturn = new RightPanelData();
            RightPanelData multipleCanonicalsReturn = new RightPanelData();
            RightPanelData multipleConflictingCanonicalsReturn = new RightPanelData();
            RightPanelData relativeCanonicalDataReturn = new RightPanelData();

            RightPanelData paginationDataReturn = new RightPanelData();
            RightPanelData paginationUrlInAnchorTagDataReturn = new RightPanelData();
            RightPanelData paginationNonFistPageOneDataReturn = new RightPanelData();
            RightPanelData paginationOrphanedDataReturn = new RightPanelData();
            RightPanelData paginationNon200DataReturn = new RightPanelData();

            RightPanelData hrefLang200DataReturn = new RightPanelData();
            RightPanelData hrefLangMulitpleEntriesDataReturn = new RightPanelData();
            RightPanelData hrefLangMissngSelfReferenceDataReturn = new RightPanelData();
            RightPanelData hrefLangNotUsingCanonicalDataReturn = new RightPanelData();
            RightPanelData hrefLangMissingXDefaultDataReturn = new RightPanelData();
            RightPanelData hrefMissingDataReturn = new RightPanelData();
            // Counters for the response-code, URL, title, meta, heading, content, image,
            // canonical, pagination and hreflang rows. Each one starts at 0, and 0 means its row
            // is left out.
            int blockedByRobotsCount = 0;
            int noResponseCount = 0;
            int redirection3xXCount = 0;
            int clientErrorCount = 0;
            int serverErrorCount = 0;

            int urlNonAscciiCount = 0;
            int urlUnderscizebollsCount = 0;
            int urlUppercaseCount = 0;
            int urlSlashesCount = 0;
            int urlSpaceCount = 0;
            int urlParametersCount = 0;
            int urlRepetutivePathCount = 0;
            int urlLenghtOver115Count = 0;
            int titlesMissingCount = 0;
            int titlesDuplicateCount = 0;
            int titlesOver60CharactersCount = 0;
            int titlesBelow30CharactersCount = 0;
            int titlesBelow200PixelsCount = 0;
            int titlesSameAsH1Count = 0;
            int titlesMultipleCount = 0;
            int titlesOutsideHeadCount = 0;

            int metaDescriptionMissingCount = 0;
            int metaDescriptionOver155CharactersCount = 0;
            int metaDescriptionBelow70CharactersCount = 0;
            int metaDescriptionOver985PixelsCount = 0;
            int metaDescriptionMultipleCount = 0;
            int metaDescriptionOustsideHeadCount = 0;

            int metaKeywordsMissingCount = 0;
            int multipleMetaKeywordsMissingCount = 0;

            int headingMissingCount = 0;
            int headingOver70CharactersCount = 0;
            int headingMultipleCount = 0;

            int exactDuplicatesCount = 0;
            int lowContentCount = 0;
            int soft404Count = 0;
            int difficultCount = 0;
            int veryDifficultCount = 0;

            int missAltTextCount = 0;
            int missAltCount = 0;
            int over100Count = 0;
            int missSizeCount = 0;
            int imageOver100kbCount = 0;


            int canonicalizedCount = 0;
            int missingCanonicalCount = 0;
            int multipleCanonicalsCount = 0;
            int multipleConflictingCanonicalsCount = 0;
            int conflictingCanonicalsCount = 0;
            int relativeCanonicalCount = 0;

            int paginationCount = 0;
            int paginationUrlInAnchorTagCount = 0;
            int paginationNon200Count = 0;
            int paginationUnlinkedCount = 0;
            int paginationNonIndexableCount = 0;

            int hrefLang200Count = 0;
            int hrefLangMultipleCount = 0;
            int hrefLangMissingSelfReferenceCount = 0;
            int hrefLangNotUsingCanonicalCount = 0;
            int hrefLangMissingXDefaultCount = 0;
            int hrefLangMissingCount = 0;

            // Row objects and counters for the JavaScript and AMP rows, filled by the link loop
            // and the PageInfos loop.
            RightPanelData jsNoIndexDataReturn = new RightPanelData();
            RightPanelData jsNoFollowDataReturn = new RightPanelData();

            RightPanelData ampNon200DataReturn = new RightPanelData();
            RightPanelData ampMissingNonAmpReturnDataReturn = new RightPanelData();
            RightPanelData ampMissingCanonicalToNonAmpDataReturn = new RightPanelData();
            RightPanelData ampNonIndexableCanonicalDataReturn = new RightPanelData();
            RightPanelData ampNonIndexableDataReturn = new RightPanelData();
            RightPanelData ampMissingHtmlAmpTagDataReturn = new RightPanelData();
            RightPanelData ampMissingDocTypeHtmlTagReturnDataReturn = new RightPanelData();
            RightPanelData ampMissingHeadTagDataReturn = new RightPanelData();
            RightPanelData ampMissingBodyTagDataReturn = new RightPanelData();
            RightPanelData ampMissingCanonicalDataReturn = new RightPanelData();
            RightPanelData ampMissingMetaCharsetDataReturn = new RightPanelData();
            RightPanelData ampMissingMetaViewPortDataReturn = new RightPanelData();

            int jsNoIndexCount = 0;
            int jsNoFollowCount = 0;

            int ampNon200Count = 0;
            int ampMissingNonAmpReturnCount = 0;
            int ampMissingCanonicalToNonAmpCount = 0;
            int ampNonIndexableCanonicalCount = 0;
            int ampNonIndexableCount = 0;
            int ampMissingHtmlAmpTagCount = 0;
            int ampMissingDocTypeHtmlTagCount = 0;
            int ampMissingHeadTagCount = 0;
            int ampMissingBodyTagCount = 0;
            int ampMissingCanonicalCount = 0;
            int ampMissingMetaCharsetCount = 0;
            int ampMissingMetaViewPortCount = 0;


            try
            {
                // Flattens the titles into (text, pageId) pairs, groups them by text and keeps the
                // texts seen more than once, mapped to their page ids. Page 3 and page 8 both
                // titled "Home" give {"Home": [3, 8]}. One page holding "Home" under two keys also
                // forms a group of two.
                var duplicateTitles = PageTitlesList
    .SelectMany(kvp => kvp.Value.Select(innerKvp => (Value: innerKvp.Value, Key: kvp.Key)))
    .GroupBy(tuple => tuple.Value)
    .Where(group => group.Count() > 1)
    .ToDictionary(
        group => group.Key,
        group => group.Select(tuple => tuple.Key).ToList()
    );

                // Counts internal pages whose Id appears in any duplicate group. Looking each key
                // up again in PageInfos does not change the count. With no spider the chain yields
                // null, which becomes 0.
                var filteredLinks = Controller.Spider?.PageInfos?
    .Where(link => link.Key != null && link.Key.Type == TarantulaDb.LinkManager.Type.Internal)
    .Where(link => duplicateTitles.Any(kvp => kvp.Value.Contains(link.Key.Id)))
    .Select(x => x.Key)
    .ToList()
    .Select(x => Controller.Spider.PageInfos[x])
    .ToList().Count;

                titlesDuplicateCount = filteredLinks ?? 0;
            }
            catch (Exception ex)
            {
                // A failure here is only written to the console, and titlesDuplicateCount keeps 0.
                Console.WriteLine($"An error occurred: {ex.Message}");
            }

            try
            {
                // An internal page counts when any of its meta entries, after trimming, is 155
                // characters or longer; exactly 155 counts. PageInfos is a keyed collection, so
                // ToDictionary sees no repeated keys.
                metaDescriptionOver155CharactersCount = Controller.Spider?.PageInfos?
.Where(x => x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal &&
            MetaDescriptionList.ContainsKey(x.Key.Id) &&
            MetaDescriptionList[x.Key.Id] is Dictionary<string, string> metaDictionary &&
            metaDictionary.Any(y => y.Value.Trim().Length >= 155))
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

                // The bound is inclusive: a trimmed description of exactly 70 characters counts as
                // below 70. A page with no entry in MetaDescriptionList is skipped.
                metaDescriptionBelow70CharactersCount = Controller.Spider?.PageInfos?
.Where(x => x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal &&
            MetaDescriptionList.ContainsKey(x.Key.Id) &&
            MetaDescriptionList[x.Key.Id] is Dictionary<string, string> metaDictionary &&
            metaDictionary.Any(y => y.Value.Trim().Length <= 70))
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

                // Pixel width is estimated as 10 per character. 99 characters give 990 and count;
                // 98 give 980 and do not.
                metaDescriptionOver985PixelsCount = Controller.Spider?.PageInfos?
.Where(x => x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal &&
            MetaDescriptionList.ContainsKey(x.Key.Id) &&
            MetaDescriptionList[x.Key.Id] is Dictionary<string, string> metaDictionary &&
            metaDictionary.Any(y => y.Value.Trim().Length * 10 > 985))
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }

            try
            {
                // The H1 rows read the page's h1 entries of Heading, as the Headings view does.
                // Only the first H1 is measured. A page with none is not counted.
                headingOver70CharactersCount = Controller.Spider?.PageInfos?
.Where(x => x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal &&
            MainArea.SectionData.H1s(x.Value.Page.Heading).FirstOrDefault()?.Length >= 70)
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

                // Counts internal pages with more than one H1.
                headingMultipleCount = Controller.Spider?.PageInfos?
.Where(x => x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal &&
            MainArea.SectionData.H1s(x.Value.Page.Heading).Count > 1)
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;
            }
            catch (Exception ex)
            {
                // A heading failure only logs. Whichever heading count was not yet assigned stays
                // 0.
                Console.WriteLine($"An error occurred: {ex.Message}");
            }

            // Pages are grouped by content hash before filtering to internal links. An internal
            // page still counts when its twin is external. Pages with a null Page or hash are left
            // out, as their content is not known.
            exactDuplicatesCount = Controller.Spider?.PageInfos?
.GroupBy(x => x.Value?.Page?.Hash)
.Where(group => group.Count() > 1)
.SelectMany(group => group)
.Where(x => x.Key != null && x.Value?.Page?.Hash != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal)
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

            // Pages with fewer than 200 words count: 199 does, 200 does not. A null Page makes the
            // comparison false, so that page is skipped.
            lowContentCount = Controller.Spider?.PageInfos?
.Where(x => x.Value?.Page?.PageWordCount < 200 &&
            x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal)
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

            // Comparing to true leaves out pages where Page is null.
            soft404Count = Controller.Spider?.PageInfos?
.Where(x => x.Value?.Page?.IsSoft404 == true &&
            x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal)
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

            // Difficult means a score above 30 and up to 60. A score of 45 counts here, while 30
            // falls to the very-difficult row.
            difficultCount = Controller.Spider?.PageInfos?
.Where(x => x.Value?.Page?.FleschReadingEaseScore <= 60 &&
            x.Value?.Page?.FleschReadingEaseScore > 30 &&
            x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal)
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

            // Very difficult means a score above 0 and up to 30. A score of 0 or below, or a
            // missing score, lands in neither readability row.
            veryDifficultCount = Controller.Spider?.PageInfos?
.Where(x => x.Value?.Page?.FleschReadingEaseScore <= 30 &&
            x.Value?.Page?.FleschReadingEaseScore > 0 &&
            x.Key != null &&
            x.Key.Type == TarantulaDb.LinkManager.Type.Internal)
.ToDictionary(x => x.Key, x => x.Value).Count ?? 0;

            // The links use ImageSize (bytes) above 100 * 1024 with a strict bound; the row is
            // labelled as over 100kb. Any exception in this block moves the image counts to the
            // per-image fallback in the catch.
            try
            {
                // 102,400 bytes exactly is not counted, while 102,401 is. Only links whose
                // Resource is Image are checked.
                imageOver100kbCount = Controller.Spider?.Links?.Values?
.Where(x => x.Resource == Resource.Image && x.ImageSize > 100 * 1024)
.ToList().Count ?? 0;

                // Images whose AltText flag is set. Their Ids are matched against the third item
                // of each page's image tuples below.
                List<PageImage> missAltTextData = Controller.Spider?.PageImages?
.SelectMany(kv => kv.Value)
.Where(pageImage => pageImage.AltText)
.ToList() ?? new List<PageImage>();

                // Pages that hold at least one of those images. With no spider the chain is null
                // and the list is empty. A null PageInfos throws, which sends the image counts to
                // the fallback.
                List<Spider.Site.PageInfo> filterdAltText = Controller.Spider?.PageInfos.Values
.Where(pageInfo => pageInfo.Images
    .Any(imageTuple =>
        missAltTextData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
.ToList() ?? new List<Spider.Site.PageInfo>();

                // Counts image tuples, not pages or distinct images. An image placed on two pages
                // counts twice, and a tuple whose first item is null or has Id 0 is skipped.
                missAltTextCount = filterdAltText.SelectMany(pageInfo => pageInfo.Images
    .Where(imageTuple =>
        missAltTextData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
    .Select(imageTuple => imageTuple.Item1)
    .Where(linkImg => linkImg != null && linkImg != null && linkImg.Id != 0)
    .ToList().Count;

                // Images whose Alt is null or empty. The missing-alt-attribute row counts these by
                // the same tuple method.
                List<PageImage> missAltData = Controller.Spider?.PageImages?
.SelectMany(kv => kv.Value)
.Where(pageImage => string.IsNullOrEmpty(pageImage.Alt))
.ToList() ?? new List<PageImage>();

                List<Spider.Site.PageInfo> filterdMissAlt = Controller.Spider?.PageInfos.Values
.Where(pageInfo => pageInfo.Images
    .Any(imageTuple =>
        missAltData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
.ToList() ?? new List<Spider.Site.PageInfo>();

                missAltCount = filterdMissAlt.SelectMany(pageInfo => pageInfo.Images
    .Where(imageTuple =>
        missAltData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
    .Select(imageTuple => imageTuple.Item1)
    .Where(linkImg => linkImg != null && linkImg.Id != 0)
    .ToList().Count;

                // Alt text longer than 100 characters: 101 counts, 100 does not.
                List<PageImage> over100Data = Controller.Spider?.PageImages?
.SelectMany(kv => kv.Value)
.Where(pageImage => !string.IsNullOrEmpty(pageImage.Alt) && pageImage.Alt.Length > 100)
.ToList() ?? new List<PageImage>();

                List<Spider.Site.PageInfo> filterdover100 = Controller.Spider?.PageInfos.Values
.Where(pageInfo => pageInfo.Images
    .Any(imageTuple =>
        over100Data.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
.ToList() ?? new List<Spider.Site.PageInfo>();

                over100Count = filterdover100.SelectMany(pageInfo => pageInfo.Images
    .Where(imageTuple =>
        over100Data.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
    .Select(imageTuple => imageTuple.Item1)
    .Where(linkImg => linkImg != null && linkImg.Id != 0)
    .ToList().Count;

                // Images flagged as missing size attributes, counted per page tuple like the rows
                // above.
                List<PageImage> missSizeData = Controller.Spider?.PageImages?
.SelectMany(kv => kv.Value)
.Where(pageImage => pageImage.MissingSizeAttributes)
.ToList() ?? new List<PageImage>();

                List<Spider.Site.PageInfo> filterdmissSize = Controller.Spider?.PageInfos.Values
.Where(pageInfo => pageInfo.Images
    .Any(imageTuple =>
        missSizeData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
.ToList() ?? new List<Spider.Site.PageInfo>();

                missSizeCount = filterdmissSize.SelectMany(pageInfo => pageInfo.Images
    .Where(imageTuple =>
        missSizeData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))
    .Select(imageTuple => imageTuple.Item1)
    .Where(linkImg => linkImg != null && linkImg.Id != 0)
    .ToList().Count;
            }
            catch (Exception)
            {
                // Fallback: walks the flat Images snapshot and counts each PageImage once with the
                // same four tests, not once per page that uses it. The image-size count keeps
                // whatever value it had before the exception.
                foreach (var imageData in Images.ToList())
                {
                    lock (locker)
                    {
                        if (imageData.AltText)
                        {
                            missAltTextCount++;
                        }

                        if (string.IsNullOrEmpty(imageData.Alt))
                        {
                            missAltCount++;
                        }

                        if (!string.IsNullOrEmpty(imageData.Alt) && imageData.Alt.Length > 100)
                        {
                            over100Count++;
                        }

                        if (imageData.MissingSizeAttributes)
                        {
                            missSizeCount++;
                        }
                    }
                }
            }

            // Walks the snapshot of links, one lock per link, and adds to every link-based counter
            // in a single pass.
            foreach (var kv in Links.ToList())
            {
                lock (locker)
                {
                    if (kv.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && !string.IsNullOrEmpty(kv.Url.ToString()) && kv.Protocol.ToString().Equals("http://"))
                    {
                        opensInNewTab = opensInNewTab + 1;
                    }
                    // Internal links whose IsSecure is false. The row they feed is chosen at the
                    // AddSections call.
                    if (kv.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && !kv.IsSecure)
                    {
                        insecureUrl = insecureUrl + 1;
                    }
                    // Internal links flagged with UnSafeCrossOriginLinks.
                    if (kv.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && kv.UnSafeCrossOriginLinks)
                    {
                        opensInNewTalbLink = opensInNewTalbLink + 1;
                    }

                    // The response-code rows count both internal and external links. Other link
                    // types are skipped.
                    if (kv.Type == TarantulaDb.LinkManager.Type.Internal || kv.Type == TarantulaDb.LinkManager.Type.External)
                    {
                        if (kv.BlockedByRobots)
                        {
                            blockedByRobotsCount++;
                        }
                    }

                    if (kv.Type == TarantulaDb.LinkManager.Type.Internal || kv.Type == TarantulaDb.LinkManager.Type.External)
                    {
                        // Status 444 is counted as no response. It is below 500, so it also lands
                        // in the client-error range below.
                        if (kv.StatusCode == 444)
                        {
                            noResponseCount++;
                        }
                    }

                    if (kv.Type == TarantulaDb.LinkManager.Type.Internal || kv.Type == TarantulaDb.LinkManager.Type.External)
                    {
                        // Each range includes its lower bound and excludes its upper one, so 300
                        // through 399 are redirects. A status of 404 skips this block and counts
                        // as a client error.
                        if (Convert.ToInt64(kv.StatusCode) >= 300 && Convert.ToInt64(kv.StatusCode) < 400)
                        {
                            redirection3xXCount++;
                        }
                    }

                    if (kv.Type == TarantulaDb.LinkManager.Type.Internal || kv.Type == TarantulaDb.LinkManager.Type.External)
                    {
                        if (Convert.ToInt64(kv.StatusCode) >= 400 && Convert.ToInt64(kv.StatusCode) < 500)
                        {
                            clientErrorCount++;
                        }
                    }

                    // 500 through 599 count as server errors. Statuses outside 300 to 599 feed
                    // none of these three rows.
                    if (kv.Type == TarantulaDb.LinkManager.Type.Internal || kv.Type == TarantulaDb.LinkManager.Type.External)
                    {
                        if (Convert.ToInt64(kv.StatusCode) >= 500 && Convert.ToInt64(kv.StatusCode) < 600)
                        {
                            serverErrorCount++;
                        }
                    }

                    // URL rows only count links whose Url contains the crawled site's domain. Each row
                    // below repeats the same filter.
                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain) && kv.HasNonAscii)
                    {
                        urlNonAscciiCount++;
                    }

                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain) && kv.HasUnderscore)
                    {
                        urlUnderscizebollsCount++;
                    }

                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain) && kv.HasUppercase)
                    {
                        urlUppercaseCount++;
                    }

                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain) && kv.HasDoubleSlash)
                    {
                        urlSlashesCount++;
                    }

                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain) && kv.HasSpace)
                    {
                        urlSpaceCount++;
                    }

                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain) && kv.HasParameters)
                    {
                        urlParametersCount++;
                    }

                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain) && kv.RepetitivePath)
                    {
                        urlRepetutivePathCount++;
                    }

                    // A URL of 116 characters or more counts; 115 does not.
                    if (kv.Url.Contains(Controller.Spider.StartUrl.Domain))
                    {
                        if (kv.Url?.Length > 115)
                        {
                            urlLenghtOver115Count++;
                        }
                    }

                    // The pagination rows read flags already set on each link, with no filter on
                    // link type.
                    if (kv.Pagination)
                    {
                        paginationCount++;
                    }

                    if (kv.IsPgURLNotInAnchor)
                    {
                        paginationUrlInAnchorTagCount++;
                    }

                    if (kv.IsNon200)
                    {
                        paginationNon200Count++;
                    }

                    if (kv.UnlinkedPagination)
                    {
                        paginationUnlinkedCount++;
                    }

                    if (kv.NonIndexablePagination)
                    {
                        paginationNonIndexableCount++;
                    }

                    // The no-index and no-follow rows count only links whose Resource is
                    // Javascript.
                    if (kv.NoIndex && kv.Resource == Resource.Javascript)
                    {
                        jsNoIndexCount++;
                    }

                    if (kv.NoFollow && kv.Resource == Resource.Javascript)
                    {
                        jsNoFollowCount++;
                    }
                    // Links that have hreflang URLs and a status other than 200. They feed the row
                    // keyed hreflang-non-200-hreflang-urls.
                    if (!string.IsNullOrEmpty(kv.HrefUrls) && (kv.StatusCode != 200))
                    {
                        hrefLang200Count++;
                    }

                    if (!string.IsNullOrEmpty(kv.HrefUrls) && kv.MissingSelfReferencing)
                    {
                        hrefLangMissingSelfReferenceCount++;
                    }
                    if (!string.IsNullOrEmpty(kv.HrefUrls) && kv.MultipleEntries)
                    {
                        hrefLangMultipleCount++;
                    }
                    if (!string.IsNullOrEmpty(kv.HrefUrls) && kv.NotCanonical)
                    {
                        hrefLangNotUsingCanonicalCount++;
                    }

                    if (!string.IsNullOrEmpty(kv.HrefUrls) && kv.MissingXDefault)
                    {
                        hrefLangMissingXDefaultCount++;
                    }
                    // Any link with no hreflang URLs counts here, whatever its type or resource.
                    if (string.IsNullOrEmpty(kv.HrefUrls))
                    {
                        hrefLangMissingCount++;
                    }
                }
            }

            // Pages came from Controller.Spider in GetPages, so with no crawl at that point this
            // loop has no items.
            foreach (var page in Pages)
            {
                lock (locker)
                {
                    // Each page is checked once for every link whose Id equals its LinkId. A page
                    // with no such link adds nothing.
                    foreach (var kv in Controller.Spider.Links.Values.Where(link => link.Id == page.LinkId))
                    {
                        if (page.MixedContent)
                        {
                            mixedContent++;
                        }

                        if (page.ProtocolRelativeLinksCount > 0)
                        {
                            protocolRelativeResourceLinks++;
                        }

                        if (page.FormHttpCount > 0)
                        {
                            formHttpsCount++;
                        }

                    }
                }
            }



            // Walks the PageInfos snapshot. Each header test counts internal pages that lack the
            // header.
            foreach (var kd in PageInfos)
            {
                lock (locker)
                {
                    // string.Equals here is ordinal and case-sensitive, so a header sent as
                    // "strict-transport-security" counts as missing.
                    if (kd.Headers.All(header => !header.Header.Equals("Strict-Transport-Security")))
                    {
                        if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                        {
                            missingHstsHeader++;
                        }
                    }

                    if (kd.Headers.All(header => !header.Header.Equals("Content-Security-Policy")))
                    {
                        if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                        {
                            missingContentSecurityPolicyHeader++;
                        }
                    }

                    if (kd.Headers.All(header => !header.Header.Equals("X-Content-Type-Options")))
                    {
                        if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                        {
                            missingMissingXContentTypeOptionsHeader++;
                        }
                    }

                    if (kd.Headers.All(header => !header.Header.Equals("X-Frame-Options")))
                    {
                        if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                        {
                            missingMissingXFrameOptionsHeader++;
                        }
                    }

                    // Multiple-title and title-outside-head rows count internal pages only.
                    if (kd.Page.MultipleTitle)
                    {
                        if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                        {
                            titlesMultipleCount = titlesMultipleCount + 1;
                        }
                    }

                    if (kd.Page.TitleOutsideHead)
                    {
                        if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                        {
                            titlesOutsideHeadCount = titlesOutsideHeadCount + 1;
                        }
                    }




                    // Only the first entry of the deserialized title dictionary is judged. A page
                    // whose Title string is "" (no title) or whose first title is empty counts as missing.
                    {
                        var firstTitleDic = Globals.DeserializeToDictionary(kd.Page.Title);
                        var firstTitle = firstTitleDic.FirstOrDefault().Value;

                        if (string.IsNullOrEmpty(firstTitle))
                        {
                            if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                            {
                                titlesMissingCount++;
                            }
                        }

                        // 60 characters or more counts; exactly 60 does.
                        if (!string.IsNullOrEmpty(firstTitle) && firstTitle.Length >= 60)
                        {
                            if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                            {
                                titlesOver60CharactersCount = titlesOver60CharactersCount + 1;
                            }
                        }

                        // 30 characters or fewer counts, so a 30-character title is included.
                        if (!string.IsNullOrEmpty(firstTitle) && firstTitle.Length <= 30)
                        {
                            if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                            {
                                titlesBelow30CharactersCount = titlesBelow30CharactersCount + 1;
                            }
                        }

                        // At 10 pixels per character, a 19-character title gives 190 and counts,
                        // while 20 characters give 200 and do not.
                        if (!string.IsNullOrEmpty(firstTitle) && (firstTitle.Length * 10) < 200)
                        {
                            if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                            {
                                titlesBelow200PixelsCount = titlesBelow200PixelsCount + 1;
                            }
                        }

                        // The first title is compared with this page's H1 texts, as the Titles
                        // view's filter does.
                        if (!string.IsNullOrEmpty(firstTitle) && MainArea.SectionData.H1s(kd.Page.Heading).Contains(firstTitle))
                        {
                            titlesSameAsH1Count = titlesSameAsH1Count + 1;
                        }
                    }

                    // Multiple and outside-head meta descriptions count internal pages only.
                    if (kd.Page.MultipleMeta && kd.Link.Type == TarantulaDb.LinkManager.Type.Internal)
                    {
                        metaDescriptionMultipleCount++;
                    }

                    if (kd.Page.MetaOutsideHead && kd.Link.Type == TarantulaDb.LinkManager.Type.Internal)
                    {
                        metaDescriptionOustsideHeadCount++;
                    }


                    // This row and the missing-keywords row below count pages of every link type,
                    // and test the raw string without deserializing it.
                    if (string.IsNullOrEmpty(kd.Page.MetaDescription))
                    {
                        metaDescriptionMissingCount = metaDescriptionMissingCount + 1;
                    }

                    if (kd.Page.MultipleMetaKey)
                    {
                        if (kd.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
                        {
                            multipleMetaKeywordsMissingCount = multipleMetaKeywordsMissingCount + 1;
                        }
                    }
                    // A null or empty MetaKeywords string counts as missing.
                    if (string.IsNullOrEmpty(kd.Page.MetaKeywords))
                    {
                        metaKeywordsMissingCount = metaKeywordsMissingCount + 1;
                    }

                    // An internal page whose first H1 text is null or empty counts as missing, as
                    // the Headings view's filter reads it; a page with no H1 at all counts too.
                    if (kd != null)
                    {
                        if (kd.Link.Type == TarantulaDb.LinkManager.Type.Internal && string.IsNullOrEmpty(MainArea.SectionData.H1s(kd.Page.Heading).FirstOrDefault()))
                        {
                            headingMissingCount = headingMissingCount + 1;
                        }

                    }

                    // Each flag feeds the row paired with it at the end: SelfReferencingCanonical
                    // feeds canonicals-self-referencing, Canonicalized feeds
                    // canonicals-canonicalised, an empty CanonicalLink feeds canonicals-missing,
                    // MultipleCanonicals feeds canonicals-multiple and
                    // MultipleConflictingCanonicals feeds canonicals-multiple-conflicting.
                    if (kd.Page.SelfReferencingCanonical)
                    {
                        canonicalizedCount = canonicalizedCount + 1;
                    }

                    if (kd.Page.Canonicalized)
                    {
                        missingCanonicalCount = missingCanonicalCount + 1;
                    }

                    if (string.IsNullOrEmpty(kd.Page.CanonicalLink))
                    {
                        multipleCanonicalsCount = multipleCanonicalsCount + 1;
                    }

                    if (kd.Page.MultipleCanonicals)
                    {
                        multipleConflictingCanonicalsCount = multipleConflictingCanonicalsCount + 1;
                    }

                    if (kd.Page.MultipleConflictingCanonicals)
                    {
                        conflictingCanonicalsCount = conflictingCanonicalsCount + 1;
                    }

                    if (kd.Page.RelativeCanonical) { relativeCanonicalCount = relativeCanonicalCount + 1; }

                    // Most AMP rows count only pages that have an AmpLink. Here such a page counts
                    // when its status is anything but 200.
                    if (!string.IsNullOrEmpty(kd?.Page?.AmpLink) && kd.Page.StatusCode is not System.Net.HttpStatusCode.OK)
                    {
                        ampNon200Count++;
                    }

                    // This row counts pages without an AmpLink, which is the reverse of the AMP
                    // rows around it.
                    if (string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingNonAmpReturnCount++;
                    }

                    if (!string.IsNullOrEmpty(kd.Page.AmpLink) && string.IsNullOrEmpty(kd.Page.CanonicalLink))
                    {
                        ampMissingCanonicalToNonAmpCount++;
                    }

                    // Non-indexable is read from the link's Indexable flag, not from the page.
                    if (!kd.Link.Indexable && !string.IsNullOrEmpty(kd.Page.AmpLink) && !string.IsNullOrEmpty(kd.Page.CanonicalLink))
                    {
                        ampNonIndexableCanonicalCount++;
                    }

                    if (!kd.Link.Indexable && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampNonIndexableCount++;
                    }

                    // Each missing-tag row counts AMP pages whose page record lacks that part: an
                    // empty AmpHtml or DocTypeHtml, or false HeadTag, BodyTag, Canonical,
                    // MetaCharset or MetaViewPort.
                    if (string.IsNullOrEmpty(kd.Page.AmpHtml) && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingHtmlAmpTagCount++;
                    }

                    if (string.IsNullOrEmpty(kd.Page.DocTypeHtml) && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingDocTypeHtmlTagCount++;
                    }

                    if (!kd.Page.HeadTag && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingHeadTagCount++;
                    }

                    if (!kd.Page.BodyTag && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingBodyTagCount++;
                    }

                    if (!kd.Page.Canonical && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingCanonicalCount++;
                    }

                    if (!kd.Page.MetaCharset && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingMetaCharsetCount++;
                    }

                    if (!kd.Page.MetaViewPort && !string.IsNullOrEmpty(kd.Page.AmpLink))
                    {
                        ampMissingMetaViewPortCount++;
                    }
                }
            }

            // The queue is rebuilt from scratch on every refresh. The calls below then define the
            // row order.
            SectionData.Clear();

            // Security rows. The order of these calls is the order rows appear in the table, in
            // the CSV and in keyboard navigation.
            AddSections(insecureUrlDataReturn, opensInNewTab, Term("issues-UR.http") ?? "", Category.Issues, Sections.SecurityData, Priority.High);
            AddSections(opensInNewTalbDataReturn, insecureUrl, Term("issues-UR.form-url-insecure") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
            AddSections(externalDataReturn, opensInNewTalbLink, Term("issues-UR.unsafe-cross-origin-links") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
            AddSections(internalDataReturn, mixedContent, Term("issues-UR.mixed-content") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
            AddSections(formHttpsDataReturn, formHttpsCount, Term("issues-UR.form-on-http-url") ?? "", Category.Issues, Sections.SecurityData, Priority.High);
            AddSections(protocolRelativeResourceLinksDataReturn, protocolRelativeResourceLinks, Term("issues-UR.protocol-relative-resource-links") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
            AddSections(missingHstsHeaderDataReturn, missingHstsHeader, Term("issues-UR.missing-hsts-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
            AddSections(missingContentSecurityPolicyHeaderDataReturn, missingContentSecurityPolicyHeader, Term("issues-UR.missing-content-security-policy-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
            AddSections(missingMissingXContentTypeOptionsHeaderDataReturn, missingMissingXContentTypeOptionsHeader, Term("issues-UR.missing-x-content-type-options-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
            AddSections(missingMissingXFrameOptionsHeaderDataReturn, missingMissingXFrameOptionsHeader, Term("issues-UR.missing-x-frame-options-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);

            // Response-code rows, all filed under ResponseCodeData. SelectFilter turns that
            // section into the "intext" filter.
            AddSections(blockedByRobotsDataReturn, blockedByRobotsCount, Term("issues-UR.blocked-by-robots-txt") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.High);
            AddSections(noResponseDataReturn, noResponseCount, Term("issues-UR.no-response") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.High);
            AddSections(redirection3xXDataReturn, redirection3xXCount, Term("issues-UR.redirection-3XX") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.Low);
            AddSections(clientErrorDataReturn, clientErrorCount, Term("issues-UR.client-error-4XX") ?? "", Category.Issues, Sections.ResponseCodeData, Priority.High);
            AddSections(serverErrorDataReturn, serverErrorCount, Term("issues-UR.server-error-5XX") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.Low);

            AddSections(urlNonAscciiDataReturn, urlNonAscciiCount, Term("issues-UR.url-non-ascii") ?? "", Category.Warnings, Sections.ULR, Priority.Low);
            AddSections(urlUnderscizebollsDataReturn, urlUnderscizebollsCount, Term("issues-UR.url-underscores") ?? "", Category.Opportunity, Sections.ULR, Priority.Low);
            AddSections(urlUppercaseDataReturn, urlUppercaseCount, Term("issues-UR.url-uppercase") ?? "", Category.Warnings, Sections.ULR, Priority.Low);
            AddSections(urlSlashesDataReturn, urlSlashesCount, Term("issues-UR.url-slashes") ?? "", Category.Issues, Sections.ULR, Priority.High);
            AddSections(urlSpaceDataReturn, urlSpaceCount, Term("issues-UR.url-space") ?? "", Category.Issues, Sections.ULR, Priority.Low);
            AddSections(urlParametersDataReturn, urlParametersCount, Term("issues-UR.url-parameters") ?? "", Category.Warnings, Sections.ULR, Priority.Low);
            AddSections(urlRepetutivePathDataReturn, urlRepetutivePathCount, Term("issues-UR.url-repetitivepath") ?? "", Category.Warnings, Sections.ULR, Priority.Low);
            AddSections(urlLenghtOver115DataReturn, urlLenghtOver115Count, Term("issues-UR.url-over-115-characters") ?? "", Category.Opportunity, Sections.ULR, Priority.Low);

            // Title rows. The duplicate and length counts came from the LINQ blocks above; the
            // rest came from the PageInfos loop.
            AddSections(titlesMissingDataReturn, titlesMissingCount, Term("issues-UR.titles-missing") ?? "", Category.Issues, Sections.PageTitles, Priority.High);
            AddSections(duplicateTitlesDataReturn, titlesDuplicateCount, Term("issues-UR.titles-duplicate") ?? "", Category.Warnings, Sections.PageTitles, Priority.Medium);
            AddSections(overh60CharactersDataReturn, titlesOver60CharactersCount, Term("issues-UR.titles-over-60-characters") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Medium);
            AddSections(below30CharactersDataReturn, titlesBelow30CharactersCount, Term("issues-UR.titles-below-30-characters") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Medium);
            AddSections(below200PixelsDataReturn, titlesBelow200PixelsCount, Term("issues-UR.titles-below-200-pixels") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Medium);
            AddSections(sameAsH1DataReturn, titlesSameAsH1Count, Term("issues-UR.titles-same-as-h1") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Low);
            AddSections(multipleDataReturn, titlesMultipleCount, Term("issues-UR.titles-multiple") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Low);
            AddSections(outsideHeadDataReturn, titlesOutsideHeadCount, Term("issues-UR.titles-outsidehead") ?? "", Category.Issues, Sections.PageTitles, Priority.High);

            AddSections(metaDescriptionMissingDataReturn, metaDescriptionMissingCount, Term("issues-UR.meta-description-missing") ?? "", Category.Issues, Sections.MetaDescriptions, Priority.High);
            AddSections(over155CharactersDataReturn, metaDescriptionOver155CharactersCount, Term("issues-UR.meta-description-over-155-characters") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Medium);
            AddSections(below70CharactersDataReturn, metaDescriptionBelow70CharactersCount, Term("issues-UR.meta-description-below-70-characters") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Medium);
            AddSections(over985PixelsDataReturn, metaDescriptionOver985PixelsCount, Term("issues-UR.meta-description-over-985-pixels") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Medium);
            AddSections(multipleMetaDataReturn, metaDescriptionMultipleCount, Term("issues-UR.meta-description-multiple") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Low);
            AddSections(outsideMetaHeadDataReturn, metaDescriptionOustsideHeadCount, Term("issues-UR.meta-description-outsidehead") ?? "", Category.Issues, Sections.MetaDescriptions, Priority.High);

            AddSections(metaKeywordsMissingDataReturn, metaKeywordsMissingCount, Term("issues-UR.meta-keywords-missing") ?? "", Category.Issues, Sections.MetaKeywords, Priority.High);
            AddSections(multipleMetaKeywordsMissingDataReturn, multipleMetaKeywordsMissingCount, Term("issues-UR.meta-keywords-multiple") ?? "", Category.Opportunity, Sections.MetaKeywords, Priority.Low);

            AddSections(headingMissingDataReturn, headingMissingCount, Term("issues-UR.headings-missing") ?? "", Category.Issues, Sections.Headings, Priority.High);
            AddSections(headingMissing1AboveSubHeadingsReturn, headingOver70CharactersCount, Term("issues-UR.headings-over-70-characters") ?? "", Category.Opportunity, Sections.Headings, Priority.Medium);
            AddSections(headingMultipleDataReturn, headingMultipleCount, Term("issues-UR.headings-h1-multiple") ?? "", Category.Opportunity, Sections.Headings, Priority.Low);

            // Content rows, fed by the hash, word-count, soft 404 and readability queries above.
            AddSections(exactDuplicatesDataReturn, exactDuplicatesCount, Term("issues-UR.content-exact-duplicates") ?? "", Category.Issues, Sections.ContentData, Priority.High);
            AddSections(lowContentReturn, lowContentCount, Term("issues-UR.content-low-content-pages") ?? "", Category.Opportunity, Sections.ContentData, Priority.Medium);
            AddSections(soft404DataReturn, soft404Count, Term("issues-UR.content-soft-404-pages") ?? "", Category.Opportunity, Sections.ContentData, Priority.Medium);
            AddSections(difficultDataReturn, difficultCount, Term("issues-UR.content-readability-difficult") ?? "", Category.Opportunity, Sections.ContentData, Priority.Low);
            AddSections(veryDifficultDataReturn, veryDifficultCount, Term("issues-UR.content-readability-very-difficult") ?? "", Category.Opportunity, Sections.ContentData, Priority.Low);
            // Canonical rows. Each counter is shown under the term key paired with it here, as set
            // out in the PageInfos loop.
            AddSections(canonicalRefferencingDataReturn, canonicalizedCount, Term("issues-UR.canonicals-self-referencing") ?? "", Category.Opportunity, Sections.Canonicals, Priority.Medium);
            AddSections(canonicalizedDataReturn, missingCanonicalCount, Term("issues-UR.canonicals-canonicalised") ?? "", Category.Warnings, Sections.Canonicals, Priority.High);
            AddSections(missingCanonicalDataReturn, multipleCanonicalsCount, Term("issues-UR.canonicals-missing") ?? "", Category.Warnings, Sections.Canonicals, Priority.Medium);
            AddSections(multipleCanonicalsReturn, multipleConflictingCanonicalsCount, Term("issues-UR.canonicals-multiple") ?? "", Category.Warnings, Sections.Canonicals, Priority.Low);
            AddSections(multipleConflictingCanonicalsReturn, conflictingCanonicalsCount, Term("issues-UR.canonicals-multiple-conflicting") ?? "", Category.Opportunity, Sections.Canonicals, Priority.Medium);
            AddSections(relativeCanonicalDataReturn, relativeCanonicalCount, Term("issues-UR.canonicals-canonical-is-relative") ?? "", Category.Opportunity, Sections.Canonicals, Priority.Medium);

            AddSections(paginationDataReturn, paginationCount, Term("issues-UR.pagination-contains-pagination") ?? "", Category.Opportunity, Sections.PaginationData, Priority.Medium);
            AddSections(paginationUrlInAnchorTagDataReturn, paginationUrlInAnchorTagCount, Term("issues-UR.pagination-url-not-in-anchor-tag") ?? "", Category.Warnings, Sections.PaginationData, Priority.Low);
            AddSections(paginationNonFistPageOneDataReturn, paginationNon200Count, Term("issues-UR.pagination-non-200-pagination-url") ?? "", Category.Warnings, Sections.PaginationData, Priority.High);
            AddSections(paginationOrphanedDataReturn, paginationUnlinkedCount, Term("issues-UR.pagination-unlinked-pagination-url") ?? "", Category.Opportunity, Sections.PaginationData, Priority.High);
            AddSections(paginationNon200DataReturn, paginationNonIndexableCount, Term("issues-UR.pagination-non-indexable") ?? "", Category.Warnings, Sections.PaginationData, Priority.High);

            AddSections(hrefLang200DataReturn, hrefLang200Count, Term("issues-UR.hreflang-non-200-hreflang-urls") ?? "", Category.Warnings, Sections.HrefLangs, Priority.High);
            AddSections(hrefLangMulitpleEntriesDataReturn, hrefLangMultipleCount, Term("issues-UR.hreflang-multiple-entries") ?? "", Category.Warnings, Sections.HrefLangs, Priority.Low);
            AddSections(hrefLangMissngSelfReferenceDataReturn, hrefLangMissingSelfReferenceCount, Term("issues-UR.hreflang-missing-self-reference") ?? "", Category.Opportunity, Sections.HrefLangs, Priority.Low);
            AddSections(hrefLangNotUsingCanonicalDataReturn, hrefLangNotUsingCanonicalCount, Term("issues-UR.hreflang-not-using-canonical") ?? "", Category.Opportunity, Sections.HrefLangs, Priority.Low);
            AddSections(hrefLangMissingXDefaultDataReturn, hrefLangMissingXDefaultCount, Term("issues-UR.hreflang-missing-x-default") ?? "", Category.Warnings, Sections.HrefLangs, Priority.Medium);
            AddSections(hrefMissingDataReturn, hrefLangMissingCount, Term("issues-UR.hreflang-missing") ?? "", Category.Warnings, Sections.HrefLangs, Priority.Low);

            // AMP rows, all counted in the PageInfos loop.
            AddSections(ampNon200DataReturn, ampNon200Count, Term("issues-UR.amp-non-200-response") ?? "", Category.Issues, Sections.HtmlAMP, Priority.Medium);
            AddSections(ampMissingNonAmpReturnDataReturn, ampMissingNonAmpReturnCount, Term("issues-UR.amp-missing-non-amp-return-link") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.Low);
            AddSections(ampMissingCanonicalToNonAmpDataReturn, ampMissingCanonicalToNonAmpCount, Term("issues-UR.amp-missing-canonical-to-non-amp") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.Low);
            AddSections(ampNonIndexableCanonicalDataReturn, ampNonIndexableCanonicalCount, Term("issues-UR.amp-non-indexable-canonical") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
            AddSections(ampNonIndexableDataReturn, ampNonIndexableCount, Term("issues-UR.amp-non-indexable") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
            AddSections(ampMissingHtmlAmpTagDataReturn, ampMissingHtmlAmpTagCount, Term("issues-UR.amp-missing-html-amp-tag") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
            AddSections(ampMissingDocTypeHtmlTagReturnDataReturn, ampMissingDocTypeHtmlTagCount, Term("issues-UR.amp-missing-doctype-html-tag") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.Low);
            AddSections(ampMissingHeadTagDataReturn, ampMissingHeadTagCount, Term("issues-UR.amp-missing-head-tag") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.High);
            AddSections(ampMissingBodyTagDataReturn, ampMissingBodyTagCount, Term("issues-UR.amp-missing-body-tag") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.High);
            AddSections(ampMissingCanonicalDataReturn, ampMissingCanonicalCount, Term("issues-UR.amp-missing-canonical") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
            AddSections(ampMissingMetaCharsetDataReturn, ampMissingMetaCharsetCount, Term("issues-UR.amp-missing-meta-charset-tag") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Medium);
            AddSections(ampMissingMetaViewPortDataReturn, ampMissingMetaViewPortCount, Term("issues-UR.amp-missing-meta-viewport-tag") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Medium);

            // Image rows. Their counts come from the LINQ block or, if it threw, from the
            // per-image fallback.
            AddSections(ImageOver100kbDataReturn, imageOver100kbCount, Term("issues-UR.images-over-100kb") ?? "", Category.Opportunity, Sections.ImageData, Priority.Medium);
            AddSections(missAltTextDataReturn, missAltTextCount, Term("issues-UR.images-missing-alt-text") ?? "", Category.Issues, Sections.ImageData, Priority.Low);
            AddSections(missAltDataReturn, missAltCount, Term("issues-UR.images-missing-alt-attribute") ?? "", Category.Issues, Sections.ImageData, Priority.Low);
            AddSections(over100DataReturn, over100Count, Term("issues-UR.images-alt-text-over-100-characters") ?? "", Category.Opportunity, Sections.ImageData, Priority.Low);
            AddSections(missSizeDataReturn, missSizeCount, Term("issues-UR.images-missing-size-attributes") ?? "", Category.Opportunity, Sections.ImageData, Priority.Low);

            AddSections(jsNoIndexDataReturn, jsNoIndexCount, Term("issues-UR.javascript-no-index-only") ?? "", Category.Opportunity, Sections.JavaScriptData, Priority.Low);
            AddSections(jsNoFollowDataReturn, jsNoFollowCount, Term("issues-UR.javascript-no-follow-only") ?? "", Category.Opportunity, Sections.JavaScriptData, Priority.Low);
        }
        /// <summary>
        /// Fills the row through GetData, then sets its kind, section and priority, all under the
        /// lock. Only a row with a count above zero is queued, so a zero count leaves no row and no
        /// zero-valued entry.
        /// </summary>
        private void AddSections(RightPanelData objData, int count, string type, Category category, Sections sections, Priority priority)
        {
            lock (locker)
            {
                objData = GetData(objData, count, type);
                objData.category = category;
                objData.Sections = sections;
                objData.Priority = priority;
                // Contains compares references, so only the very same instance is turned away.
                if (!AddedSectionData.Contains(objData))
                {
                    if (objData.PercentageAndCount.Key > 0)
                    {
                        SectionData.Enqueue(objData);
                        AddedSectionData.Add(objData);
                    }
                }
            }
        }
        /// <summary>
        /// Stores the count as Key and its percentage as Value. It returns the same instance it was
        /// given.
        /// </summary>
        private RightPanelData GetData(RightPanelData dataReturn, int count, string type)
        {
            var result = Parcent(count);
            dataReturn.Type = type;
            dataReturn.PercentageAndCount = new KeyValuePair<int, double>(count, result);
            return dataReturn;
        }
        /// <summary>
        /// Share of all crawled links in whole percent. 5 of 40 is 12.5, which Math.Round's default
        /// round-half-to-even makes 12; 3 of 8 is 37.5, which becomes 38.
        /// </summary>
        private double Parcent(long urlsCount)
        {
            // A zero count, or a zero TotalLinksCount, returns 0 without dividing.
            if (urlsCount > 0 && Controller.Spider.TotalLinksCount > 0)
            {
                var div = (double)urlsCount / (double)Controller.Spider.TotalLinksCount;
                return Math.Round(div * 100);
            }
            return 0.00;
        }
        /// <summary>
        /// Runs on the timer's thread and rebuilds the rows. Only when there is no crawl does it
        /// ask Blazor to redraw, through InvokeAsync, so the emptied table shows.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetAllSectionData();
            // With no crawl, as after Clear, the emptied rows are drawn.
            if (Controller.Spider == null)
                InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Builds a header line and then one line per row that the table would show for
        /// SelectedCategory, using the same rules as RenderIssueRow. The percentage gets a trailing
        /// "%".
        /// </summary>
        private string GenerateCSVString(ConcurrentQueue<RightPanelData> secData)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine($"{Term("issues-UR.issue-name")}, {Term("issues-UR.issue-type")}, {Term("issues-UR.issue-priority")}, {Term("issues-UR.urls")}, {Term("issues-UR.percentOfTotal")}");

            foreach (RightPanelData data in secData)
            {
                // Under Total, any non-null row with a positive count is written. Otherwise the
                // row must match the category and have a positive count. All rows queued by
                // AddSections carry one of the three real kinds.
                bool totalRow = data != null && data.PercentageAndCount.Key > 0 && SelectedCategory.Equals(Category.Total);

                if (!totalRow)
                {
                    if (data.category != SelectedCategory)
                    {
                        continue;
                    }

                    if (data.PercentageAndCount.Key <= 0)
                    {
                        continue;
                    }
                }

                // Fields are joined with commas and no quoting, in the same column order as the
                // header.
                builder.AppendLine($"{data.Type.ToString()},{data.category.ToString()},{data.Priority.ToString()},{data.PercentageAndCount.Key},{data.PercentageAndCount.Value}%");
            }

            return builder.ToString();
        }

        private async Task ExportCSV()
        {
            // Generate the CSV content
            string csvContent = GenerateCSVString(SectionData);
            // The file name is the translated prefix followed by the local time as
            // year-month-day_hour-minute-second, so each export gets its own name.
            string fileName = Term("issues-UR.export-filename") + $"{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}" + ".csv";
            // Encoded as UTF-8. The same bytes go both to the save dialog and to DownloadFile.
            byte[] csvBytes = Encoding.UTF8.GetBytes(csvContent);
            using (var stream = new MemoryStream(csvBytes))
            {
               // The download and the success toast follow only when the save reports success. A
               // cancelled or failed save shows nothing.
               var fileSaved = await FileSave.SaveAsync(fileName, stream);
                if (fileSaved.IsSuccessful)
                {
                    await InvokeService.DownloadFile(fileName, csvBytes);
                    await InvokeService.ToastAlert(Term("issues-UR.export-alert-succeed") ?? "", Term("issues-UR.export-alert-exported") ?? "", "success");
                }
            }
        }

        /// <summary>
        /// Shows one row's matches in the parent. It clears old highlights, builds the filter,
        /// remembers the row by Type and index, then raises SelectedData.
        /// </summary>
        private async Task SelectFilter(RightPanelData data)
        {
           // Awaited before the lock, because C# does not allow await inside a lock block.
           await InvokeService.RemoveSelectedClassFromAllRows(IssuesTableRef);
            // The lock keeps the SectionData lookups below from running during a refresh's
            // AddSections calls.
            lock (locker)
            {
                var filterType = string.Empty;

                // filterType is the fourth value sent. It is "intext", "int" or "ext" for the
                // response-code sections and stays empty for all other sections.
                if (data.Sections is Sections.ResponseCodeData)
                {
                    filterType = "intext";
                }
                else if (data.Sections is Sections.ResponseCodeDataInternal)
                {
                    filterType = "int";
                }
                else if (data.Sections is Sections.ResponseCodeDataExternal)
                {
                    filterType = "ext";
                }

                // The section is the row's own section, named as the upper-left views' routes; the
                // filter is the term text (after a colon, if it has one) with spaces removed and
                // lowercased. For example, "Client Error (4xx)" gives "responsecode" and
                // "clienterror(4xx)".
                var filterType1 = data.Sections switch
                {
                    Sections.SecurityData => "security",
                    Sections.ResponseCodeData or Sections.ResponseCodeDataInternal or Sections.ResponseCodeDataExternal => "responsecode",
                    Sections.ULR => "url",
                    Sections.PageTitles => "titles",
                    Sections.MetaDescriptions => "metadescription",
                    Sections.MetaKeywords => "metakeywords",
                    Sections.Headings => "headings",
                    Sections.ContentData => "content",
                    Sections.ImageData => "images",
                    Sections.Canonicals => "canonicals",
                    Sections.PaginationData => "pagination",
                    Sections.HrefLangs => "hreflang",
                    Sections.HtmlAMP => "amp",
                    Sections.JavaScriptData => "javascript",
                    _ => data.Sections.ToString().ToLower()
                };

                // Sent as the RightPanelType the upper-left views and IssueDescription read back
                // (SelectSectionType, FilterType, PercentagAndCount, CustomData).
                var searchdata = new Tarantula_MAUI.Models.RightPanelType<string, string, KeyValuePair<int, double>, string>(filterType1, data.Type.Split(":").Last().Replace(" ", "").ToLower().Trim(), data.PercentageAndCount, filterType);
                // Drives the "selected" class in RenderIssueRow on the next render.
                SectionValType = data.Type;
                // Find the index of the selected pair in the list
                var linkIndex = SectionData.FirstOrDefault(pair => pair.Type == data.Type);
                // The position is found by Type text, so when two rows share a Type, the first
                // one's index is used.
                if (linkIndex?.Type != null)
                {
                    SelectedRowIndex = SectionData.ToList().FindIndex(pair => pair.Type == linkIndex.Type);

                }

                // C# does not allow await inside a lock, so the callback's task is started without
                // being awaited.
                SelectedData.InvokeAsync(Newtonsoft.Json.JsonConvert.SerializeObject(searchdata));
            }
        }   
        
        /// <summary>
        /// Moves the selection with the arrow keys. Under a real category it skips rows that the
        /// table hides and stays put if no visible row lies that way. Under Total every queued row
        /// is visible, so it steps by one. Example: kinds [Issues, Warnings, Issues] with Issues
        /// chosen at index 0; ArrowDown tests 1, rejects it and lands on 2.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
{
    if (e.Key == "ArrowUp" && SelectedRowIndex > 0)
    {
        if (SelectedCategory != Category.Total)
        {
            int index = SelectedRowIndex;
            do
            {
                index--;
            } while (index >= 0 && !IsValidRow(index));
            if (index >= 0)
            {
                SelectedRowIndex = index;
            }
        }
        else
        {
            // Every queued row shows under Total, so no skipping is needed.
            SelectedRowIndex--;
        }
        // FocusRow runs SelectFilter, which highlights the row and sends its filter as if it had
        // been clicked.
        await FocusRow(SelectedRowIndex);
    }
    else if (e.Key == "ArrowDown" && SelectedRowIndex < SectionData.Count - 1)
    {
        if (SelectedCategory != Category.Total)
        {
            int index = SelectedRowIndex;
            do
            {
                index++;
            } while (index < SectionData.Count && !IsValidRow(index));
            // If the scan ran past the end, the old index is kept and the same row is sent again.
            if (index < SectionData.Count)
            {
                SelectedRowIndex = index;
            }
        }
        else
        {
            SelectedRowIndex++;
        }
        await FocusRow(SelectedRowIndex);
    }
}

/// <summary>
/// A row counts as visible under a real category when its kind matches and its count is positive.
/// Out-of-range indexes are rejected here, which ends the scans in HandleKeyDown.
/// </summary>
private bool IsValidRow(int index)
{
    if (index >= 0 && index < SectionData.Count)
    {
        // ElementAt walks the queue from the front each time, in the same order as rendering.
        var row = SectionData.ElementAt(index);
        return row.category == SelectedCategory && row.PercentageAndCount.Key > 0;
    }
    return false;
}

        /// <summary>
        /// Ignores indexes outside the queue, such as -1, and otherwise selects that row through
        /// SelectFilter.
        /// </summary>
        private async Task FocusRow(int selectedRowIndex)
        {
            if (selectedRowIndex >= 0 && selectedRowIndex < SectionData.Count)
            {
                var selectedData = SectionData.ElementAt(selectedRowIndex);
                await SelectFilter(selectedData);
            }
        }

        /// <summary>
        /// Draws the export button, the four category buttons with their counts and, when rows
        /// exist, the issue table. With an empty queue a NotFound message takes the table's place.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-outline-primary d-flex justify-content-evenly align-items-center ms-1 br-4");
            builder.AddAttribute(2, "type", "submit");
            builder.AddAttribute(3, "style", "position: absolute; left: 170px !important; top: 4px !important;");
            // An EventCallback lets Blazor await ExportCSV and re-render after it.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCSV));
            builder.AddMarkupContent(5, "<img src=\"Images/export-white.png\" class=\"me-1\"> ");
            builder.AddContent(6, Term("issues-UR.export"));
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex justify-content-end");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "btn-group btn-group-sm");
            builder.AddAttribute(11, "role", "group");
            builder.AddAttribute(12, "aria-label", "Basic example");

            // Fixed order of the category buttons, with the term key for each label.
            var categoryButtons = new[]
            {
                (Category.Issues, "issues-UR.issues"),
                (Category.Warnings, "issues-UR.warnings"),
                (Category.Opportunity, "issues-UR.opportunities"),
                (Category.Total, "issues-UR.total")
            };

            // Sequence numbers 13 to 19 repeat for each button. Blazor accepts this in loops
            // because the same code position emits them.
            foreach (var (buttonCategory, termKey) in categoryButtons)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                // The selected category's button gets the "bgcolorselected" class.
                builder.AddAttribute(15, "class", "btn bgcolor google-analytics-btn me-1 " + (SelectedCategory.Equals(buttonCategory) ? "bgcolorselected" : ""));
                // A foreach variable is new on each pass, so each lambda keeps its own button's
                // category.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSelectedCategory(buttonCategory)));
                builder.AddContent(17, Term(termKey));
                builder.AddContent(18, ": ");
                // The count is computed under the lock at render time, from the queue as it stands
                // then.
                builder.AddContent(19, GetCategoryCount(buttonCategory));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card  overflow-hidden");
            // With rows, the table is drawn; otherwise the else branch shows the no-data message.
            if (SectionData.Count != 0)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "table-responsive text-nowrap");
                builder.AddAttribute(24, "id", "both-scrollbars-example");
                builder.OpenElement(25, "table");
                // Arrow keys reach HandleKeyDown only while focus is inside the table; rows take
                // focus through their tabindex.
                builder.AddAttribute(26, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                builder.AddAttribute(27, "class", "table-issues table table-striped table-bordered sidebarTable");
                builder.AddAttribute(28, "id", "UR-Issues");
                builder.AddElementReferenceCapture(29, reference => IssuesTableRef = reference);

                builder.OpenElement(30, "thead");
                builder.OpenElement(31, "tr");
                foreach (var headerKey in new[] { "issues-UR.issue-name", "issues-UR.issue-type", "issues-UR.issue-priority", "issues-UR.urls", "issues-UR.percent-of-totals" })
                {
                    builder.OpenElement(32, "th");
                    builder.AddContent(33, Term(headerKey));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(34, "tbody");
                builder.AddAttribute(35, "class", "table-border-bottom-0");
                // Checks the queue again before drawing rows. Otherwise a NotFound message is
                // placed in the table body.
                if (SectionData != null && SectionData.Count > 0)
                {
                    builder.OpenComponent<Virtualize<RightPanelData>>(36);
                    // Virtualize receives an array copy, so later Clear and Enqueue calls do not
                    // change what it enumerates. It builds only the rows in view.
                    builder.AddAttribute(37, "Items", (ICollection<RightPanelData>)SectionData.ToArray());
                    // Each virtualized item is drawn by RenderIssueRow, which may draw nothing for
                    // a row hidden by the category filter.
                    builder.AddAttribute(38, "ChildContent", (RenderFragment<RightPanelData>)(data => rowBuilder => RenderIssueRow(rowBuilder, data)));
                    builder.CloseComponent();
                }
                else
                {
                    // Sequence numbers 39 to 41 differ from those of the outer NotFound, as each
                    // code position needs its own.
                    builder.OpenComponent<NotFound>(39);
                    builder.AddAttribute(40, "Message", "");
                    builder.AddAttribute(41, "Heading", Term("issues-UR.no-data"));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "mt-4");
                builder.OpenComponent<NotFound>(44);
                builder.AddAttribute(45, "Message", "");
                builder.AddAttribute(46, "Heading", Term("issues-UR.no-data"));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one table row, or nothing when the row is hidden. Under Total a positive-count row
        /// of any real kind is shown. Under a real category only matching rows with a positive
        /// count show, so a Warnings row is skipped while Issues is chosen.
        /// </summary>
        private void RenderIssueRow(RenderTreeBuilder builder, RightPanelData data)
        {
            bool showInTotal = data != null && data.PercentageAndCount.Key > 0 && SelectedCategory == Category.Total;

            if (showInTotal)
            {
                if (data.category != Category.Issues && data.category != Category.Warnings && data.category != Category.Opportunity)
                {
                    return;
                }
            }
            else if (data.category != SelectedCategory || data.PercentageAndCount.Key <= 0)
            {
                return;
            }

            // tabindex lets a row take keyboard focus so arrow keys reach the table's keydown
            // handler.
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "tabindex", "0");
            // A click selects the row in the same way as the arrow keys.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectFilter(data)));
            // A row is marked selected by Type text, so rows sharing a Type are all marked.
            builder.AddAttribute(3, "class", data.Type == SectionValType ? "selected" : "");

            builder.OpenElement(4, "td");
            builder.AddContent(5, data.Type.ToString());
            builder.CloseElement();

            builder.OpenElement(6, "td");
            builder.OpenElement(7, "span");
            // Icon by kind, then the kind's name. A kind outside the three gets only the name.
            if (data.category == Category.Issues)
            {
                builder.AddMarkupContent(8, "<img src=\"Images/Issues.png\">");
            }
            else if (data.category == Category.Warnings)
            {
                builder.AddMarkupContent(9, "<img src=\"Images/Warning.png\">");
            }
            else if (data.category == Category.Opportunity)
            {
                builder.AddMarkupContent(10, "<img src=\"Images/exclamation-20.png\">");
            }
            builder.CloseElement();
            builder.AddContent(11, data.category.ToString());
            builder.CloseElement();

            builder.OpenElement(12, "td");
            builder.OpenElement(13, "span");
            // Icon by priority, then the priority's name.
            if (data.Priority == Priority.Low)
            {
                builder.AddMarkupContent(14, "<img src=\"Images/p-low.png\">");
            }
            else if (data.Priority == Priority.High)
            {
                builder.AddMarkupContent(15, "<img src=\"Images/p-high.png\">");
            }
            else if (data.Priority == Priority.Medium)
            {
                builder.AddMarkupContent(16, "<img src=\"Images/p-medium.png\">");
            }
            builder.CloseElement();
            builder.AddContent(17, data.Priority.ToString());
            builder.CloseElement();

            builder.OpenElement(18, "td");
            // Affected count, the Key of PercentageAndCount.
            builder.AddContent(19, data.PercentageAndCount.Key);
            builder.CloseElement();

            builder.OpenElement(20, "td");
            // Whole-percent share from Parcent, followed by a literal "%".
            builder.AddContent(21, data.PercentageAndCount.Value);
            builder.AddMarkupContent(22, "%");
            builder.CloseElement();

            builder.CloseElement();
        }

    }
}
