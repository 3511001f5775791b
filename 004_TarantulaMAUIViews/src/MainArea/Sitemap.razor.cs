/*
 * Shows, exports, generates and checks the XML sitemap of the site being crawled, reading all
 * crawl data from the shared Controller.Spider. The constructor takes the spider's start URL as
 * BaseUrl and builds a Spider.Sitemap for it, and OnInitializedAsync then loads the existing
 * sitemap text into Xml. BuildRenderTree draws that text as a loading panel, a not-found panel or
 * a textarea. Generating builds a new urlset from crawled HTML links under BaseUrl, while export
 * writes the loaded Xml text; both go through the injected file saver. Validation fetches the
 * sitemap's URLs, has the spider compare them with the crawl, and sets flags that open popups
 * offering a resumed crawl or a discard, while timer ticks and the CrawlEnded event both redraw
 * the page through InvokeAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Spider;
using System.Runtime.InteropServices.JavaScript;
using System.Timers;
using static TarantulaDb.LinkManager;
using Tarantula_MAUI.Classes;
using static Tarantula_MAUI.Globals;
using Timer = System.Timers.Timer;
using System.Xml;
using CommunityToolkit.Maui.Storage;
using System.Xml.Serialization;

namespace Tarantula_MAUI.Views.MainArea
{
    /// <summary>
    /// Implements IDisposable so the renderer calls Dispose when the page is removed, which
    /// detaches the CrawlEnded handler added in OnInitializedAsync.
    /// </summary>
    public class Sitemap : BaseComponent, IDisposable
    {
        /// <summary>
        /// Injected properties are set by the renderer after construction, so none of them can be
        /// used in the constructor; the default! initialisers only silence nullable warnings.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;
        /// <summary>
        /// Lets the user pick where ExportXML and GenerateSiteMap save their files.
        /// </summary>
        [Inject]
        private IFileSaver FileSave { get; set; } = default!;

        /// <summary>
        /// Shows the toast alerts after an export, a generation or a discard.
        /// </summary>
        [Inject]
        private Models.Invoke InvokeService { get; set; } = default!;
        /// <summary>
        /// Heading and Message feed the NotFound component drawn when no spider exists; the
        /// constructor fills them from Term.
        /// </summary>
        public string Heading = "";
        public string Message = "";
        /// <summary>
        /// Start URL of the current crawl, used as the prefix filter in GenerateSiteMap; it stays
        /// empty when there is no spider or start URL, and an empty prefix matches every link.
        /// </summary>
        public string BaseUrl = "";
        private Classes.Updater Updater;
        /// <summary>
        /// True only while ValidateSitemap waits for the sitemap URLs and runs the comparison;
        /// while true, the validate button shows a spinner.
        /// </summary>
        private bool Validating = false;
		/// <summary>
		/// Opens the not-in-crawl popup; ValidateSitemap sets it, and Crawl, Discard and CloseModel
		/// clear it.
		/// </summary>
		private bool ISHasUrlNotInCrawl = false;
		private bool IsValidateSitemap = false;
		/// <summary>
		/// Interval for the timer that ValidateSitemap creates; System.Timers.Timer takes it in
		/// milliseconds.
		/// </summary>
		private const int REFRESH_WAIT = 300;
        /// <summary>
        /// Count returned by the spider's GetValidateUrls2 in Discard, reported in its toast.
        /// </summary>
        private int ErrorUrls;
        /// <summary>
        /// Opens the count-exceeded popup when the fetched sitemap lists more than 10000 URLs.
        /// </summary>
        private bool SitemapUrlCountExceeded = false;
        /// <summary>
        /// Last list returned by SitemapObj.GetSitemapUrls; it starts empty so that Count works
        /// before any validation.
        /// </summary>
        private List<string> SitemapUrls = new List<string>();

		/// <summary>
		/// Sitemap text shown on the page. It is empty while loading, holds the marker "emptydata"
		/// when the not-found panel should show, and otherwise holds the XML itself, which
		/// ExportXML also writes out.
		/// </summary>
		public string Xml = string.Empty;

        [Inject]
		private Models.Invoke Invoke { get; set; } = default!;
        /// <summary>
        /// Created in the constructor only when both the spider and its start URL exist, and bound
        /// to that URL for the life of this instance.
        /// </summary>
        private Spider.Sitemap? SitemapObj;
		/// <summary>
		/// Uses only shared state, because injected services are not set yet; each string falls
		/// back to empty when Term returns null.
		/// </summary>
		public Sitemap()
        {
            Heading = Term("startcrawl") ?? "";
            Message = Term("toviewsitemap") ?? "";

            if (Controller.Spider != null)
            {
                if (Controller.Spider.StartUrl != null)
                {
                    BaseUrl = Controller.Spider.StartUrl.Url;
                    SitemapObj = new Spider.Sitemap(BaseUrl);
                }
            }
        }

        /// <summary>
        /// The refresh timer is connected and the site's existing sitemap is loaded once, when the
        /// page opens. Until the load completes, Xml stays empty and the loading panel shows. The
        /// page is drawn once more when the crawl ends, since the header stops the timer then.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (Controller.Spider != null)
            {
                // Hooks Timer_Elapsed onto the main-area timer, so each tick redraws the page
                // while a crawl runs.
                Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.MainArea);
                // Subscribed here and removed in Dispose; Refresh goes through InvokeAsync, so a
                // raise from any thread reaches the renderer's context.
                Controller.CrawlEnded += Refresh;
                // When this await finishes, the framework renders again after OnInitializedAsync,
                // so the loading panel is replaced without an explicit StateHasChanged.
                Xml = await this.SitemapObj.GetSiteMaps();
            }
        }

        /// <summary>
        /// Without this, the controller would keep a reference to the removed page and would call
        /// StateHasChanged on it at the end of each later crawl.
        /// </summary>
        public void Dispose() => Controller.CrawlEnded -= Refresh;

        /// <summary>
        /// InvokeAsync moves the redraw onto the renderer's context; the returned task is not
        /// awaited, so the event raiser does not wait for the render.
        /// </summary>
        private void Refresh() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the redraw must go
        /// through InvokeAsync and cannot call StateHasChanged directly.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// Writes the already loaded Xml text, not a freshly generated document, to a file the user
        /// picks; the suggested name is sitemap.txt.
        /// </summary>
        private async Task ExportXML()
        {
            string fileName = $"sitemap.txt";
            using (var memoryStream = new MemoryStream())
            {
                // The saver gets an empty stream only so the user can choose a location; the
                // content is written to result.FilePath afterwards. If the user cancels,
                // IsSuccessful is false and nothing is written or announced.
                var result = await FileSave.SaveAsync(fileName, memoryStream);
                if (result.IsSuccessful)
                {
                    await File.WriteAllTextAsync(result.FilePath, Xml);
                    await InvokeService.ToastAlert(Term("sitemap.export-alert-exportsucceed") ?? "", Term("sitemap.export-alert-exported") ?? "" , "success");
                }
            }
        }

        /// <summary>
        /// Builds a sitemaps.org urlset from the crawled links and saves it as XML. For the free
        /// and elite editions it only raises the matching upgrade popup flag and returns before any
        /// work.
        /// </summary>
        private async Task GenerateSiteMap()
        {
            // ProdCode is compared with the lowercased enum name, so the stored code has to be
            // lowercase to match.
            if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
            {
                IsUpgradedPopupFree = true;
                return;
            }

            if (Globals.ProdCode == Globals.Products.TarantulaElite.ToString().ToLower())
            {
                IsUpgradedPopupElite = true;
                return;
            }
            // With no spider there are no links, so nothing is built or saved and no toast
            // appears.
            if (Controller.Spider != null)
            {
             
                XmlDocument doc = new XmlDocument();

                // A comment node comes first at document level; XmlDocument allows this, so the
                // root element can still be appended after it.
                XmlComment comment = doc.CreateComment("Generated by Valtevia Taratula SEO Spider");

                doc.AppendChild(comment);

                XmlElement root = doc.CreateElement("urlset");
                root.SetAttribute("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
                doc.AppendChild(root);

                // Keeps only HTML resources whose URL starts with BaseUrl; ToList takes a snapshot
                // of the spider's link values before the loop starts.
                foreach (Link link in Controller.Spider.Links.Values.Where(x => x.Url.StartsWith(this.BaseUrl) && x.Resource == Resource.Html).ToList())
                {
                    // Depth is measured by counting slashes after the scheme. Links with five or
                    // more are left out, and so are links with an empty URL, which count as 6.
                    var count = GetSlashCount(link.Url);
                    if (count < 5)
                    {
                        // Links whose last-modified date was never set, and so still hold
                        // DateTime.MinValue, are skipped; every emitted url element therefore has
                        // a lastmod.
                        if (link.LastModifiedDate != DateTime.MinValue)
                        {
                            XmlElement url = doc.CreateElement("url");

                            XmlElement loc = doc.CreateElement("loc");
                            XmlElement lastMod = doc.CreateElement("lastmod");
                            XmlElement changeFreq = doc.CreateElement("changefreq");
                            XmlElement priority = doc.CreateElement("priority");

                            //formatting
                            loc.InnerText = link.Url;
                            // lastmod is a W3C date (YYYY-MM-DD), as sitemaps require.
                            lastMod.InnerText = link.LastModifiedDate.ToString("yyyy-MM-dd");
                            // changefreq depends only on whether the page was modified today; see
                            // GetChangeFreq.
                            changeFreq.InnerText = GetChangeFreq(link.LastModifiedDate);
                            priority.InnerText = GetPriority(count);

                            // Each url element gets its children in the fixed order loc, lastmod,
                            // changefreq, priority.
                            url.AppendChild(loc);
                            url.AppendChild(lastMod);
                            url.AppendChild(changeFreq);
                            url.AppendChild(priority);

                            //appending
                            root.AppendChild(url);
                        }
                    }
                }

                string fileName = $"sitemap.xml";

                using (var memoryStream = new MemoryStream())
                {
                    // Same pattern as ExportXML: the empty stream only picks the path, and a
                    // cancelled dialog skips both the save and the toast.
                    var result = await FileSave.SaveAsync(fileName, memoryStream);
                    if (result.IsSuccessful)
                    {
                        // doc.Save writes the whole document, leading comment included, over the
                        // file the saver created at the chosen path.
                        doc.Save(result.FilePath);
                        await InvokeService.ToastAlert(Term("sitemap.export-alert-exportsucceed") ?? "", Term("sitemap.export-alert-exported") ?? "", "success");
                    }
                }
            }
        }

        private int GetSlashCount(string url)
        {
            if (!String.IsNullOrEmpty(url))
            {
                string[] result = { url };
                const char charToCount = '/';

                if (url.Contains("https://"))
                {
                    result = url.Split(new[] { "https://" }, StringSplitOptions.None);
                }
                else if (url.Contains("http://"))
                {
                    result = url.Split(new[] { "http://" }, StringSplitOptions.None);
                }

                return result[1].Count(c => c == charToCount);
            }

            return 6;
        }

        /// <summary>
        /// Compares only the date part with today's local date. A page modified at any hour today
        /// gets daily, and any other date gets monthly.
        /// </summary>
        private string GetChangeFreq(DateTime date)
        {
            if (date.Date == DateTime.Now.Date)
            {
                return "daily";
            }
            else
            {
                return "monthly";
            }
        }

        private string GetPriority(int count)
        {
            string priority = string.Empty;

            if (count < 5)
            {
                switch(count)
                {
                    case 0:
                        priority = "1.0";
                        break;
                    case 1:
                        priority = "0.9";
                        break;
                    case 2:
                        priority = "0.8";
                        break;
                    case 3:
                        priority = "0.7";
                        break;
                    case 4:
                        priority = "0.6";
                        break;
                    default:
                        priority = "0.5";
                        break;
                }
            }

            return priority;
        }

        /// <summary>
        /// Fetches the URLs listed in the site's sitemap, has the spider compare them with the
        /// crawl, and sets the flags that open the popups. The free edition only raises the upgrade
        /// flag.
        /// </summary>
        private async void ValidateSitemap()
        {
			if (Globals.ProdCode == Globals.Products.TarantulaFree.ToString().ToLower())
			{
				IsUpgradedPopupFree = true;
				return;
			}

			// Replaces the shared global timer with a new one at REFRESH_WAIT, created disabled,
			// and then hooks Timer_Elapsed for the main area again through ConnectTimer.
			Globals.TimerStateChange = new Timer(REFRESH_WAIT);
			Globals.TimerStateChange.Enabled = false;
			Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.MainArea);

			IsValidateSitemap = true;
            // Set before the first await, so the render that the click's event callback triggers
            // at that point already shows the spinner.
            Validating = true;

            SitemapUrls = await SitemapObj.GetSitemapUrls();

            // Over 10000 URLs opens the count-exceeded popup; the comparison below still runs in
            // either case.
            if (SitemapUrls.Count > 10000)
            {
                SitemapUrlCountExceeded = true;
            }

            // After this comparison, both popups read their counts from the spider's
            // SitemapLinksNotInCrawl.
            Controller.Spider.CompareSitemapUrls(SitemapUrls);

            // Both flags can be true together, in which case both dialogs are drawn.
            if(Controller.Spider.SitemapLinksNotInCrawl.Count > 0)
            {
                ISHasUrlNotInCrawl = true;
            }
            else
            {
                ISHasUrlNotInCrawl = false;
            }

            Validating = false;

            // An explicit redraw is needed because the steps after the await run after the event
            // callback's own render has already happened.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// Resumes the crawl in the background. It sets the crawl limit to 0, clears IsEnded and
        /// sets IsResume before Controller.Crawl runs on a thread-pool task that is not awaited, so
        /// the click returns at once and both popups close.
        /// </summary>
        private async Task Crawl()
        {
            Controller.Spider.Settings.LimitCrawl = 0;
            Controller.Spider.IsEnded = false;
            Controller.Spider.IsResume = true;
            _ = Task.Run(async () => {
                Controller.Crawl();
            });
            ISHasUrlNotInCrawl = SitemapUrlCountExceeded = false;
            // Awaiting a completed task keeps the method's Task signature for the event callback
            // without doing any work.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Gets a count from the spider's GetValidateUrls2 and closes both popups. It then reports
        /// that count in a toast, or shows a no-errors toast when the count is 0 or less.
        /// </summary>
        private async Task Discard()
        {
           ErrorUrls = Controller.Spider.GetValidateUrls2();
            ISHasUrlNotInCrawl = SitemapUrlCountExceeded = false;

            if(ErrorUrls > 0)
            {

            // The count is put in front of the localised text, for example "3 " followed by the
            // removed-URLs message.
            await InvokeService.ToastAlert(Term("sitemap.alert-sitemapvalidate") ?? "", $"{ErrorUrls} {Term("sitemap.alert-urlhasbeenremoved")}", "success");

            }
            else
            {
                await InvokeService.ToastAlert(Term("sitemap.alert-sitemapvalidate") ?? "", Term("sitemap.alert-noerrorurlfound") ?? "", "success");

            }
        }
        /// <summary>
        /// Closes the not-in-crawl and count-exceeded popups.
        /// </summary>
        public void CloseModel()
        {
            this.ISHasUrlNotInCrawl = SitemapUrlCountExceeded = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Controller.Spider != null)
            {
                // Inside this branch the spider is never null, so the validate button is disabled
                // exactly while the spider still has pending links.
                bool crawlPending = Controller.Spider == null || Controller.Spider.PendingLinksCount > 0;

                // Sequence numbers are fixed per source position so the renderer can diff frames;
                // a number must not be reused for a different element.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex main-area-header-h");

                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", "btn btn-outline-primary d-flex justify-content-evenly align-items-center ms-1 br-4");
                // Creating the callback with this as receiver makes the framework re-render the
                // page after the handler completes.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportXML));
                builder.AddMarkupContent(5, "<img src=\"images/export-white.png\" class=\"me-1\"> ");
                builder.AddContent(6, Term("sitemap.header-btn-export"));
                builder.CloseElement();

                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "class", "btn btn-outline-primary d-flex align-items-center ms-auto br-4");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateSiteMap));
                builder.AddMarkupContent(11, "<img src=\"images/generate-sitemap.png\" class=\"me-1\"> ");
                builder.AddContent(12, Term("sitemap.btn-generate-sitemap"));
                builder.CloseElement();

                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "btn btn-outline-primary d-flex align-items-center ms-2 br-4");
                // A false value for disabled makes Blazor leave the attribute out, so the button
                // is enabled when no links are pending.
                builder.AddAttribute(16, "disabled", crawlPending);
                // Pending links give opacity 0.5, otherwise 1, so the disabled state is also
                // visible.
                builder.AddAttribute(17, "style", "opacity: " + (crawlPending ? 0.5 : 1d).ToString());
                builder.AddAttribute(18, "title", crawlPending ? "Please wait for crawl to complete." : "");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ValidateSitemap));
                builder.AddMarkupContent(20, "<img src=\"images/generate-sitemap.png\" class=\"me-1\"> ");
                builder.AddContent(21, Term("sitemap.btn-validate-sitemap"));
                if (Validating)
                {
                    builder.AddMarkupContent(22, "<span class=\"spinner-grow spinner-grow-sm ms-1\" role=\"status\" aria-hidden=\"true\"></span>");
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "card h-100 justify-content-center overflow-hidden");
            if (Controller.Spider != null)
            {
                // Three states: XML text shows in the textarea, the emptydata marker shows the
                // not-found panel with a generate button, and an empty string means the load has
                // not finished.
                if (!Xml.Equals("emptydata") && !string.IsNullOrEmpty(Xml))
                {
                    builder.OpenElement(25, "textarea");
                    builder.AddAttribute(26, "class", "h-100 main-scroll");
                    builder.AddAttribute(27, "style", "min-height: 100%;");
                    // AddContent inserts the XML as text, so its markup is escaped and shown
                    // literally instead of being parsed.
                    builder.AddContent(28, Xml);
                    builder.CloseElement();
                }
                else if (Xml.Equals("emptydata"))
                {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "misc-wrapper text-center");
                    builder.AddAttribute(31, "id", "both-scrollbars-example");
                    builder.AddMarkupContent(32, "<div><img src=\"images/modal/notfoundimg.png\" class=\"img-fluid mb-2\"></div>");
                    builder.OpenElement(33, "strong");
                    builder.AddAttribute(34, "class", "mb-2 mx-2 nocrawltext");
                    builder.AddContent(35, Term("sitemap.not-found"));
                    builder.CloseElement();
                    builder.OpenElement(37, "p");
                    builder.AddAttribute(38, "class", "mb-4 mx-2 labelmodaltext");
                    builder.AddContent(39, Term("sitemap.no-sitemap"));
                    builder.CloseElement();
                    builder.OpenElement(41, "button");
                    builder.AddAttribute(42, "class", "btn btn-outline-primary  justify-content-center ");
                    builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateSiteMap));
                    builder.AddMarkupContent(44, "<img src=\"images/generate-sitemap.png\" class=\"me-1\"> ");
                    builder.AddContent(45, Term("sitemap.btn-generate-sitemap"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "misc-wrapper text-center");
                    builder.AddAttribute(48, "id", "both-scrollbars-example");
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "justify-content-center d-flex");
                    builder.AddMarkupContent(51, "<div class=\"me-3\"><img src=\"images/modal/loading.png\" class=\"img-fluid\"></div>");
                    builder.OpenElement(52, "div");
                    builder.OpenElement(53, "strong");
                    builder.AddAttribute(54, "class", "smallnocrawltext");
                    builder.AddContent(55, Term("sitemap.loading"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Without a spider, the NotFound component shows the start-crawl prompts set in
                // the constructor.
                builder.OpenComponent<Tarantula_MAUI.Views.Components.NotFound>(56);
                builder.AddComponentParameter(57, "Heading", Heading);
                builder.AddComponentParameter(58, "Message", Message);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // The modal is drawn inline with display:block and not through script, so it appears
            // whenever the flag is set and disappears on the next render after a handler clears
            // it.
            if (ISHasUrlNotInCrawl)
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "modal");
                builder.AddAttribute(61, "id", "basicModal");
                builder.AddAttribute(62, "tabindex", "-1");
                builder.AddAttribute(63, "style", "display: block;");
                builder.AddAttribute(64, "aria-modal", "true");
                builder.AddAttribute(65, "role", "dialog");
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(68, "role", "document");
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "modal-content");

                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "modal-headerdesign");
                builder.AddMarkupContent(73, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>");
                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "type", "button");
                builder.AddAttribute(76, "class", "modal-headerclose ");
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
                builder.AddMarkupContent(78, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "modal-header modaltext");
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "modalstorng");
                builder.OpenElement(84, "strong");
                builder.AddContent(85, Term("sitemap.popup1-text-foundurl"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(89, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\" class=\"img-fluid\"></div>");
                builder.OpenElement(90, "div");
                builder.OpenElement(91, "label");
                builder.AddAttribute(92, "class", "labelmodaltext");
                builder.AddContent(93, Term("sitemap.popup1-text-thereare"));
                // N0 adds group separators, so 1234 shows as 1,234 in an English culture.
                builder.AddContent(94, Controller.Spider.SitemapLinksNotInCrawl.Count().ToString("N0"));
                builder.AddContent(95, Term("sitemap.popup1-text-urlsinsitemap"));
                builder.CloseElement();
                builder.AddMarkupContent(96, "<br>");
                builder.OpenElement(97, "label");
                builder.AddAttribute(98, "class", "labelmodaltext");
                builder.AddContent(99, Term("sitemap.popup1-text-doyouwantto"));
                builder.CloseElement();
                builder.AddMarkupContent(100, "<hr>");
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "d-flex align-items-center");
                builder.OpenElement(103, "input");
                builder.AddAttribute(104, "class", "form-check-input");
                builder.AddAttribute(105, "type", "checkbox");
                builder.AddAttribute(106, "id", "crawlNewUrls");
                builder.AddAttribute(107, "style", "margin-right: 10px; margin-bottom: 5px;");
                // checked plus an onchange binder forms a hand-written two-way bind: the box
                // reflects CrawlNewSitemapUrl and writes the new bool back when it changes.
                builder.AddAttribute(108, "checked", BindConverter.FormatValue(Controller.Spider.CrawlNewSitemapUrl));
                builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, value => Controller.Spider.CrawlNewSitemapUrl = value, Controller.Spider.CrawlNewSitemapUrl));
                // Tells the renderer that the browser changes checked itself, so later diffs
                // compare against the user's choice.
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.OpenElement(111, "label");
                builder.AddAttribute(112, "class", "form-check-labe");
                builder.AddAttribute(113, "for", "crawlNewUrls");
                builder.AddAttribute(114, "style", "color:#54687c; font-weight:600; font-size:medium;");
                builder.AddContent(115, Term("sitemap.popup1-text-crawlnewurlfound"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "modal-footer footer");
                builder.OpenElement(119, "button");
                builder.AddAttribute(120, "type", "button");
                builder.AddAttribute(121, "class", "btn btn-secondary modalbtnfontsize");
                builder.AddAttribute(122, "data-dismiss", "modal");
                // Crawl and Discard both clear the popup flags, so either button closes this
                // dialog.
                builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Crawl));
                builder.AddContent(124, Term("sitemap.popup1-btn-crawl"));
                builder.CloseElement();
                builder.OpenElement(126, "button");
                builder.AddAttribute(127, "type", "button");
                builder.AddAttribute(128, "class", "btn btn-primary modalbtnfontsize");
                builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Discard));
                builder.AddContent(130, Term("sitemap.popup1-btn-discard"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Same layout and actions as the not-in-crawl dialog, with its own texts; it is opened
            // by the URL-count check in ValidateSitemap.
            if (SitemapUrlCountExceeded)
            {
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "modal");
                builder.AddAttribute(133, "id", "basicModal");
                builder.AddAttribute(134, "tabindex", "-1");
                builder.AddAttribute(135, "style", "display: block;");
                builder.AddAttribute(136, "aria-modal", "true");
                builder.AddAttribute(137, "role", "dialog");
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "modal-dialog modal-dialog-centered ");
                builder.AddAttribute(140, "role", "document");
                builder.OpenElement(141, "div");
                builder.AddAttribute(142, "class", "modal-content");

                builder.OpenElement(143, "div");
                builder.AddAttribute(144, "class", "modal-headerdesign");
                builder.AddMarkupContent(145, "<div><img src=\"/images/modal/App-logo.png\" class=\"img-fluid\"></div>");
                builder.OpenElement(146, "button");
                builder.AddAttribute(147, "type", "button");
                builder.AddAttribute(148, "class", "modal-headerclose ");
                builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModel));
                builder.AddMarkupContent(150, "<img src=\"/images/modal/cancel-icon.png\" class=\"img-fluid\">");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "modal-header modaltext");
                builder.OpenElement(154, "div");
                builder.AddAttribute(155, "class", "modalstorng");
                builder.OpenElement(156, "strong");
                builder.AddContent(157, Term("sitemap.popup2-text-countexceeded"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(159, "div");
                builder.AddAttribute(160, "class", "modal-body bodydesign d-flex");
                builder.AddMarkupContent(161, "<div class=\"me-3 mt-1\"><img src=\"/images/modal/info.png\" class=\"img-fluid\"></div>");
                builder.OpenElement(162, "div");
                builder.OpenElement(163, "label");
                builder.AddAttribute(164, "class", "labelmodaltext");
                builder.AddContent(165, Term("sitemap.popup2-text-found"));
                builder.AddContent(166, " ");
                // The number shown is the spider's not-in-crawl count from the last comparison.
                builder.AddContent(167, Controller.Spider.SitemapLinksNotInCrawl.Count().ToString("N0"));
                builder.AddContent(168, " ");
                builder.AddContent(169, Term("sitemap.popup2-text-crawlingmaytaketime"));
                builder.CloseElement();
                builder.AddMarkupContent(170, "<br>");
                builder.OpenElement(171, "label");
                builder.AddAttribute(172, "class", "labelmodaltext");
                builder.AddContent(173, Term("sitemap.popup2-text-doyouwantto"));
                builder.CloseElement();
                builder.AddMarkupContent(174, "<hr>");
                builder.OpenElement(175, "div");
                builder.AddAttribute(176, "class", "d-flex align-items-center");
                builder.OpenElement(177, "input");
                builder.AddAttribute(178, "class", "form-check-input");
                builder.AddAttribute(179, "type", "checkbox");
                builder.AddAttribute(180, "id", "crawlNewUrls");
                builder.AddAttribute(181, "style", "margin-right: 10px; margin-bottom: 5px;");
                builder.AddAttribute(182, "checked", BindConverter.FormatValue(Controller.Spider.CrawlNewSitemapUrl));
                builder.AddAttribute(183, "onchange", EventCallback.Factory.CreateBinder(this, value => Controller.Spider.CrawlNewSitemapUrl = value, Controller.Spider.CrawlNewSitemapUrl));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.OpenElement(185, "label");
                builder.AddAttribute(186, "class", "form-check-labe");
                builder.AddAttribute(187, "for", "crawlNewUrls");
                builder.AddAttribute(188, "style", "color:#54687c; font-weight:600; font-size:medium;");
                builder.AddContent(189, Term("sitemap.popup2-text-crawlnewurlfound"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(191, "div");
                builder.AddAttribute(192, "class", "modal-footer footer");
                builder.OpenElement(193, "button");
                builder.AddAttribute(194, "type", "button");
                builder.AddAttribute(195, "class", "btn btn-secondary modalbtnfontsize");
                builder.AddAttribute(196, "data-dismiss", "modal");
                builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Crawl));
                builder.AddContent(198, Term("sitemap.popup2-btn-crawl"));
                builder.CloseElement();
                builder.OpenElement(200, "button");
                builder.AddAttribute(201, "type", "button");
                builder.AddAttribute(202, "class", "btn btn-primary modalbtnfontsize");
                builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Discard));
                builder.AddContent(204, Term("sitemap.popup2-btn-discard"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
