using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Timers;
using Tarantula_MAUI.Models;
using static TarantulaDb.LinkManager;

namespace Tarantula_MAUI.Views.LowerRight
{
    public partial class HeadingsChart : BaseComponent
    {
        [Inject] Invoke InvokeService { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] Invoke Invoke { get; set; }
        ConcurrentDictionary<Link, Spider.Site.PageInfo> PageInfos { get; set; } = new ConcurrentDictionary<Link, Spider.Site.PageInfo>();
        List<RightPanelData> PageHeading { get; set; } = new List<RightPanelData>();
        private object locker = new object();
        bool IsFirstRender { get; set; }
        protected override void OnInitialized()
        {
            // Connect to the global timer event
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }
        /// <summary>
        /// The chart is drawn only after the first render, when the div with id chartHeadings is on
        /// the page. IsFirstRender then lets timer ticks redraw.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                GetPageInfos();
                HeadingData();
                IsFirstRender = true;
            }
        }
        private void GetPageInfos()
        {
            if (Controller.Spider == null)
                return;
            // A snapshot copy; the counts in HeadingData read the live PageInfos.
            PageInfos = new ConcurrentDictionary<Link, Spider.Site.PageInfo>(Controller.Spider.PageInfos);
        }
        private void HeadingData()
        {
            if (Controller.Spider != null)
            {
                // A fresh list each refresh, so the chart always gets exactly three bars, in the
                // order they are added.
                PageHeading = new List<RightPanelData>();
                RightPanelData Missing = new RightPanelData();
                RightPanelData Over70 = new RightPanelData();
                RightPanelData Multiple = new RightPanelData();
                // To track the number of pages with no headings
                int pagesWithNoHeading = 0;
                // To track the number of headings exceeding 70 characters
                int pagesWithHeadingsOver70 = 0;
                // To track the number of pages with multiple headings
                int pagesWithMultipleHeadings = 0;
                // The counts below read the live Controller.Spider.PageInfos, not the snapshot,
                // and only count links of Type.Internal. Each reads the page's h1 entries of
                // Heading, as the Headings view does.
                if (PageInfos != null)
                {
                    // Calculate the number of pages with no H1 text (none, or an empty first one)
                    pagesWithNoHeading = Controller.Spider?.PageInfos?
                    .Where(x => x.Key.Type == TarantulaDb.LinkManager.Type.Internal && string.IsNullOrEmpty(MainArea.SectionData.H1s(x.Value?.Page?.Heading).FirstOrDefault()))
                    .ToDictionary(x => x.Key, x => x.Value)
                    .Count() ?? 0;

                    // Calculate the number of pages whose first H1 has 70 characters or more
                    pagesWithHeadingsOver70 = Controller.Spider?.PageInfos?
                    .Where(x => x.Key.Type == TarantulaDb.LinkManager.Type.Internal && MainArea.SectionData.H1s(x.Value?.Page?.Heading)
                    .FirstOrDefault()?.Length >= 70)
                    .ToDictionary(x => x.Key, x => x.Value)
                    .Count() ?? 0;

                    // Calculate the number of pages with more than one H1
                    pagesWithMultipleHeadings = Controller.Spider?.PageInfos?
                    .Where(x => x.Key.Type == TarantulaDb.LinkManager.Type.Internal && MainArea.SectionData.H1s(x.Value?.Page?.Heading).Count > 1)
                    .ToDictionary(x => x.Key, x => x.Value)
                    .Count() ?? 0;
                }

                // Update Missing data with the calculated count
                Missing.Type = "Missing";
                // A page with no H1, or whose first H1 has no text, counts here.
                Missing.Count = pagesWithNoHeading;
                PageHeading.Add(Missing);

                // Update Over70 data with the calculated count
                Over70.Type = "Over 70 characters";
                // Only the first H1 is measured, untrimmed as the Headings view shows it, and
                // exactly 70 characters already counts.
                Over70.Count = pagesWithHeadingsOver70;
                PageHeading.Add(Over70);

                // Update Multiple data with the calculated count
                Multiple.Type = "Multiple";
                Multiple.Count = pagesWithMultipleHeadings;
                PageHeading.Add(Multiple);

                CretedChart(PageHeading);
            }
        }
        private void CretedChart(List<RightPanelData> h1Data)
        {
            // With default options this gives [{"Type":"Missing","Count":3},…], with the property
            // names as declared. createBarChart receives the bars in list order.
            string dataJson = JsonSerializer.Serialize(h1Data);
            InvokeService.createBarChart("chartHeadings", dataJson);
        }
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Ticks that arrive before the first render are ignored, since the chart target isn't
            // drawn yet.
            if (IsFirstRender)
            {
                InvokeAsync(() => { StateHasChanged(); GetPageInfos(); HeadingData(); });
            }
        }
        /// <summary>
        /// One bar of the chart: a label and its count.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }
    }
}
