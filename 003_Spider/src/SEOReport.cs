/*
 * Builds the data for an SEO audit report of one crawled site. GetSEOReportData first copies the
 * crawl's links, pages, page infos and HTML-validation results out of Site and parses every page
 * title. It then fills the public counters, each paired with an icon path ("assets/accept.png" or
 * "assets/remove.png"), and for some checks an HTML table-row string. Most checks count links by
 * status code, type or URL shape, or count pages by substrings of their HTML or by their parsed
 * title and meta description. Three checks do network work: reading the stored response of a 404
 * link, looking up the sitemap through Sitemap, and sending stylesheets to the W3C validator. The
 * row builders read Links, PageInfos and TitlesList, so they depend on GetSEOReportData having
 * loaded those first.
 */
using static Spider.Issues;
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text;
using static TarantulaDb.LinkManager;
using Newtonsoft.Json;
using static TarantulaDb.PageImageManager;
using static TarantulaDb.PageManager;
using static TarantulaDb.SiteManager;
using Site = Spider.Site;
using Type = TarantulaDb.LinkManager.Type;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha;
using Newtonsoft.Json.Linq;
using Google.Apis.AnalyticsData.v1beta;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using System.Data;
using HtmlAgilityPack;
using System.Net.Http;
using System.Net;

namespace Spider
{
    /// <summary>
    /// Holds the results of one report run. A string field still at string.Empty means its check
    /// has not set it, except the two W3C icons, which start as accept.png.
    /// </summary>
    public class SEOReport
    {
        /// <summary>
        /// Term dereferences this object for every yes/no/none text, so it must be assigned before
        /// GetSEOReportData runs.
        /// </summary>
        public Belrolia.Belrolia Belrolia;
        /// <summary>
        /// The loaders fall back to empty collections when this is null, but GetSEOReportData also
        /// reads Site._site, and IsRobotHasSitemap reads Site.StartUrl, directly.
        /// </summary>
        public Site Site;
        public string Title;
        public int NumberOf4XXStatusCodeLinks;
        public int NumberOf5XXStatusCodeLinks;
        public string NumberOf4XXStatusCodeLinksIcons = string.Empty;
        public string NumberOf5XXStatusCodeLinksIcons = string.Empty;
        public string Is404SetUp = string.Empty;
        public string Is404SetUpIcon = string.Empty;
        public string IsRobot = string.Empty;
        public string IsRobotIcon = string.Empty;
        public string IsSitemap = string.Empty;
        public string IsSitemapIcon = string.Empty;
        public string NumberOfResourceRestrictedFromIndexingIcon = string.Empty;
        public int NumberOfResourceRestrictedFromIndexing;
        public string IswwwNonwww = string.Empty;
        public string IswwwNonwwwIcon = string.Empty;
        public string IsHttps = string.Empty;
        public string IsHttpsIcon = string.Empty;
        /// <summary>
        /// Holds the icon for the 302 count in NumberOfPageWith302, whatever its name says.
        /// </summary>
        public string NumberOfPageWith303Icon = string.Empty;
        public int NumberOfPageWith302;
        public string NumberOfPageWith301Icon = string.Empty;
        public int NumberOfPageWith301;
        public string NumberOfPageWithMetaRefreshIcon = string.Empty;
        public int NumberOfPageWithMetaRefresh;
        public string NumberOfPageWithRelCanonicalIcon = string.Empty;
        public int NumberOfPageWithRelCanonical;
        public string NumberOf4xxPageIcon = string.Empty;
        public int NumberOf4xxPage;
        public string Resource4xxDataRow = string.Empty;
        public int BrokenLinksD;
        public string BrokenLinksDIcon = string.Empty;
        public int DofollowExternalLinksD;
        public string DofollowExternalLinksDIcon = string.Empty;
        public int PagesWithExcessiveNumberOfLinks;
        public string PagesWithExcessiveNumberOfLinksIcon = string.Empty;
        public int DofollowExternalLinks;
        public string DofollowExternalLinksIcon = string.Empty;
        public string IsMobileFriendly = string.Empty;
        public string IsMobileFriendlyIcon = string.Empty;
        public int PagesWithMultipleCanonicalURLs;
        public string PagesWithMultipleCanonicalURLsIcon = string.Empty;
        public int TooBigPages;
        public string TooBigPagesIcon = string.Empty;
        public int DynamicURLs;
        public string DynamicURLsIcon = string.Empty;
        public int TooLongURLs;
        public string TooLongURLsIcon = string.Empty;
        public int BrokenImages;
        public string BrokenImagesIcon = string.Empty;
        public int EmptyTitleTags;
        public string EmptyTitleTagsIcon = string.Empty;
        public int DuplicateTitles;
        public string DuplicateTitlesIcon = string.Empty;
        public int TooLongTitles;
        public string TooLongTitlesIcon = string.Empty;
        public int EmptyMetaDescription;
        public string EmptyMetaDescriptionIcon = string.Empty;
        public int DuplicateMetaDescriptions;
        public string DuplicateMetaDescriptionsIcon = string.Empty;
        public int TooLongMetaDescription;
        public string TooLongMetaDescriptionIcon = string.Empty;
        public int PagesWithFrames;
        public string PagesWithFramesIcon = string.Empty;
        public int EmptyAltText;
        public string EmptyAltTextIcon = string.Empty;
        public int PagesWithW3CHTMLErrorsAndWarnings;
        /// <summary>
        /// These two icons start as accept.png and are overwritten near the end of
        /// GetSEOReportData, once the validation counts are known.
        /// </summary>
        public string PagesWithW3CHTMLErrorsAndWarningsIcon = "assets/accept.png";
        public int PagesWithW3CCSSErrorsAndWarnings;
        public string PagesWithW3CCSSErrorsAndWarningsIcon = "assets/accept.png";
        /// <summary>
        /// GetCSSError overwrites both counts for each stylesheet it validates and writes them
        /// straight into that stylesheet's table row.
        /// </summary>
        public int CssErrorCount = 0;
        public int CssWarningCount = 0;
        /// <summary>
        /// Each Row field holds a fragment of HTML &lt;tr&gt; elements with at most ten rows. URLs,
        /// titles and anchors are HTML-encoded before insertion.
        /// </summary>
        public string PagesCanonicalRow = string.Empty;
        public string PagesWithW3CHTMLErrorsAndWarningsRow = string.Empty;
        public string PagesWithW3CCSSErrorsAndWarningsRow = string.Empty;
        public string DofollowExternalLinksRow = string.Empty;
        public string BrokenLinksRow = string.Empty;
        public string PageWithExcessLinksRow = string.Empty;
        public string TooLongTitlesRow = string.Empty;
        public string RobotName = "TARANTULA SEO SPIDER";
        /// <summary>
        /// The shared client sends the validator requests in GetCSSError and the requests in
        /// GetBrokenLinksCount.
        /// </summary>
        private HttpClient _client = Globals.Client;
        private string RobotUrl { get; set; } = string.Empty;

