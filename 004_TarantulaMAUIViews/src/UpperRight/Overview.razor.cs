/*
 * Keeps a snapshot of crawl results for the upper-right overview panel. On initialization it
 * subscribes to the controller's crawl-ended event, hands a tick handler to the base component's
 * timer for its area, and takes a first snapshot. Each refresh, from a timer tick or the end of
 * the crawl, copies the spider's links, pages and page infos into lists, merges page titles per
 * link id, and rebuilds the summary counts before the section and image data. Every read checks
 * Controller.Spider for null, so with no spider the lists are empty and the counts are zero.
 */
using Page = TarantulaDb.PageManager.Page;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using static TarantulaDb.LinkManager;
using static TarantulaDb.PageImageManager;
using static TarantulaDb.PageManager;
using static Tarantula_MAUI.Globals;
using Timer = System.Timers.Timer;
using static Spider.Site;
using Link = TarantulaDb.LinkManager.Link;
using Type = TarantulaDb.LinkManager.Type;

namespace Tarantula_MAUI.Views.UpperRight
{
    public partial class Overview : BaseComponent, IDisposable
    {
        ElementReference IssuesTableRef;

        bool IsCollapseDisabled { get; set; } = false;
        /// <summary>
        /// Each of these section flags starts false and, in this class, changes only through its
        /// matching OnCollapsed callback below.
        /// </summary>
        bool IsCollapsedSummary { get; set; } = false;   
        bool IsCollapsedCrawlData { get; set; } = false;
        bool IsCollapsedInternal { get; set; } = false;
        bool IsCollapsedExternal { get; set; } = false;
        bool IsCollapsedSecurity { get; set; } = false;
        bool IsCollapsedResponseCode { get; set; } = false;
        bool IsCollapsedResponseCodeInternalExternal { get; set; } = false;
        bool IsCollapsedResponseCodeInternal { get; set; } = false;
        bool IsCollapsedResponseCodeExternal { get; set; } = false;
        bool IsCollapsedURL { get; set; } = false;
        bool IsCollapsedPageTitle { get; set; } = false;
        bool IsCollapsedMetaDes { get; set; } = false;
        bool IsCollapsedMetaKey { get; set; } = false;
        bool IsCollapsedH1 { get; set; } = false; 
        bool IsCollapsedContent { get; set; } = false;
        bool IsCollapsedImage { get; set; } = false;
        bool IsCollapsedCanonicals { get; set; } = false;
        bool IsCollapsedPagination { get; set; } = false;
        bool IsCollapsedDirectives { get; set; } = false;
        bool IsCollapsedHreflang { get; set; } = false;
        bool IsCollapsedAMP { get; set; } = false;
        bool ShowOverflow { get; set; } = false;

        [Parameter] public EventCallback<string> SelectedData { get; set; }

