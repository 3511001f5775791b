/*
 * Shows how a crawl's links spread over one-second response-time bands, both as a table and as a
 * CSV export. On each tick of the upper-right timer it only asks for a redraw. BuildRenderTree
 * then recounts every band straight from Controller.Spider.Links, so no counts are kept between
 * draws. GenerateCSVString repeats the same band test and Percentage for the export, and ExportCSV
 * hands that text to the file saver. Selection is held twice: SelectedRow holds a band start and
 * SelectedRowIndex holds its position in TimeIntervals. Clicks set both through SelectRow, and
 * arrow keys move the index and reach SelectRow through FocusRow.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Tarantula_MAUI.Models;
using System.Timers;
using System.Text;
using TarantulaDb;
using static TarantulaDb.LinkManager;

namespace Tarantula_MAUI.Views.UpperRight;

public class ResponseTime : BaseComponent
{
    [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSave { get; set; }
    [Inject] private Tarantula_MAUI.Models.Invoke InvokeService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private Tarantula_MAUI.Models.Invoke Invoke { get; set; }
    
    /// <summary>
    /// Starts at 0, so the 0-1 row carries the selected class before any click.
    /// </summary>
    private int SelectedRow;
    /// <summary>
    /// -1 means no row has been reached by index yet; ArrowDown from -1 moves to 0, while ArrowUp
    /// does nothing until the index is above 0.
    /// </summary>
    private int SelectedRowIndex = -1;
    private ElementReference ResponseTimeTableRef;
    /// <summary>
    /// Ten one-second bands; a link falls in the band its whole-second time starts, e.g. 1 for
    /// 1000-1999 ms is in the 1-2 row only.
    /// </summary>
    private List<(int Start, int End)> TimeIntervals = Enumerable.Range(0, 10).Select(i => (i, i + 1)).ToList();
    
    public List<Link> Links { get; set; }
    public Dictionary<Link, Spider.Site.PageInfo> Pages { get; set; }

    protected override void OnInitialized()
    {
        // Passes Timer_Elapsed to Globals.ConnectTimer for the UpperRight area, so the table is
        // redrawn on that timer's ticks.
        Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.UpperRight);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs only after the first render, so the table can already be in the page; the id
            // matches the one given to the table in BuildRenderTree.
            await InvokeService.MakeTableResize("UR-ResponseTime");
        }
    }

    /// <summary>
    /// Gives the band's share of Controller.Spider.TotalLinksCount; e.g. 25 of 200 gives 12.5.
    /// Either count being zero returns 0 and avoids dividing by zero.
    /// </summary>
    private double Percentage(long urlsCount)
    {
        if (urlsCount > 0 && Controller.Spider.TotalLinksCount > 0)
        {
            double percentage = (double)urlsCount / Controller.Spider.TotalLinksCount * 100;
            return percentage;
        }
        return 0;
    }
    
    private string GenerateCSVString(List<(int Start, int End)> responseTime)
    {
        StringBuilder csv = new StringBuilder();
        // With no crawl yet every band is written with 0.
        IEnumerable<Link> links = Controller.Spider?.Links.Values ?? Enumerable.Empty<Link>();
        // The header row is joined with ", " while data rows use "," alone.
        csv.AppendLine($"{Term("overview.response-timeinterval")}, {Term("overview.urls")}, {Term("overview.percent-of-total")}");
        foreach (var intrvl in responseTime)
        {
            string timeInterval = string.Empty;
            int urlsCount = 0;
            string percentTotal = string.Empty;
            
            // For the band (1, 2) this gives "' 1 - 2", starting with an apostrophe and a space.
            timeInterval = $"' {intrvl.Start} - {intrvl.End}";
            // ResponseTime / 1000 is whole-second division when ResponseTime is an integer type,
            // so 1999 ms counts as second 1 and lands in the 1-2 band.
            var u = links.Where(x=>(x.ResponseTime/1000) < intrvl.End && (x.ResponseTime/1000) >= (intrvl.Start)).Select(x=>x.Url).Count();
            
            urlsCount = u > 0 ? u : 0;
            
            // Runs the same band filter a second time and formats the result with one decimal, so
            // 25 of 200 is written as 12.5.
            percentTotal = $"{Percentage(links.Where(x=>(x.ResponseTime/1000) < intrvl.End && (x.ResponseTime/1000) >= (intrvl.Start)).Select(x=>x.Url).Count()):0.0}";
            csv.AppendLine($"{timeInterval},{urlsCount},{percentTotal}");
        }
        return csv.ToString();
    }

    private async Task ExportCSV()
    {
        string csvString = GenerateCSVString(TimeIntervals);
        // Date sets the time to midnight, so the hour, minute and second fields of the name always
        // read 00-00-00.
        string fileName = $"{Term("overview.export-r-title")}{DateTime.Now.Date.ToString("yyyy-MM-dd_HH-mm-ss")}.csv";
        
        byte[] csvBytes = Encoding.UTF8.GetBytes(csvString);
        using (var memoryStream = new MemoryStream(csvBytes))
        {
            // The toolkit saver lets the user pick where to store the stream. An unsuccessful
            // result, as on cancel, skips both the download and the toast.
            var result = await FileSave.SaveAsync(fileName, memoryStream);
            if (result.IsSuccessful)
            {
                // The same bytes are also passed to DownloadFile before the success toast is
                // shown.
                await InvokeService.DownloadFile(fileName, csvBytes);
                await InvokeService.ToastAlert($"{Term("overview.export-r-alert-succeed")}", $"{Term("overview.export-r-alert-exported")}", "success");
            }
        }
    }
    
    private async Task SelectRow(int startTime)
    {
        // Clears the highlight in the page first; the next render then sets the selected class
        // from SelectedRow.
        await InvokeService.RemoveSelectedClassFromAllRows(ResponseTimeTableRef);
        SelectedRow = startTime;
        var linkIndex = TimeIntervals.FirstOrDefault(pair => pair.Start == startTime);
        if (linkIndex.Start >= 0)
        {
            // Bands start at 0 through 9 in order, so the index equals the start; e.g. start 3
            // gives index 3.
            SelectedRowIndex = TimeIntervals.ToList().FindIndex(pair => pair.Start == linkIndex.Start);
        }
    }
    
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "ArrowUp" && SelectedRowIndex > 0)
        {
            SelectedRowIndex--;
            await FocusRow(SelectedRowIndex);
        }
        else if (e.Key == "ArrowDown" && SelectedRowIndex < TimeIntervals.Count - 1)
        {
            SelectedRowIndex++;
            await FocusRow(SelectedRowIndex);
        }
    }

    /// <summary>
    /// Guards against indexes outside the ten bands before turning the index back into a band
    /// start.
    /// </summary>
    private async Task FocusRow(int selectedRowIndex)
    {
        if (selectedRowIndex >= 0 && selectedRowIndex < TimeIntervals.Count)
        {
            int startTime = TimeIntervals.ElementAt(selectedRowIndex).Start;
            await SelectRow(startTime);
        }
    }

    /// <summary>
    /// The counts are read from the spider when drawn, so a tick only redraws them (after Clear
    /// too, when there is no spider).
    /// </summary>
    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // The timer fires off the renderer's thread, so InvokeAsync moves StateHasChanged onto it.
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The export button sits outside the spider check and is drawn even with no crawl;
        // GenerateCSVString then writes zeros.
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-outline-primary d-flex justify-content-evenly align-items-center ms-1 br-4");
        builder.AddAttribute(2, "type", "submit");
        builder.AddAttribute(3, "style", "position: absolute; left: 170px !important; top: 4px !important;");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCSV));
        builder.AddMarkupContent(5, "<img src=\"Images/export-white.png\" class=\"me-1\"> ");
        builder.AddContent(6, Term("overview.export"));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n\n");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card overflow-hidden");
        // Without a spider the table is replaced by the NotFound block below.
        if (Controller.Spider != null)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "table-responsive text-nowrap");
            builder.AddAttribute(12, "id", "both-scrollbars-example");

            builder.OpenElement(13, "table");
            builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(15, "class", "table-rt table table-striped table-bordered");
            builder.AddAttribute(16, "id", "UR-ResponseTime");
            // The captured reference is what SelectRow hands to RemoveSelectedClassFromAllRows.
            builder.AddElementReferenceCapture(17, value => ResponseTimeTableRef = value);

            builder.OpenElement(18, "thead");
            builder.OpenElement(19, "tr");
            builder.OpenElement(20, "th");
            builder.AddContent(21, Term("overview.response-timeinterval"));
            builder.CloseElement();
            builder.OpenElement(23, "th");
            builder.AddAttribute(24, "style", "width:72px");
            builder.AddContent(25, Term("overview.urls"));
            builder.CloseElement();
            builder.OpenElement(27, "th");
            builder.AddAttribute(28, "style", "width:120px");
            builder.AddContent(29, Term("overview.percent-of-total"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "tbody");
            builder.AddAttribute(32, "class", "table-border-bottom-0");
            foreach (var interval in TimeIntervals)
            {
                builder.OpenElement(33, "tr");
                builder.AddAttribute(34, "tabindex", "0");
                // Each row's lambda keeps its own interval, so a click selects that row's band
                // start.
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectRow(interval.Start)));
                builder.AddAttribute(36, "class", interval.Start == SelectedRow ? "selected" : "");
                // Keying rows by band start lets the renderer match each row across redraws.
                builder.SetKey(interval.Start);

                builder.OpenElement(37, "td");
                builder.AddContent(38, interval.Start);
                builder.AddContent(39, " - ");
                builder.AddContent(40, interval.End);
                builder.CloseElement();

                builder.OpenElement(42, "td");
                // Counted afresh on every draw. A link of 12500 ms falls in second 12, which lies
                // past the last band (9-10), so it appears in no row.
                var urlsCount = Controller.Spider.Links.Values.Where(x => (x.ResponseTime / 1000) < interval.End && (x.ResponseTime / 1000) >= interval.Start).Select(x => x.Url).Count();
                builder.AddContent(43, urlsCount > 0 ? urlsCount.ToString() : "0");
                builder.CloseElement();

                builder.OpenElement(45, "td");
                builder.AddContent(46, $"{Percentage(Controller.Spider.Links.Values.Where(x => (x.ResponseTime / 1000) < interval.End && (x.ResponseTime / 1000) >= interval.Start).Select(x => x.Url).Count()):0.0}");
                builder.AddMarkupContent(47, "%\n                            ");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "mt-4");
            // Shown with the no-data heading and an empty message.
            builder.OpenComponent<Tarantula_MAUI.Views.Components.NotFound>(50);
            builder.AddComponentParameter(51, "Message", "");
            builder.AddComponentParameter(52, "Heading", Term("no-data"));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
