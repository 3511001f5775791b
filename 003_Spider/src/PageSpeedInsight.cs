/*
 * Fetches performance data for crawled page addresses from the PageSpeed Insights (Lighthouse) and
 * Chrome UX Report services, rates the numbers into bands, and stores the results both in a
 * database table and in an in-memory dictionary. AddLink puts an address on the main queue, and
 * GetPageSpeed starts a single background loop when the settings allow it. For each address, that
 * loop inserts a row to get an Id and then runs three fetches in a fixed order on one shared
 * result object. Each fetch writes the row through UpdateDb, and the finished object is then added
 * to PageSpeed under its Id. The crawl steers the loops through the IsEnded and IsCrawlCleared
 * flags, and callers read progress from the three public counters.
 */
using HtmlAgilityPack;
using Belrolia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TarantulaDb;
using static TarantulaDb.PageSpeedInsightsManager;

namespace Spider
{
    /// <summary>
    /// Most state is public so the crawl can set the end and clear flags, fill the custom queue and
    /// read the counters while a loop is running.
    /// </summary>
    public class PageSpeedInsight
    {

        #region Declare
        /// <summary>
        /// Read only by Term; the constructor does not assign it.
        /// </summary>
        public Belrolia.Belrolia Belrolia;
        /// <summary>
        /// Insert returns the Id that keys a result in PageSpeed, and Update rewrites that row
        /// after each fetch section.
        /// </summary>
        public SpiderDb Db;
        public string RobotName = "TARANTULA SEO SPIDER";
        /// <summary>
        /// Assigned here and again in the constructor; all three kinds of request share this one
        /// client.
        /// </summary>
        private HttpClient _client = Globals.Client;
        /// <summary>
        /// Called with GET and a query string, asking for the performance category with the desktop
        /// strategy.
        /// </summary>
        private string LighthouseApiUrl = "https://www.googleapis.com/pagespeedonline/v5/runPagespeed";
        /// <summary>
        /// Takes a JSON POST and answers with current p75 values per metric, which
        /// GetCrUXPageInsights reads.
        /// </summary>
        private string CruxApiUrl = "https://chromeuxreport.googleapis.com/v1/records:queryRecord";
        /// <summary>
        /// Takes the same POST body as the endpoint above and answers with p75 time series;
        /// GetCrUXOriginPageInsights averages each series and sends the page address, not an
        /// origin, in the url field.
        /// </summary>
        private string CruxOriginApiUrl = "https://chromeuxreport.googleapis.com/v1/records:queryHistoryRecord";
        /// <summary>
        /// The two IsGetPageSpeedData flags gate the main loop, and PageSpeedAPiKey is appended to
        /// every request URL.
        /// </summary>
        public ApiSettings ApiSettings;
        private readonly object lockObject = new object();
        /// <summary>
        /// The main loop keeps polling until this is true and its queue is empty, while the custom
        /// loop stops as soon as this is true.
        /// </summary>
        public bool IsEnded;
        /// <summary>
        /// When true, both loops return before inserting the next row, and UpdateDb stops writing
        /// rows that are already in flight.
        /// </summary>
        public bool IsCrawlCleared;
        /// <summary>
        /// Filled by AddLink and drained only by GetPageSpeedData.
        /// </summary>
        public ConcurrentQueue<string> _urlQueueAll = new ConcurrentQueue<string>();
        /// <summary>
        /// Nothing in this class enqueues to it; GetPageSpeedDataCustom drains it.
        /// </summary>
        public ConcurrentQueue<string> _urlQueueCustom = new ConcurrentQueue<string>();

        /// <summary>
        /// Returns the live dictionary itself. An entry appears only after all three fetches for
        /// its address have been attempted, so a present key means every section has run, even if
        /// some of them failed.
        /// </summary>
        public Dictionary<int, PageSpeedInsights> PageSpeed
        {
            get { return _pageSpeedInsight; }
        }

        Dictionary<int, PageSpeedInsights> _pageSpeedInsight = new Dictionary<int, PageSpeedInsights>();

        /// <summary>
        /// Incremented when a row is inserted, before any fetch, so TotalLinksCountPageInsight
        /// minus FetchedLinksCountPageInsight is the number of addresses still being processed.
        /// </summary>
        public int TotalLinksCountPageInsight;
        public int FetchedLinksCountPageInsight;
        /// <summary>
        /// Each of the three fetch methods adds one per exception it catches, so a single address
        /// can add up to three.
        /// </summary>
        public int ErrorCount;
        #endregion

        #region FirstInitialization
        /// <summary>
        /// Stores the database and the settings only; Belrolia has to be set separately.
        /// </summary>
        public PageSpeedInsight(TarantulaDb.SpiderDb DataBase, ApiSettings apiSettings)
        {
            Db = DataBase;
            ApiSettings = apiSettings;
            _client = Globals.Client;
        }
        #endregion