        public List<Link> Links { get; set; } = new();
        public List<Page> Pages { get; set; } = new();
        /// <summary>
        /// Keyed by Link, whose Id is also the key into TitlesList. GetPageInfos assigns Site's
        /// dictionary itself rather than building a new one.
        /// </summary>
        public Dictionary<Link, Site.PageInfo> PageInfos { get; set; } = new();
        public List<PageImage> Images { get; set; } = new();
        /// <summary>
        /// Maps a link Id to that page's title, parsed from JSON into a dictionary. Every reader
        /// uses only the first value.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> TitlesList { get; set; } = new();
        /// <summary>
        /// Per-link HTML validation counts (IssuesCount, WarningsCount), taken from Site.Issues.
        /// </summary>
        private ConcurrentDictionary<Link, SEOReportData> IssuesLinkData { get; set; } = new();

        private void GetLinks()
        {
            // ToList takes a snapshot, so links the crawl adds later are not seen until GetLinks
            // runs again.
            Links = this.Site != null
                               ? this.Site.Links.Values.ToList()
                               : new List<Link>();
        }

        private void GetPages()
        {
            Pages = this.Site != null
                               ? this.Site.Pages.Values.ToList()
                               : new List<Page>();
        }

        private void GetPageInfos()
        {
            PageInfos = this.Site != null
                ? this.Site.PageInfos
                : new Dictionary<Link, Site.PageInfo>();
        }

        private void GetIssuesdata()
        {
            // Shares the ConcurrentDictionary instance held by Site.Issues instead of copying it.
            IssuesLinkData = this.Site != null        
                ? this.Site.Issues.IssuesLinkData
                : new ConcurrentDictionary<Link, SEOReportData>();
        }

