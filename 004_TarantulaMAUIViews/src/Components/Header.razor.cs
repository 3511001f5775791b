/*
 * Renders the application's top navigation bar as a hand-built Blazor render tree and drives crawl
 * control, recent-site history, licensing, update prompts and a set of modal dialogs from one
 * component. On start it subscribes to the Controller's crawl events, hands a shared refresh timer
 * to Globals, loads the recent-site list from a comma-separated text file, and then awaits the
 * license check before the update check. A crawl start sets the button flags and switches the
 * timer on; each tick runs ProgressBar and then UpdateProgress, which rebuild the progress text
 * and popup flags and queue a redraw through InvokeAsync. State is shared through Globals
 * (CrawlSettings, ProdCode, upgrade-popup flags, PercentUpdate, TimerStateChange) and through
 * Controller.Spider, which ClearCrawl sets to null. Dispose must remove the three event handlers.
 */
using Microsoft.AspNetCore.Components;
using Tarantula_MAUI.Classes;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using TarantulaDb;
using System.Xml;
using CommunityToolkit.Maui.Storage;
using System.Reflection.Metadata;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Controls;


namespace Tarantula_MAUI.Views.Components
{
    /// <summary>
    /// Razor component whose whole markup comes from BuildRenderTree below, so every visible change
    /// depends on a private flag plus a re-render, either from an event callback finishing or from
    /// an explicit StateHasChanged. It implements IDisposable so that Dispose can detach the crawl
    /// event handlers that OnInitializedAsync attaches.
    /// </summary>
    public class Header : BaseComponent, IDisposable
    {
        /// <summary>
        /// File-save picker service from CommunityToolkit.Maui.Storage; GenerateSiteMap uses it to
        /// let the user choose where sitemap.xml is written.
        /// </summary>
        [Inject] private IFileSaver FileSave { get; set; }

        /// <summary>
        /// JavaScript bridge used for every toast alert, for the CSS class checks and toggles on
        /// page elements, and for the simulated click that switches to the internal tab.
        /// </summary>
        [Inject] private Tarantula_MAUI.Models.Invoke InvokeService { get; set; }

        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject]
        private Tarantula_MAUI.Models.Invoke Invoke { get; set; }

        /// <summary>
        /// Initialised from Globals.Settings when the component is constructed; Crawl and
        /// SaveRegexToDb persist values through its Update(key, value) calls.
        /// </summary>
        public SettingsManager SettingsManager { get; set; } = Globals.Settings;
        /// <summary>
        /// Full progress sentence shown in the wide layout; UpdateProgress rebuilds it and it is
        /// rendered inside the progress bar next to the short form.
        /// </summary>
        private string ProgressKeyOnFullScreen { get; set; } = string.Empty;
        /// <summary>
        /// Short progress text for the narrow layout: only the percentage while running, or the
        /// completion text with the percentage once the crawl has ended.
        /// </summary>
        private string ProgressKeyOnSmallScreen { get; set; } = string.Empty;

        /// <summary>
        /// Completed share of links as a percentage rounded to one decimal place, also used as the
        /// CSS width of the progress bar; it keeps its last value while no link has completed.
        /// </summary>
        private double Percent { get; set; }

        /// <summary>
        /// Controls the crawl-settings modal; the gear button opens it, the X closes it, and
        /// SaveRegexToDb closes it for any product other than the free one.
        /// </summary>
        private bool ShowCrawlSetting { get; set; }
        /// <summary>
        /// Shows the found-existing-crawl modal, which Crawl opens when InitCrawl reports a stored
        /// crawl for the site and which lets the user pick a fresh crawl or a load from the
        /// database.
        /// </summary>
        private bool IsShowModal { get; set; } = false;
        /// <summary>
        /// When false the activation modal is rendered. It starts true so that the modal stays
        /// hidden until CheckLicense decides.
        /// </summary>
        private bool IsTarantulaActive { get; set; } = true;
        /// <summary>
        /// Drive the ok or not-ok icons beside the include and exclude textareas; ValidateRegex
        /// sets them on each keystroke, and they start false, so the not-ok icon shows until the
        /// user types.
        /// </summary>
        private bool IsIncludeRegexValid { get; set; } = false;
        private bool IsExcludeRegexValid { get; set; } = false;
        /// <summary>
        /// Each hide flag sets both the element's hidden attribute and whether the d-flex class is
        /// added. The crawl lifecycle methods set them together so that only the buttons valid for
        /// the current state are visible.
        /// </summary>
        private bool IsHideCrawlBtn { get; set; }
        private bool IsHidePauseBtn { get; set; }
        private bool IsHideResumeBtn { get; set; }
        private bool IsHideClearBtn { get; set; }
        private bool IsHideProgressBar { get; set; }

        /// <summary>
        /// IsLicense and IsActive pick the body of the activation modal: IsActive true shows the
        /// Message error text with a support link; IsActive false with IsLicense true shows
        /// order-code entry; both false show the name and email form.
        /// </summary>
        private bool IsLicense { get; set; }
        private bool IsActive { get; set; }
        /// <summary>
        /// Error text shown in the activation modal's error body; CheckLicense, SetInactiveState
        /// and ActivateFreeVersion fill it.
        /// </summary>
        private string Message { get; set; }

        /// <summary>
        /// Order code typed by the user, bound through onchange; ActivatePaidVersion and
        /// ActivateFreeVersion send it to the Controller.
        /// </summary>
        private string License { get; set; } = string.Empty;
        private string CustName { get; set; } = string.Empty;
        private string CustEmail { get; set; } = string.Empty;
        /// <summary>
        /// Per-field validation messages shown under the inputs; the validation methods reset them
        /// at the start of each run.
        /// </summary>
        private string LicenseMsg { get; set; } = string.Empty;
        private string CustNameMsg { get; set; } = string.Empty;
        private string CustEmailMsg { get; set; } = string.Empty;
        private string SearchSite { get; set; } = string.Empty;
        /// <summary>
        /// Server-side outcome shown under the email field, such as no account found or invalid
        /// address; both activate methods clear it before each attempt.
        /// </summary>
        private string CustEmailMessage { get; set; }
        /// <summary>
        /// Result string from Updater.IsUpdateAvailable: "download" and "install" open the update
        /// modal, and any other non-empty text is shown as an update error toast.
        /// </summary>
        public string IsUpdateAvailResult { get; set; } = string.Empty;

        /// <summary>
        /// CheckLicense sets this false when the license check reports no connection. Rendering
        /// then shows the connection-error modal, which has no close button, and CheckUpdate
        /// suppresses its error toast.
        /// </summary>
        private bool IsInternetConnected { get; set; } = true;
        /// <summary>
        /// IsUpdateAvailable shows the update modal; IsDownloadDone swaps the Download button for
        /// Install once CheckUpdate reports "install" or ProgressBar sees the download at 100
        /// percent.
        /// </summary>
        public bool IsUpdateAvailable { get; set; } = false;
        public bool IsDownloadDone { get; set; } = false;
        /// <summary>
        /// Opened by Controller_CrawlEnded when sitemap validation finds both valid and error URLs;
        /// CloseModel and a saved sitemap close it.
        /// </summary>
        private bool ShowValidateSitemapPopup { get; set; } = false;
        /// <summary>
        /// Crawl-limit-reached popups, which ProgressBar opens when the link count reaches the
        /// product's limit.
        /// </summary>
        private bool UpgradeCrawlLimitPopupElite { get; set; } = false;
        private bool UpgradeCrawlLimitPopupFree { get; set; } = false;
        /// <summary>
        /// Shown after a successful free activation; its button returns to order-code entry through
        /// LicenceModel.
        /// </summary>
        private bool EmailSendPopup { get; set; } = false;

        /// <summary>
        /// Chooses which Activate handler the name and email form wires up: true for
        /// ActivateFreeVersion, false for ActivatePaidVersion.
        /// </summary>
        private bool IsFreeVersion { get; set; } = false;

        /// <summary>
        /// Recent sites shown in the dropdown. GetSearchesFromLocalStorage replaces it, setting it
        /// to null when the file is empty, so both Crawl and the render code check for null.
        /// </summary>
        public HashSet<string> SearchSites = new HashSet<string>();
        /// <summary>
        /// Set once the matching crawl-limit popup has been closed, so that ProgressBar does not
        /// reopen it on later ticks for the life of this component.
        /// </summary>
        private bool IsCrawlLimitPopupForFreeVariantShowed { get; set; } = false;
        private bool IsCrawlLimitPopupForEliteVariantShowed { get; set; } = false;
        public Tarantula_MAUI.Classes.Credit Credit { get; set; } 
        /// <summary>
        /// Created by CheckUpdate and reused by InstallUpdate, so InstallUpdate depends on
        /// CheckUpdate having run during initialisation.
        /// </summary>
        private Tarantula_MAUI.Classes.Updater Updater;

        /// <summary>
        /// Interval in milliseconds for the shared System.Timers.Timer, so the header refreshes
        /// about three times a second while the timer is enabled.
        /// </summary>
        private const int REFRESH_WAIT = 300;

        #region MAIN

        /// <summary>
        /// Runs the one-time setup in a fixed order: event subscriptions, timer creation,
        /// crawl-settings load, initial button state, recent sites, product overrides, then the
        /// license check and the update check with the timer on.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // These three subscriptions are undone in Dispose; without that, a replaced header
            // would keep receiving crawl events on a disposed component.
            Controller.CrawlStarted += Controller_CrawlStarted;
            Controller.CrawlEnded += Controller_CrawlEnded;
            Controller.NewLink += Controller_NewLink;

