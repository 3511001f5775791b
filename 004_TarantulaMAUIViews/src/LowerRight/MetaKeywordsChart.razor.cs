/*
 * Draws a two-bar chart of meta-keywords issues among a crawl's internal pages. MetaKeyData counts
 * internal pages with no keywords and internal pages with multiple keywords tags, reading directly
 * from the spider's page-info pairs. CretedChart then serializes both totals for the Invoke
 * service to draw into "chartMetaKey". This runs after the first render and, once IsFirstRender is
 * set, on every chart-timer tick. Without a crawl, BuildRenderTree shows a placeholder.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Tarantula_MAUI.Models;
using static TarantulaDb.LinkManager;
using static Tarantula_MAUI.Globals;
using PageInfo = Spider.Site.PageInfo;
using Type = TarantulaDb.LinkManager.Type;

namespace Tarantula_MAUI.Views.LowerRight;

public class MetaKeywordsChart : BaseComponent
{
    private Dictionary<Link, PageInfo> PagesData { get; set; }
    object locker = new object();
    [Inject]
    Invoke InvokeService { get; set; }
    [Inject]
    NavigationManager NavigationManager { get; set; }
    [Inject]
    Invoke Invoke { get; set; }
    #region props

    public List<RightPanelData> MetaKeywords { get; set; } = [];
    public bool IsFirstRender { get; set; }
    #endregion
    public class RightPanelData
    {
        public string Type { get; set; }
        public int Count { get; set; }
    }
    protected override void OnInitialized()
    {
        Globals.ConnectTimer(Timer_Elapsed, Areas.Chart);
    }
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Counting runs before the flag is set, so timer refreshes begin only after the first
            // chart call has been made.
            MetaKeyData();
            IsFirstRender = true;
        }
    }

    private void MetaKeyData()
    {
        if (Controller.Spider != null)
        {
            MetaKeywords = [];
            RightPanelData d1 = new RightPanelData();
            RightPanelData d2 = new RightPanelData();
            int missing = 0, multiple = 0;
            lock (locker)
            {
                // The null-conditionals make a page with no Page object count as missing keywords.
                // If PageInfos itself is null, the count falls back to 0. For example, three
                // internal pages, one with keywords, one with empty keywords and one without a
                // Page, give a missing count of 2.
                missing = Controller.Spider?.PageInfos?.Where(x => x.Key.Type == Type.Internal && string.IsNullOrEmpty(x.Value?.Page?.MetaKeywords)).ToDictionary(x => x.Key, x => x.Value).Count() ?? 0;
                // Here a missing Page is treated as false, so such a page never counts as
                // multiple.
                multiple = Controller.Spider?.PageInfos?.Where(x => x.Key.Type == Type.Internal && (x.Value?.Page?.MultipleMetaKey ?? false)).ToDictionary(x => x.Key, x => x.Value).Count() ?? 0;                 
            }

            d1.Type = "Missing";
            d1.Count = missing;
            MetaKeywords.Add(d1);

            // Bars reach the chart in the order they are added.
            d2.Type = "Multiples";
            d2.Count = multiple;
            MetaKeywords.Add(d2);

            CretedChart(MetaKeywords);
        }

    }

    private void CretedChart(List<RightPanelData> urlData)
    {
        var jsonMetaKey = JsonSerializer.Serialize(urlData);
        // The id "chartMetaKey" must match the div emitted by BuildRenderTree.
        InvokeService.createBarChart("chartMetaKey", jsonMetaKey);
    }

    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (IsFirstRender)
        {
            // Ticks are ignored until IsFirstRender is set. InvokeAsync moves the refresh onto the
            // component's dispatcher, since the timer fires outside it.
            InvokeAsync(() => { StateHasChanged(); MetaKeyData(); });
        }

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Controller.Spider != null)
        {
            builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"chartMetaKey\"></div></div></div>");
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
