/*
 * Counts URL issues among the crawled links and draws them as a bar chart through the injected
 * Invoke service. URLData runs once after the first render and then on each tick of the shared
 * chart timer. It copies the Spider's Links into a list and counts, per category, links whose URL
 * contains the start domain and whose matching flag or length test holds. Rows keep a fixed order,
 * and the tick handler does nothing until IsFirstRender is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Tarantula_MAUI.Models;
using TarantulaDb;
using static Tarantula_MAUI.Controller;
using Spider;
namespace Tarantula_MAUI.Views.LowerRight
{
    public partial class URLChart : BaseComponent
    {
        //public property Definations
        public List<RightPanelData> URL { get; set; } = new List<RightPanelData>();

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
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart);
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The first draw waits for OnAfterRenderAsync, and IsFirstRender is set only after it
            // so later ticks can redraw.
            if (firstRender)
            {
                URLData();
                IsFirstRender = true;
            }
        }
        private void URLData()
        {
            // With no Spider, URL keeps its previous rows and no chart call is made.
            if (Controller.Spider != null)
            {
                RightPanelData UrlData = new RightPanelData();
                URL = new List<RightPanelData>();
                // Copies the link values into a new list so all eight counts read the same
                // snapshot.
                List<LinkManager.Link> clonedLinks = new List<LinkManager.Link>(Controller.Spider.Links.Values);

                RightPanelData NonASCII = new RightPanelData();
                NonASCII.Type = "NonASCII";
                // Only links whose URL contains the crawled site's domain are counted. The same filter
                // applies to every category below.
                int NonASCII_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.HasNonAscii == true ).ToList().Count;
                NonASCII.Count = NonASCII_count;
                URL.Add(NonASCII);

                RightPanelData Underscores = new RightPanelData();
                Underscores.Type = "Underscores";
                int Underscores_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.HasUnderscore == true).ToList().Count;
                Underscores.Count = Underscores_count;
                URL.Add(Underscores);

                RightPanelData Uppercase = new RightPanelData();
                Uppercase.Type = "Uppercase";
                int Uppercase_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.HasUppercase == true).ToList().Count;
                Uppercase.Count = Uppercase_count;
                URL.Add(Uppercase);

                RightPanelData Space = new RightPanelData();
                // The bar label is the Type string, so this row reads Slashes and counts
                // HasDoubleSlash links, while the next reads Space and counts HasSpace links.
                Space.Type = "Slashes";
                int Space_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.HasDoubleSlash == true).ToList().Count;
                Space.Count = Space_count;
                URL.Add(Space);

                RightPanelData Nospace = new RightPanelData();
                Nospace.Type = "Space";
                int Nospace_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.HasSpace == true).ToList().Count;
                Nospace.Count = Nospace_count;
                URL.Add(Nospace);

                RightPanelData Parameters = new RightPanelData();
                Parameters.Type = "Parameters";
                int Parameters_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.HasParameters == true).ToList().Count;
                Parameters.Count = Parameters_count;
                URL.Add(Parameters);

                RightPanelData Repetitive_Path = new RightPanelData();
                Repetitive_Path.Type = "Repetitive Path";
                int Repetitive_Path_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.RepetitivePath == true).ToList().Count;
                Repetitive_Path.Count = Repetitive_Path_count;
                URL.Add(Repetitive_Path);

                RightPanelData Over_115_Characters = new RightPanelData();
                Over_115_Characters.Type = "Over 115 Characters";
                // Strictly over 115: a 115-character URL is not counted, a 116-character one is.
                int Over_115_Characters_count = clonedLinks.Where(x => x.Url.Contains(Controller.Spider.StartUrl.Domain) && x.Url.Length > 115).ToList().Count;
                Over_115_Characters.Count = Over_115_Characters_count;
                URL.Add(Over_115_Characters);

                CretedChart(URL);
            }
        }

        /// <summary>
        /// Default System.Text.Json options keep the Type and Count names; the JSON array is passed
        /// to createBarChart under the name chartURL.
        /// </summary>
        private void CretedChart(List<RightPanelData> urlData)
        {
            var json = System.Text.Json.JsonSerializer.Serialize(urlData);
            InvokeService.createBarChart("chartURL", json);
        }
        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsFirstRender)
            {
                // Queues StateHasChanged and URLData onto the component's dispatcher; the returned
                // task is not awaited.
                InvokeAsync(() => { StateHasChanged(); URLData(); });
            }
        }
        /// <summary>
        /// Same shape as the row type in TitleChart but a separate nested class; Type is the bar
        /// label and Count the bar value.
        /// </summary>
        public class RightPanelData
        {
            public string Type { get; set; }
            public int Count { get; set; }
        }
    }
}
