/*
 * Builds the response-code donut chart from the links held by Controller.Spider. OnInitialized
 * registers Timer_Elapsed with the Chart area. The first OnAfterRenderAsync sets IsFirstRender and
 * draws, and later ticks re-render and redraw through InvokeAsync. Each draw copies the links and
 * runs eight filtered counts restricted to Internal and External links. It then serializes the
 * results to JSON and passes them, with the total link count, to InvokeService.CreateDonutChart
 * for the responseCodeChart div.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json;
using static Spider.Site;
using static TarantulaDb.PageManager;
using static TarantulaDb.LinkManager;
using System.Timers;
using Microsoft.AspNetCore.Components.Rendering;
using Type = TarantulaDb.LinkManager.Type;

namespace Tarantula_MAUI.Views.LowerRight
{
    public class ResponseCodeChart : BaseComponent
    {
        #region Properties/Injections
        [Inject] Models.Invoke InvokeService { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] Models.Invoke Invoke { get; set; }
        #endregion

        #region Public Members
        public string JsonString { get; set; } = string.Empty;

        #region Properties
        /// <summary>
        /// Is First Render or Not for Timer call
        /// </summary>
        public bool IsFirstRender { get; set; } = false;
        /// <summary>
        /// List of responsecode Data
        /// </summary>
        public List<RightPanelData> ResponseCode { get; set; } = new();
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
                // Called only after the first render, since the chart targets the
                // responseCodeChart div, which exists only once the Spider branch of
                // BuildRenderTree has rendered.
                ResponseCodeData();
            }
        }
        #endregion

        #endregion

        #region Private Members

        #region Methods
        /// <summary>
        /// For Preparing Responsecode Data
        /// </summary>
        private void ResponseCodeData()
        {
            // With no Spider nothing is rebuilt, and ResponseCode keeps its previous list.
            if(Controller.Spider != null){
                ResponseCode = new();
                // The List constructor copies the values, so all eight counts below read the same
                // snapshot, even though each Where is a separate pass over it.
                List<Link> data = new List<Link>(Controller.Spider.Links.Values);
                // Every bucket applies the same Internal-or-External filter, so links of any other
                // Type never appear in any segment.
                RightPanelData Blockedtxt = new()
                {
                    Type = "Blockedtxt",
                    Count = data.Where(x => x.BlockedByRobots && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(Blockedtxt);
                // Compared to 444 exactly; because 444 also lies in 400–499, such a link is
                // counted both here and in ClientError4xx.
                RightPanelData NoResponse = new()
                {
                    Type = "NoResponse",
                    Count = data.Where(x => x.StatusCode == 444 && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(NoResponse);
                // Only exactly 200 counts as Success; codes under 300 other than 200, such as 204,
                // fall into no status bucket.
                RightPanelData Success = new()
                {
                    Type = "Success",
                    Count = data.Where(x => Convert.ToInt64(x.StatusCode) == 200 && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(Success);
                RightPanelData Redirection3xx = new()
                {
                    Type = "Redirection3xx",
                    Count = data.Where(x => Convert.ToInt64(x.StatusCode) >= 300 && Convert.ToInt64(x.StatusCode) < 400 && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(Redirection3xx);
                RightPanelData ClientError4xx = new()
                {
                    Type = "ClientError4xx",
                    Count = data.Where(x => Convert.ToInt64(x.StatusCode) >= 400 && Convert.ToInt64(x.StatusCode) < 500 && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(ClientError4xx);
                // There is no upper bound: any code of 500 or more lands here, for example 503 or
                // 599.
                RightPanelData ServerError5xx = new()
                {
                    Type = "ServerError5xx",
                    Count = data.Where(x => Convert.ToInt64(x.StatusCode) >= 500 && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(ServerError5xx);
                // The flag-based buckets are independent of the status code, so a 200 link with
                // RedirectionJavaScript set is counted both in Success and here.
                RightPanelData RedirectionJavaScript = new()
                {
                    Type = "Redirection(JavaScript)",
                    Count = data.Where(x => x.RedirectionJavaScript && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(RedirectionJavaScript);
                RightPanelData RedirectionMetaRefresh = new()
                {
                    Type = "Redirection(MetaRefresh)",
                    Count = data.Where(x => x.RedirectionMetaRefresh && (x.Type == Type.Internal || x.Type == Type.External)).Count()
                };
                ResponseCode.Add(RedirectionMetaRefresh);

                CretedChart(ResponseCode);
            }
        }
        private void CretedChart(List<RightPanelData> responseCodeData)
        {
            string data = JsonSerializer.Serialize(responseCodeData);
            // The total passed is Controller.Spider.Links.Count(), which counts every link
            // whatever its Type or status, so the segments need not add up to it. For example, 10
            // links, 8 of them Internal with status 200 and 2 of another Type, give Success 8
            // against a total of 10.
            InvokeService.CreateDonutChart("responseCodeChart", data, Controller.Spider.Links.Count());
        }
        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // Each tick after the first render re-renders, so the placeholder gives way to the
                // chart div once Spider exists. It then recounts and redraws, all on the
                // component's dispatcher.
                InvokeAsync(() => { StateHasChanged(); ResponseCodeData(); });
            }
        }
        #endregion
        /// <summary>
        /// The chart branch emits one static markup block holding the responseCodeChart div. The
        /// placeholder branch builds the card element by element with the startacrawl text, using
        /// fixed sequence numbers for diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Controller.Spider != null)
            {
                __builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"responseCodeChart\"></div></div></div>");
            }
            else
            {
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
        /// JSON entry for one donut segment: Type names the segment and Count sets its size.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }

        #endregion
    }
}