        /// <summary>
        /// Each callback stores the state it is given as is, so the flag always follows the last
        /// value passed in.
        /// </summary>
        void OnCollapsedSummary(bool state) { IsCollapsedSummary = state; }
        void OnCollapsedCrawlData(bool state) { IsCollapsedCrawlData = state; }
        void OnCollapsedInternal(bool state) { IsCollapsedInternal = state; }
        void OnCollapsedExternal(bool state) { IsCollapsedExternal = state; }
        void OnCollapsedSecurity(bool state) { IsCollapsedSecurity = state; }
        void OnCollapsedResponseCode(bool state) { IsCollapsedResponseCode = state; }
        void OnCollapsedResponseCodeInternalExternal(bool state) { IsCollapsedResponseCodeInternalExternal = state; }
        void OnCollapsedResponseCodeInternal(bool state) { IsCollapsedResponseCodeInternal = state; }
        void OnCollapsedResponseCodeExternal(bool state) { IsCollapsedResponseCodeExternal = state; }
        void OnCollapsedURL(bool state) { IsCollapsedURL = state; }
        void OnCollapsedPageTitle(bool state) { IsCollapsedPageTitle = state; }
        void OnCollapsedMetaDes(bool state) { IsCollapsedMetaDes = state; }
        void OnCollapsedMetaKey(bool state) { IsCollapsedMetaKey = state; }
        void OnCollapsedH1(bool state) { IsCollapsedH1 = state; }
        void OnCollapsedContent(bool state) { IsCollapsedContent = state; }
        void OnCollapsedImage(bool state) { IsCollapsedImage = state; }
        void OnCollapsedCanonicals(bool state) { IsCollapsedCanonicals = state; }
        void OnCollapsedPagination(bool state) { IsCollapsedPagination = state; }
        void OnCollapsedDirectives(bool state) { IsCollapsedDirectives = state; }
        void OnCollapsedHreflang(bool state) { IsCollapsedHreflang = state; }
        void OnCollapsedAMP(bool state) { IsCollapsedAMP = state; }
        /// <summary>
        /// Subscribing and connecting the timer come before the first CrawlData call, so the first
        /// render already has counts instead of waiting for a tick.
        /// </summary>
        protected override void OnInitialized()
        {
            Controller.CrawlEnded += Controller_CrawlEnded;
            ConnectTimer(Timer_Elapsed, Globals.Areas.UpperRight);
            CrawlData();
        }

        private void Controller_CrawlEnded()
        {
            // The counts are taken again, since the last tick may have come before the last
            // links. Raised on the crawler's thread, so the re-render goes through the renderer's
            // dispatcher.
            CrawlData();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removes the handler added in OnInitialized, so the controller does not keep calling into
        /// a disposed component.
        /// </summary>
        public void Dispose() => Controller.CrawlEnded -= Controller_CrawlEnded;

        /// <summary>
        /// Only refreshes the fields; unlike the crawl-ended handler, it requests no re-render
        /// here.
        /// </summary>
        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            CrawlData();
        }

        
        /// <summary>
        /// The three list copies are taken before the title merge and the summary, and the summary
        /// is rebuilt before the section and image data.
        /// </summary>
        private void CrawlData()
        {
            
            GetLinks();
            GetPages();
            GetPageInfos();
            GetPageTitles();
            HtmlSummary();
            GetAllSectionData();
            ImageData();
        }

       
        /// <summary>
        /// Summary is replaced by a new list on each call, so rows do not pile up across ticks;
        /// eight rows are added in a fixed order.
        /// </summary>
        private void HtmlSummary()
        {
            Summary = new List<RightPanelData>();
            RightPanelData data = new RightPanelData();
            int totalUrlsEncountered = Controller.Spider != null ? Controller.Spider.Links.Values.Count() : 0;
            // Term can yield null, in which case the row gets an empty label instead of null.
            AddSummary(data, totalUrlsEncountered, Term("overviewCS.total-url-encountered") ?? "");
            RightPanelData blockedData = new RightPanelData();
            // Robots-blocked links are split by Type, so a link whose Type is neither Internal nor
            // External is counted in neither row.
            int totalBlockedRobotsInternal = Controller.Spider != null ? Controller.Spider.Links.Count(x => x.Value.BlockedByRobots && x.Value.Type == Type.Internal) : 0;
            AddSummary(blockedData, totalBlockedRobotsInternal, Term("overviewCS.total-internal-blocked-robots") ?? "");
            RightPanelData blockedDataExternal = new RightPanelData();
            int totalBlockedRobotsExternal = Controller.Spider != null ? Controller.Spider.Links.Count(x => x.Value.BlockedByRobots && x.Value.Type == Type.External) : 0;
            AddSummary(blockedDataExternal, totalBlockedRobotsExternal, Term("overviewCS.total-external-blocked-robots") ?? "");
            RightPanelData dataCrawlCount = new RightPanelData();
            // Crawled means taken from the queue: for example, 120 total links with 30 pending
            // gives 90.
            int crawlingCount = Controller.Spider != null ? Controller.Spider.TotalLinksCount - Controller.Spider.PendingLinksCount : 0;
            AddSummary(dataCrawlCount, crawlingCount, Term("overviewCS.total-urls-crawled") ?? "");
            RightPanelData dataLinkCountInternal = new RightPanelData();
            int intLinks = Controller.Spider != null ? Controller.Spider.Links.Count(x => x.Value.Type == Type.Internal) : 0;
            AddSummary(dataLinkCountInternal, intLinks, Term("overviewCS.total-internal-urls") ?? "");
            RightPanelData dataLinkCountExternal = new RightPanelData();
            int extLinks = Controller.Spider != null ? Controller.Spider.Links.Count(x => x.Value.Type == Type.External) : 0;
            AddSummary(dataLinkCountExternal, extLinks, Term("overviewCS.total-external-urls") ?? "");
            RightPanelData dataLinkCountInternalIndex = new RightPanelData();
            // Internal links are split into indexable and non-indexable by comparing Indexable
            // with true and with false.
            int intlinkCountIndex = Controller.Spider != null ? Controller.Spider.Links.Count(x => x.Value.Type == Type.Internal && x.Value.Indexable == true) : 0;
            AddSummary(dataLinkCountInternalIndex, intlinkCountIndex, Term("overviewCS.total-internal-indexable-urls") ?? "");
            RightPanelData dataLinkCountNon = new RightPanelData();
            int intlinkCountNonIndex = Controller.Spider != null ? Controller.Spider.Links.Count(x => x.Value.Type == Type.Internal && x.Value.Indexable == false) : 0;
            AddSummary(dataLinkCountNon, intlinkCountNonIndex, Term("overviewCS.total-internal-non-indexable-urls") ?? "");
        }
       
