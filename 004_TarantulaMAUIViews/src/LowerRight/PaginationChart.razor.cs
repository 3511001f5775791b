/*
 * Builds the pagination bar chart for the lower-right panel from the links held by
 * Controller.Spider. OnInitialized hands Timer_Elapsed to Globals.ConnectTimer under the Chart
 * area. The first OnAfterRenderAsync sets IsFirstRender and draws once, and every later tick
 * redraws on the component's dispatcher. Each draw snapshots the links, counts seven per-link
 * flags into RightPanelData entries, serializes them to JSON and passes them to
 * InvokeService.createBarChart with the id of the div that BuildRenderTree emits. While Spider is
 * null nothing is drawn, and the markup shows a placeholder instead of that div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json;
using System.Timers;
using static TarantulaDb.LinkManager;

namespace Tarantula_MAUI.Views.LowerRight
{
    public class PaginationChart : BaseComponent
    {
        #region Properties/Injections
        [Inject] Models.Invoke InvokeService { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] Models.Invoke Invoke { get; set; }
        /// <summary>
        /// Taken around the flag checks for each link in PaginationData; it is a per-instance
        /// object, so it orders work only within this component.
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
        /// List of Pagination Data
        /// </summary>
        public List<RightPanelData> Pagination { get; set; } = new();
        #endregion

        #region True Public Methods
        /// <summary>
        /// Called when [initialized].
        /// </summary>
        protected override void OnInitialized()
        {
            // Ticks that arrive before the first render reach Timer_Elapsed but do nothing,
            // because it waits for IsFirstRender.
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
                // Set once and never cleared, so from here on every timer tick rebuilds and
                // redraws the chart.
                IsFirstRender = true;
                // Drawing waits for the first render because createBarChart is given the id
                // chartPagination, and that div exists only once BuildRenderTree's markup has been
                // rendered.
                PaginationData();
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
            // ToList copies the current values into a new list, so the counting loop works on a
            // fixed snapshot; with no Spider the list is empty.
            Links = Controller.Spider != null ? Controller.Spider.Links.Values.ToList() : new List<Link>();
        }
        /// <summary>
        /// For Preparing Pagination Data
        /// </summary>
        private void PaginationData()
        {
            // When Spider is null nothing is rebuilt or redrawn, and Pagination keeps whatever the
            // last successful call produced.
            if(Controller.Spider!= null)
            {
                GetLinks();
                // A fresh list on each call keeps repeated timer ticks from appending a second set
                // of seven bars.
                Pagination = new List<RightPanelData>();
                RightPanelData paginationLinks = new() { };
                RightPanelData firstPage = new() { };
                RightPanelData paginatedPage = new() { };
                RightPanelData paginatedURLInAnchor = new() { };
                RightPanelData paginationURLNon200 = new() { };
                RightPanelData paginationUnlinked = new() { };
                RightPanelData nonIndexable = new() { };
                var countPagination = 0;
                var countFirstPage = 0;
                var countPagintedPage = 0;
                var countInAnchorYes = 0;
                var countNon200StatusCode = 0;
                var countUnlinkedPagination = 0;
                var countNonIndexable = 0;
                // Each flag is tested on its own, so one link can raise several counters. For
                // example, a link with Pagination and IsFirstPage both true adds 1 to both
                // Contains Pagination and First Page, so bar totals can exceed the number of
                // links.
                foreach (var link in Links)
                {
                    lock (locker)
                    {
                        if (link.Pagination)
                        {
                            countPagination++;
                        }
                        if (link.IsFirstPage)
                        {
                            countFirstPage++;
                        }
                        if (link.IsPaginatedPage)
                        {
                            countPagintedPage++;
                        }
                        if (link.IsPgURLNotInAnchor)
                        {
                            countInAnchorYes++;
                        }
                        if (link.IsNon200)
                        {
                            countNon200StatusCode++;
                        }
                        if (link.UnlinkedPagination)
                        {
                            countUnlinkedPagination++;
                        }
                        if (link.NonIndexablePagination)
                        {
                            countNonIndexable++;
                        }
                    }

                }
                // Bars are added in a fixed order, seven entries per call, and the Type text is
                // the label the chart receives.
                paginationLinks.Type = "Contains Pagination";
                paginationLinks.Count = countPagination;
                Pagination.Add(paginationLinks);
                firstPage.Type = "First Page";
                firstPage.Count = countFirstPage;
                Pagination.Add(firstPage);
                paginatedPage.Type = "Paginated 2+ Pages";
                paginatedPage.Count = countPagintedPage;
                Pagination.Add(paginatedPage);
                paginatedURLInAnchor.Type = "Pagination URL Not In Anchor Tag";
                paginatedURLInAnchor.Count = countInAnchorYes;
                Pagination.Add(paginatedURLInAnchor);
                paginationURLNon200.Type = "Non-200 Pagination URL";
                paginationURLNon200.Count = countNon200StatusCode;
                Pagination.Add(paginationURLNon200);
                paginationUnlinked.Type = "Unlinked Pagination URL";
                paginationUnlinked.Count = countUnlinkedPagination;
                Pagination.Add(paginationUnlinked);
                nonIndexable.Type = "Non-Indexable";
                nonIndexable.Count = countNonIndexable;
                Pagination.Add(nonIndexable);
                CretedChart(Pagination);
            }
        }
        private void CretedChart(List<RightPanelData> paginationData)
        {
            // Default System.Text.Json options keep the declared property names, giving an array
            // such as [{"Type":"Contains Pagination","Count":4}, ...].
            string data = JsonSerializer.Serialize(paginationData);
            InvokeService.createBarChart("chartPagination", data);

        }
        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // InvokeAsync runs this work on the component's dispatcher, which StateHasChanged
                // needs when it is called from a timer. The re-render lets the markup switch from
                // the placeholder to the chart div once Spider appears, and the rebuild then
                // redraws with fresh counts.
                InvokeAsync(() => { StateHasChanged(); PaginationData(); });
            }
        }
        #endregion
        /// <summary>
        /// Both branches use fixed sequence numbers so that Blazor's diffing can match elements
        /// between renders. The branch is chosen again on every render from whether Spider is null.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Controller.Spider != null)
            {
                __builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"chartPagination\"></div></div></div>");
            }
            else
            {
                // Placeholder shown until a crawl exists: an image plus the text Term returns for
                // the startacrawl key.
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
        /// Entry serialized for the chart: Type is the bar label and Count is its value.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }

        #endregion
    }
}
