/*
 * Counts crawled internal links and pages by robots directive and draws the counts as a bar chart.
 * After the first render, DirectivesData builds nine label/count entries from Controller.Spider's
 * Links and PageInfos. It serializes them and hands them to createBarChart under the
 * "chartDirectives" element id, which BuildRenderTree emits only while a Spider exists. The shared
 * chart timer then repeats the counting and drawing through InvokeAsync, but only after
 * IsFirstRender has been set. Without a spider, a placeholder image and the "startacrawl" prompt
 * are shown instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static TarantulaDb.LinkManager;
using Tarantula_MAUI.Models;
using System.Security.Claims;
using System.Text.Json;

namespace Tarantula_MAUI.Views.LowerRight
{
    public class DirectivesChart : BaseComponent
    {
        [Inject]
        private Invoke InvokeService { get; set; }

        [Inject]
        NavigationManager NavigationManager { get; set; }

        [Inject]
        Invoke Invoke { get; set; }

        /// <summary>
        /// Set to true in OnAfterRenderAsync and never cleared in this class; it keeps the timer
        /// handler from charting before the first render has completed.
        /// </summary>
        public bool IsFirstRender { get; set; }

        public List<RightPanelData> Directive { get; set; } = new List<RightPanelData>();

        protected override void OnInitialized()
        {
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }
        /// <summary>
        /// Charting waits until after the first render because the interop call targets the
        /// chartDirectives div produced by BuildRenderTree; if Spider is still null at this point,
        /// nothing is drawn until a later timer tick runs DirectivesData again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsFirstRender = true;
                DirectivesData();
            }
        }
        private void DirectivesData()
        {
            // With no spider there is nothing to count: Directive keeps its previous contents and
            // no chart call is made.
            if (Controller.Spider is not null)
            {
                RightPanelData data = new RightPanelData();
                // A new list is built on every call, so repeated timer ticks replace the previous
                // bars instead of appending to them.
                Directive = new List<RightPanelData>();
                data.Type = "All";
                // "All" counts every internal link; the Index/NoIndex and Follow/No Follow pairs
                // each split that same set on a boolean flag, so each pair adds up to All.
                int count = Controller.Spider.Links.Values.Where(x => x.Type == TarantulaDb.LinkManager.Type.Internal).ToList().Count;
                data.Count = count;
                Directive.Add(data);
                //Index
                RightPanelData dataIndex = new RightPanelData();
                dataIndex.Type = "Index";
                // Example: 10 internal links, 3 of them with NoIndex set, give All 10, Index 7 and
                // NoIndex 3.
                int countIndex = Controller.Spider.Links.Values.Where(x => x.Type == TarantulaDb.LinkManager.Type.Internal && x.NoIndex == false).ToList().Count;
                dataIndex.Count = countIndex;
                Directive.Add(dataIndex);
                //NoIndex
                RightPanelData dataNoindex = new RightPanelData();
                dataNoindex.Type = "NoIndex";
                int countNoindex = Controller.Spider.Links.Values.Where(x => x.Type == TarantulaDb.LinkManager.Type.Internal && x.NoIndex == true).ToList().Count;
                dataNoindex.Count = countNoindex;
                Directive.Add(dataNoindex);
                //Follow
                RightPanelData dataFollow = new RightPanelData();
                dataFollow.Type = "Follow";
                int countFollow = Controller.Spider.Links.Values.Where(x => x.Type == TarantulaDb.LinkManager.Type.Internal && x.NoFollow == false).ToList().Count;
                dataFollow.Count = countFollow;
                Directive.Add(dataFollow);
                //NoFollow
                RightPanelData dataNofollow = new RightPanelData();
                dataNofollow.Type = "No Follow";
                int countNofollow = Controller.Spider.Links.Values.Where(x => x.Type == TarantulaDb.LinkManager.Type.Internal && x.NoFollow == true).ToList().Count;
                dataNofollow.Count = countNofollow;
                Directive.Add(dataNofollow);
                //No Archive
                RightPanelData dataNoArchive = new RightPanelData();
                dataNoArchive.Type = "No Archive";
                // The last four counts come from PageInfos rather than Links and use substring
                // matches on the lower-cased MetaRobots text, so a page with "NOARCHIVE,
                // nosnippet" counts toward both No Archive and No Snippet; null or empty
                // MetaRobots is filtered out before ToLower is called.
                int countNoarchive = Controller.Spider.PageInfos.Values.Where(x => x.Link.Type == TarantulaDb.LinkManager.Type.Internal && !string.IsNullOrEmpty(x.Page.MetaRobots) && x.Page.MetaRobots.ToLower().Contains("noarchive")).ToList().Count;
                dataNoArchive.Count = countNoarchive;
                Directive.Add(dataNoArchive);
                //No Snippet
                RightPanelData dataNoSnippet = new RightPanelData();
                dataNoSnippet.Type = "No Snippet";
                int countNoSnippet = Controller.Spider.PageInfos.Values.Where(x => x.Link.Type == TarantulaDb.LinkManager.Type.Internal && !string.IsNullOrEmpty(x.Page.MetaRobots) && x.Page.MetaRobots.ToLower().Contains("nosnippet")).ToList().Count;
                dataNoSnippet.Count = countNoSnippet;
                Directive.Add(dataNoSnippet);
                //Max Image Preview
                RightPanelData dataImagePreview = new RightPanelData();
                dataImagePreview.Type = "Max Image Preview";
                // Contains matches only the directive name, so "max-image-preview:none" and
                // "max-image-preview:large" are counted alike.
                int countImagePreview = Controller.Spider.PageInfos.Values.Where(x => x.Link.Type == TarantulaDb.LinkManager.Type.Internal && !string.IsNullOrEmpty(x.Page.MetaRobots) && x.Page.MetaRobots.ToLower().Contains("max-image-preview")).ToList().Count;
                dataImagePreview.Count = countImagePreview;
                Directive.Add(dataImagePreview);
                // Max Video Preview
                RightPanelData dataVideoPreview = new RightPanelData();
                dataVideoPreview.Type = "Max Video Preview";
                int countVidioPreview = Controller.Spider.PageInfos.Values.Where(x => x.Link.Type == TarantulaDb.LinkManager.Type.Internal && !string.IsNullOrEmpty(x.Page.MetaRobots) && x.Page.MetaRobots.ToLower().Contains("max-video-preview")).ToList().Count;
                dataVideoPreview.Count = countVidioPreview;
                Directive.Add(dataVideoPreview);
                // The order in which entries were added above is the order in which the bars are
                // sent.
                CretedChart(Directive);
            }
        }
        private void CretedChart(List<RightPanelData> directiveData)
        {
            var jsonDateSend = JsonSerializer.Serialize(directiveData);
            InvokeService.createBarChart("chartDirectives", jsonDateSend);
        }
        /// <summary>
        /// Nested in this component, so it is a separate type from the same-named classes in the
        /// other chart components even though its JSON shape is the same.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }
        void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on the timer thread and re-renders through InvokeAsync, recomputing counts and
            // redrawing the chart while the crawl progresses.
            if (IsFirstRender)
            {
                InvokeAsync(() => { StateHasChanged(); DirectivesData(); });
            }
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The branch follows whether Spider is present at render time; the chart container
            // uses sequence 0 and the placeholder uses 1 to 7, so the diff treats the two as
            // different content when a crawl starts.
            if (Controller.Spider is not null)
            {
                builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"chartDirectives\"></div></div></div>");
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