        private void GetLinks()
        {
            // ToList copies the values into a new list, so later reads of Links do not walk the
            // spider's collection while it grows.
            Links = Controller.Spider != null ? Controller.Spider.Links.Values.ToList() : new List<Link>();
        }

        private void GetPages()
        {
            Pages = Controller.Spider != null ? Controller.Spider.Pages.Values.ToList() : new List<Page>();
        }
        private void GetPageInfos()
        {
            PageInfos = Controller.Spider != null ? Controller.Spider.PageInfos.Values.ToList() : new List<PageInfo>();
        }

        private void GetPageTitles()
        {
            // PageInfos is checked as well as Spider, since this method reads the dictionary
            // itself and not a copied list.
            if (Controller.Spider != null && Controller.Spider.PageInfos != null)
            {
                // The pairs are copied with ToList first, so the loop walks a fixed snapshot.
                foreach (var item in Controller.Spider.PageInfos.ToList())
                {
                    // The key's Id, not the key object, indexes PageTitlesList.
                    int linkId = item.Key.Id;
                    // Title holds a serialized dictionary; an empty title, or a null result from
                    // DeserializeToDictionary, becomes an empty dictionary, so AddOrUpdate never
                    // receives null.
                    Dictionary<string, string> TitlesListData = !string.IsNullOrEmpty(item.Value.Page.Title) ?
                                                                  Globals.DeserializeToDictionary(item.Value.Page.Title) ?? new Dictionary<string, string>()
                                                                  : new Dictionary<string, string>();

                    // A new id stores the parsed dictionary; for a known id, matching keys are
                    // overwritten in place and older keys are kept: old {en: A, de: B} with new
                    // {en: C} becomes {en: C, de: B}.
                    PageTitlesList.AddOrUpdate(linkId, TitlesListData, (key, oldValue) =>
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
        /// Flattens every page's image collection into one list, replacing Images inside
        /// lock(locker) so other code holding the same lock never sees a half-built list.
        /// </summary>
        private void GetImages()
        {
            lock (locker)
            {
                Images = Controller.Spider != null ? Controller.Spider.PageImages.SelectMany(kv => kv.Value).ToList() : new List<PageImage>();
            }

        }
       

    }
}