        /// <summary>
        /// The order of steps matters. The loaders fill Links and PageInfos, GetTitle builds
        /// TitlesList from PageInfos, and GetCSSError reads both. The row builders at the end read
        /// everything loaded before them.
        /// </summary>
        public async Task GetSEOReportData()
        {
            GetLinks();
            GetPages();
            GetPageInfos();
            GetTitle();
            GetIssuesdata();
            // Fills PagesWithW3CCSSErrorsAndWarnings and its row string. The returned total is not
            // used here.
            await GetCSSError();
            // Title is the first entry of the home page's parsed title dictionary; an empty crawl
            // has no home page and gets an empty title. GetTitle must run first, because
            // TitlesList is rebuilt there.
            var homeId = PageInfos.Keys.FirstOrDefault()?.Id ?? 0;
            Title = TitlesList.ContainsKey(homeId)
                ? TitlesList[homeId].Count() > 0 ? TitlesList[homeId].FirstOrDefault().Value.Trim() : string.Empty
                : string.Empty;
            // The range is half-open: 404 and 499 count, while 400 counts and 500 falls to the
            // next line's range.
            NumberOf4XXStatusCodeLinks = Links.Where(x => x.StatusCode >= 400 && x.StatusCode < 500).Count();
            // Most checks below use the same rule: any count above 0 gives remove.png, and 0 gives
            // accept.png.
            NumberOf4XXStatusCodeLinksIcons = NumberOf4XXStatusCodeLinks > 0 ? "assets/remove.png" : "assets/accept.png";

            NumberOf5XXStatusCodeLinks = Links.Where(x => x.StatusCode >= 500 && x.StatusCode < 600).Count();
            NumberOf5XXStatusCodeLinksIcons = NumberOf5XXStatusCodeLinks > 0 ? "assets/remove.png" : "assets/accept.png";

            // This call also sets IsMobileFriendly and its icon as a side effect, so those fields
            // stay empty until it has run.
            Is404SetUp = await CheckIs404SetUpAndMobileFriendly();
            // The check returns Term("yes") or Term("no"), so comparing against the same Term text
            // keeps the icon correct whatever language Belrolia supplies.
            Is404SetUpIcon = Is404SetUp == Term("yes") ? "assets/accept.png" : "assets/remove.png";

            //robot
            if (this.Site._site != null)
            {
                // Uses the literal "Yes"/"No" rather than Term. When Site._site is null, both
                // robot fields stay empty.
                IsRobot = this.Site._site.HasRobots ? "Yes" : "No";
                IsRobotIcon = IsRobot == "Yes" ? "assets/accept.png" : "assets/remove.png";
            }

            //sitemap
            IsSitemap = await IsRobotHasSitemap();
            // The sitemap check answers through Term like the 404 check, so it is compared the
            // same way.
            IsSitemapIcon = IsSitemap == Term("yes") ? "assets/accept.png" : "assets/remove.png";

            //NumberOfResourcesRestrictedFromIndexing
            NumberOfResourceRestrictedFromIndexing = Links.Where(x => x.Indexable == false).Count();
            NumberOfResourceRestrictedFromIndexingIcon = NumberOfResourceRestrictedFromIndexing > 0 ? "assets/remove.png" : "assets/accept.png";

            //IswwwNonwww
            IswwwNonwww = Links.Where(x => x.Www == "www.").Count() > 0 ? Term("yes") ?? "" : Term("no") ?? "";
            IswwwNonwwwIcon = Links.Where(x => x.Www == "www.").Count() > 0 ? "assets/accept.png" : "assets/remove.png";

            // The same any-one rule applies: a single secure link among otherwise plain links
            // gives Yes.
            IsHttps = Links.Where(x => x.IsSecure).Count() > 0 ? Term("yes") ?? "" : Term("no") ?? "";
            IsHttpsIcon = Links.Where(x => x.IsSecure).Count() > 0 ? "assets/accept.png" : "assets/remove.png";

            //NumberOfPagesWith302
            NumberOfPageWith302 = Links.Where(x => x.StatusCode == 302).Count();
            NumberOfPageWith303Icon = NumberOfPageWith302 > 0 ? "assets/remove.png" : "assets/accept.png";

            //NumberOfPagesWith301
            NumberOfPageWith301 = Links.Where(x => x.StatusCode == 301).Count();
            NumberOfPageWith301Icon = NumberOfPageWith301 > 0 ? "assets/remove.png" : "assets/accept.png";

            //NumberOfPagesWithMetaRefresh
            NumberOfPageWithMetaRefresh = PageInfos.Values.Where(x => x.Page.Html.Contains("meta http-equiv=\"refresh\"")).Count();
            // An exact, case-sensitive substring match on the double-quoted form, so a tag written
            // with single quotes or in capitals is not counted.
            NumberOfPageWithMetaRefreshIcon = NumberOfPageWithMetaRefresh > 0 ? "assets/remove.png" : "assets/accept.png";

            //NumberOfPagesWithRelCanonical
            NumberOfPageWithRelCanonical = PageInfos.Values.Where(x => x.Page.Html.Contains("rel=\"canonical\"")).Count();
            // Uses the same exact substring rule. Any page holding rel="canonical" turns this icon
            // to remove.png.
            NumberOfPageWithRelCanonicalIcon = NumberOfPageWithRelCanonical > 0 ? "assets/remove.png" : "assets/accept.png";

            //NumberOf4xxPageStatusCodeLinks
            NumberOf4xxPage = Links.Where(x => x.StatusCode == 404).Count();
            // Counts status 404 only. A 410, for example, is in NumberOf4XXStatusCodeLinks but not
            // here.
            NumberOf4xxPageIcon = NumberOf4xxPage > 0 ? "assets/remove.png" : "assets/accept.png";
            // Lists the first ten of the same 404 links as table rows.
            Resource4xxDataRow = GetResource4xxDataRows();

            //NumberOfBrokenLinks
            BrokenLinksD = Links.Where(x => x.StatusCode > 400).Count();
            // Strictly greater than 400: 401 and 503 count, and 400 itself does not.
            BrokenLinksDIcon = BrokenLinksD > 0 ? "assets/remove.png" : "assets/accept.png";

            //NumberOfPageWithExcessLinks
            PagesWithExcessiveNumberOfLinks = PageInfos.Where(x => x.Value.Links.Count() > 50).Count();
            // Counts every link on the page, internal and external. A page with 51 links counts
            // and one with 50 does not.
            PagesWithExcessiveNumberOfLinksIcon = PagesWithExcessiveNumberOfLinks > 0 ? "assets/remove.png" : "assets/accept.png";
            //NumberOfDofollowExternalLinks
            DofollowExternalLinks = Links.Where(x => !x.NoFollow && x.Type == Type.External).Count();
            // External links without nofollow. Here any such link gives remove.png.
            DofollowExternalLinksIcon = DofollowExternalLinks > 0 ? "assets/remove.png" : "assets/accept.png";

            //PagesWithMultipleCanonicalURLs
            PagesWithMultipleCanonicalURLs = PageInfos.Where(x => x.Value.Page.MultipleCanonicals == true).Count();
            // Relies on the MultipleCanonicals flag stored with each page, not on the HTML.
            PagesWithMultipleCanonicalURLsIcon = PagesWithMultipleCanonicalURLs > 0 ? "assets/remove.png" : "assets/accept.png";

            //TooBigPages
            TooBigPages = PageInfos.Where(x => x.Value.Page.ContentSize / 1024 > 10000).Count();
            // A page counts once ContentSize / 1024 exceeds 10000. For example, a ContentSize of
            // 10,300,000 gives about 10058 and counts.
            TooBigPagesIcon = TooBigPages > 0 ? "assets/remove.png" : "assets/accept.png";

            //DynamicURLs
            DynamicURLs = Links.Where(x => IsDynamicUrl(x.Url)).Count();
            // Dynamic means the URL has a query string, so a URL ending in ?id=3 counts and the
            // same path without it does not.
            DynamicURLsIcon = DynamicURLs > 0 ? "assets/remove.png" : "assets/accept.png";

            //TooLongURLs
            TooLongURLs = Links.Where(x => x.Url.Length > 1000).Count();
            // Measured in characters of the full stored URL, query included.
            TooLongURLsIcon = TooLongURLs > 0 ? "assets/remove.png" : "assets/accept.png";

            //BrokenImages
            BrokenImages = Links.Where(x => x.Resource == Resource.Image && x.StatusCode != 200).Count();
            // Any image status other than 200 counts, so a redirected image (301 or 302) is
            // counted alongside 404s.
            BrokenImagesIcon = BrokenImages > 0 ? "assets/remove.png" : "assets/accept.png";

            //EmptyTitleTags
            EmptyTitleTags = PageInfos.Where(x => string.IsNullOrEmpty(x.Value.Page.Title)).Count();
            // Tests the raw stored Title string, so only null or "" count here.
            EmptyTitleTagsIcon = EmptyTitleTags > 0 ? "assets/remove.png" : "assets/accept.png";

            //DuplicateTitles
            DuplicateTitles = PageInfos.Where(x => !string.IsNullOrEmpty(x.Value.Page.Title)).GroupBy(x => x.Value.Page.Title).Where(g => g.Count() > 1).Sum(g => g.Count());
            // Sums the size of every group of shared titles. Three pages sharing one title and two
            // sharing another give 5. Grouping uses the raw stored string.
            DuplicateTitlesIcon = DuplicateTitles > 0 ? "assets/remove.png" : "assets/accept.png";

            //TooLongTitles
            TooLongTitles = PageInfos.Where(x => TitlesList.GetValueOrDefault(x.Key.Id)?.Values.FirstOrDefault()?.Trim().Length > 55).Count();
            // Uses the first parsed title, trimmed. A page with no parsed title yields null, and a
            // null length is never greater than 55, so that page is not counted.
            TooLongTitlesIcon = TooLongTitles > 0 ? "assets/remove.png" : "assets/accept.png";

            //EmptyMetaDescription
            EmptyMetaDescription = PageInfos.Where(x => string.IsNullOrEmpty(x.Value.Page.MetaDescription) || x.Value.Page.MetaDescription == "{}").Count();
            // "{}" is the stored form of an empty JSON object, so it counts as empty along with
            // null and "".
            EmptyMetaDescriptionIcon = EmptyMetaDescription > 0 ? "assets/remove.png" : "assets/accept.png";
            //DuplicateMetaDescriptions
            DuplicateMetaDescriptions = PageInfos.Where(x => !string.IsNullOrEmpty(x.Value.Page.MetaDescription) && x.Value.Page.MetaDescription != "{}").GroupBy(x => x.Value.Page.MetaDescription).Where(g => g.Count() > 1).Sum(g => g.Count());
            // Uses the same group-sum rule as DuplicateTitles, on raw strings, with empty and "{}"
            // descriptions left out.
            DuplicateMetaDescriptionsIcon = DuplicateMetaDescriptions > 0 ? "assets/remove.png" : "assets/accept.png";

            //TooLongMetaDescriptions
            TooLongMetaDescription = PageInfos.Where(x => JsonConvert.DeserializeObject<Dictionary<string, string>>(x.Value.Page.MetaDescription)?.Values.FirstOrDefault()?.Trim().Length > 200).Count();
            // Parses MetaDescription as a JSON dictionary and measures its first value, trimmed.
            // Over 200 characters counts.
            TooLongMetaDescriptionIcon = TooLongMetaDescription > 0 ? "assets/remove.png" : "assets/accept.png";

            //PagesWithFrames
            PagesWithFrames = PageInfos.Values.Where(x => x.Page.Html.Contains("iframe")).Count();
            // Matches "iframe" anywhere in the HTML, including inside scripts or plain text, not
            // only as a tag.
            PagesWithFramesIcon = PagesWithFrames > 0 ? "assets/remove.png" : "assets/accept.png";

            //EmptyAltText
            EmptyAltText = PageInfos.Values.SelectMany(x => x.Images).Count(x => x.pageImage.AltText);
            // The AltText flag of each page image is the Count predicate, so an image counts when
            // that flag is true.
            EmptyAltTextIcon = EmptyAltText > 0 ? "assets/remove.png" : "assets/accept.png";

            // The row builders run last because they read Links, PageInfos, TitlesList and
            // IssuesLinkData as loaded above.
            PagesCanonicalRow = GetPagesCanonicalRow();
            PagesWithW3CHTMLErrorsAndWarningsRow = GetPagesWithW3CHTMLErrors();
            // Counts every page with HTML issues. The row string built just above covers at most
            // ten entries.
            PagesWithW3CHTMLErrorsAndWarnings = IssuesLinkData.Count(x => x.Key != null && x.Value.IssuesCount > 0);
            PagesWithW3CHTMLErrorsAndWarningsIcon = PagesWithW3CHTMLErrorsAndWarnings > 0 ? "assets/remove.png" : "assets/accept.png";
            // PagesWithW3CCSSErrorsAndWarnings was set by GetCSSError at the start of this method.
            PagesWithW3CCSSErrorsAndWarningsIcon = PagesWithW3CCSSErrorsAndWarnings > 0 ? "assets/remove.png" : "assets/accept.png";
            DofollowExternalLinksRow = GetDofollowExternalLinksRow();
            BrokenLinksRow = GetBrokenLinksRow();
            PageWithExcessLinksRow = GetPageWithExcessLinksRow();
            TooLongTitlesRow = GetTooLongTitlesRow();
        }
        //checkIs404SetUpMobileFriendly
        private async Task<string> CheckIs404SetUpAndMobileFriendly()
        {
            // The first crawled link with status 404 serves as the sample of the site's error
            // page.
            var link404 = Links.Where(x => x.StatusCode == 404).FirstOrDefault();
            if (link404 != null)
            {
                // That link must also be a key in PageInfos and carry a stored response in
                // Message; otherwise the else branch answers No.
                var page = PageInfos.TryGetValue(link404, out var page404);
                var page404Response = page404?.Message;
                if (page404Response != null)
                {
                    var content = await page404Response.Content.ReadAsStringAsync();

                    // Mobile friendliness is judged only by AMP markup on the 404 page's html tag,
                    // written either as "amp" or as the ⚡ symbol.
                    if (content.Contains("<html amp") || content.Contains("<html ⚡"))
                    {
                        IsMobileFriendly =  Term("yes") ?? "";
                        IsMobileFriendlyIcon = "assets/accept.png";
                    }
                    else
                    {
                        IsMobileFriendly = Term("no") ?? "";
                        IsMobileFriendlyIcon = "assets/remove.png";
                    }

                    // The page counts as a set-up 404 page when its body contains "404 Not Found"
                    // in any letter case.
                    if (Is404Page(content))
                        return Term("yes") ?? "";
                    return Term("no") ?? "";

                }
                else
                {
                    // Without a stored response, only the icon is set. The IsMobileFriendly text
                    // stays as it was, empty on a fresh object.
                    IsMobileFriendlyIcon = "assets/accept.png";
                    return Term("no") ?? "";
                }
            }
            else
            {
                // The same happens when no link returned 404: the icon becomes accept.png and the
                // text is left untouched.
                IsMobileFriendlyIcon = "assets/accept.png";
                return Term("no") ?? "";
            }
        }
        /// <summary>
        /// Yes when the site has a sitemap with content, found as the Sitemap view finds it: the
        /// robots.txt Sitemap line, else /sitemap.xml.
        /// </summary>
        private async Task<string> IsRobotHasSitemap()
        {
            var result = await new Sitemap(this.Site.StartUrl.Url).GetSiteMaps();
            // "emptydata" is treated as having no sitemap, just like a null or empty result.
            return !string.IsNullOrEmpty(result) && result != "emptydata" ? Term("yes") ?? "" : Term("no") ?? "";
        }

