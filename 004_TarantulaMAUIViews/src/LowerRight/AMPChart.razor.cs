/*
 * Tallies AMP-related audit counts over the pages a crawl has collected and draws them as a bar
 * chart through a JavaScript call. Initialization registers Timer_Elapsed with the shared timer
 * for the chart area. After the first render, AMPData snapshots Controller.Spider's PageInfos and
 * counts fifteen categories into a RightPanelData list. It serializes that list to JSON and hands
 * it to InvokeService.createBarChart for the element "chartAMP". Later timer ticks rerender the
 * component and repeat the same computation, while BuildRenderTree emits either that chart
 * container or a placeholder, depending on whether a spider exists.
 */
namespace Tarantula_MAUI.Views.LowerRight
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using static Spider.Site;
    using static Tarantula_MAUI.Controller;
    using Tarantula_MAUI.Models;

    public class AMPChart : BaseComponent
    {
        /// <summary>
        /// Holds a fresh list on each refresh, so counting works on a snapshot rather than on the
        /// spider's live dictionary.
        /// </summary>
        public List<PageInfo> PageInfos { get; set; } = new List<PageInfo>();

        /// <summary>
        /// The counting loop body takes this lock.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// This is the bridge that chart creation goes through when it calls createBarChart.
        /// </summary>
        [Inject]
        Invoke InvokeService { get; set; }
        [Inject]
        NavigationManager NavigationManager { get; set; }
        [Inject]
        Invoke Invoke { get; set; }

        /// <summary>
        /// Receives a new list on every AMPData run, holding fifteen entries whose order is the
        /// order of the bars.
        /// </summary>
        public List<RightPanelData> AMP { get; set; } = new List<RightPanelData>();

        /// <summary>
        /// Until this is true, timer ticks do nothing, because the chart element and the scripts
        /// are not there yet.
        /// </summary>
        public bool IsFirstRender { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Registers Timer_Elapsed under the Chart area, so the periodic refresh comes from the
            // global timer and not from this component.
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // We cannot do any JS interop operations until this component have been rendered and JS records finished loading 
            if (firstRender)
            {
                // This is set before the first draw, so ticks arriving from then on may redraw.
                IsFirstRender = true;
                AMPData();
            }
        }
        private void GetPageInfos()
        {
            // ToList copies the dictionary's values into a new list, and a missing spider gives an
            // empty list, so the loop below never iterates a collection that is being changed.
            this.PageInfos = Controller.Spider != null ? Controller.Spider.PageInfos.Values.ToList() : new List<PageInfo>();
         
        }
        private async Task AMPData()
        {
            // With no spider nothing is recomputed or redrawn, and AMP keeps its previous
            // contents.
            if (Controller.Spider != null)
            {
                GetPageInfos();
                AMP = new List<RightPanelData>();
                RightPanelData NonAmpResPonse = new RightPanelData();
                RightPanelData NonAmplink = new RightPanelData();
                RightPanelData CanonicalNonAmp = new RightPanelData();
                RightPanelData NonIndexableCanonical = new RightPanelData();
                RightPanelData NonIndex = new RightPanelData();
                RightPanelData Index = new RightPanelData();

                RightPanelData CanonicalTag = new RightPanelData();
                RightPanelData AmpHtml = new RightPanelData();
                RightPanelData AmpHtmlTag = new RightPanelData();
                RightPanelData AmpHeadTag = new RightPanelData();
                RightPanelData AmpBodyTag = new RightPanelData();
                RightPanelData AmpMetaCharsetTag = new RightPanelData();
                RightPanelData AmpMetaViewPortTag = new RightPanelData();
                RightPanelData AmpTagScript = new RightPanelData();
                RightPanelData AmpTagBoilerplate = new RightPanelData();

                int NonAmpResPonseCount = 0;
                int NonAmplinkCount = 0;
                int CanonicalNonAmpCount = 0;
                int NonIndexableCanonicalCount = 0;
                int NonIndexCount = 0;
                int IndexCount = 0;
                int CanonicalTagCount = 0;
                int AmpHtmlCount = 0;
                int AmpHtmlTagCount = 0;
                int AmpHeadTagCount = 0;
                int AmpBodyTagCount = 0;
                int AmpMetaCharsetTagCount = 0;
                int AmpMetaViewPortTagCount = 0;
                int AmpTagScriptCount = 0;
                int AmpTagBoilerplateCount = 0;
                foreach (var pageInfo in PageInfos)
                {
                    lock (locker)
                    {
                        // A page with an AMP link whose status is anything but 200, for example
                        // 404 or 301, is counted here.
                        if (!string.IsNullOrEmpty(pageInfo?.Page?.AmpLink) && pageInfo?.Page?.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            NonAmpResPonseCount++;
                        }
                        // This counts pages with no AMP link at all, which makes it the complement
                        // of every AMP-link check further down.
                        if (string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            NonAmplinkCount++;
                        }
                        // This is a subset of the previous count, so CanonicalNonAmpCount can
                        // never exceed NonAmplinkCount.
                        if (string.IsNullOrEmpty(pageInfo.Page.AmpLink) && string.IsNullOrEmpty(pageInfo.Page.CanonicalLink))
                        {
                            CanonicalNonAmpCount++;
                        }
                        // This is a subset of NonIndexCount below, because it adds the need for a
                        // canonical link.
                        if(!pageInfo.Link.Indexable && !string.IsNullOrEmpty(pageInfo.Page.AmpLink) && !string.IsNullOrEmpty(pageInfo.Page.CanonicalLink))
                        {
                            NonIndexableCanonicalCount++;
                        }
                        // Together with the indexable branch this splits the AMP-linked pages, so
                        // NonIndex plus Index equals the number of pages with an AMP link. For 10
                        // pages, 4 of them with an AMP link and 1 of those non-indexable, the
                        // counts are Index 3, NonIndex 1 and NonAmplink 6.
                        if (!pageInfo.Link.Indexable && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            NonIndexCount++;
                        }
                        if (pageInfo.Link.Indexable && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            IndexCount++;
                        }
                        // From here on every tag check also needs an AMP link, so pages without
                        // one never add to the missing-tag counts.
                        if (string.IsNullOrEmpty(pageInfo.Page.AmpHtml) && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpHtmlCount++;
                        }
                        if (string.IsNullOrEmpty(pageInfo.Page.DocTypeHtml) && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpHtmlTagCount++;
                        }
                        if (!pageInfo.Page.HeadTag && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpHeadTagCount++;
                        }
                        if (!pageInfo.Page.BodyTag && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpBodyTagCount++;
                        }
                        if (!pageInfo.Page.Canonical && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            CanonicalTagCount++;
                        }
                        if (!pageInfo.Page.MetaCharset && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpMetaCharsetTagCount++;
                        }
                        if (!pageInfo.Page.MetaViewPort && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpMetaViewPortTagCount++;
                        }
                        if (!pageInfo.Page.AMPScript && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpTagScriptCount++;
                        }
                        if (!pageInfo.Page.AMPBoilerplate && !string.IsNullOrEmpty(pageInfo.Page.AmpLink))
                        {
                            AmpTagBoilerplateCount++;
                        }
                    }
                }
                // Each Type string becomes a bar label, and the order of these Add calls fixes the
                // order of the bars.
                NonAmpResPonse.Type = "Non-200Response";
                NonAmpResPonse.Count = NonAmpResPonseCount;
                AMP.Add(NonAmpResPonse);
                NonAmplink.Type = "Missing Non AMP Return Link";
                NonAmplink.Count = NonAmplinkCount;
                AMP.Add(NonAmplink);
                CanonicalNonAmp.Type = "Missing Canonical to Non AMP";
                CanonicalNonAmp.Count = CanonicalNonAmpCount;
                AMP.Add(CanonicalNonAmp);
                NonIndexableCanonical.Type = "Non Indexable Canonical";
                NonIndexableCanonical.Count = NonIndexableCanonicalCount;
                AMP.Add(NonIndexableCanonical);
                NonIndex.Type = "Non-Indexable";
                NonIndex.Count = NonIndexCount;
                AMP.Add(NonIndex);
                Index.Type = "Indexable";
                Index.Count = IndexCount;
                AMP.Add(Index);

                // The second group lists missing-tag findings, each limited to pages that have an
                // AMP link.
                AmpHtml.Type = "Missing html amp Tag";
                AmpHtml.Count = AmpHtmlCount;
                AMP.Add(AmpHtml);
                AmpHtmlTag.Type = "Missing doctype Html Tag";
                AmpHtmlTag.Count = AmpHtmlTagCount;
                AMP.Add(AmpHtmlTag);
                AmpHeadTag.Type = "Missing head Tag";
                AmpHeadTag.Count = AmpHeadTagCount;
                AMP.Add(AmpHeadTag);
                AmpBodyTag.Type = "Missing body Tag";
                AmpBodyTag.Count = AmpBodyTagCount;
                AMP.Add(AmpBodyTag);
                CanonicalTag.Type = "Missing Canonical";
                CanonicalTag.Count = CanonicalTagCount;
                AMP.Add(CanonicalTag);
                AmpMetaCharsetTag.Type = "Missing metacharset Tag";
                AmpMetaCharsetTag.Count = AmpMetaCharsetTagCount;
                AMP.Add(AmpMetaCharsetTag);
                AmpMetaViewPortTag.Type = "Missing metaviewport Tag";
                AmpMetaViewPortTag.Count = AmpMetaViewPortTagCount;
                AMP.Add(AmpMetaViewPortTag);
                AmpTagScript.Type = "Missing AMP Script";
                AmpTagScript.Count = AmpTagScriptCount;
                AMP.Add(AmpTagScript);
                AmpTagBoilerplate.Type = "Missing AMP Boilerplate";
                AmpTagBoilerplate.Count = AmpTagBoilerplateCount;
                AMP.Add(AmpTagBoilerplate);
                // The chart is redrawn only after all fifteen entries have been added.
                await CretedChart(AMP);
            }
        }
        private async Task CretedChart(List<RightPanelData> ampData)
        {
            // System.Text.Json keeps the property names by default, so the script receives objects
            // shaped like {"Type":...,"Count":...}.
            string json = System.Text.Json.JsonSerializer.Serialize(ampData);
            // The "chartAMP" id must match the div that BuildRenderTree writes in the spider
            // branch, otherwise the script has no element to draw into.
            await InvokeService.createBarChart("chartAMP", json);
        }
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // InvokeAsync moves the work from the timer thread onto the renderer's context,
                // which StateHasChanged needs; AMPData then rebuilds the counts and redraws the
                // chart.
                InvokeAsync(() => { StateHasChanged(); AMPData(); });
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Which branch renders depends on the spider at render time, and a tick's
            // StateHasChanged can switch from the placeholder to the chart container.
            if (Controller.Spider != null)
            {
                // Plain markup with a fixed id, which the chart script fills after render.
                builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"chartAMP\"></div></div></div>");
                return;
            }
            // When there is no spider, a placeholder image and prompt text take the chart's place
            // in the same card styling.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "card d-flex justify-content-center h-100");
            builder.AddAttribute(3, "style", "background-color:#f1f5f8;align-items: center;");
            builder.AddMarkupContent(4, "<img src=\"images/defultchart.png\" class=\"img-fluid mb-2\">\n        ");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "mb-2 mx-2");
            // The text shown is whatever Term returns for the key "startacrawl".
            builder.AddContent(7, Term("startacrawl"));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The payload for one bar, a label and a count, serialized as it stands for the chart
        /// script.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }
    }
}
