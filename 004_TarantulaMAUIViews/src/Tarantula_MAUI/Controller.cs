using Google.Apis.AnalyticsData.v1beta.Data;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha.Data;
using Spider;
using static TarantulaDb.AnalyticManager;
using Link = TarantulaDb.LinkManager.Link;

namespace Tarantula_MAUI
{
    /// <summary>
    /// Joins the views to the crawler: holds the current Site, starts, pauses, resumes and clears
    /// its crawl, passes its events on, and wraps the licence and analytics calls.
    /// </summary>
    public static class Controller
    {
        public static Site Spider { get; set; }

        public static event Action CrawlStarted;
        public static event Action CrawlEnded;
        public static event Action<Link> NewLink;

        private static readonly LicenseAPI _licenseApi = new();

        /// <summary>
        /// Creates the Site for the URL with the saved settings; an earlier crawl of the same site
        /// is reopened and shows in Spider.FoundDbExisting.
        /// </summary>
        public static void InitCrawl(string url)
        {
            var (crawlSettings, apiSettings) = Globals.GetCrawlSettings();
            var seoReport = new SEOReport { Belrolia = Globals.Belrolia };
            var issues = new Issues { Belrolia = Globals.Belrolia };

            var site = new Site(url, crawlSettings, apiSettings, Globals.GetAppDataPath(), seoReport, issues);
            site.Belrolia = Globals.Belrolia;
            site._parser.Belrolia = Globals.Belrolia;
            site.PageSpeedInsight.Belrolia = Globals.Belrolia;
            seoReport.Site = site;
            issues.Site = site;

            site.CrawlStarted += () => CrawlStarted?.Invoke();
            var nearDuplicatesDetection = Globals.NearDuplicatesDetection;
            site.CrawlEnded += () =>
            {
                // EndCrawl can run more than once; the near-duplicate check runs on the first.
                if (nearDuplicatesDetection && !site.IsFoundAllNearDuplicate)
                {
                    site.IsFoundAllNearDuplicate = true;
                    site.GetDuplicateContentData(site.PageInfos);
                }
                CrawlEnded?.Invoke();
            };
            site.NewLink += link => NewLink?.Invoke(link);
            Spider = site;
        }

        public static Task<bool> Crawl()
        {
            Spider.IsEnded = false;
            return Spider.StartCrawl();
        }

        public static Task<bool> CrawlFromDb()
        {
            Spider.IsEnded = false;
            return Spider.CrawlFromDb();
        }

        public static void PauseCrawl()
        {
            Spider.IsPause = true;
        }

        public static void ResumeCrawl()
        {
            Spider.IsPause = false;
            Spider.IsResume = true;
        }

        /// <summary>
        /// Stops the crawl and its page speed work; the views then show no site, as before a first
        /// crawl, since Spider is null by the time CrawlEnded reaches them. The db file stays.
        /// With no crawl it does nothing.
        /// </summary>
        public static void ClearCrawl()
        {
            var site = Spider;
            if (site == null)
                return;
            Spider = null;
            site.IsPause = true;
            site.IsCrawlClear = true;
            site.PageSpeedInsight.IsCrawlCleared = true;
            site.EndCrawl();
        }

        public static async Task<(bool IsLicense, string ProductCode, string Orderid, bool IsInternetConnected)> IsHaveLicense()
        {
            return await _licenseApi.IsHaveLicense();
        }

        public static Task<string> CheckLicense(string email, string license, string name) => _licenseApi.CheckLicense(email, license, name);

        public static Task<string> ActivateFreeVersion(string email, string license, string name) => _licenseApi.ActivateFreeVersion(email, license, name);

        public static List<Analytic> GetAnalytics() => Spider.GoogleAnalytics.GetAnalyticData().ToList();

        public static Task<GoogleAnalyticsAdminV1alphaListAccountSummariesResponse> AnalyticLogin() => Spider.GoogleAnalytics.GoogleAnalyticLogin();

        public static Task<GoogleAnalyticsAdminV1alphaListAccountSummariesResponse> AnalyticReAuthorizationAccount() => Spider.GoogleAnalytics.ReAuthorizationAccount();

        public static Task<RunReportResponse> GetAnalyticLandingPages(string propertyId, string start, string end) => Spider.GoogleAnalytics.GetAnalyticData(propertyId, start, end);
    }
}
