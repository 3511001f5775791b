/*
 * Counts crawled links into hreflang categories and draws them as a bar chart, first once after
 * the component's first render and then again on every tick of the global chart timer. Both paths
 * go through HrefLangData, which reads the spider's current links, builds one labelled count per
 * category, serializes the list to JSON and hands it to the bar-chart call for the "chartHrefLang"
 * element.
 */
using Microsoft.AspNetCore.Components;
using static Spider.Site;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Timers;
using Tarantula_MAUI.Models;
using static TarantulaDb.LinkManager;

namespace Tarantula_MAUI.Views.LowerRight
{
    public partial class HrefLangChart : BaseComponent
    {
        [Inject] Invoke InvokeService { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] Invoke Invoke { get; set; }
        public List<PageInfo> PageInfos { get; set; } = new List<PageInfo>();
        public List<RightPanelData> HrefLang { get; set; } = new List<RightPanelData>();
        private object locker = new object();
        public bool IsFirstRender { get; set; }
        protected override void OnInitialized()
        {
            // Connect to the global timer event
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Set before the first chart is built so that timer ticks, which are ignored until
                // this flag is true, begin refreshing only after the component has rendered once.
                IsFirstRender = true;
                HrefLangData();
            }
        }
        private void GetPageInfos()
        {
            // With no spider this yields an empty list rather than null, so readers of PageInfos
            // never see null.
            PageInfos = Controller.Spider != null ? Controller.Spider.PageInfos.Values.ToList() : new List<PageInfo>();
        }
        private void HrefLangData()
        {
            if (Controller.Spider != null)
            {
                // Copying the values once means every count below reads the same set of links,
                // even if the spider adds links while the counts run.
                List<Link> links = new List<Link>(Controller.Spider.Links.Values);
                GetPageInfos();
                HrefLang = new List<RightPanelData>();
                RightPanelData Contains_href = new RightPanelData();
                RightPanelData non_200HrefUrls = new RightPanelData();
                RightPanelData Missing_Return_Link = new RightPanelData();
                RightPanelData Multiple_Entries = new RightPanelData();
                RightPanelData Missing_Self_Reference = new RightPanelData();
                RightPanelData Not_Using_Canonical = new RightPanelData();
                RightPanelData Missing_X_Default = new RightPanelData();
                RightPanelData Missing = new RightPanelData();
                RightPanelData Outside_head = new RightPanelData();

                Contains_href.Type = "Contains href";
                // Every category except Missing also requires non-empty HrefUrls, so each of those
                // counts is a subset of this one.
                Contains_href.Count = links.Count(x => !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Contains_href);

                non_200HrefUrls.Type = "Non 200 hreflang URLs";
                non_200HrefUrls.Count = links.Count(x => x.StatusCode != 200 && !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(non_200HrefUrls);

                Missing_Return_Link.Type = "Missing Return Link";
                Missing_Return_Link.Count = links.Count(x =>x.StatusCode != 200 && !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Missing_Return_Link);

                Multiple_Entries.Type = "Multiple Entries";
                Multiple_Entries.Count = links.Count(x => x.MultipleEntries && !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Multiple_Entries);

                Missing_Self_Reference.Type = "Missing Self Reference";
                Missing_Self_Reference.Count = links.Count(x => x.MissingSelfReferencing && !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Missing_Self_Reference);

                Not_Using_Canonical.Type = "Not Using Canonical";
                Not_Using_Canonical.Count = links.Count(x => x.NotCanonical && !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Not_Using_Canonical);

                Missing_X_Default.Type = "Missing X Default";
                Missing_X_Default.Count = links.Count(x =>x.MissingXDefault && !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Missing_X_Default);

                Missing.Type = "Missing";
                // The only count that needs no hreflang; with 10 links of which 3 have HrefUrls,
                // Contains href is 3 and Missing is 7, so the two always add up to the number of
                // links.
                Missing.Count = links.Count(x => string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Missing);

                Outside_head.Type = "Outside head";
                Outside_head.Count = links.Count(x => x.HrefOutsideHead && !string.IsNullOrEmpty(x.HrefUrls));
                HrefLang.Add(Outside_head);

                CretedChart(HrefLang);
            }
        }
        private void CretedChart(List<RightPanelData> hrefLangData)
        {
            // Default serializer options keep the property names as Type and Count in the JSON
            // that the chart receives.
            string dataJson = JsonSerializer.Serialize(hrefLangData);
            InvokeService.createBarChart("chartHrefLang", dataJson);
        }
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // The timer fires off the UI thread, so the refresh is marshalled through
                // InvokeAsync onto the component's dispatcher before touching state or calling the
                // chart.
                InvokeAsync(() => { StateHasChanged(); HrefLangData(); });
            }
        }
        /// <summary>
        /// One bar of the chart: a category label and the number of links counted in it.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }
    }
}
