/*
 * Breaks crawled external links down by resource kind and draws the result as a donut chart. After
 * the first render, ExternalData counts external links whose resource name is Html, Javascript,
 * Stylesheet, Image or something else. CretedChart then sends those counts plus the total number
 * of external links to CreateDonutChart under "extarnalChart", a container that BuildRenderTree
 * renders only while a Spider exists. Once IsFirstRender is set, timer ticks repeat this through
 * InvokeAsync, and without a spider a placeholder prompt is shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static TarantulaDb.LinkManager;
using static Spider.Site;
using Tarantula_MAUI.Models;
using System.Security.Claims;
using System.Text.Json;

namespace Tarantula_MAUI.Views.LowerRight
{
    public class ExternalChart : BaseComponent
    {
        [Inject]
        private Invoke InvokeService { get; set; }

        [Inject]
        NavigationManager NavigationManager { get; set; }

        [Inject]
        Invoke Invoke { get; set; }

        public string JsonString { get; set; } = string.Empty;

        public List<RightPanelData> Extarnal { get; set; } = new List<RightPanelData>();

        /// <summary>
        /// Set in OnAfterRenderAsync and never cleared in this class; it gates the timer handler so
        /// no chart is drawn before the first render.
        /// </summary>
        public bool IsFirstRender { get; set; }
        protected override void OnInitialized()
        {
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsFirstRender = true;
                ExternalData();
            }
        }
        private void ExternalData()
        {
            if (Controller.Spider is not null)
            {
                // A new list on every call, so timer-driven refreshes replace the previous slices
                // instead of adding to them.
                Extarnal = new List<RightPanelData>();
                // The link values are copied into a list once, so all five counts run over the
                // same set of links.
                List<Link> link = Controller.Spider.Links.Values.ToList();
                // HTML
                RightPanelData data = new RightPanelData();
                data.Type = "HTML";
                // Because && binds tighter than ?:, this reads as (external and non-empty resource
                // name) ? name equals "Html" : false, so every non-external link counts as false;
                // Type and Resource are compared by their ToString names.
                int count = link.Count(x => x.Type.ToString() == TarantulaDb.LinkManager.Type.External.ToString() && !string.IsNullOrEmpty(x.Resource.ToString()) ? x.Resource.ToString().Equals("Html") : false);
                data.Count = count;
                Extarnal.Add(data);
                // Javascript
                RightPanelData data1 = new RightPanelData();
                data1.Type = "JavaScript";
                int count1 = link.Count(x => x.Type.ToString() == TarantulaDb.LinkManager.Type.External.ToString() && !string.IsNullOrEmpty(x.Resource.ToString()) ? x.Resource.ToString().Equals("Javascript") : false);
                data1.Count = count1;
                Extarnal.Add(data1);
                //CSS
                RightPanelData data2 = new RightPanelData();
                data2.Type = "CSS";
                // CSS is matched by the resource name "Stylesheet" and JavaScript by "Javascript";
                // both matches use exact, case-sensitive Equals.
                int count2 = link.Count(x => x.Type.ToString() == TarantulaDb.LinkManager.Type.External.ToString() && !string.IsNullOrEmpty(x.Resource.ToString()) ? x.Resource.ToString().Equals("Stylesheet") : false);
                data2.Count = count2;
                Extarnal.Add(data2);
                //Image
                RightPanelData data3 = new RightPanelData();
                data3.Type = "Image";
                int count3 = link.Count(x => x.Type.ToString() == TarantulaDb.LinkManager.Type.External.ToString() && !string.IsNullOrEmpty(x.Resource.ToString()) ? x.Resource.ToString().Equals("Image") : false);
                data3.Count = count3;
                Extarnal.Add(data3);
                // Other
                RightPanelData data4 = new RightPanelData();
                data4.Type = "Other";
                // "Other" takes every non-empty resource name that is not one of the four above,
                // so the five slices together cover all external links with a resource name.
                // Example: 8 Html, 4 Javascript, 2 Stylesheet, 3 Image and 3 of any other kind
                // give 8, 4, 2, 3, 3.
                int count4 = link.Count(x => x.Type.ToString() == TarantulaDb.LinkManager.Type.External.ToString() && !string.IsNullOrEmpty(x.Resource.ToString()) ? (!x.Resource.ToString().Equals("Image") && !x.Resource.ToString().Equals("Stylesheet") && !x.Resource.ToString().Equals("Javascript") && !x.Resource.ToString().Equals("Html")) : false);
                data4.Count = count4;
                Extarnal.Add(data4);
                CretedChart(Extarnal);
            }
        }
        private void CretedChart(List<RightPanelData> extarnalData)
        {
            var jsonDateSend = JsonSerializer.Serialize(extarnalData);
            // This total counts every external link, including any skipped above for an empty
            // resource name, so it can be larger than the sum of the five slices.
            var count = Controller.Spider.Links.Count(x => x.Value.Type == TarantulaDb.LinkManager.Type.External);
            InvokeService.CreateDonutChart("extarnalChart", jsonDateSend, count);
        }
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }
        void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // Both the re-render and the recount run on the component's dispatcher, not on the
                // timer thread.
                InvokeAsync(() => { StateHasChanged(); ExternalData(); });
            }
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The chart container gets sequence 0 and the placeholder gets 1 to 7, so switching
            // between the two branches is diffed as a change of content.
            if (Controller.Spider is not null)
            {
                builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"extarnalChart\"></div></div></div>");
            }
            else
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "card d-flex justify-content-center h-100");
                builder.AddAttribute(3, "style", "background-color:#f1f5f8;align-items: center;");
                builder.AddMarkupContent(4, "<img src=\"images/defultchart.png\" class=\"img-fluid mb-2\">");
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "mb-2 mx-2");
                builder.AddContent(7, Term("startacrawl"));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
