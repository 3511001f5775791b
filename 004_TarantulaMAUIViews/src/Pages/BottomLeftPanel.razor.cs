/*
 * Renders the lower-left detail panel for one selected link: a BtLeftHeader tab bar on top, and
 * below it a card with id ButtonlPanel that holds one detail view chosen by SelectedOption. The
 * Link setter picks a first tab when a link with a key arrives. The header reports tab clicks back
 * through OnSelectedOptionChanged. BuildRenderTree reads SelectedOption on each render to decide
 * which LowerLeft component gets the Link and Page parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Tarantula_MAUI.Models;
using TarantulaDb;
using static Spider.Site;
using Tarantula_MAUI.Views.LowerLeft;
using Tarantula_MAUI.Views.Components;

namespace Tarantula_MAUI.Views.Pages;

public class BottomLeftPanel : BaseComponent
{
    /// <summary>
    /// Backing store for the Link parameter; the parameter's getter and setter both go through it.
    /// </summary>
    public KeyValuePair<string, LinkManager.Link> _Link { get; set; }

    [Parameter]
    public KeyValuePair<string, LinkManager.Link> Link
    {
        get { return _Link; }
        // The tab defaults to Details only when no tab has been chosen yet and the pair carries a
        // key. A default KeyValuePair has a null Key, so an empty selection leaves SelectedOption
        // empty and the panel shows the not-found view. Once a tab is set, later link changes keep
        // the current tab.
        set
        {
            _Link = value;
            if (string.IsNullOrEmpty(SelectedOption))
            {
                if (_Link.Key != null)
                {
                    SelectedOption = "Details";
                }
            }
        }
    }


    [Parameter]
    public PageInfo Page { get; set; }

    /// <summary>
    /// Name of the active tab. BuildRenderTree matches it case-sensitively, and a null, empty or
    /// unknown name renders the not-found view.
    /// </summary>
    public string SelectedOption { get; set; }

    /// <summary>
    /// Called by the header when a tab is picked. The card starts with the centering class, and
    /// that class is removed before the new view renders. The rendered class string never changes,
    /// so Blazor's diff finds nothing to update and does not put the class back on the next render.
    /// </summary>
    public async Task OnSelectedOptionChanged(string newOption)
    {
        await InvokeService.RemoveClassFromElement("ButtonlPanel", "justify-content-center");
        SelectedOption = newOption;
        StateHasChanged();
    }

    [Inject]
    private Invoke InvokeService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private Invoke Invoke { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Components.BtLeftHeader>(0);
        builder.AddComponentParameter(1, "SelectedOption", SelectedOption);
        builder.AddComponentParameter(2, "Link", Link);
        builder.AddComponentParameter(3, "Page", Page);
        // The header receives a plain Action; each call starts OnSelectedOptionChanged with the
        // new tab name.
        builder.AddComponentParameter(4, "SelectedOptionChanged", new Action<string>(async e => await OnSelectedOptionChanged(e)));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card h-100 details-container h-100 justify-content-center");
        builder.AddAttribute(7, "id", "ButtonlPanel");

        // Both "Images" and "images" select the Images view. Every other case maps one tab name to
        // its LowerLeft component and passes it the same Link and Page.
        switch (SelectedOption)
        {
            case "Inlinks":
                builder.OpenComponent<LowerLeft.Inlinks>(8);
                builder.AddComponentParameter(9, "Link", Link);
                builder.AddComponentParameter(10, "Page", Page);
                builder.CloseComponent();
                break;
            case "Outlinks":
                builder.OpenComponent<LowerLeft.Outlinks>(11);
                builder.AddComponentParameter(12, "Link", Link);
                builder.AddComponentParameter(13, "Page", Page);
                builder.CloseComponent();
                break;
            case "Images":
                builder.OpenComponent<LowerLeft.Images>(14);
                builder.AddComponentParameter(15, "Link", Link);
                builder.AddComponentParameter(16, "Page", Page);
                builder.CloseComponent();
                break;
            case "Resources":
                builder.OpenComponent<LowerLeft.Resources>(17);
                builder.AddComponentParameter(18, "Link", Link);
                builder.AddComponentParameter(19, "Page", Page);
                builder.CloseComponent();
                break;
            case "Headers":
                builder.OpenComponent<LowerLeft.Headers>(20);
                builder.AddComponentParameter(21, "Link", Link);
                builder.AddComponentParameter(22, "Page", Page);
                builder.CloseComponent();
                break;
            case "SERP":
                builder.OpenComponent<LowerLeft.SERP>(23);
                builder.AddComponentParameter(24, "Link", Link);
                builder.AddComponentParameter(25, "Page", Page);
                builder.CloseComponent();
                break;
            case "images":
                builder.OpenComponent<LowerLeft.Images>(26);
                builder.AddComponentParameter(27, "Link", Link);
                builder.AddComponentParameter(28, "Page", Page);
                builder.CloseComponent();
                break;
            case "Details":
                builder.OpenComponent<LowerLeft.Details>(29);
                builder.AddComponentParameter(30, "Link", Link);
                builder.AddComponentParameter(31, "Page", Page);
                builder.CloseComponent();
                break;
            case "DuplicateDetails":
                builder.OpenComponent<LowerLeft.DuplicateDetails>(32);
                builder.AddComponentParameter(33, "Link", Link);
                builder.AddComponentParameter(34, "Page", Page);
                builder.CloseComponent();
                break;
            // Reached when SelectedOption is null, empty or unrecognised, for example before any
            // link with a non-null key has been set.
            default:
                builder.OpenComponent<Components.LowerNotFound>(35);
                builder.AddComponentParameter(36, "Heading", "No URL Selected");
                builder.AddComponentParameter(37, "Message", "");
                builder.CloseComponent();
                break;
        }

        builder.CloseElement();
    }
}
