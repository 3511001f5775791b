// Stand-in for Google.Apis.AnalyticsData.v1beta, which no registry here serves. It stands in for
// Google's analytics data service, which needs a Google sign-in: a report answers the rows that a
// test's own call sets for a property through AnalyticsDataService.Reports, and no rows otherwise.
using Google.Apis.AnalyticsData.v1beta.Data;
using Google.Apis.Services;

namespace Google.Apis.AnalyticsData.v1beta
{
    public class AnalyticsDataService
    {
        /// <summary>Report rows by property id; empty until a test sets them.</summary>
        public static Dictionary<string, List<Row>> Reports { get; } = new();

        public AnalyticsDataService(BaseClientService.Initializer initializer) { }

        public PropertiesResource Properties { get; } = new();

        public class PropertiesResource
        {
            public RunReportRequest RunReport(Data.RunReportRequest body, string property) => new(property);

            public class RunReportRequest
            {
                private readonly string _property;

                public RunReportRequest(string property) => _property = property;

                public Task<RunReportResponse> ExecuteAsync() => Task.FromResult(new RunReportResponse
                {
                    Rows = Reports.TryGetValue(_property ?? "", out var rows) ? rows.ToList() : null
                });
            }
        }
    }
}

namespace Google.Apis.AnalyticsData.v1beta.Data
{
    public class RunReportRequest
    {
        public IList<DateRange> DateRanges { get; set; }
        public IList<Dimension> Dimensions { get; set; }
        public IList<Metric> Metrics { get; set; }
        public string Property { get; set; }
    }

    public class DateRange
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    public class Dimension
    {
        public string Name { get; set; }
    }

    public class Metric
    {
        public string Name { get; set; }
    }

    public class RunReportResponse
    {
        public IList<Row> Rows { get; set; }
    }

    public class Row
    {
        public IList<DimensionValue> DimensionValues { get; set; }
        public IList<MetricValue> MetricValues { get; set; }
    }

    public class DimensionValue
    {
        public string Value { get; set; }
    }

    public class MetricValue
    {
        public string Value { get; set; }
    }
}
