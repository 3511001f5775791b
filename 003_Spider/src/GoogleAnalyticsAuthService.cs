/*
 * Signs a user in to Google Analytics with OAuth, records the accounts and properties they can
 * read, and turns report rows into stored analytics records. AuthenticateAsync or
 * ReAuthenticateAsync runs the installed-app flow through MacOSLocalServerCodeReceiver, which
 * opens the browser and catches the redirect on a local HTTP listener. Either method leaves the
 * credential in Globals.Credential and saves the account summaries through SaveAccount.
 * GetAnalyticData then reuses that shared credential to run a report for one saved property, and
 * it needs one of the sign-in methods to have run first. IsEnded lets other code stop the row
 * import partway through.
 */
using Google.Apis.AnalyticsData.v1beta;
using Google.Apis.AnalyticsData.v1beta.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using HtmlAgilityPack;
using Belrolia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TarantulaDb;
using static TarantulaDb.AnalyticManager;
using static TarantulaDb.GoogleAnalyticAccountManager;
using static TarantulaDb.GoogleAnalyticAccountPropertiesManager;

namespace Spider
{
    /// <summary>
    /// Holds the database and settings passed in by the caller; the OAuth credential itself lives
    /// in the shared Globals.Credential, not in the instance.
    /// </summary>
    public class GoogleAnalyticsAuthService
    {
        public SpiderDb Db;
        public ApiSettings ApiSettings;
        /// <summary>
        /// Read once per report row in GetAnalyticData; setting it to true stops further rows from
        /// being inserted, and rows already inserted stay.
        /// </summary>
        public bool IsEnded = false;

        // OAuth 2.0 client ID and secret
        private const string ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";
        private const string ClientSecret = "YOUR_CLIENT_SECRET";

        public GoogleAnalyticsAuthService(SpiderDb DataBase, ApiSettings apiSettings)
        {
            Db = DataBase;
            ApiSettings= apiSettings;
        }

        /// <summary>
        /// Returns the account summaries visible to the signed-in user, or null after logging any
        /// exception to the console.
        /// </summary>
        public async Task<GoogleAnalyticsAdminV1alphaListAccountSummariesResponse> AuthenticateAsync()
        {
            try
            {
                // The token store is a fixed folder under the user's Documents directory, and
                // ReAuthenticateAsync deletes that same folder.
                var applicationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TokenCacheFolder");

                var clientSecrets = new ClientSecrets
                {
                    ClientId = ClientId,
                    ClientSecret = ClientSecret
                };

                var codeReceiver = new MacOSLocalServerCodeReceiver();

                // With the FileDataStore, a token already cached for the key "user" is reused or
                // refreshed without opening a browser; only when none exists does the code
                // receiver run the browser consent step.
                Globals.Credential = await new AuthorizationCodeInstalledApp(
                    new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
                    {
                        ClientSecrets = clientSecrets,
                        Scopes = new[] { GoogleAnalyticsAdminService.Scope.AnalyticsReadonly },
                        DataStore = new FileDataStore(applicationFolder, false)
                    }),
                    codeReceiver
                ).AuthorizeAsync("user", CancellationToken.None);

                var analyticsService = new GoogleAnalyticsAdminService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = Globals.Credential,
                    ApplicationName = "Tarantula SEO Spider"
                });

                var request = analyticsService.AccountSummaries.List();

                var resp = await request.ExecuteAsync();

                // Called on every successful sign-in, so each call inserts the current accounts
                // and properties again; this method does not check for existing rows.
                SaveAccount(resp);

