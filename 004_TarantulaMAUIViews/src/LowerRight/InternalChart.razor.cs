/*
 * Draws a donut chart of a crawl's internal links, split by resource kind. After the first render,
 * and then on each tick of the chart timer, InternalData takes a list copy of the spider's links
 * and counts internal links in five resource categories. CreateChart then serializes those counts
 * and passes them to the injected Invoke service, along with the id of the div that
 * BuildRenderTree emits. Timer ticks do nothing until IsFirstRender is set. While no crawl exists,
 * BuildRenderTree shows a placeholder instead of the chart container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Tarantula_MAUI.Models;
using static Tarantula_MAUI.Globals;

namespace Tarantula_MAUI.Views.LowerRight;

public class InternalChart : BaseComponent
{
    [Inject]
    Invoke InvokeService { get; set; }
    [Inject]
    NavigationManager NavigationManager { get; set; }
    #region props
    [Inject]
    Invoke Invoke { get; set; }
    /// <summary>
    /// Holds one entry per category. InternalData rebuilds it from scratch on every refresh, so
    /// counts never carry over from one timer tick to the next.
    /// </summary>
    public List<RightPanelData> Internal { get; set; } = [];
    public bool IsFirstRender { get; set; }
    #endregion
    public class RightPanelData
    {
        public string Type { get; set; }
        public int Count { get; set; }
    }
    protected override void OnInitialized()
    {
        // Registers Timer_Elapsed with the shared timer for the chart area. The handler ignores
        // ticks until the first render has finished.
        Globals.ConnectTimer(Timer_Elapsed, Areas.Chart);
    }
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            IsFirstRender = true;
            InternalData();
        }
    }
    /// <summary>
    /// While no crawl exists, Internal and the chart are left unchanged.
    /// </summary>
    private void InternalData()
    {
        if (Controller.Spider != null)
        {
            Internal = [];
            // Copying the values into a new list lets all five counts below read the same set of
            // links instead of the live collection.
            var links = new List<TarantulaDb.LinkManager.Link>(Controller.Spider.Links.Values);

            var d1 = new RightPanelData();
            d1.Type = "HTML";
            // Type and resource are compared by their names. A link counts here only when its type
            // is Internal and its resource is Html. A link has a single resource, so each internal
            // link lands in at most one of the five categories.
            int htmlCount = links.Count(x => x.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && !string.IsNullOrEmpty(x.Resource.ToString()) && x.Resource.ToString().Equals(TarantulaDb.LinkManager.Resource.Html.ToString()));
            d1.Count = htmlCount;
            Internal.Add(d1);

            var d2 = new RightPanelData();
            d2.Type = "JavaScript";
            int scriptCount = links.Count(x => x.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && !string.IsNullOrEmpty(x.Resource.ToString()) && x.Resource.ToString().Equals(TarantulaDb.LinkManager.Resource.Javascript.ToString()));
            d2.Count = scriptCount;
            Internal.Add(d2);

            var d3 = new RightPanelData();
            d3.Type = "CSS";
            int styleCount = links.Count(x => x.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && !string.IsNullOrEmpty(x.Resource.ToString()) && x.Resource.ToString().Equals(TarantulaDb.LinkManager.Resource.Stylesheet.ToString()));
            d3.Count = styleCount;
            Internal.Add(d3);

            var d4 = new RightPanelData();
            d4.Type = "Image";
            int imageCount = links.Count(x => x.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && !string.IsNullOrEmpty(x.Resource.ToString()) && x.Resource.ToString().Equals(TarantulaDb.LinkManager.Resource.Image.ToString()));
            d4.Count = imageCount;
            Internal.Add(d4);

            var d5 = new RightPanelData();
            d5.Type = "Other";
            // Unlike the other four, this match uses a literal string. It counts only links whose
            // resource name is exactly "other", case included.
            int otherCount = links.Count(x => x.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) && !string.IsNullOrEmpty(x.Resource.ToString()) && x.Resource.ToString().Equals("other"));
            d5.Count = otherCount;
            Internal.Add(d5);

            CreateChart(Internal);
        }

    }
    private void CreateChart(List<RightPanelData> internalData)
    {
        // Default System.Text.Json settings keep the property names as written, giving for example
        // [{"Type":"HTML","Count":12},...].
        var jsonExIn = JsonSerializer.Serialize(internalData);
        // The third argument counts every internal link in the spider, whatever its resource. It
        // can therefore be larger than the sum of the five bars, for example when an internal link
        // has a resource outside these five categories.
        InvokeService.CreateDonutChart("internalChart", jsonExIn, Controller.Spider.Links.Where(x=>x.Value.Type == TarantulaDb.LinkManager.Type.Internal).Count());
    }
    /// <summary>
    /// The timer raises this event off the component's dispatcher. InvokeAsync moves
    /// StateHasChanged and the chart rebuild onto it.
    /// </summary>
    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (IsFirstRender)
        {
            InvokeAsync(() => { StateHasChanged(); InternalData(); });
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Controller.Spider != null)
        {
            // The inner div's id must stay "internalChart", because that is the id CreateChart
            // hands to the chart call.
            builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"internalChart\"></div></div></div>");
        }
        else
        {
            // Without a crawl, this renders a placeholder image and the localized "startacrawl"
            // text in the same card styling.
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
