/*
 * Holds process-wide state as static members: a shared timer whose Elapsed handlers are swapped
 * per screen area, the settings store, and the crawl and API settings objects. ConnectTimer keeps
 * one handler slot per Areas value and rebuilds the timer's subscription list from those slots on
 * every call. Path helpers build folders under the user's ApplicationData directory and create
 * them before returning a path. The SettingsFile initializer calls one of these helpers, so static
 * initialization of the class creates those folders. GetCrawlSettings copies values read through
 * Settings into the shared CrawlSettings and ApiSettings instances and returns those same
 * instances.
 */
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json;
using Spider;
using static Spider.Site;
using System.Reflection;

namespace Tarantula_MAUI
{
    internal static class Globals
    {

        /// <summary>
        /// Shared timer that ConnectTimer adds and removes Elapsed handlers on; it must be assigned
        /// before the first ConnectTimer call, which dereferences it without a null check.
        /// </summary>
        public static System.Timers.Timer TimerStateChange { get; set; }
        public static double PercentUpdate { get; set; }
        public static UserCredential Credential { get; set; }

        /// <summary>
        /// Parses a JSON object of string values into a new dictionary without letting an exception
        /// escape. Malformed JSON logs the message and the input text, any other exception logs
        /// only its message, and both return an empty dictionary. A literal null document
        /// deserializes to null, which the ?? also turns into an empty dictionary, so callers get a
        /// non-null result.
        /// </summary>
        public static Dictionary<string,string> DeserializeToDictionary(string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString, _settings) ?? new Dictionary<string, string>();
            }
            catch (JsonReaderException ex)
            {
                Console.WriteLine("Error parsing JSON: " + ex.Message);
                Console.WriteLine("JSON Content: " + jsonString);
                return new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected error: " + ex.Message);
                return new Dictionary<string, string>();
            }
        }
        /// <summary>
        /// The type initializer assigns this before any code reads it, so declaring it below
        /// DeserializeToDictionary does not matter.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
        };

		/// <summary>
		/// One slot per Areas value, holding the handler ConnectTimer last attached for that area,
		/// so a later call can detach exactly that delegate.
		/// </summary>
		public static System.Timers.ElapsedEventHandler TopTimerEvent;
		public static System.Timers.ElapsedEventHandler MainTimerEvent;
		public static System.Timers.ElapsedEventHandler RightSidebarTimerEvent;
		public static System.Timers.ElapsedEventHandler ChartTimerEvent;
		public static System.Timers.ElapsedEventHandler BottomBarTimerEvent;
		public static System.Timers.ElapsedEventHandler TopNavBarTimerEvent;
		public static System.Timers.ElapsedEventHandler SideBarTimerEvent;
		/// <summary>
		/// Replaces the Elapsed handler for one area while keeping the others: every non-null slot
		/// is detached, the slot for area is set to func, then every non-null slot is attached
		/// again in a fixed order. Example: with A in the Header slot and C in the Chart slot,
		/// ConnectTimer(B, Areas.Header) removes A and C, stores B, and re-adds B then C, so A no
		/// longer fires. Passing null clears that area's slot; a value outside the seven names
		/// changes no slot but still re-adds them all.
		/// </summary>
		public static void ConnectTimer(System.Timers.ElapsedEventHandler func, Areas area)
		{
			// Detach existing handler if it exists
			if (TopTimerEvent != null)
			{
				Globals.TimerStateChange.Elapsed -= Globals.TopTimerEvent;
			}
			if (ChartTimerEvent != null)
			{
				Globals.TimerStateChange.Elapsed -= Globals.ChartTimerEvent;
			}

			if (MainTimerEvent != null)
			{
				Globals.TimerStateChange.Elapsed -= Globals.MainTimerEvent;
			}

			if (RightSidebarTimerEvent != null)
			{
				Globals.TimerStateChange.Elapsed -= Globals.RightSidebarTimerEvent;
			}

			if (BottomBarTimerEvent != null)
			{
				Globals.TimerStateChange.Elapsed -= Globals.BottomBarTimerEvent;
			}
			if (TopNavBarTimerEvent != null)
			{
				Globals.TimerStateChange.Elapsed -= Globals.TopNavBarTimerEvent;
			}
			if (SideBarTimerEvent != null)
			{
				Globals.TimerStateChange.Elapsed -= Globals.SideBarTimerEvent;
			}

			if (area == Areas.Header)
			{
				Globals.TopTimerEvent = func;
			}
			else if (area == Areas.Chart)
			{
				Globals.ChartTimerEvent = func;
			}
			else if (area == Areas.MainArea)
			{
				Globals.MainTimerEvent = func;
			}
			else if (area == Areas.UpperRight)
			{
				Globals.RightSidebarTimerEvent = func;
			}
			else if (area == Areas.BottomBar)
			{
				Globals.BottomBarTimerEvent = func;
			}
			else if (area == Areas.TopNavBar)
			{
				Globals.TopNavBarTimerEvent = func;
			}
			else if (area == Areas.SideBar)
			{
				Globals.SideBarTimerEvent = func;
			}

			// Attach the new handler
			if (TopTimerEvent != null)
			{
				// Every slot is re-added, not just the changed one, because the loop above
				// detached all of them; leaving an area out here would leave its handler
				// unsubscribed.
				TimerStateChange.Elapsed += Globals.TopTimerEvent;
			}
			if (ChartTimerEvent != null)
			{
				TimerStateChange.Elapsed += Globals.ChartTimerEvent;
			}

			if (MainTimerEvent != null)
			{
				TimerStateChange.Elapsed += Globals.MainTimerEvent;
			}

			if (RightSidebarTimerEvent != null)
			{
				TimerStateChange.Elapsed += Globals.RightSidebarTimerEvent;
			}

			if (BottomBarTimerEvent != null)
			{
				TimerStateChange.Elapsed += Globals.BottomBarTimerEvent;
			}

			if (TopNavBarTimerEvent != null)
			{
				TimerStateChange.Elapsed += Globals.TopNavBarTimerEvent;
			}
			if (SideBarTimerEvent != null)
			{
				TimerStateChange.Elapsed += Globals.SideBarTimerEvent;
			}
		}




		public const string COMPANY_NAME = "Valtevia";
        public const string APP_NAME = "Tarantula SEO Spider";
        public const string DATA_FOLDER = "data";
        public const string TEMP_FOLDER = "temp";
        public const string SRC_DATA_FILE = "report.html";
        public const string REPORT_FOLDER = "SEOReport";

        public const string DATA = "data";

        public const string ASSETS = "assets";

        public const int REFRESH_WAIT = 2000;
        public enum Products
        {
            TarantulaPro = 1,
            TarantulaElite = 2,
            TarantulaPromax = 3,
            TarantulaFree = 4,
            TarantulaSeller = 5
        }
        /// <summary>
        /// Each value picks one handler slot in ConnectTimer: Header maps to TopTimerEvent,
        /// MainArea to MainTimerEvent, UpperRight to RightSidebarTimerEvent and Chart to
        /// ChartTimerEvent; the rest map to the slot of the same name.
        /// </summary>
        public enum Areas
        {
            Header = 1,
            MainArea = 2,
            UpperRight = 3,
            Chart = 4,
            BottomBar = 5,
            TopNavBar = 6,
            SideBar = 7
        }

        /// <summary>
        /// Directory the app's assemblies are loaded from, not the per-user folders built by the
        /// methods below.
        /// </summary>
        public static string GetAppPath() => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Returns the data folder under the company and app folders in ApplicationData, after
        /// CreateAppDataPath has made sure it exists, so callers can write into it directly.
        /// </summary>
        public static string GetAppDataPath()
        {
            CreateAppDataPath();

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string userappPath = Path.Combine(appDataPath, COMPANY_NAME, APP_NAME, DATA_FOLDER);

            return userappPath;
        }


        public static string GetAppDataTempPath()
        {
            CreateAppDataPath();

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string userappPath = Path.Combine(appDataPath, COMPANY_NAME, APP_NAME, TEMP_FOLDER);

            return userappPath;
        }


        /// <summary>
        /// Returns only the company-level folder, one level above the app's data and temp folders,
        /// after creating the whole chain.
        /// </summary>
        public static string GetAppDownloadPath()
        {
            CreateAppDataPath();

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string downloadPath = Path.Combine(appDataPath, COMPANY_NAME);

            return downloadPath;
        }

        /// <summary>
        /// Creates the company, app, data and temp folders from the outside in, skipping any that
        /// already exist. Every path getter calls it, so each call ensures both leaf folders
        /// whichever path is asked for. An I/O or permission error from CreateDirectory is not
        /// caught and reaches the caller, including the SettingsFile initializer during static
        /// initialization.
        /// </summary>
        private static void CreateAppDataPath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string downloadPath = Path.Combine(appDataPath, COMPANY_NAME);
            if (Directory.Exists(downloadPath) == false)
            {
                Directory.CreateDirectory(downloadPath);
            }

            string userappPath = Path.Combine(appDataPath, COMPANY_NAME, APP_NAME);
            if (Directory.Exists(userappPath) == false)
            {
                Directory.CreateDirectory(userappPath);
            }

            string dataPath = Path.Combine(appDataPath, COMPANY_NAME, APP_NAME, DATA_FOLDER);
            if (Directory.Exists(dataPath) == false)
            {
                Directory.CreateDirectory(dataPath);
            }

            string tempPath = Path.Combine(appDataPath, COMPANY_NAME, APP_NAME, TEMP_FOLDER);
            if (Directory.Exists(tempPath) == false)
            {
                Directory.CreateDirectory(tempPath);
            }
        }

        /// <summary>
        /// Reads an embedded resource as text. The manifest name is the fixed namespace-and-folder
        /// prefix followed directly by fileName, so fileName must include its extension and any
        /// subfolder in dotted form. A missing resource throws ApplicationException rather than
        /// returning null or empty text.
        /// </summary>
        public static string GetResourceFile(string fileName)
        {
            Assembly _assembly = Assembly.GetExecutingAssembly();
            using (Stream? stream = _assembly.GetManifestResourceStream("Tarantula_MAUI.Data." + fileName))
            {
                if (stream == null)
                {
                    throw new ApplicationException("Could not load embedded resource");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    string htmlView = reader.ReadToEnd();
                    return htmlView;
                }
            }
        }

        /// <summary>
        /// Refreshes the shared CrawlSettings and ApiSettings from the Settings store and returns
        /// those same instances, not copies, so every caller sees one object; Settings must be
        /// assigned first. Numeric and boolean values are written only when parsing succeeds: a
        /// stored CrawlLimit of "abc" fails int.TryParse, and LimitCrawl keeps whatever value it
        /// already had. Boolean text must be "true" or "false" in any letter case; "1" or "yes"
        /// leaves the field unchanged.
        /// </summary>
        public static (CrawlSettings crawlSettings, ApiSettings apiSettings) GetCrawlSettings()
        {
            string isCrawlImages = Globals.Settings.Get("CrawlImage", "true").Value;
            string isRespectRobotsText = Globals.Settings.Get("RespectRobotsTxt", "true").Value;
            // Keys built with nameof equal the property name, here "IsGetPageSpeedData", so
            // renaming the property changes the key read here away from the one already stored.
            string isGetPageSpeedData = Globals.Settings.Get(nameof(Globals.ApiSettings.IsGetPageSpeedData), "false").Value;
            string isGetPageSpeedDataForAll = Globals.Settings.Get(nameof(Globals.ApiSettings.IsGetPageSpeedDataForAll), "false").Value;
            string isNearDuplicates = Globals.Settings.Get("NearDuplicatesDetection", "false").Value;
            string isCheckDuplicatesIndexable = Globals.Settings.Get(nameof(Globals.CrawlSettings.CheckDuplicatesIndexable), "false").Value;
            // Literal keys and property names differ in word order (CrawlLimit to LimitCrawl,
            // DepthLimit to LimitDepth and so on), so searching for a property name will not find
            // its key.
            if (int.TryParse(Globals.Settings.Get("CrawlLimit", "500").Value, out int LimitCrawl))
            {
                Globals.CrawlSettings.LimitCrawl = LimitCrawl;
            }
            if (int.TryParse(Globals.Settings.Get("DepthLimit", "5").Value, out int LimitDepth))
            {
                Globals.CrawlSettings.LimitDepth = LimitDepth;
            }
            if (int.TryParse(Globals.Settings.Get("FolderDepthLimit", "5").Value, out int LimitFolderDepth))
            {
                Globals.CrawlSettings.LimitFolderDepth = LimitFolderDepth;
            }
            if (int.TryParse(Globals.Settings.Get("QueryStringLimit", "5").Value, out int LimitQueryStrings))
            {
                Globals.CrawlSettings.LimitQueryStrings = LimitQueryStrings;
            }
            if (int.TryParse(Globals.Settings.Get("RedirectsFollowingLimit", "5").Value, out int LimitRedirectsFollowing))
            {
                Globals.CrawlSettings.LimitRedirectsFollowing = LimitRedirectsFollowing;
            }
            if (int.TryParse(Globals.Settings.Get("UrlsPerLinkLimit", "1000").Value, out int LimitUrlsPerLink))
            {
                Globals.CrawlSettings.LimitUrlsPerLink = LimitUrlsPerLink;
            }
            if (int.TryParse(Globals.Settings.Get("PageSizeLimit", "50000").Value, out int LimitPageSize))
            {
                Globals.CrawlSettings.LimitPageSize = LimitPageSize;
            }
            if (int.TryParse(Globals.Settings.Get(nameof(Globals.CrawlSettings.NearDuplicatesThresholdLimit), "80").Value, out int NearDuplicatesThresholdLimit))
            {
                Globals.CrawlSettings.NearDuplicatesThresholdLimit = NearDuplicatesThresholdLimit;
            }
            if (bool.TryParse(isCrawlImages, out bool CrawlImages))
            {
                Globals.CrawlSettings.CrawlImages = CrawlImages;
            }
            if (bool.TryParse(isRespectRobotsText, out bool RespectRobotsText))
            {
                Globals.CrawlSettings.RespectRobotsText = RespectRobotsText;
            }



            if (bool.TryParse(isGetPageSpeedData, out bool ynIsGetPageSpeedData))
            {
                ApiSettings.IsGetPageSpeedData = ynIsGetPageSpeedData;
            }


            if (bool.TryParse(isGetPageSpeedDataForAll, out bool ynIsGetPageSpeedDataForAll))
            {
                ApiSettings.IsGetPageSpeedDataForAll = ynIsGetPageSpeedDataForAll;
            }

            // This flag goes to Globals.NearDuplicatesDetection rather than into either returned
            // object, so it reaches callers only through Globals.
            if (bool.TryParse(isNearDuplicates, out bool ynIsNearDuplicates))
            {
                Globals.NearDuplicatesDetection = ynIsNearDuplicates;
            }

            if (bool.TryParse(isCheckDuplicatesIndexable, out bool ynIsCheckDuplicatesIndexable))
            {
                Globals.CrawlSettings.CheckDuplicatesIndexable = ynIsCheckDuplicatesIndexable;
            }

            // String settings are assigned without any check, so each of these fields is
            // overwritten on every call with whatever Get returns.
            Globals.ApiSettings.PageSpeedAPiKey = Globals.Settings.Get(nameof(Globals.ApiSettings.PageSpeedAPiKey), "").Value;
            Globals.CrawlSettings.CrawlType = Globals.Settings.Get(nameof(Globals.CrawlSettings.CrawlType), "").Value;
            Globals.CrawlSettings.CrawlIncludeRegex = Globals.Settings.Get(nameof(Globals.CrawlSettings.CrawlIncludeRegex), "").Value;
            Globals.CrawlSettings.CrawlExcludeRegex = Globals.Settings.Get(nameof(Globals.CrawlSettings.CrawlExcludeRegex), "").Value;


            Globals.CrawlSettings.Name = Globals.Settings.Get(nameof(Globals.CrawlSettings.Name), "").Value;
            Globals.CrawlSettings.Email = Globals.Settings.Get(nameof(Globals.CrawlSettings.Email), "").Value;
            Globals.CrawlSettings.AgencyName = Globals.Settings.Get(nameof(Globals.CrawlSettings.AgencyName), "").Value;
            Globals.CrawlSettings.LogoUrl = Globals.Settings.Get(nameof(Globals.CrawlSettings.LogoUrl), "Images/icon-logo.png").Value;
            
            return (Globals.CrawlSettings, Globals.ApiSettings);
        }

        /// <summary>
        /// The initializer calls GetAppDataPath, so static initialization of Globals creates the
        /// app folders; the database file itself is not created here.
        /// </summary>
        public static string SettingsFile { get; set; } = Path.Combine(Globals.GetAppDataPath(), "settings.db");

        /// <summary>
        /// Has no initializer; it stays null until assigned, and GetCrawlSettings dereferences it.
        /// </summary>
        public static TarantulaDb.SettingsManager Settings { get; set; }


        public static CrawlSettings CrawlSettings { get; set; } = new Spider.Site.CrawlSettings();


        public static ApiSettings ApiSettings { get; set; } = new Spider.ApiSettings();

        /// <summary>Whether a crawl ends with the near-duplicate check (Site.GetDuplicateContentData).</summary>
        public static bool NearDuplicatesDetection { get; set; }

        public static string Version { get; set; } = "Tarantula SEO Spider (v4.23)";
        public static string VersionString { get; set; } = "4.23";

        public static bool IsUpgradedPopupFree { get; set; } = false;
        public static bool IsUpgradedPopupElite { get; set; } = false;
        public static bool IsHideProgressBarUpdate { get; set; } = true;


        public static string AppCastsURL { get; set; } = "https://updates.example/appcasts/tarantula.json";

        public static Belrolia.Belrolia Belrolia { get; set; }

        public static string ProdCode { get; set; } = string.Empty;
        public static string SaleCode { get; set; } = string.Empty;
        public static int AIKeywordsUsedCredit { get; set; } = 1;
        public static int AIRewriteUsedCredit { get; set; } = 5;

        /// <summary>
        /// Plain data holder with no behavior; PercentagAndCount carries an int and a double as the
        /// Key and Value of one pair.
        /// </summary>
        public class GetUpperRightSelectedResult
        {
            public string SelectSectionType { get; set; }
            public string FilterType { get; set; }
            public KeyValuePair<int, double> PercentagAndCount { get; set; }
            public string CustomData { get; set; }
        }


    }
}
