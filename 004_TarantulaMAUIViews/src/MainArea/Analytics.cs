/*
 * Renders a routed Blazor page, built by hand in BuildRenderTree, that shows landing-page
 * analytics rows in a virtualized table or, when IsAnalyticsShow is false, an account view for
 * signing in, choosing an account and a property, and picking a date range. Rows come either from
 * Controller.GetAnalytics at start-up or from GetData, which fetches landing pages for the chosen
 * property and dates and fills both AnalyticsResult and its unfiltered twin AnalyticsResultCopy.
 * The advanced search keeps OR groups of AND conditions in KeyValuePairsOfAts. ApplyAtsSearch
 * refilters the copy through MatchesSearchCriteria into AnalyticsResult, which both the table and
 * the CSV export read. After a search from the modal, BuildStringForMainSearchField writes a text
 * summary of the conditions into the main search box, and MainSearch recognizes that summary so it
 * never writes it into a condition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using CommunityToolkit.Maui.Storage;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace Tarantula_MAUI.Views.MainArea
{
    /// <summary>
    /// The page is reached at the /Analytics route. It is produced entirely in BuildRenderTree and
    /// its helpers rather than from markup, so every event handler below is wired there through
    /// EventCallback.Factory.
    /// </summary>
    [Route("/Analytics")]
    public class Analytics : BaseComponent
    {
        /// <summary>
        /// One account from the account summaries response, filled by BindDataInList. AccountId
        /// becomes the option value of the account dropdown and is the value
        /// OnChangeAccountDropDown compares property parents against.
        /// </summary>
        public class AccountsList
        {
            public string AccountId { get; set; }
            public string AccountName { get; set; }

        }
        /// <summary>
        /// One property from an account summary. AccountId holds the summary's Parent, and the
        /// account filter keeps a property when this value equals the selected account's id.
        /// </summary>
        public class PropertyList
        {
            public string PropertyId { get; set; }
            public string AccountId { get; set; }
            public string PropertyName { get; set; }

        }
        /// <summary>
        /// Set by the property dropdown. GetData refuses to fetch while it is null or empty, and
        /// looks it up in PropertyResult to get the display name used to build row URLs.
        /// </summary>
        public string PropertyId { get; set; }
        public class AnalyticResult
        {
            public string URL { get; set; }
            public decimal Session { get; set; }
            public decimal SessionsPerUser { get; set; }
            public decimal NewUser { get; set; }
            public decimal AverageSessionDuration { get; set; }
            public decimal BounceRate { get; set; }
            public decimal ScreenPageViewsPerSession { get; set; }
        }

        /// <summary>
        /// Lets ExportCSV hand the CSV stream to the platform's save dialog.
        /// </summary>
        [Inject]
        private IFileSaver FileSave { get; set; }
        /// <summary>
        /// Used for every toast, for the table resize call and for the file download after an
        /// export.
        /// </summary>
        [Inject]
        private Tarantula_MAUI.Models.Invoke InvokeService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private Tarantula_MAUI.Models.Invoke Invoke { get; set; }

        [Parameter]
        public EventCallback<long> URLLinkId { get; set; }

        public TarantulaDb.SettingsManager SettingsManager { get; set; } = Globals.Settings;

        /// <summary>
        /// Backing value for EndDate, which only passes through to it, as StartDate does for
        /// _startDate. OnInitialized sets the range to the last six months, the date inputs rewrite
        /// it, and GetData sends both bounds as yyyy-MM-dd strings.
        /// </summary>
        public DateTime _endDate { get; set; }
        public DateTime EndDate { get => _endDate; set { _endDate = value; } }
        public DateTime _startDate { get; set; }
        public DateTime StartDate { get => _startDate; set { _startDate = value; } }

        /// <summary>
        /// Rebuilt on each login or re-authorization. Propertys holds the properties of every
        /// returned account, while PropertyResult holds only those of the account chosen in the
        /// dropdown and is what the property dropdown lists.
        /// </summary>
        public List<AccountsList> Accounts { get; set; } = new List<AccountsList>();
        public List<PropertyList> Propertys { get; set; } = new List<PropertyList>();
        public List<PropertyList> PropertyResult { get; set; } = new List<PropertyList>();

        /// <summary>
        /// The rows the table and the CSV export show, possibly narrowed by the advanced search.
        /// AnalyticsResultCopy keeps the full set so every new filter starts over from it.
        /// GetDataFromDb puts one list object into both, but filtering replaces AnalyticsResult
        /// with a new list, so the copy is never narrowed.
        /// </summary>
        public List<TarantulaDb.AnalyticManager.Analytic> AnalyticsResult { get; set; } = new List<TarantulaDb.AnalyticManager.Analytic>();
        public List<TarantulaDb.AnalyticManager.Analytic> AnalyticsResultCopy { get; set; } = new List<TarantulaDb.AnalyticManager.Analytic>();

        /// <summary>
        /// Chooses the view: true shows the data table, false the account view. The two toolbar
        /// buttons, GetDataFromDb, GetData and Timer_Elapsed all change it.
        /// </summary>
        public bool IsAnalyticsShow = true;

        /// <summary>
        /// Key of the newest OR group. It only grows, so a deleted group's key is never handed out
        /// again; group 1 comes from the constructor.
        /// </summary>
        private int CounterForAts { get; set; } = 1;
        /// <summary>
        /// ApplyAtsSearch does nothing until a search has been started once from the main box or
        /// the modal. Nothing here sets it back to false.
        /// </summary>
        private bool IsSearchButtonClicked { get; set; }
        /// <summary>
        /// Text of the main search box, bound through its onchange binder. Besides the user,
        /// BuildStringForMainSearchField writes into it.
        /// </summary>
        private string SearchInput { get; set; } = "";
        // The summary of the advanced search last written into the main search box.
        private string builtString;
        /// <summary>
        /// Scratch buffer for BuildStringForMainSearchField, cleared after each use so summaries
        /// never pile up.
        /// </summary>
        private StringBuilder AtsSearchCriterionAsString { get; set; } = new StringBuilder();
        /// <summary>
        /// The advanced search: each key is one OR group, and its list holds that group's AND
        /// conditions. A row passes when every condition of at least one group holds. Key 1 always
        /// exists, since neither delete path removes it, and MainSearch and MatchesSearchCriteria
        /// rely on it.
        /// </summary>
        private Dictionary<int, List<SearchSection>> KeyValuePairsOfAts { get; set; } = new Dictionary<int, List<SearchSection>>();

        /// <summary>
        /// Term keys for the header cells after the "#" column, in the same order in which
        /// BuildAnalyticRow writes the value cells.
        /// </summary>
        private static readonly string[] TableHeadTerms =
        {
            "analytics.table-head-url",
            "analytics.table-head-session",
            "analytics.table-head-sessionperuser",
            "analytics.table-head-newuser",
            "analytics.table-head-averagesessionduration",
            "analytics.table-head-bouncerate",
            "analytics.table-head-screenpageviewpersession"
        };

        /// <summary>
        /// Column choices for a condition. Each Value is stored in SearchSection.SearchColumn and
        /// must equal a case of the column switch in MatchesSearchCriteria, where any other value
        /// rejects the row.
        /// </summary>
        private static readonly (string Value, string TermKey)[] SearchColumnOptions =
        {
            ("URL", "analytics.ats-col-dropdown-url"),
            ("Session", "analytics.ats-col-dropdown-session"),
            ("SessionsPerUser", "analytics.ats-col-dropdown-sessionperuser"),
            ("NewUser", "analytics.ats-col-dropdown-newuser"),
            ("AverageSessionDuration", "analytics.ats-col-dropdown-averagesessionduration"),
            ("BounceRate", "analytics.ats-col-dropdown-bouncerate"),
            ("ScreenPageViewsPerSession", "analytics.ats-col-dropdown-screenpageviewpersession")
        };

        /// <summary>
        /// Condition types. Each Value must equal a case of the type switch in
        /// MatchesSearchCriteria; an unknown value is treated as Contains there.
        /// </summary>
        private static readonly (string Value, string TermKey)[] SearchTypeOptions =
        {
            ("Contains", "analytics.ats-condition-dropdown-contains"),
            ("DoNotContain", "analytics.ats-condition-dropdown-do-not-contain"),
            ("Equal", "analytics.ats-condition-dropdown-equal"),
            ("DoNotEqual", "analytics.ats-condition-dropdown-do-not-equal"),
            ("MatchesRegex", "analytics.ats-condition-dropdown-matches-regex"),
            ("DoesNotMatchesRegex", "analytics.ats-condition-dropdown-does-not-match-regex"),
            ("StartsWith", "analytics.ats-condition-dropdown-starts-with"),
            ("DoesNotStartWith", "analytics.ats-condition-dropdown-does-not-start-with"),
            ("EndsWith", "analytics.ats-condition-dropdown-ends-with"),
            ("DoesNotEndWith", "analytics.ats-condition-dropdown-does-not-end-with"),
            ("LessThan", "analytics.ats-condition-dropdown-less-than"),
            ("GreaterThan", "analytics.ats-condition-dropdown-greater-than"),
            ("IsEmpty", "analytics.ats-condition-dropdown-is-empty"),
            ("IsNotEmpty", "analytics.ats-condition-dropdown-is-not-empty")
        };

        /// <summary>
        /// Seeds OR group 1 with one default condition, so the modal always has a group to show and
        /// MainSearch(1) always finds one.
        /// </summary>
        public Analytics()
        {
            KeyValuePairsOfAts.Add(CounterForAts, new List<SearchSection>() { new SearchSection()});
        }

        /// <summary>
        /// One condition of an OR group. SearchColumn and SearchType hold Value strings from
        /// SearchColumnOptions and SearchTypeOptions, and the modal's binders write straight into
        /// these fields.
        /// </summary>
        public class SearchSection
        {
            /// <summary>
            /// Drives the exclamation or checkmark icon beside each condition. Whitespace counts as
            /// empty here, whereas the all-rows shortcut in MatchesSearchCriteria needs text that
            /// is exactly empty.
            /// </summary>
            public bool IsInputEmpty => string.IsNullOrWhiteSpace(SearchInputATS);
            public string SearchColumn = "URL";
            public string SearchType = "Contains";
            public string SearchInputATS = "";
        }

        /// <summary>
        /// Hands Timer_Elapsed to Globals.ConnectTimer for the main area, loads any stored rows,
        /// then sets the date range to end now and start six calendar months earlier.
        /// </summary>
        protected override void OnInitialized()
        {
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.MainArea);

            GetDataFromDb();

            EndDate = DateTime.Now;
            StartDate = EndDate.AddMonths(-6);

        }

        /// <summary>
        /// Loads stored rows through Controller.GetAnalytics when a spider exists. A non-empty
        /// result becomes both the shown list and the copy and selects the data view; an empty
        /// result, or no spider, selects the account view instead.
        /// </summary>
        public void GetDataFromDb()
        {
            if (Controller.Spider != null)
            {
                // Cleared first, so an empty result leaves an empty table rather than the earlier
                // rows.
                AnalyticsResult = new List<TarantulaDb.AnalyticManager.Analytic>();
                var AnalyticsResultDb = Controller.GetAnalytics();
                if (AnalyticsResultDb.Count() > 0)
                {
                    AnalyticsResult = AnalyticsResultDb;
                    AnalyticsResultCopy = AnalyticsResultDb;
                    IsAnalyticsShow = true;
                }
                else
                {
                    IsAnalyticsShow = false;
                }
            }
            else
            {
                IsAnalyticsShow = false;
            }

        }
        /// <summary>
        /// Clears both dropdown sources, then, only when a spider exists, calls
        /// Controller.AnalyticLogin and fills the lists from a non-null response with a success
        /// toast. A null response ends silently with empty dropdowns, no spider gives a
        /// crawl-not-started toast, and any exception is shown with its message. PropertyResult is
        /// not touched, so the property dropdown keeps its old entries until an account is chosen
        /// again.
        /// </summary>
        public async Task Login()
        {
            Accounts = new List<AccountsList>();
            Propertys = new List<PropertyList>();

            try
            {
                if (Controller.Spider != null)
                {
                    var resp = await Controller.AnalyticLogin();
                    if (resp != null)
                    {
                        BindDataInList(resp);
                        // Term may give null, so each title and text falls back to an empty string
                        // before reaching the toast.
                        await InvokeService.ToastAlert(Term("analytics.alert-authorization-complete") ?? "", Term("analytics.alert-account-added") ?? "", "success");
                    }

                }
                else
                {
                    await InvokeService.ToastAlert(Term("analytics.alert-crawling-notstarted") ?? "", Term("analytics.alert-start-crawling") ?? "", "danger");
                } 
            }
            catch (Exception ex)
            {
                await InvokeService.ToastAlert(Term("analytics.alert-something-error") ?? "", ex.Message, "danger");
            }

        }

        /// <summary>
        /// Follows the same steps as Login but calls Controller.AnalyticReAuthorizationAccount.
        /// BuildAccountInfo binds it to the box captioned for logging in to Google Analytics, while
        /// Login gets the reconnect box.
        /// </summary>
        public async Task AnalyticReAuthorizationAccount()
        {
            Accounts = new List<AccountsList>();
            Propertys = new List<PropertyList>();

            try
            {
                if (Controller.Spider != null)
                {
                    var resp = await Controller.AnalyticReAuthorizationAccount();
                    if (resp != null)
                    {
                        BindDataInList(resp);
                        await InvokeService.ToastAlert(Term("analytics.alert-authorization-complete") ?? "", Term("analytics.alert-account-added") ?? "", "success");
                    }

                }
                else
                {
                    await InvokeService.ToastAlert(Term("analytics.alert-crawling-notstarted") ?? "", Term("analytics.alert-start-crawling") ?? "", "danger");
                }
            }
            catch (Exception ex)
            {
                await InvokeService.ToastAlert(Term("analytics.alert-something-error") ?? "", ex.Message, "danger");
            }

        }

        /// <summary>
        /// Appends one AccountsList per account summary and one PropertyList per property summary.
        /// It never clears, so callers empty Accounts and Propertys first. A response with no
        /// AccountSummaries adds nothing.
        /// </summary>
        private void BindDataInList(GoogleAnalyticsAdminV1alphaListAccountSummariesResponse resp)
        {
            if (resp.AccountSummaries != null)
            {
                foreach (GoogleAnalyticsAdminV1alphaAccountSummary actSummary in resp.AccountSummaries)
                {
                    AccountsList account = new AccountsList();
                    account.AccountId = actSummary.Account;
                    account.AccountName = actSummary.DisplayName;
                    Accounts.Add(account);

                    // An account that comes back without a property list has no properties.
                    foreach (var prop in actSummary.PropertySummaries ?? new List<GoogleAnalyticsAdminV1alphaPropertySummary>())
                    {
                        PropertyList property = new PropertyList();
                        // The property's Parent is stored as its AccountId;
                        // OnChangeAccountDropDown matches it against the chosen account's Account
                        // value.
                        property.AccountId = prop.Parent;
                        property.PropertyId = prop.Property;
                        property.PropertyName = prop.DisplayName;
                        Propertys.Add(property);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches landing-page rows for the chosen property and date range. On the free product it
        /// only raises the upgrade popup flag and leaves the current rows alone. Otherwise it
        /// clears both row lists, requires PropertyId, reads the response rows into Analytic
        /// objects and switches to the data view when at least one row came back. Any exception,
        /// including a missing property entry, ends in an error toast with an empty table.
        /// </summary>
        public async Task GetData()
        {
            // ProdCode is compared with the lower-case name of the TarantulaFree enum member, so
            // the match depends on ProdCode being stored in lower case too.
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                Globals.IsUpgradedPopupFree = true;
                return;
            }


            // Both lists are cleared before fetching, so a failed or empty fetch shows an empty
            // table, and any earlier search filter is dropped: the new rows are shown unfiltered
            // until a search is run again.
            AnalyticsResult = new List<TarantulaDb.AnalyticManager.Analytic>();
            AnalyticsResultCopy = new List<TarantulaDb.AnalyticManager.Analytic>();

            // Both bounds are sent as yyyy-MM-dd text, the same pattern the date inputs read and
            // write.
            string startDateTostring = StartDate.ToString("yyyy-MM-dd");
            string endDateTostring = EndDate.ToString("yyyy-MM-dd");


            if (!string.IsNullOrEmpty(PropertyId))
            {
                try
                {
                    // Finds the selected property's entry for its display name. When PropertyId is
                    // not in PropertyResult this is null, and building the first URL below throws,
                    // which the catch turns into an error toast.
                    var propertyName = PropertyResult.Where(x => x.PropertyId.Equals(PropertyId)).FirstOrDefault();

                    var response = await Controller.GetAnalyticLandingPages(PropertyId, startDateTostring, endDateTostring);

                    // A response without rows skips the loop and leads to the no-data toast below.
                    if (response.Rows != null)
                    {
                        foreach (var data in response.Rows)
                        {
                            TarantulaDb.AnalyticManager.Analytic objAr = new TarantulaDb.AnalyticManager.Analytic();
                            objAr.URL = "https://" + (propertyName.PropertyName.Contains("-") ? propertyName.PropertyName.Split("-")[0] : propertyName.PropertyName) + data.DimensionValues[0].Value.ToString();

                            // Metrics are read by position: 0 sessions, 1 sessions per user, 2 new
                            // users, 3 average session duration, 4 bounce rate, 5 page views per
                            // session. This order must match the metric order requested by
                            // GetAnalyticLandingPages. A value that fails to parse becomes 0.
                            // The service writes a "." decimal point, so parsing uses the
                            // invariant culture.
                            decimal.TryParse(data.MetricValues[0].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal a);
                            decimal.TryParse(data.MetricValues[1].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal b);
                            decimal.TryParse(data.MetricValues[2].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal c);
                            decimal.TryParse(data.MetricValues[3].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d);
                            decimal.TryParse(data.MetricValues[4].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal e);
                            decimal.TryParse(data.MetricValues[5].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal f);

                            // Math.Round with two digits rounds halves to the even neighbour by
                            // default: 12.3456 becomes 12.35, 0.125 becomes 0.12 and 0.135 becomes
                            // 0.14.
                            Decimal SessionValue = Math.Round(a, 2);
                            Decimal SessionsPerUserValue = Math.Round(b, 2);
                            Decimal NewUserValue = Math.Round(c, 2);
                            Decimal AverageSessionDurationValue = Math.Round(d, 2);
                            Decimal BounceRateValue = Math.Round(e, 2);
                            Decimal ScreenPageViewsPerSessionValue = Math.Round(f, 2);

                            objAr.Session = SessionValue;
                            objAr.SessionsPerUser = SessionsPerUserValue;
                            objAr.NewUser = NewUserValue;
                            objAr.AverageSessionDuration = AverageSessionDurationValue;
                            objAr.BounceRate = BounceRateValue;
                            objAr.ScreenPageViewsPerSession = ScreenPageViewsPerSessionValue;
                            // The same object goes into both lists; later filtering changes which
                            // objects AnalyticsResult holds, never the objects themselves.
                            AnalyticsResult.Add(objAr);
                            AnalyticsResultCopy.Add(objAr);
                        }
                    }

                    // The view is switched and a render is requested before MakeTableResize is
                    // called on the id analyticsSection, which only the data view's table carries.
                    if (AnalyticsResult.Count() > 0)
                    {
                        IsAnalyticsShow = true;
                        StateHasChanged();
                        await InvokeService.MakeTableResize("analyticsSection");
                    }
                    else
                    {
                        // Rows were requested but none came back; the view stays as it was and the
                        // table is empty.
                        await InvokeService.ToastAlert(Term("analytics.alert-nodatafound") ?? "", Term("analytics.alert-prophavenodata") ?? "", "danger");
                    }
                }
                catch (Exception ex)
                {
                    await InvokeService.ToastAlert(Term("analytics.alert-something-error") ?? "", ex.Message, "danger");
                }
            }
            else
            {
                // No property chosen: nothing is fetched, although both row lists were already
                // cleared above.
                await InvokeService.ToastAlert(Term("analytics.alert-selectprop") ?? "", Term("analytics.alert-selectproptoget") ?? "", "danger");
            }

        }

        /// <summary>
        /// Fills the property dropdown with the properties whose parent equals the chosen account
        /// id, then shows the success toast even when no property matched. It is async void because
        /// it runs from an Action&lt;ChangeEventArgs&gt;, so its exceptions are not returned to the
        /// caller. PropertyId keeps its old value until a property is chosen.
        /// </summary>
        private async void OnChangeAccountDropDown(string accountId)
        {
            PropertyResult = Propertys.Where(x => x.AccountId == accountId).ToList();
            await InvokeService.ToastAlert(Term("analytics.alert-propadded") ?? "", Term("analytics.alert-accountaddedsuccessfully") ?? "", "success");
        }

        /// <summary>
        /// Only records the choice; GetData reads it when the data button is pressed.
        /// </summary>
        private void OnChangePropertyDropDown(string propId)
        {
            PropertyId = propId;

        }

        /// <summary>
        /// Called through the timer hookup made in OnInitialized. When the spider has ended it
        /// switches to the account view; it does not request a render, so the switch appears at the
        /// page's next render.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Controller.Spider.IsEnded)
            {
                IsAnalyticsShow = false;
            }
        }
        private string GenerateCSVString(List<TarantulaDb.AnalyticManager.Analytic> AnalyticsResult)
        {
            StringBuilder csvStringBuilder = new StringBuilder();

            csvStringBuilder.AppendLine($@"{Term("analytics.export-col-url")},{Term("analytics.export-col-session")},{Term("analytics.export-col-sessions-per-user")},{Term("analytics.export-col-new-user")},{Term("analytics.export-col-average-session-duration")},{Term("analytics.export-col-bounce-rate")},{Term("analytics.export-col-screen-page-views-per-session")}");

            foreach (var record in AnalyticsResult)
            {
                csvStringBuilder.AppendLine($"\"{record.URL}\",\"{record.Session.ToString()}\",\"{record.SessionsPerUser}\",\"{record.NewUser}\"," +
                    $"\"{record.AverageSessionDuration}\",\"{record.BounceRate}\",\"{record.ScreenPageViewsPerSession}\"");
            }

            return csvStringBuilder.ToString();

        }
        private async Task ExportCSV()
        {
            // Exports AnalyticsResult, so an active search filter limits the file to the rows on
            // screen.
            string csvData = GenerateCSVString(AnalyticsResult);

            // The timestamp pattern uses dashes and an underscore instead of colons and spaces,
            // keeping the result usable as a file name.
            string fileName = Term("analytics.export-filename") + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

            byte[] csvBytes = Encoding.UTF8.GetBytes(csvData);

            using (var memoryStream = new MemoryStream(csvBytes))
            {
                // The save dialog comes first; only a successful save also passes the bytes to
                // DownloadFile and shows the success toast. A cancelled or failed save ends
                // without a message.
                var result = await FileSave.SaveAsync(fileName, memoryStream);
                if (result.IsSuccessful)
                {
                    await InvokeService.DownloadFile(fileName, csvBytes);
                    await InvokeService.ToastAlert(Term("analytics.export-alert-exportsucceed") ?? "", Term("analytics.export-alert-exported") ?? "", "success");
                }

            }
        }

        /// <summary>
        /// Runs the main search box's search against OR group key, which the search button always
        /// passes as 1.
        /// </summary>
        private void MainSearch(int key)
        {
            IsSearchButtonClicked = true;
            if (KeyValuePairsOfAts.ContainsKey(key))
            {
                // The main search box writes its text only into the first AND condition of the
                // given OR group. That condition keeps whatever column and type it already had,
                // "URL" and "Contains" by default. The other conditions still take part in the
                // match. While the box shows the advanced search's summary, the conditions stay
                // as they are.
                var i = KeyValuePairsOfAts[key].FirstOrDefault();
                if (SearchInput != builtString)
                    i.SearchInputATS = SearchInput;
            }

            // Filtering then uses every group, not only the one just edited.
            ApplyAtsSearch();
        }

        /// <summary>
        /// Adds a new OR group with one default condition under the next counter value. Example:
        /// with keys 1, 2 and 3, deleting 3 and adding again gives the new group key 4.
        /// </summary>
        private void AddOrSearchSection()
        {
            CounterForAts++;
            KeyValuePairsOfAts.Add(CounterForAts, new List<SearchSection>() { new SearchSection() });
        }

        /// <summary>
        /// Group 1 cannot be deleted here, so at least one group always remains.
        /// </summary>
        private void DeleteOrSearchSection(int key)
        {
            if (key > 1)
            {
                KeyValuePairsOfAts.Remove(key);
            }
        }

        /// <summary>
        /// Appends a default condition (URL, Contains, empty text) to the given group.
        /// </summary>
        private void AddAndSearchSection(int key)
        {
            KeyValuePairsOfAts[key].Add(new SearchSection());
        }

        /// <summary>
        /// The last condition of a group is kept, so a group never becomes empty. Removal finds the
        /// condition by object reference.
        /// </summary>
        private void DeleteAndSearchSection(KeyValuePair<int, List<SearchSection>> keyValuePair, SearchSection searchSection)
        {
            if (keyValuePair.Value.Count > 1)
            {
                KeyValuePairsOfAts[keyValuePair.Key].Remove(searchSection);
            }
        }

        private void Reset()
        {
            // Nothing is removed while only one group exists. Otherwise the last added group, the
            // one with the highest key, is removed.
            if (KeyValuePairsOfAts.Keys.Count > 1)
            {
                KeyValuePairsOfAts.Remove(KeyValuePairsOfAts.Keys.Max());
            }
        }

        /// <summary>
        /// Filters first, then writes the summary into the main box and builtString. Because the
        /// two then match, a later main-box search without editing the box leaves the conditions
        /// untouched.
        /// </summary>
        private void HandleSearchButtonClick()
        {
            IsSearchButtonClicked = true;
            ApplyAtsSearch();
            BuildStringForMainSearchField(KeyValuePairsOfAts);
        }

        /// <summary>
        /// Without a spider, or before any search was started, AnalyticsResult is left as it is.
        /// </summary>
        private void ApplyAtsSearch()
        {
            if (Controller.Spider != null && IsSearchButtonClicked)
            {
                // Filtering always starts from the unfiltered copy, so applying new criteria never
                // compounds with an earlier filter.
                AnalyticsResult = AnalyticsResultCopy
                .Where(link => MatchesSearchCriteria(link, KeyValuePairsOfAts))
                .ToList();
            }
        }

        /// <summary>
        /// Writes the conditions as text: a single-condition group bare, each condition of a larger
        /// group in parentheses joined by " And ", and " OR " after a group whose key is below the
        /// number of groups. Example: group 1 holds URL Contains "blog", group 2 holds Session
        /// GreaterThan "10" and BounceRate LessThan "0.5", giving "[URL] Contains 'blog' OR
        /// ([Session] GreaterThan '10') And ([BounceRate] LessThan '0.5')".
        /// </summary>
        private void BuildStringForMainSearchField(Dictionary<int, List<SearchSection>> keyValuePairsOfATS)
        {
            foreach (var keyValuePair in keyValuePairsOfATS)
            {
                foreach (var searchSection in keyValuePair.Value)
                {
                    if (keyValuePair.Value.Count == 1)
                    {
                        AtsSearchCriterionAsString.Append($"[{searchSection.SearchColumn}] {searchSection.SearchType} '{searchSection.SearchInputATS}'");
                    }
                    else
                    {
                        AtsSearchCriterionAsString.Append($"([{searchSection.SearchColumn}] {searchSection.SearchType} '{searchSection.SearchInputATS}')");
                    }

                    // SearchSection compares by reference, so " And " follows every condition
                    // except the list's last object.
                    if (searchSection != keyValuePair.Value.Last())
                    {
                        AtsSearchCriterionAsString.Append(" And ");
                    }
                }
                // Comparing the key with the group count places " OR " between groups when the
                // keys run 1, 2, up to the count.
                if (keyValuePair.Key < keyValuePairsOfATS.Count)
                {
                    AtsSearchCriterionAsString.Append(" OR ");
                }
            }

            // Remembered so MainSearch can tell the summary apart from text the user typed.
            builtString = AtsSearchCriterionAsString.ToString();
            // The summary overwrites the main search box.
            SearchInput = builtString;
            AtsSearchCriterionAsString.Clear();
        }
        /// <summary>
        /// Decides whether one row passes the advanced search. Each group's condition results are
        /// collected in AndResultList; a group whose results all hold adds true to OrResultList,
        /// and the row passes if any group did. Several cases return false at once and end the
        /// check for the whole row, even if a later group would match: an unknown column, an
        /// invalid regular expression, and a LessThan or GreaterThan value that does not parse.
        /// </summary>
        private bool MatchesSearchCriteria(TarantulaDb.AnalyticManager.Analytic analytic, Dictionary<int, List<SearchSection>> keyValuePair)
        {
            List<bool> AndResultList = new List<bool>();
            List<bool> OrResultList = new List<bool>();

            // The filter is skipped entirely, and every row matches, only when there is one OR
            // group holding one Contains condition whose text is exactly empty. A whitespace-only
            // input, or an empty input in any other layout or type, goes through the normal
            // evaluation below.
            var firstSearchInput = keyValuePair.TryGetValue(1, out var firstSections) ? firstSections.FirstOrDefault()?.SearchInputATS?.ToString() : null;
            if (keyValuePair.Count == 1 && firstSections.Count == 1 && firstSections[0].SearchType == "Contains" && firstSearchInput == "")
            {
                return true;
            }

            foreach (var currentKeyValuePair in keyValuePair)
            {
                foreach (var searchSection in currentKeyValuePair.Value)
                {
                    // The criterion is lower-cased, and so is the URL, so URL tests ignore case.
                    // Numbers are compared as text written with the current culture, such as
                    // "12.35" or "12,35", so the criterion must use the same decimal separator.
                    // With an empty criterion, Contains, StartsWith and EndsWith hold for every
                    // row and DoNotContain fails for every row.
                    var criteriaValue = searchSection.SearchInputATS.ToLower();
                    string fieldValue = "";

                    switch (searchSection.SearchColumn)
                    {
                        case "URL":
                            fieldValue = analytic.URL.ToLower();
                            break;
                        case "Session":
                            fieldValue = analytic.Session.ToString().ToLower();
                            break;
                        case "SessionsPerUser":
                            // Decimal text has no letters, so leaving out ToLower for this column
                            // and for ScreenPageViewsPerSession changes nothing.
                            fieldValue = analytic.SessionsPerUser.ToString();
                            break;
                        case "NewUser":
                            fieldValue = analytic.NewUser.ToString().ToLower();
                            break;
                        case "AverageSessionDuration":
                            fieldValue = analytic.AverageSessionDuration.ToString().ToLower();
                            break;
                        case "BounceRate":
                            fieldValue = analytic.BounceRate.ToString().ToLower();
                            break;
                        case "ScreenPageViewsPerSession":
                            fieldValue = analytic.ScreenPageViewsPerSession.ToString();
                            break;
                        default:
                            return false;
                    }

                    switch (searchSection.SearchType)
                    {
                        case "Contains":
                            AndResultList.Add(fieldValue.Contains(criteriaValue));
                            break;
                        case "DoNotContain":
                            AndResultList.Add(!fieldValue.Contains(criteriaValue));
                            break;
                        case "Equal":
                            // Equal and DoNotEqual compare the whole text, so in a culture writing
                            // a dot "12.35" matches a Session of 12.35 but "12.3" does not.
                            AndResultList.Add(fieldValue == criteriaValue);
                            break;
                        case "DoNotEqual":
                            AndResultList.Add(fieldValue != criteriaValue);
                            break;
                        case "MatchesRegex":
                            // The user's text is used directly as a .NET regular expression
                            // pattern. A pattern that does not parse makes the row fail.
                            try { AndResultList.Add(Regex.IsMatch(fieldValue, criteriaValue, RegexOptions.IgnoreCase)); }
                            catch (ArgumentException) { return false; }
                            break;
                        case "DoesNotMatchesRegex":
                            try { AndResultList.Add(!Regex.IsMatch(fieldValue, criteriaValue, RegexOptions.IgnoreCase)); }
                            catch (ArgumentException) { return false; }
                            break;
                        case "StartsWith":
                            // StartsWith and EndsWith with one string argument compare using the
                            // current culture, whereas Contains compares ordinally.
                            AndResultList.Add(fieldValue.StartsWith(criteriaValue));
                            break;
                        case "DoesNotStartWith":
                            AndResultList.Add(!fieldValue.StartsWith(criteriaValue));
                            break;
                        case "EndsWith":
                            AndResultList.Add(fieldValue.EndsWith(criteriaValue));
                            break;
                        case "DoesNotEndWith":
                            AndResultList.Add(!fieldValue.EndsWith(criteriaValue));
                            break;
                        case "LessThan":
                            // The comparison parses both sides as decimals. A failed parse rejects
                            // the whole row at once rather than only this condition.
                            if (decimal.TryParse(fieldValue, out decimal fieldValueInt) && decimal.TryParse(criteriaValue, out decimal criteriaValueInt))
                            {
                                // Both sides are parsed with the current culture. Example: a
                                // Session of 12.35 with LessThan "20" adds true. The URL column
                                // never parses, so LessThan or GreaterThan on URL rejects every
                                // row.
                                AndResultList.Add(fieldValueInt < criteriaValueInt);
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        case "GreaterThan":
                            if (decimal.TryParse(fieldValue, out fieldValueInt) && decimal.TryParse(criteriaValue, out criteriaValueInt))
                            {
                                AndResultList.Add(fieldValueInt > criteriaValueInt);
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        // A decimal's text is never empty, so IsEmpty can hold only for an empty
                        // URL, and IsNotEmpty holds for every numeric column.
                        case "IsEmpty":
                            AndResultList.Add(string.IsNullOrEmpty(fieldValue));
                            break;
                        case "IsNotEmpty":
                            AndResultList.Add(!string.IsNullOrEmpty(fieldValue));
                            break;
                        // An unknown type behaves as Contains.
                        default:
                            AndResultList.Add(fieldValue.Contains(criteriaValue));
                            break;
                    }
                }
                // Every group keeps at least one condition, so All is never evaluated on an empty
                // list here.
                if (AndResultList.All(result => result == true))
                {
                    OrResultList.Add(true);
                }
                // Emptied so the next group starts with no results.
                AndResultList.Clear();
            }

            // Example: group 1 fails and group 2 passes, so OrResultList holds one true and the
            // row is kept.
            return OrResultList.Any(result => result == true);
        }

        /// <summary>
        /// Switches to the account view without loading anything.
        /// </summary>
        private void AccountInfo()
        {
            IsAnalyticsShow = false;
        }

        /// <summary>
        /// The 1-based position of element in the shown list, found by counting the items before
        /// the first one that is the same object. Example: the third row has two before it and gets
        /// 3. An element not in the list gets the count plus one, and a null list gives null. Each
        /// call walks from the start, so the cost per row grows with its position.
        /// </summary>
        public int? GetRowNumber(object element)
        {
            return AnalyticsResult?.TakeWhile(x => x != element).Count() + 1;
        }

        /// <summary>
        /// Draws the two view buttons, the view chosen by IsAnalyticsShow, then the advanced-search
        /// modal, which is rendered in both views. The data button calls GetData, so pressing it
        /// always fetches anew; the account button only switches views. Sequence numbers are fixed
        /// per source position, and each helper keeps its own range (0 to 16, 100s, 200s, 300s,
        /// 400s), so a number used inside a loop stays tied to one position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "btn-group btn-group-sm mb-1");
            builder.AddAttribute(4, "role", "group");
            builder.AddAttribute(5, "aria-label", "Sitemap Export Config");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            // The highlighted button follows IsAnalyticsShow.
            builder.AddAttribute(8, "class", "btn bgcolor google-analytics-btn me-1 " + (!IsAnalyticsShow ? "bgcolorselected" : ""));
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AccountInfo));
            builder.AddContent(10, Term("analytics.sec-account-info"));
            builder.CloseElement();
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "btn bgcolor google-analytics-btn me-1 " + (IsAnalyticsShow ? "bgcolorselected" : ""));
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetData));
            builder.AddContent(15, Term("analytics.sec-analytic-data"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "<hr style=\"height:2px!important; margin:0px; margin-bottom: 5px; margin-top: 10px\">");

            if (IsAnalyticsShow) // Data Page
            {
                BuildDataPage(builder);
            }
            else
            {
                BuildAccountInfo(builder);
            }

            BuildAdvancedSearchModal(builder);
        }

        /// <summary>
        /// Draws the export and search header and the data table. The table body is virtualized, so
        /// only visible rows are built, each through BuildAnalyticRow.
        /// </summary>
        private void BuildDataPage(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "d-flex main-area-header-h");
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "d-flex mb-2");
            builder.OpenElement(104, "button");
            builder.AddAttribute(105, "class", "btn btn-outline-primary d-flex justify-content-evenly align-items-center ms-1 br-4");
            builder.AddAttribute(106, "type", "submit");
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCSV));
            builder.AddMarkupContent(108, "<img src=\"Images/export-white.png\" class=\"me-1\"> ");
            builder.AddContent(109, Term("analytics.header-btn-export"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "mb-2 ms-auto");
            builder.OpenElement(112, "form");
            builder.AddAttribute(113, "class", "d-flex gap-2");
            builder.AddAttribute(114, "onsubmit", "return false");
            builder.OpenElement(115, "div");
            builder.AddAttribute(170, "class", "position-relative");
            builder.OpenElement(171, "input");
            builder.AddAttribute(172, "class", "form-control me-2 search-input");
            builder.AddAttribute(173, "type", "search");
            builder.AddAttribute(174, "placeholder", "Search");
            builder.AddAttribute(175, "aria-label", "Search");
            // value, the onchange binder and SetUpdatesAttributeName together form a two-way
            // binding, so SearchInput changes when the box fires change, not on every keystroke.
            builder.AddAttribute(176, "value", BindConverter.FormatValue(SearchInput));
            builder.AddAttribute(177, "onchange", EventCallback.Factory.CreateBinder(this, value => SearchInput = value, SearchInput));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // Opens the modal through Bootstrap's data attributes, which target the id
            // advancetablesearch set in BuildAdvancedSearchModal.
            builder.AddMarkupContent(178, "<button type=\"button\" title=\"Advance table search\" class=\"tn mt-1 settingDesign advance-search-setting p-0\" data-bs-toggle=\"modal\" data-bs-target=\"#advancetablesearch\"><img src=\"images/Setting.png\" class=\"img-fluid searchicon\"></button>");
            builder.CloseElement();
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "class", "btn btn-outline-primary custom-btn d-flex justify-content-evenly align-items-center");
            // Searches from the main box always go into OR group 1.
            builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MainSearch(1)));
            builder.AddMarkupContent(119, "<img src=\"Images/search-white.png\" class=\"me-1\"> ");
            builder.AddContent(120, Term("analytics.header-btn-search"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "card overflow-hidden");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "table-responsive text-nowrap");
            builder.AddAttribute(125, "id", "both-scrollbars-example");
            builder.OpenElement(126, "table");
            builder.AddAttribute(127, "class", "table table-striped table-bordered sidebarTable");
            // MakeTableResize in GetData targets this id.
            builder.AddAttribute(128, "id", "analyticsSection");
            builder.AddAttribute(129, "style", "width: 1500px !important;");
            builder.OpenElement(130, "thead");
            builder.OpenElement(131, "tr");
            builder.AddMarkupContent(132, "<th style=\"width: 50px;\">#</th>");
            foreach (var headTerm in TableHeadTerms)
            {
                builder.OpenElement(133, "th");
                builder.AddContent(134, Term(headTerm));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(135, "tbody");
            builder.AddAttribute(136, "class", "table-border-bottom-0");
            // Virtualize gets the current AnalyticsResult list; a filter that replaces the list is
            // picked up on the next render.
            if (AnalyticsResult.Count() > 0)
            {
                // The row template passes each item to BuildAnalyticRow.
                RenderFragment<TarantulaDb.AnalyticManager.Analytic> rowTemplate = analy => rowBuilder => BuildAnalyticRow(rowBuilder, analy);
                builder.OpenComponent<Virtualize<TarantulaDb.AnalyticManager.Analytic>>(137);
                builder.AddAttribute(138, "Items", AnalyticsResult);
                builder.AddAttribute(139, "ChildContent", rowTemplate);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(140, "tr");
                builder.OpenElement(141, "td");
                builder.AddAttribute(142, "class", "text-center");
                builder.AddAttribute(143, "colspan", "6");
                builder.AddContent(144, Term("no-data-found"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A null item renders nothing.
        /// </summary>
        private void BuildAnalyticRow(RenderTreeBuilder builder, TarantulaDb.AnalyticManager.Analytic analy)
        {
            if (analy != null)
            {
                builder.OpenElement(150, "tr");
                // The number comes from GetRowNumber, so it reflects the row's place in the
                // filtered list.
                AddCell(builder, GetRowNumber(analy));
                AddCell(builder, analy.URL);
                AddCell(builder, analy.Session);
                AddCell(builder, analy.SessionsPerUser);
                AddCell(builder, analy.NewUser);
                AddCell(builder, analy.AverageSessionDuration);
                AddCell(builder, analy.BounceRate);
                AddCell(builder, analy.ScreenPageViewsPerSession);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Shared by all cells. The value is rendered as text, and a null row number leaves the
        /// cell empty.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, object value)
        {
            builder.OpenElement(160, "td");
            builder.AddContent(161, value);
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the account and property dropdowns, the two date inputs and the two sign-in boxes.
        /// </summary>
        private void BuildAccountInfo(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "page-content position-relative h-100");
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "page-body border-1");

            // The account dropdown lists Accounts; its change refills PropertyResult, which the
            // property dropdown below lists on the next render.
            BuildDropDown(builder, "Account", e => OnChangeAccountDropDown(e.Value.ToString()), "analytics.account-dropdown-selectaccount",
                Accounts.Select(account => (account.AccountId, account.AccountName)));
            BuildDropDown(builder, "Property", e => OnChangePropertyDropDown(e.Value.ToString()), "analytics.account-dropdown-selectproperty",
                PropertyResult.Select(property => (property.PropertyId, property.PropertyName)));

            BuildDateInput(builder, "Start Date", StartDate, value => StartDate = value);
            BuildDateInput(builder, "End Date", EndDate, value => EndDate = value);

            // The first box, positioned at the left, calls Login; the second, at the right edge,
            // calls AnalyticReAuthorizationAccount.
            BuildSignInBox(builder, "position:absolute;", Login, "Reconnect with <br> Last Session");
            BuildSignInBox(builder, "position:absolute; right:0", AnalyticReAuthorizationAccount, "Login to <br> Google Analytics");

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A select that starts on a placeholder option followed by one option per item. Its value
        /// is not bound: the browser keeps the choice, and onChange receives the raw event.
        /// </summary>
        private void BuildDropDown(RenderTreeBuilder builder, string label, Action<ChangeEventArgs> onChange, string placeholderTerm, IEnumerable<(string Value, string Text)> items)
        {
            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "d-flex mb-2 justify-content-between");
            // label is inserted as raw markup; the shown callers pass fixed texts only.
            builder.AddMarkupContent(212, $"<label class=\"col-form-label fs-5\">{label}</label>");
            builder.OpenElement(213, "select");
            builder.AddAttribute(214, "class", "form-select form-control");
            builder.AddAttribute(215, "id", "exampleFormControlSelect1");
            builder.AddAttribute(216, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.AddAttribute(217, "aria-label", "Default select example");
            builder.AddAttribute(218, "style", "width: 350px; height: 34px;");
            builder.OpenElement(219, "option");
            builder.AddAttribute(220, "value");
            builder.AddAttribute(221, "Selected");
            builder.AddAttribute(222, "class", "p-1 SpanSearchli");
            builder.AddContent(223, Term(placeholderTerm));
            builder.CloseElement();
            foreach (var item in items)
            {
                builder.OpenElement(224, "option");
                builder.AddAttribute(225, "value", item.Value);
                builder.AddAttribute(226, "class", "p-1 SpanSearchli");
                builder.AddContent(227, item.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A date input bound in both directions with the yyyy-MM-dd pattern and the invariant
        /// culture, the format an HTML date input reads and writes, so the current culture does not
        /// affect it.
        /// </summary>
        private void BuildDateInput(RenderTreeBuilder builder, string label, DateTime value, Action<DateTime> setter)
        {
            builder.OpenElement(230, "div");
            builder.AddAttribute(231, "class", "d-flex mb-2 justify-content-between");
            builder.AddMarkupContent(232, $"<label class=\"col-form-label fs-5\">{label}</label>");
            builder.OpenElement(233, "input");
            builder.AddAttribute(234, "type", "date");
            builder.AddAttribute(235, "id", "");
            builder.AddAttribute(236, "class", "form-control");
            builder.AddAttribute(237, "aria-describedby", "");
            builder.AddAttribute(238, "style", "width: 200px; height: 34px;");
            builder.AddAttribute(239, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(240, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A Google sign-in button in a positioned box. caption is inserted as markup, so its
        /// &lt;br&gt; breaks the line.
        /// </summary>
        private void BuildSignInBox(RenderTreeBuilder builder, string boxStyle, Func<Task> onClick, string caption)
        {
            builder.OpenElement(250, "div");
            builder.AddAttribute(251, "class", "analytics-signin-box mb-2 d-flex");
            builder.AddAttribute(252, "style", boxStyle);
            builder.OpenElement(253, "button");
            builder.AddAttribute(254, "type", "button");
            builder.AddAttribute(255, "class", "login-with-google-btn d-flex align-items-center");
            builder.AddAttribute(256, "style", "justify-content:space-evenly");
            builder.AddAttribute(257, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(258, "<img src=\"Images/GoogleAnalyticsBtn.png\" class=\"img-fluid pe-2\">");
            builder.AddMarkupContent(259, $"<span style=\"font-size: large; display: block; text-align: left;\">\n{caption}\n</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The advanced-search dialog: each OR group's condition rows followed by that group's
        /// footer, a Reset button, and OK and Cancel. OK runs HandleSearchButtonClick and closes;
        /// Cancel only closes. Edits made in the dialog are already written into the SearchSection
        /// objects by their binders, so after Cancel they still apply at the next search.
        /// </summary>
        private void BuildAdvancedSearchModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "modal fade");
            builder.AddAttribute(302, "id", "advancetablesearch");
            builder.AddAttribute(303, "tabindex", "-1");
            builder.AddAttribute(304, "aria-hidden", "true");
            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "modal-dialog modal-dialog-centered modal-lg");
            builder.AddAttribute(307, "role", "document");
            builder.OpenElement(308, "div");
            builder.AddAttribute(309, "class", "modal-content");

            builder.OpenElement(310, "div");
            builder.AddAttribute(311, "class", "modal-header p-2 pt-2");
            builder.OpenElement(312, "div");
            builder.AddAttribute(313, "class", "d-flex");
            builder.AddMarkupContent(314, "<img src=\"/images/logo.png\" class=\"img-fluid w-px-30 me-1 mt-1\">");
            builder.OpenElement(315, "h5");
            builder.AddAttribute(316, "class", "modal-title py-1");
            builder.AddAttribute(317, "id", "exampleModalLabel1");
            builder.AddContent(318, Term("analytics.ats-heading"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(319, "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"></button>");
            builder.CloseElement();

            builder.OpenElement(320, "div");
            builder.AddAttribute(321, "class", "modal-body pt-2");
            builder.OpenElement(322, "div");
            builder.AddAttribute(323, "class", "orSection");
            // One block per group, in the dictionary's enumeration order.
            foreach (var orSection in KeyValuePairsOfAts)
            {
                foreach (var andSection in orSection.Value)
                {
                    BuildAndSearchRow(builder, orSection, andSection);
                }
                BuildOrSectionFooter(builder, orSection.Key);
            }
            builder.CloseElement();
            builder.AddMarkupContent(324, "<hr style=\"margin-top: 0.5rem; margin-bottom: 0.5rem\">");
            builder.OpenElement(325, "div");
            builder.AddAttribute(326, "class", "d-flex");
            builder.OpenElement(327, "button");
            builder.AddAttribute(328, "type", "button");
            builder.AddAttribute(329, "class", "btn btn-danger text-white");
            builder.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
            builder.AddMarkupContent(331, "<img src=\"images/reset.png\" class=\"me-1\" style=\"width: 15px\"> ");
            builder.AddContent(332, Term("analytics.ats-btn-reset"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(333, "<hr style=\"margin-top: 0.5rem; margin-bottom: 0rem\">");
            builder.CloseElement();

            builder.OpenElement(340, "div");
            builder.AddAttribute(341, "class", "d-flex modal-footer");
            builder.OpenElement(342, "button");
            builder.AddAttribute(343, "type", "button");
            builder.AddAttribute(344, "class", "btn btn-primary text-white");
            builder.AddAttribute(345, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSearchButtonClick));
            builder.AddAttribute(346, "data-bs-dismiss", "modal");
            builder.AddAttribute(347, "aria-label", "Close");
            builder.AddContent(348, Term("analytics.ats-btn-ok"));
            builder.CloseElement();
            builder.OpenElement(349, "button");
            builder.AddAttribute(350, "type", "button");
            builder.AddAttribute(351, "class", "btn btn-secondary text-white");
            builder.AddAttribute(352, "data-bs-dismiss", "modal");
            builder.AddAttribute(353, "aria-label", "Close");
            builder.AddContent(354, Term("analytics.ats-btn-cancel"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One condition row: column and type selects, the text box, a status icon, and buttons to
        /// add a condition to this group or delete this one. The lambdas capture andSection, so
        /// edits go straight into that object.
        /// </summary>
        private void BuildAndSearchRow(RenderTreeBuilder builder, KeyValuePair<int, List<SearchSection>> orSection, SearchSection andSection)
        {
            builder.OpenElement(400, "div");
            builder.AddAttribute(401, "class", "row mb-2");

            BuildSearchSelect(builder, andSection.SearchColumn, value => andSection.SearchColumn = value, SearchColumnOptions);
            BuildSearchSelect(builder, andSection.SearchType, value => andSection.SearchType = value, SearchTypeOptions);

            builder.OpenElement(402, "div");
            builder.AddAttribute(403, "class", "col-md-5 pe-0");
            builder.OpenElement(404, "form");
            builder.AddAttribute(405, "class", "d-flex");
            builder.AddAttribute(406, "onsubmit", "return false");
            builder.OpenElement(407, "input");
            builder.AddAttribute(408, "class", "form-control");
            builder.AddAttribute(409, "type", "search");
            builder.AddAttribute(410, "placeholder", "Search");
            builder.AddAttribute(411, "aria-label", "Search");
            builder.AddAttribute(412, "value", BindConverter.FormatValue(andSection.SearchInputATS));
            // The text reaches SearchInputATS on change, and the status icon beside it updates at
            // the next render.
            builder.AddAttribute(413, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => andSection.SearchInputATS = value, andSection.SearchInputATS));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(414, "div");
            builder.AddAttribute(415, "class", "col-md-1 d-flex justify-content-center");
            if (andSection.IsInputEmpty)
            {
                builder.OpenElement(416, "img");
                builder.AddAttribute(417, "src", "Images/exclamation.png");
                builder.AddAttribute(418, "alt", "Exclamation Image");
                builder.AddAttribute(419, "title", Term("no-search-input"));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(420, "<img src=\"Images/checkmark.png\" alt=\"Checkmark Image\">");
            }
            builder.CloseElement();

            builder.OpenElement(421, "div");
            builder.AddAttribute(422, "class", "col-md-1 d-flex justify-content-center");
            builder.OpenElement(423, "button");
            builder.AddAttribute(424, "type", "button");
            builder.AddAttribute(425, "class", "btn btn-secondary text-white justify-content-center");
            // Adds a new default condition to this group; the current row is not duplicated.
            builder.AddAttribute(426, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAndSearchSection(orSection.Key)));
            builder.AddMarkupContent(427, "<img src=\"images/copy.png\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(428, "div");
            builder.AddAttribute(429, "class", "col-md-1 d-flex justify-content-center");
            builder.OpenElement(430, "button");
            builder.AddAttribute(431, "type", "button");
            builder.AddAttribute(432, "class", "btn btn-secondary text-white justify-content-center");
            // Has no effect when this is the group's only condition.
            builder.AddAttribute(433, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAndSearchSection(orSection, andSection)));
            builder.AddMarkupContent(434, "<img src=\"images/delete.png\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// A select bound to one condition field through value, binder and SetUpdatesAttributeName.
        /// Each option carries the stored Value and shows the translated TermKey, and the first
        /// option also gets the selected attribute.
        /// </summary>
        private void BuildSearchSelect(RenderTreeBuilder builder, string value, Action<string> setter, (string Value, string TermKey)[] options)
        {
            builder.OpenElement(440, "div");
            builder.AddAttribute(441, "class", "col-md-2");
            builder.OpenElement(442, "select");
            builder.AddAttribute(443, "class", "form-select");
            builder.AddAttribute(444, "id", "exampleFormControlSelect1");
            builder.AddAttribute(445, "aria-label", "Default select example");
            builder.AddAttribute(446, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(447, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            for (int index = 0; index < options.Length; index++)
            {
                builder.OpenElement(448, "option");
                builder.AddAttribute(449, "value", options[index].Value);
                if (index == 0)
                {
                    builder.AddAttribute(450, "selected");
                }
                builder.AddContent(451, Term(options[index].TermKey));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Footer under each group: one button adds a new OR group, one deletes this group (no
        /// effect on group 1), one adds a condition to this group, and a centred OR button also
        /// adds a new OR group. Every group's footer carries its own OR button, and all of them do
        /// the same thing.
        /// </summary>
        private void BuildOrSectionFooter(RenderTreeBuilder builder, int key)
        {
            builder.AddMarkupContent(460, "<hr style=\"margin-top: 0.5rem; margin-bottom: 0.5rem\">");
            builder.OpenElement(461, "div");
            builder.AddAttribute(462, "class", "d-flex row my-2");

            builder.OpenElement(463, "div");
            builder.AddAttribute(464, "class", "col-md-1");
            builder.OpenElement(465, "button");
            builder.AddAttribute(466, "type", "button");
            builder.AddAttribute(467, "class", "btn btn-secondary text-white me-1");
            builder.AddAttribute(468, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddOrSearchSection));
            builder.AddMarkupContent(469, "<img src=\"images/copy.png\" class=\"me-1\" style=\"width: 15px\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(470, "div");
            builder.AddAttribute(471, "class", "col-md-1");
            builder.OpenElement(472, "button");
            builder.AddAttribute(473, "type", "button");
            builder.AddAttribute(474, "class", "btn btn-secondary text-white me-1");
            // key is captured per group, so each delete button targets its own group.
            builder.AddAttribute(475, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteOrSearchSection(key)));
            builder.AddMarkupContent(476, "<img src=\"images/delete.png\" class=\"me-1\" style=\"width: 15px\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(477, "div");
            builder.AddAttribute(478, "class", "col-md-10 d-flex justify-content-end");
            builder.OpenElement(479, "button");
            builder.AddAttribute(480, "type", "button");
            builder.AddAttribute(481, "class", "btn btn-primary text-white me-1");
            builder.AddAttribute(482, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAndSearchSection(key)));
            builder.AddMarkupContent(483, "<img src=\"images/plus.png\" class=\"me-1\" style=\"width: 15px\"> ");
            builder.AddContent(484, Term("analytics.ats-btn-add"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(485, "<hr style=\"margin-top: 0.5rem; margin-bottom: 0.5rem\">");
            builder.OpenElement(486, "div");
            builder.AddAttribute(487, "class", "d-flex justify-content-center mb-xxl-5");
            builder.OpenElement(488, "button");
            builder.AddAttribute(489, "type", "button");
            builder.AddAttribute(490, "class", "btn btn-primary text-white");
            builder.AddAttribute(491, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddOrSearchSection));
            builder.AddMarkupContent(492, "<img src=\"images/plus.png\" class=\"me-1\" style=\"width: 15px\"> ");
            builder.AddContent(493, Term("analytics.ats-btn-or"));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
