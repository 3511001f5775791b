/*
 * Signs a user in to Google Analytics through the installed-app OAuth flow and keeps the
 * credential in Globals.Credential. It then lists the account summaries and stores each account
 * and property in the database. GetAnalyticData(propertyId, startDate, endDate) uses that same
 * credential to run a GA4 report per landing page and stores each row as an Analytic record.
 * GoogleAnalyticLogin or ReAuthorizationAccount must run first, because the report reads
 * Globals.Credential without a null check and needs the stored property to build URLs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.AnalyticsData.v1beta;
using Google.Apis.AnalyticsData.v1beta.Data;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha.Data;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Requests;


namespace Spider
{
    public class GoogleAnalytics
    {
        #region startup
        public TarantulaDb.SpiderDb Db;

        public ApiSettings ApiSettings;

        public bool IsEnded;

        public GoogleAnalytics(TarantulaDb.SpiderDb DataBase, ApiSettings apiSettings)
        {
            Db = DataBase;
            ApiSettings = apiSettings;
        }
        #endregion

        #region Methods
        public async Task<GoogleAnalyticsAdminV1alphaListAccountSummariesResponse> GoogleAnalyticLogin()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Client secrets come from the embedded credentials.json. FileDataStore caches the
            // granted token under the "user" key, so a later run can reuse it without another
            // browser prompt.
            using (var stream = assembly.GetManifestResourceStream("Spider.Data.credentials.json"))
            {
                Globals.Credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                           GoogleClientSecrets.Load(stream).Secrets,
                          new string[] { GoogleAnalyticsAdminService.Scope.AnalyticsReadonly, GoogleAnalyticsAdminService.Scope.AnalyticsEdit },
                          "user",
                          CancellationToken.None,
                          new FileDataStore("Google Analytics 4"));
            }
            // A cached token may be stale. When it has expired it is refreshed, and the broker's
            // reauthorize step runs only if that refresh reports success.
            if (Globals.Credential.Token.IsExpired(Google.Apis.Util.SystemClock.Default))
            {
                var refreshResult = await Globals.Credential.RefreshTokenAsync(CancellationToken.None);

                if (refreshResult)
                {
                    await GoogleWebAuthorizationBroker.ReauthorizeAsync(Globals.Credential, CancellationToken.None);
                }
            }

            var analyticAccount = new GoogleAnalyticsAdminService(new BaseClientService.Initializer
            {
                HttpClientInitializer = Globals.Credential,
                ApplicationName = "TARANTULA SEO SPIDER",
            });
            // This lists every account summary the credential can see, and the response is saved
            // before it is returned.
            var input = analyticAccount.AccountSummaries.List();
            var resp = await input.ExecuteAsync();
            await SaveAccount(resp);
            return resp;
        }

        private async Task SaveAccount(GoogleAnalyticsAdminV1alphaListAccountSummariesResponse resp)
        {
            // Rows are inserted without being matched to existing ones, so each call adds one
            // account row per summary and one row per property.
            foreach (var item in resp.AccountSummaries)
            {
                var account = new TarantulaDb.GoogleAnalyticAccountManager.GoogleAnalyticAccount();
                account.AccountId = item.Account;
                account.AccountName = item.DisplayName;
                Db.GoogleAnalyticAccounts.Insert(account);

                if (item.PropertySummaries != null)
                foreach (var Properties in item.PropertySummaries)
                {
                    var properties = new TarantulaDb.GoogleAnalyticAccountPropertiesManager.Propertie();
                    // Parent holds the account resource name, which is the same value stored as
                    // AccountId above and links each property to its account.
                    properties.AccountId = Properties.Parent;
                    properties.PropertyId = Properties.Property;
                    properties.PropertyName = Properties.DisplayName;
                    Db.Properties.Insert(properties);
                }

            }
        }

        public async Task<RunReportResponse> GetAnalyticData(string propertyId,string startDate,string endDate)
        {
            // This uses the same expiry check as the login path, but it assumes Globals.Credential
            // was already set by a login.
            if (Globals.Credential.Token.IsExpired(Google.Apis.Util.SystemClock.Default))
            {
                var refreshResult = await Globals.Credential.RefreshTokenAsync(CancellationToken.None);

                if (refreshResult)
                {
                    await GoogleWebAuthorizationBroker.ReauthorizeAsync(Globals.Credential, CancellationToken.None);
                }
            }


            var analyticService = new AnalyticsDataService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = Globals.Credential,
                ApplicationName = "TARANTULA SEO SPIDER",
            });

            // There is one dimension and six metrics. Each row's MetricValues come back in this
            // order, and the mapping below reads them by index 0 to 5, so reordering this array
            // changes which field gets which value.
            var dimensionsController = new string[] { "landingPagePlusQueryString"};
            var matricsController = new string[] { "sessions", "sessionsPerUser", "newUsers", "averageSessionDuration", "bounceRate", "screenPageViewsPerSession" };

            // propertyId is passed both in the request body and as the resource path, so it must
            // be the full property resource name stored by SaveAccount.
            var resp = await analyticService.Properties.RunReport(new RunReportRequest
            {
                DateRanges = new List<Google.Apis.AnalyticsData.v1beta.Data.DateRange>
            {
                new Google.Apis.AnalyticsData.v1beta.Data.DateRange{StartDate=startDate,EndDate=endDate }
            },
                Dimensions = dimensionsController.Select(dimension => new Dimension { Name = dimension }).ToList(),
                Metrics = matricsController.Select(metric => new Metric { Name = metric }).ToList(),
                Property = propertyId ?? ""
            }, propertyId).ExecuteAsync();

            // The stored property supplies the host name for the URLs. If it is missing, or the
            // report has no rows, nothing is saved but the response is still returned.
            var properties = Db.Properties.Gets().Where(x => x.PropertyId.Equals(propertyId)).FirstOrDefault();
            if(resp.Rows != null && properties != null)
            {
                foreach (var item in resp.Rows)
                {
                    var data = new TarantulaDb.AnalyticManager.Analytic();
                    data.URL ="https://"+ (properties.PropertyName.Contains("-") ? properties.PropertyName.Split("-")[0] : properties.PropertyName) + item.DimensionValues[0].Value.ToString();
                    // Each metric is parsed with invariant culture, so a dot is the decimal
                    // separator, then rounded to two places; an empty value becomes 0. For
                    // example, "0.456789" gives 0.46.
                    data.Session = !string.IsNullOrEmpty(item.MetricValues[0].Value) ? Math.Round(Convert.ToDecimal(item.MetricValues[0].Value, CultureInfo.InvariantCulture),2) : 0.0m;
                    data.SessionsPerUser = !string.IsNullOrEmpty(item.MetricValues[1].Value) ? Math.Round(Convert.ToDecimal(item.MetricValues[1].Value, CultureInfo.InvariantCulture), 2) : 0.0m;
                    data.NewUser = !string.IsNullOrEmpty(item.MetricValues[2].Value) ? Math.Round(Convert.ToDecimal(item.MetricValues[2].Value, CultureInfo.InvariantCulture), 2) : 0.0m;
                    data.AverageSessionDuration = !string.IsNullOrEmpty(item.MetricValues[3].Value) ? Math.Round(Convert.ToDecimal(item.MetricValues[3].Value, CultureInfo.InvariantCulture), 2) : 0.0m;
                    data.BounceRate = !string.IsNullOrEmpty(item.MetricValues[4].Value) ? Math.Round(Convert.ToDecimal(item.MetricValues[4].Value, CultureInfo.InvariantCulture), 2) : 0.0m;
                    data.ScreenPageViewsPerSession = !string.IsNullOrEmpty(item.MetricValues[5].Value) ? Math.Round(Convert.ToDecimal(item.MetricValues[5].Value, CultureInfo.InvariantCulture), 2) : 0.0m;
                    Db.Analytics.Insert(data);


                }
            }
           

              return resp;
        }

        public async Task<GoogleAnalyticsAdminV1alphaListAccountSummariesResponse> ReAuthorizationAccount()
        {
            // This empty response is replaced by the account listing below.
            var resp = new GoogleAnalyticsAdminV1alphaListAccountSummariesResponse();

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream("Spider.Data.credentials.json"))
            {
                if(Globals.Credential != null)
                {
                    // Setting a negative lifetime makes IsExpired true, so an existing credential
                    // is always refreshed here, whatever time it had left.
                    Globals.Credential.Token.ExpiresInSeconds = -1;
                    if (Globals.Credential.Token.IsExpired(Google.Apis.Util.SystemClock.Default))
                    {
                        var refreshResult = await Globals.Credential.RefreshTokenAsync(CancellationToken.None);

                        if (refreshResult)
                        {
                            await GoogleWebAuthorizationBroker.ReauthorizeAsync(Globals.Credential, CancellationToken.None);
                        }
                    }
                }
                else
                {
                    // With no credential yet, the full authorization runs just as in
                    // GoogleAnalyticLogin.
                    Globals.Credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                           GoogleClientSecrets.Load(stream).Secrets,
                          new string[] { GoogleAnalyticsAdminService.Scope.AnalyticsReadonly, GoogleAnalyticsAdminService.Scope.AnalyticsEdit },
                          "user",
                          CancellationToken.None,
                          new FileDataStore("Google Analytics 4"));
                }

           
            }

            // After either branch, the account summaries are listed and saved again in the same
            // way as at login.
            var ReAnalyticAccount = new GoogleAnalyticsAdminService(new BaseClientService.Initializer
            {
                HttpClientInitializer = Globals.Credential,
                ApplicationName = "TARANTULA SEO SPIDER",
            });
            var input = ReAnalyticAccount.AccountSummaries.List();
            resp = await input.ExecuteAsync();
            await SaveAccount(resp);

            return resp;
        }

        /// <summary>
        /// This returns every stored Analytic row for all properties, read from the database
        /// without calling the API.
        /// </summary>
        public IEnumerable<TarantulaDb.AnalyticManager.Analytic> GetAnalyticData()
        {
            return Db.Analytics.Gets();
        }
        #endregion
    }
}
