/*
 * Builds the overview's row data, exports every section as CSV text and handles row selection by
 * click or arrow keys. GetData fills a row with a label, a count and that count's rounded share of
 * the spider's total links from Parcent. GenerateCSVString walks the section lists in a fixed
 * order through GetExportData, and ExportCSV saves the result through a file dialog, then
 * downloads it and shows a toast. SelectFilter records the chosen section and row index under a
 * lock and passes a JSON description out through SelectedData; HandleKeyDown and FocusRow move
 * SelectedRowIndex and reuse SelectFilter.
 */
using Microsoft.AspNetCore.Components;
using UrlIssuesData = System.Collections.Generic.KeyValuePair<int, double>;
using RightPanelData = Tarantula_MAUI.Views.UpperRight.Overview.RightPanelData;
using System.Text;
using CommunityToolkit.Maui.Storage;
using Tarantula_MAUI.Models;
using static Tarantula_MAUI.Controller;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Web;

namespace Tarantula_MAUI.Views.UpperRight
{
    public partial class Overview : BaseComponent
    {
        /// <summary>
        /// Fills the passed-in row in place and returns that same object; Key holds the raw count
        /// and Value the rounded percent.
        /// </summary>
        private RightPanelData GetData(RightPanelData dataReturn, int count, string type)
        {
            var parcent = Parcent(count);
            dataReturn.Type = type;
            dataReturn.PercentagAndCount = new UrlIssuesData(count, parcent);
            return dataReturn;
        }

        /// <summary>
        /// A zero or negative count or total gives 0, which also keeps division by zero out.
        /// Example: 37 of 250 links gives 0.148, times 100 is 14.8, rounded to 15; Math.Round's
        /// default sends exact halves to the even neighbour, so 2.5 becomes 2.
        /// </summary>
        private double Parcent(long urlsCount)
        {
            if(urlsCount <= 0 || Controller.Spider.TotalLinksCount <= 0)
                return 0;

            var parentage = ((double)urlsCount / (double)Controller.Spider.TotalLinksCount);
            return Math.Round(parentage * 100);
        }

        private string GenerateCSVString()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"{Term("overview.site-crawled")}");
            // Date and time are read from the local clock in two separate calls, each with the
            // current culture's default formatting.
            sb.AppendLine($"{Term("overview.date")},{DateTime.Now.Date.ToString()}");
            sb.AppendLine($"{Term("overview.time")}, {DateTime.Now.TimeOfDay}");
            sb.AppendLine("");
            sb.AppendLine("");
            // These three headings line up with the three fields GetExportData writes for each
            // row.
            sb.AppendLine($"{Term("overview.summary")},{Term("overview.urls")},{Term("overview.percent-of-total")}");
            // GetExportData appends to the same builder and returns it, so the reassignment keeps
            // one buffer; every later section follows as a blank line, a title line, then its
            // rows.
            sb = GetExportData(Summary, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.internal")}");
            sb = GetExportData(Internal, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.external")}");
            sb = GetExportData(External, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.security")}");
            sb = GetExportData(Security, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.internal-external")}");
            sb = GetExportData(InternalExternal, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.response-code-internal")}");
            sb = GetExportData(ResponseCodeInternal, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.response-code-external")}");
            sb = GetExportData(ResponseCodeExternal, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.url")}");
            sb = GetExportData(URL, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.page-title")}");
            sb = GetExportData(PageTitle, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.meta-description")}");
            sb = GetExportData(MetaDescription, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.meta-keywords")}");
            sb = GetExportData(MetaKeyword, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.heading")}");
            sb = GetExportData(Heading, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.content")}");
            sb = GetExportData(PageContent, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.images")}");
            sb = GetExportData(Image, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.javascript")}");
            sb = GetExportData(JavaScripts, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.canonicals")}");
            sb = GetExportData(CanonicalLink, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.pagination")}");
            sb = GetExportData(Pagination, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.directives")}");
            sb = GetExportData(Directive, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.hreflang")}");
            sb = GetExportData(HrefLang, sb);
            sb.AppendLine("");
            sb.AppendLine($"{Term("overview.amp")}");
            sb = GetExportData(AMP, sb);

