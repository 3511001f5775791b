/*
 * Renders a centered placeholder card with a fixed image and the localized text looked up by
 * Term("clicktheseoeliment"), and registers Timer_Elapsed with the shared chart timer area.
 * CreateChart serializes DefultData to JSON and passes it to the donut chart interop under the
 * element id "defultChart".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Tarantula_MAUI.Models;
using System.Security.Claims;
using System.Text.Json;

namespace Tarantula_MAUI.Views.LowerRight
{
    public class DefultChart : BaseComponent
    {
        [Inject]
        private Invoke InvokeService { get; set; }

        [Inject]
        NavigationManager NavigationManager { get; set; }

        [Inject]
        Invoke Invoke { get; set; }

        public List<RightPanelData> DefultData { get; set; } = new List<RightPanelData>();

        protected override void OnInitialized()
        {
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }
        void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
        }
        private void CreateChart()
        {
            string jsonData = JsonSerializer.Serialize(DefultData);
            // The id passed here must match the id attribute written in BuildRenderTree, so that
            // the chart can find its container; the third argument is passed as 0.
            InvokeService.CreateDonutChart("defultChart", jsonData, 0);
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers 0 to 7 are fixed literals, which lets Blazor's diffing match
            // this markup from one render to the next.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card d-flex justify-content-center h-100");
            builder.AddAttribute(2, "style", "background-color:#f1f5f8;align-items: center;");
            builder.AddAttribute(3, "id", "defultChart");
            builder.AddMarkupContent(4, "<img src=\"images/defultchart.png\" class=\"img-fluid mb-2\">");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "mb-2 mx-2");
            builder.AddContent(7, Term("clicktheseoeliment"));
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Serialized with default options, each instance becomes one chart slice made of a Type
        /// label and its Count.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }
    }
}