            // A new timer object is stored in Globals each time a header initialises, and
            // Timer_Elapsed is passed to Globals.ConnectTimer together with the Header area.
            Globals.TimerStateChange = new System.Timers.Timer(REFRESH_WAIT);
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Header);
            // The product overrides and the crawl-type reset below run after this call, so their
            // values take effect over whatever it sets.
            Globals.GetCrawlSettings();

            // Initial button state: only Crawl is visible, because IsHideCrawlBtn keeps its
            // default of false, and the progress bar is hidden until a crawl starts.
            IsHidePauseBtn = true;
            IsHideResumeBtn = true;
            IsHideClearBtn = true;
            IsHideProgressBar = true;

            GetSearchesFromLocalStorage();

            // ProdCode is compared with the lowercased enum name, for example TarantulaFree
            // becomes "tarantulafree". This test uses the value Globals holds before CheckLicense
            // runs below. Both listed products get a 500-link limit and no page-speed data.
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower() || Globals.ProdCode == Globals.Products.TarantulaElite.ToString().ToLower())
            {
                Globals.CrawlSettings.LimitCrawl = 500;
                Globals.ApiSettings.IsGetPageSpeedData = false;
            }

            // The crawl type is reset to "subfolder" on every initialisation, whatever value was
            // loaded above.
            Globals.CrawlSettings.CrawlType = "subfolder";

            // The timer stays on while the license and update checks run, so its ticks keep
            // redrawing the header; it is switched off once both have returned.
            Globals.TimerStateChange.Enabled = true;

            // CheckLicense must finish before CheckUpdate, because CheckUpdate reads
            // IsInternetConnected, which CheckLicense sets.
            await CheckLicense();
            CheckUpdate();

            Globals.TimerStateChange.Enabled = false;
        }

        /// <summary>
        /// A page reload makes a new header, so the old one leaves the spider events to it.
        /// </summary>
        public void Dispose()
        {
            // Each -= must name the same handler method that was added, or the delegate stays
            // attached to the Controller events.
            Controller.CrawlStarted -= Controller_CrawlStarted;
            Controller.CrawlEnded -= Controller_CrawlEnded;
            Controller.NewLink -= Controller_NewLink;
        }

        /// <summary>
        /// Runs when the crawl ends. It restores Crawl and Clear, hides Pause and Resume, and stops
        /// the refresh timer after one final progress update. A cleared crawl (Spider is null) is
        /// left as ClearCrawl set the header, also when its pages in flight end it later.
        /// </summary>
        private async void Controller_CrawlEnded()
        {
            // Early return for a cleared crawl, so the button state set by ClearCrawl is not
            // overwritten.
            if (Controller.Spider == null)
                return;
            // After the crawl ends, Crawl and Clear become available again and Pause and Resume
            // are hidden.
            IsHideCrawlBtn = false;
            IsHideClearBtn = false;
            IsHidePauseBtn = true;
            IsHideResumeBtn = true;
            // Sitemap validation crawls need a follow-up: GetValidateUrls fills the counts, then
            // valid links plus errors open the download popup, zero errors raise a success toast,
            // and errors with no valid links show neither.
            if (Controller.Spider.IsValidateSitemap)
            {
                Controller.Spider.GetValidateUrls();
                if (Controller.Spider.ValidLinks.Count > 0 && Controller.Spider.ErrorSitemapUrlsCount > 0)
                {
                    ShowValidateSitemapPopup = true;
                }
                else if (Controller.Spider.ErrorSitemapUrlsCount == 0)
                {
                    await InvokeService.ToastAlert(Term("header.alert-sitemapvalidated"), Term("header.alert-sitemapvalidated-msg"), "success");
                }
            }
            // The timer is stopped before the last UpdateProgress, so this final call leaves the
            // progress text at its ended form and no later tick replaces it.
            Globals.TimerStateChange.Enabled = false;
            UpdateProgress();
        }

        private void Controller_NewLink(TarantulaDb.LinkManager.Link link)
        {
        }

        /// <summary>
        /// Switches to running state: only Pause is shown and the progress bar appears. One
        /// immediate UpdateProgress fills the text before the timer starts repeating it.
        /// </summary>
        private void Controller_CrawlStarted()
        {
            IsHideCrawlBtn = true;
            IsHideClearBtn = true;
            IsHidePauseBtn = false;
            IsHideResumeBtn = true;
            IsHideProgressBar = false;
            UpdateProgress();
            Globals.TimerStateChange.Enabled = true;
        }

        /// <summary>
        /// Rebuilds the progress text from the spider's counters and queues a redraw. It is called
        /// from the timer thread and from crawl events, so the redraw goes through InvokeAsync. It
        /// does nothing while Spider is null.
        /// </summary>
        private void UpdateProgress()
        {
            if (Controller.Spider != null)
            {
                int pendingLinksCount = Controller.Spider.PendingLinksCount;
                int totalLinksCount = Controller.Spider.TotalLinksCount;
                // Completed is total minus pending. For example 200 total and 50 pending give 150
                // completed, and Math.Max keeps the count at zero if pending is ever larger than
                // total.
                int completedLinksCount = totalLinksCount - pendingLinksCount;
                completedLinksCount = Math.Max(completedLinksCount, 0);
                // The cap is applied after completed has been computed, so it changes only the
                // remaining count shown in the text, not the percentage.
                if (Globals.CrawlSettings.CrawlType == "exactUrl" && pendingLinksCount > 1) pendingLinksCount = 1;

                // With nothing completed or no total, Percent keeps its previous value, which also
                // avoids dividing by zero.
                if (completedLinksCount > 0 && totalLinksCount > 0)
                {
                    Percent = (double)completedLinksCount / (double)totalLinksCount;

                    // Scaled and rounded to one decimal: 1 of 3 gives 0.3333, times 100 is 33.333,
                    // which rounds to 33.3.
                    Percent = Math.Round(Percent * 100, 1);
                }

                if (!Controller.Spider.IsEnded)
                {
                    // While the crawl runs, the wide text reads like "complete 150 of 200 (75%) 50
                    // remaining", with each word taken from the Term translations.
                    ProgressKeyOnFullScreen = $"{Term("header.complete")} {completedLinksCount} {Term("header.of")} {totalLinksCount} ({Percent}%) {pendingLinksCount} {Term("header.remaining")}";
                    ProgressKeyOnSmallScreen = $"{Percent}%";
                }
                else
                {
                    ProgressKeyOnFullScreen = $"{Term("header.complete")} {Percent}%";
                    ProgressKeyOnSmallScreen = $"{Term("header.complete")} {Percent}%";
                }
                // InvokeAsync moves StateHasChanged onto the renderer's synchronization context,
                // which is needed because the timer calls this from a thread-pool thread. The
                // returned task is not awaited.
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
        }

        /// <summary>
        /// Toggles the sidebar by asking the page whether the element has the hiding class, then
        /// removing or adding it; this takes two JavaScript round trips per click.
        /// </summary>
        public async Task SideBarHideShow()
        {

            if (await InvokeService.IsHasClassFromElement("sidebarshide", "nondisplaycard"))
            {
                await InvokeService.RemoveClassFromElement("sidebarshide", "nondisplaycard");
            }
            else
            {
                await InvokeService.AddClassToElement("sidebarshide", "nondisplaycard");
            }
        }

        /// <summary>
        /// Submit handler of the header form. It saves the crawl limit and type, normalises and
        /// records the URL, initialises the crawl, and then either asks about an existing stored
        /// crawl or starts crawling and waits for the first link.
        /// </summary>
        public async Task Crawl()
        {
            bool r = true;

            // Limit and type are persisted before the URL is checked, so they are saved even when
            // the URL box is empty.
            SettingsManager.Update("CrawlLimit", Globals.CrawlSettings.LimitCrawl);
            SettingsManager.Update("CrawlType", Globals.CrawlSettings.CrawlType);

            if (!string.IsNullOrWhiteSpace(SearchSite))
            {

                try
                {
                    if (SearchSite.StartsWith("www"))
                        SearchSite = "https://" + SearchSite;
                    // The site is written to the file before InitCrawl, so it stays in the history
                    // even if initialisation throws.
                    SaveSiteToLocalStorage();

                    // SearchSites is null when the file was empty at load time, so it has to be
                    // created before adding to it.
                    if (SearchSites == null)
                    {
                        SearchSites = new HashSet<string>(); // Initialize the list if it's null
                    }

                    // HashSet.Add ignores a site that is already present, so crawling the same URL
                    // twice does not duplicate the dropdown entry.
                    SearchSites.Add(SearchSite);

                    Controller.InitCrawl(SearchSite);

                    // When a stored crawl exists for this site, the modal offers Start
                    // (DirectCrawl) or Load (CrawlFrmDb) and nothing is crawled here; the
                    // statement toggles the flag rather than setting it.
                    if (Controller.Spider.FoundDbExisting)
                    {
                        IsShowModal = !IsShowModal;
                    }
                    else
                    {
                        // The crawl runs on a thread-pool task so this handler can keep polling.
                        var crawl = Task.Run(() => Controller.Crawl());
                        // Polls every 100 ms, leaving the window free, until the spider reports at
                        // least one link, then switches to the internal tab. A crawl that ends
                        // without a link ends the loop too, and its exception, if any, reaches the
                        // catch below.
                        do
                        {
                            // The link check comes before the completion check, so a crawl that
                            // has already finished with links still switches to the internal tab.
                            if (Controller.Spider.TotalLinksCount > 0)
                            {
                                await InvokeService.SimulateAnchorClick("internal");
                                r = false;
                            }
                            else if (crawl.IsCompleted)
                            {
                                // Awaiting the finished task rethrows any exception it ended with,
                                // which sends it to the catch and its danger toast.
                                await crawl;
                                r = false;
                            }
                            else
                            {
                                await Task.Delay(100);
                            }
                        } while (r);

                        // Reached from both exits of the loop, so the started toast also appears
                        // for a crawl that ended without finding a link and without an exception.
                        await InvokeService.ToastAlert(Term("header.alert-crawlingstarted"), Term("header.alert-crawlingstarted-msg"), "success");
                    }
                }
                catch (Exception ex)
                {
                    await InvokeService.ToastAlert(Term("something-wents-wrong"), ex.Message, "danger");
                }
            }
            else
            {
                await InvokeService.ToastAlert(Term("header.alert-missingurl"), Term("header.alert-missingurl-msg"), "danger");
            }
        }
        /// <summary>
        /// Start button of the existing-crawl modal: closes the modal, sets IsResume to false, and
        /// runs the same wait-for-first-link loop as Crawl. It also removes the centring class from
        /// the panel before switching tabs. Any exception, including one rethrown by awaiting the
        /// crawl, is caught and dropped without a toast.
        /// </summary>
        public async Task DirectCrawl()
        {
            try
            {
                bool r = true;

                IsShowModal = false;

                if (!string.IsNullOrEmpty(SearchSite))
                {
                    Controller.Spider.IsResume = false;
                    var crawl = Task.Run(() => Controller.Crawl());
                    do
                    {
                        if (Controller.Spider.TotalLinksCount > 0)
                        {
                            await InvokeService.RemoveClassFromElement("uLPanel", "justify-content-center");
                            await InvokeService.SimulateAnchorClick("internal");
                            r = false;
                        }
                        else if (crawl.IsCompleted)
                        {
                            await crawl;
                            r = false;
                        }
                        else
                        {
                            await Task.Delay(100);
                        }
                    } while (r);

                    await InvokeService.ToastAlert(Term("header.alert-crawlingstarted"), Term("header.alert-crawlingstarted-msg"), "success");
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Load button of the existing-crawl modal: flags the spider to crawl from the database in
        /// resume mode with a limit of 0, the value the limit dropdown uses for All. It starts the
        /// work without waiting and switches to the internal tab at once.
        /// </summary>
        public async Task CrawlFrmDb()
        {
            try
            {
                IsShowModal = false;

                if (!string.IsNullOrEmpty(SearchSite))
                {
                    Controller.Spider.IsCrawlFromDb = true;
                    Controller.Spider.IsResume = true;
                    Controller.Spider.Settings.LimitCrawl = 0;

                    // The task is not awaited and the lambda contains no await, so CrawlFromDb
                    // runs synchronously on a thread-pool thread. Exceptions thrown inside it stay
                    // on that task and do not reach the catch below.
                    Task.Run(async () =>
                    {
                        Controller.CrawlFromDb();
                    });

                    await InvokeService.SimulateAnchorClick("internal");

                    await InvokeService.ToastAlert(Term("header.alert-crawlingstarted"), Term("header.alert-crawlingstarted-msg"), "success");
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Pauses through the Controller and shows Resume and Clear. The refresh timer is left as
        /// it is, so progress keeps updating until CrawlEnded turns it off.
        /// </summary>
        public async Task StopCrawl()
        {
            Controller.PauseCrawl();
            IsHideCrawlBtn = true;
            IsHidePauseBtn = true;
            IsHideResumeBtn = false;
            IsHideClearBtn = false;
            await InvokeService.ToastAlert(Term("header.alert-crawlingpaused"), Term("header.alert-crawlingpaused-msg"), "warning");
        }

        /// <summary>
        /// Resumes by calling ResumeCrawl and then starting Crawl on a thread-pool task that is not
        /// awaited, so this handler returns at once and shows the resumed toast while crawling
        /// continues.
        /// </summary>
        public async Task ResumeCrawl()
        {
            try
            {
                Controller.ResumeCrawl();
                IsHideCrawlBtn = true;
                IsHidePauseBtn = false;
                IsHideResumeBtn = true;
                IsHideClearBtn = true;
                Task.Run(async () =>
                {
                    Controller.Crawl();
                });
                await InvokeService.ToastAlert(Term("header.alert-crawlingresumed"), Term("header.alert-crawlingresumed-msg"), "success");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the crawl (Spider is null afterwards), then turns the timer on for one second.
        /// This lets a tick redraw the emptied progress and views, after which the timer is switched
        /// off again.
        /// </summary>
        public async Task ClearCrawl()
        {
            // Clearing comes first, so the refresh that the timer ticks trigger below already sees
            // Spider as null.
            Controller.ClearCrawl();

            Globals.TimerStateChange.Enabled = true;
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
            // Back to the idle layout: only Crawl is visible and the progress bar is hidden,
            // matching the initial state set in OnInitializedAsync.
            IsHideCrawlBtn = false;
            IsHidePauseBtn = true;
            IsHideResumeBtn = true;
            IsHideClearBtn = true;
            IsHideProgressBar = true;
            await InvokeService.ToastAlert(Term("header.alert-crawlcleared"), Term("header.alert-crawlcleared-msg"), "success");
            Thread.Sleep(1000);

            Globals.TimerStateChange.Enabled = false;

        }
        #endregion

        #region SEARCH

        /// <summary>
        /// Loads the recent-site history from a comma-separated text file under the user's
        /// application-data folder. On first run it creates the folder and an empty file, which
        /// SaveSiteToLocalStorage relies on when it reads the file.
        /// </summary>
        public void GetSearchesFromLocalStorage()
        {
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valtevia", "Tarantula", "data", "sites.txt");

            if (!File.Exists(filePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, "");
            }

            string value = File.ReadAllText(filePath);

            // Non-empty content replaces the set, for example "a,b" gives {a, b}; empty content
            // sets SearchSites to null, which leaves only the Clear all entry in the dropdown.
            if (!string.IsNullOrEmpty(value))
            {
                SearchSites = new HashSet<string>();

                var parts = value.Split(',');

                foreach (var part in parts)
                {
                    SearchSites.Add(part);
                }
            }
            else
            {
                SearchSites = null;
            }
        }

        /// <summary>
        /// Appends the current site to the sites file, unless it is already one of its entries.
        /// </summary>
        private void SaveSiteToLocalStorage()
        {
            // Reads the file without checking that it exists, so it depends on
            // GetSearchesFromLocalStorage having created it during initialisation.
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valtevia", "Tarantula", "data", "sites.txt");
            string value = File.ReadAllText(filePath);
            if (!string.IsNullOrEmpty(value))
            {
                // Exact match against the comma-split entries: with "a,b" stored, saving "b"
                // leaves the text unchanged and saving "c" gives "a,b,c". The file is rewritten in
                // both cases.
                if (!value.Split(',').Contains(SearchSite))
                {
                    value += "," + SearchSite;
                }

            }
            else
            {
                value = SearchSite;
            }

            File.WriteAllText(filePath, value);
        }

        /// <summary>
        /// Dropdown click handler that puts the chosen site into the bound URL box; no crawl starts
        /// until the form is submitted.
        /// </summary>
        public void SelectThisSite(string site)
        {
            SearchSite = site;
        }

        /// <summary>
        /// Removes one site from the file, then reloads the set from it, so the dropdown always
        /// mirrors the file rather than the in-memory set.
        /// </summary>
        public void ClearThisSearch(string site)
        {
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valtevia", "Tarantula", "data", "sites.txt");
            if (File.Exists(filePath))
            {
                string fileContent = File.ReadAllText(filePath);

                // Split the file content into sites
                var sites = fileContent.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // Remove the specified site
                if (sites.Remove(site))
                {
                    // Join the sites back into a comma-separated string
                    string updatedContent = string.Join(",", sites);

                    // Write the updated content back to the file
                    File.WriteAllText(filePath, updatedContent);
                }
            }

            GetSearchesFromLocalStorage();
        }

        /// <summary>
        /// Empties the file if it exists, and the reload then sets SearchSites to null, so the
        /// dropdown shows only Clear all.
        /// </summary>
        public void ClearAllSearches()
        {
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valtevia", "Tarantula", "data", "sites.txt");
            if (File.Exists(filePath))
            {
                File.WriteAllText(filePath, string.Empty);
            }
            GetSearchesFromLocalStorage();
        }
        #endregion SEARCH

        #region MODAL

        /// <summary>
        /// Shared by the X buttons of the existing-crawl and sitemap-validation modals, so it
        /// closes both.
        /// </summary>
        public void CloseModel()
        {
            IsShowModal = false;
            ShowValidateSitemapPopup = false;
        }

        /// <summary>
        /// Tick handler for the shared timer, raised on a thread-pool thread. It first refreshes
        /// the update progress and popup flags, then the crawl progress; each step queues its own
        /// redraw.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ProgressBar();
            UpdateProgress();
        }

        /// <summary>
        /// Unlock button in the upgrade and crawl-limit popups: clears only the free upgrade popup
        /// flag and shows the activation modal at the order-code step.
        /// </summary>
        private void ActivateTarantula()
        {
            Globals.IsUpgradedPopupFree = false;
            IsTarantulaActive = false;
            IsLicense = true;
            IsActive = false;
        }

        /// <summary>
        /// Sets all three flags true first, so the activation modal stays hidden while the check is
        /// awaited, then chooses one of four outcomes from the Controller's result: offline,
        /// licensed, error with text, or unlicensed.
        /// </summary>
        private async Task CheckLicense()
        {
            IsTarantulaActive = true;
            IsLicense = true;
            IsActive = true;

            var IsLicActive = await Controller.IsHaveLicense();
            // When offline the method returns with the flags still true, so only the
            // connection-error modal appears and no activation step is shown.
            if (IsLicActive.IsInternetConnected == false)
            {
                IsInternetConnected = false;
                return;
            }
            // A valid license hides the activation modal and stores the product and order codes in
            // Globals; rendering then chooses the upgrade button from ProdCode.
            if (IsLicActive.IsLicense)
            {
                IsTarantulaActive = true;
                IsLicense = false;
                IsActive = true;
                Globals.ProdCode = IsLicActive.ProductCode;
                Globals.SaleCode = IsLicActive.Orderid;
            }
            else if (!string.IsNullOrEmpty(IsLicActive.ProductCode))
            {
                IsTarantulaActive = false;
                IsActive = true;
                await InvokeService.ToastAlert(Term("header.alert-tarantulaseoactivationerror"), IsLicActive.ProductCode, "danger");
                Message = IsLicActive.ProductCode;
            }
            else
            {
                IsTarantulaActive = false;
                IsLicense = true;
                IsActive = false;
            }
        }

        /// <summary>
        /// Activate button of the order-code step: whitespace-only or empty codes get a danger
        /// toast and stay on this step; anything else moves on through Next.
        /// </summary>
        private async void ValidateAndNext()
        {
            if (string.IsNullOrWhiteSpace(License))
            {
                await InvokeService.ToastAlert(Term("header.alert-field-empty"), Term("header.alert-field-empty-msg"), "danger");
            }
            else
            {
                Next();
            }
        }

        /// <summary>
        /// Moves from order-code entry to the name and email form with IsFreeVersion false, so the
        /// form's Activate button calls ActivatePaidVersion.
        /// </summary>
        private void Next()
        {
            if (string.IsNullOrEmpty(License))
            {
                LicenseMsg = "This field is required";
            }
            else
            {
                IsFreeVersion = false;
            }

            IsLicense = false;

            // Explicit re-render because the caller is an async void handler, whose later state
            // changes are not covered by the event callback's automatic render.
            StateHasChanged();
        }

        /// <summary>
        /// Switches to the name and email form in free mode, so Activate calls ActivateFreeVersion.
        /// </summary>
        private void GetYourFreeLicenceKey()
        {
            IsFreeVersion = true;
            IsLicense = false;
        }

        /// <summary>
        /// Paid activation: validates all three fields, sends email, code and name to the
        /// Controller, and applies the answer through HandleLicenseResult. As an async void method
        /// it is run as a plain action, so the StateHasChanged after the await is what shows the
        /// result.
        /// </summary>
        private async void ActivatePaidVersion()
        {
            CustEmailMessage = string.Empty;

            if (PaidVersionValidation())
            {
                try
                {
                    var result = await Controller.CheckLicense(CustEmail, License, CustName);
                    await HandleLicenseResult(result);
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    await InvokeService.ToastAlert(Term("something-wents-wrong"), ex.Message, "danger");
                }
            }
        }



        /// <summary>
        /// Normalises the server answer by lowercasing it and removing spaces, for example "Email
        /// Invalid" becomes "emailinvalid", then chooses the UI state for it.
        /// </summary>
        private async Task HandleLicenseResult(string result)
        {
            string formattedResult = result.ToLower().Replace(" ", "");

            switch (formattedResult)
            {
                case "active":
                    IsTarantulaActive = true;
                    IsLicense = false;
                    IsActive = true;
                    // On success the toast is shown and the app then closes after a delay;
                    // CloseApplicationWindow is async void, so this case does not wait for it.
                    await InvokeService.ToastAlert(Term("header.alert-tarantulaseoactive"), Term("header.alert-tarantulaseoactive-msg-mac"), "success");
                    CloseApplicationWindow();
                    break;
                // An unknown email keeps the form open and shows the no-account message under the
                // email field.
                case "emailinvalid":
                    CustEmailMessage = Term("header.message-noaccountfound") + ": " + Term("header.message-noaccountfound-instruction");
                    break;
                case "inactive":
                    SetInactiveState("Account Inactive");
                    break;
                case "codeinvalid":
                    SetInactiveState("Code Invalid");
                    break;
                // Any other answer goes to the error body with the normalised text in a toast,
                // while Message keeps whatever value it already had.
                default:
                    IsTarantulaActive = false;
                    IsActive = true;
                    IsLicense = false;
                    await InvokeService.ToastAlert(Term("something-wents-wrong"), formattedResult, "danger");
                    break;
            }
        }

        /// <summary>
        /// The 4-second delay keeps the success toast on screen before Application.Current.Quit
        /// closes the app.
        /// </summary>
        private async void CloseApplicationWindow()
        {
            await Task.Delay(4000);
            Microsoft.Maui.Controls.Application.Current.Quit();
        }

        /// <summary>
        /// Shows the activation modal's error body with the given text and no input fields.
        /// </summary>
        private void SetInactiveState(string message)
        {
            IsTarantulaActive = false;
            IsActive = true;
            IsLicense = false;
            Message = message;
        }
        /// <summary>
        /// Free activation: checks name and email, sends them with the order code, and maps the
        /// normalised answer: "active" hides the activation modal and opens the email-sent popup,
        /// email problems show under the field, and other answers go to the error body.
        /// </summary>
        private async void ActivateFreeVersion()
        {
            CustEmailMessage = string.Empty;
            if (FreeVersionValidation())
            {
                var result = await Controller.ActivateFreeVersion(CustEmail, License, CustName);
                // Each branch normalises the same way as HandleLicenseResult, so "Code Invalid"
                // matches "codeinvalid".
                if (result.ToLower().Replace(" ", "").Equals("active"))
                {
                    IsTarantulaActive = true;
                    EmailSendPopup = true;
                }
                else if (result.ToLower().Replace(" ", "").Equals("emailinvalid"))
                {
                    CustEmailMessage = Term("header.message-noaccountfound") + ": " + Term("header.message-noaccountfound-instruction");
                }
                else if (result.ToLower().Replace(" ", "").Equals("invalidemailaddress"))
                {
                    CustEmailMessage = Term("header.invalidemail");
                }
                else
                {
                    IsTarantulaActive = false;
                    IsActive = true;
                    IsLicense = false;
                    if (result.ToLower().Replace(" ", "").Equals("inactive"))
                    {
                        Message = "Account InActive";
                    }
                    else if (result.ToLower().Replace(" ", "").Equals("codeinvalid"))
                    {
                        Message = "Code Invalid";
                    }
                    else
                    {
                        Message = "Secret Code Invalid";
                    }
                }

                // Needed because this async void handler's result arrives after the event callback
                // has already rendered.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Checks order code, name and email one after another without stopping early, so every
        /// empty field gets its message. For example, a code with empty name and email returns
        /// false with two messages.
        /// </summary>
        private bool PaidVersionValidation()
        {
            CustNameMsg = string.Empty;
            CustEmailMsg = string.Empty;
            LicenseMsg = string.Empty;
            bool result = true;
            if (!string.IsNullOrEmpty(License))
            {
                LicenseMsg = string.Empty;
            }
            else
            {
                LicenseMsg = "This field is required";
                result = false;
            }
            if (!string.IsNullOrEmpty(CustName))
            {
                CustNameMsg = string.Empty;
            }
            else
            {
                CustNameMsg = "This field is required";
                result = false;
            }
            if (!string.IsNullOrEmpty(CustEmail))
            {
                CustEmailMsg = string.Empty;
            }
            else
            {
                CustEmailMsg = "This field is required";
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Same pattern for name and email only, used in the free flow where no order code is
        /// required; LicenseMsg is not touched.
        /// </summary>
        private bool FreeVersionValidation()
        {
            CustNameMsg = string.Empty;
            CustEmailMsg = string.Empty;
            bool result = true;

            if (!string.IsNullOrEmpty(CustName))
            {
                CustNameMsg = string.Empty;
            }
            else
            {
                CustNameMsg = "This field is required";
                result = false;
            }

            if (!string.IsNullOrEmpty(CustEmail))
            {
                CustEmailMsg = string.Empty;
            }
            else
            {
                CustEmailMsg = "This field is required";
                result = false;
            }

            return result;
        }

        /// <summary>
        /// X of the free upgrade popup: resets the crawl limit to 500 and ProdCode to the
        /// lowercased free product name before hiding the popup.
        /// </summary>
        public void CloseUpgradePopupFree()
        {
            Globals.CrawlSettings.LimitCrawl = 500;
            Globals.ProdCode = Globals.Products.TarantulaFree.ToString().ToLower();
            Globals.IsUpgradedPopupFree = false;
        }

        /// <summary>
        /// X of the elite upgrade popup: resets the limit to 1500 and ProdCode to the lowercased
        /// elite product name.
        /// </summary>
        public void CloseUpgradePopupElite()
        {
            Globals.CrawlSettings.LimitCrawl = 1500;
            Globals.ProdCode = Globals.Products.TarantulaElite.ToString().ToLower();
            Globals.IsUpgradedPopupElite = false;
        }
        /// <summary>
        /// Closing the crawl-limit popup also sets the shown flag, which stops ProgressBar from
        /// opening it again on the next tick.
        /// </summary>
        public void CloseCrawLimitPopupFree()
        {
            Globals.CrawlSettings.LimitCrawl = 500;
            Globals.ProdCode = Globals.Products.TarantulaFree.ToString().ToLower();
            UpgradeCrawlLimitPopupFree = false;
            IsCrawlLimitPopupForFreeVariantShowed = true;
        }
        public void CloseCrawLimitPopupElite()
        {
            Globals.CrawlSettings.LimitCrawl = 1500;
            Globals.ProdCode = Globals.Products.TarantulaElite.ToString().ToLower();
            UpgradeCrawlLimitPopupElite = false;
            IsCrawlLimitPopupForEliteVariantShowed = true;
        }

        /// <summary>
        /// Header upgrade button for the free product. Setting IsTarantulaActive true keeps the
        /// activation modal from stacking over the upgrade popup.
        /// </summary>
        private void OpenUpgradeModelFree()
        {
            Globals.IsUpgradedPopupFree = true;
            IsTarantulaActive = true;
        }

        private void OpenUpgradeModelElite()
        {
            Globals.IsUpgradedPopupElite = true;
            IsTarantulaActive = true;
        }

        /// <summary>
        /// Back and enter-key buttons: closes the email-sent popup and returns the activation modal
        /// to order-code entry.
        /// </summary>
        private void LicenceModel()
        {
            EmailSendPopup = false;
            IsTarantulaActive = false;
            IsLicense = true;
            IsActive = false;
        }

        /// <summary>
        /// Runs on oninput of the limit dropdown alongside the onchange binder. Free users choosing
        /// any value above 500, or All ("0"), are held at 500 and shown the upgrade popup. Elite
        /// users choosing 2000 or more, or All, are held at 1500; for example elite picking "1500"
        /// is allowed and "2000" is not.
        /// </summary>
        private void HandleSelectionChangeCrawlLimit(ChangeEventArgs e)
        {
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                if (e.Value.ToString() == "1000" || e.Value.ToString() == "1500" || e.Value.ToString() == "2000" || e.Value.ToString() == "5000" || e.Value.ToString() == "10000" || e.Value.ToString() == "0")
                {
                    Globals.CrawlSettings.LimitCrawl = 500;
                    Globals.IsUpgradedPopupFree = true;
                }
            }
            if (Globals.ProdCode == Globals.Products.TarantulaElite.ToString().ToLower())
            {
                if (e.Value.ToString() == "2000" || e.Value.ToString() == "5000" || e.Value.ToString() == "10000" || e.Value.ToString() == "0")
                {
                    Globals.CrawlSettings.LimitCrawl = 1500;
                    Globals.IsUpgradedPopupElite = true;
                }
            }
        }
        /// <summary>
        /// Crawl-type radio handler: for the free product the values listed in the condition reset
        /// the type to "subfolder" and open the upgrade popup; any other value is stored as the
        /// crawl type as it is.
        /// </summary>
        private void HandleSelectionChangeCrawlType(ChangeEventArgs e)
        {
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower()
                && (e.Value.ToString() == "subfolder" || e.Value.ToString() == "subdomains" || e.Value.ToString() == "exact"))
            {
                Globals.CrawlSettings.CrawlType = "subfolder";
                Globals.IsUpgradedPopupFree = true;
            }
            else
            {
                Globals.CrawlSettings.CrawlType = e.Value.ToString();
            }
            StateHasChanged();
        }

        /// <summary>
        /// Save button of the settings modal. For the free product it blanks and persists both
        /// regexes and opens the upgrade popup, leaving the settings modal open; otherwise it
        /// persists the current regexes and closes the modal.
        /// </summary>
        private void SaveRegexToDb()
        {
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                Globals.CrawlSettings.CrawlIncludeRegex = string.Empty;
                Globals.CrawlSettings.CrawlExcludeRegex = string.Empty;
                SettingsManager.Update("CrawlIncludeRegex", Globals.CrawlSettings.CrawlIncludeRegex);
                SettingsManager.Update("CrawlExcludeRegex", Globals.CrawlSettings.CrawlExcludeRegex);
                Globals.IsUpgradedPopupFree = true;
            }
            else
            {
                SettingsManager.Update("CrawlIncludeRegex", Globals.CrawlSettings.CrawlIncludeRegex);
                SettingsManager.Update("CrawlExcludeRegex", Globals.CrawlSettings.CrawlExcludeRegex);
                ShowCrawlSetting = false;
            }
            StateHasChanged();
        }
        private void ValidateRegex(ChangeEventArgs e, string type)
        {
            string regexValue = e.Value.ToString();
            if (type == "include")
                IsIncludeRegexValid = regexValue.StartsWith(".*");
            else if (type == "exclude")
                IsExcludeRegexValid = regexValue.StartsWith(".*");

            StateHasChanged();
        }

        #endregion MODAL

        #region apputil

        /// <summary>
        /// Builds the Updater from the appcast address in Globals and maps its result: "download"
        /// opens the modal with Download, "install" opens it with Install, and other non-empty text
        /// is shown as an error toast only while online.
        /// </summary>
        private void CheckUpdate()
        {
            Updater = new Updater(Globals.AppCastsURL);
            IsUpdateAvailResult = Updater.IsUpdateAvailable();
            if (IsUpdateAvailResult.Equals("download"))
            {
                IsUpdateAvailable = true;
            }
            else if (IsUpdateAvailResult.Equals("install"))
            {
                IsUpdateAvailable = true;
                IsDownloadDone = true;
            }
            else
            {
                IsUpdateAvailable = false;
                if (!string.IsNullOrEmpty(IsUpdateAvailResult) && IsInternetConnected)
                {
                    // The toast task is not awaited, so CheckUpdate stays synchronous and
                    // OnInitializedAsync continues straight away.
                    InvokeService.ToastAlert(Term("header.alert-tarantulaseoupdateerror"), IsUpdateAvailResult, "danger");
                }
            }
        }

        /// <summary>
        /// Download button handler: only a "download" result opens the membership page; any other
        /// value does nothing.
        /// </summary>
        public async Task Update()
        {
            if (IsUpdateAvailResult.Equals("download"))
            {
                await  OpenMembership();
            }

        }
        /// <summary>
        /// Parses the fixed address as an absolute URI and opens it with the MAUI Launcher, which
        /// hands it to the system's default handler; an unparsable address is only written to the
        /// console.
        /// </summary>
        public async Task OpenMembership()
        {
           
            string url = "https://seo-spider.example/members/yourproducts";
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri result))
            {
                await Launcher.OpenAsync(result);
            }
            else
            {
                Console.WriteLine($"Invalid URL: {url}");
            }

        }
        
        /// <summary>
        /// Timer step that copies the updater's download progress into Globals and updates the
        /// crawl-limit popup flags, then queues a redraw. The popup checks sit in finally, so they
        /// run even if reading the progress throws.
        /// </summary>
        void ProgressBar()
        {
            try
            {
                Globals.PercentUpdate = Tarantula_MAUI.Classes.Updater.ProgressPercent;

                // At 100 percent the timer thread waits two seconds before IsDownloadDone swaps
                // Download for Install.
                if (Globals.PercentUpdate >= 100)
                {
                    Thread.Sleep(2000);
                    IsDownloadDone = true;
                }
            }
            finally
            {
                if (!IsCrawlLimitPopupForFreeVariantShowed)
                {
                    // With Spider null the ?. yields null, and null >= 500 is false, so no popup
                    // opens. Free opens at 500 links and elite at 1500, each only until its popup
                    // has been closed once.
                    if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower() && (Controller.Spider?.Links.Count() >= 500))
                    {
                        UpgradeCrawlLimitPopupFree = true;
                    }
                }
                if (!IsCrawlLimitPopupForEliteVariantShowed)
                {
                    if (Globals.ProdCode == Globals.Products.TarantulaElite.ToString().ToLower() && (Controller.Spider?.Links.Count() >= 1500))
                    {
                        UpgradeCrawlLimitPopupElite = true;
                    }
                }
                // Queued through InvokeAsync because this runs on the timer thread; it is not
                // awaited.
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
        }

        /// <summary>
        /// Hands installation to the Updater created by CheckUpdate and hides the update modal.
        /// </summary>
        public void InstallUpdate()
        {
            Updater.InstallUpdate();
            IsUpdateAvailable = false;
            StateHasChanged();
        }

        /// <summary>
        /// Hides the update modal only for this component instance; the next initialisation runs
        /// CheckUpdate again and may show it.
        /// </summary>
        public async Task RemindLater()
        {
            IsUpdateAvailable = false;
        }
        /// <summary>
        /// Download-sitemap button. The free product only gets the upgrade popup. Otherwise it
        /// builds a sitemap XML from the spider's valid links, asks the user for a save location,
        /// and writes the document there. With Spider null nothing happens.
        /// </summary>
        private async Task GenerateSiteMap()
        {
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                Globals.IsUpgradedPopupFree = true;
            }
            else if (Controller.Spider != null)
            {
                XmlDocument doc = new XmlDocument();

                // Add Comment
                XmlComment comment = doc.CreateComment($"Generated by Valtevia Taratula SEO Spider 0.1");

                // Add Comment
                doc.AppendChild(comment);

                // Add urlset
                XmlElement urlset = doc.CreateElement("urlset");
                // The sitemap namespace is set as a plain xmlns attribute on the root urlset
                // element, which is appended after the leading comment node.
                urlset.SetAttribute("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
                doc.AppendChild(urlset);

                foreach (TarantulaDb.LinkManager.Link link in Controller.Spider.ValidLinks)
                {
                    // Depth is the slash count after the scheme. Links with five or more slashes,
                    // or an empty URL (counted as 6), are left out, as are links whose
                    // LastModifiedDate is the default DateTime.
                    int forwardCount = GetSlashCount(link.Url);
                    if (forwardCount < 5)
                    {
                        if (link.LastModifiedDate != default)
                        {
                            XmlElement url = doc.CreateElement("url");
                            XmlElement loc = doc.CreateElement("loc");
                            XmlElement lastmod = doc.CreateElement("lastmod");
                            XmlElement changefreq = doc.CreateElement("changefreq");
                            XmlElement priority = doc.CreateElement("priority");

                            loc.InnerText = link.Url;
                            // Dates are written as year-month-day, for example 2020-03-07;
                            // changefreq and priority come from the helpers below.
                            lastmod.InnerText = link.LastModifiedDate.ToString("yyyy-MM-dd");
                            changefreq.InnerText = GetChangeFreq(link.LastModifiedDate);
                            priority.InnerText = GetPriority(forwardCount); ;

                            url.AppendChild(loc);
                            url.AppendChild(lastmod);
                            url.AppendChild(changefreq);
                            url.AppendChild(priority);

                            // add url to urlset
                            urlset.AppendChild(url);
                        }
                    }

                }

                string fileName = "sitemap.xml";

                using (System.IO.MemoryStream memoryStream = new MemoryStream())
                {
                    // SaveAsync writes the empty memory stream to the chosen path; doc.Save then
                    // overwrites that file with the XML. A cancelled picker is not successful, so
                    // no toast appears and the popup stays open.
                    var fileSaverResult = await FileSave.SaveAsync(fileName, memoryStream);
                    if (fileSaverResult.IsSuccessful)
                    {
                        doc.Save(fileSaverResult.FilePath);
                        ShowValidateSitemapPopup = false;
                        await InvokeService.ToastAlert(Term("header.alert-newsitemapdownloaded"), Term("header.alert-newsitemapdownloaded-msg"), "success");
                    }
                }
            }
        }

        private int GetSlashCount(string url)
        {
            if (string.IsNullOrEmpty(url)) return 6;
            string[] separator = { url };
            char charToCount = '/';
            if (url.Contains("https://"))
            {
                separator = url.Split(new string[] { "https://" }, StringSplitOptions.None);
            }
            else if (url.Contains("http://"))
            {
                separator = url.Split(new string[] { "http://" }, StringSplitOptions.None);
            }
            return separator[1].Count(c => c == charToCount);
        }
        /// <summary>
        /// Equality compares full DateTime values, so only a date at exactly midnight today gives
        /// "daily"; a time of day other than midnight, or any other day, gives "monthly".
        /// </summary>
        private string GetChangeFreq(DateTime date)
        {
            if (date == DateTime.Now.Date)
            {
                return "daily";
            }
            return "monthly";
        }
        /// <summary>
        /// Priority drops by 0.1 per slash: 0 gives "1.0" and 4 gives "0.6". GenerateSiteMap passes
        /// only counts 0 to 4, so the default and the empty-string return are not used by it.
        /// </summary>
        private string GetPriority(int count)
        {
            if (count < 5)
            {
                switch (count)
                {
                    case 0:
                        return "1.0";
                    case 1:
                        return "0.9";
                    case 2:
                        return "0.8";
                    case 3:
                        return "0.7";
                    case 4:
                        return "0.6";
                    default:
                        return "0.5";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Shared by the gear button (true) and the settings modal X (false); StateHasChanged
        /// forces the redraw straight away.
        /// </summary>
        private void OpenOrCloseSettingPopup(bool IsOpen)
        {
            ShowCrawlSetting = IsOpen;
            StateHasChanged();
        }
        #endregion

        #region RENDER

        /// <summary>
        /// Builds the markup by hand. Each sequence number is a fixed constant tied to its position
        /// in the code, which the diffing algorithm relies on to match frames between renders. The
        /// navbar comes first, then each modal in its own conditional block with its own number
        /// range.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "layout-navbar navbar navbar-expand-xl navbar-detached ");
            builder.AddAttribute(2, "id", "header");
            builder.AddAttribute(3, "style", "height: 45px; padding: 0px");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "layout-menu-toggle navbar-nav align-items-xl-center");
            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "class", "nav-link");
            // Menu icon that toggles the sidebar through SideBarHideShow.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SideBarHideShow));
            builder.AddMarkupContent(9, "<i class=\"bx bx-menu bx-sm text-white\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n    ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "navbar-nav-right alignment d-flex justify-content-between");
            builder.AddAttribute(13, "id", "navbar-collapse");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "navbar-nav");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "nav-item nav-item-header d-flex");
            builder.OpenElement(18, "form");
            // Form submit, from the Crawl button (type submit) or from Enter in the URL box, runs
            // Crawl.
            builder.AddAttribute(19, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Crawl));
            builder.AddAttribute(20, "class", "d-flex");

            builder.OpenElement(21, "select");
            builder.AddAttribute(22, "class", "form-select-crawl-limit form-select");
            builder.AddAttribute(23, "id", "");
            // The oninput handler applies the product limits while the onchange binder writes the
            // chosen value to LimitCrawl; SetUpdatesAttributeName tells the renderer that the
            // binder owns the value attribute.
            builder.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSelectionChangeCrawlLimit));
            builder.AddAttribute(25, "value", BindConverter.FormatValue(Globals.CrawlSettings.LimitCrawl));
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => Globals.CrawlSettings.LimitCrawl = value, Globals.CrawlSettings.LimitCrawl));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(27, "option");
            // Placeholder option; AddAttribute with only a name adds the attribute with the value
            // true.
            builder.AddAttribute(28, "value");
            builder.AddContent(29, Term("header.limit"));
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n                        ");
            builder.OpenElement(31, "option");
            builder.AddAttribute(32, "value", "50");
            builder.AddContent(33, "0-50");
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n                        ");
            builder.OpenElement(35, "option");
            builder.AddAttribute(36, "value", "200");
            builder.AddContent(37, "50-200");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n                        ");
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value", "500");
            builder.AddContent(41, "200-500");
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n                        ");
            builder.OpenElement(43, "option");
            builder.AddAttribute(44, "value", "1000");
            builder.AddContent(45, "500-1000");
            builder.CloseElement();
            builder.AddMarkupContent(46, "\n                        ");
            builder.OpenElement(47, "option");
            builder.AddAttribute(48, "value", "1500");
            builder.AddContent(49, "1000-1500");
            builder.CloseElement();
            builder.AddMarkupContent(50, "\n                        ");
            builder.OpenElement(51, "option");
            builder.AddAttribute(52, "value", "2000");
            builder.AddContent(53, "1500-2000");
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n                        ");
            builder.OpenElement(55, "option");
            builder.AddAttribute(56, "value", "5000");
            builder.AddContent(57, "2000-5000");
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n                        ");
            builder.OpenElement(59, "option");
            builder.AddAttribute(60, "value", "10000");
            builder.AddContent(61, "5000-10000");
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n                        ");
            builder.OpenElement(63, "option");
            // "0" is the All option, which the limit handler treats as above the free and elite
            // caps.
            builder.AddAttribute(64, "value", "0");
            builder.AddContent(65, Term("header.all"));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(66, "\n                    ");
            builder.OpenElement(67, "input");
            builder.AddAttribute(68, "class", "form-control urlsearch");
            builder.AddAttribute(69, "name", "");
            builder.AddAttribute(70, "type", "search");
            builder.AddAttribute(71, "placeholder", Term("header.search-placeholder"));
            builder.AddAttribute(72, "aria-label", "Search");
            // Two-way binding on change: SearchSite is updated when the input fires change, not on
            // every keystroke.
            builder.AddAttribute(73, "value", BindConverter.FormatValue(SearchSite));
            builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, value => SearchSite = value, SearchSite));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(75, "\n                    ");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "dropdown");
            builder.AddMarkupContent(78, "<a class=\"btn-header btn-secondarys btn-down-arrow dropdown-toggle header\" href=\"#\" role=\"button\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\"></a>\n\n                        ");
            builder.OpenElement(79, "ul");
            builder.AddAttribute(80, "class", "dropdown-menu custom-dropdown-menu");
            // Rendered only when the set is not null. TakeLast(10) keeps the last ten entries in
            // the set's enumeration order, and each gets a select handler and a remove icon.
            if (SearchSites != null)
            {
                foreach (var site in SearchSites.TakeLast(10).ToList())
                {
                    builder.OpenElement(81, "li");
                    builder.AddAttribute(82, "class", "SpanSearchli d-flex justify-content-between");
                    builder.AddAttribute(83, "style", "cursor:pointer");
                    builder.OpenElement(84, "div");
                    builder.AddAttribute(85, "class", "m-2 w-100 d-flex justify-content-between");
                    // The foreach variable is a new variable for each iteration, so each lambda
                    // captures its own site.
                    builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectThisSite(site)));
                    builder.OpenElement(87, "span");
                    builder.AddContent(88, site);
                    builder.CloseElement();
                    builder.AddMarkupContent(89, "\n                                            ");
                    builder.OpenElement(90, "img");
                    builder.AddAttribute(91, "src", "/images/close-white.png");
                    builder.AddAttribute(92, "class", "img-fluid");
                    builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearThisSearch(site)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(94, "\n                                    <hr class=\"m-0\">");
                }
            }
            builder.OpenElement(95, "li");
            builder.AddAttribute(96, "class", "SpanSearchli d-flex justify-content-between");
            // Clear all is always rendered, even when there is no history.
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAllSearches));
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "class", "m-2 w-100 d-flex justify-content-between");
            builder.AddContent(100, Term("header.clearall"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(101, "\n                    ");
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "button");
            builder.AddAttribute(104, "class", "settingDesign crawl-settings");
            // Type button keeps the gear from submitting the form and starting a crawl.
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenOrCloseSettingPopup(true)));
            builder.AddMarkupContent(106, "<img src=\"images/Setting.png\" class=\"img-fluid searchicon\">");
            builder.CloseElement();
            builder.AddMarkupContent(107, "\n                    ");
            builder.OpenElement(108, "button");
            // Bootstrap's d-flex sets display with !important, which would override the hidden
            // attribute, so the class is added only when the button is visible.
            builder.AddAttribute(109, "class", "btn-header btn-outline-primary ms-1 " + (IsHideCrawlBtn ? "" : "d-flex") + " justify-content-evenly align-items-center");
            builder.AddAttribute(110, "style", "border-radius: 2px; height: 98%;");
            builder.AddAttribute(111, "hidden", IsHideCrawlBtn);
            // The only submit button inside the form, so clicking it runs Crawl through the form's
            // onsubmit.
            builder.AddAttribute(112, "type", "submit");
            builder.AddMarkupContent(113, "<img src=\"Images/play-white.png\" class=\"me-1\">\n                        ");
            builder.AddContent(114, Term("header.crawl"));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(115, "\n                ");
            // Pause, Resume and Clear sit outside the form and use click handlers; the same rule
            // of dropping d-flex when hidden applies to each.
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "class", "btn-header btn-outline-primary ms-1 " + (IsHidePauseBtn ? "" : "d-flex") + " justify-content-evenly align-items-center");
            builder.AddAttribute(118, "style", "border-radius: 2px; height: 98%;");
            builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopCrawl));
            builder.AddAttribute(120, "hidden", IsHidePauseBtn);
            builder.AddAttribute(121, "type", "button");
            builder.AddMarkupContent(122, "<img src=\"Images/pause-white.png\" class=\"me-1\">\n                    ");
            builder.AddContent(123, Term("header.pause"));
            builder.CloseElement();
            builder.AddMarkupContent(124, "\n                ");
            builder.OpenElement(125, "button");
            builder.AddAttribute(126, "class", "btn-header btn-outline-primary ms-1 " + (IsHideResumeBtn ? "" : "d-flex") + " justify-content-evenly align-items-center");
            builder.AddAttribute(127, "style", "border-radius: 2px; height: 98%;");
            builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResumeCrawl));
            builder.AddAttribute(129, "hidden", IsHideResumeBtn);
            builder.AddAttribute(130, "type", "button");
            builder.AddMarkupContent(131, "<img src=\"Images/play-white.png\" class=\"me-1\">\n                    ");
            builder.AddContent(132, Term("header.resume"));
            builder.CloseElement();
            builder.AddMarkupContent(133, "\n                ");
            builder.OpenElement(134, "button");
            builder.AddAttribute(135, "class", "btn-header btn-outline-primary ms-1 " + (IsHideClearBtn ? "" : "d-flex") + " justify-content-evenly align-items-center");
            builder.AddAttribute(136, "style", "border-radius: 2px; height: 98%;");
            builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearCrawl));
            builder.AddAttribute(138, "hidden", IsHideClearBtn);
            builder.AddAttribute(139, "type", "button");
            builder.AddMarkupContent(140, "<img src=\"Images/clear-white.png\" class=\"me-1\">\n                    ");
            builder.AddContent(141, Term("header.clear"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(142, "\n        ");
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "d-flex alignment");
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "progress progress-main me-1");
            // Hidden until a crawl starts. The bar's width is Percent as a CSS percentage, for
            // example 75 gives "width: 75%;".
            builder.AddAttribute(147, "hidden", IsHideProgressBar);
            builder.AddAttribute(148, "style", "position: relative;");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "progress-bar");
            builder.AddAttribute(151, "role", "progressbar");
            builder.AddAttribute(152, "style", "width: " + Percent.ToString() + "%;");
            builder.AddAttribute(153, "aria-valuenow", Percent);
            builder.AddAttribute(154, "aria-valuemin", "0");
            builder.AddAttribute(155, "aria-valuemax", "100");
            builder.OpenElement(156, "div");
            builder.AddAttribute(157, "class", "text-font-color-progress-on-big");
            // Both texts are always rendered; the CSS classes decide which one shows for the
            // window size.
            builder.AddContent(158, ProgressKeyOnFullScreen);
            builder.CloseElement();
            builder.AddMarkupContent(159, "\n                    ");
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "text-font-color-progress-on-small");
            builder.AddContent(162, ProgressKeyOnSmallScreen);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Upgrade button chosen by product: free opens the free upgrade popup, elite the elite
            // one, and other product codes get no button.
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                builder.OpenElement(163, "button");
                builder.AddAttribute(164, "class", "btn-shortcut btn-header btn-warning me-1");
                builder.AddAttribute(165, "style", "border-radius: 2px;");
                builder.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUpgradeModelFree));
                builder.AddAttribute(167, "type", "submit");
                builder.AddMarkupContent(168, "<img src=\"images/upgrade-crown.png\" alt=\"Upgrade\" class=\"me-1\">\n                    ");
                builder.AddContent(169, Term("header.upgrade"));
                builder.CloseElement();
            }
            else if (Globals.ProdCode == Globals.Products.TarantulaElite.ToString().ToLower())
            {
                builder.OpenElement(170, "button");
                builder.AddAttribute(171, "class", "btn-shortcut btn-header btn-warning me-1");
                builder.AddAttribute(172, "style", "border-radius: 2px;");
                builder.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUpgradeModelElite));
                builder.AddAttribute(174, "type", "submit");
                builder.AddMarkupContent(175, "<img src=\"images/upgrade-crown.png\" alt=\"Upgrade\" class=\"me-1\">\n                    ");
                builder.AddContent(176, Term("header.upgrade"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Existing-crawl modal: Start calls DirectCrawl, Load calls CrawlFrmDb, and the X
            // calls CloseModel.
            if (IsShowModal)
            {
                builder.OpenElement(177, "div");
                builder.AddAttribute(178, "class", "modal");
                builder.AddAttribute(179, "id", "basicModal");
                builder.AddAttribute(180, "tabindex", "-1");
                builder.AddAttribute(181, "style", "display: block;");
                builder.AddAttribute(182, "aria-modal", "true");
                builder.AddAttribute(183, "role", "dialog");
                builder.OpenElement(184, "div");
                builder.AddAttribute(185, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(186, "role", "document");
                builder.OpenElement(187, "div");
                builder.AddAttribute(188, "class", "modal-content");
                builder.OpenElement(189, "div");
                builder.AddAttribute(190, "class", "modal-headerdesign");
                builder.AddMarkupContent(191, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(192, "button");
                builder.AddAttribute(193, "type", "button");
                builder.AddAttribute(194, "class", "modal-headerclose ");
                builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
                builder.AddMarkupContent(196, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(197, "\n                ");
                builder.OpenElement(198, "div");
                builder.AddAttribute(199, "class", "modal-header modaltext");
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "modalstorng");
                builder.OpenElement(202, "strong");
                builder.AddContent(203, Term("header.header-model.heading"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(204, "\n                ");
                builder.OpenElement(205, "div");
                builder.AddAttribute(206, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(207, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(208, "div");
                builder.OpenElement(209, "label");
                builder.AddAttribute(210, "class", "labelmodaltext");
                builder.AddContent(211, Term("header.header-model.found-existing-crawl"));
                builder.CloseElement();
                builder.AddMarkupContent(212, "\n                        <br>\n                        ");
                builder.OpenElement(213, "label");
                builder.AddAttribute(214, "class", "labelmodaltext");
                builder.AddContent(215, Term("header.header-model.asking-to-load"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(216, "\n                ");
                builder.OpenElement(217, "div");
                builder.AddAttribute(218, "class", "modal-footer footer");
                builder.OpenElement(219, "button");
                builder.AddAttribute(220, "type", "button");
                builder.AddAttribute(221, "class", "btn btn-secondary modalbtnfontsize");
                builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DirectCrawl));
                builder.AddAttribute(223, "data-dismiss", "modal");
                builder.AddContent(224, Term("header.header-model.start"));
                builder.CloseElement();
                builder.AddMarkupContent(225, "\n                    ");
                builder.OpenElement(226, "button");
                builder.AddAttribute(227, "type", "button");
                builder.AddAttribute(228, "class", "btn btn-primary modalbtnfontsize");
                builder.AddAttribute(229, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CrawlFrmDb));
                builder.AddContent(230, Term("header.header-model.load"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Free upgrade popup, opened from Globals flags by several handlers: the X resets to
            // free limits, the link leads to the upgrade page, and Unlock opens activation.
            if (Globals.IsUpgradedPopupFree)
            {
                builder.OpenElement(231, "div");
                builder.AddAttribute(232, "class", "modal");
                builder.AddAttribute(233, "id", "basicModal");
                builder.AddAttribute(234, "tabindex", "-1");
                builder.AddAttribute(235, "style", "display: block;");
                builder.AddAttribute(236, "aria-modal", "true");
                builder.AddAttribute(237, "role", "dialog");
                builder.OpenElement(238, "div");
                builder.AddAttribute(239, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(240, "role", "document");
                builder.OpenElement(241, "div");
                builder.AddAttribute(242, "class", "modal-content");
                builder.OpenElement(243, "div");
                builder.AddAttribute(244, "class", "modal-headerdesign");
                builder.AddMarkupContent(245, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(246, "button");
                builder.AddAttribute(247, "type", "button");
                builder.AddAttribute(248, "class", "modal-headerclose ");
                builder.AddAttribute(249, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseUpgradePopupFree));
                builder.AddMarkupContent(250, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(251, "\n                ");
                builder.OpenElement(252, "div");
                builder.AddAttribute(253, "class", "modal-header modaltext");
                builder.OpenElement(254, "div");
                builder.AddAttribute(255, "class", "modalstorng");
                builder.OpenElement(256, "strong");
                builder.AddContent(257, Term("popup.unlock-feature"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(258, "\n                ");
                builder.OpenElement(259, "div");
                builder.AddAttribute(260, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(261, "<div class=\"me-3 mt-1\"><img src=\"/images/unlock.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(262, "div");
                builder.OpenElement(263, "label");
                builder.AddAttribute(264, "class", "labelmodaltext");
                builder.AddContent(265, Term("popup.unlock-feature-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(266, "\n                        <br>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(267, "\n\n                ");
                builder.OpenElement(268, "div");
                builder.AddAttribute(269, "class", "modal-footer footer d-flex justify-content-start pt-0");
                builder.OpenElement(270, "div");
                builder.OpenElement(271, "p");
                builder.AddAttribute(272, "class", "mb-0");
                builder.AddContent(273, Term("popup.upgrade-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(274, "\n                        ");
                builder.OpenElement(275, "a");
                builder.AddAttribute(276, "href", "https://seo-spider.example/");
                builder.OpenElement(277, "button");
                builder.AddAttribute(278, "type", "button");
                builder.AddAttribute(279, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddMarkupContent(280, "<img src=\"/images/unlock-white.png\" style=\"height:18px !important\" class=\"img-fluid me-1\">\n                                ");
                builder.AddContent(281, Term("popup.upgrade-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(282, "\n                    ");
                builder.OpenElement(283, "div");
                builder.OpenElement(284, "p");
                builder.AddAttribute(285, "class", "mb-0");
                builder.AddContent(286, Term("popup.unlock-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(287, "\n                        ");
                builder.OpenElement(288, "button");
                builder.AddAttribute(289, "type", "button");
                builder.AddAttribute(290, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddAttribute(291, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateTarantula));
                builder.AddAttribute(292, "data-dismiss", "modal");
                builder.AddMarkupContent(293, "<img src=\"/images/upgrade-crown.png\" class=\"img-fluid me-1\">\n                            ");
                builder.AddContent(294, Term("popup.unlock-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Elite upgrade popup with the same layout; its X resets to elite limits through
            // CloseUpgradePopupElite.
            if (Globals.IsUpgradedPopupElite)
            {
                builder.OpenElement(295, "div");
                builder.AddAttribute(296, "class", "modal");
                builder.AddAttribute(297, "id", "basicModal");
                builder.AddAttribute(298, "tabindex", "-1");
                builder.AddAttribute(299, "style", "display: block;");
                builder.AddAttribute(300, "aria-modal", "true");
                builder.AddAttribute(301, "role", "dialog");
                builder.OpenElement(302, "div");
                builder.AddAttribute(303, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(304, "role", "document");
                builder.OpenElement(305, "div");
                builder.AddAttribute(306, "class", "modal-content");
                builder.OpenElement(307, "div");
                builder.AddAttribute(308, "class", "modal-headerdesign");
                builder.AddMarkupContent(309, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(310, "button");
                builder.AddAttribute(311, "type", "button");
                builder.AddAttribute(312, "class", "modal-headerclose ");
                builder.AddAttribute(313, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseUpgradePopupElite));
                builder.AddMarkupContent(314, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(315, "\n                ");
                builder.OpenElement(316, "div");
                builder.AddAttribute(317, "class", "modal-header modaltext");
                builder.OpenElement(318, "div");
                builder.AddAttribute(319, "class", "modalstorng");
                builder.OpenElement(320, "strong");
                builder.AddContent(321, Term("popup.unlock-featureelite"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(322, "\n                ");
                builder.OpenElement(323, "div");
                builder.AddAttribute(324, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(325, "<div class=\"me-3 mt-1\"><img src=\"/images/unlock.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(326, "div");
                builder.OpenElement(327, "label");
                builder.AddAttribute(328, "class", "labelmodaltext");
                builder.AddContent(329, Term("popup.unlock-featureelite-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(330, "\n                        <br>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(331, "\n\n                ");
                builder.OpenElement(332, "div");
                builder.AddAttribute(333, "class", "modal-footer footer d-flex justify-content-start pt-0");
                builder.OpenElement(334, "div");
                builder.OpenElement(335, "p");
                builder.AddAttribute(336, "class", "mb-0");
                builder.AddContent(337, Term("popup.upgrade-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(338, "\n                        ");
                builder.OpenElement(339, "a");
                builder.AddAttribute(340, "href", "https://seo-spider.example/");
                builder.OpenElement(341, "button");
                builder.AddAttribute(342, "type", "button");
                builder.AddAttribute(343, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddMarkupContent(344, "<img src=\"/images/unlock-white.png\" style=\"height:18px !important\" class=\"img-fluid me-1\">\n                                ");
                builder.AddContent(345, Term("popup.upgrade-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(346, "\n                    ");
                builder.OpenElement(347, "div");
                builder.OpenElement(348, "p");
                builder.AddAttribute(349, "class", "mb-0");
                builder.AddContent(350, Term("popup.unlock-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(351, "\n                        ");
                builder.OpenElement(352, "button");
                builder.AddAttribute(353, "type", "button");
                builder.AddAttribute(354, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddAttribute(355, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateTarantula));
                builder.AddAttribute(356, "data-dismiss", "modal");
                builder.AddMarkupContent(357, "<img src=\"/images/upgrade-crown.png\" class=\"img-fluid me-1\">\n                            ");
                builder.AddContent(358, Term("popup.unlock-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Free crawl-limit popup, opened by ProgressBar at 500 links; its X also stops it from
            // reopening.
            if (UpgradeCrawlLimitPopupFree)
            {
                builder.OpenElement(359, "div");
                builder.AddAttribute(360, "class", "modal");
                builder.AddAttribute(361, "id", "basicModal");
                builder.AddAttribute(362, "tabindex", "-1");
                builder.AddAttribute(363, "style", "display: block;");
                builder.AddAttribute(364, "aria-modal", "true");
                builder.AddAttribute(365, "role", "dialog");
                builder.OpenElement(366, "div");
                builder.AddAttribute(367, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(368, "role", "document");
                builder.OpenElement(369, "div");
                builder.AddAttribute(370, "class", "modal-content");
                builder.OpenElement(371, "div");
                builder.AddAttribute(372, "class", "modal-headerdesign");
                builder.AddMarkupContent(373, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(374, "button");
                builder.AddAttribute(375, "type", "button");
                builder.AddAttribute(376, "class", "modal-headerclose");
                builder.AddAttribute(377, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCrawLimitPopupFree));
                builder.AddMarkupContent(378, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(379, "\n                ");
                builder.OpenElement(380, "div");
                builder.AddAttribute(381, "class", "modal-header modaltext");
                builder.OpenElement(382, "div");
                builder.AddAttribute(383, "class", "modalstorng");
                builder.OpenElement(384, "strong");
                builder.AddContent(385, Term("popup.crawllimitreached"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(386, "\n                ");
                builder.OpenElement(387, "div");
                builder.AddAttribute(388, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(389, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\" class=\"img-fluid\" style=\"height: 40px; width: 90px\"></div>\n                    ");
                builder.OpenElement(390, "div");
                builder.OpenElement(391, "label");
                builder.AddAttribute(392, "class", "labelmodaltext");
                builder.AddContent(393, Term("popup.crawllimitreached-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(394, "\n                        ");
                builder.OpenElement(395, "label");
                builder.AddAttribute(396, "class", "labelmodaltext");
                builder.AddContent(397, Term("popup.crawllimitreached-msg-1"));
                builder.CloseElement();
                builder.AddMarkupContent(398, "\n                        <br>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(399, "\n\n                ");
                builder.OpenElement(400, "div");
                builder.AddAttribute(401, "class", "modal-footer footer d-flex justify-content-start pt-0");
                builder.OpenElement(402, "div");
                builder.OpenElement(403, "p");
                builder.AddAttribute(404, "class", "mb-0");
                builder.AddContent(405, Term("popup.upgrade-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(406, "\n                        ");
                builder.OpenElement(407, "a");
                builder.AddAttribute(408, "href", "https://seo-spider.example/");
                builder.OpenElement(409, "button");
                builder.AddAttribute(410, "type", "button");
                builder.AddAttribute(411, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddMarkupContent(412, "<img src=\"/images/unlock-white.png\" style=\"height:18px !important\" class=\"img-fluid me-1\">\n                                ");
                builder.AddContent(413, Term("popup.upgrade-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(414, "\n                    ");
                builder.OpenElement(415, "div");
                builder.OpenElement(416, "p");
                builder.AddAttribute(417, "class", "mb-0");
                builder.AddContent(418, Term("popup.unlock-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(419, "\n                        ");
                builder.OpenElement(420, "button");
                builder.AddAttribute(421, "type", "button");
                builder.AddAttribute(422, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddAttribute(423, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateTarantula));
                builder.AddAttribute(424, "data-dismiss", "modal");
                builder.AddMarkupContent(425, "<img src=\"/images/upgrade-crown.png\" class=\"img-fluid me-1\">\n                            ");
                builder.AddContent(426, Term("popup.unlock-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Elite crawl-limit popup, opened by ProgressBar at 1500 links, with elite-specific
            // text.
            if (UpgradeCrawlLimitPopupElite)
            {
                builder.OpenElement(427, "div");
                builder.AddAttribute(428, "class", "modal");
                builder.AddAttribute(429, "id", "basicModal");
                builder.AddAttribute(430, "tabindex", "-1");
                builder.AddAttribute(431, "style", "display: block;");
                builder.AddAttribute(432, "aria-modal", "true");
                builder.AddAttribute(433, "role", "dialog");
                builder.OpenElement(434, "div");
                builder.AddAttribute(435, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(436, "role", "document");
                builder.OpenElement(437, "div");
                builder.AddAttribute(438, "class", "modal-content");
                builder.OpenElement(439, "div");
                builder.AddAttribute(440, "class", "modal-headerdesign");
                builder.AddMarkupContent(441, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(442, "button");
                builder.AddAttribute(443, "type", "button");
                builder.AddAttribute(444, "class", "modal-headerclose");
                builder.AddAttribute(445, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCrawLimitPopupElite));
                builder.AddMarkupContent(446, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(447, "\n                ");
                builder.OpenElement(448, "div");
                builder.AddAttribute(449, "class", "modal-header modaltext");
                builder.OpenElement(450, "div");
                builder.AddAttribute(451, "class", "modalstorng");
                builder.OpenElement(452, "strong");
                builder.AddContent(453, Term("popup.crawllimitreached"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(454, "\n                ");
                builder.OpenElement(455, "div");
                builder.AddAttribute(456, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(457, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\" class=\"img-fluid\" style=\"height: 40px; width: 90px\"></div>\n                    ");
                builder.OpenElement(458, "div");
                builder.OpenElement(459, "label");
                builder.AddAttribute(460, "class", "labelmodaltext");
                builder.AddContent(461, Term("popup.crawllimitreachedelite-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(462, "\n                        ");
                builder.OpenElement(463, "label");
                builder.AddAttribute(464, "class", "labelmodaltext");
                builder.AddContent(465, Term("popup.crawllimitreachedelite-msg-1"));
                builder.CloseElement();
                builder.AddMarkupContent(466, "\n                        <br>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(467, "\n\n                ");
                builder.OpenElement(468, "div");
                builder.AddAttribute(469, "class", "modal-footer footer d-flex justify-content-start pt-0");
                builder.OpenElement(470, "div");
                builder.OpenElement(471, "p");
                builder.AddAttribute(472, "class", "mb-0");
                builder.AddContent(473, Term("popup.upgrade-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(474, "\n                        ");
                builder.OpenElement(475, "a");
                builder.AddAttribute(476, "href", "https://seo-spider.example/");
                builder.OpenElement(477, "button");
                builder.AddAttribute(478, "type", "button");
                builder.AddAttribute(479, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddMarkupContent(480, "<img src=\"/images/unlock-white.png\" style=\"height:18px !important\" class=\"img-fluid me-1\">\n                                ");
                builder.AddContent(481, Term("popup.upgrade-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(482, "\n                    ");
                builder.OpenElement(483, "div");
                builder.OpenElement(484, "p");
                builder.AddAttribute(485, "class", "mb-0");
                builder.AddContent(486, Term("popup.unlock-btn-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(487, "\n                        ");
                builder.OpenElement(488, "button");
                builder.AddAttribute(489, "type", "button");
                builder.AddAttribute(490, "class", "btn btn-primary modalbtnfontsize d-flex");
                builder.AddAttribute(491, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateTarantula));
                builder.AddAttribute(492, "data-dismiss", "modal");
                builder.AddMarkupContent(493, "<img src=\"/images/upgrade-crown.png\" class=\"img-fluid me-1\">\n                            ");
                builder.AddContent(494, Term("popup.unlock-btn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Activation modal, with no close button; the flags set by CheckLicense and the
            // activation handlers choose order-code entry, the name and email form, or an error
            // body.
            if (!IsTarantulaActive)
            {
                builder.OpenElement(495, "div");
                builder.AddAttribute(496, "class", "modal");
                builder.AddAttribute(497, "id", "basicModal");
                builder.AddAttribute(498, "tabindex", "-1");
                builder.AddAttribute(499, "style", "display: block;");
                builder.AddAttribute(500, "aria-modal", "true");
                builder.AddAttribute(501, "role", "dialog");
                builder.OpenElement(502, "div");
                builder.AddAttribute(503, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(504, "role", "document");
                builder.OpenElement(505, "div");
                builder.AddAttribute(506, "class", "modal-content");
                builder.AddAttribute(507, "style", "width: 100vh;");
                builder.AddMarkupContent(508, "<div class=\"modal-headerdesign\"><div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div></div>\n                ");
                builder.OpenElement(509, "div");
                builder.AddAttribute(510, "class", "modal-header modaltext");
                builder.OpenElement(511, "div");
                builder.AddAttribute(512, "class", "modalstorng");
                builder.OpenElement(513, "strong");
                builder.AddContent(514, Term("header.activateTarantulaSEO"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                if (!IsActive)
                {
                    // Order-code step: Activate License validates the code through
                    // ValidateAndNext, and the second button starts the free-key flow.
                    if (IsLicense)
                    {
                        builder.OpenElement(515, "div");
                        builder.AddAttribute(516, "class", "modal-body");
                        builder.AddAttribute(517, "style", "padding: 1.5rem 1.5rem 0rem 1.5rem;");
                        builder.OpenElement(518, "div");
                        builder.AddAttribute(519, "class", "d-flex align-items-center");
                        builder.OpenElement(520, "label");
                        builder.AddAttribute(521, "class", "text-nowrap me-2");
                        builder.AddContent(522, Term("header.orderCode"));
                        builder.CloseElement();
                        builder.AddMarkupContent(523, "\n                                ");
                        builder.OpenElement(524, "input");
                        builder.AddAttribute(525, "class", "form-control");
                        builder.AddAttribute(526, "type", "text");
                        builder.AddAttribute(527, "placeholder", Term("header.orderCodePlaceholder"));
                        builder.AddAttribute(528, "aria-label", "OrderCode");
                        builder.AddAttribute(529, "required");
                        builder.AddAttribute(530, "value", BindConverter.FormatValue(License));
                        // The order code is bound on change into License, which both activation
                        // paths send to the Controller.
                        builder.AddAttribute(531, "onchange", EventCallback.Factory.CreateBinder(this, value => License = value, License));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(532, "\n                            ");
                        builder.OpenElement(533, "label");
                        builder.AddAttribute(534, "class", "error");
                        builder.AddContent(535, LicenseMsg);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(536, "div");
                        builder.AddAttribute(537, "class", "modal-footer footer d-flex justify-content-start");
                        builder.AddAttribute(538, "style", "padding: 0.25rem 1.2rem 1.5rem !important;");
                        builder.OpenElement(539, "div");
                        builder.OpenElement(540, "button");
                        builder.AddAttribute(541, "type", "button");
                        builder.AddAttribute(542, "class", "btn btn-primary modalbtnfontsize");
                        builder.AddAttribute(543, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ValidateAndNext));
                        builder.AddContent(544, Term("header.btn-activate-licence"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(545, "\n                            ");
                        builder.OpenElement(546, "div");
                        builder.OpenElement(547, "button");
                        builder.AddAttribute(548, "type", "button");
                        builder.AddAttribute(549, "class", "btn btn-primary modalbtnfontsize");
                        builder.AddAttribute(550, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetYourFreeLicenceKey));
                        builder.AddContent(551, Term("header.getyourlicence"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        // Name and email step: shows the field messages, then the server message
                        // under email, Back, and one Activate button.
                        builder.OpenElement(552, "div");
                        builder.AddAttribute(553, "class", "modal-body");
                        builder.AddAttribute(554, "style", "padding: 1.5rem 1.5rem 0rem 1.5rem;");
                        builder.OpenElement(555, "div");
                        builder.AddAttribute(556, "class", "d-flex");
                        builder.OpenElement(557, "label");
                        builder.AddAttribute(558, "class", "form-select-crawl-limit me-2");
                        builder.AddContent(559, Term("header.name"));
                        builder.CloseElement();
                        builder.AddMarkupContent(560, "\n                                ");
                        builder.OpenElement(561, "input");
                        builder.AddAttribute(562, "class", "form-control me-2");
                        builder.AddAttribute(563, "type", "text");
                        builder.AddAttribute(564, "placeholder", Term("header.enterName"));
                        builder.AddAttribute(565, "aria-label", "OrderCode");
                        builder.AddAttribute(566, "required");
                        builder.AddAttribute(567, "value", BindConverter.FormatValue(CustName));
                        builder.AddAttribute(568, "onchange", EventCallback.Factory.CreateBinder(this, value => CustName = value, CustName));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(569, "\n                            ");
                        builder.OpenElement(570, "label");
                        builder.AddAttribute(571, "class", "error");
                        builder.AddContent(572, CustNameMsg);
                        builder.CloseElement();
                        builder.AddMarkupContent(573, "\n                            ");
                        builder.OpenElement(574, "div");
                        builder.AddAttribute(575, "class", "d-flex");
                        builder.OpenElement(576, "label");
                        builder.AddAttribute(577, "class", "form-select-crawl-limit me-2");
                        builder.AddContent(578, Term("header.email"));
                        builder.CloseElement();
                        builder.AddMarkupContent(579, "\n                                ");
                        builder.OpenElement(580, "input");
                        builder.AddAttribute(581, "class", "form-control me-2");
                        builder.AddAttribute(582, "type", "email");
                        builder.AddAttribute(583, "placeholder", Term("header.enterEmail"));
                        builder.AddAttribute(584, "aria-label", "Email");
                        builder.AddAttribute(585, "required");
                        builder.AddAttribute(586, "value", BindConverter.FormatValue(CustEmail));
                        builder.AddAttribute(587, "onchange", EventCallback.Factory.CreateBinder(this, value => CustEmail = value, CustEmail));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(588, "\n                            ");
                        builder.OpenElement(589, "label");
                        builder.AddAttribute(590, "class", "error");
                        builder.AddContent(591, CustEmailMsg);
                        builder.CloseElement();
                        builder.AddMarkupContent(592, "\n                            ");
                        builder.OpenElement(593, "label");
                        builder.AddAttribute(594, "class", "error");
                        builder.AddContent(595, CustEmailMessage);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(596, "\n                        ");
                        builder.OpenElement(597, "div");
                        builder.AddAttribute(598, "class", "modal-footer footer d-flex justify-content-start");
                        builder.AddAttribute(599, "style", "padding: 0.25rem 1.2rem 1.5rem !important;");
                        builder.OpenElement(600, "button");
                        builder.AddAttribute(601, "type", "button");
                        builder.AddAttribute(602, "class", "btn btn-primary modalbtnfontsize");
                        builder.AddAttribute(603, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LicenceModel));
                        builder.AddAttribute(604, "data-dismiss", "modal");
                        builder.AddContent(605, "Back");
                        builder.CloseElement();
                        // IsFreeVersion decides which activation method the single Activate button
                        // calls.
                        if (IsFreeVersion)
                        {
                            builder.OpenElement(606, "button");
                            builder.AddAttribute(607, "type", "button");
                            builder.AddAttribute(608, "class", "btn btn-primary modalbtnfontsize");
                            builder.AddAttribute(609, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateFreeVersion));
                            builder.AddAttribute(610, "data-dismiss", "modal");
                            builder.AddContent(611, Term("header.activate"));
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(612, "button");
                            builder.AddAttribute(613, "type", "button");
                            builder.AddAttribute(614, "class", "btn btn-primary modalbtnfontsize");
                            builder.AddAttribute(615, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivatePaidVersion));
                            builder.AddAttribute(616, "data-dismiss", "modal");
                            builder.AddContent(617, Term("header.activate"));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                else
                {
                    // Error body: shows Message with a support link and no buttons, so the user
                    // cannot continue from here.
                    builder.OpenElement(618, "div");
                    builder.AddAttribute(619, "class", "d-flex");
                    builder.OpenElement(620, "div");
                    builder.AddAttribute(621, "class", "modal-body bodydesign d-flex");
                    builder.AddMarkupContent(622, "<div class=\"me-3\"><img src=\"/images/error.png\" class=\"img-fluid\"></div>\n                            ");
                    builder.OpenElement(623, "div");
                    builder.AddAttribute(624, "class", "mt-3");
                    builder.OpenElement(625, "label");
                    builder.AddAttribute(626, "class", "labelmodaltext");
                    builder.AddContent(627, Message);
                    builder.CloseElement();
                    builder.AddMarkupContent(628, "\n                                <br>\n                                ");
                    builder.OpenElement(629, "label");
                    builder.AddAttribute(630, "class", "labelmodaltext");
                    builder.AddContent(631, Term("header.contactSupport"));
                    builder.AddContent(632, " ");
                    builder.OpenElement(633, "a");
                    builder.AddAttribute(634, "href", "https://vendor.example/support/");
                    builder.AddContent(635, Term("header.support"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Update modal, shown while IsUpdateAvailable is true; the footer buttons depend on
            // the download state.
            if (IsUpdateAvailable)
            {
                builder.OpenElement(636, "div");
                builder.AddAttribute(637, "class", "modal");
                builder.AddAttribute(638, "id", "basicModal");
                builder.AddAttribute(639, "tabindex", "-1");
                builder.AddAttribute(640, "style", "display: block;");
                builder.AddAttribute(641, "aria-modal", "true");
                builder.AddAttribute(642, "role", "dialog");
                builder.OpenElement(643, "div");
                builder.AddAttribute(644, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(645, "role", "document");
                builder.OpenElement(646, "div");
                builder.AddAttribute(647, "class", "modal-content");
                builder.AddMarkupContent(648, "<div class=\"modal-headerdesign\"><div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div></div>\n                ");
                builder.OpenElement(649, "div");
                builder.AddAttribute(650, "class", "modal-header modaltext");
                builder.OpenElement(651, "div");
                builder.AddAttribute(652, "class", "modalstorng");
                builder.OpenElement(653, "strong");
                builder.AddContent(654, Term("header.updateAvailable"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(655, "\n                ");
                builder.OpenElement(656, "div");
                builder.AddAttribute(657, "class");
                builder.OpenElement(658, "div");
                builder.AddAttribute(659, "class", "d-flex");
                builder.OpenElement(660, "div");
                builder.AddAttribute(661, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(662, "<div class=\"me-3\"><img src=\"/images/update.png\" class=\"img-fluid\"></div>\n                            ");
                builder.OpenElement(663, "div");
                builder.AddAttribute(664, "class", "mt-3");
                builder.OpenElement(665, "label");
                builder.AddAttribute(666, "class", "labelmodaltext");
                builder.AddContent(667, Term("header.updateLabel"));
                builder.CloseElement();
                builder.AddMarkupContent(668, "\n                                <br>\n                                ");
                builder.OpenElement(669, "label");
                builder.AddAttribute(670, "class", "labelmodaltext");
                builder.AddContent(671, Term("header.downloadUpdateLabel"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // The rounded percentage appears only after the download has begun, that is when
                // PercentUpdate is above zero.
                if (Globals.PercentUpdate > 0)
                {
                    builder.OpenElement(672, "label");
                    builder.AddAttribute(673, "class", "mb-2");
                    builder.AddAttribute(674, "style", "margin-left: 16px;");
                    builder.AddContent(675, Math.Round(Globals.PercentUpdate));
                    builder.AddMarkupContent(676, "%\n                        ");
                    builder.CloseElement();
                }
                builder.OpenElement(677, "div");
                builder.AddAttribute(678, "class", "progress progress-main me-1");
                // Visibility of the update bar is controlled by a Globals flag, not by this
                // component.
                builder.AddAttribute(679, "hidden", Globals.IsHideProgressBarUpdate);
                builder.AddAttribute(680, "style", "position: relative; width: auto !important; height: 8px!important;margin-top: 0px;");
                builder.OpenElement(681, "div");
                builder.AddAttribute(682, "class", "progress-bar");
                builder.AddAttribute(683, "role", "progressbar");
                builder.AddAttribute(684, "style", "width: " + Globals.PercentUpdate.ToString() + "%;");
                builder.AddAttribute(685, "aria-valuenow", Globals.PercentUpdate);
                builder.AddAttribute(686, "aria-valuemin", "0");
                builder.AddAttribute(687, "aria-valuemax", "100");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(688, "\n                    ");
                builder.OpenElement(689, "div");
                builder.AddAttribute(690, "class", "modal-footer footer");
                builder.AddAttribute(691, "style", "padding: 0.25rem 1.2rem 1.5rem !important;");
                // Footer states: not done with progress above zero shows a disabled Downloading
                // button, not done at zero shows Download (Update), and done shows Install; Remind
                // Later is always present.
                if (!IsDownloadDone)
                {
                    if (Globals.PercentUpdate > 0)
                    {
                        builder.OpenElement(692, "button");
                        builder.AddAttribute(693, "type", "button");
                        builder.AddAttribute(694, "class", "btn btn-primary modalbtnfontsize");
                        builder.AddAttribute(695, "disabled");
                        builder.AddContent(696, Term("header.downloading"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(697, "button");
                        builder.AddAttribute(698, "type", "button");
                        builder.AddAttribute(699, "class", "btn btn-primary modalbtnfontsize");
                        builder.AddAttribute(700, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Update));
                        builder.AddContent(701, Term("header.download"));
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(702, "button");
                    builder.AddAttribute(703, "type", "button");
                    builder.AddAttribute(704, "class", "btn btn-primary modalbtnfontsize");
                    builder.AddAttribute(705, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstallUpdate));
                    builder.AddContent(706, Term("header.installUpdate"));
                    builder.CloseElement();
                }
                builder.OpenElement(707, "button");
                builder.AddAttribute(708, "type", "button");
                builder.AddAttribute(709, "class", "btn btn-dark modalbtnfontsize");
                builder.AddAttribute(710, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemindLater));
                builder.AddContent(711, Term("header.remindMeLater"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Sitemap-validation popup, opened by Controller_CrawlEnded. The removed-URL count
            // uses the N0 format, so 1234 shows as "1,234" under an English culture.
            if (ShowValidateSitemapPopup)
            {
                builder.OpenElement(712, "div");
                builder.AddAttribute(713, "class", "modal");
                builder.AddAttribute(714, "id", "basicModal");
                builder.AddAttribute(715, "tabindex", "-1");
                builder.AddAttribute(716, "style", "display: block;");
                builder.AddAttribute(717, "aria-modal", "true");
                builder.AddAttribute(718, "role", "dialog");
                builder.OpenElement(719, "div");
                builder.AddAttribute(720, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(721, "role", "document");
                builder.OpenElement(722, "div");
                builder.AddAttribute(723, "class", "modal-content");
                builder.OpenElement(724, "div");
                builder.AddAttribute(725, "class", "modal-headerdesign");
                builder.AddMarkupContent(726, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(727, "button");
                builder.AddAttribute(728, "type", "button");
                builder.AddAttribute(729, "class", "modal-headerclose ");
                builder.AddAttribute(730, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
                builder.AddMarkupContent(731, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(732, "\n                ");
                builder.OpenElement(733, "div");
                builder.AddAttribute(734, "class", "modal-header modaltext");
                builder.OpenElement(735, "div");
                builder.AddAttribute(736, "class", "modalstorng");
                builder.OpenElement(737, "strong");
                builder.AddContent(738, Term("header.foundErrorURL"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(739, "\n                ");
                builder.OpenElement(740, "div");
                builder.AddAttribute(741, "class", "modal-body bodydesign d-flex align-items-center");
                builder.AddMarkupContent(742, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(743, "div");
                builder.OpenElement(744, "label");
                builder.AddAttribute(745, "class", "labelmodaltext");
                builder.AddContent(746, Term("header.sitemapValidated"));
                builder.CloseElement();
                builder.AddMarkupContent(747, "\n                        ");
                builder.OpenElement(748, "label");
                builder.AddAttribute(749, "class", "labelmodaltext");
                builder.AddContent(750, Term("header.urlsRemoved"));
                builder.AddContent(751, Controller.Spider.ErrorSitemapUrlsCount.ToString("N0"));
                builder.CloseElement();
                builder.AddMarkupContent(752, "\n                        <br>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(753, "\n\n                ");
                builder.OpenElement(754, "div");
                builder.AddAttribute(755, "class", "modal-footer footer");
                builder.OpenElement(756, "button");
                builder.AddAttribute(757, "type", "button");
                builder.AddAttribute(758, "class", "btn btn-secondary modalbtnfontsize");
                builder.AddAttribute(759, "data-dismiss", "modal");
                // Download New Sitemap runs GenerateSiteMap, which closes this popup only after a
                // successful save.
                builder.AddAttribute(760, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateSiteMap));
                builder.AddContent(761, Term("header.downloadNewSitemap"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Shown after a successful free activation; its only button returns to order-code
            // entry.
            if (EmailSendPopup)
            {
                builder.OpenElement(762, "div");
                builder.AddAttribute(763, "class", "modal");
                builder.AddAttribute(764, "id", "basicModal");
                builder.AddAttribute(765, "tabindex", "-1");
                builder.AddAttribute(766, "style", "display: block;");
                builder.AddAttribute(767, "aria-modal", "true");
                builder.AddAttribute(768, "role", "dialog");
                builder.OpenElement(769, "div");
                builder.AddAttribute(770, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(771, "role", "document");
                builder.OpenElement(772, "div");
                builder.AddAttribute(773, "class", "modal-content");
                builder.AddMarkupContent(774, "<div class=\"modal-headerdesign\"><div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div></div>\n                ");
                builder.OpenElement(775, "div");
                builder.AddAttribute(776, "class", "modal-header modaltext");
                builder.OpenElement(777, "div");
                builder.AddAttribute(778, "class", "modalstorng");
                builder.OpenElement(779, "strong");
                builder.AddContent(780, Term("header.licence-key-send"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(781, "\n                ");
                builder.OpenElement(782, "div");
                builder.AddAttribute(783, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(784, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\" class=\"img-fluid\" style=\"height: 50px; width: 70px\"></div>\n                    ");
                builder.OpenElement(785, "div");
                builder.OpenElement(786, "label");
                builder.AddAttribute(787, "class", "labelmodaltext");
                builder.AddContent(788, Term("header.licence-key-send-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(789, "\n                        <br>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(790, "\n\n                ");
                builder.OpenElement(791, "div");
                builder.AddAttribute(792, "class", "modal-footer footer d-flex justify-content-start pt-0");
                builder.OpenElement(793, "button");
                builder.AddAttribute(794, "type", "button");
                builder.AddAttribute(795, "class", "btn btn-primary modalbtnfontsize");
                builder.AddAttribute(796, "data-dismiss", "modal");
                builder.AddAttribute(797, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LicenceModel));
                builder.AddContent(798, Term("header.btn-enter-licency-key"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Connection-error modal with no buttons; it stays until a new header initialises and
            // the license check succeeds.
            if (!IsInternetConnected)
            {
                builder.OpenElement(799, "div");
                builder.AddAttribute(800, "class", "modal");
                builder.AddAttribute(801, "id", "basicModal");
                builder.AddAttribute(802, "tabindex", "-1");
                builder.AddAttribute(803, "style", "display: block;");
                builder.AddAttribute(804, "aria-modal", "true");
                builder.AddAttribute(805, "role", "dialog");
                builder.OpenElement(806, "div");
                builder.AddAttribute(807, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(808, "role", "document");
                builder.OpenElement(809, "div");
                builder.AddAttribute(810, "class", "modal-content");
                builder.AddMarkupContent(811, "<div class=\"modal-headerdesign\"><div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div></div>\n                ");
                builder.OpenElement(812, "div");
                builder.AddAttribute(813, "class", "modal-header modaltext");
                builder.OpenElement(814, "div");
                builder.AddAttribute(815, "class", "modalstorng");
                builder.OpenElement(816, "strong");
                builder.AddContent(817, Term("connection.connection-error"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(818, "\n                ");
                builder.OpenElement(819, "div");
                builder.AddAttribute(820, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(821, "<div class=\"me-3 mt-1\"><img src=\"/images/error.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(822, "div");
                builder.OpenElement(823, "label");
                builder.AddAttribute(824, "class", "labelmodaltext");
                builder.AddContent(825, Term("connection.connection-error-msg"));
                builder.CloseElement();
                builder.AddMarkupContent(826, "\n                        <br>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Crawl-settings modal: four radios whose checked state follows CrawlType, each
            // sending its value to HandleSelectionChangeCrawlType on input.
            if (ShowCrawlSetting)
            {
                builder.OpenElement(827, "div");
                builder.AddAttribute(828, "class", "modal bd-example-modal-lg");
                builder.AddAttribute(829, "id");
                builder.AddAttribute(830, "tabindex", "-1");
                builder.AddAttribute(831, "style", "display: block;");
                builder.AddAttribute(832, "role", "dialog");
                builder.OpenElement(833, "div");
                builder.AddAttribute(834, "class", "modal-dialog modal-lg modal-dialog-centered");
                builder.AddAttribute(835, "role", "document");
                builder.OpenElement(836, "div");
                builder.AddAttribute(837, "class", "modal-content");
                builder.OpenElement(838, "div");
                builder.AddAttribute(839, "class", "modal-headerdesign");
                builder.AddMarkupContent(840, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>\n                    ");
                builder.OpenElement(841, "button");
                builder.AddAttribute(842, "type", "button");
                builder.AddAttribute(843, "class", "modal-headerclose ");
                builder.AddAttribute(844, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenOrCloseSettingPopup(false)));
                builder.AddMarkupContent(845, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(846, "\n                ");
                builder.OpenElement(847, "div");
                builder.AddAttribute(848, "class", "modal-header modaltext");
                builder.OpenElement(849, "div");
                builder.AddAttribute(850, "class", "modalstorng");
                builder.OpenElement(851, "strong");
                builder.AddContent(852, Term("settings.crl-setting"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(853, "\n                ");
                builder.OpenElement(854, "div");
                builder.AddAttribute(855, "class", "modal-body bodydesign d-flex flex-column pt-3");

                builder.OpenElement(856, "div");
                builder.AddAttribute(857, "class", "form-check verticle-center");
                builder.OpenElement(858, "input");
                builder.AddAttribute(859, "class", "form-check-input me-1");
                builder.AddAttribute(860, "type", "radio");
                builder.AddAttribute(861, "value", "subfolder");
                builder.AddAttribute(862, "checked", Globals.CrawlSettings.CrawlType == "subfolder");
                builder.AddAttribute(863, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleSelectionChangeCrawlType(e)));
                builder.CloseElement();
                builder.AddMarkupContent(864, "\n                        ");
                builder.OpenElement(865, "label");
                builder.AddAttribute(866, "class", "form-check-label labelmodaltext");
                builder.AddAttribute(867, "for", "subfolder");
                builder.AddContent(868, Term("settings.crl-url-childrn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(869, "\n                    ");

                builder.OpenElement(870, "div");
                builder.AddAttribute(871, "class", "form-check verticle-center");
                builder.OpenElement(872, "input");
                builder.AddAttribute(873, "class", "form-check-input me-1");
                builder.AddAttribute(874, "type", "radio");
                builder.AddAttribute(875, "value", "subdomains");
                builder.AddAttribute(876, "checked", Globals.CrawlSettings.CrawlType == "subdomains");
                builder.AddAttribute(877, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleSelectionChangeCrawlType(e)));
                builder.CloseElement();
                builder.AddMarkupContent(878, "\n                        ");
                builder.OpenElement(879, "label");
                builder.AddAttribute(880, "class", "form-check-label labelmodaltext");
                builder.AddAttribute(881, "for", "subdomains");
                builder.AddContent(882, Term("settings.crl-subdomn"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(883, "\n                    ");

                builder.OpenElement(884, "div");
                builder.AddAttribute(885, "class", "form-check verticle-center");
                builder.OpenElement(886, "input");
                builder.AddAttribute(887, "class", "form-check-input me-1");
                builder.AddAttribute(888, "type", "radio");
                builder.AddAttribute(889, "value", "exactUrl");
                builder.AddAttribute(890, "checked", Globals.CrawlSettings.CrawlType == "exactUrl");
                builder.AddAttribute(891, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleSelectionChangeCrawlType(e)));
                builder.CloseElement();
                builder.AddMarkupContent(892, "\n                        ");
                builder.OpenElement(893, "label");
                builder.AddAttribute(894, "class", "form-check-label labelmodaltext");
                builder.AddAttribute(895, "for", "exactUrl");
                builder.AddContent(896, Term("settings.crl-onlyurl"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(897, "\n                    ");

                builder.OpenElement(898, "div");
                builder.AddAttribute(899, "class", "form-check verticle-center");
                builder.OpenElement(900, "input");
                builder.AddAttribute(901, "class", "form-check-input me-1");
                builder.AddAttribute(902, "type", "radio");
                builder.AddAttribute(903, "value", "customUrl");
                builder.AddAttribute(904, "checked", Globals.CrawlSettings.CrawlType == "customUrl");
                builder.AddAttribute(905, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleSelectionChangeCrawlType(e)));
                builder.CloseElement();
                builder.AddMarkupContent(906, "\n                        ");
                builder.OpenElement(907, "label");
                builder.AddAttribute(908, "class", "form-check-label labelmodaltext");
                builder.AddAttribute(909, "for", "customUrl");
                builder.AddContent(910, Term("settings.crl-custm-url"));
                builder.CloseElement();
                builder.CloseElement();

                // The include and exclude textareas appear only for the "customUrl" type.
                if (Globals.CrawlSettings.CrawlType == "customUrl")
                {
                    builder.AddMarkupContent(911, "<hr style=\"margin-bottom: 0px\">\n                        ");
                    builder.OpenElement(912, "div");
                    builder.AddAttribute(913, "class", "mt-2");
                    builder.AddMarkupContent(914, "<label class=\"labelmodaltext mb-1\">Write regular expressions for URLs to crawl, and keep one expression per line.</label>\n                            ");
                    builder.OpenElement(915, "div");
                    builder.OpenElement(916, "div");
                    builder.AddAttribute(917, "style", "display:flex; justify-content:space-between");
                    builder.OpenElement(918, "span");
                    builder.OpenElement(919, "strong");
                    builder.AddContent(920, Term("settings.imclud"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(921, "\n                                    ");
                    builder.OpenElement(922, "span");
                    builder.AddAttribute(923, "style", "margin-right: 285px");
                    builder.OpenElement(924, "strong");
                    builder.AddContent(925, Term("settings.exclud"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(926, "\n                                ");
                    builder.OpenElement(927, "div");
                    builder.AddAttribute(928, "style", "display:flex; justify-content: space-between");
                    builder.OpenElement(929, "div");
                    builder.AddAttribute(930, "class", "include-exclude");
                    builder.OpenElement(931, "textarea");
                    builder.AddAttribute(932, "class", "h-100 main-scroll text-sec");
                    builder.AddAttribute(933, "placeholder", "e.g: `https://www.example.com/include-folder/*`");
                    builder.AddAttribute(934, "style", "min-height: 100%; overflow-y:auto");
                    // Each textarea validates on every input for its icon and writes its regex
                    // into Globals.CrawlSettings on change; SaveRegexToDb persists the values.
                    builder.AddAttribute(935, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ValidateRegex(e, "include")));
                    builder.AddAttribute(936, "value", BindConverter.FormatValue(Globals.CrawlSettings.CrawlIncludeRegex));
                    builder.AddAttribute(937, "onchange", EventCallback.Factory.CreateBinder(this, value => Globals.CrawlSettings.CrawlIncludeRegex = value, Globals.CrawlSettings.CrawlIncludeRegex));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(938, "\n                                        ");
                    builder.OpenElement(939, "span");
                    builder.AddAttribute(940, "class", "include-regex-validate");
                    builder.OpenElement(941, "img");
                    builder.AddAttribute(942, "src", IsIncludeRegexValid ? "Images/ok.png" : "Images/not-ok.png");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(943, "\n                                    ");
                    builder.OpenElement(944, "div");
                    builder.AddAttribute(945, "class", "include-exclude");
                    builder.OpenElement(946, "textarea");
                    builder.AddAttribute(947, "class", "h-100 main-scroll text-sec");
                    builder.AddAttribute(948, "placeholder", "e.g: `https://www.example.com/exclude-folder/*`");
                    builder.AddAttribute(949, "style", "min-height: 100%; overflow-y:auto");
                    builder.AddAttribute(950, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ValidateRegex(e, "exclude")));
                    builder.AddAttribute(951, "value", BindConverter.FormatValue(Globals.CrawlSettings.CrawlExcludeRegex));
                    builder.AddAttribute(952, "onchange", EventCallback.Factory.CreateBinder(this, value => Globals.CrawlSettings.CrawlExcludeRegex = value, Globals.CrawlSettings.CrawlExcludeRegex));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(953, "\n                                        ");
                    builder.OpenElement(954, "span");
                    builder.AddAttribute(955, "class", "exclude-regex-validate");
                    builder.OpenElement(956, "img");
                    builder.AddAttribute(957, "src", IsExcludeRegexValid ? "Images/ok.png" : "Images/not-ok.png");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(958, "\n                ");
                builder.OpenElement(959, "div");
                builder.AddAttribute(960, "class", "modal-footer footer pt-0 d-flex");
                builder.OpenElement(961, "button");
                builder.AddAttribute(962, "type", "button");
                builder.AddAttribute(963, "class", "btn btn-primary modalbtnfontsize");
                // Save runs SaveRegexToDb, which closes the modal only for products other than the
                // free one.
                builder.AddAttribute(964, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRegexToDb));
                builder.AddContent(965, Term("settings.save"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        #endregion

    }
}