            return sb.ToString();
        }

        private async Task ExportCSV()
        {
            var csvContent = GenerateCSVString();

            // The timestamp uses dashes and an underscore only, so the name holds no colons.
            string fileName = Term("overview.export-filename") + " " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

            // Encoded once, so the saved stream and the download use the same bytes.
            byte[] csvBytes = Encoding.UTF8.GetBytes(csvContent);

            using (var memoryStream = new MemoryStream(csvBytes))
            {
                // The download and the success toast run only when the save succeeds; a cancelled
                // or failed save ends the export with nothing further.
                var res = await FileSave.SaveAsync(fileName, memoryStream);

                if (res.IsSuccessful)
                {
                    await InvokeService.DownloadFile(fileName, csvBytes);
                    await InvokeService.ToastAlert(Term("overview.export-alert-succeed") ?? "", Term("overview.export-alert-exported") ?? "", "success");
                }
            }
        }

        private StringBuilder GetExportData(List<RightPanelData> lists, StringBuilder sb)
        {
            foreach (var eachRow in lists)
            {
                // Each row becomes label, count and percent, e.g. count 37 and percent 15 give
                // "label,37,15%".
                sb.AppendLine($"{eachRow.Type},{eachRow.PercentagAndCount.Key},{eachRow.PercentagAndCount.Value}%");
            }

            return sb;
        }

        private async Task SelectFilter(RightPanelData data, List<RightPanelData> Section, string sectionType, string? extraData = null)
        {
            // Clears the highlight from every row of the issues table before the new selection is
            // stored.
            await InvokeService.RemoveSelectedClassFromAllRows(IssuesTableRef);

            // The await comes before the lock because C# forbids awaiting inside a lock body,
            // which guards the shared selection fields.
            lock (locker)
            {
                SelectedSection = Section;
                SelectedSec = sectionType;
                SecExtraData = extraData;

                var extraDataValue = string.Empty;
                if(!string.IsNullOrEmpty(extraData))
                {
                    extraDataValue = extraData.ToLower().Trim();
                }

                // Values are lower-cased and trimmed, and spaces are also stripped from the row
                // label, so "Missing Title" becomes "missingtitle"; null or empty extra data
                // becomes an empty string.
                var rightPanelType = new RightPanelType<string, string, UrlIssuesData, string>(sectionType.ToLower().Trim(), data.Type.Replace(" ", "").ToLower().Trim(), data.PercentagAndCount, extraDataValue);

                // Joins the normalized label, the section type exactly as passed (not lower-cased)
                // and the normalized extra data.
                SectionValType = data.Type.Replace(" ", "").ToLower().Trim() + sectionType + rightPanelType.CustomData;
                var linkIndex = Section.FirstOrDefault(pair => pair.Type == data.Type);
                
                // The index changes only when a row with the same label exists; with duplicate
                // labels the first one wins.
                if(linkIndex.Type != null)
                    SelectedRowIndex = Section.ToList().FindIndex(pair => pair.Type == linkIndex.Type);
                
                // Started without await because the lock body cannot await; the JSON carries the
                // four normalized values.
                SelectedData.InvokeAsync(Newtonsoft.Json.JsonConvert.SerializeObject(rightPanelType));
            }
        }

        private async Task HandleKeyDown(KeyboardEventArgs e, List<RightPanelData> Section, string sectionType, string secExtraData)
        {
            // Up stops at index 0 and Down at the last row, so with 5 rows at index 4 ArrowDown
            // does nothing; any other key is ignored.
            if (e.Key == "ArrowUp" && SelectedRowIndex > 0)
            {
                SelectedRowIndex--;
                await FocusRow(SelectedRowIndex, Section, sectionType, secExtraData);
            }
            else if (e.Key == "ArrowDown" && SelectedRowIndex < Section.Count - 1)
            {
                SelectedRowIndex++;
                await FocusRow(SelectedRowIndex, Section, sectionType, secExtraData);
            }
        }

        private async Task FocusRow(int selectedRowIndex, List<RightPanelData> Section, string sectionType, string secExtraData)
        {
            // Checks the range again so an index outside the list selects nothing.
            if(selectedRowIndex >= 0 && selectedRowIndex < Section.Count)
            {
                var data = Section.ElementAt(selectedRowIndex);
                await SelectFilter(data, Section, sectionType, secExtraData);
            }
        }
    }
}
