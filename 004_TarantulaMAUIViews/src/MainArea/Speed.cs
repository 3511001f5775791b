/*
 * Shows the crawl's PageSpeed Insights results as a table that reloads from the spider, can be
 * filtered by a grouped search, exported to CSV and browsed with the arrow keys. GetSpeedLinks
 * re-reads the rows from Controller.Spider on init, on each timer tick and, after a crawl ends or
 * a single row is requested, in a 300 ms polling loop until the pending fetches are done. The
 * search state lives in KeyValuePairOfAts: each key is an OR group and each list holds AND
 * conditions, which MatchesSearchCriteria tests against every row of the unfiltered
 * PageSpeedDataCopy to build PageSpeedData. The main search box and the advanced search share that
 * state, and BuildStringForMainSearchField writes a readable summary back into the box. Selection
 * is a position in PageSpeedData, held in SelectedRowIndex and moved by HandleKeyDown.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using static TarantulaDb.PageSpeedInsightsManager;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.MainArea
{
    public partial class Speed : BaseComponent, IDisposable
    {
        #region Properties
        /// <summary>
        /// Supplies the save dialog that ExportCSV writes through; the JavaScript download and the
        /// toast follow only when its SaveAsync reports success.
        /// </summary>
        [Inject]
        private IFileSaver FileSave { get; set; }

        /// <summary>
        /// Wraps the JavaScript calls this view makes: table resizing, clearing the row highlight,
        /// the context menu, toasts and the browser download.
        /// </summary>
        [Inject]
        private Invoke InvokeService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Reference to the rendered table, handed to JavaScript so the selected-row styling can be
        /// cleared before a new row is chosen.
        /// </summary>
        private ElementReference PageSpeedTableRef;
        /// <summary>
        /// The link key last passed to ShowResultOnAllTabs, kept even when that key is not among
        /// the rows shown.
        /// </summary>
        private long LinkId { get; set; }
        /// <summary>
        /// Position of the selected row in PageSpeedData's enumeration order, not a key. -1 means
        /// nothing is selected, and the arrow keys keep it within 0 to Count - 1.
        /// </summary>
        private int SelectedRowIndex = -1;
        /// <summary>
        /// Set by ShowContextMenu before the menu opens, so that GetPageSpeedData knows which row
        /// was right-clicked.
        /// </summary>
        private PageSpeedInsights SelectedMenuRow { get; set; }
        /// <summary>
        /// The rows the table shows and the rows ExportCSV writes: either everything from the
        /// spider or the result of the current search.
        /// </summary>
        private Dictionary<int, PageSpeedInsights> PageSpeedData { get; set; } = new Dictionary<int, PageSpeedInsights>();
        /// <summary>
        /// The unfiltered rows from the spider. Every search filters this set, so changing a search
        /// never works on rows an earlier search already narrowed.
        /// </summary>
        private Dictionary<int, PageSpeedInsights> PageSpeedDataCopy { get; set; } = new Dictionary<int, PageSpeedInsights>();
        /// <summary>
        /// The key given to the newest OR group. It only grows, so keys stay unique after groups
        /// are deleted. Group 1 is made in the constructor.
        /// </summary>
        private int CounterForAts { get; set; } = 1;
        /// <summary>
        /// Once set, GetSpeedLinks and ApplyAtsSearch filter on every reload; while it is false,
        /// all rows are shown.
        /// </summary>
        private bool IsSearchButtonClicked { get; set; }
        /// <summary>
        /// Text of the main search box. MainSearch copies it into the first condition of a group
        /// unless it is the summary written by BuildStringForMainSearchField.
        /// </summary>
        private string SearchInput { get; set; } = string.Empty;
        // The summary of the advanced search last written into the main search box.
        private string newBuildString;
        /// <summary>
        /// Scratch builder reused by BuildStringForMainSearchField, which clears it at the end of
        /// each run.
        /// </summary>
        private StringBuilder AtsSearchCriterionAsString { get; set; } = new StringBuilder();
        /// <summary>
        /// The advanced search: each key is an OR group, and its list holds that group's AND
        /// conditions. The delete methods here never remove key 1, which MatchesSearchCriteria
        /// reads directly, and never empty a list.
        /// </summary>
        private Dictionary<int, List<SearchSection>> KeyValuePairOfAts { get; set; } = new Dictionary<int, List<SearchSection>>();
        #endregion

        #region OnInitialized
        public Speed()
        {
            // Starts with one OR group holding one default condition (Url, Contains, empty input),
            // which MatchesSearchCriteria's shortcut treats as no filter.
            KeyValuePairOfAts.Add(CounterForAts, new List<SearchSection> { new SearchSection()
        });
        }

        /// <summary>
        /// Runs once per component instance; after this, the timer and the CrawlEnded hook are what
        /// keep the table current.
        /// </summary>
        protected override void OnInitialized()
        {
            // Registers Timer_Elapsed with the main-area timer, so each tick reloads the rows.
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.MainArea);
            // Page speed fetches can still be running when a crawl ends, so the polling loop is
            // hooked to that moment. Dispose removes this handler again.
            Controller.CrawlEnded += RefreshWhilePageSpeedRuns;
            // Fills the table at once instead of waiting for the first tick or the end of a crawl.
            GetSpeedLinks();
        }

        /// <summary>
        /// Detaches from CrawlEnded so the controller stops calling into a disposed component.
        /// </summary>
        public void Dispose() => Controller.CrawlEnded -= RefreshWhilePageSpeedRuns;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render sets up resizing, so it is done once per component instance,
            // after the table exists in the DOM.
            if (firstRender)
            {
                await InvokeService.MakeTableResize("speedSection");
            }
        }
        #endregion

        #region Search Functions

        /// <summary>
        /// This runs on initialisation and on every timer tick, reloading the rows from the spider;
        /// without one, as after Clear, the table is emptied.
        /// </summary>
        private void GetSpeedLinks()
        {
            // A cleared crawl leaves no spider, so both row sets are reset to empty rather than
            // kept from the last crawl.
            if (Controller.Spider == null)
            {
                PageSpeedData = new();
                PageSpeedDataCopy = new();
                // This can run on a timer thread, so the re-render is queued on the component's
                // dispatcher.
                InvokeAsync(StateHasChanged);
            }
            else
            {
                // Both row sets are read again from the spider on every call, so new results
                // appear and an active search runs against the latest data.
                PageSpeedData = Controller.Spider.PageSpeedInsight.PageSpeed;
                PageSpeedDataCopy = Controller.Spider.PageSpeedInsight.PageSpeed;
                if (IsSearchButtonClicked)
                {
                    // The search is applied again on each reload, so rows fetched after a search
                    // started are filtered as well; without this a tick would bring back all rows.
                    PageSpeedData = PageSpeedDataCopy.Where(pageSpeed => MatchesSearchCriteria(pageSpeed, KeyValuePairOfAts)).ToDictionary(pageSpeed => pageSpeed.Key, pageSpeed => pageSpeed.Value);
                }
                // The same dispatcher hand-off as above, because timer ticks and the polling loop
                // can call in from outside the render thread.
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
        }
        #endregion

        #region Export GenerateCSVString
        // CSV-related methods
        private string GenerateCSVString(Dictionary<int, PageSpeedInsights> PageSpeedData)
        {
            // Writes one header line and then one line per row; the column order of the header and
            // of the row text must stay in step.
            var csvBuilder = new StringBuilder();

            // Most header cells are localized through Term; a few are literal English. The cells
            // are joined with commas.
            csvBuilder.AppendLine(
            $"{Term("speed.export-col-url")}," +
            $"{Term("speed.export-col-total-size-saving")}," +
            $"Total Time Saving," +
            $"Total Request," +
            $"Total Page Size," +
            $"Html Size," +
            $"Html Count," +
            $"Image Size," +
            $"Image Count," +
            $"Css Size," +
            $"Css Count," +
            $"{Term("speed.export-col-javascript-size")}," +
            $"{Term("speed.export-col-javascript-count")}," +
            $"{Term("speed.export-col-font-size")}," +
            $"{Term("speed.export-col-font-count")}," +
            $"{Term("speed.export-col-media-size")}," +
            $"{Term("speed.export-col-media-count")}," +
            $"{Term("speed.export-col-thirdparty-size")}," +
            $"{Term("speed.export-col-thirdparty-count")}," +
            $"{Term("speed.export-col-crux-core-web-vitals-assessment")}," +
            $"{Term("speed.export-col-crux-largest-content-paint")}," +
            $"{Term("speed.export-col-crux-largest-content-paint-category")}," +
            $"{Term("speed.export-col-crux-first-input-delay")}," +
            $"{Term("speed.export-col-crux-first-input-delay-category")}," +
            $"{Term("speed.export-col-crux-cumulative-layout-shift")}," +
            $"{Term("speed.export-col-crux-cumulative-layout-shift-category")}," +
            $"{Term("speed.export-col-crux-first-contentful-paint-time")}," +
            $"{Term("speed.export-col-crux-first-contentful-paint-category")}," +
            $"{Term("speed.export-col-crux-interaction-to-next-paint")}," +
            $"{Term("speed.export-col-crux-interaction-to-next-paint-category")}," +
            $"{Term("speed.export-col-crux-experimental-time-to-first-byte")}," +
            $"{Term("speed.export-col-crux-experimental-time-to-first-byte-category")}," +
            $"{Term("speed.export-col-crux-origin-core-web-vitals-assessment")}," +
            $"{Term("speed.export-col-crux-origin-largest-contentful-paint")}," +
            $"{Term("speed.export-col-crux-origin-largest-contentful-paint-category")}," +
            $"{Term("speed.export-col-crux-origin-first-input-delay")}," +
            $"{Term("speed.export-col-crux-origin-first-input-delay-category")}," +
            $"{Term("speed.export-col-crux-origin-cumulative-layout-shift")}," +
            $"{Term("speed.export-col-crux-origin-cumulative-layout-shift-category")}," +
            $"{Term("speed.export-col-crux-origin-first-contentful-paint-time")}," +
            $"{Term("speed.export-col-crux-origin-first-contentful-paint-category")}," +
            $"{Term("speed.export-col-crux-origin-interaction-to-next-paint")}," +
            $"{Term("speed.export-col-crux-origin-interaction-to-next-paint-category")}," +
            $"{Term("speed.export-col-crux-origin-experimental-time-to-first-byte")}," +
            $"{Term("speed.export-col-crux-origin-experimental-time-to-first-byte-category")}," +
            $"{Term("speed.export-col-performance-score")}," +
            $"{Term("speed.export-col-time-to-first-byte")}," +
            $"{Term("speed.export-col-first-contentful-paint-time")}," +
            $"{Term("speed.export-col-first-contentful-paint-time-score")}," +
            $"{Term("speed.export-col-speed-index-time")}," +
            $"{Term("speed.export-col-speed-index-score")}," +
            $"{Term("speed.export-col-largest-contentful-paint-time")}," +
            $"{Term("speed.export-col-largest-contentful-paint-time-score")}," +
            $"{Term("speed.export-col-time-to-interactive")}," +
            $"{Term("speed.export-col-time-to-interactive-score")}," +
            $"{Term("speed.export-col-first-meaningful-paint-time")}," +
            $"{Term("speed.export-col-first-meaningful-paint-time-score")}," +
            $"{Term("speed.export-col-max-potential-first-input-delay")}," +
            $"{Term("speed.export-col-max-potential-first-input-delay-score")}," +
            $"{Term("speed.export-col-total-blocking-time")}," +
            $"{Term("speed.export-col-total-blocking-time-score")}," +
            $"{Term("speed.export-col-cumulative-layout-shift")}," +
            $"{Term("speed.export-col-cumulative-layout-shift-score")}," +
            $"{Term("speed.export-col-eliminate-render-blocking-resources-savings-ms")}," +
            $"{Term("speed.export-col-defer-offscreen-images-savings-ms")}," +
            $"{Term("speed.export-col-defer-offscreen-images-savings")}," +
            $"{Term("speed.export-col-efficiently-encode-images-savings-ms")}," +
            $"{Term("speed.export-col-efficiently-encode-images-savings")}," +
            $"{Term("speed.export-col-properly-size-images-savings-ms")}," +
            $"{Term("speed.export-col-properly-size-images-savings")}," +
            $"{Term("speed.export-col-minify-css-savings-ms")}," +
            $"{Term("speed.export-col-minify-css-savings")}," +
            $"{Term("speed.export-col-minify-javascript-savings-ms")}," +
            $"{Term("speed.export-col-minify-javascript-savings")}," +
            $"{Term("speed.export-col-reduce-unused-css-savings-ms")}," +
            $"{Term("speed.export-col-reduce-unused-css-savings")}," +
            $"{Term("speed.export-col-reduce-unused-javascript-savings-ms")}," +
            $"{Term("speed.export-col-reduce-unused-javascript-savings")}," +
            $"{Term("speed.export-col-serve-images-in-nextgen-formats-savings-ms")}," +
            $"{Term("speed.export-col-serve-images-in-nextgen-formats-savings")}," +
            $"{Term("speed.export-col-enable-text-compression-savings-ms")}," +
            $"{Term("speed.export-col-enable-text-compression-savings")}," +
            $"{Term("speed.export-col-preconnect-to-required-origin-savings-ms")}," +
            $"{Term("speed.export-col-server-response-times-ms")}," +
            $"{Term("speed.export-col-multiple-redirects-savings-ms")}," +
            $"{Term("speed.export-col-preload-key-requests-savings-ms")}," +
            $"{Term("speed.export-col-use-video-format-for-animated-images-savings-ms")}," +
            $"{Term("speed.export-col-use-video-format-for-animated-images-savings")}," +
            $"{Term("speed.export-col-total-image-optimization-savings-ms")}," +
            $"{Term("speed.export-col-avoid-serving-legacy-javascript-to-modern-browser-savings")}," +
            $"{Term("speed.export-col-dom-element-count")}," +
            $"{Term("speed.export-col-javascript-execution-time-sec")}," +
            $"{Term("speed.export-col-javascript-execution-time-category")}," +
            $"{Term("speed.export-col-efficient-cache-policy-savings-ms")}," +
            $"{Term("speed.export-col-minimize-main-thread-work-sec")}," +
            $"{Term("speed.export-col-minimize-main-thread-work-category")}," +
            $"{Term("speed.export-col-text-remains-visible-during-webfont-load")}," +
            $"{Term("speed.export-col-image-elements-do-not-have-explicit-width-and-height")}," +
            $"{Term("speed.export-col-avoid-large-layout-shifts")}");

            // Rows are written in the dictionary's enumeration order.
            foreach (var pageSpeed in PageSpeedData)
            {
                // Each value is formatted by string interpolation, which uses the current culture,
                // and a null property becomes an empty cell.
                csvBuilder.AppendLine(
                    $"{pageSpeed.Value.Url}," +
                    $"{pageSpeed.Value.TotalSizeSavings}," +
                    $"{pageSpeed.Value.TotalTimeSavings}," +
                    $"{pageSpeed.Value.TotalRequests}," +
                    $"{pageSpeed.Value.TotalPageSize}," +
                    $"{pageSpeed.Value.HtmlSize}," +
                    $"{pageSpeed.Value.HtmlCount}," +
                    $"{pageSpeed.Value.ImageSize}," +
                    $"{pageSpeed.Value.ImageCount}," +
                    $"{pageSpeed.Value.CssSize}," +
                    $"{pageSpeed.Value.CssCount}," +
                    $"{pageSpeed.Value.JavaScriptSize}," +
                    $"{pageSpeed.Value.JavaScriptCount}," +
                    $"{pageSpeed.Value.FontSize}," +
                    $"{pageSpeed.Value.FontCount}," +
                    $"{pageSpeed.Value.MediaSize}," +
                    $"{pageSpeed.Value.MediaCount}," +
                    $"{pageSpeed.Value.ThirdPartySize}," +
                    $"{pageSpeed.Value.ThirdPartyCount}," +
                    $"{pageSpeed.Value.CruxCoreWebVitalsAssessment}," +
                    $"{pageSpeed.Value.CruxlargestContentfulPaint}," +
                    $"{pageSpeed.Value.CruxlargestContentfulPaintCategory}," +
                    $"{pageSpeed.Value.CruxFirstInputDelay}," +
                    $"{pageSpeed.Value.CruxFirstInputDelayCategory}," +
                    $"{pageSpeed.Value.CruxCumulativeLayoutShift}," +
                    $"{pageSpeed.Value.CruxCumulativeLayoutShiftCategory}," +
                    $"{pageSpeed.Value.CruxFirstContentfulPaintTime}," +
                    $"{pageSpeed.Value.CruxFirstContentfulPaintCategory}," +
                    $"{pageSpeed.Value.CruxInteractionToNextPaint}," +
                    $"{pageSpeed.Value.CruxInteractionToNextPaintCategory}," +
                    $"{pageSpeed.Value.CruxExperimentalTimeToFirstByte}," +
                    $"{pageSpeed.Value.CruxExperimentalTimeToFirstByteCategory}," +
                    $"{pageSpeed.Value.CruxOriginCoreWebVitalsAssessment}," +
                    $"{pageSpeed.Value.CruxOriginlargestContentfulPaint}," +
                    $"{pageSpeed.Value.CruxOriginlargestContentfulPaintCategory}," +
                    $"{pageSpeed.Value.CruxOriginFirstInputDelay}," +
                    $"{pageSpeed.Value.CruxOriginFirstInputDelayCategory}," +
                    $"{pageSpeed.Value.CruxOriginCumulativeLayoutShift}," +
                    $"{pageSpeed.Value.CruxOriginCumulativeLayoutShiftCategory}," +
                    $"{pageSpeed.Value.CruxOriginFirstContentfulPaintTime}," +
                    $"{pageSpeed.Value.CruxOriginFirstContentfulPaintCategory}," +
                    $"{pageSpeed.Value.CruxOriginInteractionToNextPaint}," +
                    $"{pageSpeed.Value.CruxOriginInteractionToNextPaintCategory}," +
                    $"{pageSpeed.Value.CruxOriginExperimentalTimeToFirstByte}," +
                    $"{pageSpeed.Value.CruxOriginExperimentalTimeToFirstByteCategory}," +
                    $"{pageSpeed.Value.PerformanceScore}," +
                    $"{pageSpeed.Value.TimeToFirstByte}," +
                    $"{pageSpeed.Value.FirstContentfulPaintTime}," +
                    $"{pageSpeed.Value.FirstContentfulPaintTimeScore}," +
                    $"{pageSpeed.Value.SpeedIndexTime}," +
                    $"{pageSpeed.Value.SpeedIndexScore}," +
                    $"{pageSpeed.Value.LargestContentfulPaintTime}," +
                    $"{pageSpeed.Value.LargestContentfulPaintTimeScore}," +
                    $"{pageSpeed.Value.TimeToInteractive}," +
                    $"{pageSpeed.Value.TimeToInteractiveScore}," +
                    $"{pageSpeed.Value.FirstMeaningfulPaintTime}," +
                    $"{pageSpeed.Value.FirstMeaningfulPaintTimeScore}," +
                    $"{pageSpeed.Value.MaxPotentialFirstInputDelay}," +
                    $"{pageSpeed.Value.MaxPotentialFirstInputDelayScore}," +
                    $"{pageSpeed.Value.TotalBlockingTime}," +
                    $"{pageSpeed.Value.TotalBlockingTimeScore}," +
                    $"{pageSpeed.Value.CumulativeLayoutShift}," +
                    $"{pageSpeed.Value.CumulativeLayoutShiftScore}," +
                    $"{pageSpeed.Value.EliminateRenderBlockingResourcesSavingsMs}," +
                    $"{pageSpeed.Value.DeferOffscreenImagesSavingsMs}," +
                    $"{pageSpeed.Value.DeferOffscreenImagesSavings}," +
                    $"{pageSpeed.Value.EfficientlyEncodeImagesSavingsMs}," +
                    $"{pageSpeed.Value.EfficientlyEncodeImagesSavings}," +
                    $"{pageSpeed.Value.ProperlySizeImagesSavingsMs}," +
                    $"{pageSpeed.Value.ProperlySizeImagesSavings}," +
                    $"{pageSpeed.Value.MinifyCSSSavingsMs}," +
                    $"{pageSpeed.Value.MinifyCSSSavings}," +
                    $"{pageSpeed.Value.MinifyJavaScriptSavingsMs}," +
                    $"{pageSpeed.Value.MinifyJavaScriptSavings}," +
                    $"{pageSpeed.Value.ReduceUnusedCSSSavingsMs}," +
                    $"{pageSpeed.Value.ReduceUnusedCSSSavings}," +
                    $"{pageSpeed.Value.ReduceUnusedJavaScriptSavingsMs}," +
                    $"{pageSpeed.Value.ReduceUnusedJavaScriptSavings}," +
                    $"{pageSpeed.Value.ServeImagesInNextGenFormatsSavingsMs}," +
                    $"{pageSpeed.Value.ServeImagesInNextGenFormatsSavings}," +
                    $"{pageSpeed.Value.EnableTextCompressionSavingsMs}," +
                    $"{pageSpeed.Value.EnableTextCompressionSavings}," +
                    $"{pageSpeed.Value.PreconnectToRequiredOriginSavingsMs}," +
                    $"{pageSpeed.Value.ServerResponseTimesMs}," +
                    $"{pageSpeed.Value.MultipleRedirectsSavingsMs}," +
                    $"{pageSpeed.Value.PreloadKeyRequestsSavingsMs}," +
                    $"{pageSpeed.Value.UseVideoFormatForAnimatedImagesSavingsMs}," +
                    $"{pageSpeed.Value.UseVideoFormatForAnimatedImagesSavings}," +
                    $"{pageSpeed.Value.TotalImageOptimizationSavingsMs}," +
                    $"{pageSpeed.Value.AvoidServingLegacyJavaScriptToModernBrowserSavings}," +
                    $"{pageSpeed.Value.DOMElementCount}," +
                    $"{pageSpeed.Value.JavaScriptExecutionTimeSec}," +
                    $"{pageSpeed.Value.JavaScriptExecutionTimeCategory}," +
                    $"{pageSpeed.Value.EfficientCachePolicySavingsMs}," +
                    $"{pageSpeed.Value.MinimizeMainThreadWorkSec}," +
                    $"{pageSpeed.Value.MinimizeMainThreadWorkCategory}," +
                    $"{pageSpeed.Value.TextRemainsVisibleDuringWebfontLoad}," +
                    $"{pageSpeed.Value.ImageElementsDoNotHaveExplicitWidthAndHeight}," +
                    $"{pageSpeed.Value.AvoidLargeLayoutShifts}");
            }

            // Both the header and each row end with AppendLine, so the text ends with a line
            // break.
            return csvBuilder.ToString();
        }

        // Export CSV
        private async Task ExportCSV()
        {
            // Exports PageSpeedData, so while a search is active only the filtered rows are
            // written.
            var csvString = GenerateCSVString(PageSpeedData);
            // The name is the localized prefix, then the local time as
            // year-month-day_hour-minute-second, then .csv, so exports made in different seconds
            // get distinct names.
            var fileName = Term("speed.export-filename") + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
            // Encoding.UTF8.GetBytes adds no byte order mark. The same bytes feed both the save
            // dialog and the download.
            var csvBytes = Encoding.UTF8.GetBytes(csvString);
            using (var memoryStream = new MemoryStream(csvBytes))
            {
                // The stream is disposed when the using block ends, after the save and the
                // download have both finished.
                var result = await FileSave.SaveAsync(fileName, memoryStream);
                // A cancelled or failed save ends the export silently, with no download and no
                // toast.
                if (result.IsSuccessful)
                {
                    // After the save dialog succeeds, the same bytes are also handed to the
                    // JavaScript download.
                    await InvokeService.DownloadFile(fileName, csvBytes);
                    // Term may return null, so each toast text falls back to an empty string.
                    await InvokeService.ToastAlert(Term("speed.export-alert-exportsucceed") ?? "", Term("speed.export-alert-exported") ?? "", "success");
                }
            }
        }
        #endregion
        #region Search Functions
        /// <summary>
        /// Runs the search typed into the main box. The key chooses the group whose first condition
        /// takes the text, and the flag makes later reloads keep filtering.
        /// </summary>
        private void MainSearch(int key)
        {
            IsSearchButtonClicked = true;
            // An unknown key skips the copy but still runs the search with the conditions as they
            // are.
            if (KeyValuePairOfAts.ContainsKey(key))
            {
                // FirstOrDefault cannot be null here, because every group holds at least one row.
                // While the box shows the advanced search's summary, the conditions stay as they are.
                SearchSection firstSearchPair = KeyValuePairOfAts[key].FirstOrDefault();
                if (SearchInput != newBuildString)
                    firstSearchPair.SearchInputATS = SearchInput;
            }
            // Filters now without rebuilding the summary, so the box keeps the user's own text.
            ApplyAtsSearch();
        }

        /// <summary>
        /// New groups take the next counter value as their key. For example, with groups 1 and 2,
        /// deleting 2 and then adding a group gives key 3, not 2.
        /// </summary>
        private void AddOrSearchSection()
        {
            CounterForAts++;
            KeyValuePairOfAts.Add(CounterForAts, new List<SearchSection> { new SearchSection()
        });
        }

        /// <summary>
        /// Group 1 cannot be deleted, which keeps the key that MatchesSearchCriteria reads.
        /// Dictionary.Remove ignores a key that is not present.
        /// </summary>
        private void DeleteOrSearchSection(int key)
        {
            if (key > 1)
            {
                KeyValuePairOfAts.Remove(key);
            }
        }

        /// <summary>
        /// Adds an AND condition with the default values; the key must exist, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private void AddAndSearchSection(int key)
        {
            KeyValuePairOfAts[key].Add(new SearchSection());
        }

        /// <summary>
        /// Keeps the last condition of a group, so this method never empties a group. SearchSection
        /// has no Equals override, so Remove matches the same instance.
        /// </summary>
        private void DeleteAndSearchSection(KeyValuePair<int, List<SearchSection>> keyValuePair, SearchSection searchSection)
        {
            if (keyValuePair.Value.Count > 1)
            {
                KeyValuePairOfAts[keyValuePair.Key].Remove(searchSection);
            }
        }

        /// <summary>
        /// Drops only the newest group, the one with the highest key, and needs at least two
        /// groups, so group 1 stays. The counter is not stepped back, so the next added group still
        /// gets a fresh key.
        /// </summary>
        private void Reset()
        {
            if (KeyValuePairOfAts.Keys.Count > 1)
            {
                KeyValuePairOfAts.Remove(KeyValuePairOfAts.Keys.Max());
            }
        }

        /// <summary>
        /// Filters first, then writes the summary into the main box, so a later MainSearch with the
        /// box unchanged leaves the conditions alone.
        /// </summary>
        private void HandleSearchButtonClick()
        {
            IsSearchButtonClicked = true;
            ApplyAtsSearch();
            BuildStringForMainSearchField(KeyValuePairOfAts);
        }

        /// <summary>
        /// Filters the unfiltered copy. With no spider, or before any search, PageSpeedData is left
        /// as it is. This method does not trigger a re-render.
        /// </summary>
        private void ApplyAtsSearch()
        {
            if (Controller.Spider != null && IsSearchButtonClicked)
            {
                PageSpeedData = PageSpeedDataCopy.Where(pageSpeed => MatchesSearchCriteria(pageSpeed, KeyValuePairOfAts)).ToDictionary(pageSpeed => pageSpeed.Key, pageSpeed => pageSpeed.Value);
            }
        }

        /// <summary>
        /// Renders the groups as text. For example, group 1 = {Url Contains shop} and group 2 =
        /// {PerformanceScore LessThan 50, Url EndsWith .html} give "[Url] Contains 'shop' OR
        /// ([PerformanceScore] LessThan '50') And ([Url] EndsWith '.html')".
        /// </summary>
        private void BuildStringForMainSearchField(Dictionary<int, List<SearchSection>> keyValuePairsOfATS)
        {
            foreach (var orSection in keyValuePairsOfATS)
            {
                foreach (var andSection in orSection.Value)
                {
                    // A lone condition is written bare; in a group of several, each condition is
                    // wrapped in parentheses to show the AND grouping.
                    if (orSection.Value.Count == 1)
                    {
                        AtsSearchCriterionAsString.Append($"[{andSection.SearchColumn}] {andSection.SearchType} '{andSection.SearchInputATS}'");
                    }
                    else
                    {
                        AtsSearchCriterionAsString.Append($"([{andSection.SearchColumn}] {andSection.SearchType} '{andSection.SearchInputATS}')");
                    }
                    // Last() is compared by reference, so " And " goes between conditions and not
                    // after the final one.
                    if (andSection != orSection.Value.Last())
                    {
                        AtsSearchCriterionAsString.Append($" And ");
                    }
                }
                // " OR " follows each group whose key is below the group count. With keys 1 to n,
                // that is every group but the last: with two groups, key 1 gets " OR " and key 2
                // does not.
                if (orSection.Key < keyValuePairsOfATS.Count)
                {
                    AtsSearchCriterionAsString.Append($" OR ");
                }
            }
            // Kept so that MainSearch can tell the summary apart from typed text.
            newBuildString = AtsSearchCriterionAsString.ToString();
            SearchInput = newBuildString;
            // Emptied so the next call starts fresh instead of appending to this summary.
            AtsSearchCriterionAsString.Clear();
        }

        /// <summary>
        /// Decides whether one row passes the search. A group passes when all of its conditions
        /// hold, and the row passes when any group does. A condition that cannot be evaluated (an
        /// unknown column, a bad regex, or a number compare on text that is not a number) returns
        /// false for the row at once, even if another group would match.
        /// </summary>
        private bool MatchesSearchCriteria(KeyValuePair<int, PageSpeedInsights> pageSpeed, Dictionary<int, List<SearchSection>> keyValuePair)
        {
            // Results for the current group's conditions, cleared after each group.
            List<bool> isAndSectionTrue = new List<bool>();
            // Gets one true for each group that passed; failed groups add nothing.
            List<bool> isAnyOfTheOrSectionTrue = new List<bool>();
            // Reads the first condition of group 1, which the delete methods keep in place.
            var firstkeyValuePair = keyValuePair[1].FirstOrDefault()?.SearchInputATS?.ToString();
            // Rows are filtered only once something is entered. If there is exactly one OR group
            // holding one Contains condition and its input is "", every row matches. Any other
            // layout or type, even with empty input, runs the full evaluation.
            if ((keyValuePair.Count == 1) && (keyValuePair[1].Count == 1) && (keyValuePair[1][0].SearchType == "Contains") && (firstkeyValuePair == ""))
            {
                return true;
            }
            // The loop does not stop at the first passing group. For example, if group 1 (Url
            // Contains shop) passes but group 2 is PerformanceScore LessThan with empty input, the
            // failed parse in group 2 still rejects the row.
            foreach (var orkeyValuePair in keyValuePair)
            {
                foreach (SearchSection supPair in orkeyValuePair.Value)
                {
                    // The user's input and the column value are both lowercased, so comparisons
                    // ignore case.
                    string searchFilterLower = supPair.SearchInputATS?.ToLower();
                    // Stays empty only until the column switch sets it; an unmatched column never
                    // reaches the comparison.
                    string searchItem = "";
                    // SearchColumn must be the exact property name of PageSpeedInsights, since
                    // each case is a nameof. The default, "Url", matches the first case.
                    switch (supPair.SearchColumn)
                    {
                        // Url is the only column taken as a string directly. Every other case goes
                        // through ToString, so numbers are compared as their current-culture text.
                        case nameof(pageSpeed.Value.Url):
                            searchItem = pageSpeed.Value.Url;
                            break;
                        case nameof(pageSpeed.Value.TotalSizeSavings):
                            searchItem = pageSpeed.Value.TotalSizeSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.TotalTimeSavings):
                            searchItem = pageSpeed.Value.TotalTimeSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.TotalRequests):
                            searchItem = pageSpeed.Value.TotalRequests.ToString();
                            break;
                        case nameof(pageSpeed.Value.TotalPageSize):
                            searchItem = pageSpeed.Value.TotalPageSize.ToString();
                            break;
                        case nameof(pageSpeed.Value.HtmlSize):
                            searchItem = pageSpeed.Value.HtmlSize.ToString();
                            break;
                        case nameof(pageSpeed.Value.HtmlCount):
                            searchItem = pageSpeed.Value.HtmlCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.ImageSize):
                            searchItem = pageSpeed.Value.ImageSize.ToString();
                            break;
                        case nameof(pageSpeed.Value.ImageCount):
                            searchItem = pageSpeed.Value.ImageCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.CssSize):
                            searchItem = pageSpeed.Value.CssSize.ToString();
                            break;
                        case nameof(pageSpeed.Value.CssCount):
                            searchItem = pageSpeed.Value.CssCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.JavaScriptSize):
                            searchItem = pageSpeed.Value.JavaScriptSize.ToString();
                            break;
                        case nameof(pageSpeed.Value.JavaScriptCount):
                            searchItem = pageSpeed.Value.JavaScriptCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.FontSize):
                            searchItem = pageSpeed.Value.FontSize.ToString();
                            break;
                        case nameof(pageSpeed.Value.FontCount):
                            searchItem = pageSpeed.Value.FontCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.MediaSize):
                            searchItem = pageSpeed.Value.MediaSize.ToString();
                            break;
                        case nameof(pageSpeed.Value.MediaCount):
                            searchItem = pageSpeed.Value.MediaCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.ThirdPartySize):
                            searchItem = pageSpeed.Value.ThirdPartySize.ToString();
                            break;
                        case nameof(pageSpeed.Value.ThirdPartyCount):
                            searchItem = pageSpeed.Value.ThirdPartyCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxCoreWebVitalsAssessment):
                            searchItem = pageSpeed.Value.CruxCoreWebVitalsAssessment.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxlargestContentfulPaint):
                            searchItem = pageSpeed.Value.CruxlargestContentfulPaint.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxlargestContentfulPaintCategory):
                            searchItem = pageSpeed.Value.CruxlargestContentfulPaintCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxFirstInputDelay):
                            searchItem = pageSpeed.Value.CruxFirstInputDelay.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxFirstInputDelayCategory):
                            searchItem = pageSpeed.Value.CruxFirstInputDelayCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxCumulativeLayoutShift):
                            searchItem = pageSpeed.Value.CruxCumulativeLayoutShift.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxCumulativeLayoutShiftCategory):
                            searchItem = pageSpeed.Value.CruxCumulativeLayoutShiftCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxFirstContentfulPaintTime):
                            searchItem = pageSpeed.Value.CruxFirstContentfulPaintTime.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxFirstContentfulPaintCategory):
                            searchItem = pageSpeed.Value.CruxFirstContentfulPaintCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxInteractionToNextPaint):
                            searchItem = pageSpeed.Value.CruxInteractionToNextPaint.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxInteractionToNextPaintCategory):
                            searchItem = pageSpeed.Value.CruxInteractionToNextPaintCategory.ToString();
                            break;                         
                        case nameof(pageSpeed.Value.CruxExperimentalTimeToFirstByte):
                            searchItem = pageSpeed.Value.CruxExperimentalTimeToFirstByte.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxExperimentalTimeToFirstByteCategory):
                            searchItem = pageSpeed.Value.CruxExperimentalTimeToFirstByteCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginCoreWebVitalsAssessment):
                            searchItem = pageSpeed.Value.CruxOriginCoreWebVitalsAssessment.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginlargestContentfulPaint):
                            searchItem = pageSpeed.Value.CruxOriginlargestContentfulPaint.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginCumulativeLayoutShiftCategory):
                            searchItem = pageSpeed.Value.CruxOriginCumulativeLayoutShiftCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginFirstInputDelay):
                            searchItem = pageSpeed.Value.CruxOriginFirstInputDelay.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginFirstInputDelayCategory):
                            searchItem = pageSpeed.Value.CruxOriginFirstInputDelayCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginCumulativeLayoutShift):
                            searchItem = pageSpeed.Value.CruxOriginCumulativeLayoutShift.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginFirstContentfulPaintTime):
                            searchItem = pageSpeed.Value.CruxOriginFirstContentfulPaintTime.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginFirstContentfulPaintCategory):
                            searchItem = pageSpeed.Value.CruxOriginFirstContentfulPaintCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginInteractionToNextPaint):
                            searchItem = pageSpeed.Value.CruxOriginInteractionToNextPaint.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginInteractionToNextPaintCategory):
                            searchItem = pageSpeed.Value.CruxOriginInteractionToNextPaintCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginExperimentalTimeToFirstByte):
                            searchItem = pageSpeed.Value.CruxOriginExperimentalTimeToFirstByte.ToString();
                            break;
                        case nameof(pageSpeed.Value.CruxOriginExperimentalTimeToFirstByteCategory):
                            searchItem = pageSpeed.Value.CruxOriginExperimentalTimeToFirstByteCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.PerformanceScore):
                            searchItem = pageSpeed.Value.PerformanceScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.TimeToFirstByte):
                            searchItem = pageSpeed.Value.TimeToFirstByte.ToString();
                            break;
                        case nameof(pageSpeed.Value.FirstContentfulPaintTime):
                            searchItem = pageSpeed.Value.FirstContentfulPaintTime.ToString();
                            break;
                        case nameof(pageSpeed.Value.FirstContentfulPaintTimeScore):
                            searchItem = pageSpeed.Value.FirstContentfulPaintTimeScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.SpeedIndexTime):
                            searchItem = pageSpeed.Value.SpeedIndexTime.ToString();
                            break;
                        case nameof(pageSpeed.Value.SpeedIndexScore):
                            searchItem = pageSpeed.Value.SpeedIndexScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.LargestContentfulPaintTime):
                            searchItem = pageSpeed.Value.LargestContentfulPaintTime.ToString();
                            break;
                        case nameof(pageSpeed.Value.LargestContentfulPaintTimeScore):
                            searchItem = pageSpeed.Value.LargestContentfulPaintTimeScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.TimeToInteractive):
                            searchItem = pageSpeed.Value.TimeToInteractive.ToString();
                            break;
                        case nameof(pageSpeed.Value.TimeToInteractiveScore):
                            searchItem = pageSpeed.Value.TimeToInteractiveScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.FirstMeaningfulPaintTime):
                            searchItem = pageSpeed.Value.FirstMeaningfulPaintTime.ToString();
                            break;
                        case nameof(pageSpeed.Value.FirstMeaningfulPaintTimeScore):
                            searchItem = pageSpeed.Value.FirstMeaningfulPaintTimeScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.MaxPotentialFirstInputDelay):
                            searchItem = pageSpeed.Value.MaxPotentialFirstInputDelay.ToString();
                            break;
                        case nameof(pageSpeed.Value.MaxPotentialFirstInputDelayScore):
                            searchItem = pageSpeed.Value.MaxPotentialFirstInputDelayScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.TotalBlockingTime):
                            searchItem = pageSpeed.Value.TotalBlockingTime.ToString();
                            break;
                        case nameof(pageSpeed.Value.TotalBlockingTimeScore):
                            searchItem = pageSpeed.Value.TotalBlockingTimeScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.CumulativeLayoutShift):
                            searchItem = pageSpeed.Value.CumulativeLayoutShift.ToString();
                            break;
                        case nameof(pageSpeed.Value.CumulativeLayoutShiftScore):
                            searchItem = pageSpeed.Value.CumulativeLayoutShiftScore.ToString();
                            break;
                        case nameof(pageSpeed.Value.EliminateRenderBlockingResourcesSavingsMs):
                            searchItem = pageSpeed.Value.EliminateRenderBlockingResourcesSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.DeferOffscreenImagesSavingsMs):
                            searchItem = pageSpeed.Value.DeferOffscreenImagesSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.DeferOffscreenImagesSavings):
                            searchItem = pageSpeed.Value.DeferOffscreenImagesSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.EfficientlyEncodeImagesSavingsMs):
                            searchItem = pageSpeed.Value.EfficientlyEncodeImagesSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.EfficientlyEncodeImagesSavings):
                            searchItem = pageSpeed.Value.EfficientlyEncodeImagesSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.ProperlySizeImagesSavingsMs):
                            searchItem = pageSpeed.Value.ProperlySizeImagesSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.ProperlySizeImagesSavings):
                            searchItem = pageSpeed.Value.ProperlySizeImagesSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.MinifyCSSSavingsMs):
                            searchItem = pageSpeed.Value.MinifyCSSSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.MinifyCSSSavings):
                            searchItem = pageSpeed.Value.MinifyCSSSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.MinifyJavaScriptSavingsMs):
                            searchItem = pageSpeed.Value.MinifyJavaScriptSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.MinifyJavaScriptSavings):
                            searchItem = pageSpeed.Value.MinifyJavaScriptSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.ReduceUnusedCSSSavingsMs):
                            searchItem = pageSpeed.Value.ReduceUnusedCSSSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.ReduceUnusedCSSSavings):
                            searchItem = pageSpeed.Value.ReduceUnusedCSSSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.ReduceUnusedJavaScriptSavingsMs):
                            searchItem = pageSpeed.Value.ReduceUnusedJavaScriptSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.ReduceUnusedJavaScriptSavings):
                            searchItem = pageSpeed.Value.ReduceUnusedJavaScriptSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.ServeImagesInNextGenFormatsSavingsMs):
                            searchItem = pageSpeed.Value.ServeImagesInNextGenFormatsSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.ServeImagesInNextGenFormatsSavings):
                            searchItem = pageSpeed.Value.ServeImagesInNextGenFormatsSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.EnableTextCompressionSavingsMs):
                            searchItem = pageSpeed.Value.EnableTextCompressionSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.EnableTextCompressionSavings):
                            searchItem = pageSpeed.Value.EnableTextCompressionSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.PreconnectToRequiredOriginSavingsMs):
                            searchItem = pageSpeed.Value.PreconnectToRequiredOriginSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.ServerResponseTimesMs):
                            searchItem = pageSpeed.Value.ServerResponseTimesMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.MultipleRedirectsSavingsMs):
                            searchItem = pageSpeed.Value.MultipleRedirectsSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.PreloadKeyRequestsSavingsMs):
                            searchItem = pageSpeed.Value.PreloadKeyRequestsSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.UseVideoFormatForAnimatedImagesSavingsMs):
                            searchItem = pageSpeed.Value.UseVideoFormatForAnimatedImagesSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.UseVideoFormatForAnimatedImagesSavings):
                            searchItem = pageSpeed.Value.UseVideoFormatForAnimatedImagesSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.TotalImageOptimizationSavingsMs):
                            searchItem = pageSpeed.Value.TotalImageOptimizationSavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.AvoidServingLegacyJavaScriptToModernBrowserSavings):
                            searchItem = pageSpeed.Value.AvoidServingLegacyJavaScriptToModernBrowserSavings.ToString();
                            break;
                        case nameof(pageSpeed.Value.DOMElementCount):
                            searchItem = pageSpeed.Value.DOMElementCount.ToString();
                            break;
                        case nameof(pageSpeed.Value.JavaScriptExecutionTimeSec):
                            searchItem = pageSpeed.Value.JavaScriptExecutionTimeSec.ToString();
                            break;
                        case nameof(pageSpeed.Value.JavaScriptExecutionTimeCategory):
                            searchItem = pageSpeed.Value.JavaScriptExecutionTimeCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.EfficientCachePolicySavingsMs):
                            searchItem = pageSpeed.Value.EfficientCachePolicySavingsMs.ToString();
                            break;
                        case nameof(pageSpeed.Value.MinimizeMainThreadWorkSec):
                            searchItem = pageSpeed.Value.MinimizeMainThreadWorkSec.ToString();
                            break;
                        case nameof(pageSpeed.Value.MinimizeMainThreadWorkCategory):
                            searchItem = pageSpeed.Value.MinimizeMainThreadWorkCategory.ToString();
                            break;
                        case nameof(pageSpeed.Value.TextRemainsVisibleDuringWebfontLoad):
                            searchItem = pageSpeed.Value.TextRemainsVisibleDuringWebfontLoad.ToString();
                            break;
                        case nameof(pageSpeed.Value.ImageElementsDoNotHaveExplicitWidthAndHeight):
                            searchItem = pageSpeed.Value.ImageElementsDoNotHaveExplicitWidthAndHeight.ToString();
                            break;
                        case nameof(pageSpeed.Value.AvoidLargeLayoutShifts):
                            searchItem = pageSpeed.Value.AvoidLargeLayoutShifts.ToString();
                            break;
                        // A column name with no case here makes the row fail outright.
                        default:
                            return false;
                    }
                    // Lowercasing the column text matches the lowercased input. For instance, a
                    // value whose text is "True" becomes "true", which is what IsIndexable checks
                    // for.
                    searchItem = searchItem?.ToLower();

                    switch (supPair.SearchType)
                    {
                        case "Contains":
                            // Contains needs input. An empty box makes this condition false,
                            // unlike the default case below, so outside the one-condition shortcut
                            // an empty Contains rejects every row in its group.
                            if (!string.IsNullOrEmpty(searchFilterLower))
                            {
                                // Substring test on lowercased text: input "Shop" becomes "shop"
                                // and matches any Url containing "shop" in any case.
                                isAndSectionTrue.Add(searchItem.Contains(searchFilterLower));
                            }
                            else
                            {
                                isAndSectionTrue.Add(false);
                            }
                            break;
                        case "DoNotContain":
                            // Every string contains "", so with empty input this condition is
                            // false for each row that has a value.
                            isAndSectionTrue.Add(!searchItem.Contains(searchFilterLower));
                            break;
                        case "Equal":
                            // Compares the whole lowercased text, so "50" does not equal "50.0",
                            // and empty input passes only empty values.
                            isAndSectionTrue.Add(searchItem == searchFilterLower);
                            break;
                        case "DoNotEqual":
                            // With empty input, every non-empty value passes.
                            isAndSectionTrue.Add(searchItem != searchFilterLower);
                            break;
                        case "MatchesRegex":
                            // IgnoreCase makes regex conditions match regardless of the column
                            // value's case. The input is still used as the pattern after
                            // lowercasing, so escapes such as \D become \d. A pattern that does not
                            // parse rejects the row.
                            try { isAndSectionTrue.Add(Regex.IsMatch(searchItem, searchFilterLower, RegexOptions.IgnoreCase)); }
                            catch (ArgumentException) { return false; }
                            // Same reject-on-bad-pattern rule as described above: a pattern that
                            // fails to parse returns false for the row before this break is
                            // reached.
                            break;
                        case "DoesNotMatchesRegex":
                            // Negated form of MatchesRegex, with the same lowercasing and the same
                            // rule that a bad pattern rejects the row.
                            try { isAndSectionTrue.Add(!Regex.IsMatch(searchItem, searchFilterLower, RegexOptions.IgnoreCase)); }
                            catch (ArgumentException) { return false; }
                            break;
                        case "StartsWith":
                            // StartsWith(string) compares using the current culture; with empty
                            // input every value passes.
                            isAndSectionTrue.Add(searchItem.StartsWith(searchFilterLower));
                            break;
                        case "DoesNotStartWith":
                            isAndSectionTrue.Add(!searchItem.StartsWith(searchFilterLower));
                            break;
                        case "EndsWith":
                            // EndsWith also passes every value on empty input, and its negated
                            // form below then fails every value.
                            isAndSectionTrue.Add(searchItem.EndsWith(searchFilterLower));
                            break;
                        case "DoesNotEndWith":
                            isAndSectionTrue.Add(!searchItem.EndsWith(searchFilterLower));
                            break;
                        case "LessThan":
                            // Both sides must parse as decimals. For example, "12.5" against "1500"
                            // gives true, but "" fails to parse and rejects the whole row, not
                            // just this group.
                            if (decimal.TryParse(searchItem, out decimal valueLess) && decimal.TryParse(searchFilterLower, out decimal valueLess1))
                            {
                                isAndSectionTrue.Add(valueLess < valueLess1);
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        case "GreaterThan":
                            // This follows the same rule as LessThan: a value that isn't a number
                            // rejects the row outright.
                            if (decimal.TryParse(searchItem, out decimal value) && decimal.TryParse(searchFilterLower, out decimal value1))
                            {
                                isAndSectionTrue.Add(value > value1);
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        case "IsEmpty":
                            // IsEmpty and IsNotEmpty ignore the input; a column whose text is null
                            // or empty counts as empty.
                            isAndSectionTrue.Add(string.IsNullOrEmpty(searchItem));
                            break;
                        case "IsNotEmpty":
                            isAndSectionTrue.Add(!string.IsNullOrEmpty(searchItem));
                            break;
                        case "IsIndexable":
                            // Matches only the exact text "true" after lowercasing, so a numeric
                            // column never passes.
                            if (searchItem == "true")
                            {
                                isAndSectionTrue.Add(true);
                            }
                            else
                            {
                                isAndSectionTrue.Add(false);
                            }
                            break;
                        case "NotIndexable":
                            // Likewise, only "false" passes; any other text, empty included,
                            // fails.
                            if (searchItem == "false")
                            {
                                isAndSectionTrue.Add(true);
                            }
                            else
                            {
                                isAndSectionTrue.Add(false);
                            }
                            break;
                        default:
                            // An unknown search type falls back to a substring test, and with
                            // empty input it passes every row, since every string contains "".
                            isAndSectionTrue.Add(searchItem.Contains(searchFilterLower));
                            break;
                    }
                }
                // All() on an empty list would be true, but each group keeps at least one
                // condition, and every condition either adds a result or returns, so this check
                // sees at least one result.
                if (isAndSectionTrue.All(result => result == true))
                {
                    isAnyOfTheOrSectionTrue.Add(true);
                }
                // Cleared so the next group's results do not mix with this one's.
                isAndSectionTrue.Clear();
            }

            // The row passes if at least one group passed; if none did, Any gives false.
            return isAnyOfTheOrSectionTrue.Any(result => result == true);
        }

        public class SearchSection
        {
            /// <summary>
            /// True for null, empty or whitespace-only input, unlike the Contains check in
            /// MatchesSearchCriteria, which treats "   " as a real filter.
            /// </summary>
            public bool IsInputEmpty => string.IsNullOrWhiteSpace(SearchInputATS);
            /// <summary>
            /// Must match a PageSpeedInsights property name, because MatchesSearchCriteria switches
            /// on nameof.
            /// </summary>
            public string SearchColumn = "Url"; // default search column
            /// <summary>
            /// Must be one of the type strings MatchesSearchCriteria switches on; any other value
            /// acts as a substring test.
            /// </summary>
            public string SearchType = "Contains"; // default search type
            /// <summary>
            /// Starts empty; together with the other defaults, this is the layout that
            /// MatchesSearchCriteria's shortcut lets every row through.
            /// </summary>
            public string SearchInputATS = "";
        }
        #endregion

        #region GetPageSpeedData
        /// <summary>
        /// Selects a row by link key: clears the highlight in the DOM, remembers the key, and turns
        /// it into a position for arrow-key navigation.
        /// </summary>
        public async Task ShowResultOnAllTabs(long linkId)
        {
            // The highlight is cleared before the index changes, so no earlier highlight is left
            // behind whichever row is chosen.
            await InvokeService.RemoveSelectedClassFromAllRows(PageSpeedTableRef);
            LinkId = linkId;

            // linkId is a long and the keys are int, so each key is widened for the comparison.
            var linkIndex = PageSpeedData.FirstOrDefault(link => link.Key == linkId);
            // A miss yields the default pair with key 0, so a row keyed 0 is treated as not found
            // and SelectedRowIndex keeps its old value.
            if (linkIndex.Key != default)
            {
                // Find the index of the selected row
                SelectedRowIndex = PageSpeedData.ToList().FindIndex(pair => pair.Key == linkIndex.Key);
            }
        }

        /// <summary>
        /// Moves the selection by one row with the arrow keys and stops at both ends. From -1,
        /// ArrowDown goes to row 0 and ArrowUp does nothing.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "ArrowUp" && SelectedRowIndex > 0)
            {
                SelectedRowIndex--;
                await FocusRow(SelectedRowIndex);
            }
            else if (e.Key == "ArrowDown" && SelectedRowIndex < PageSpeedData.Count - 1)
            {
                // The upper bound is Count - 1: with 5 rows, ArrowDown at index 4 is ignored.
                SelectedRowIndex++;
                await FocusRow(SelectedRowIndex);
            }
        }

        private async Task FocusRow(int selectedRowIndex)
        {
            // Guards against an index left over after the rows were filtered or reloaded to fewer
            // entries.
            if (selectedRowIndex >= 0 && selectedRowIndex < PageSpeedData.Count)
            {
                // Turns the position back into a key through the same enumeration order that
                // ShowResultOnAllTabs used.
                var linkId = PageSpeedData.ElementAt(selectedRowIndex).Key;
                // Reuses ShowResultOnAllTabs, which works out the same position again from the
                // key.
                await ShowResultOnAllTabs(linkId);
            }
        }

        /// <summary>
        /// Stores the row before the menu opens, so that GetPageSpeedData, run from the menu, acts
        /// on the right-clicked row.
        /// </summary>
        private async void ShowContextMenu(MouseEventArgs e, PageSpeedInsights pageSpeed)
        {
            SelectedMenuRow = pageSpeed;
            await InvokeService.ShowContextMenu(e, pageSpeed);
        }

        /// <summary>
        /// Requests fresh page speed data for the right-clicked row. The free edition and a
        /// disabled PageSpeed setting both stop before anything is queued. It reads
        /// Controller.Spider without a null check, so a crawl must be loaded.
        /// </summary>
        private async void GetPageSpeedData()
        {

            // ProdCode is compared with the lowercased enum name; a match sets the upgrade popup
            // flag and returns.
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                Globals.IsUpgradedPopupFree = true;
                return;
            }

            // With the PageSpeed setting off, a warning toast is shown and nothing is queued or
            // fetched.
            if (!Globals.ApiSettings.IsGetPageSpeedData)
            {
                await InvokeService.ToastAlert(Term("enable-pagespeedapi") ?? "", Term("enable-pagespeedapi-msg") ?? "", "warning");
                return;
            }

            // SelectedMenuRow comes from ShowContextMenu. The URL joins the custom queue, which
            // RefreshWhilePageSpeedRuns also watches.
            Controller.Spider.PageSpeedInsight._urlQueueCustom.Enqueue(SelectedMenuRow.Url);
            // The toast names the URL being fetched; a null URL gives an empty message.
            await InvokeService.ToastAlert(Term("getting-page-speed-data") ?? "", SelectedMenuRow.Url ?? "", "success");
            // The fetch starts only if the queue still holds a URL when it is read again.
            if (Controller.Spider.PageSpeedInsight._urlQueueCustom.Count() > 0)
                Controller.Spider.PageSpeedInsight.GetPageSpeedDataCustom();
            // Polls the table until the fetch is done, so the result shows up without depending on
            // timer ticks.
            RefreshWhilePageSpeedRuns();
        }

        /// <summary>
        /// The shared timer stops with the crawl, while page speed results are still coming in (the
        /// rest of the crawl's queue, or a row asked for later); the view refreshes itself once, and
        /// on until the last one is in.
        /// </summary>
        private async void RefreshWhilePageSpeedRuns()
        {
            // A cleared crawl leaves no Spider and nothing to wait for.
            var insight = Controller.Spider?.PageSpeedInsight;
            if (insight == null)
                return;
            // Read once before the loop, so the all-links queue counts only if both settings were
            // on when polling began.
            var isForAll = insight.ApiSettings.IsGetPageSpeedData && insight.ApiSettings.IsGetPageSpeedDataForAll;
            // A do-while, so the table refreshes at least once even when nothing is pending. Each
            // call runs its own loop, so the loop started at the end of a crawl and one started by
            // a single-row request can poll side by side.
            do
            {
                // Waits 300 ms between reloads; each pass also reapplies the search through
                // GetSpeedLinks.
                await Task.Delay(300);
                // Polling goes on until the crawl is cleared, or until the fetched count reaches
                // the total and the queues are empty. For example, with 10 links to fetch and 7
                // fetched it continues; at 10 with both queues empty it stops after this reload.
                GetSpeedLinks();
            }
            while (!insight.IsCrawlCleared && (insight.FetchedLinksCountPageInsight < insight.TotalLinksCountPageInsight || !insight._urlQueueCustom.IsEmpty || (isForAll && !insight._urlQueueAll.IsEmpty)));
        }
        #endregion

        #region Timer_Elapsed
        /// <summary>
        /// Elapsed from System.Timers can arrive on a thread-pool thread, which is why
        /// GetSpeedLinks re-renders through InvokeAsync.
        /// </summary>
        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Reloads the rows and applies any active search, the same work as on init.
            GetSpeedLinks();
        }
        #endregion
    }
}
