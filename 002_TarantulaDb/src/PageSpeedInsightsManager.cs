/*
 * Keeps one wide row of page speed measurements for each stored URL, on a connection the caller
 * supplies. Insert creates the row holding only the Url and returns its new Id; later, Update
 * writes every column of the object back to that row, matched by Id. Almost every measurement is
 * nullable, so a row can hold just its Url until the values are filled in. Clear empties the table
 * and Drop removes it; the table is only created in the constructor.
 */
using static TarantulaDb.PageManager;
using SQLite;

namespace TarantulaDb
{
    public class PageSpeedInsightsManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        /// <summary>
        /// sqlite-net's CreateTable also adds a column for any property added to the class after
        /// the table was made, but it never drops or renames columns. Renaming a property therefore
        /// leaves the old column behind with its data.
        /// </summary>
        public PageSpeedInsightsManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            DbConn.CreateTable<PageSpeedInsights>();
        }
        public PageSpeedInsights? Get(int pageId)
        {
            var sql = "SELECT * FROM pageSpeedInsights WHERE pageId = ?";
            var pageMedias = DbConn.Query<PageSpeedInsights>(sql, pageId).FirstOrDefault();
            return pageMedias;
        }
        /// <summary>
        /// Update writes all mapped columns, so any property left null on the object stores NULL
        /// over a value already saved; keep the full object between updates. It returns false when
        /// Id matches no row, for example Id 0 on an object never inserted.
        /// </summary>
        public bool Update(PageSpeedInsights pageSpeedInsights)
        {
            var pageMediaEdited = DbConn.Update(pageSpeedInsights);
            return pageMediaEdited > 0;
        }
        public int Insert(PageSpeedInsights pageSpeedInsights)
        {
            // The record is inserted with its Url only (the page speed workers fill the rest in by
            // Update), and the insert itself returns the new row's Id: the connection is shared
            // with the crawl, whose inserts into other tables could otherwise come in between.
            pageSpeedInsights.Id = DbConn.ExecuteScalar<int>("INSERT INTO pageSpeedInsights (Url) VALUES (?) RETURNING Id", pageSpeedInsights.Url);
            return pageSpeedInsights.Id;
        }
        /// <summary>
        /// Deletion is by Id alone; the other fields of the object play no part.
        /// </summary>
        public bool Delete(PageSpeedInsights pageSpeedInsights)
        {
            var pageSpeedInsightsDeleted = DbConn.Delete(pageSpeedInsights);
            return pageSpeedInsightsDeleted > 0;
        }
        /// <summary>
        /// Returns false when the table was already empty.
        /// </summary>
        public bool Clear()
        {
            var sql = "DELETE FROM pageSpeedInsights";

            var pageSpeedInsightsDeleted = DbConn.Execute(sql);
            return pageSpeedInsightsDeleted > 0;
        }
        public bool Drop()
        {
            var sql = "DROP TABLE pageSpeedInsights";

            var dropped = DbConn.Execute(sql);
            return dropped > 0;
        }
        /// <summary>
        /// This is a class, unlike the records in the page link managers, so two instances with
        /// equal values are still not Equals.
        /// </summary>
        public class PageSpeedInsights
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            /// <summary>
            /// Url starts as "", so the insert never binds null for the one value it writes.
            /// </summary>
            public string Url { get; set; } = "";
            // Site stats
            public int? TotalSizeSavings { get; set; }
            /// <summary>
            /// Every stat here is nullable and stays NULL until set. The code attaches no unit or
            /// range to any of them and does no conversion.
            /// </summary>
            public double? TotalTimeSavings { get; set; }
            public int? TotalRequests { get; set; }
            public double? TotalPageSize { get; set; }
            public double? HtmlSize { get; set; }
            public double? HtmlCount { get; set; }
            public double? ImageSize { get; set; }
            public int? ImageCount { get; set; }
            public double? CssSize { get; set; }
            public int? CssCount { get; set; }
            public double? JavaScriptSize { get; set; }
            public int? JavaScriptCount { get; set; }
            public double? FontSize { get; set; }
            public int? FontCount { get; set; }
            public double? MediaSize { get; set; }
            public int? MediaCount { get; set; }
            public double? ThirdPartySize { get; set; }
            public int? ThirdPartyCount { get; set; }

            // CRUX data CORE WEB VITALS
            public string? CruxCoreWebVitalsAssessment { get; set; }
            // LCP
            public int? CruxlargestContentfulPaint { get; set; }
            /// <summary>
            /// Each Category string sits beside its numeric value and is stored as free text, with
            /// no check against a fixed set.
            /// </summary>
            public string? CruxlargestContentfulPaintCategory { get; set; }
            // FID
            public int? CruxFirstInputDelay { get; set; }
            public string? CruxFirstInputDelayCategory { get; set; }
            // CLS
            public double? CruxCumulativeLayoutShift { get; set; }
            public string? CruxCumulativeLayoutShiftCategory { get; set; }
            // FCP
            public int? CruxFirstContentfulPaintTime { get; set; }
            public string? CruxFirstContentfulPaintCategory { get; set; }
            // INP
            public int? CruxInteractionToNextPaint { get; set; }
            public string? CruxInteractionToNextPaintCategory { get; set; }
            // TTFB
            public int? CruxExperimentalTimeToFirstByte { get; set; }
            public string? CruxExperimentalTimeToFirstByteCategory { get; set; }

            // CRUX DATA FOR ORIGIN
            public string? CruxOriginCoreWebVitalsAssessment { get; set; }
            // LCP FOR ORIGIN
            public double? CruxOriginlargestContentfulPaint { get; set; }
            /// <summary>
            /// The origin-level metrics mirror the page-level ones above. Their values are double?
            /// where the page-level LCP, FID, FCP, INP and TTFB are int?, so copying an origin
            /// value into a page field needs an explicit conversion that drops the fraction.
            /// </summary>
            public string? CruxOriginlargestContentfulPaintCategory { get; set; }
            // FID FOR ORIGIN
            public double? CruxOriginFirstInputDelay { get; set; }
            public string? CruxOriginFirstInputDelayCategory { get; set; }
            // CLS FOR ORIGIN
            public double? CruxOriginCumulativeLayoutShift { get; set; }
            public string? CruxOriginCumulativeLayoutShiftCategory { get; set; }
            // FCP FOR ORIGIN
            public double? CruxOriginFirstContentfulPaintTime { get; set; }
            public string? CruxOriginFirstContentfulPaintCategory { get; set; }
            // INP FOR ORIGIN
            public double? CruxOriginInteractionToNextPaint { get; set; }
            public string? CruxOriginInteractionToNextPaintCategory { get; set; }
            // TTFB FOR ORIGIN
            public double? CruxOriginExperimentalTimeToFirstByte { get; set; }
            public string? CruxOriginExperimentalTimeToFirstByteCategory { get; set; }

            // SPEED METRICS
            public double? PerformanceScore { get; set; }
            /// <summary>
            /// TimeToFirstByte is the only int? among the speed metrics. Apart from
            /// PerformanceScore, the rest come in pairs: a value and its own Score column.
            /// </summary>
            public int? TimeToFirstByte { get; set; }
            public double? FirstContentfulPaintTime { get; set; }
            public double? FirstContentfulPaintTimeScore { get; set; }
            public double? SpeedIndexTime { get; set; }
            public double? SpeedIndexScore { get; set; }
            public double? LargestContentfulPaintTime { get; set; }
            public double? LargestContentfulPaintTimeScore { get; set; }
            public double? TimeToInteractive { get; set; }
            public double? TimeToInteractiveScore { get; set; }
            public double? FirstMeaningfulPaintTime { get; set; }
            public double? FirstMeaningfulPaintTimeScore { get; set; }
            public double? MaxPotentialFirstInputDelay { get; set; }
            public double? MaxPotentialFirstInputDelayScore { get; set; }
            public double? TotalBlockingTime { get; set; }
            public double? TotalBlockingTimeScore { get; set; }
            public double? CumulativeLayoutShift { get; set; }
            public double? CumulativeLayoutShiftScore { get; set; }

            // OPPORTUNITIES AND SAVINGS
            public double? EliminateRenderBlockingResourcesSavingsMs { get; set; }
            /// <summary>
            /// Most opportunities have a SavingsMs column plus a second savings column.
            /// EliminateRenderBlockingResources, PreconnectToRequiredOrigin, ServerResponseTimes,
            /// MultipleRedirects, PreloadKeyRequests and TotalImageOptimization have only the Ms
            /// one.
            /// </summary>
            public double? DeferOffscreenImagesSavingsMs { get; set; }
            public double? DeferOffscreenImagesSavings { get; set; }
            public double? EfficientlyEncodeImagesSavingsMs { get; set; }
            public double? EfficientlyEncodeImagesSavings { get; set; }
            public double? ProperlySizeImagesSavingsMs { get; set; }
            public double? ProperlySizeImagesSavings { get; set; }
            public double? MinifyCSSSavingsMs { get; set; }
            public double? MinifyCSSSavings { get; set; }
            public double? MinifyJavaScriptSavingsMs { get; set; }
            public double? MinifyJavaScriptSavings { get; set; }
            public double? ReduceUnusedCSSSavingsMs { get; set; }
            public double? ReduceUnusedCSSSavings { get; set; }
            public double? ReduceUnusedJavaScriptSavingsMs { get; set; }
            public double? ReduceUnusedJavaScriptSavings { get; set; }
            public double? ServeImagesInNextGenFormatsSavingsMs { get; set; }
            public double? ServeImagesInNextGenFormatsSavings { get; set; }
            public double? EnableTextCompressionSavingsMs { get; set; }
            public double? EnableTextCompressionSavings { get; set; }
            public double? PreconnectToRequiredOriginSavingsMs { get; set; }
            public double? ServerResponseTimesMs { get; set; }
            public double? MultipleRedirectsSavingsMs { get; set; }
            public double? PreloadKeyRequestsSavingsMs { get; set; }
            public double? UseVideoFormatForAnimatedImagesSavingsMs { get; set; }
            public double? UseVideoFormatForAnimatedImagesSavings { get; set; }
            public double? TotalImageOptimizationSavingsMs { get; set; }

            // DIAGNOSTICS
            public double? AvoidServingLegacyJavaScriptToModernBrowserSavings { get; set; }
            /// <summary>
            /// DOMElementCount and AvoidLargeLayoutShifts are the int? columns in this group; the
            /// others are double? or string.
            /// </summary>
            public int? DOMElementCount { get; set; }
            public double? JavaScriptExecutionTimeSec { get; set; }
            /// <summary>
            /// This and MinimizeMainThreadWorkCategory have no initializer, unlike Url, so they
            /// hold null on a fresh object until set.
            /// </summary>
            public string JavaScriptExecutionTimeCategory { get; set; }
            public double? EfficientCachePolicySavingsMs { get; set; }
            public double? MinimizeMainThreadWorkSec { get; set; }
            public string MinimizeMainThreadWorkCategory { get; set; }
            public double? TextRemainsVisibleDuringWebfontLoad { get; set; }
            public double? ImageElementsDoNotHaveExplicitWidthAndHeight { get; set; }
            public int? AvoidLargeLayoutShifts { get; set; }
        }
    }
}