        private async Task<int> GetCSSError()
        {
            var tableRows = new StringBuilder();
            // At most ten stylesheets are sent to the validator per run.
            int maxIterations = 10;
            int iterationCount = 0;
            // Stylesheets are taken in Links order, so which ten get validated depends on crawl
            // order.
            var resources = Links.Where(x => x.Resource == Resource.Stylesheet).ToList().ToList();
            // Reset first so that a second run starts from zero instead of adding to the earlier
            // count.
            PagesWithW3CCSSErrorsAndWarnings = 0;
            foreach (var link in resources)
            {
                // The stylesheet URL is escaped so its own ? and & cannot break the validator's
                // query. out=text requests the plain-text answer parsed below.
                var addres = RemoteHosts.Url("https://validator.w3.org/nu/?out=text&doc=" + Uri.EscapeDataString(link.Url));
                // No status check is made, so an error page from the validator is still scanned
                // for the lines below. When the validator cannot be reached, the check stops and
                // the report goes on without it.
                string content;
                try
                {
                    var response = await _client.GetAsync(addres);
                    content = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    break;
                }

                // The plain-text answer gives each reported message a line of its own, starting
                // with its type. Each loop overwrites the totals, so the final return reflects
                // only the last stylesheet.
                CssErrorCount = content.Split('\n').Count(line => line.StartsWith("Error"));
                CssWarningCount = content.Split('\n').Count(line => line.StartsWith("Warning"));
                // A stylesheet adds one to the count however many messages it has: 3 errors and 2
                // warnings still add 1.
                if (CssErrorCount > 0 || CssWarningCount > 0)
                    PagesWithW3CCSSErrorsAndWarnings++;

                Uri uri = new Uri(link.Url);
                var path = uri.AbsolutePath.ToString();
                var url = WebUtility.HtmlEncode(link.Url);
                // The title column is looked up by the stylesheet link's Id and is empty when
                // TitlesList has no entry for it.
                var titls = WebUtility.HtmlEncode(TitlesList.ContainsKey(link.Id)
                   ? TitlesList[link.Id].Count() > 0 ? TitlesList[link.Id].FirstOrDefault().Value.Trim() : string.Empty
                   : string.Empty);

                tableRows.AppendLine($"<tr>");
                tableRows.AppendLine($"<td class=\"w-50\">");
                tableRows.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                tableRows.AppendLine($@"<div>{titls}</div>");
                tableRows.AppendLine($"</td>");
                tableRows.AppendLine($"<td class=\"w-50\">");
                tableRows.AppendLine($@"<div>{CssErrorCount} Errors</div>");
                tableRows.AppendLine($@"<div>{CssWarningCount} Warnings</div>");
                tableRows.AppendLine($"</td>");
                tableRows.AppendLine($"</tr>");

                // The counter advances only after a row is written. A failed request ends the loop
                // before this point.
                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break; // Exit the loop after 10 iterations
                }
            }

