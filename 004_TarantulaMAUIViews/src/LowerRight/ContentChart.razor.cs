/*
 * Counts the internal pages of the current crawl that fall into six content-issue groups and hands
 * the counts, as a JSON array, to a script-side bar chart. The timer link is made on
 * initialization, but nothing is drawn until the first render sets IsFirstRender. From then on,
 * each timer tick recounts and redraws on the component's own dispatcher. ContentData does all the
 * counting, fills Content in a fixed order, and passes it to CretedChart for serialization.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using static Spider.Site;
using System.Timers;
using System.Text.Json;

namespace Tarantula_MAUI.Views.LowerRight
{
    public partial class ContentChart : BaseComponent
    {
        /// <summary>
        /// GetPageInfos fills this with a snapshot list of the spider's values, or an empty list
        /// when there is no spider. The counts in ContentData read Controller.Spider.PageInfos
        /// directly rather than this list.
        /// </summary>
        public List<PageInfo> PageInfos { get; set; } = new List<PageInfo>();
        private object locker = new object();
       
        protected override void OnInitialized()
        {
            // Ticks that arrive before the first render do nothing, because Timer_Elapsed checks
            // IsFirstRender, which is still false at this point.
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The chart call targets the element id chartContent, so the first draw waits until
            // the markup has been rendered once.
            if (firstRender)
            {
                // This flag lets Timer_Elapsed start redrawing. It is never reset, so later ticks
                // keep refreshing.
                IsFirstRender = true;
                ContentData();
            }
        }

        private void GetPageInfos()
        {
            PageInfos = Controller.Spider != null ?
                        Controller.Spider.PageInfos.Values.ToList() :
                        new List<PageInfo>();
        }


        public bool IsFirstRender { get; set; } = false;
        public List<RightPanelData> Content { get; set; } = new List<RightPanelData>();

        private void ContentData()
        {
            // With no spider, Content keeps its previous entries and the chart is left as it was.
            if (Controller.Spider != null)
            {
                GetPageInfos();
                // A fresh list is made on each run, so repeated timer ticks replace the six
                // entries instead of adding to them.
                Content = new List<RightPanelData>();
                var exactDuplicate = new RightPanelData();
                var lowContent = new RightPanelData();
                var soft404 = new RightPanelData();
                var readVeryDiffic = new RightPanelData();
                var readDiffic = new RightPanelData();
                var anyPlaceholders = new RightPanelData();

                // Pages are grouped by content hash and only groups with two or more members are
                // kept, so every copy counts, not just the extras: three pages sharing one hash
                // add 3. Pages whose hash is null are left out, as their content is not known.
                var exactDuplicateCount = Controller.Spider?.PageInfos?.Where(x => x.Value?.Page?.Hash != null)
                                  .GroupBy(x => x.Value?.Page?.Hash)
                                  .Where(group => group.Count() > 1)
                                  .SelectMany(group => group)
                                  .Where(x => x.Key?.Type == TarantulaDb.LinkManager.Type.Internal)
                                  .ToDictionary(x => x.Key, y => y.Value)
                                  .Count() ?? 0;

                // A page with 199 words is counted and one with 200 is not. A page with no Page
                // data gives a null comparison, which is false, so it is left out.
                var lowContentCont = Controller.Spider?.PageInfos?.Where(x => x.Value?.Page?.PageWordCount < 200 && x.Key?.Type == TarantulaDb.LinkManager.Type.Internal)

                                    .ToDictionary(x => x.Key, y => y.Value)
                                    .Count() ?? 0;

                var soft404Count = Controller.Spider?.PageInfos?.Where(x => x.Value?.Page?.IsSoft404 == true && x.Key?.Type == TarantulaDb.LinkManager.Type.Internal)

                                    .ToDictionary(x => x.Key, y => y.Value)
                                    .Count() ?? 0;

                // The difficult band is scores above 30 up to 60. A score of 60 counts here, while
                // a score of exactly 30 goes to the very difficult band instead.
                var readDifficCount = Controller.Spider?.PageInfos?.Where(x => x.Value?.Page?.FleschReadingEaseScore <= 60 &&
                                                                              x.Value?.Page?.FleschReadingEaseScore > 30 &&
                                                                              x.Key?.Type == TarantulaDb.LinkManager.Type.Internal)

                                      .ToDictionary(x => x.Key, y => y.Value)
                                      .Count() ?? 0;

                // The very difficult band is scores above 0 up to 30. Scores of 0 or below, and
                // missing scores, land in neither readability band.
                var readVeryDifficCount = Controller.Spider?.PageInfos?.Where(x => x.Value?.Page?.FleschReadingEaseScore <= 30 &&
                                                                                  x.Value?.Page?.FleschReadingEaseScore > 0 &&
                                                                                  x.Key?.Type == TarantulaDb.LinkManager.Type.Internal)

                                            .ToDictionary(x => x.Key, y => y.Value)
                                            .Count() ?? 0;

                // Only pages explicitly flagged true are counted, so a null flag counts as not a
                // placeholder.
                var loremIpsurmCount = Controller.Spider?.PageInfos?.Where(x => x.Value?.Page?.LoremIpsum == true && x.Key?.Type == TarantulaDb.LinkManager.Type.Internal)

                                    .ToDictionary(x => x.Key, y => y.Value)
                                    .Count() ?? 0;

                // Entries are added in this order, and the same order is kept in the JSON array
                // sent to the chart.
                exactDuplicate.Type = "Exact Duplicates";
                exactDuplicate.Count = exactDuplicateCount;
                Content.Add(exactDuplicate);

                lowContent.Type = "Low Content Pages";
                lowContent.Count = lowContentCont;
                Content.Add(lowContent);

                soft404.Type = "Soft 404 Pages";
                soft404.Count = soft404Count;
                Content.Add(soft404);

                readDiffic.Type = "Readability Difficult";
                readDiffic.Count = readDifficCount;
                Content.Add(readDiffic);

                readVeryDiffic.Type = "Readability Very Difficult";
                readVeryDiffic.Count = readVeryDifficCount;
                Content.Add(readVeryDiffic);

                anyPlaceholders.Type = "Lorem Ipsum Placeholder";
                anyPlaceholders.Count = loremIpsurmCount;
                Content.Add(anyPlaceholders);

                CretedChart(Content);
            }
        }
        /// <summary>
        /// Each entry becomes one bar. With default JsonSerializer options, the properties are
        /// written with the names Type and Count unchanged.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }

        private void CretedChart(List<RightPanelData> contentData)
        {
            string jsonData = JsonSerializer.Serialize(contentData);
            // createBarChart receives the element id and the serialized list.
            InvokeService.createBarChart("chartContent", jsonData);
        }


        /// <summary>
        /// This runs on a timer thread; it re-renders and redraws the chart with fresh counts through
        /// InvokeAsync on each tick.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            if (IsFirstRender)
            {
                // The timer thread cannot touch component state directly, so both the re-render
                // and the recount run inside InvokeAsync.
                InvokeAsync(() => { StateHasChanged(); ContentData(); });
            }
        }

        /// <summary>
        /// This service provides the createBarChart call used by CretedChart.
        /// </summary>
        [Inject]
        private Tarantula_MAUI.Models.Invoke InvokeService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private Models.Invoke Invoke { get; set; }
    }
}
