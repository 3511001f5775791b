/*
 * Draws a bar chart of meta-description problems among a crawl's internal pages. MetaDescData
 * takes a list copy of the spider's page infos. For each page whose link type is Internal, it
 * counts a missing description, three length thresholds, multiple meta tags and meta outside the
 * head. CretedChart then serializes the six totals for the Invoke service to draw into the
 * "chartMetaDesc" div. This runs once after the first render, then on every chart-timer tick once
 * IsFirstRender is set. With no crawl, BuildRenderTree shows a placeholder.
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

public class MetaDescriptionChart : BaseComponent
{
    object locker = new object();
    [Inject]
    Invoke InvokeService { get; set; }
    [Inject]
    NavigationManager NavigationManager { get; set; }
    #region props
    [Inject]
    Invoke Invoke { get; set; }
    public List<PageInfo> PageInfos { get; set; } = [];
    public List<RightPanelData> MetaDescription { get; set; } = [];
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
            
            // MetaDescData contains no await, so it runs to completion here even though its task
            // is not awaited. Because the flag is set only afterwards, timer refreshes can start
            // only after the first chart has been built.
            MetaDescData();
            IsFirstRender = true;
        }
    }

    private void GetPageInfos()
    {
        // Copies the values into a new list. When no crawl exists, the result is empty rather than
        // null.
        PageInfos = Controller.Spider != null ? [.. Controller.Spider.PageInfos.Values] : [];

    }
    /// <summary>
    /// The six tallies are independent, so one internal page can count in several bars.
    /// </summary>
    private async Task MetaDescData()
    {
        if (Controller.Spider != null)
        {
            GetPageInfos();
            MetaDescription = [];
            RightPanelData d1 = new RightPanelData();
            RightPanelData d2 = new RightPanelData();
            RightPanelData d3 = new RightPanelData();
            RightPanelData d4 = new RightPanelData();
            RightPanelData d5 = new RightPanelData();
            RightPanelData d6 = new RightPanelData();

            int noDesc = 0;
            int desc1 = 0;
            int desc2 = 0;
            int desc3 = 0;
            int multiple = 0;
            int outsideHead = 0;
            
            foreach (PageInfo pageInfo in PageInfos)
            {
                lock (locker)
                {
                    // Multiple and out-of-head are counted for every internal page, whether or not
                    // it has a stored description.
                    if (pageInfo.Link.Type == Type.Internal && pageInfo.Page.MultipleMeta == true)
                    {
                        multiple++;
                    }

                    if (pageInfo.Link.Type == Type.Internal && pageInfo.Page.MetaOutsideHead == true)
                    {
                        outsideHead++;
                    }
                    
                    // A page with no stored description counts as Missing only for an internal link,
                    // as every other bar also requires one.
                    if (!string.IsNullOrEmpty(pageInfo.Page.MetaDescription))
                    {
                        // The stored description is a serialized dictionary, and only its first
                        // entry's value is measured. If that dictionary is empty, FirstOrDefault
                        // returns a default pair whose null value fails every check below. Such a
                        // page then counts in no length bar, and not as Missing either.
                        var metaDescriptions = Globals.DeserializeToDictionary(pageInfo.Page.MetaDescription);

                        string firstValue = metaDescriptions.FirstOrDefault().Value;

                        // The bound is inclusive, so a 155-character description counts here.
                        if (pageInfo.Link.Type == Type.Internal && !string.IsNullOrEmpty(firstValue) && firstValue.Length >= 155)
                        {
                            desc1++;
                        }


                        // Also inclusive, so a 70-character description counts as below 70.
                        if (pageInfo.Link.Type == Type.Internal && !string.IsNullOrEmpty(firstValue) && firstValue.Length <= 70)
                        {
                            desc2++;

                        }

                        // Width is estimated at 10 pixels per character, so this holds from 99
                        // characters on. For example, 99 characters gives 990 and counts, while 98
                        // characters gives 980 and does not. Anything counted as over 155
                        // characters is counted here too.
                        if (pageInfo.Link.Type == Type.Internal && !string.IsNullOrEmpty(firstValue) && firstValue.Length * 10 > 985)
                        {
                            desc3++;

                        }
                    }
                    else if (pageInfo.Link.Type == Type.Internal)
                    {
                        noDesc++;
                    }
                    
                }

            }

            // Bars go to the chart in this order.
            d1.Type = "Missing";
            d1.Count = noDesc;
            MetaDescription.Add(d1);

            d2.Type = "Over 155 characters";
            d2.Count = desc1;
            MetaDescription.Add(d2);
   
            d3.Type = "Below 70 characters";
            d3.Count = desc2;
            MetaDescription.Add(d3);

            d4.Type = "Over 985 Pixels";
            d4.Count = desc3;
            MetaDescription.Add(d4);

            d5.Type = "Multiple";
            d5.Count = multiple;
            MetaDescription.Add(d5);

            d6.Type = "Meta Description Out-side-Head";
            d6.Count = outsideHead;
            MetaDescription.Add(d6);

            CretedChart(MetaDescription);
        }
    }

    private void CretedChart(List<RightPanelData> metaDescData)
    {
        // Default serialization yields objects with Type and Count properties.
        var jsonMetaDesc = JsonSerializer.Serialize(metaDescData);
        InvokeService.createBarChart("chartMetaDesc", jsonMetaDesc);
    }

    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (IsFirstRender)
        {
            // As in OnAfterRenderAsync, the task is not awaited. With no await inside, the
            // counting finishes within this dispatcher callback.
            InvokeAsync(() => { StateHasChanged(); MetaDescData(); });
        }

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Controller.Spider != null)
        {
            // The id "chartMetaDesc" must match the one CretedChart passes to createBarChart.
            builder.AddMarkupContent(0, "<div class=\"card d-flex justify-content-center h-100\" style=\"background-color:#f1f5f8;\"><div class=\"chart-wrap\"><div id=\"chartMetaDesc\"></div></div></div>");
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
