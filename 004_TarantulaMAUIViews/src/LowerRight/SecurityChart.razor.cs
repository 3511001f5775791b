/*
 * Builds the security bar chart from three collections held by Controller.Spider: links, pages and
 * page infos. OnInitialized registers Timer_Elapsed with the Chart area. The first
 * OnAfterRenderAsync sets IsFirstRender and draws, and later ticks re-render and redraw through
 * InvokeAsync. Each draw snapshots all three collections and tallies four link checks, three page
 * checks and four missing-header checks in separate loops. It packs the eleven counts into
 * RightPanelData entries in a fixed order, serializes them to JSON and passes them to
 * InvokeService.createBarChart for the chartSecuity div, which BuildRenderTree renders while
 * Spider is non-null.
 */
using Page = TarantulaDb.PageManager.Page;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using static Spider.Site;
using System.Text.Json;
using System.Timers;
using static TarantulaDb.LinkHeaderManager;
using static TarantulaDb.LinkManager;
using static TarantulaDb.PageManager;
using Type = TarantulaDb.LinkManager.Type;

namespace Tarantula_MAUI.Views.LowerRight
{
    public class SecurityChart : BaseComponent
    {
        #region Properties/Injections
        [Inject] Models.Invoke InvokeService { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] Models.Invoke Invoke { get; set; }
        /// <summary>
        /// Held around the body of each of the three counting loops in SecurityData; it is per
        /// instance, so it orders work only within this component.
        /// </summary>
        private object locker = new object();
        #endregion

        #region Public Members

        #region Properties
        /// <summary>
        /// Is First Render or Not for Timer call
        /// </summary>
        public bool IsFirstRender { get; set; } = false;
        /// <summary>
        /// Gets or sets the links.
        /// </summary>
        public List<Link> Links { get; set; } = new();
        /// <summary>
        /// Gets or sets the pages.
        /// </summary>
        public List<Page> Pages { get; set; } = new();
        /// <summary>
        /// Gets or sets the page infos.
        /// </summary>
        public List<PageInfo> PageInfos { get; set; } = new();
        /// <summary>
        /// List of Security Data
        /// </summary>
        public List<RightPanelData> Security { get; set; } = new();
        #endregion

        #region True Public Methods
        /// <summary>
        /// Called when [initialized].
        /// </summary>
        protected override void OnInitialized()
        {
            // Ticks before the first render are ignored by Timer_Elapsed because IsFirstRender is
            // still false.
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);

        }

