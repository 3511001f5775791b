/*
 * Draws a bar chart of four properties of the crawl's JavaScript resources. On first render, and
 * on each chart-timer tick after that, JavaScriptData takes a list copy of the spider's links
 * through GetLinks. It tallies the links whose resource is Javascript against each property.
 * CretedChart then serializes the four totals for the injected Invoke service, which draws them
 * into the "chartJavaScript" div. Until a crawl exists, BuildRenderTree shows a placeholder and no
 * chart data is built.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Tarantula_MAUI.Models;
using static TarantulaDb.LinkManager;
using static Tarantula_MAUI.Globals;

namespace Tarantula_MAUI.Views.LowerRight;

public class JavaScriptChart : BaseComponent
{
    /// <summary>
    /// This is a per-instance object held around each link's checks. It coordinates only with other
    /// locks taken on this same object inside this component.
    /// </summary>
    object locker = new object();
    [Inject]
    Invoke InvokeService { get; set; }
    [Inject]
    NavigationManager NavigationManager { get; set; }
    #region props
    [Inject]
    Invoke Invoke { get; set; }
    /// <summary>
    /// A copy of the spider's links. GetLinks replaces it wholesale on each refresh.
    /// </summary>
    public List<Link> Links { get; set; } = [];
    public List<RightPanelData> JavaScript { get; set; } = [];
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
            IsFirstRender = true;
            JavaScriptData();
        }
    }

    private void GetLinks()
    {
        // Copies the dictionary's values into a new list. When no crawl exists, the result is an
        // empty list rather than null.
        Links = Controller.Spider != null ? [.. Controller.Spider.Links.Values] : [];

    }
    private void JavaScriptData()
    {
        if (Controller.Spider != null)
        {
            GetLinks();
            JavaScript = [];
            RightPanelData d1 = new RightPanelData();
            RightPanelData d2 = new RightPanelData();
            RightPanelData d3 = new RightPanelData();
            RightPanelData d4 = new RightPanelData();
            
            int javaScriptCount = 0;
            int javaScriptContent = 0;
            int javaScriptNoIndex = 0;
            int javaScriptNoFollow = 0;
            // The four checks are independent, so one link can count in several bars. For example,
            // a Javascript resource with non-empty JavaScript text, NoIndex and NoFollow adds one
            // to three of the four totals. Links with any other resource fail every check and add
            // nothing.
            foreach (var link in Links)
            {
                lock (locker)
                {
                    if (!string.IsNullOrEmpty(link.JavaScript) && link.Resource == Resource.Javascript)
                    {
                        javaScriptCount++;
                    }
                    if (link.IsJavaScriptContent && link.Resource == Resource.Javascript)
                    {
                        javaScriptContent++;
                    }
                    if (link.NoIndex && link.Resource == Resource.Javascript)
                    {
                        javaScriptNoIndex++;
                    }
                    if (link.NoFollow && link.Resource == Resource.Javascript)
                    {
                        javaScriptNoFollow++;
                    }
                }
            }
            // Bars are added in this fixed order, which is the order the chart receives them.
            d1.Type = "Contains JavaScript Links";
            d1.Count = javaScriptCount;
            JavaScript.Add(d1);

            d2.Type = "Contains JavaScript Content";
            d2.Count = javaScriptContent;
            JavaScript.Add(d2);

            d3.Type = "Noindex";
            d3.Count = javaScriptNoIndex;
            JavaScript.Add(d3);

            d4.Type = "Nofollow";
            d4.Count = javaScriptNoFollow;
            JavaScript.Add(d4);

           
            CretedChart(JavaScript);
        }

    }
    private void CretedChart(List<RightPanelData> javascriptData)
    {
        // Default serialization keeps the property names, so each bar becomes an object with Type
        // and Count.
        var jsonJs = JsonSerializer.Serialize(javascriptData);
        InvokeService.createBarChart("chartJavaScript", jsonJs);
    }
    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Ticks are ignored until the first render has set IsFirstRender. InvokeAsync moves the
        // work onto the component's dispatcher, since the timer fires outside it.
        if (IsFirstRender)
        {
            InvokeAsync(() => { StateHasChanged(); JavaScriptData(); });
        }

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Controller.Spider != null)
        {
            // The id "chartJavaScript" must match the one CretedChart passes to createBarChart.
            builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"chartJavaScript\"></div></div></div>");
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
