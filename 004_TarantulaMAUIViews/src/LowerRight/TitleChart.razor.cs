/*
 * Counts title problems across the crawled pages and draws them as a bar chart. On first render,
 * and then on each tick of the shared chart timer, TitleData reads the current Spider's PageInfos
 * and merges each page's stored title dictionary into PageTitlesList. It then counts internal
 * pages per category and hands the rows to a bar chart through the injected Invoke service. Ticks
 * are ignored until IsFirstRender is set after the first render, and tick work is queued through
 * InvokeAsync onto the component's dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Tarantula_MAUI.Models;
using Spider;
using System.Xml.Serialization;
using static Tarantula_MAUI.Controller;
using TarantulaDb;

namespace Tarantula_MAUI.Views.LowerRight
{
    public partial class TitleChart : BaseComponent
    {
        /// <summary>
        /// Monitor taken around each page's counting step in TitleData.
        /// </summary>
        private object locker = new object();

        // Property Definations
        public List<Spider.Site.PageInfo> PageInfos { get; set; } = new List<Spider.Site.PageInfo>();
        /// <summary>
        /// Chart rows for the latest TitleData run, replaced by a new list each time; list order is
        /// bar order.
        /// </summary>
        public List<RightPanelData> PageTitle { get; set; } = new List<RightPanelData>();

        /// <summary>
        /// Title dictionaries keyed by page link Id and merged across runs: a later run overwrites
        /// matching keys and adds new ones, but leaves keys that no longer appear, and nothing here
        /// removes entries.
        /// </summary>
        private ConcurrentDictionary<int, Dictionary<string, string>> PageTitlesList { get; set; } = new ConcurrentDictionary<int, Dictionary<string, string>>();


        // public set global Value
        public bool IsFirstRender { get; set; } = false;

        // private set Inject
        [Inject]
        private Invoke InvokeService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }


        [Inject]
        private Invoke Invoke { get; set; }


        protected override void OnInitialized()
        {
            // Registers Timer_Elapsed with the shared timer for the chart area, so later redraws
            // are driven by its ticks.
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The first draw happens after the first render rather than in OnInitialized, and
            // IsFirstRender is set only after it so ticks can take over.
            if (firstRender)
            {
                 TitleData();
                IsFirstRender = true;
            }
        }

        private void GetPageInfos()
        {
            // Copies the Spider's PageInfos values into a new list so counting iterates a
            // snapshot.
            if (Controller.Spider != null)
                PageInfos = Controller.Spider.PageInfos.Values.ToList();
            else
                PageInfos = new List<Spider.Site.PageInfo>();
        }

        private void GetPageTitles()
        {
            // Iterates a ToList snapshot and merges each page's deserialized title dictionary
            // under its link Id; an empty Title, or one that deserializes to null, yields an empty
            // dictionary.
            if (Controller.Spider != null && Controller.Spider.PageInfos != null)
            {
                foreach (var page in Controller.Spider.PageInfos.ToList())
                {

                    int ikey = page.Key.Id;
                    Dictionary<string, string> TitlesListData;
                    if (!string.IsNullOrEmpty(page.Value.Page.Title))
                    {
                        TitlesListData = Globals.DeserializeToDictionary(page.Value.Page.Title) ?? new Dictionary<string, string>();
                    }
                    else       
                    {
                        TitlesListData = new Dictionary<string, string>();
                    }
                    // On an existing key the old dictionary is updated in place: old {a:X, b:Y}
                    // with new {a:Z} becomes {a:Z, b:Y}.
                    PageTitlesList.AddOrUpdate(ikey, TitlesListData, (key, oldValue) =>
                    {
                        foreach (var pair in TitlesListData)
                        {
                            oldValue[pair.Key] = pair.Value;
                        }
                        return oldValue;
                    });
                }
            }
        }


        /// <summary>
        /// Builds the seven title counts in a fixed order and sends them to the bar chart. The
        /// timer calls this through InvokeAsync.
        /// </summary>
        private void TitleData()
        {
           
            
                // While no Spider exists nothing is recomputed or sent, so the chart keeps its
                // last bars.
                if (Controller.Spider != null)
                {
                    GetPageInfos();
                    GetPageTitles();
                    PageTitle = new List<RightPanelData>();
                    RightPanelData DuplicateTitle = new RightPanelData();
                    RightPanelData MissingTitle = new RightPanelData();
                    RightPanelData Over60Title = new RightPanelData();
                    RightPanelData Below30Title = new RightPanelData();
                    RightPanelData Below200Pixels = new RightPanelData();
                    RightPanelData MultipleTitles = new RightPanelData();
                    RightPanelData TitleoutHead = new RightPanelData();


                    int Duplicate = 0;
                    // Flattens every stored title into (title, page Id) pairs, groups by title
                    // text, keeps groups with more than one pair, then counts internal pages whose
                    // Id appears in any such group. Example: pages 1 and 2 both titled Home form
                    // one group [1, 2], so Duplicate is 2 if both are internal. One page holding
                    // the same text under two keys also forms a group. If the query throws, the
                    // message goes to the console and Duplicate stays 0.
                    try
                    {
                        // Aggregate the titles and detect duplicates
                            Dictionary<string, List<int>> duplicateTitles = PageTitlesList
                            .SelectMany(kvp => kvp.Value.Select(innerKvp => (innerKvp.Value, kvp.Key))) // Convert to a (string, int) tuple
                            .GroupBy(tuple => tuple.Value) // Group by the title string
                            .Where(group => group.Count() > 1) // Filter groups where the title appears more than once
                            .ToDictionary(group => group.Key, group => group.Select(tuple => tuple.Item2).ToList());

                        // Check if there are any duplicate titles
                        Duplicate = Controller.Spider?.PageInfos?.Where(link => link.Key != null && link.Key.Type == LinkManager.Type.Internal && duplicateTitles.Any(kvp => kvp.Value.Contains(link.Key.Id)))?.Select(x => x.Value)?.Count() ?? 0;
                    }
                    catch (Exception ex) 
                    {
                        Console.WriteLine($"An error occurred: {ex.Message}");
                    }

                    int missing = 0,
                    over60 = 0,
                    below30 = 0,
                    multiple = 0,
                    below200Pixels = 0,
                    titleoutHead = 0;
                    // Each category counts only pages whose link type string equals Internal; the
                    // checks are independent, so one page can add to several counters.
                    foreach (var page in PageInfos) 
                    {

                        lock (locker) 
                        {
                            if (page.Page.MultipleTitle == true)
                            {
                                if (page.Link.Type.ToString().Equals(LinkManager.Type.Internal.ToString()))
                                {
                                    multiple++;
                                }
                            }
                            if (page.Page.TitleOutsideHead == true)
                            {
                                if (page.Link.Type.ToString().Equals(LinkManager.Type.Internal.ToString()))
                                {
                                    titleoutHead++;
                                }
                            }

                            // Only the first value of the deserialized title dictionary is
                            // measured; a stored title whose first value is empty counts as
                            // missing, just like an empty Title field.
                            if (!string.IsNullOrEmpty(page.Page.Title))
                            {
                                var titlesListData = Globals.DeserializeToDictionary(page.Page.Title);
                                string title = titlesListData.FirstOrDefault().Value;
                                if (string.IsNullOrEmpty(title))
                                {
                                    if (page.Link.Type.ToString().Equals(LinkManager.Type.Internal.ToString()))
                                    {
                                        missing++;
                                    }

                                }
                                // Length limits are inclusive: 60 characters counts as over 60 and
                                // 30 counts as below 30, so a 15-character title adds to below30
                                // and also to below200Pixels.
                                if (!string.IsNullOrEmpty(title) && title.Length >= 60)
                                {
                                    if (page.Link.Type.ToString().Equals(LinkManager.Type.Internal.ToString()))
                                    {
                                        over60++;
                                    }
                                }
                                if (!string.IsNullOrEmpty(title) && title.Length <= 30)
                                {
                                    if (page.Link.Type.ToString().Equals(LinkManager.Type.Internal.ToString()))
                                    {
                                        below30++;
                                    }
                                }
                                // Counts non-empty internal titles whose length times 10 stays
                                // under 200: 19 characters gives 190 and counts, 20 gives 200 and
                                // does not.
                                if (!(string.IsNullOrEmpty(title) || title.Length * 10 >= 200 || !page.Link.Type.ToString().Equals(LinkManager.Type.Internal.ToString())))
                                {
                                    below200Pixels++;
                                }
                            }
                            else
                            {
                                if (page.Link.Type.ToString().Equals(LinkManager.Type.Internal.ToString()))
                                {
                                    missing++;
                                }
                            }
                        }




                    }


                    // The Add order fixes the bar order, and each Type string becomes that bar's
                    // label.
                    MissingTitle.Type = "Missing";
                    MissingTitle.Count = missing;
                    PageTitle.Add(MissingTitle);
                    DuplicateTitle.Type = "Duplicate";
                    DuplicateTitle.Count = Duplicate;
                    PageTitle.Add(DuplicateTitle);
                    Over60Title.Type = "Over 60 characters";
                    Over60Title.Count = over60;
                    PageTitle.Add(Over60Title);
                    Below30Title.Type = "Below 30 characters";
                    Below30Title.Count = below30;
                    PageTitle.Add(Below30Title);
                    Below200Pixels.Type = "Below 200 Pixels";
                    Below200Pixels.Count = below200Pixels;
                    PageTitle.Add(Below200Pixels);
                    MultipleTitles.Type = "Multiple";
                    MultipleTitles.Count = multiple;
                    PageTitle.Add(MultipleTitles);
                    TitleoutHead.Type = "Title Out side Head";
                    TitleoutHead.Count = titleoutHead;
                    PageTitle.Add(TitleoutHead);

                    CretedChart(PageTitle);
                }
            
        }
        /// <summary>
        /// Row sent to the chart: Type is the bar label, Count the bar value.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }

        private void CretedChart(List<RightPanelData> titleData)
        {
            // Default System.Text.Json options keep the declared property names, giving an array
            // like [{"Type":"Missing","Count":3}, ...], which is passed to createBarChart under
            // the name chartTitle.
            var json = System.Text.Json.JsonSerializer.Serialize(titleData);
            InvokeService.createBarChart("chartTitle", json);
        }

        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // InvokeAsync queues StateHasChanged and TitleData onto the component's
                // dispatcher; the returned task is not awaited, so the handler returns before the
                // redraw finishes.
                InvokeAsync(() => { StateHasChanged(); TitleData(); });
            }
        }
    }
}
