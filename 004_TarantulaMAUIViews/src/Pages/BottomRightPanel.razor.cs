/*
 * Renders the lower-right area in one of two ways: a chart for the selected crawl category, or,
 * when the Issues panel is selected, the description of the chosen issue row. Type picks the chart
 * through a fixed table of strings. Those category names are the same strings the layout's
 * keyboard shortcuts pass to SimulateAnchorClick, such as "internal" and "amp".
 */
using System;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using System.Net.NetworkInformation;
using Microsoft.JSInterop;
using Tarantula_MAUI.Models;
using TarantulaDb;
using static Spider.Site;
using Tarantula_MAUI.Views.LowerRight;
using Tarantula_MAUI.Views.UpperRight;

namespace Tarantula_MAUI.Views.Pages;

public class BottomRightPanel : BaseComponent
{
    public string Heading { get; set; } = "Start a Crawl and Select Sidebar!";
    public string Title { get; set; } = "No data to show yet";

    [Parameter]
    public string Type { get; set; }
    [Parameter]
    public string SelectBottomRightPanel { get; set; }
    [Parameter]
    public string SelectedUpperRightRow { get; set; }

    [Inject]
    private Invoke InvokeService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private Invoke Invoke { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Any value other than exactly "Issues" takes the chart branch, including null, and the
        // comparison is case-sensitive.
        if (SelectBottomRightPanel != "Issues")
        {
            // This panel passes no parameters to the charts. A null or unrecognised Type opens
            // DefultChart, so some chart is always rendered in this branch.
            switch (Type)
            {
                case "internal":
                    builder.OpenComponent<LowerRight.InternalChart>(0);
                    break;
                case "external":
                    builder.OpenComponent<LowerRight.ExternalChart>(1);
                    break;
                case "security":
                    builder.OpenComponent<LowerRight.SecurityChart>(2);
                    break;
                case "responsecode":
                    builder.OpenComponent<LowerRight.ResponseCodeChart>(3);
                    break;
                case "url":
                    builder.OpenComponent<LowerRight.URLChart>(4);
                    break;
                case "titles":
                    builder.OpenComponent<LowerRight.TitleChart>(5);
                    break;
                case "metadescription":
                    builder.OpenComponent<LowerRight.MetaDescriptionChart>(6);
                    break;
                case "metakeywords":
                    builder.OpenComponent<LowerRight.MetaKeywordsChart>(7);
                    break;
                case "headings":
                    builder.OpenComponent<LowerRight.HeadingsChart>(8);
                    break;
                case "content":
                    builder.OpenComponent<LowerRight.ContentChart>(9);
                    break;
                case "images":
                    builder.OpenComponent<LowerRight.ImageChart>(10);
                    break;
                case "canonicals":
                    builder.OpenComponent<LowerRight.CanonicalsChart>(11);
                    break;
                case "pagination":
                    builder.OpenComponent<LowerRight.PaginationChart>(12);
                    break;
                case "directive":
                    builder.OpenComponent<LowerRight.DirectivesChart>(13);
                    break;
                case "hreflang":
                    builder.OpenComponent<LowerRight.HrefLangChart>(14);
                    break;
                case "javascript":
                    builder.OpenComponent<LowerRight.JavaScriptChart>(15);
                    break;
                case "amp":
                    builder.OpenComponent<LowerRight.AMPChart>(16);
                    break;
                default:
                    builder.OpenComponent<LowerRight.DefultChart>(17);
                    break;
            }
            // One close serves whichever chart the switch opened. The early return keeps the issue
            // view from rendering as well.
            builder.CloseComponent();
            return;
        }

        // Issues branch: the issue view receives only the selected upper-right row.
        builder.OpenComponent<UpperRight.IssueDescription>(18);
        builder.AddComponentParameter(19, "SelectedUpperRightRow", SelectedUpperRightRow);
        builder.CloseComponent();
    }
}