        #region Thread
        /// <summary>
        /// The address is queued even when the settings disable page speed fetching, and in that
        /// case it stays in the queue unread.
        /// </summary>
        public void AddLink(string url)
        {
            _urlQueueAll.Enqueue(url);
            GetPageSpeed();
        }
        /// <summary>
        /// Makes sure at most one main loop runs at a time. GetPageSpeedData resets it on normal
        /// exit, but its early return on IsCrawlCleared does not, so after a clear GetPageSpeed
        /// starts no new loop.
        /// </summary>
        bool isFirstTime = true;
        public void GetPageSpeed()
        {
            // Only the first qualifying call starts the loop. Later AddLink calls only enqueue,
            // and the running loop picks those addresses up until the crawl has ended and the
            // queue is empty; the next call after that starts it again.
            if (ApiSettings.IsGetPageSpeedData == true && ApiSettings.IsGetPageSpeedDataForAll == true && isFirstTime == true)
            {
                // Cleared before the call because GetPageSpeedData runs synchronously up to its
                // first pending await, and any AddLink made after that point must see the loop as
                // already running.
                isFirstTime = false;
                // Not awaited: an async void method hands control back at its first pending await
                // and cannot be awaited by the caller.
                GetPageSpeedData();
            }
        }
        /// <summary>
        /// Unlike the main loop, this loop does not wait for more addresses and does not check the
        /// settings flags. For example, with two addresses queued it handles both, finds the count
        /// at 0 and ends; an address queued after that needs another call.
        /// </summary>
        public async void GetPageSpeedDataCustom()
        {
            do
            {
                // TryDequeue leaves url null when the queue is empty.
                _urlQueueCustom.TryDequeue(out string url);
                // In a do-while, continue jumps to the condition, so an empty queue ends this loop
                // straight away.
                if (url == null)
                    continue;
                    var pageSpeedInsights = new PageSpeedInsights();
                    // Checked after the dequeue, so a clear drops the address that was just taken.
                    if (IsCrawlCleared)
                        return;
                    pageSpeedInsights.Url = url;
                    // The row is inserted before fetching so that an Id exists for the dictionary
                    // key; at first only Url is set, and each fetch below fills in and rewrites
                    // its part.
                    pageSpeedInsights.Id = Db.PageSpeedInsights.Insert(pageSpeedInsights);
                    TotalLinksCountPageInsight++;

                    // Awaited one after another, so only one address is in flight at a time. Each
                    // fetch catches its own exceptions, so a failure in one still lets the next
                    // run.
                    await GetPageInsightsAsync(url, pageSpeedInsights);
                    await GetCrUXPageInsights(url, pageSpeedInsights);
                    await GetCrUXOriginPageInsights(url, pageSpeedInsights);
                    // Dictionary.Add needs the Id to be a new key; PageSpeed shows the entry only
                    // once this line has run.
                    _pageSpeedInsight.Add(pageSpeedInsights.Id, pageSpeedInsights);
                    FetchedLinksCountPageInsight++;
                }
            while (_urlQueueCustom.Count > 0 && !IsEnded) ;
        }

        /// <summary>
        /// Runs while the queue has items or the crawl has not ended, so after IsEnded is set it
        /// still drains what is left. For example, with IsEnded true and three addresses queued, it
        /// handles all three and then exits.
        /// </summary>
        public async void GetPageSpeedData()
        {
            do
            {
                // An empty queue leaves url null, which is handled just below.
                _urlQueueAll.TryDequeue(out string url);
                if (url == null)
                {
                    // The crawl may still add addresses, so the loop waits for them.
                    await Task.Delay(100);
                    // Goes to the loop condition; while IsEnded is false this means polling the
                    // queue every 100 ms.
                    continue;
                }
                    var pageSpeedInsights = new PageSpeedInsights();
                    // A clear ends the loop right away, dropping the address just dequeued and
                    // skipping the reset of isFirstTime further down.
                    if (IsCrawlCleared)
                        return;
                    pageSpeedInsights.Url = url;
                    // Same per-address steps as the custom loop: insert, three fetches in order,
                    // then add to the dictionary.
                    pageSpeedInsights.Id = Db.PageSpeedInsights.Insert(pageSpeedInsights);
                    TotalLinksCountPageInsight++;

                    await GetPageInsightsAsync(url, pageSpeedInsights);
                    await GetCrUXPageInsights(url, pageSpeedInsights);
                    await GetCrUXOriginPageInsights(url, pageSpeedInsights);
                    _pageSpeedInsight.Add(pageSpeedInsights.Id, pageSpeedInsights);
                    FetchedLinksCountPageInsight++;
                }
            while (_urlQueueAll.Count > 0 || !IsEnded) ;
            // Reached only on a normal exit; it lets the next qualifying GetPageSpeed call start a
            // fresh loop.
            isFirstTime = true;
        }
        #endregion

        #region PageSpeedInsight Update
        /// <summary>
        /// Each fetch calls this once its section is filled, so a row can be written up to three
        /// times per address, each time with everything gathered so far.
        /// </summary>
        private void UpdateDb(PageSpeedInsights pageSpeedInsights)
        {
            // After the crawl is cleared, results are still filled in on the object but are no
            // longer written to the database.
            if (IsCrawlCleared)
            {
                return;
            }

            Db.PageSpeedInsights.Update(pageSpeedInsights);
        }
        #endregion

