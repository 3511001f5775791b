/*
 * Tallies crawled pages by canonical-tag status and passes the counts to a JavaScript bar chart.
 * After the first render, the component sets IsFirstRender and builds the chart data. The handler
 * given to Globals.ConnectTimer for Areas.Chart then rebuilds it on each tick, but only once that
 * flag is set. Each pass counts the spider's PageInfos per flag, wraps each count in a
 * RightPanelData row, serializes the rows to JSON and sends them to createBarChart.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using Tarantula_MAUI.Models;
using Spider;
using static Tarantula_MAUI.Globals;
using System.Text.Json;
using System.Threading;

namespace Tarantula_MAUI.Views.LowerRight
{
    public partial class CanonicalsChart : BaseComponent
    {

        [Inject]
        private Invoke InvokeService { get; set; }


        [Inject]
        private NavigationManager NavigationManager { get; set; }


        [Inject]
        private Invoke Invoke { get; set; }


        /// <summary>
        /// Stays false until OnAfterRenderAsync first runs, so timer ticks that arrive earlier do
        /// nothing.
        /// </summary>
        public bool IsFirstRender { get; set; }

        public List<Site.PageInfo> PageInfos { get; set; } = new List<Site.PageInfo>();


        public List<RightPanelData> CanonicalLink { get; set; } = new List<RightPanelData>();

        private object locker = new object();
        protected override void OnInitialized()
        {
            Globals.ConnectTimer(Timer_Elapsed, Areas.Chart);
        }

        private void GetPageInfos()
        {
            // Returns an empty list when no spider exists; the counts in CanonicalsData read the
            // dictionary directly rather than this list.
            PageInfos = Controller.Spider != null ? Controller.Spider.PageInfos.Values.ToList() : new List<Site.PageInfo>();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The first build waits for the first render, when the rendered markup exists for the
            // chart call to target.
            if (firstRender)
            {
                IsFirstRender = true;
                CanonicalsData();
            }

        }

        void CanonicalsData()
        {
            // With no spider nothing is rebuilt, so whatever chart was drawn last stays on screen.
            if (Controller.Spider != null)
            {
                GetPageInfos();
                CanonicalLink = new List<RightPanelData>();
                var containsCanonical = new RightPanelData();
                var selfReferencing = new RightPanelData();
                var canonicalised = new RightPanelData();
                var missing = new RightPanelData();
                var multiple = new RightPanelData();
                var multipleConflicting = new RightPanelData();
                var canonicalIsRelative = new RightPanelData();
                int containsCanonicalCount = 0;
                int selfReferencingCount = 0;
                int canonicalisedCount = 0;
                int missingCount = 0;
                int multipleCount = 0;
                int multipleConflictingCount = 0;
                int canonicalIsRelativeCount = 0;
              
                // Every predicate compares the nullable flag with true or false, so an entry whose
                // Value or Page is null matches none of them; Select and ToList only materialise,
                // leaving the count equal to the matching entries, and ?? 0 covers a null
                // PageInfos.
                containsCanonicalCount =Controller.Spider?.PageInfos?
                .Where(kv => kv.Value?.Page?.Canonical == true)
                .Select(x => x.Value?.Link).ToList().Count ?? 0;

                selfReferencingCount = Controller.Spider?.PageInfos?
                    .Where(kv => kv.Value?.Page?.SelfReferencingCanonical == true)
                    .Select(x => x.Value.Link).ToList().Count ?? 0;

                canonicalisedCount= Controller.Spider?.PageInfos?
                       .Where(kv => kv.Value?.Page?.Canonicalized == true)
                       .Select(x => x.Value.Link).ToList().Count ?? 0;

                // Missing tests for false rather than "not true", so pages with no Page object
                // fall in neither bucket: of 10 pages with 6 true, 3 false and 1 null Page,
                // Contains Canonical is 6 and Missing is 3.
                missingCount = Controller.Spider?.PageInfos?
                       .Where(kv => kv.Value?.Page?.Canonical==false)
                       .Select(x => x.Value.Link).ToList().Count ?? 0;

                multipleCount= Controller.Spider?.PageInfos?
                        .Where(kv => kv.Value?.Page?.MultipleCanonicals == true)
                        .Select(x => x.Value.Link).ToList().Count ?? 0;

                multipleConflictingCount = Controller.Spider?.PageInfos?
                        .Where(kv =>kv.Value?.Page?.MultipleConflictingCanonicals == true)
                        .Select(x => x.Value.Link).ToList().Count ?? 0;

                canonicalIsRelativeCount = Controller.Spider?.PageInfos?
                        .Where(kv =>kv.Value?.Page?.RelativeCanonical == true)
                        .Select(x => x.Value.Link).ToList().Count ?? 0;

                // Rows are added in a fixed order, and the chart receives them in that same order.
                containsCanonical.Type = "Contains Canonical";
                containsCanonical.Count= containsCanonicalCount;
                CanonicalLink.Add(containsCanonical);

                selfReferencing.Type = "Self Referencing";
                selfReferencing.Count= selfReferencingCount;
                CanonicalLink.Add(selfReferencing);


                canonicalised.Type = "Canonicalised";
                canonicalised.Count = canonicalisedCount;
                CanonicalLink.Add(canonicalised);


                missing.Type = "Missing";
                missing.Count = missingCount;
                CanonicalLink.Add(missing);


                multiple.Type = "Multiple";
                multiple.Count = multipleCount;
                CanonicalLink.Add(multiple);


                multipleConflicting.Type = "Multiple Conflicting";
                multipleConflicting.Count = multipleConflictingCount;
                CanonicalLink.Add(multipleConflicting);

              
                canonicalIsRelative.Type = "Canonical Is Relative";
                canonicalIsRelative.Count = canonicalIsRelativeCount;
                CanonicalLink.Add(canonicalIsRelative);

                CretedChart(CanonicalLink);
            }
        }

        void CretedChart(List<RightPanelData> canonicalsData)
        {

            // Default serializer options keep the property names as written, producing for example
            // [{"Type":"Contains Canonical","Count":6},…].
            string data = System.Text.Json.JsonSerializer.Serialize(canonicalsData);

            InvokeService.createBarChart("chartCanonicals",
              data);
        }

        /// <summary>
        /// One bar of the chart: a display label and the number of pages counted for it.
        /// </summary>
        public class RightPanelData
        {

            public string Type { get; set; }

            public int Count { get; set; }
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this.IsFirstRender)
            {
                // The timer runs off the render thread, so the re-render and rebuild are
                // marshalled through InvokeAsync onto the component's dispatcher.
                InvokeAsync(() => { StateHasChanged(); CanonicalsData(); });
            }
        }
    }
}
