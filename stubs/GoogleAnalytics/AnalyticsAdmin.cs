// Stand-in for Google.Apis.GoogleAnalyticsAdmin.v1alpha, which no registry here serves. It stands in
// for Google's analytics admin service, which needs a Google sign-in: it answers the account list
// that a test's own call sets through GoogleAnalyticsAdminService.Accounts, and nothing otherwise.
using Google.Apis.GoogleAnalyticsAdmin.v1alpha.Data;
using Google.Apis.Services;

namespace Google.Apis.GoogleAnalyticsAdmin.v1alpha
{
    public class GoogleAnalyticsAdminService
    {
        public static class Scope
        {
            public const string AnalyticsReadonly = "https://www.googleapis.com/auth/analytics.readonly";
            public const string AnalyticsEdit = "https://www.googleapis.com/auth/analytics.edit";
        }

        /// <summary>What the service holds for the signed-in user; empty until a test sets it.</summary>
        public static List<GoogleAnalyticsAdminV1alphaAccountSummary> Accounts { get; set; } = new();

        public GoogleAnalyticsAdminService(BaseClientService.Initializer initializer) { }

        public AccountSummariesResource AccountSummaries { get; } = new();

        public class AccountSummariesResource
        {
            public ListRequest List() => new();

            public class ListRequest
            {
                public Task<GoogleAnalyticsAdminV1alphaListAccountSummariesResponse> ExecuteAsync() =>
                    Task.FromResult(new GoogleAnalyticsAdminV1alphaListAccountSummariesResponse { AccountSummaries = Accounts.ToList() });
            }
        }
    }
}

namespace Google.Apis.GoogleAnalyticsAdmin.v1alpha.Data
{
    public class GoogleAnalyticsAdminV1alphaListAccountSummariesResponse
    {
        public IList<GoogleAnalyticsAdminV1alphaAccountSummary> AccountSummaries { get; set; } = new List<GoogleAnalyticsAdminV1alphaAccountSummary>();
    }

    public class GoogleAnalyticsAdminV1alphaAccountSummary
    {
        public string Account { get; set; }
        public string DisplayName { get; set; }
        public IList<GoogleAnalyticsAdminV1alphaPropertySummary> PropertySummaries { get; set; } = new List<GoogleAnalyticsAdminV1alphaPropertySummary>();
    }

    public class GoogleAnalyticsAdminV1alphaPropertySummary
    {
        public string Parent { get; set; }
        public string Property { get; set; }
        public string DisplayName { get; set; }
    }
}