        #region GetMethod
        /// <summary>
        /// Requests a Lighthouse run for the address and copies audit values, request breakdowns
        /// and savings onto the given object. A non-success status or a response without
        /// lighthouseResult leaves the object and the row untouched and does not count as an error.
        /// Exceptions are counted and logged instead of being thrown.
        /// </summary>
        private async Task GetPageInsightsAsync(string url, PageSpeedInsights pageSpeedInsights)
        {
            try
            {
                // Uri.EscapeDataString keeps any ? and & inside the page address from splitting
                // the outer query string.
                string requestUrl = RemoteHosts.Url($"{LighthouseApiUrl}?url={Uri.EscapeDataString(url)}&key={ApiSettings.PageSpeedAPiKey}&category=performance&strategy=desktop");
                var response = await _client.GetAsync(requestUrl);
                // On a non-success status nothing is parsed or written, and ErrorCount stays
                // unchanged.
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var data = jsonResponse is not null ? JObject.Parse(jsonResponse) : null;
                    // Without lighthouseResult no field is set and UpdateDb is not called.
                    if (data["lighthouseResult"] != null)
                    {
                        var lighthouseResult = data["lighthouseResult"];
                        var audits = lighthouseResult["audits"];
                        // This items array feeds the request count, the total page size, the
                        // per-type breakdowns and the third-party figures below.
                        var networkRequests = audits["network-requests"]["details"]["items"];

                        // Stores the total-byte-weight numeric value, or 0 when the audit or its
                        // value is missing.
                        pageSpeedInsights.TotalSizeSavings = audits["total-byte-weight"]?["numericValue"]?.Value<int?>() ?? 0;

                        // Adds two audit numeric values, each taken as 0 when missing. For
                        // example, a server response time of 300 and a total blocking time of 150
                        // give 450.
                        pageSpeedInsights.TotalTimeSavings = (lighthouseResult["audits"]["server-response-time"]?["numericValue"]?.Value<double?>() ?? 0) +
                                                    (lighthouseResult["audits"]["total-blocking-time"]?["numericValue"]?.Value<double?>() ?? 0);

                        // Every listed network request is counted, whatever its type.
                        pageSpeedInsights.TotalRequests = networkRequests != null ? networkRequests.Count() : 0;


                        // Sums resourceSize over the entries that have one; entries without the
                        // field add nothing. For example, sizes of 1000 and 2500 plus one entry
                        // without a size give 3500.
                        double totalResourceSize = 0;

                        foreach (var request in networkRequests)
                        {
                            if (networkRequests != null && request["resourceSize"] != null)
                            {
                                totalResourceSize += request["resourceSize"]?.Value<double>() ?? 0;
                            }
                        }

                        pageSpeedInsights.TotalPageSize = totalResourceSize;


                        // Each pair below filters the same items by resourceType, sums their
                        // resourceSize with missing sizes as 0, and counts them. Document maps to
                        // Html, Stylesheet to Css, Script to JavaScript and Video to Media. For
                        // example, two Script entries of 40000 and 10000 give JavaScriptSize 50000
                        // and JavaScriptCount 2.
                        if (audits != null && audits["network-requests"] != null)
                        {
                            var auditsNet = audits["network-requests"];

                            if (networkRequests != null)
                            {
                                pageSpeedInsights.HtmlSize = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Document").Sum(item => item["resourceSize"]?.Value<int>() ?? 0);
                                pageSpeedInsights.HtmlCount = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Document")?.Count() ?? 0;


                                pageSpeedInsights.ImageSize = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Image").Sum(item => item["resourceSize"]?.Value<int?>() ?? 0);
                                pageSpeedInsights.ImageCount = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Image")?.Count() ?? 0;


                                pageSpeedInsights.CssSize = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Stylesheet").Sum(item => item["resourceSize"]?.Value<int?>() ?? 0);
                                pageSpeedInsights.CssCount = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Stylesheet")?.Count() ?? 0;


                                pageSpeedInsights.JavaScriptSize = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Script").Sum(item => item["resourceSize"]?.Value<int?>() ?? 0);
                                pageSpeedInsights.JavaScriptCount = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Script")?.Count() ?? 0;


                                pageSpeedInsights.FontSize = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Font").Sum(item => item["resourceSize"]?.Value<int?>() ?? 0);
                                pageSpeedInsights.FontCount = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Font")?.Count() ?? 0;


                                pageSpeedInsights.MediaSize = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Video").Sum(item => item["resourceSize"]?.Value<int?>() ?? 0);
                                pageSpeedInsights.MediaCount = networkRequests.Where(item => item["resourceType"]?.Value<string>() == "Video")?.Count() ?? 0;

                                // Entries loaded from another host than the page's are the
                                // third-party size and count.
                                pageSpeedInsights.ThirdPartySize = networkRequests.Where(item => new Uri(item["url"]?.Value<string>() ?? url).Host != new Uri(url).Host).Sum(item => item["resourceSize"]?.Value<int?>() ?? 0);
                                // Only Host strings are compared, so a file served from another
                                // subdomain of the same site counts as third party. An entry with
                                // no url falls back to the page address and counts as first party.
                                pageSpeedInsights.ThirdPartyCount = networkRequests.Where(item => new Uri(item["url"]?.Value<string>() ?? url).Host != new Uri(url).Host)?.Count() ?? 0;
                            }
                        }


                        // Lighthouse reports category scores from 0 to 1; a missing score is
                        // stored as 0.
                        pageSpeedInsights.PerformanceScore = lighthouseResult["categories"]?["performance"]?["score"]?.Value<double?>() ?? 0;
                        // Taken from the responseTime of the first item in the
                        // server-response-time details.
                        pageSpeedInsights.TimeToFirstByte = audits["server-response-time"]?["details"]?["items"][0]?["responseTime"]?.Value<int?>() ?? 0;
                        // From here on, each metric stores the audit's numericValue and its 0-to-1
                        // score. Any missing value becomes 0, so a stored 0 cannot be told apart
                        // from an absent audit.
                        pageSpeedInsights.FirstContentfulPaintTime = audits["first-contentful-paint"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.FirstContentfulPaintTimeScore = audits["first-contentful-paint"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.SpeedIndexTime = audits["speed-index"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.SpeedIndexScore = audits["speed-index"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.LargestContentfulPaintTime = audits["largest-contentful-paint"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.LargestContentfulPaintTimeScore = audits["largest-contentful-paint"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.TimeToInteractive = audits["interactive"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.TimeToInteractiveScore = audits["interactive"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.FirstMeaningfulPaintTime = audits["first-meaningful-paint"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.FirstMeaningfulPaintTimeScore = audits["first-meaningful-paint"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.MaxPotentialFirstInputDelay = audits["max-potential-fid"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.MaxPotentialFirstInputDelayScore = audits["max-potential-fid"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.TotalBlockingTime = audits["total-blocking-time"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.TotalBlockingTimeScore = audits["total-blocking-time"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.CumulativeLayoutShift = audits["cumulative-layout-shift"]?["numericValue"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.CumulativeLayoutShiftScore = audits["cumulative-layout-shift"]["score"]?.Value<double?>() ?? 0;


                        // The savings fields read details.overallSavingsMs and, where the audit
                        // gives it, details.overallSavingsBytes, with 0 when either is missing.
                        pageSpeedInsights.EliminateRenderBlockingResourcesSavingsMs = audits["render-blocking-resources"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.DeferOffscreenImagesSavingsMs = audits["offscreen-images"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.DeferOffscreenImagesSavings = audits["offscreen-images"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.EfficientlyEncodeImagesSavingsMs = audits["uses-optimized-images"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.EfficientlyEncodeImagesSavings = audits["uses-optimized-images"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ProperlySizeImagesSavingsMs = audits["uses-responsive-images"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ProperlySizeImagesSavings = audits["uses-responsive-images"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.MinifyCSSSavingsMs = audits["unminified-css"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.MinifyCSSSavings = audits["unminified-css"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.MinifyJavaScriptSavingsMs = audits["unminified-javascript"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.MinifyJavaScriptSavings = audits["unminified-javascript"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ReduceUnusedCSSSavingsMs = audits["unused-css-rules"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ReduceUnusedCSSSavings = audits["unused-css-rules"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ReduceUnusedJavaScriptSavingsMs = audits["unused-javascript"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ReduceUnusedJavaScriptSavings = audits["unused-javascript"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ServeImagesInNextGenFormatsSavingsMs = audits["modern-image-formats"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ServeImagesInNextGenFormatsSavings = audits["modern-image-formats"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.EnableTextCompressionSavingsMs = audits["uses-text-compression"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.EnableTextCompressionSavings = audits["uses-text-compression"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.PreconnectToRequiredOriginSavingsMs = audits["uses-rel-preconnect"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        // This is the audit's overallSavingsMs, not the response time itself,
                        // which is stored in TimeToFirstByte above.
                        pageSpeedInsights.ServerResponseTimesMs = audits["server-response-time"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.MultipleRedirectsSavingsMs = audits["redirects"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.PreloadKeyRequestsSavingsMs = audits["uses-rel-preload"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.UseVideoFormatForAnimatedImagesSavingsMs = audits["efficient-animated-content"]?["details"]?["overallSavingsMs"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.UseVideoFormatForAnimatedImagesSavings = audits["efficient-animated-content"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        // The time savings of the five image audits above, added together.
                        pageSpeedInsights.TotalImageOptimizationSavingsMs = pageSpeedInsights.DeferOffscreenImagesSavingsMs + pageSpeedInsights.EfficientlyEncodeImagesSavingsMs + pageSpeedInsights.ProperlySizeImagesSavingsMs + pageSpeedInsights.ServeImagesInNextGenFormatsSavingsMs + pageSpeedInsights.UseVideoFormatForAnimatedImagesSavingsMs;
                        // Only a byte saving is read for this audit.
                        pageSpeedInsights.AvoidServingLegacyJavaScriptToModernBrowserSavings = audits["legacy-javascript"]?["details"]?["overallSavingsBytes"]?.Value<double?>() ?? 0;
                        // The dom-size numericValue, stored as an integer.
                        pageSpeedInsights.DOMElementCount = audits["dom-size"]?["numericValue"]?.Value<int?>() ?? 0;
                        // Stored as the audit reports it; the bands below compare it with 1000 and
                        // 3000.
                        pageSpeedInsights.JavaScriptExecutionTimeSec = audits["bootup-time"]?["numericValue"]?.Value<double?>() ?? 0;


                        // At or under 1000 is fast, above 1000 up to 3000 is average, and above
                        // 3000 is poor. For example, 2400 is average. A missing audit gives 0,
                        // which counts as fast.
                        if (pageSpeedInsights.JavaScriptExecutionTimeSec <= 1000)
                        { pageSpeedInsights.JavaScriptExecutionTimeCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.JavaScriptExecutionTimeSec > 1000 && pageSpeedInsights.JavaScriptExecutionTimeSec <= 3000)
                        { pageSpeedInsights.JavaScriptExecutionTimeCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.JavaScriptExecutionTimeSec > 3000)
                        { pageSpeedInsights.JavaScriptExecutionTimeCategory = Term("pagespeedclass.poor") ?? ""; }


                        // Averages cacheLifetimeMs over the listed items and stores null when the
                        // audit or its items are absent or the items array is empty.
                        pageSpeedInsights.EfficientCachePolicySavingsMs = audits["uses-long-cache-ttl"]?["details"]?["items"]?.Average(item => (double?)(item["cacheLifetimeMs"]?.Value<double>() ?? 0));
                        // Uses the same value and bands as the execution time above; for example,
                        // 3500 is poor.
                        pageSpeedInsights.MinimizeMainThreadWorkSec = audits["mainthread-work-breakdown"]?["numericValue"]?.Value<double?>() ?? 0;


                        if (pageSpeedInsights.MinimizeMainThreadWorkSec <= 1000)
                        { pageSpeedInsights.MinimizeMainThreadWorkCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.MinimizeMainThreadWorkSec > 1000 && pageSpeedInsights.MinimizeMainThreadWorkSec <= 3000)
                        { pageSpeedInsights.MinimizeMainThreadWorkCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.MinimizeMainThreadWorkSec > 3000)
                        { pageSpeedInsights.MinimizeMainThreadWorkCategory = Term("pagespeedclass.poor") ?? ""; }


                        // These two store only the audit score, not a numeric value.
                        pageSpeedInsights.TextRemainsVisibleDuringWebfontLoad = audits?["font-display"]?["score"]?.Value<double?>() ?? 0;
                        pageSpeedInsights.ImageElementsDoNotHaveExplicitWidthAndHeight = audits["unsized-images"]?["score"]?.Value<double?>() ?? 0;
                        // The number of elements listed as causing layout shifts, or 0 when the
                        // audit has no items.
                        pageSpeedInsights.AvoidLargeLayoutShifts = audits["layout-shift-elements"]?["details"]?["items"]?.Count() ?? 0;
                        // One write after all Lighthouse fields have been set.
                        UpdateDb(pageSpeedInsights);
                    }
                }
            }
            catch (Exception ex)
            {
                // The address still goes on to the CrUX fetches and into PageSpeed, keeping
                // whatever fields were set before the exception.
                ErrorCount++;
                Console.WriteLine("An error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Posts the address with the desktop form factor to the CrUX record endpoint, reads each
        /// metric's p75, and rates each value into fast, average or poor bands plus an overall Core
        /// Web Vitals assessment. A non-success status or a missing record leaves the CrUX fields
        /// unset and writes nothing. Exceptions are counted and logged.
        /// </summary>
        public async Task GetCrUXPageInsights(string url, PageSpeedInsights pageSpeedInsights)
        {
            try
            {
                // Json.NET serializes the anonymous object with the property names exactly as
                // written, giving a body with url and formFactor.
                var requestBody = new
                {
                    url = url ?? "",
                    formFactor = "DESKTOP"
                };
                string jsonString = JsonConvert.SerializeObject(requestBody);


                HttpContent content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                // Unlike the Lighthouse call, the key is the only query parameter; the address
                // travels in the JSON body.
                string requestUrl = RemoteHosts.Url(CruxApiUrl + "?key=" + ApiSettings.PageSpeedAPiKey);
                var response = await _client.PostAsync(requestUrl, content);
                // Any non-success status skips parsing and leaves the row as the Lighthouse step
                // wrote it.
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var data = content != null ? JObject.Parse(jsonResponse) : null;
                    if (data["record"] != null)
                    {
                        var lighthouseResult = data["record"];
                        // A missing metric reads as 0, and 0 falls in the best band of every
                        // rating below, so a page without that metric rates as good or fast for
                        // it.
                        pageSpeedInsights.CruxlargestContentfulPaint = lighthouseResult["metrics"]?["largest_contentful_paint"]?["percentiles"]?["p75"]?.Value<int>() ?? 0;
                        pageSpeedInsights.CruxFirstInputDelay = lighthouseResult["metrics"]?["first_input_delay"]?["percentiles"]?["p75"]?.Value<int>() ?? 0;
                        // The CLS p75 is read as a string and parsed with the invariant culture. If
                        // parsing fails, or the value is missing, result stays 0 and rates as
                        // good.
                        double.TryParse(lighthouseResult?["metrics"]?["cumulative_layout_shift"]?["percentiles"]?["p75"]?.Value<string>()?? null, NumberStyles.Float, CultureInfo.InvariantCulture, out double result);
                        pageSpeedInsights.CruxCumulativeLayoutShift = result;

                        // Good needs all three at or under the limits. Needs-improvement needs none
                        // of them above its poor limit. For example, LCP 2000, FID 200 and CLS
                        // 0.05 rates needs-improvement.
                        if (pageSpeedInsights.CruxlargestContentfulPaint <= 2500 && pageSpeedInsights.CruxFirstInputDelay <= 100 && pageSpeedInsights.CruxCumulativeLayoutShift <= 0.1)
                        { pageSpeedInsights.CruxCoreWebVitalsAssessment = Term("pagespeedclass.good") ?? ""; }
                        else if (pageSpeedInsights.CruxlargestContentfulPaint <= 4000 && pageSpeedInsights.CruxFirstInputDelay <= 300 && pageSpeedInsights.CruxCumulativeLayoutShift <= 0.25)
                        { pageSpeedInsights.CruxCoreWebVitalsAssessment = Term("pagespeedclass.needimpro") ?? ""; }
                        else
                        { pageSpeedInsights.CruxCoreWebVitalsAssessment = Term("pagespeedclass.poor") ?? ""; }


                        // At or under 1000 is fast, up to 3000 is average, and above 3000 is poor;
                        // for example, 1800 is average.
                        pageSpeedInsights.CruxFirstContentfulPaintTime = lighthouseResult["metrics"]?["first_contentful_paint"]?["percentiles"]?["p75"]?.Value<int>() ?? 0;
                        if (pageSpeedInsights.CruxFirstContentfulPaintTime <= 1000)
                        { pageSpeedInsights.CruxFirstContentfulPaintCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxFirstContentfulPaintTime > 1000 && pageSpeedInsights.CruxFirstContentfulPaintTime <= 3000)
                        { pageSpeedInsights.CruxFirstContentfulPaintCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxFirstContentfulPaintTime > 3000)
                        { pageSpeedInsights.CruxFirstContentfulPaintCategory = Term("pagespeedclass.poor") ?? ""; }


                        // At or under 100 is fast, up to 300 is average, and above 300 is poor.
                        if (pageSpeedInsights.CruxFirstInputDelay <= 100)
                        { pageSpeedInsights.CruxFirstInputDelayCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxFirstInputDelay > 100 && pageSpeedInsights.CruxFirstInputDelay <= 300)
                        { pageSpeedInsights.CruxFirstInputDelayCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxFirstInputDelay > 300)
                        { pageSpeedInsights.CruxFirstInputDelayCategory = Term("pagespeedclass.poor") ?? ""; }


                        // These bands use 1000 and 3000, not the assessment's 2500 and 4000. So an
                        // LCP of 2200 is rated average here yet stays within the good limit of the
                        // assessment above.
                        if (pageSpeedInsights.CruxlargestContentfulPaint <= 1000)
                        { pageSpeedInsights.CruxlargestContentfulPaintCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxlargestContentfulPaint > 1000 && pageSpeedInsights.CruxlargestContentfulPaint <= 3000)
                        { pageSpeedInsights.CruxlargestContentfulPaintCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxlargestContentfulPaint > 3000)
                        { pageSpeedInsights.CruxlargestContentfulPaintCategory = Term("pagespeedclass.poor") ?? ""; }

                        // At or under 0.1 is fast, up to 0.25 is average, and above 0.25 is poor.
                        if (pageSpeedInsights.CruxCumulativeLayoutShift <= 0.1)
                        { pageSpeedInsights.CruxCumulativeLayoutShiftCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxCumulativeLayoutShift > 0.1 && pageSpeedInsights.CruxCumulativeLayoutShift <= 0.25)
                        { pageSpeedInsights.CruxCumulativeLayoutShiftCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxCumulativeLayoutShift > 0.25)
                        { pageSpeedInsights.CruxCumulativeLayoutShiftCategory = Term("pagespeedclass.poor") ?? ""; }


                        // Banded at 100 and 300 like FID, but it does not take part in the Core
                        // Web Vitals assessment above.
                        pageSpeedInsights.CruxInteractionToNextPaint = lighthouseResult["metrics"]?["interaction_to_next_paint"]?["percentiles"]?["p75"]?.Value<int>() ?? 0;
                        if (pageSpeedInsights.CruxInteractionToNextPaint <= 100)
                        { pageSpeedInsights.CruxInteractionToNextPaintCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxInteractionToNextPaint > 100 && pageSpeedInsights.CruxInteractionToNextPaint <= 300)
                        { pageSpeedInsights.CruxInteractionToNextPaintCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxInteractionToNextPaint > 300)
                        { pageSpeedInsights.CruxInteractionToNextPaintCategory = Term("pagespeedclass.poor") ?? ""; }


                        // Banded at 1000 and 3000 like FCP.
                        pageSpeedInsights.CruxExperimentalTimeToFirstByte = lighthouseResult["metrics"]?["experimental_time_to_first_byte"]?["percentiles"]?["p75"]?.Value<int>() ?? 0;
                        if (pageSpeedInsights.CruxExperimentalTimeToFirstByte <= 1000)
                        { pageSpeedInsights.CruxExperimentalTimeToFirstByteCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxExperimentalTimeToFirstByte > 1000 && pageSpeedInsights.CruxExperimentalTimeToFirstByte <= 3000)
                        { pageSpeedInsights.CruxExperimentalTimeToFirstByteCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxExperimentalTimeToFirstByte > 3000)
                        { pageSpeedInsights.CruxExperimentalTimeToFirstByteCategory = Term("pagespeedclass.poor") ?? ""; }
                        // The second write for this address, adding the page-level CrUX fields.
                        UpdateDb(pageSpeedInsights);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorCount++;
                Console.WriteLine("An error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Posts the same desktop body to the history endpoint and averages the p75 time series of
        /// each metric, then rates the averages with the same thresholds as the page-level method.
        /// Results are nullable doubles: null when a metric's series is missing. A non-success
        /// status or a missing record writes nothing, and exceptions are counted and logged.
        /// </summary>
        public async Task GetCrUXOriginPageInsights(string url, PageSpeedInsights pageSpeedInsights)
        {
            try
            {
                var requestBody = new
                {
                    url = url ?? "",
                    formFactor = "DESKTOP"
                };

                string jsonString = JsonConvert.SerializeObject(requestBody);

                HttpContent content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                string requestUrl = RemoteHosts.Url(CruxOriginApiUrl + "?key=" + ApiSettings.PageSpeedAPiKey);
                var response = await _client.PostAsync(requestUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // The body is parsed without a null check; a parse failure lands in the catch
                    // below.
                    var data = JObject.Parse(jsonResponse);

                    if (data["record"] != null)
                    {
                        var lighthouseResult = data["record"];
                        var p75sArray = lighthouseResult?["metrics"]?["largest_contentful_paint"]?["percentilesTimeseries"]?["p75s"];
                        // Each element is turned into a string and parsed as a whole number, and
                        // anything that does not parse counts as 0 and pulls the mean down.
                        // DefaultIfEmpty turns an empty series into a single 0, so the average is
                        // 0. A missing series makes the whole expression null. For example, 2400
                        // and 2600 average to 2500.
                        pageSpeedInsights.CruxOriginlargestContentfulPaint = p75sArray?.Select(value => value?.ToString() ?? "0").Select(value => int.TryParse(value, out int number) ? number : 0).DefaultIfEmpty().Average();


                        p75sArray = lighthouseResult?["metrics"]?["cumulative_layout_shift"]?["percentilesTimeseries"]?["p75s"];
                        // Parsed as double with the invariant culture so a decimal point is read
                        // the same under any system locale. For example, 0.08 and 0.12 average to
                        // 0.1.
                        pageSpeedInsights.CruxOriginCumulativeLayoutShift = p75sArray?.Select(value => value?.ToString() ?? "0").Select(value => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0).DefaultIfEmpty().Average();

                        p75sArray = lighthouseResult?["metrics"]?["first_input_delay"]?["percentilesTimeseries"]?["p75s"];
                        pageSpeedInsights.CruxOriginFirstInputDelay = p75sArray?.Select(value => value?.ToString() ?? "0").Select(value => int.TryParse(value, out int number) ? number : 0).DefaultIfEmpty().Average();

                        // Rated as the page-level assessment. A null average makes every
                        // comparison false, so the assessment falls to poor.
                        if (pageSpeedInsights.CruxOriginlargestContentfulPaint <= 2500 && pageSpeedInsights.CruxOriginFirstInputDelay <= 100 && pageSpeedInsights.CruxOriginCumulativeLayoutShift <= 0.1)
                        { pageSpeedInsights.CruxOriginCoreWebVitalsAssessment = Term("pagespeedclass.good") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginlargestContentfulPaint <= 4000 && pageSpeedInsights.CruxOriginFirstInputDelay <= 300 && pageSpeedInsights.CruxOriginCumulativeLayoutShift <= 0.25)
                        { pageSpeedInsights.CruxOriginCoreWebVitalsAssessment = Term("pagespeedclass.needimpro") ?? ""; }
                        else
                        { pageSpeedInsights.CruxOriginCoreWebVitalsAssessment = Term("pagespeedclass.poor") ?? ""; }


                        // With a null average none of the three comparisons holds, so the category
                        // is left as it was.
                        p75sArray = lighthouseResult?["metrics"]?["first_contentful_paint"]?["percentilesTimeseries"]?["p75s"];
                        pageSpeedInsights.CruxOriginFirstContentfulPaintTime = p75sArray?.Select(value => value?.ToString() ?? "0").Select(value => int.TryParse(value, out int number) ? number : 0).DefaultIfEmpty().Average();
                        if (pageSpeedInsights.CruxOriginFirstContentfulPaintTime <= 1000)
                        { pageSpeedInsights.CruxOriginFirstContentfulPaintCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginFirstContentfulPaintTime > 1000 && pageSpeedInsights.CruxOriginFirstContentfulPaintTime <= 3000)
                        { pageSpeedInsights.CruxOriginFirstContentfulPaintCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginFirstContentfulPaintTime > 3000)
                        { pageSpeedInsights.CruxOriginFirstContentfulPaintCategory = Term("pagespeedclass.poor") ?? ""; }

                        // Rated with the same 100 and 300 bands as the page-level FID.
                        if (pageSpeedInsights.CruxOriginFirstInputDelay <= 100)
                        { pageSpeedInsights.CruxOriginFirstInputDelayCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginFirstInputDelay > 100 && pageSpeedInsights.CruxOriginFirstInputDelay <= 300)
                        { pageSpeedInsights.CruxOriginFirstInputDelayCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginFirstInputDelay > 300)
                        { pageSpeedInsights.CruxOriginFirstInputDelayCategory = Term("pagespeedclass.poor") ?? ""; }


                        // The same 1000 and 3000 bands as the page-level LCP, again unlike the
                        // 2500 limit used in the assessment.
                        if (pageSpeedInsights.CruxOriginlargestContentfulPaint <= 1000)
                        { pageSpeedInsights.CruxOriginlargestContentfulPaintCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginlargestContentfulPaint > 1000 && pageSpeedInsights.CruxOriginlargestContentfulPaint <= 3000)
                        { pageSpeedInsights.CruxOriginlargestContentfulPaintCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginlargestContentfulPaint > 3000)
                        { pageSpeedInsights.CruxOriginlargestContentfulPaintCategory = Term("pagespeedclass.poor") ?? ""; }

                        // At or under 0.1 is fast, up to 0.25 is average, and above 0.25 is poor;
                        // a null average leaves the category unset.
                        if (pageSpeedInsights.CruxOriginCumulativeLayoutShift <= 0.1)
                        { pageSpeedInsights.CruxOriginCumulativeLayoutShiftCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginCumulativeLayoutShift > 0.1 && pageSpeedInsights.CruxOriginCumulativeLayoutShift <= 0.25)
                        { pageSpeedInsights.CruxOriginCumulativeLayoutShiftCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginCumulativeLayoutShift > 0.25)
                        { pageSpeedInsights.CruxOriginCumulativeLayoutShiftCategory = Term("pagespeedclass.poor") ?? ""; }


                        p75sArray = lighthouseResult?["metrics"]?["interaction_to_next_paint"]?["percentilesTimeseries"]?["p75s"];
                        // Averaged like the other series and rated at 100 and 300; it is not part
                        // of the assessment.
                        pageSpeedInsights.CruxOriginInteractionToNextPaint = p75sArray?.Select(value => value?.ToString() ?? "0").Select(value => int.TryParse(value, out int number) ? number : 0).DefaultIfEmpty().Average();
                        if (pageSpeedInsights.CruxOriginInteractionToNextPaint <= 100)
                        { pageSpeedInsights.CruxOriginInteractionToNextPaintCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginInteractionToNextPaint > 100 && pageSpeedInsights.CruxOriginInteractionToNextPaint <= 300)
                        { pageSpeedInsights.CruxOriginInteractionToNextPaintCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginInteractionToNextPaint > 300)
                        { pageSpeedInsights.CruxOriginInteractionToNextPaintCategory = Term("pagespeedclass.poor") ?? ""; }


                        p75sArray = lighthouseResult?["metrics"]?["experimental_time_to_first_byte"]?["percentilesTimeseries"]?["p75s"];
                        // Averaged like the other series and rated at 1000 and 3000.
                        pageSpeedInsights.CruxOriginExperimentalTimeToFirstByte = p75sArray?.Select(value => value?.ToString() ?? "0").Select(value => int.TryParse(value, out int number) ? number : 0).DefaultIfEmpty().Average();
                        if (pageSpeedInsights.CruxOriginExperimentalTimeToFirstByte <= 1000)
                        { pageSpeedInsights.CruxOriginExperimentalTimeToFirstByteCategory = Term("pagespeedclass.fast") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginExperimentalTimeToFirstByte > 1000 && pageSpeedInsights.CruxOriginExperimentalTimeToFirstByte <= 3000)
                        { pageSpeedInsights.CruxOriginExperimentalTimeToFirstByteCategory = Term("pagespeedclass.average") ?? ""; }
                        else if (pageSpeedInsights.CruxOriginExperimentalTimeToFirstByte > 3000)
                        { pageSpeedInsights.CruxOriginExperimentalTimeToFirstByteCategory = Term("pagespeedclass.poor") ?? ""; }
                        // The third and last write for this address.
                        UpdateDb(pageSpeedInsights);
                    }
                }
            }
            catch (Exception ex)
            {
                // The address still goes into PageSpeed with the fields set so far.
                ErrorCount++;
                Console.WriteLine("An error occurred: " + ex.Message);
            }
        }
        #endregion

        #region Belrolia
        /// <summary>
        /// Belrolia must be assigned before results arrive. Callers use ?? "" so that a null term
        /// stores an empty category.
        /// </summary>
        public string Term(string term)
        {
            return Belrolia.Term(term);
        }
        #endregion
    }
}