        /// <summary>
        /// Method called after the rendering is complete.
        /// </summary>
        /// <param name="firstRender">if set to <c>true</c> [first render].</param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsFirstRender = true;
                // Drawn only after the first render, since createBarChart is given the
                // chartSecuity id and that div comes from BuildRenderTree's rendered markup.
                SecurityData();
            }
        }
        #endregion

        #endregion

        #region Private Members

        #region Methods
        /// <summary>
        /// To get the list of links from Spider.
        /// </summary>
        private void GetLinks()
        {
            // Each of the three getters copies the current values into a new list with ToList and
            // falls back to an empty list without a Spider, so SecurityData counts fixed
            // snapshots.
            Links = Controller.Spider != null ? Controller.Spider.Links.Values.ToList() : new List<Link>();
        }
        /// <summary>
        /// To get the list of pages from Spider.
        /// </summary>
        private void GetPages()
        {
            Pages = Controller.Spider != null ? Controller.Spider.Pages.Values.ToList() : new List<Page>();
        }
        /// <summary>
        /// To get the list of pageinfo from Spider.
        /// </summary>
        private void GetPageInfos()
        {
            PageInfos = Controller.Spider != null ? Controller.Spider.PageInfos.Values.ToList() : new List<PageInfo>();
        }
        /// <summary>
        /// For Preparing Security Data
        /// </summary>
        private void SecurityData()
        {
            // With no Spider nothing is recounted, and Security keeps its previous eleven entries.
            if(Controller.Spider != null){
                GetLinks();
                GetPages();
                GetPageInfos();
                // A new list on each call makes repeated ticks replace the bars rather than append
                // to them.
                Security = new List<RightPanelData>();
                RightPanelData httpLinks = new() { };
                RightPanelData httpsLinks = new() { };
                RightPanelData mixedContent = new() { };
                RightPanelData formURLInsecure = new() { };
                RightPanelData formOnHttp = new() { };
                RightPanelData unsafeCrossOrigin = new() { };
                RightPanelData protocol = new() { };
                RightPanelData hstsHeader = new() { };
                RightPanelData contentSecurity = new() { };
                RightPanelData xContentType = new() { };
                RightPanelData xFrame = new() { };
                var countHttpLinks = 0;
                var countHttpsLinks = 0;
                var countMixed = 0;
                var countFormHttp = 0;
                var countProtocol = 0;
                var countFormhttpsurls = 0;
                var countSafeCrossOrigin = 0;
                var countProtocolHSTS = 0;
                var countProtocolCSP = 0;
                var countProtocolContent = 0;
                var countProtocolX = 0;

                // Every check in this loop requires an Internal link, so External and other types
                // add to none of the four link totals.
                foreach (var link in Links)
                {
                    lock (locker)
                    {
                        if (link.Type.ToString().Equals(Type.Internal.ToString()) && !string.IsNullOrEmpty(link.Url.ToString()) && link.Protocol.ToString().Equals("http://"))
                        {
                            countHttpLinks++;
                        }
                        if (link.Type.ToString().Equals(Type.Internal.ToString()) && !string.IsNullOrEmpty(link.Url.ToString()) && link.Protocol.ToString().Equals("https://"))
                        {
                            countHttpsLinks++;
                        }
                        // Counted for every Internal link whose IsSecure is false, independently
                        // of the HTTP and HTTPS checks above; this total feeds the Form URL
                        // Insecure bar.
                        if (link.Type == Type.Internal && !link.IsSecure)
                        {
                            countFormhttpsurls++;
                        }
                        // countSafeCrossOrigin holds the number of Internal links with
                        // UnSafeCrossOriginLinks set and feeds the Unsafe Cross Origin Links bar.
                        if (link.Type.ToString().Equals(Type.Internal.ToString()) && link.UnSafeCrossOriginLinks)
                        {
                            countSafeCrossOrigin++;
                        }
                    }


                }
                // Page totals are page counts, as in the overview. For example, pages with 2 and 3
                // insecure forms add 2 to "Form on HTTP URL".
                foreach (var page in Pages)
                {
                    lock (locker)
                    {
                        if (page.MixedContent)
                        {
                            countMixed++;
                        }
                        if (page.FormHttpCount > 0)
                        {
                            countFormHttp++;
                        }
                        if (page.ProtocolRelativeLinksCount > 0)
                        {
                            countProtocol++;
                        }
                    }


                }
                // Only page infos whose Link is Internal are counted. Each of the four checks runs
                // separately, so one page missing all four headers adds 1 to every Missing bar.
                foreach (var pageInfo in PageInfos)
                {
                    lock (locker)
                    {
                        // All returns true on an empty Headers list, so a page with no recorded
                        // headers counts as missing HSTS, CSP, X-Content-Type-Options and
                        // X-Frame-Options alike. Names are matched with exact, case-sensitive
                        // string equality, so a header recorded as strict-transport-security does
                        // not count as present.
                        if (pageInfo.Headers.All(header => !header.Header.Equals("Strict-Transport-Security")) && pageInfo.Link.Type == Type.Internal)
                        {
                            countProtocolHSTS++;
                        }
                        if (pageInfo.Headers.All(header => !header.Header.Equals("Content-Security-Policy")) && pageInfo.Link.Type == Type.Internal)
                        {
                            countProtocolCSP++;
                        }
                        if (pageInfo.Headers.All(header => !header.Header.Equals("X-Content-Type-Options")) && pageInfo.Link.Type == Type.Internal)
                        {
                            countProtocolContent++;
                        }
                        if (pageInfo.Headers.All(header => !header.Header.Equals("X-Frame-Options")) && pageInfo.Link.Type == Type.Internal)
                        {
                            countProtocolX++;
                        }
                    }

                }

                // Eleven bars in a fixed order. Link and page totals interleave (HTTP, HTTPS,
                // Mixed Content, Form URL Insecure, Form on HTTP URL, Unsafe Cross Origin Links,
                // Protocol Relative Resource Links), followed by the four header totals.
                httpLinks.Type = "HTTP";
                httpLinks.Count = countHttpLinks;
                Security.Add(httpLinks);
                httpsLinks.Type = "HTTPS";
                httpsLinks.Count = countHttpsLinks;
                Security.Add(httpsLinks);
                mixedContent.Type = "Mixed Content";
                mixedContent.Count = countMixed;
                Security.Add(mixedContent);
                formURLInsecure.Type = "Form URL Insecure";
                formURLInsecure.Count = countFormhttpsurls;
                Security.Add(formURLInsecure);
                formOnHttp.Type = "Form on HTTP URL";
                formOnHttp.Count = countFormHttp;
                Security.Add(formOnHttp);
                unsafeCrossOrigin.Type = "Unsafe Cross Origin Links";
                unsafeCrossOrigin.Count = countSafeCrossOrigin;
                Security.Add(unsafeCrossOrigin);
                protocol.Type = "Protocol Relative Resource Links";
                protocol.Count = countProtocol;
                Security.Add(protocol);
                hstsHeader.Type = "Missing HSTS Header";
                hstsHeader.Count = countProtocolHSTS;
                Security.Add(hstsHeader);
                contentSecurity.Type = "Missing Content Security Policy Header";
                contentSecurity.Count = countProtocolCSP;
                Security.Add(contentSecurity);
                xContentType.Type = "Missing X Content Type Options Header";
                xContentType.Count = countProtocolContent;
                Security.Add(xContentType);
                xFrame.Type = "Missing X Frame Options Header";
                xFrame.Count = countProtocolX;
                Security.Add(xFrame);
                CretedChart(Security);
            }
        }
        private void CretedChart(List<RightPanelData> securityData)
        {
            // Default serializer options keep the property names, producing entries such as
            // {"Type":"HTTP","Count":12}.
            string data = JsonSerializer.Serialize(securityData);
            // The id matches the div rendered in BuildRenderTree; renaming one means renaming the
            // other.
            InvokeService.createBarChart("chartSecuity", data);

        }
        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // InvokeAsync runs the re-render and the recount on the component's dispatcher,
                // which StateHasChanged needs when it is called from a timer. The re-render swaps
                // the placeholder for the chart div once a Spider exists.
                InvokeAsync(() => { StateHasChanged(); SecurityData(); });
            }
        }
        #endregion
        /// <summary>
        /// Fixed sequence numbers in each branch let Blazor diff the tree, and the branch is chosen
        /// on each render from whether Spider is null.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Controller.Spider != null)
            {
                __builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"chartSecuity\"></div></div></div>");
            }
            else
            {
                // Placeholder card: an image plus the text Term gives for startacrawl, centered by
                // align-items.
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "card d-flex justify-content-center h-100");
                __builder.AddAttribute(3, "style", "background-color:#f1f5f8;align-items: center;");
                __builder.AddMarkupContent(4, "<img src=\"images/defultchart.png\" class=\"img-fluid mb-2\">\n        ");
                __builder.OpenElement(5, "span");
                __builder.AddAttribute(6, "class", "mb-2 mx-2");
                __builder.AddContent(7, Term("startacrawl"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        #endregion

        #region Public Nested Classes

        /// <summary>
        /// JSON entry for one bar; this nested type is separate from the same-named ones in the
        /// other chart components.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }

        #endregion
    }
}
