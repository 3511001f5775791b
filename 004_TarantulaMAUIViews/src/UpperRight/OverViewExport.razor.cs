/*
 * Turns the overview panel's section lists into a CSV export and hands it to the user. Each
 * section arrives as a parameter list of RightPanelData rows. ExportCSV calls GenerateCSVString,
 * which writes a date and time header and then, section by section, a title line followed by the
 * rows GetExportData formats. The finished text is encoded once as UTF-8 and offered to FileSave,
 * and only after a successful save is it passed to InvokeService for download and a success toast.
 * Every parameter list starts empty, so a section that is never set still writes its title with no
 * rows under it.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Tarantula_MAUI.Views.UpperRight;
public partial class OverViewExport
{
    /// <summary>
    /// Summary
    /// </summary>
    [Parameter]
    public List<RightPanelData> Summary { get; set; } = new();

    /// <summary>
    /// Internal
    /// </summary>
    [Parameter]
    public List<RightPanelData> Internal { get; set; } = new();

    /// <summary>
    /// External
    /// </summary>
    [Parameter]
    public List<RightPanelData> External { get; set; } = new();

    /// <summary>
    /// Security
    /// </summary>
    [Parameter]
    public List<RightPanelData> Security { get; set; } = new();

    /// <summary>
    /// InternalExternal
    /// </summary>
    [Parameter]
    public List<RightPanelData> InternalExternal { get; set; } = new();

    /// <summary>
    /// ResponseCodeInternal
    /// </summary>
    [Parameter]
    public List<RightPanelData> ResponseCodeInternal { get; set; } = new();

    /// <summary>
    /// ResponseCodeExternal
    /// </summary>
    [Parameter]
    public List<RightPanelData> ResponseCodeExternal { get; set; } = new();

    /// <summary>
    /// URL
    /// </summary>
    [Parameter]
    public List<RightPanelData> URL { get; set; } = new();

    /// <summary>
    /// PageTitle
    /// </summary>
    [Parameter]
    public List<RightPanelData> PageTitle { get; set; } = new();

    /// <summary>
    /// MetaDescription
    /// </summary>
    [Parameter]
    public List<RightPanelData> MetaDescription { get; set; } = new();

    /// <summary>
    /// Meta Keyword
    /// </summary>
    [Parameter]
    public List<RightPanelData> MetaKeyword { get; set; } = new();

    /// <summary>
    /// PageHeadingH1
    /// </summary>
    [Parameter]
    public List<RightPanelData> PageHeadingH1 { get; set; } = new();

    /// <summary>
    /// PageHeadingH2
    /// </summary>
    [Parameter]
    public List<RightPanelData> PageHeadingH2 { get; set; } = new();

    /// <summary>
    /// PageContent
    /// </summary>
    [Parameter]
    public List<RightPanelData> PageContent { get; set; } = new();

    /// <summary>
    /// Image
    /// </summary>
    [Parameter]
    public List<RightPanelData> Image { get; set; } = new();

    /// <summary>
    /// CanonicalLink
    /// </summary>
    [Parameter]
    public List<RightPanelData> CanonicalLink { get; set; } = new();

    /// <summary>
    /// Pagination
    /// </summary>
    [Parameter]
    public List<RightPanelData> Pagination { get; set; } = new();

    /// <summary>
    /// Directive
    /// </summary>
    [Parameter]
    public List<RightPanelData> Directive { get; set; } = new();

    /// <summary>
    /// HrefLang
    /// </summary>
    [Parameter]
    public List<RightPanelData> HrefLang { get; set; } = new();

    /// <summary>
    /// JavaScript
    /// </summary>
    [Parameter]
    public List<RightPanelData> JavaScript { get; set; } = new();

    /// <summary>
    /// AMP
    /// </summary>
    [Parameter]
    public List<RightPanelData> AMP { get; set; } = new();

    /// <summary>
    /// Structured_Data
    /// </summary>
    [Parameter]
    public List<RightPanelData> Structured_Data { get; set; } = new();

    /// <summary>
    /// SiteMaps
    /// </summary>
    [Parameter]
    public List<RightPanelData> SiteMaps { get; set; } = new();

    /// <summary>
    /// Speed
    /// </summary>
    [Parameter]
    public List<RightPanelData> Speed { get; set; } = new();

    /// <summary>
    /// CustomSearch
    /// </summary>
    [Parameter]
    public List<RightPanelData> CustomSearch { get; set; } = new();

    /// <summary>
    /// Analytics
    /// </summary>
    [Parameter]
    public List<RightPanelData> Analytics { get; set; } = new();

    /// <summary>
    /// Search Console
    /// </summary>
    [Parameter]
    public List<RightPanelData> SearchConsole { get; set; } = new();

    /// <summary>
    /// GenerateCSVString
    /// </summary>
    /// <returns></returns>
    private string GenerateCSVString()
    {
        // One builder collects the whole file. GetExportData appends to this same instance and
        // returns it, so each reassignment below keeps pointing at the same object.
        StringBuilder sb = new();
        sb.AppendLine($"Site Crawled");
        // Date.ToString() uses the current culture's default date-time format, so the value
        // carries a midnight time part and its shape depends on the machine's culture settings.
        sb.AppendLine($"Date,{DateTime.Now.Date.ToString()}");
        // TimeOfDay is a TimeSpan, written in its default hours, minutes, seconds and
        // fractional-seconds form after a comma and a space.
        sb.AppendLine($"Time, {DateTime.Now.TimeOfDay}");
        // Two blank lines separate the header block from the first section.
        sb.AppendLine($"");
        sb.AppendLine($"");
        // Only the Summary section gets column titles. The later sections write a single title
        // cell and reuse the same three-column row layout beneath it.
        sb.AppendLine($"Summary,URLs,% Of Total");
        sb = GetExportData(Summary, sb);
        // Each later section is a blank line, a title line and then its rows; the order of these
        // blocks is the order of the sections in the exported file.
        sb.AppendLine($"");
        sb.AppendLine($"Internal");
        sb = GetExportData(Internal, sb);
        sb.AppendLine($"");
        sb.AppendLine($"External");
        sb = GetExportData(External, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Security");
        sb = GetExportData(Security, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Internal External");
        sb = GetExportData(InternalExternal, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Response Code Internal");
        sb = GetExportData(ResponseCodeInternal, sb);
        sb.AppendLine($"");
        sb.AppendLine($"ResponseCodeExternal");
        sb = GetExportData(ResponseCodeExternal, sb);
        sb.AppendLine($"");
        sb.AppendLine($"URL");
        sb = GetExportData(URL, sb);
        sb.AppendLine($"");
        sb.AppendLine($"PageTitle");
        sb = GetExportData(PageTitle, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Meta Description");
        sb = GetExportData(MetaDescription, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Meta Keyword");
        sb = GetExportData(MetaKeyword, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Page HeadingH1");
        sb = GetExportData(PageHeadingH1, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Page HeadingH2");
        sb = GetExportData(PageHeadingH2, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Page Content");
        sb = GetExportData(PageContent, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Image");
        sb = GetExportData(Image, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Canonical Link");
        sb = GetExportData(CanonicalLink, sb);
        sb.AppendLine($"");
        sb.AppendLine($"URL");
        sb = GetExportData(Pagination, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Directive");
        sb = GetExportData(Directive, sb);
        sb.AppendLine($"");
        sb.AppendLine($"HrefLang");
        sb = GetExportData(HrefLang, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Java Script");
        sb = GetExportData(JavaScript, sb);
        sb.AppendLine($"");
        sb.AppendLine($"AMP");
        sb = GetExportData(AMP, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Structured Data");
        sb = GetExportData(Structured_Data, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Site Maps");
        sb = GetExportData(SiteMaps, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Speed");
        sb = GetExportData(Speed, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Custom Search");
        sb = GetExportData(CustomSearch, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Analytics");
        sb = GetExportData(Analytics, sb);
        sb.AppendLine($"");
        sb.AppendLine($"Search Console");
        // The last section is not followed by a blank line, so the text ends with its final row.
        sb = GetExportData(SearchConsole, sb);


        return sb.ToString();
    }

    /// <summary>
    /// GetExportData
    /// </summary>
    /// <param name="lists"></param>
    /// <param name="sb"></param>
    /// <returns></returns>
    StringBuilder GetExportData(List<RightPanelData> lists, StringBuilder sb)
    {
        // An empty list writes nothing, which leaves only the section title in the file.
        foreach (var summary in lists)
        {
            // Each row is type, count and percentage, with a percent sign appended to the
            // percentage. For example, Type Internal, Key 120 and Value 45.5 give the line
            // Internal,120,45.5%. The Type text is written as it is, without quoting.
            sb.AppendLine($"{summary.Type},{summary.PercentagAndCount.Key},{summary.PercentagAndCount.Value}%");
        }

        // Returns the builder it was given, so callers can reassign it without a new builder being
        // created.
        return sb;
    }

    /// <summary>
    /// Export js and load data in the Csv file
    /// </summary>
    /// <returns></returns>
    private async Task ExportCSV()
    {
        // The whole export is built in memory before anything is written.
        string csvData = GenerateCSVString();
        // The timestamp pattern uses hyphens and an underscore, so the suggested name contains no
        // colons or slashes.
        string suggestedFileName = $"Overview Data {DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.csv";
        // The byte array is kept in a local because both the save stream and the download call use
        // the same content.
        byte[] csvBytes = Encoding.UTF8.GetBytes(csvData);
        using MemoryStream stream = new(csvBytes);
        // The using declaration disposes the stream when the method returns, after both awaits
        // below have finished.
        var result = await FileSave.SaveAsync(suggestedFileName, stream);
        // When IsSuccessful is false the method ends without a download or a toast.
        if (result.IsSuccessful)
        {
            // The same name and bytes are passed on, so the downloaded content matches the saved
            // file.
            await InvokeService.DownloadFile(suggestedFileName, csvBytes);
            // The toast is shown only after the download call has completed.
            await InvokeService.ToastAlert("Export succeed !", "Your overview data has been Exported.", "success");
        }
    }

    /// <summary>
    /// Row of the right panel
    /// </summary>
    public class RightPanelData
    {
        /// <summary>
        /// Label written as the first CSV cell of the row.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Key is written as the count cell and Value as the percentage cell, matching the URLs and
        /// % Of Total columns of the Summary header.
        /// </summary>
        public KeyValuePair<int, double> PercentagAndCount { get; set; }
    }

}
