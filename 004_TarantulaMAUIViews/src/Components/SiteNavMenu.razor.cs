/*
 * Renders the application's left sidebar by hand with RenderTreeBuilder and drives navigation
 * between the crawl result pages, plus the flow that exports an SEO audit report. A click on a
 * menu item calls SetActive, which navigates and then recomputes a pair of flags per item in
 * HideShow by substring-matching the target url; those flags decide which icon and "active" class
 * each item renders. A timer registered on first render re-renders the sidebar so the issues badge
 * follows the running crawl. The report flow runs GetSeoReport (checks a crawl exists and which
 * agency settings are blank), then an optional warning modal, then SeoReport, which fills an
 * embedded HTML template in two replace passes and zips it with embedded assets for saving. State
 * is shared through Globals and Controller.Spider, which must already hold crawl data when the
 * report is built.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using PuppeteerSharp;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.Components
{
    /// <summary>
    /// Keeps one Show…Image flag and one IsActiveNav… flag per menu entry; the two in a pair are
    /// always set as opposites by HideShow, and BuildRenderTree reads both to pick the icon and the
    /// CSS class for that entry.
    /// </summary>
    public class SiteNavMenu : BaseComponent
    {
        /// <summary>
        /// Platform file saver that SaveAsync uses in DownloadFolderAsync to let the user store the
        /// finished report archive.
        /// </summary>
        [Inject] private IFileSaver FileSave { get; set; }
        /// <summary>
        /// Used by SetActive to move to the page of the clicked item; the sidebar itself stays
        /// rendered across navigations.
        /// </summary>
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Service through which the component calls page-side helpers: toasts for every error
        /// path, class removal and chart flag changes on navigation, and the final file download.
        /// </summary>
        [Inject] private Invoke InvokeService { get; set; }
        [Inject]
        private Invoke Invoke { get; set; }
        private int ErrorCount { get; set; } = 0;
        /// <summary>
        /// True means the entry is not the current page, so its normal icon shows; HideShow sets it
        /// to false when the url contains the entry's key, which swaps in the active icon. All
        /// start true, so before any click no entry looks active.
        /// </summary>
        private bool ShowInternalImage { get; set; } = true;
        private bool ShowExternalImage { get; set; } = true;
        private bool ShowSecurityImage { get; set; } = true;
        private bool ShowResponsecodeImage { get; set; } = true;
        private bool ShowUrlImage { get; set; } = true;
        private bool ShowTitlesImage { get; set; } = true;
        private bool ShowMetaDescriptionImage { get; set; } = true;
        private bool ShowMetaKeywordsImage { get; set; } = true;
        private bool ShowAIKeywordsImage { get; set; } = true;
        private bool ShowHeadingsImage { get; set; } = true;
        private bool ShowContentImage { get; set; } = true;
        private bool ShowImagesImage { get; set; } = true;
        private bool ShowCanonicalsImage { get; set; } = true;
        private bool ShowPaginationImage { get; set; } = true;
        private bool ShowDirectiveImage { get; set; } = true;
        private bool ShowHreflangImage { get; set; } = true;
        private bool ShowJavascriptImage { get; set; } = true;
        private bool ShowAMPImage { get; set; } = true;
        private bool ShowStructuredDataImage { get; set; } = true;
        private bool ShowSiteMapImage { get; set; } = true;
        private bool ShowRobotImage { get; set; } = true;
        private bool ShowSpeedImage { get; set; } = true;
        private bool ShowRewriteAIImage { get; set; } = true;
        private bool ShowCustomSearchImage { get; set; } = true;
        private bool ShowCustomExtractionImage { get; set; } = true;
        private bool ShowAnalyticsImage { get; set; } = true;
        private bool ShowSearchConsoleImage { get; set; } = true;
        private bool ShowIssuesImage { get; set; } = true;
        private bool ShowReportImage { get; set; } = true;
        private bool ShowSettingsImage { get; set; } = true;
        private bool ShowCreditImage { get; set; } = true;
        private bool ShowShortcutImage { get; set; } = true;
        private bool ShowApiIntegrationImage { get; set; } = true;
        private bool ShowGoogleAnalyticsImage { get; set; } = true;
        /// <summary>
        /// Drives the issues count badge: true shows the plain badge with white digits, false shows
        /// the active badge with dark digits; it flips together with ShowIssuesImage.
        /// </summary>
        private bool ShowIssuesCountIcon { get; set; } = true;
        /// <summary>
        /// When true the entry's li gets the "active" class in BuildRenderTree; all start false so
        /// nothing is highlighted until SetActive runs.
        /// </summary>
        private bool IsActiveNavInternal { get; set; } = false;
        private bool IsActiveNavExtarnal { get; set; } = false;
        private bool IsActiveNavSecurity { get; set; } = false;
        private bool IsActiveNavResponsecode { get; set; } = false;
        private bool IsActiveNavUrl { get; set; } = false;
        private bool IsActiveNavTitles { get; set; } = false;
        private bool IsActiveNavMetadescription { get; set; } = false;
        private bool IsActiveNavMetakeywords { get; set; } = false;
        private bool IsActiveNavAIkeywords { get; set; } = false;
        private bool IsActiveNavHeadings { get; set; } = false;
        private bool IsActiveNavContent { get; set; } = false;
        private bool IsActiveNavImages { get; set; } = false;
        private bool IsActiveNavCanonicals { get; set; } = false;
        private bool IsActiveNavPagination { get; set; } = false;
        private bool IsActiveNavDirective { get; set; } = false;
        private bool IsActiveNavHreflang { get; set; } = false;
        private bool IsActiveNavJavaScript { get; set; } = false;
        private bool IsActiveNavAMP { get; set; } = false;
        private bool IsActiveNavStructured { get; set; } = false;
        private bool IsActiveNavSitemap { get; set; } = false;
        private bool IsActiveNavRobot { get; set; } = false;
        private bool IsActiveNavSpeed { get; set; } = false;
        private bool IsActiveNavRewriteAI { get; set; } = false;
        private bool IsActiveNavCustomSearch { get; set; } = false;
        private bool IsActiveNavCustomExtraction { get; set; } = false;
        private bool IsActiveNavAnalytics { get; set; } = false;
        private bool IsActiveNavSearchConsole { get; set; } = false;
        private bool IsActiveNavIssues { get; set; } = false;
        private bool IsActiveNavSettings { get; set; } = false;
        private bool IsActiveNavCredit { get; set; } = false;
        private bool IsActiveNavShortcuts { get; set; } = false;
        private bool IsActiveSEOReport { get; set; } = false;
        private bool IsActiveNavIntegrateapi { get; set; } = false;
        private bool IsActiveNavGoogleAnalytics { get; set; } = false;
        /// <summary>
        /// While true BuildRenderTree appends the download modal; GetSeoReport and GenerateAnyway
        /// open it, the close button toggles it, and SeoReport always clears it in its finally
        /// block.
        /// </summary>
        private bool IsShowSEOReportModel = false;
        /// <summary>
        /// Set for the duration of SeoReport so the modal swaps its download button for a spinner
        /// button that has no click handler, preventing a second report run from the same modal.
        /// </summary>
        private bool Downloading = false;
        /// <summary>
        /// While true the warning modal about missing agency details is rendered; GetSeoReport
        /// opens it and the close, settings and generate-anyway handlers toggle it off.
        /// </summary>
        private bool IsShowSEOReportWarningModel = false;
        /// <summary>
        /// Localised fragment naming the missing settings fields; GetSeoReport picks it and the
        /// warning modal places it between its start and end texts.
        /// </summary>
        private string WarningModelText = string.Empty;
        /// <summary>
        /// Hooks the sidebar to the shared timer only once; doing it on every render would register
        /// Timer_Elapsed again after each refresh.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Passes Timer_Elapsed to Globals.ConnectTimer under the SideBar area, so each
                // tick of that timer leads to a sidebar re-render.
                Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.SideBar);
            }   
        }
        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, while StateHasChanged must run on
        /// the renderer's synchronization context; InvokeAsync moves the call there. Each tick
        /// re-renders so values read during rendering, such as the crawl's error count, are read
        /// again.
        /// </summary>
        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        /// <summary>
        /// Handler behind every navigating menu entry: changes the route, recomputes the active
        /// flags for the new url, adjusts page layout through InvokeService, and re-renders.
        /// </summary>
        private async Task SetActive(string url)
        {
            NavigationManager.NavigateTo(url);
            // Runs after NavigateTo with the same relative url, so the flags are derived from the
            // clicked target and not from the previous location.
            HideShow(url);
            // Both interop calls are awaited in order before the final render; an exception from
            // either stops SetActive before StateHasChanged.
            await InvokeService.RemoveClassFromElement("uLPanel", "justify-content-center");
            await InvokeService.ChangeIsCreateChartVarible();
            // Renders once more after the awaited interop calls finish, so any state changed while
            // awaiting is shown.
            StateHasChanged();
        }
        /// <summary>
        /// Derives every entry's pair of flags from one url by plain case-sensitive substring
        /// tests, each key checked independently. For "/titles" only "titles" is found, so
        /// ShowTitlesImage becomes false and IsActiveNavTitles true, and every other pair returns
        /// to its default of shown icon and inactive.
        /// </summary>
        private void HideShow(string url)
        {
            // Each block below follows the same rule: the Show flag is the negation of the match
            // and the IsActiveNav flag is the match itself, keeping the two in a pair opposite.
            ShowInternalImage = !url.Contains("internal");
            if (!ShowInternalImage)
            {
                IsActiveNavInternal = true;
            }
            else
            {
                IsActiveNavInternal = false;
            }

            ShowExternalImage = !url.Contains("external");

            if (!ShowExternalImage)
            {
                IsActiveNavExtarnal = true;
            }
            else
            {
                IsActiveNavExtarnal = false;
            }


            ShowSecurityImage = !url.Contains("security");

            if (!ShowSecurityImage)
            {
                IsActiveNavSecurity = true;
            }
            else
            {
                IsActiveNavSecurity = false;
            }


            ShowResponsecodeImage = !url.Contains("responsecode");

            if (!ShowResponsecodeImage)
            {
                IsActiveNavResponsecode = true;
            }
            else
            {
                IsActiveNavResponsecode = false;
            }

            // The key is the bare text "url", so this entry is active for the "/url" route built
            // in BuildRenderTree; the other routes listed there do not contain that text.
            ShowUrlImage = !url.Contains("url");
            if (!ShowUrlImage)
            {
                IsActiveNavUrl = true;
            }
            else
            {
                IsActiveNavUrl = false;
            }

            ShowTitlesImage = !url.Contains("titles");
            if (!ShowTitlesImage)
            {
                IsActiveNavTitles = true;
            }
            else
            {
                IsActiveNavTitles = false;
            }

            ShowMetaDescriptionImage = !url.Contains("metadescription");
            if (!ShowMetaDescriptionImage)
            {
                IsActiveNavMetadescription = true;
            }
            else
            {
                IsActiveNavMetadescription = false;
            }

            ShowMetaKeywordsImage = !url.Contains("metakeywords");
            if (!ShowMetaKeywordsImage)
            {
                IsActiveNavMetakeywords = true;
            }
            else
            {
                IsActiveNavMetakeywords = false;
            }

            ShowAIKeywordsImage = !url.Contains("aikeywords");
            if (!ShowAIKeywordsImage)
            {
                IsActiveNavAIkeywords = true;
            }
            else
            {
                IsActiveNavAIkeywords = false;
            }

            ShowHeadingsImage = !url.Contains("headings");
            if (!ShowHeadingsImage)
            {
                IsActiveNavHeadings = true;
            }
            else
            {
                IsActiveNavHeadings = false;
            }

            ShowContentImage = !url.Contains("content");
            if (!ShowContentImage)
            {
                IsActiveNavContent = true;
            }
            else
            {
                IsActiveNavContent = false;
            }

            ShowImagesImage = !url.Contains("images");
            if (!ShowImagesImage)
            {
                IsActiveNavImages = true;
            }
            else
            {
                IsActiveNavImages = false;
            }
            ShowCanonicalsImage = !url.Contains("canonicals");
            if (!ShowCanonicalsImage)
            {
                IsActiveNavCanonicals = true;
            }
            else
            {
                IsActiveNavCanonicals = false;
            }

            ShowPaginationImage = !url.Contains("pagination");
            if (!ShowPaginationImage)
            {
                IsActiveNavPagination = true;
            }
            else
            {
                IsActiveNavPagination = false;
            }

            ShowDirectiveImage = !url.Contains("directive");
            if (!ShowDirectiveImage)
            {
                IsActiveNavDirective = true;
            }
            else
            {
                IsActiveNavDirective = false;
            }

            ShowHreflangImage = !url.Contains("hreflang");
            if (!ShowHreflangImage)
            {
                IsActiveNavHreflang = true;
            }
            else
            {
                IsActiveNavHreflang = false;
            }

            ShowJavascriptImage = !url.Contains("javascript");
            if (!ShowJavascriptImage)
            {
                IsActiveNavJavaScript = true;
            }
            else
            {
                IsActiveNavJavaScript = false;
            }

            // The "/amp" route contains "amp", turning this entry active and all non-matching
            // entries inactive in the same pass.
            ShowAMPImage = !url.Contains("amp");
            if (!ShowAMPImage)
            {
                IsActiveNavAMP = true;
            }
            else
            {
                IsActiveNavAMP = false;
            }

            ShowStructuredDataImage = !url.Contains("structureddata");
            if (!ShowStructuredDataImage)
            {
                IsActiveNavStructured = true;
            }
            else
            {
                IsActiveNavStructured = false;
            }

            ShowSiteMapImage = !url.Contains("sitemap");
            if (!ShowSiteMapImage)
            {
                IsActiveNavSitemap = true;
            }
            else
            {
                IsActiveNavSitemap = false;
            }

            ShowRobotImage = !url.Contains("robot");
            if (!ShowRobotImage)
            {
                IsActiveNavRobot = true;
            }
            else
            {
                IsActiveNavRobot = false;
            }

            ShowSpeedImage = !url.Contains("speed");
            if (!ShowSpeedImage)
            {
                IsActiveNavSpeed = true;
            }
            else
            {
                IsActiveNavSpeed = false;
            }

            ShowRewriteAIImage = !url.Contains("rewritewithai");
            if (!ShowRewriteAIImage)
            {
                IsActiveNavRewriteAI = true;
            }
            else
            {
                IsActiveNavRewriteAI = false;
            }
            ShowCustomSearchImage = !url.Contains("customsearch");
            if (!ShowCustomSearchImage)
            {
                IsActiveNavCustomSearch = true;
            }
            else
            {
                IsActiveNavCustomSearch = false;
            }


            ShowCustomExtractionImage = !url.Contains("customextraction");
            if (!ShowCustomExtractionImage)
            {
                IsActiveNavCustomExtraction = true;
            }
            else
            {
                IsActiveNavCustomExtraction = false;
            }

            ShowAnalyticsImage = !url.Contains("analytics");
            if (!ShowAnalyticsImage)
            {
                IsActiveNavAnalytics = true;
            }
            else
            {
                IsActiveNavAnalytics = false;
            }

            ShowSearchConsoleImage = !url.Contains("searchconsole");
            if (!ShowSearchConsoleImage)
            {
                IsActiveNavSearchConsole = true;
            }
            else
            {
                IsActiveNavSearchConsole = false;
            }


            // The issues entry is matched by "issues", which is the "/issues" route used by the
            // inline issues item in BuildRenderTree.
            ShowIssuesImage = !url.Contains("issues");
            if (!ShowIssuesImage)
            {
                IsActiveNavIssues = true;
            }
            else
            {
                IsActiveNavIssues = false;
            }

            // The count badge uses the same key as the issues icon, so on the issues page the
            // badge also switches to its active image and darker digit colour.
            ShowIssuesCountIcon = !url.Contains("issues");
            if (!ShowIssuesCountIcon)
            {
                IsActiveNavIssues = true;
            }
            else
            {
                IsActiveNavIssues = false;
            }

            ShowSettingsImage = !url.Contains("settings");
            if (!ShowSettingsImage)
            {
                IsActiveNavSettings = true;
            }
            else
            {
                IsActiveNavSettings = false;
            }

            ShowCreditImage = !url.Contains("credit");
            if (!ShowCreditImage)
            {
                IsActiveNavCredit = true;
            }
            else
            {
                IsActiveNavCredit = false;
            }

            ShowApiIntegrationImage = !url.Contains("apiintegration");
            if (!ShowApiIntegrationImage)
            {
                IsActiveNavIntegrateapi = true;
            }
            else
            {
                IsActiveNavIntegrateapi = false;
            }
            // The key contains an underscore, so it matches only urls spelled with
            // "google_analytics".
            ShowGoogleAnalyticsImage = !url.Contains("google_analytics");
            if (!ShowGoogleAnalyticsImage)
            {
                IsActiveNavGoogleAnalytics = true;
            }
            else
            {
                IsActiveNavGoogleAnalytics = false;
            }
            // Requests a render right after the flags change, before SetActive awaits its interop
            // calls, so highlighting updates without waiting for them.
            StateHasChanged();
        }
        /// <summary>
        /// Entry point of the report flow, bound to the seoreport menu item; it does not navigate,
        /// so the highlighted entry stays as it was. With a crawl present it either opens the
        /// warning modal with a message for the most specific missing-settings case, or opens the
        /// download modal directly.
        /// </summary>
        public async Task GetSeoReport()
        {
            // Without a Spider instance there is no crawl data to report on, so the user gets a
            // danger toast and no modal opens.
            if (Controller.Spider is not null)
            {
                // The checks run from most to fewest missing fields and the first match wins. A
                // logo equal to "Images/icon-logo.png" counts as missing, so with name, email and
                // agency blank and that logo, the first message is chosen; with a custom logo
                // instead, the second branch is chosen.
                if (Globals.CrawlSettings.Name == "" && Globals.CrawlSettings.Email == "" && (Globals.CrawlSettings.AgencyName == "" && (Globals.CrawlSettings.LogoUrl == "" || Globals.CrawlSettings.LogoUrl == "Images/icon-logo.png")))
                {
                    WarningModelText = Term("seo-report.name-email-agency-logo") ?? "";
                    IsShowSEOReportWarningModel = true;
                }
                else if (Globals.CrawlSettings.Name == "" && Globals.CrawlSettings.Email == "" && Globals.CrawlSettings.AgencyName == "")
                {
                    WarningModelText = Term("seo-report.name-email-agency") ?? "";
                    IsShowSEOReportWarningModel = true;
                }
                else if (Globals.CrawlSettings.Name == "" && Globals.CrawlSettings.Email == "")
                {
                    WarningModelText = Term("seo-report.name-email") ?? "";
                    IsShowSEOReportWarningModel = true;
                }
                else if (Globals.CrawlSettings.Name == "")
                {
                    WarningModelText = Term("seo-report.name") ?? "";
                    IsShowSEOReportWarningModel = true;
                }
                else
                {
                    // All warning checks passed; only the download modal opens and SeoReport runs
                    // when its button is clicked.
                    IsShowSEOReportModel = true;
                }
            }
            else
            {
                // Term may yield null, so each argument falls back to an empty string before
                // reaching the toast.
                await InvokeService.ToastAlert(Term("seo-report.alert-crwlnotstart") ?? "", Term("seo-report.alert-crwlnotstartmsg") ?? "", "danger");
            }
        }
        /// <summary>
        /// Handler of the warning modal's secondary button: closes the warning by toggling it and
        /// opens the download modal, letting the report proceed with blank agency details.
        /// </summary>
        public void GenerateAnyway()
        {
            IsShowSEOReportWarningModel = !IsShowSEOReportWarningModel;
            IsShowSEOReportModel = true;
        }
        /// <summary>
        /// Builds and saves the report. The free product code only raises the upgrade popup.
        /// Otherwise it takes a screenshot data URI, prepares issue and report data on
        /// Controller.Spider, loads the embedded template, fills its placeholders and hands the
        /// text to DownloadFolderAsync. Any exception becomes a toast, and the finally block always
        /// ends the spinner and closes the modal.
        /// </summary>
        public async Task SeoReport()
        {
            // Product codes are compared against the lower-cased enum name, so Globals.ProdCode
            // must be stored in lower case for this check to match.
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                Globals.IsUpgradedPopupFree = true;
                return;
            }
            try
            {
                // Set before the first await so the render that happens when the handler yields
                // shows the spinner button.
                Downloading = true;
                var websiteScreenshot = await ScreenShotMac();
                // Both data preparation calls run before ReplaceHeaderDetails, which reads counts,
                // degrees and rows from Controller.Spider.Issues and Controller.Spider.SEOReport.
                Controller.Spider.Issues.GetAllSectionData();
                await Controller.Spider.SEOReport.GetSEOReportData();
                var htmlContent = ReadHtmlTemplate();
                // A null template means the embedded resource was not found; the user gets a
                // generic error toast and no archive is written.
                if (htmlContent is not null)
                {
                    var htmlReplaceContent = ReplaceHeaderDetails(websiteScreenshot, htmlContent);
                    // The archive is named SEOReport.zip and holds the filled template as
                    // report.html inside a SEOReport folder.
                    await DownloadFolderAsync("SEOReport.zip", "report.html", htmlReplaceContent);
                }
                else
                {
                    await InvokeService.ToastAlert(Term("seo-report.something-wents-wrong") ?? "", Term("seo-report.something-wents-wrong-msg") ?? "", "danger");
                }

            }
            catch (Exception ex)
            {
                // The exception message is shown as the toast body, so errors from screenshot,
                // data preparation or templating reach the user instead of being swallowed.
                await InvokeService.ToastAlert(Term("seo-report.something-wents-wrong") ?? "", ex.Message!, "danger");
            }
            finally
            {
                // Runs on success, failure and the null-template path alike, so the modal never
                // stays open with a spinner.
                Downloading = false;
                IsShowSEOReportModel = false;
            }

        }

        /// <summary>
        /// Writes a zip to a temporary file, reads it back as bytes, offers it to the user through
        /// the file saver and, on a successful save, also passes the bytes to
        /// InvokeService.DownloadFile. Errors become a toast; the temporary file is deleted in
        /// every case.
        /// </summary>
        public async Task DownloadFolderAsync(string zipFileName, string htmlContentFileName, string htmlContent)
        {
            // Using a fixed name under the app data temp path means a leftover from an earlier run
            // is found and removed first.
            var tempZipPath = Path.Combine(Globals.GetAppDataTempPath(), zipFileName);
            try
            {
                if (File.Exists(tempZipPath))
                {
                    File.Delete(tempZipPath);
                }

                // FileMode.Create truncates or creates the file, and ZipArchiveMode.Create allows
                // writing entries one after another without seeking back.
                using (var zipStream = new FileStream(tempZipPath, FileMode.Create))
                {
                    using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                    {
                        // Adds an explicit folder entry so the archive lists SEOReport/ even
                        // before any file in it.
                        archive.CreateEntry("SEOReport/");
                        var htmlEntry = archive.CreateEntry("SEOReport/" + htmlContentFileName);
                        // The writer is disposed right after writing, which closes the entry
                        // stream; ZipArchive in Create mode needs an entry closed before the next
                        // one is created.
                        using (var writer = new StreamWriter(htmlEntry.Open()))
                        {
                            writer.Write(htmlContent);
                        }

                        // Assets travel as embedded resources, so the report files come from the
                        // app binary rather than the file system.
                        var assembly = Assembly.GetExecutingAssembly(); // Get the current assembly
                        var allResources = assembly.GetManifestResourceNames();

                        // Manifest resource names use dots in place of folder separators, so this
                        // prefix selects everything embedded under SEOReportFiles/assets.
                        string folderName = "Tarantula_MAUI.SEOReportFiles.assets.";
                        var resourcesInFolder = allResources.Where(name => name.StartsWith(folderName));

                        foreach (var resource in resourcesInFolder)
                        {
                            // Strips the prefix to form the file name, e.g.
                            // "Tarantula_MAUI.SEOReportFiles.assets.logo.png" becomes
                            // "SEOReport/assets/logo.png"; any dots after the prefix stay in the
                            // name.
                            var entryName = resource.Substring(folderName.Length);
                            var entry = archive.CreateEntry("SEOReport/assets/" + entryName);
                            using (var resourceStream = assembly.GetManifestResourceStream(resource))
                            {
                                // A null stream leaves the entry created but empty, so the archive
                                // still lists that file name.
                                if (resourceStream != null)
                                {
                                    using (var entryStream = entry.Open())
                                    {
                                        resourceStream.CopyTo(entryStream);
                                    }
                                }
                            }
                        }
                    }
                }
                // Read only after both using blocks have ended, because disposing the ZipArchive
                // writes the central directory; bytes read earlier would not form a complete
                // archive.
                byte[] zipBytes = File.ReadAllBytes(tempZipPath);
                using (MemoryStream zipStream = new MemoryStream(zipBytes))
                {
                    // SaveAsync lets the user pick the destination; a cancelled or failed save
                    // yields IsSuccessful false, and then DownloadFile is skipped.
                    var result = await FileSave.SaveAsync(zipFileName, zipStream);
                    if (result.IsSuccessful)
                    {
                        // The same bytes that were just saved are passed along with the archive
                        // name, so nothing is read from disk again.
                        await InvokeService.DownloadFile(zipFileName, zipBytes);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers file, zip, resource and save errors with the same toast that SeoReport
                // uses.
                await InvokeService.ToastAlert(Term("seo-report.something-wents-wrong") ?? "", ex.Message!, "danger");

            }
            finally
            {
                // File.Delete does not throw for a missing file, so this cleanup is harmless when
                // creating the file failed before it existed.
                File.Delete(tempZipPath);
            }
        }

        /// <summary>
        /// Loads the report template embedded as SEOReportFiles/report.html and returns its whole
        /// text, or null when the resource is absent.
        /// </summary>
        public string? ReadHtmlTemplate()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "Tarantula_MAUI.SEOReportFiles.report.html";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            // Reached only when the resource stream is null; SeoReport treats this as a failure
            // and shows a toast.
            return null;
        }

        /// <summary>
        /// First of two template passes: swaps data placeholders for values from agency settings,
        /// the crawl start url and the spider's issue and report objects, then hands the result to
        /// ReplaceBelroliaJson for the localised labels.
        /// </summary>
        public string ReplaceHeaderDetails(string siteScreenShot, string template)
        {
            // Each Replace rewrites every occurrence of its placeholder. Free-text settings and
            // urls are HTML-encoded, while the screenshot, the yes/no strings, the row markup and
            // the icon values are inserted as they are. Totals are computed here: with IssueCount
            // 3, WarningCount 5 and OppCount 2, {{NumberOfIssueD}} becomes 10, and
            // {{WarningDegree}} is the warning degree plus the issue degree.
            var result = template
                  .Replace("{{AgencyLogoD}}", WebUtility.HtmlEncode(Globals.CrawlSettings.LogoUrl ?? ""))
                  .Replace("{{AgencyNameD}}", WebUtility.HtmlEncode(Globals.CrawlSettings.AgencyName ?? ""))
                  .Replace("{{AgencyEmailD}}", WebUtility.HtmlEncode(Globals.CrawlSettings.Email ?? ""))
                  .Replace("{{SiteScreenshotD}}", siteScreenShot ?? "")
                  .Replace("{{WebsiteLinkD}}", WebUtility.HtmlEncode(Controller.Spider.StartUrl.Url ?? ""))
                  .Replace("{{WebsiteUrlD}}", WebUtility.HtmlEncode(Controller.Spider.StartUrl.UrlWithoutAnchor ?? ""))
                  .Replace("{{WebsiteTitleD}}", WebUtility.HtmlEncode(Controller.Spider.SEOReport.Title ?? ""))
                  .Replace("{{ErrorDegree}}", $"{Controller.Spider.Issues.GetIssueDegree()}")
                  .Replace("{{WarningDegree}}", $"{Controller.Spider.Issues.GetWarningDegree() + Controller.Spider.Issues.GetIssueDegree()}")
                  .Replace("{{OpportunityDegree}}", $"{Controller.Spider.Issues.GetOppDegree()}")
                  .Replace("{{NumberOfIssueD}}", $"{Controller.Spider.Issues.IssueCount + Controller.Spider.Issues.OppCount + Controller.Spider.Issues.WarningCount}")
                  .Replace("{{NumberOdErrorD}}", $"{Controller.Spider.Issues.IssueCount}")
                  .Replace("{{NumberOfWarningD}}", $"{Controller.Spider.Issues.WarningCount}")
                  .Replace("{{NumberOfOppD}}", $"{Controller.Spider.Issues.OppCount}")
                  .Replace("{{NumberOf4XXStatusCodeD}}", $"{Controller.Spider.SEOReport.NumberOf4XXStatusCodeLinks}")
                  .Replace("{{NumberOf5XXStatusCodeD}}", $"{Controller.Spider.SEOReport.NumberOf5XXStatusCodeLinks}")
                  .Replace("{{Is404SetUpD}}", Controller.Spider.SEOReport.Is404SetUp ?? "")
                  .Replace("{{IsRobotD}}", Controller.Spider.SEOReport.IsRobot ?? "")
                  .Replace("{{ISSitemapD}}", Controller.Spider.SEOReport.IsSitemap ?? "")
                  .Replace("{{NumberOfResourceRestrictedFromIndexingD}}", $"{Controller.Spider.SEOReport.NumberOfResourceRestrictedFromIndexing}")
                  .Replace("{{Iswww&NonwwwD}}", Controller.Spider.SEOReport.IswwwNonwww ?? "")
                  .Replace("{{IsHttp&HttpsBothD}}", Controller.Spider.SEOReport.IsHttps ?? "")
                  .Replace("{{NumberOfPageWith302D}}", $"{Controller.Spider.SEOReport.NumberOfPageWith302}")
                  .Replace("{{NumberOfPageWith301D}}", $"{Controller.Spider.SEOReport.NumberOfPageWith301}")
                  .Replace("{{NumberOfPageWithMetaRefreshD}}", $"{Controller.Spider.SEOReport.NumberOfPageWithMetaRefresh}")
                  .Replace("{{NumberOfPageWithRelCanonicalD}}", $"{Controller.Spider.SEOReport.NumberOfPageWithRelCanonical}")
                  .Replace("{{NumberOf4xxPageD}}", $"{Controller.Spider.SEOReport.NumberOf4xxPage}")
                  .Replace("{{Resource4xxDataRow}}", Controller.Spider.SEOReport.Resource4xxDataRow ?? "")
                  .Replace("{{BrokenLinksD}}", $"{Controller.Spider.SEOReport.BrokenLinksD}")
                  .Replace("{{PagesWithExcessiveNumberOfLinksD}}", $"{Controller.Spider.SEOReport.PagesWithExcessiveNumberOfLinks}")
                  .Replace("{{DofollowExternalLinksD}}", $"{Controller.Spider.SEOReport.DofollowExternalLinks}")
                  .Replace("{{MobileFriendlyD}}", Controller.Spider.SEOReport.IsMobileFriendly ?? "")
                  .Replace("{{PagesWithMultipleCanonicalURLsD}}", $"{Controller.Spider.SEOReport.PagesWithMultipleCanonicalURLs}")
                  .Replace("{{TooBigPagesD}}", $"{Controller.Spider.SEOReport.TooBigPages}")
                  .Replace("{{DynamicURLsD}}", $"{Controller.Spider.SEOReport.DynamicURLs}")
                  .Replace("{{TooLongURLsD}}", $"{Controller.Spider.SEOReport.TooLongURLs}")
                  .Replace("{{BrokenImagesD}}", $"{Controller.Spider.SEOReport.BrokenImages}")
                  .Replace("{{EmptyTitleTagsD}}", $"{Controller.Spider.SEOReport.EmptyTitleTags}")
                  .Replace("{{DuplicateTitlesD}}", $"{Controller.Spider.SEOReport.DuplicateTitles}")
                  .Replace("{{TooLongTitlesD}}", $"{Controller.Spider.SEOReport.TooLongTitles}")
                  .Replace("{{EmptyMetaDescriptionD}}", $"{Controller.Spider.SEOReport.EmptyMetaDescription}")
                  .Replace("{{DuplicateMetaDescriptionsD}}", $"{Controller.Spider.SEOReport.DuplicateMetaDescriptions}")
                  .Replace("{{TooLongMetaDescriptionD}}", $"{Controller.Spider.SEOReport.TooLongMetaDescription}")
                  .Replace("{{AboutPageCanonicalD}}", $"{Controller.Spider.SEOReport.PagesCanonicalRow}")
                  .Replace("{{PagesWithW3CHTMLErrorsAndWarningsD}}", $"{Controller.Spider.SEOReport.PagesWithW3CHTMLErrorsAndWarnings}")
                  .Replace("{{PagesWithFramesD}}", $"{Controller.Spider.SEOReport.PagesWithFrames}")
                  .Replace("{{EmptyAltTextD}}", $"{Controller.Spider.SEOReport.EmptyAltText}")
                  .Replace("{{IsSiteHasIssueOfHTTPsD}}", $"{Controller.Spider.SEOReport.IsSiteHasIssueOfHTTPs()}")
                  .Replace("{{PagesWithW3CHTMLErrorsAndWarningsRowD}}", $"{Controller.Spider.SEOReport.PagesWithW3CHTMLErrorsAndWarningsRow}")
                  .Replace("{{PagesWithW3CCSSErrorsAndWarningsD}}", $"{Controller.Spider.SEOReport.PagesWithW3CCSSErrorsAndWarnings}")
                  .Replace("{{PagesWithW3CCSSErrorsAndWarningsRowD}}", $"{Controller.Spider.SEOReport.PagesWithW3CCSSErrorsAndWarningsRow}")
                  .Replace("{{NumberOfBrokenLinksLinksD}}", $"{Controller.Spider.SEOReport.BrokenLinksD}")
                  .Replace("{{NumberOfPagesWithExcessiveNumberOfLinksD}}", $"{Controller.Spider.SEOReport.PagesWithExcessiveNumberOfLinks}")
                  .Replace("{{NumberOfDofollowExternalLinksD}}", $"{Controller.Spider.SEOReport.DofollowExternalLinks}")
                  .Replace("{{DofollowExternalLinksRow}}", $"{Controller.Spider.SEOReport.DofollowExternalLinksRow}")
                  .Replace("{{BrokenLinksRow}}", $"{Controller.Spider.SEOReport.BrokenLinksRow}")
                  .Replace("{{ExcessiveNumberOfLinksRowD}}", $"{Controller.Spider.SEOReport.PageWithExcessLinksRow}")
                  .Replace("{{NumberOfPagesWithMultipleCanonicalURLsD}}", $"{Controller.Spider.SEOReport.PagesWithMultipleCanonicalURLs}")
                  .Replace("{{TooLongTitlesRowD}}", $"{Controller.Spider.SEOReport.TooLongTitlesRow}")
                  .Replace("{{NumberOf4XXStatusCodeLinksIcons}}", $"{Controller.Spider.SEOReport.NumberOf4XXStatusCodeLinksIcons}")
                  .Replace("{{NumberOf5XXStatusCodeLinksIcons}}", $"{Controller.Spider.SEOReport.NumberOf5XXStatusCodeLinksIcons}")
                  .Replace("{{Is404SetUpIcon}}", $"{Controller.Spider.SEOReport.Is404SetUpIcon}")
                  .Replace("{{IsRobotIcon}}", $"{Controller.Spider.SEOReport.IsRobotIcon}")
                  .Replace("{{IsSitemapIcon}}", $"{Controller.Spider.SEOReport.IsSitemapIcon}")
                  .Replace("{{NumberOfResourceRestrictedFromIndexingIcon}}", $"{Controller.Spider.SEOReport.NumberOfResourceRestrictedFromIndexingIcon}")
                  .Replace("{{IswwwNonwwwIcon}}", $"{Controller.Spider.SEOReport.IswwwNonwwwIcon}")
                  .Replace("{{IsHttpsIcon}}", $"{Controller.Spider.SEOReport.IsHttpsIcon}")
                  .Replace("{{NumberOfPageWith303Icon}}", $"{Controller.Spider.SEOReport.NumberOfPageWith303Icon}")
                  .Replace("{{NumberOfPageWith301Icon}}", $"{Controller.Spider.SEOReport.NumberOfPageWith301Icon}")
                  .Replace("{{NumberOfPageWithMetaRefreshIcon}}", $"{Controller.Spider.SEOReport.NumberOfPageWithMetaRefreshIcon}")
                  .Replace("{{BrokenLinksDIcon}}", $"{Controller.Spider.SEOReport.BrokenLinksDIcon}")
                  .Replace("{{PagesWithExcessiveNumberOfLinksIcon}}", $"{Controller.Spider.SEOReport.PagesWithExcessiveNumberOfLinksIcon}")
                  .Replace("{{DofollowExternalLinksIcon}}", $"{Controller.Spider.SEOReport.DofollowExternalLinksIcon}")
                  .Replace("{{IsMobileFriendlyIcon}}", $"{Controller.Spider.SEOReport.IsMobileFriendlyIcon}")
                  .Replace("{{PagesWithMultipleCanonicalURLsIcon}}", $"{Controller.Spider.SEOReport.PagesWithMultipleCanonicalURLsIcon}")
                  .Replace("{{PagesWithFramesIcon}}", $"{Controller.Spider.SEOReport.PagesWithFramesIcon}")
                  .Replace("{{PagesWithW3CHTMLErrorsAndWarningsIcon}}", $"{Controller.Spider.SEOReport.PagesWithW3CHTMLErrorsAndWarningsIcon}")
                  .Replace("{{PagesWithW3CCSSErrorsAndWarningsIcon}}", $"{Controller.Spider.SEOReport.PagesWithW3CCSSErrorsAndWarningsIcon}")
                  .Replace("{{TooBigPagesIcon}}", $"{Controller.Spider.SEOReport.TooBigPagesIcon}")
                  .Replace("{{DynamicURLsIcon}}", $"{Controller.Spider.SEOReport.DynamicURLsIcon}")
                  .Replace("{{TooLongURLsIcon}}", $"{Controller.Spider.SEOReport.TooLongURLsIcon}")
                  .Replace("{{BrokenImagesIcon}}", $"{Controller.Spider.SEOReport.BrokenImagesIcon}")
                  .Replace("{{EmptyAltTextIcon}}", $"{Controller.Spider.SEOReport.EmptyAltTextIcon}")
                  .Replace("{{EmptyTitleTagsIcon}}", $"{Controller.Spider.SEOReport.EmptyTitleTagsIcon}")
                  .Replace("{{DuplicateTitlesIcon}}", $"{Controller.Spider.SEOReport.DuplicateTitlesIcon}")
                  .Replace("{{TooLongTitlesIcon}}", $"{Controller.Spider.SEOReport.TooLongTitlesIcon}")
                  .Replace("{{EmptyMetaDescriptionIcon}}", $"{Controller.Spider.SEOReport.EmptyMetaDescriptionIcon}")
                  .Replace("{{DuplicateMetaDescriptionsIcon}}", $"{Controller.Spider.SEOReport.DuplicateMetaDescriptionsIcon}")
                  .Replace("{{TooLongMetaDescriptionIcon}}", $"{Controller.Spider.SEOReport.TooLongMetaDescriptionIcon}")
                  .Replace("{{NumberOfPageWithRelCanonicalIcon}}", $"{Controller.Spider.SEOReport.NumberOfPageWithRelCanonicalIcon}")
                  .Replace("{{PagesWithExcessiveNumberOfLinksDIcon}}", $"{Controller.Spider.SEOReport.PagesWithExcessiveNumberOfLinksIcon}")
                  .Replace("{{NumberOfPageWithRelCanonicalIcon}}", $"{Controller.Spider.SEOReport.NumberOfPageWithRelCanonicalIcon}")
                  ;

            // Labels are filled after the data, and each placeholder name includes its braces, so
            // data keys such as {{BrokenLinksD}} do not collide with label keys such as
            // {{BrokenLinks}}.
            result = ReplaceBelroliaJson(result);
            return result;
        }

        /// <summary>
        /// Second template pass: replaces label placeholders with localised texts from Term. If a
        /// Term lookup yields null, string.Replace treats the replacement as empty and the
        /// placeholder is removed.
        /// </summary>
        public string ReplaceBelroliaJson(string html)
        {
            // Because Replace changes all occurrences at once, a placeholder appearing several
            // times in the template is fully handled by its first call here.
            var result = html
                  .Replace("{{Title}}", Term("seoreport.title")!)
                  .Replace("{{SEOAuditBy}}", Term("seoreport.seoauditby")!)
                  .Replace("{{Email}}", Term("seoreport.email")!)
                  .Replace("{{IssuesFound}}", Term("seoreport.issuefound")!)
                  .Replace("{{Error}}", Term("seoreport.error")!)
                  .Replace("{{Warnings}}", Term("seoreport.warnings")!)
                  .Replace("{{Opportunity}}", Term("seoreport.opp")!)
                  .Replace("{{WebisteAuditSummary}}", Term("seoreport.webauditsummery")!)
                  .Replace("{{IndexingAndCrawlability}}", Term("seoreport.indexabilityandcrawlability")!)
                  .Replace("{{ResourcesWith4xxStatusCode}}", Term("seoreport.resourceswith4xxstatuscode")!)
                  .Replace("{{ResourcesWith5xxStatusCode}}", Term("seoreport.ResourcesWith5xxStatusCode")!)
                  .Replace("{{404PageSetUpCorrectly}}", Term("seoreport.404PageSetUpCorrectly")!)
                  .Replace("{{RobotsFile}}", Term("seoreport.RobotsFile")!)
                  .Replace("{{SitemapFile}}", Term("seoreport.SitemapFile")!)
                  .Replace("{{ResourcesRestrictedFromIndexing}}", Term("seoreport.ResourcesRestrictedFromIndexing")!)
                  .Replace("{{Redirects}}", Term("seoreport.Redirects")!)
                  .Replace("{{IswwwAndNonwwwVersions}}", Term("seoreport.IswwwAndNonwwwVersions")!)
                  .Replace("{{IssuesWithHTTPSSiteVersions}}", Term("seoreport.IssuesWithHTTPSSiteVersions")!)
                  .Replace("{{PagesWith302Redirect}}", Term("seoreport.PagesWith302Redirect")!)
                  .Replace("{{PagesWith301Redirect}}", Term("seoreport.PagesWith301Redirect")!)
                  .Replace("{{PagesWithMetaRefresh}}", Term("seoreport.PagesWithMetaRefresh")!)
                  .Replace("{{PagesWithRelCanonical}}", Term("seoreport.PagesWithRelCanonical")!)
                  .Replace("{{Links}}", Term("seoreport.Links")!)
                  .Replace("{{BrokenLinks}}", Term("seoreport.BrokenLinks")!)
                  .Replace("{{PagesWithExcessiveNumberOfLinks}}", Term("seoreport.PagesWithExcessiveNumberOfLinks")!)
                  .Replace("{{DofollowExternalLinks}}", Term("seoreport.DofollowExternalLinks")!)
                  .Replace("{{EncodingAndTechnicalFactors}}", Term("seoreport.EncodingAndTechnicalFactors")!)
                  .Replace("{{MobileFriendly}}", Term("seoreport.MobileFriendly")!)
                  .Replace("{{PagesWithMultipleCanonicalURLs}}", Term("seoreport.PagesWithMultipleCanonicalURLs")!)
                  .Replace("{{AboutRelCanonicalPara}}", Term("seoreport.AboutRelCanonicalPara")!)
                  .Replace("{{PagesWithFrames}}", Term("seoreport.PagesWithFrames")!)
                  .Replace("{{PagesWithW3CHTMLErrorsAndWarnings}}", Term("seoreport.PagesWithW3CHTMLErrorsAndWarnings")!)
                  .Replace("{{PagesWithW3CCSSErrorsAndWarnings}}", Term("seoreport.PagesWithW3CCSSErrorsAndWarnings")!)
                  .Replace("{{TooBigPages}}", Term("seoreport.TooBigPages")!)
                  .Replace("{{URLs}}", Term("seoreport.URLs")!)
                  .Replace("{{DynamicURLs}}", Term("seoreport.DynamicURLs")!)
                  .Replace("{{TooLongURLs}}", Term("seoreport.TooLongURLs")!)
                  .Replace("{{Images}}", Term("seoreport.Images")!)
                  .Replace("{{BrokenImages}}", Term("seoreport.BrokenImages")!)
                  .Replace("{{EmptyAltText}}", Term("seoreport.EmptyAltText")!)
                  .Replace("{{OnPage}}", Term("seoreport.ImagesWithoutTitle")!)
                  .Replace("{{EmptyTitleTags}}", Term("seoreport.EmptyTitleTags")!)
                  .Replace("{{DuplicateTitles}}", Term("seoreport.DuplicateTitles")!)
                  .Replace("{{TooLongTitles}}", Term("seoreport.TooLongTitles")!)
                  .Replace("{{EmptyMetaDescription}}", Term("seoreport.EmptyMetaDescriptions")!)
                  .Replace("{{DuplicateMetaDescriptions}}", Term("seoreport.DuplicateMetaDescriptions")!)
                  .Replace("{{TooLongMetaDescription}}", Term("seoreport.TooLongMetaDescriptions")!)
                  .Replace("{{WebisteAuditDetail}}", Term("seoreport.WebisteAuditDetail")!)
                  .Replace("{{ResourcesWith4xxStatusCode}}", Term("seoreport.ResourcesWith4xxStatusCode")!)
                  .Replace("{{pages}}", Term("seoreport.pages")!)
                  .Replace("{{SomeOfYourResourcesReturn4xxStatusCodes}}", Term("seoreport.SomeOfYourResourcesReturn4xxStatusCodes")!)
                  .Replace("{{ResourceURL}}", Term("seoreport.ResourceURL")!)
                  .Replace("{{HTTPStatusCode}}", Term("seoreport.HTTPStatusCode")!)
                  .Replace("{{FoundOnPages}}", Term("seoreport.FoundOnPages")!)
                  .Replace("{{AboutThisSEOFactor}}", Term("seoreport.AboutThisSEOFactor")!)
                  .Replace("{{AboutResourcesPara}}", Term("seoreport.AboutResourcesPara")!)
                  .Replace("{{IssuesWithHTTPSSiteVersions}}", Term("seoreport.IssuesWithHTTPSSiteVersions")!)
                  .Replace("{{YourSSLcertificateLine}}", Term("seoreport.YourSSLcertificateLine")!)
                  .Replace("{{AboutHTTPSPara1}}", Term("seoreport.AboutHTTPSPara1")!)
                  .Replace("{{AboutHTTPSPara2}}", Term("seoreport.AboutHTTPSPara2")!)
                  .Replace("{{AboutHTTPSPara3}}", Term("seoreport.AboutHTTPSPara3")!)
                  .Replace("{{PagesWithRelCanonical}}", Term("seoreport.PagesWithRelCanonical")!)
                  .Replace("{{pages}}", Term("seoreport.pages")!)
                  .Replace("{{ThereArePagesWithCanonicalLine}}", Term("seoreport.ThereArePagesWithCanonicalLine")!)
                  .Replace("{{Page}}", Term("seoreport.Page")!)
                  .Replace("{{CanonicalURL}}", Term("seoreport.CanonicalURL")!)
                  .Replace("{{AboutDoFollow1}}", Term("seoreport.AboutDoFollow1")!)
                  .Replace("{{AboutDoFollow2}}", Term("seoreport.AboutDoFollow2")!)
                  .Replace("{{PagesWithW3CHTMLErrorsAndWarnings}}", Term("seoreport.PagesWithW3CHTMLErrorsAndWarnings")!)
                  .Replace("{{pages}}", Term("seoreport.pages")!)
                  .Replace("{{SomePagesOnYourSiteHaveErrorsInHTMLMarkupLine}}", Term("seoreport.SomePagesOnYourSiteHaveErrorsInHTMLMarkupLine")!)
                  .Replace("{{SearchEngineSpidersFindItEasierPara}}", Term("seoreport.SearchEngineSpidersFindItEasierPara")!)
                  .Replace("{{Page}}", Term("seoreport.Page")!)
                  .Replace("{{HTMLErrorsAndWarnings}}", Term("seoreport.HTMLErrorsAndWarnings")!)
                  .Replace("{{errors}}", Term("seoreport.errors")!)
                  .Replace("{{warnings}}", Term("seoreport.warnings")!)
                  .Replace("{{AboutThisSEOFactor}}", Term("seoreport.AboutThisSEOFactor")!)
                  .Replace("{{TheValidationIsUsuallyPerformedByTheW3CPara}}", Term("seoreport.TheValidationIsUsuallyPerformedByTheW3CPara")!)
                  .Replace("{{DofollowExternalLinks}}", Term("seoreport.DofollowExternalLinks")!)
                  .Replace("{{links}}", Term("seoreport.links")!)
                  .Replace("{{ThereAreDofollowLinksLine}}", Term("seoreport.ThereAreDofollowLinksLine")!)
                  .Replace("{{PleaseReviseYourFollowedLinksPara}}", Term("seoreport.PleaseReviseYourFollowedLinksPara")!)
                  .Replace("{{ForInstance}}", Term("seoreport.ForInstance")!)
                  .Replace("{{Anchor}}", Term("seoreport.Anchor")!)
                  .Replace("{{HTTPStatusCodeForAnchor}}", Term("seoreport.HTTPStatusCodeForAnchor")!)
                  .Replace("{{AboutThisSEOFactor}}", Term("seoreport.AboutThisSEOFactor")!)
                  .Replace("{{InMostCasesDuplicateURLsAreHandled}}", Term("seoreport.InMostCasesDuplicateURLsAreHandled")!)
                  .Replace("{{InMostCasesDuplicateURLsAreHandled1}}", Term("seoreport.InMostCasesDuplicateURLsAreHandled1")!)
                  .Replace("{{ThereAreBrokenLinksLine}}", Term("seoreport.ThereAreBrokenLinksLine")!)
                  .Replace("{{BrokenLinks}}", Term("seoreport.BrokenLinks")!)
                  .Replace("{{BrokenLinksPara1}}", Term("seoreport.BrokenLinksPara1")!)
                  .Replace("{{BrokenLinksPara2}}", Term("seoreport.BrokenLinksPara2")!)
                  .Replace("{{Page}}", Term("seoreport.Page")!)
                  .Replace("{{CanonicalURL}}", Term("seoreport.CanonicalURL")!)
                  .Replace("{{AboutThisSEOFactor}}", Term("seoreport.AboutThisSEOFactor")!)
                  .Replace("{{PagesWithExcessiveNumberOfLinks}}", Term("seoreport.PagesWithExcessiveNumberOfLinks")!)
                  .Replace("{{ThereArePagesOnYourSiteWithMoreThan100OutgoingLinks}}", Term("seoreport.ThereArePagesOnYourSiteWithMoreThan100OutgoingLinks")!)
                  .Replace("{{TotalLinks}}", Term("seoreport.TotalLinks")!)
                  .Replace("{{InternalLinks}}", Term("seoreport.InternalLinks")!)
                  .Replace("{{ExternalLinks}}", Term("seoreport.ExternalLinks")!)
                  .Replace("{{AccordingToMattCuttsPara}}", Term("seoreport.AccordingToMattCuttsPara")!)
                  .Replace("{{TooLongTitles}}", Term("seoreport.TooLongTitles")!)
                  .Replace("{{SomeOfYourTitlesAreLongerLine}}", Term("seoreport.SomeOfYourTitlesAreLongerLine")!)
                  .Replace("{{TitleLength}}", Term("seoreport.TitleLength")!)
                  .Replace("{{TheValidationIsUsuallyPerformedViaTheW3CMarkupValidationService}}", Term("seoreport.TheValidationIsUsuallyPerformedViaTheW3CMarkupValidationService")!)
                  .Replace("{{PagesWithW3CCSSErrorsAndWarnings}}", Term("seoreport.PagesWithW3CCSSErrorsAndWarnings")!)
                  .Replace("{{ErrorAndWarningsCSSLine1}}", Term("seoreport.ErrorAndWarningsCSSLine1")!)
                  .Replace("{{CSSErrorsAndWarnings}}", Term("seoreport.CSSErrorsAndWarnings")!)
                  .Replace("{{ErrorAndWarningsCSSPara1}}", Term("seoreport.ErrorAndWarningsCSSPara1")!)
                  .Replace("{{ErrorAndWarningsCSSPara2}}", Term("seoreport.ErrorAndWarningsCSSPara2")!)
                  .Replace("{{ErrorAndWarningsCSSPara3}}", Term("seoreport.ErrorAndWarningsCSSPara3")!)
                  ;
            return result;
        }

        public string ReplaceSEOData(string html)
        {
            return html;
        }

        /// <summary>
        /// Produces a PNG screenshot of the crawl's start page as a data URI by driving a headless
        /// browser through PuppeteerSharp.
        /// </summary>
        public async Task<string> ScreenShot()
        {
            // Downloads a browser build for PuppeteerSharp to launch, which needs network access
            // the first time.
            var revisionInfo = await new BrowserFetcher().DownloadAsync();
            var launchOptions = new LaunchOptions
            {
                Headless = true
            };

            // The browser and page are disposed at the end of the method through using
            // declarations, closing the headless instance even after an exception.
            using var browser = await Puppeteer.LaunchAsync(launchOptions);
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var assetsFolder = Path.Combine(baseDirectory, "SEOReportFiles", "assets");
            var filePath = Path.Combine(assetsFolder, "homepage.png");
            using var page = await browser.NewPageAsync();
            // A fixed 1920 by 1080 viewport makes the captured image the same size regardless of
            // the machine.
            await page.SetViewportAsync(new ViewPortOptions
            {
                Width = 1920,
                Height = 1080
            });
            // Navigates to the crawl's start url; it must be a reachable absolute url for the
            // capture to succeed.
            await page.GoToAsync(Controller.Spider.StartUrl.Url);
            // The base64 PNG gets the data-URI header, so the string can be placed into
            // {{SiteScreenshotD}} with no separate image file.
            var base64Image = await page.ScreenshotBase64Async();
            return "data:image/png;base64," + base64Image;
        }
        /// <summary>
        /// Returns the data-URI header with an empty payload, so SeoReport fills
        /// {{SiteScreenshotD}} with that prefix and no browser is started.
        /// </summary>
        public async Task<string> ScreenShotMac()
        {
            return "data:image/png;base64,";
        }
        /// <summary>
        /// Bound to the credit entry: free users get the upgrade popup flag and stay where they
        /// are, other products navigate to /credit through SetActive.
        /// </summary>
        private async Task CheckLicence()
        {
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                Globals.IsUpgradedPopupFree = true;
            }
            else
            {
                await SetActive("/credit");
            }
        }
        /// <summary>
        /// Close button of the download modal; since the modal only renders while the flag is true,
        /// toggling here always hides it.
        /// </summary>
        private void ToggleSeoReportModel()
        {
            IsShowSEOReportModel = !IsShowSEOReportModel;
        }

        /// <summary>
        /// Close button of the warning modal; it only renders while the flag is true, so toggling
        /// hides it.
        /// </summary>
        private void ToggleSeoReportWarningModel()
        {
            IsShowSEOReportWarningModel = !IsShowSEOReportWarningModel;
        }

        /// <summary>
        /// Closes the warning and sends the user to /settings so the missing agency fields can be
        /// filled; SetActive also highlights the settings entry.
        /// </summary>
        private void OpenSettingsFromWarning()
        {
            IsShowSEOReportWarningModel = !IsShowSEOReportWarningModel;
            SetActive("/settings");
        }

        /// <summary>
        /// Emits the sidebar markup with fixed sequence numbers so Blazor can diff renders by
        /// position; the logo, the two modals and the spinner are conditional parts, and repeated
        /// menu entries go through AddMenuItem regions.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "aside");
            builder.AddAttribute(1, "id", "sidebarshide");
            builder.AddAttribute(2, "class", "layout-menu menu-vertical menu bg-menu-theme background-color no-focus-outline");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "app-brand demo justify-content-center");
            builder.OpenElement(5, "a");
            builder.AddAttribute(6, "href", "#");
            builder.AddAttribute(7, "class", "app-brand-link");
            // Each product gets its own logo branch with its own sequence number; a product code
            // matching none of them renders the link with no image.
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                builder.AddMarkupContent(8, "<img src=\"images/S-Free.png\" class=\"img-fluid\">");
            }
            else if (Globals.ProdCode == Globals.Products.TarantulaPro.ToString().ToLower())
            {
                builder.AddMarkupContent(9, "<img src=\"images/S-pro.png\" class=\"img-fluid\">");
            }
            else if (Globals.ProdCode == Globals.Products.TarantulaElite.ToString().ToLower())
            {
                builder.AddMarkupContent(10, "<img src=\"images/S-Elite.png\" class=\"img-fluid\">");
            }
            else if (Globals.ProdCode == Globals.Products.TarantulaPromax.ToString().ToLower())
            {
                builder.AddMarkupContent(11, "<img src=\"images/S-Promax.png\" class=\"img-fluid\">");
            }
            else if (Globals.ProdCode == Globals.Products.TarantulaSeller.ToString().ToLower())
            {
                builder.AddMarkupContent(12, "<img src=\"images/S-seller.png\" class=\"img-fluid\">");
            }
            builder.CloseElement();
            // Markup content is inserted verbatim, which suits static HTML like this collapse link
            // that depends on no component state.
            builder.AddMarkupContent(13, "<a href=\"#\" class=\"layout-menu-toggle menu-link text-large ms-auto d-block d-xl-none\"><i class=\"bx bx-chevron-left bx-sm align-middle\"></i></a>");
            builder.CloseElement();
            builder.AddMarkupContent(14, "<div class=\"menu-inner-shadow\"></div>");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "overflow-hidden");
            builder.OpenElement(17, "ul");
            builder.AddAttribute(18, "class", "menu-inner card-body table-responsive");
            builder.AddAttribute(19, "id", "vertical-example");

            // Each call passes the entry's active class, element id, click handler, normal and
            // active icons, its Show flag and a localisation key; the route passed to SetActive
            // must contain the key HideShow tests for that entry.
            AddMenuItem(builder, 20, "menu-item " + (IsActiveNavInternal ? "active" : "") + " ", "internal", () => SetActive("/internal"), "images/icon13.png", "images/icon25a/icon13a.png", ShowInternalImage, "sidebar.internal");
            AddMenuItem(builder, 21, "menu-item " + (IsActiveNavExtarnal ? "active" : ""), "external", () => SetActive("/external"), "images/icon14.png", "images/icon25a/icon14a.png", ShowExternalImage, "sidebar.external");
            AddMenuItem(builder, 22, "menu-item " + (IsActiveNavSecurity ? "active" : ""), "security", () => SetActive("/security"), "images/icon15.png", "images/icon25a/icon15a.png", ShowSecurityImage, "sidebar.security");
            AddMenuItem(builder, 23, "menu-item " + (IsActiveNavResponsecode ? "active" : ""), "responsecode", () => SetActive("/responsecode"), "images/icon16.png", "images/icon25a/icon16a.png", ShowResponsecodeImage, "sidebar.response-code");
            AddMenuItem(builder, 24, "menu-item " + (IsActiveNavUrl ? "active" : ""), "url", () => SetActive("/url"), "images/icon17.png", "images/icon25a/icon17a.png", ShowUrlImage, "sidebar.url");
            AddMenuItem(builder, 25, "menu-item " + (IsActiveNavTitles ? "active" : ""), "titles", () => SetActive("/titles"), "images/icon18.png", "images/icon25a/icon18a.png", ShowTitlesImage, "sidebar.titles");
            AddMenuItem(builder, 26, "menu-item " + (IsActiveNavMetadescription ? "active" : ""), "metadescription", () => SetActive("/metadescription"), "images/icon19.png", "images/icon25a/icon19a.png", ShowMetaDescriptionImage, "sidebar.meta-description");
            AddMenuItem(builder, 27, "menu-item " + (IsActiveNavMetakeywords ? "active" : ""), "metakeywords", () => SetActive("/metakeywords"), "images/icon20.png", "images/icon25a/icon20.png", ShowMetaKeywordsImage, "sidebar.meta-keywords");
            AddMenuItem(builder, 28, "menu-item " + (IsActiveNavAIkeywords ? "active" : ""), "aikeywords", () => SetActive("/aikeywords"), "images/modal/AIBlack.png", "images/modal/AIwhite.png", ShowAIKeywordsImage, "sidebar.aikeyword");
            AddMenuItem(builder, 29, "menu-item " + (IsActiveNavRewriteAI ? "active" : ""), "rewriteai", () => SetActive("/rewritewithai"), "images/modal/ReAIblack.png", "images/modal/ReAIWhite.png", ShowRewriteAIImage, "sidebar.rewritewithai");
            AddMenuItem(builder, 30, "menu-item " + (IsActiveNavHeadings ? "active" : ""), "headings", () => SetActive("/headings"), "images/icon21.png", "images/icon25a/icon21a.png", ShowHeadingsImage, "sidebar.heading");
            AddMenuItem(builder, 31, "menu-item " + (IsActiveNavContent ? "active" : ""), "content", () => SetActive("/content"), "images/icon22.png", "images/icon25a/icon22a.png", ShowContentImage, "sidebar.content");
            AddMenuItem(builder, 32, "menu-item " + (IsActiveNavImages ? "active" : ""), "images", () => SetActive("/images"), "images/icon23.png", "images/icon25a/icon23a.png", ShowImagesImage, "sidebar.images");
            AddMenuItem(builder, 33, "menu-item " + (IsActiveNavCanonicals ? "active" : ""), "canonicals", () => SetActive("/canonicals"), "images/icon24.png", "images/icon25a/icon24a.png", ShowCanonicalsImage, "sidebar.canonicals");
            AddMenuItem(builder, 34, "menu-item " + (IsActiveNavPagination ? "active" : ""), "pagination", () => SetActive("/pagination"), "images/icon25.png", "images/icon25a/icon25a.png", ShowPaginationImage, "sidebar.pagination");
            AddMenuItem(builder, 35, "menu-item " + (IsActiveNavDirective ? "active" : ""), "directive", () => SetActive("/directive"), "images/icon1.png", "images/icon25a/icon1a.png", ShowDirectiveImage, "sidebar.directive");
            AddMenuItem(builder, 36, "menu-item " + (IsActiveNavHreflang ? "active" : ""), "hreflang", () => SetActive("/hreflang"), "images/icon2.png", "images/icon25a/icon2a.png", ShowHreflangImage, "sidebar.hreflang");
            AddMenuItem(builder, 37, "menu-item " + (IsActiveNavJavaScript ? "active" : ""), "javascript", () => SetActive("/javascript"), "images/icon3.png", "images/icon25a/icon3a.png", ShowJavascriptImage, "sidebar.javascript");
            AddMenuItem(builder, 38, "menu-item " + (IsActiveNavAMP ? "active" : ""), "amp", () => SetActive("/amp"), "images/icon4.png", "images/icon25a/icon4a.png", ShowAMPImage, "sidebar.amp");
            AddMenuItem(builder, 39, "menu-item " + (IsActiveNavSitemap ? "active" : ""), "sitemap", () => SetActive("/sitemap"), "images/icon6.png", "images/icon25a/icon6a.png", ShowSiteMapImage, "sidebar.sitemap");
            AddMenuItem(builder, 40, "menu-item " + (IsActiveNavRobot ? "active" : ""), "robot", () => SetActive("/robot"), "images/robot-txt.png", "images/icon25a/robot-txt.png", ShowRobotImage, "sidebar.robot");
            AddMenuItem(builder, 41, "menu-item " + (IsActiveNavSpeed ? "active" : ""), "speed", () => SetActive("/speed"), "images/icon7.png", "images/icon25a/icon7a.png", ShowSpeedImage, "sidebar.speed");
            AddMenuItem(builder, 42, "menu-item " + (IsActiveNavAnalytics ? "active" : ""), "analytics", () => SetActive("/analytics"), "images/analytics.png", "images/icon25a/analytics.png", ShowAnalyticsImage, "sidebar.analytics");
            // Uses GetSeoReport rather than SetActive, so clicking it opens a modal and leaves the
            // route and highlighting unchanged.
            AddMenuItem(builder, 43, "menu-item " + (IsActiveSEOReport ? "active" : ""), "seoreport", GetSeoReport, "images/report.png", "images/icon25a/setting.png", ShowReportImage, "sidebar.seoreport");

            // The issues entry is built inline because, besides the usual icon and label, it
            // carries an absolutely positioned count badge.
            builder.OpenElement(44, "li");
            builder.AddAttribute(45, "class", "menu-item position-relative " + (IsActiveNavIssues ? "active" : ""));
            builder.OpenElement(46, "a");
            builder.AddAttribute(47, "class", "menu-link");
            builder.AddAttribute(48, "id", "issues");
            // Like the AddMenuItem entries, the click goes through SetActive so HideShow marks
            // this entry and its badge as active.
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActive("/issues")));
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "d-flex align-items-center position-relative");
            AddMenuIcon(builder, 52, "images/issue.png", "images/icon25a/issue.png", ShowIssuesImage);
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "align-middle");
            builder.AddAttribute(55, "data-i18n", "Analytics");
            builder.AddContent(56, Term("sidebar.issues"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "position-absolute");
            builder.AddAttribute(59, "style", "right: 6px; top: 4px;");
            builder.OpenElement(60, "img");
            builder.AddAttribute(61, "src", "Images/error-count.png");
            builder.AddAttribute(62, "width", "25");
            builder.AddAttribute(63, "alt", "image");
            // The two badge images are mutually exclusive through display styles driven by
            // ShowIssuesCountIcon, so exactly one is visible.
            builder.AddAttribute(64, "style", "display: " + (ShowIssuesCountIcon ? "block" : "none"));
            builder.CloseElement();
            builder.OpenElement(65, "img");
            builder.AddAttribute(66, "src", "Images/icon25a/error-count.png");
            builder.AddAttribute(67, "width", "25");
            builder.AddAttribute(68, "alt", "image");
            builder.AddAttribute(69, "style", "display: " + (ShowIssuesCountIcon ? "none" : "block"));
            builder.CloseElement();
            builder.OpenElement(70, "div");
            // Digit colour follows the badge: white over the plain badge, dark grey over the
            // active badge shown on the issues page.
            builder.AddAttribute(71, "style", "position: relative; top: -22px; right: 3px; color: " + (ShowIssuesCountIcon ? "white" : "#58647c") + "; width: 30px; text-align: center; font-size: 14px; font-weight: bolder;");
            // Without a spider the badge shows 0; with a spider whose Errors is null the value is
            // null and no digits render. The timer-driven re-renders refresh this number during a
            // crawl.
            int? errorCount = Controller.Spider is not null ? Controller.Spider.Errors?.Count : 0;
            builder.AddContent(72, errorCount);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Static heading separating the crawl pages above from the settings related entries
            // below.
            builder.AddMarkupContent(73, "<span class=\"sidebar-heading\">Settings</span>");
            AddMenuItem(builder, 74, "menu-item " + (IsActiveNavSettings ? "active" : ""), "settings", () => SetActive("/settings"), "images/setting.png", "images/icon25a/report.png", ShowSettingsImage, "sidebar.setting");
            AddMenuItem(builder, 75, "menu-item " + (IsActiveNavIntegrateapi ? "active" : ""), "apiintegration", () => SetActive("/apiintegration"), "images/api.png", "images/icon25a/api.png", ShowApiIntegrationImage, "sidebar.apis-integration");
            // Goes through CheckLicence instead of SetActive so the free product shows the upgrade
            // popup rather than opening the credit page.
            AddMenuItem(builder, 76, "menu-item " + (IsActiveNavCredit ? "active" : ""), "credit", CheckLicence, "images/CreditHistory.png", "images/CreditHistoryWhite.png", ShowCreditImage, "sidebar.credithistory");

            // The shortcuts entry has no onclick handler; it never changes the route or the active
            // flags.
            builder.OpenElement(77, "li");
            builder.AddAttribute(78, "class", "menu-item " + (IsActiveNavShortcuts ? "active" : ""));
            builder.AddAttribute(79, "style", "margin-bottom: 50px !important");
            builder.OpenElement(80, "a");
            builder.AddAttribute(81, "class", "menu-link");
            builder.AddAttribute(82, "id", "credit");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "d-flex align-items-center");
            AddMenuIcon(builder, 85, "images/shortcuts-icon.png", "images/shortcuts-icon.png", ShowShortcutImage);
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "align-middle");
            // Opening happens through the offcanvas data attributes on this div, which point at
            // the element with id offcanvasEnd elsewhere on the page.
            builder.AddAttribute(88, "data-bs-toggle", "offcanvas");
            builder.AddAttribute(89, "data-bs-target", "#offcanvasEnd");
            builder.AddAttribute(90, "aria-controls", "offcanvasEnd");
            builder.AddAttribute(91, "type", "submit");
            builder.AddContent(92, Term("sidebar.shortcuts"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            // Footer pinned to the bottom of the sidebar showing Globals.Version.
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "text-center");
            builder.AddAttribute(95, "style", "background-color: #f1f5f8; position:absolute; bottom: 0");
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "align-middle");
            builder.AddAttribute(98, "data-i18n", "Analytics");
            builder.AddContent(99, Globals.Version);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Rendered only while the flag is true; display:block is set inline so the modal shows
            // without a script call to open it.
            if (IsShowSEOReportModel)
            {
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "modal");
                builder.AddAttribute(102, "id", "basicModal");
                builder.AddAttribute(103, "tabindex", "-1");
                builder.AddAttribute(104, "style", "display: block;");
                builder.AddAttribute(105, "aria-modal", "true");
                builder.AddAttribute(106, "role", "dialog");
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(109, "role", "document");
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "modal-content");
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "modal-headerdesign");
                builder.AddMarkupContent(114, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>");
                builder.OpenElement(115, "button");
                builder.AddAttribute(116, "type", "button");
                builder.AddAttribute(117, "class", "modal-headerclose ");
                builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSeoReportModel));
                builder.AddMarkupContent(119, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "modal-header modaltext");
                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "modalstorng");
                builder.OpenElement(124, "strong");
                builder.AddContent(125, Term("seo-report.seo-report"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "modal-body bodydesign d-flex");
                builder.AddAttribute(128, "style", "justify-content:space-between; align-items: center; padding-top:0 !important; padding-bottom: 0!important;");
                builder.AddMarkupContent(129, "<div class=\"mt-1\"><img src=\"/images/modal/download-report.png\" style=\"height: 50px !important\"></div>");
                builder.OpenElement(130, "div");
                builder.OpenElement(131, "label");
                builder.AddAttribute(132, "class", "labelmodaltext");
                builder.AddContent(133, Term("seo-report.download"));
                builder.CloseElement();
                builder.AddMarkupContent(134, "<br>");
                builder.CloseElement();
                builder.AddMarkupContent(135, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/report-img.png\" style=\"height:140px !important\"></div>");
                builder.CloseElement();
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "modal-footer footer");
                // The download button exists only while not downloading, so a click cannot start a
                // second SeoReport while the first is running.
                if (!Downloading)
                {
                    builder.OpenElement(138, "button");
                    builder.AddAttribute(139, "type", "button");
                    builder.AddAttribute(140, "class", "btn btn-primary modalbtnfontsize");
                    builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SeoReport));
                    builder.AddMarkupContent(142, "<img src=\"Images/Download-icon.png\" alt=\"Download\" class=\"img-fluid m-auto\" style=\"margin-bottom: 5px !important; margin-right: 5px !important\"> ");
                    builder.AddContent(143, Term("seo-report.btn-download"));
                    builder.CloseElement();
                }
                else
                {
                    // Placeholder button with a spinner and no handler, shown for as long as
                    // SeoReport keeps Downloading true.
                    builder.OpenElement(144, "button");
                    builder.AddAttribute(145, "class", "btn btn-primary modalbtnfontsize");
                    builder.AddAttribute(146, "type", "button");
                    builder.AddMarkupContent(147, "<span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span> ");
                    builder.AddContent(148, Term("seo-report.btn-generating"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Warning modal listing which agency details are blank, offering to open settings or
            // to continue with the report.
            if (IsShowSEOReportWarningModel)
            {
                builder.OpenElement(150, "div");
                builder.AddAttribute(151, "class", "modal");
                builder.AddAttribute(152, "id", "basicModal");
                builder.AddAttribute(153, "tabindex", "-1");
                builder.AddAttribute(154, "style", "display: block;");
                builder.AddAttribute(155, "aria-modal", "true");
                builder.AddAttribute(156, "role", "dialog");
                builder.OpenElement(157, "div");
                builder.AddAttribute(158, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(159, "role", "document");
                builder.OpenElement(160, "div");
                builder.AddAttribute(161, "class", "modal-content");
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "modal-headerdesign");
                builder.AddMarkupContent(164, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>");
                builder.OpenElement(165, "button");
                builder.AddAttribute(166, "type", "button");
                builder.AddAttribute(167, "class", "modal-headerclose");
                builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSeoReportWarningModel));
                builder.AddMarkupContent(169, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(170, "div");
                builder.AddAttribute(171, "class", "modal-header modaltext");
                builder.OpenElement(172, "div");
                builder.AddAttribute(173, "class", "modalstorng");
                builder.OpenElement(174, "strong");
                builder.AddContent(175, Term("seo-report.warning-title"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(176, "div");
                builder.AddAttribute(177, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(178, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\"></div>");
                builder.OpenElement(179, "div");
                builder.OpenElement(180, "label");
                builder.AddAttribute(181, "class", "labelmodaltext");
                // The sentence is assembled from three parts with spaces between them: a localised
                // start, the case-specific WarningModelText chosen in GetSeoReport, and a
                // localised end.
                builder.AddContent(182, Term("seo-report.earning-textstart"));
                builder.AddContent(183, " ");
                builder.AddContent(184, WarningModelText);
                builder.AddContent(185, " ");
                builder.AddContent(186, Term("seo-report.warning-textend"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(187, "div");
                builder.AddAttribute(188, "class", "modal-footer footer");
                builder.OpenElement(189, "button");
                builder.AddAttribute(190, "type", "button");
                builder.AddAttribute(191, "class", "btn btn-primary modalbtnfontsize");
                // Hides the warning and navigates to settings, so the report is not generated from
                // this button.
                builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSettingsFromWarning));
                builder.AddAttribute(193, "data-dismiss", "modal");
                builder.AddContent(194, Term("seo-report.warning-btnopensetting"));
                builder.CloseElement();
                builder.OpenElement(195, "button");
                builder.AddAttribute(196, "type", "button");
                builder.AddAttribute(197, "class", "btn btn-secondary modalbtnfontsize");
                // Hides the warning and opens the download modal, so the report can still be built
                // with the settings as they are.
                builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAnyway));
                builder.AddContent(199, Term("seo-report.warning-btnanyway"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Renders one li menu entry with its link, click handler, icon pair and localised label
        /// inside a region numbered by sequence.
        /// </summary>
        private void AddMenuItem(RenderTreeBuilder builder, int sequence, string itemClass, string id, Func<Task> onClick, string image, string activeImage, bool showImage, string termKey)
        {
            // Opening a region restarts sequence numbering at 0 inside it, so this helper can be
            // called many times from BuildRenderTree without its fixed numbers clashing across
            // entries.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", itemClass);
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", "menu-link");
            builder.AddAttribute(4, "id", id);
            // The Func<Task> becomes an EventCallback bound to this component, so Blazor awaits
            // the handler and re-renders the component when it completes.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex align-items-center");
            AddMenuIcon(builder, 8, image, activeImage, showImage);
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "align-middle");
            builder.AddAttribute(11, "data-i18n", "Analytics");
            builder.AddContent(12, Term(termKey));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the icon pair for an entry inside its own region: both images are always in the
        /// markup and display styles show exactly one.
        /// </summary>
        private static void AddMenuIcon(RenderTreeBuilder builder, int sequence, string image, string activeImage, bool showImage)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", "menu-icon tf-icons bx d-inline align-middle ms-2");
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "src", image);
            builder.AddAttribute(4, "class", "img-fluid mb-1");
            // showImage true shows the normal icon and hides the active one; false reverses this,
            // which is the case for the entry whose key matched in HideShow.
            builder.AddAttribute(5, "style", "display: " + (showImage ? "block" : "none"));
            builder.CloseElement();
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", activeImage);
            builder.AddAttribute(8, "class", "img-fluid mb-1");
            builder.AddAttribute(9, "style", "display: " + (showImage ? "none" : "block"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
