/*
 * Builds a CSV holding only a header row of crawl-result columns and writes it to example.csv in
 * the user's Documents folder; the component renders no markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.Components
{
    public class UpLeftHeader : BaseComponent
    {
        public UpLeftHeader()
        {
           
        }
        public void ExportTable()
        {
            string filename = "example.csv";
            // SpecialFolder.MyDocuments gives the Documents folder, and WriteAllText overwrites
            // any existing example.csv there.
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string filePath = Path.Combine(desktopPath, filename);

            StringBuilder csvContent = new StringBuilder();
            csvContent.AppendLine("URL,Content_Type,Status_Code,Status,Indexble,Title,Title_Length,Meta_Description,Meta_Description_Length,Meta_Keywords,Meta_Keywords_Length,H1,H1_Length,H2,H2_Length,Meta_Robots,X_Robots,Meta_Refresh,Size,Word_Count,Response_Time,HTTP_Var,Outlinks,Outlinks_Unique,Outlinks_External,Outlinks_External_Unique,Inlink,Inlink_Unique,Pending,OutlinksExternalUnique,InlinkUnique,CrawlStatus");

            File.WriteAllText(filePath, csvContent.ToString());
        }

        /// <summary>
        /// Null becomes an empty field. A value with a comma or quote has its quotes doubled and is
        /// wrapped, e.g. say "hi", ok becomes "say ""hi"", ok". Values with only line breaks pass
        /// through unchanged.
        /// </summary>
        private string EscapeCsvValue(string value)
        {
            if (value == null)
                return string.Empty;

            // If value contains a comma or a double quote, enclose in double quotes
            if (value.Contains(",") || value.Contains("\""))
            {
                value = value.Replace("\"", "\"\""); // Escape double quotes by doubling them
                value = $"\"{value}\""; // Enclose in double quotes
            }

            return value;
        }

        /// <summary>
        /// Empty override, so nothing is rendered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }

        [Inject] NavigationManager NavigationManager { get; set; }

        [Inject] Invoke Invoke { get; set; }
    }
}