                return resp;
            }
            catch (Exception ex)
            {
                // Handle exceptions
                Console.WriteLine($"Error: {ex.Message}, StackTrace: {ex.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Works like AuthenticateAsync, but it first removes the cached token, so the user must
        /// consent again in the browser.
        /// </summary>
        public async Task<GoogleAnalyticsAdminV1alphaListAccountSummariesResponse> ReAuthenticateAsync()
        {
            try
            {
                var applicationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TokenCacheFolder");

                // Delete the directory and its contents
                if (Directory.Exists(applicationFolder))
                {
                    // With the folder gone, AuthorizeAsync finds no stored token and starts a
                    // fresh authorization.
                    Directory.Delete(applicationFolder, recursive: true);
                }

                var clientSecrets = new ClientSecrets
                {
                    ClientId = ClientId,
                    ClientSecret = ClientSecret
                };

                var codeReceiver = new MacOSLocalServerCodeReceiver();

                Globals.Credential = await new AuthorizationCodeInstalledApp(
                    new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
                    {
                        ClientSecrets = clientSecrets,
                        Scopes = new[] { GoogleAnalyticsAdminService.Scope.AnalyticsReadonly },
                        DataStore = new FileDataStore(applicationFolder, false)
                    }),
                    codeReceiver
                ).AuthorizeAsync("user", CancellationToken.None);

                var analyticsService = new GoogleAnalyticsAdminService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = Globals.Credential,
                    ApplicationName = "TARANTULA SEO SPIDER"
                });

                var request = analyticsService.AccountSummaries.List();

                var resp = await request.ExecuteAsync();

                SaveAccount(resp);

                return resp;

            }
            catch (Exception ex)
            {
                // Handle exceptions
                Console.WriteLine($"Error: {ex.Message}, StackTrace: {ex.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Exceptions from the refresh or the report call are not caught here and pass to the
        /// caller.
        /// </summary>
        public async Task<Google.Apis.AnalyticsData.v1beta.Data.RunReportResponse> GetAnalyticData(string propertyId, string startDate, string endDate)
        {

            // Refresh the access token if it's expired
            if (Globals.Credential.Token.IsStale)
            {
                // RefreshTokenAsync returns true when it obtains a new access token. Only in that
                // case is ReauthorizeAsync also awaited on the same credential.
                var refreshed = await Globals.Credential.RefreshTokenAsync(CancellationToken.None);

                if (refreshed)
                {

                    await GoogleWebAuthorizationBroker.ReauthorizeAsync(Globals.Credential, CancellationToken.None);
                }
            }

            var service = new AnalyticsDataService(new BaseClientService.Initializer
            {
                HttpClientInitializer = Globals.Credential,
                ApplicationName = "TARANTULA SEO SPIDER"
            });

            // The order of these names sets the order of row.MetricValues: index 0 is sessions
            // through index 5 screenPageViewsPerSession, and the assignments below rely on it.
            var metrics = new[] { "sessions", "sessionsPerUser", "newUsers", "averageSessionDuration", "bounceRate", "screenPageViewsPerSession" };
            // Only one dimension is requested, so DimensionValues[0] is the landing page path with
            // its query string.
            var dimensions = new[] { "landingPagePlusQueryString" };

            var runReportRequest = new RunReportRequest
            {
                DateRanges = new List<DateRange>
    {
        new DateRange { StartDate = startDate, EndDate = endDate }
    },
                Dimensions = dimensions.Select(dimension => new Google.Apis.AnalyticsData.v1beta.Data.Dimension
                {
                    Name = dimension
                }).ToList(),
                Metrics = metrics.Select(metric => new Metric
                {
                    Name = metric
                }).ToList(),
                Property = propertyId ?? "",
            };

            // The property id comes from the summaries saved by SaveAccount and is passed as the
            // resource name of the request.
            var response = await service.Properties.RunReport(runReportRequest, propertyId).ExecuteAsync();

            // Looks up the saved property to get its display name, which becomes the host part of
            // each stored URL.
            var setProp = Db.Properties.Gets().Where(x =>

            x.PropertyId.Equals(propertyId)

            ).FirstOrDefault();

            // Rows is null when the report has no data, and then nothing is stored.
            if (response.Rows != null)
            {
                foreach (var row in response.Rows)
                {
                    Analytic model = new Analytic();

                    model.URL = "https://" + (setProp.PropertyName.Contains("-") ? setProp.PropertyName.Split('-')[0] : setProp.PropertyName) + row.DimensionValues[0].Value.ToString();

                    // Each value is parsed with the invariant culture so that "." is read as the
                    // decimal point, then rounded to two places ("0.456789" becomes 0.46). An
                    // empty value is stored as 0.
                    model.Session = !string.IsNullOrEmpty(row.MetricValues[0].Value) ? Math.Round(Convert.ToDecimal(row.MetricValues[0].Value, CultureInfo.InvariantCulture), 2) : 0;
                    model.SessionsPerUser = !string.IsNullOrEmpty(row.MetricValues[1].Value) ? Math.Round(Convert.ToDecimal(row.MetricValues[1].Value, CultureInfo.InvariantCulture), 2) : 0;

                    model.NewUser = !string.IsNullOrEmpty(row.MetricValues[2].Value) ? Math.Round(Convert.ToDecimal(row.MetricValues[2].Value, CultureInfo.InvariantCulture), 2) : 0;
                    model.AverageSessionDuration = !string.IsNullOrEmpty(row.MetricValues[3].Value) ? Math.Round(Convert.ToDecimal(row.MetricValues[3].Value, CultureInfo.InvariantCulture), 2) : 0;
                    model.BounceRate = !string.IsNullOrEmpty(row.MetricValues[4].Value) ? Math.Round(Convert.ToDecimal(row.MetricValues[4].Value, CultureInfo.InvariantCulture), 2) : 0;
                    model.ScreenPageViewsPerSession = !string.IsNullOrEmpty(row.MetricValues[5].Value) ? Math.Round(Convert.ToDecimal(row.MetricValues[5].Value, CultureInfo.InvariantCulture), 2) : 0;

                    // The check comes after the model is built, so the row being processed when
                    // IsEnded is set is dropped, not inserted.
                    if (IsEnded)
                    {
                        break;
                    }

                    Db.Analytics.Insert(model);
                }
            }

            return response;
        }

        /// <summary>
        /// Writes one account row per summary and one property row per property summary. A summary
        /// without properties still gets its account row, because a null list is replaced with an
        /// empty one.
        /// </summary>
        private void SaveAccount(GoogleAnalyticsAdminV1alphaListAccountSummariesResponse resp)
        {
            foreach (var summary in resp.AccountSummaries)
            {
                GoogleAnalyticAccount model = new GoogleAnalyticAccount();
                model.AccountId = summary.Account;
                model.AccountName = summary.DisplayName;

                Db.GoogleAnalyticAccounts.Insert(model);

                foreach (var propertySummary in summary.PropertySummaries ?? new List<GoogleAnalyticsAdminV1alphaPropertySummary>())
                {
                    Propertie modelProp = new Propertie();
                    // Parent holds the resource name of the owning account, which links the
                    // property row to the account row inserted above.
                    modelProp.AccountId = propertySummary.Parent;
                    modelProp.PropertyId = propertySummary.Property;
                    modelProp.PropertyName = propertySummary.DisplayName;

                    Db.Properties.Insert(modelProp);

                }
            }
        }

        /// <summary>
        /// Returns what earlier report imports stored, without contacting Google.
        /// </summary>
        public IEnumerable<Analytic> GetAnalyticData()
        {
            return Db.Analytics.Gets();
        }

    }

    /// <summary>
    /// Gives the OAuth flow its redirect URI and captures the authorization code from the browser's
    /// redirect to a loopback address.
    /// </summary>
    public class MacOSLocalServerCodeReceiver : ICodeReceiver
    {
        /// <summary>
        /// HttpListener prefixes must end with a slash. The same string is both the listener prefix
        /// and the redirect URI, so the browser redirect reaches this listener.
        /// </summary>
        private const string LocalRedirectUri = "http://127.0.0.1:51333/authorize/";

        private readonly string redirectUri;

        public MacOSLocalServerCodeReceiver()
        {
            redirectUri = LocalRedirectUri;
        }

        public string RedirectUri
        {
            get { return redirectUri; }
        }

        /// <summary>
        /// Serves exactly one request and then stops. It returns null on any failure, including an
        /// error reply from the consent page.
        /// </summary>
        public async Task<AuthorizationCodeResponseUrl> ReceiveCodeAsync(AuthorizationCodeRequestUrl url, CancellationToken cancellationToken)
        {
            HttpListener listener = null;
            try
            {
                var authorizationUrl = url.Build().ToString();

                OpenBrowser(authorizationUrl);

                listener = new HttpListener();
                listener.Prefixes.Add(redirectUri);
                listener.Start();

                // Waits for the single redirect request; nothing else in this method ends the
                // wait.
                var context = await listener.GetContextAsync();

                // Extract the relevant information from the query string
                var queryString = context.Request.QueryString;
                var code = queryString["code"];
                var error = queryString["error"];

                // An error parameter without a code means consent was denied or failed. The
                // exception is caught below and turned into a null result.
                if (string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(error))
                {
                    throw new Exception($"OAuth Error: {error}");
                }

                if (string.IsNullOrEmpty(code))
                {
                    throw new Exception("Authorization code missing in the query string.");
                }

                // Only the code is copied into the response; other query values such as state are
                // not passed on.
                var response = new AuthorizationCodeResponseUrl
                {
                    Code = code,
                };

                context.Response.StatusCode = 200;

                using (var writer = new StreamWriter(context.Response.OutputStream))
                {
                    // The script tries to close the tab, and the text remains for browsers that
                    // block the script.
                    writer.WriteLine("<html><head><script>window.close()</script></head><body>Authentication successful! You can close this window now.</body></html>");
                    writer.Flush();
                }

                // The response is closed before the listener stops, so the browser gets the page.
                context.Response.Close();
                listener.Stop();

                return response;
            }
            catch (Exception)
            {
                // The listener may still be null if the failure came before it was created, hence
                // the null-conditional call.
                listener?.Close();
                return null;
            }
        }

        private void OpenBrowser(string url)
        {
            // Open the default web browser with the specified URL
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
    }
}