            PagesWithW3CCSSErrorsAndWarningsRow = tableRows.ToString();
            // The sum comes from whichever stylesheet was validated last.
            return CssErrorCount + CssWarningCount;
        }

        public int CountOccurrences(string input, string searchTerm)
        {
            int count = 0;
            // The search is case-insensitive and restarts one character past each match, so
            // overlapping matches count: "aaa" contains "aa" twice.
            int index = input.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase);

            while (index != -1)
            {
                count++;
                index = input.IndexOf(searchTerm, index + 1, StringComparison.OrdinalIgnoreCase);
            }

            return count;
        }

        public bool Is404Page(string content)
        {
            // A plain case-insensitive substring test. Text such as "404 not found" inside any
            // page would also match.
            return content.Contains("404 Not Found", StringComparison.OrdinalIgnoreCase);
        }

        private void GetTitle()
        {
            // TitlesList is rebuilt from scratch, so titles from an earlier run do not linger.
            TitlesList = new();
            foreach (var item in PageInfos.ToList())
            {
                var id = item.Key.Id;
                // Title is stored as a JSON object string. An empty Title, or JSON that parses to
                // null, gives an empty dictionary, so every page Id gets an entry.
                var dictionary = !string.IsNullOrEmpty(item.Value.Page.Title)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Value.Page.Title)
                    ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                // Entries are keyed by Id, so if two links share an Id, the later one replaces the
                // earlier.
                TitlesList[id] = dictionary;
            }
        }

        public string GetResource4xxDataRows()
        {
            var dataRow = new StringBuilder();
            var maxIterations = 10;
            var iterationCount = 0;
            // Uses the same 404-only filter as NumberOf4xxPage.
            var result404 = Links.Where(x => x.StatusCode == 404).ToList();
            foreach (var item in result404)
            {
                var url = WebUtility.HtmlEncode(item.Url);
                var sCode = item.StatusCode;
                var status = item.Status.ToString();
                // Each row shows the encoded URL as both link target and text, with the numeric
                // code and the Status value beneath it.
                dataRow.AppendLine($"<tr><td scope=\"row\"><a href=\"{url}\" target=\"_blank\">{url}</a></td><td><div>{sCode}</div><div>{status}</div></td></tr>");

                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break;
                }
            }
            return dataRow.ToString();
        }

        public string GetPagesCanonicalRow()
        {
            var dataRow = new StringBuilder();
            var maxIterations = 10;
            var iterationCount = 0;
            // The same substring filter as NumberOfPageWithRelCanonical, limited to ten rows. The
            // second column shows the page's first canonical link.
            var canonicalRowsResults = PageInfos.Where(x => x.Value.Page.Html.Contains("rel=\"canonical\"")).Select(x => x.Key).ToList();
            foreach (var item in canonicalRowsResults)
            {
                Uri uri = new Uri(item.Url);
                var path = uri.AbsolutePath.ToString();
                var url = WebUtility.HtmlEncode(item.Url);
                var titls = WebUtility.HtmlEncode(TitlesList.ContainsKey(item.Id)
                    ? TitlesList[item.Id].Count() > 0 ? TitlesList[item.Id].FirstOrDefault().Value.Trim() : string.Empty
                    : string.Empty);

                dataRow.AppendLine($"<tr>");
                dataRow.AppendLine($"<td class=\"w-50\">");
                dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                dataRow.AppendLine($@"<div>{titls}</div>");
                dataRow.AppendLine($"</td>");

                // CanonicalLink is stored as a JSON dictionary, and only its first value is shown,
                // used both as link target and as text.
                var canonical = WebUtility.HtmlEncode(JsonConvert.DeserializeObject<Dictionary<string, string>>(PageInfos[item].Page.CanonicalLink)?.Values.FirstOrDefault());
                dataRow.AppendLine($@"<td class=""w-50""><a href=""{canonical}"">{canonical}</a></td>");

                dataRow.AppendLine($"</tr>");

                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break; // Exit the loop after 10 iterations
                }
            }

            return dataRow.ToString();
        }

        public string GetDofollowExternalLinksRow()
        {
            var dataRow = new StringBuilder();
            var maxIterations = 10;
            var iterationCount = 0;
            // Uses the same filter as DofollowExternalLinks, in Links order.
            var query = Links.Where(x => !x.NoFollow && x.Type == Type.External).ToList();
            foreach (var item in query)
            {
                Uri uri = new Uri(item.Url);
                var path = uri.AbsolutePath.ToString();
                var url = WebUtility.HtmlEncode(item.Url);
                var anchor = WebUtility.HtmlEncode(item.Anchor);
                var sCode = item.StatusCode;
                var status = item.Status.ToString();

                dataRow.AppendLine($"<tr>");
                dataRow.AppendLine($"<td class=\"w-50\">");
                dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                dataRow.AppendLine($"</td>");

                // The second column repeats the URL and puts the link's anchor text beneath it.
                dataRow.AppendLine($"<td class=\"w-50\">");
                dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                dataRow.AppendLine($@"<div>{anchor}</div>");
                dataRow.AppendLine($"</td>");

                dataRow.AppendLine($"<td class=\"w-50\">");
                dataRow.AppendLine($@"<div>{sCode}</div>");
                dataRow.AppendLine($@"<div>{status}</div>");
                dataRow.AppendLine($"</td>");

                dataRow.AppendLine($"</tr>");

                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break; // Exit the loop after 10 iterations
                }
            }

            return dataRow.ToString();
        }

        public string GetBrokenLinksRow()
        {
            var dataRow = new StringBuilder();
            var maxIterations = 10;
            var iterationCount = 0;
            // Uses the same greater-than-400 rule as BrokenLinksD.
            var query = Links.Where(x => x.StatusCode > 400).ToList();
            foreach (var item in query)
            {
                Uri uri = new Uri(item.Url);
                var path = uri.AbsolutePath.ToString();
                var url = WebUtility.HtmlEncode(item.Url);
                var anchor = WebUtility.HtmlEncode(item.Anchor);
                var sCode = item.StatusCode;
                var status = item.Status.ToString();

                dataRow.AppendLine($"<tr>");
                dataRow.AppendLine($"<td class=\"w-33\">");
                dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                dataRow.AppendLine($"</td>");

                dataRow.AppendLine($"<td class=\"w-33\">");
                // The anchor text is shown as the link text, pointing at the broken URL.
                dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{anchor}</a>");
                dataRow.AppendLine($"</td>");

                dataRow.AppendLine($"<td class=\"w-33\">");
                dataRow.AppendLine($@"<div>{sCode}</div>");
                dataRow.AppendLine($@"<div>{status}</div>");
                dataRow.AppendLine($"</td>");

                dataRow.AppendLine($"</tr>");

                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break; // Exit the loop after 10 iterations
                }
            }

            return dataRow.ToString();
        }

        public string GetPageWithExcessLinksRow()
        {
            var dataRow = new StringBuilder();
            var maxIterations = 10;
            var iterationCount = 0;
            // Uses the same more-than-50 rule as PagesWithExcessiveNumberOfLinks.
            var query = PageInfos.Where(x => x.Value.Links.Count() > 50).ToList();
            foreach (var item in query)
            {
                Uri uri = new Uri(item.Key.Url);
                var path = uri.AbsolutePath.ToString();
                var url = WebUtility.HtmlEncode(item.Key.Url);

                var titls = WebUtility.HtmlEncode(TitlesList.ContainsKey(item.Key.Id)
                    ? TitlesList[item.Key.Id].Count() > 0 ? TitlesList[item.Key.Id].FirstOrDefault().Value.Trim() : string.Empty
                    : string.Empty);
                // Links whose Type is neither Internal nor External appear only in this total, so
                // it can exceed the sum of the next two counts.
                var _CountAllLinks = item.Value.Links.Count();
                var _CountLinks = item.Value.Links.Where(x => x.Type == Type.Internal).Count();
                var _CountExLinks = item.Value.Links.Where(x => x.Type == Type.External).Count();

                dataRow.AppendLine($"<tr>");
                dataRow.AppendLine($"<td class=\"w-50\">");
                dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                dataRow.AppendLine($@"<div>{titls}</div>");
                dataRow.AppendLine($"</td>");

                dataRow.AppendLine($@"<td class="""">{_CountAllLinks}</td>");
                dataRow.AppendLine($@"<td class="""">{_CountLinks}</td>");
                dataRow.AppendLine($@"<td class="""">{_CountExLinks}</td>");
                dataRow.AppendLine($"</tr>");

                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break; // Exit the loop after 10 iterations
                }
            }

            return dataRow.ToString();
        }

        public string GetTooLongTitlesRow()
        {
            var dataRow = new StringBuilder();
            var maxIterations = 10;
            var iterationCount = 0;
            // The length shown is of the text shown: the page's first title, trimmed.
            var query = PageInfos.Where(x => TitlesList.GetValueOrDefault(x.Key.Id)?.Values.FirstOrDefault()?.Trim().Length > 55).ToList();
            foreach (var item in query)
            {
                Uri uri = new Uri(item.Key.Url);
                var path = uri.AbsolutePath.ToString();
                var url = WebUtility.HtmlEncode(item.Key.Url);

                var titls = WebUtility.HtmlEncode(TitlesList.ContainsKey(item.Key.Id)
                    ? TitlesList[item.Key.Id].Count() > 0 ? TitlesList[item.Key.Id].FirstOrDefault().Value.Trim() : string.Empty
                    : string.Empty);
                // First() is reached only for pages the filter above accepted, and those always
                // have a first title value.
                var len = TitlesList[item.Key.Id].Values.First().Trim().Length;

                dataRow.AppendLine($"<tr>");
                dataRow.AppendLine($"<td class=\"w-50\">");
                dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                dataRow.AppendLine($@"<div>{titls}</div>");
                dataRow.AppendLine($"</td>");

                dataRow.AppendLine($@"<td class=""w-50"">{len}</td>");

                dataRow.AppendLine($"</tr>");

                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break; // Exit the loop after 10 iterations
                }
            }

            return dataRow.ToString();
        }

        public string GetPagesWithW3CHTMLErrors()
        {
            var dataRow = new StringBuilder();
            var maxIterations = 10;
            var iterationCount = 0;

            // A ConcurrentDictionary has no defined enumeration order, so which pages appear can
            // differ between runs.
            foreach (var item in IssuesLinkData)
            {
                // Only entries with a key and at least one issue produce a row. Warnings alone do
                // not qualify.
                if (item.Key != null && item.Value.IssuesCount > 0)
                {
                    Uri uri = new Uri(item.Key.Url);
                    var path = uri.AbsolutePath.ToString();
                    var url = WebUtility.HtmlEncode(item.Key.Url);
                    var titls = WebUtility.HtmlEncode(TitlesList.ContainsKey(item.Key.Id)
                   ? TitlesList[item.Key.Id].Count() > 0 ? TitlesList[item.Key.Id].FirstOrDefault().Value.Trim() : string.Empty
                   : string.Empty);

                    dataRow.AppendLine($"<tr>");
                    dataRow.AppendLine($"<td class=\"w-50\">");
                    dataRow.AppendLine($@"<a href=""{url}"" target=""_blank"">{url}</a>");
                    dataRow.AppendLine($@"<div>{titls}</div>");
                    dataRow.AppendLine($"</td>");

                    dataRow.AppendLine($"<td class=\"w-50\">");
                    dataRow.AppendLine($@"<div>{item.Value.IssuesCount} Errors</div>");
                    dataRow.AppendLine($@"<div>{item.Value.WarningsCount} Warnings</div>");
                    dataRow.AppendLine($"</td>");

                    dataRow.AppendLine($"</tr>");
                }

                // The counter advances for every entry visited, including ones skipped above. At
                // most ten entries are examined, so the table can hold fewer than ten rows even
                // when more pages have issues.
                iterationCount++;
                if (iterationCount >= maxIterations)
                {
                    break; // Exit the loop after 10 iterations
                }
            }

            return dataRow.ToString();
        }

        /// <summary>
        /// Downloads the page, parses it with HtmlAgilityPack and sends a HEAD request for each
        /// href. It returns how many requests did not get a success status.
        /// </summary>
        public async Task<int> GetBrokenLinksCount(string url)
        {
            try
            {
                var response = await _client.GetAsync(url);
                // A non-success status for the page itself throws here. The catch below then turns
                // it into a result of 0.
                response.EnsureSuccessStatusCode();

                string htmlContent = await response.Content.ReadAsStringAsync();
                var htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(htmlContent);

                // SelectNodes gives null when no <a href> exists, and that case falls through to
                // return 0.
                HtmlNodeCollection linkNodes = htmlDocument.DocumentNode.SelectNodes("//a[@href]");
                if (linkNodes != null)
                {
                    int brokenLinksCount = 0;

                    foreach (var linkNode in linkNodes)
                    {
                        string href = linkNode.GetAttributeValue("href", "");
                        // The href is sent as written. An exception from any one request ends the
                        // whole count, and the method returns 0, discarding links already counted.
                        var linkResponse = await _client.SendAsync(new HttpRequestMessage(HttpMethod.Head, href));

                        if (!linkResponse.IsSuccessStatusCode)
                        {
                            brokenLinksCount++;
                        }
                    }

                    return brokenLinksCount;
                }
            }
            catch (Exception ex)
            {
                // Handle exceptions (e.g., network errors) here
                Console.WriteLine("Error: " + ex.Message);
            }

            return 0;
        }

        public bool IsDynamicUrl(string url)
        {
            var uri = new Uri(url);

            // Uri.Query is empty when the URL has no query part, so any query, even an
            // empty-valued one such as ?a=, marks the URL as dynamic.
            if (!string.IsNullOrEmpty(uri.Query))
            {
                return true;
            }

            return false;
        }

        public string IsSiteHasIssueOfHTTPs()
        {
            // Answers from the start URL alone, not from the crawled links as IsHttps does. The
            // negative answer is the "none" term.
            if (this.Site.StartUrl.IsSecure)
                return Term("yes") ?? "";
            return Term("none") ?? "";
        }

        public string Term(string term)
        {
            // All yes/no/none texts come through here. Most callers add ?? "" so that a missing
            // term becomes an empty string.
            return this.Belrolia.Term(term);
        }
    }
}
