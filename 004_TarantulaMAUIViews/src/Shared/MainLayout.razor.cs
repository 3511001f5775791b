/*
 * Provides the app's outer layout and a global keyboard shortcut handler. The wrapper div can take
 * focus and is focused once after the first render, so its keydown and keyup handlers receive key
 * presses. Key names collect in PressedKeys, and each keydown joins them into a chord string. A
 * matching chord either simulates a click on a navigation anchor, or rearranges six panel
 * containers, a sidebar and a header by adding and removing CSS classes through the Invoke
 * service. Releasing any key clears the collected set, and Escape restores the default layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.Shared;

public class MainLayout : LayoutComponentBase
{
    ///////////////////////////////////////////////////////////////////////
    /// ///// * * * INVOKER        * * * /////////////////////////////////
    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Inject]
    private Invoke InvokeService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject] 
    private Invoke Invoke { get; set; }


    ///////////////////////////////////////////////////////////////////////
    /// ///// * * * Reference        * * * ////////////////////////////////
    /// 
    public ElementReference MyElementRef;
    /// <summary>
    /// The element reference is filled in only after the render that captured it has been applied,
    /// so focusing waits for OnAfterRenderAsync. Limiting the call to firstRender means later
    /// renders leave focus where the user put it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await InvokeService.OnAppStartFocus(MyElementRef);
        }
    }
    ///////////////////////////////////////////////////////////////////////
    /// ///// * * * Properties       * * * /////////////////////////////////
    public HashSet<string> PressedKeys { get; set; } = new HashSet<string>();

    ///////////////////////////////////////////////////////////////////////
    /// ///// * * * HandelKeys       * * * /////////////////////////////////
    /// 


    public void HandleKeyUp(KeyboardEventArgs e)
    {
        if (e.Key != null)
        {
            PressedKeys.Remove(e.Key.ToUpper());
            PressedKeys = new HashSet<string>();
        }
    }


    /// <summary>
    /// Records the key and checks the resulting chord on every keydown, so a longer chord passes
    /// through its shorter prefixes. With Control and Shift held, pressing S then Y first matches
    /// "CONTROL+SHIFT+S" (settings) and then "CONTROL+SHIFT+S+Y" (security).
    /// </summary>
    public async Task HandleKeyDown(KeyboardEventArgs e)
    {
        // Keydown events that carry no key name are ignored.
        if (e.Key != null)
        {
            // Names are upper-cased so "Control", "Shift", "Escape" and a letter typed with or
            // without Shift all match the upper-case labels. A repeated keydown from holding a key
            // adds nothing, because the set holds each name once.
            PressedKeys.Add(e.Key.ToUpper());

            var pressedKeysHash = string.Join("+", PressedKeys);
            switch (pressedKeysHash)
            {
                // Navigation shortcuts hand a page name to SimulateAnchorClick. The chart page
                // names are the same strings BottomRightPanel switches on as Type.
                case "CONTROL+SHIFT+I":
                    await InvokeService.SimulateAnchorClick("internal");
                    break;

                case "CONTROL+SHIFT+E":
                    await InvokeService.SimulateAnchorClick("external");
                    break;

                case "CONTROL+SHIFT+S+Y":
                    await InvokeService.SimulateAnchorClick("security");
                    break;

                case "CONTROL+SHIFT+R":
                    await InvokeService.SimulateAnchorClick("responsecode");
                    break;
                case "CONTROL+SHIFT+U":
                    await InvokeService.SimulateAnchorClick("url");
                    break;

                case "CONTROL+SHIFT+T":
                    await InvokeService.SimulateAnchorClick("titles");
                    break;

                case "CONTROL+SHIFT+M+D":
                    await InvokeService.SimulateAnchorClick("metadescription");
                    break;

                case "CONTROL+SHIFT+M+K":
                    await InvokeService.SimulateAnchorClick("metakeywords");
                    break;

                case "CONTROL+SHIFT+A+K":
                    await InvokeService.SimulateAnchorClick("aikeywords");
                    break;

                case "CONTROL+SHIFT+R+A":
                    await InvokeService.SimulateAnchorClick("rewriteai");
                    break;

                case "CONTROL+SHIFT+H":
                    await InvokeService.SimulateAnchorClick("headings");
                    break;

                case "CONTROL+SHIFT+C":
                    await InvokeService.SimulateAnchorClick("content");
                    break;

                case "CONTROL+SHIFT+I+G":
                    await InvokeService.SimulateAnchorClick("images");
                    break;

                case "CONTROL+SHIFT+C+L":
                    await InvokeService.SimulateAnchorClick("canonicals");
                    break;

                case "CONTROL+SHIFT+P+G":
                    await InvokeService.SimulateAnchorClick("pagination");
                    break;

                case "CONTROL+SHIFT+D":
                    await InvokeService.SimulateAnchorClick("directive");
                    break;

                case "CONTROL+SHIFT+H+L":
                    await InvokeService.SimulateAnchorClick("hreflang");
                    break;

                case "CONTROL+SHIFT+J":
                    await InvokeService.SimulateAnchorClick("javascript");
                    break;

                case "CONTROL+SHIFT+A":
                    await InvokeService.SimulateAnchorClick("amp");
                    break;
                case "CONTROL+SHIFT+S+M":
                    await InvokeService.SimulateAnchorClick("sitemap");
                    break;  
                case "CONTROL+SHIFT+S+P":
                    await InvokeService.SimulateAnchorClick("speed");
                    break;  
                case "CONTROL+SHIFT+A+T":
                    await InvokeService.SimulateAnchorClick("analytics");
                    break;
                case "CONTROL+SHIFT+I+S":
                    await InvokeService.SimulateAnchorClick("issues");
                    break;
                case "CONTROL+SHIFT+S":
                    await InvokeService.SimulateAnchorClick("settings");
                    break;
                case "CONTROL+SHIFT+A+I":
                    await InvokeService.SimulateAnchorClick("apiintegration");
                    break;
                // Every layout shortcut starts the same way: it strips both sizing classes and the
                // hiding class from all six containers, so nothing from an earlier layout lingers.
                // It then applies one arrangement. In this one, containerLeft gets the width class
                // and containerTop the height class, and the other four containers are hidden.
                case "CONTROL+SHIFT+U+L":
                    await InvokeService.RemoveClassFromElement("containerLeft", "divstyleforkeyWidth");
                    await InvokeService.RemoveClassFromElement("containerTop", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerRight", "divstyleforkeyWidth");

                    await InvokeService.RemoveClassFromElement("containerLeft", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTop", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerRight", "nondisplaycard");

                    await InvokeService.AddClassToElement("containerLeft", "divstyleforkeyWidth");
                    await InvokeService.AddClassToElement("containerTop", "divstyleforkeyHeight");
                    await InvokeService.AddClassToElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerTopBottom", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerBottom", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerRight", "nondisplaycard");
                    break;
                // After the same reset, containerTopBottom gets the height class and
                // containerRight the width class, and containerLeft, containerTop,
                // containerLeftbottom and containerBottom are hidden.
                case "CONTROL+SHIFT+U+R":
                    await InvokeService.RemoveClassFromElement("containerLeft", "divstyleforkeyWidth");
                    await InvokeService.RemoveClassFromElement("containerTop", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerRight", "divstyleforkeyWidth");

                    await InvokeService.RemoveClassFromElement("containerLeft", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTop", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerRight", "nondisplaycard");

                    await InvokeService.AddClassToElement("containerTopBottom", "divstyleforkeyHeight");
                    await InvokeService.AddClassToElement("containerRight", "divstyleforkeyWidth");
                    await InvokeService.AddClassToElement("containerLeft", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerTop", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerBottom", "nondisplaycard");
                    break;
                // After the same reset, containerLeft gets the width class and containerLeftbottom
                // the height class, and the top, top-bottom, right and bottom containers are
                // hidden.
                case "CONTROL+SHIFT+B+L":

                    await InvokeService.RemoveClassFromElement("containerLeft", "divstyleforkeyWidth");
                    await InvokeService.RemoveClassFromElement("containerTop", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerRight", "divstyleforkeyWidth");

                    await InvokeService.RemoveClassFromElement("containerLeft", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTop", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerRight", "nondisplaycard");

                    await InvokeService.AddClassToElement("containerLeft", "divstyleforkeyWidth");
                    await InvokeService.AddClassToElement("containerLeftbottom", "divstyleforkeyHeight");
                    await InvokeService.AddClassToElement("containerTopBottom", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerRight", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerTop", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerBottom", "nondisplaycard");

                    break;
                // After the same reset, containerRight gets the width class and containerBottom
                // the height class, and the left, top, left-bottom and top-bottom containers are
                // hidden.
                case "CONTROL+SHIFT+B+R":
                    await InvokeService.RemoveClassFromElement("containerLeft", "divstyleforkeyWidth");
                    await InvokeService.RemoveClassFromElement("containerTop", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerRight", "divstyleforkeyWidth");

                    await InvokeService.RemoveClassFromElement("containerLeft", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTop", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerRight", "nondisplaycard");

                    await InvokeService.AddClassToElement("containerRight", "divstyleforkeyWidth");
                    await InvokeService.AddClassToElement("containerBottom", "divstyleforkeyHeight");
                    await InvokeService.AddClassToElement("containerLeft", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerTop", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.AddClassToElement("containerTopBottom", "nondisplaycard");


                    break;
                // Toggles the sidebar: it asks the page whether sidebarshide has the hiding class
                // and flips it, so repeated presses alternate between hiding and showing. Reaching
                // this chord passes through "CONTROL+SHIFT+S" first, so the settings anchor click
                // fires before the toggle.
                case "CONTROL+SHIFT+S+H":
                    var resstyle = await InvokeService.IsHasClassFromElement("sidebarshide", "nondisplaycard");
                    // The element currently has the hiding class, so removing it shows the
                    // sidebar; otherwise the class is added to hide it.
                    if (resstyle)
                    {
                        await InvokeService.RemoveClassFromElement("sidebarshide", "nondisplaycard");
                    }
                    else
                    {
                        await InvokeService.AddClassToElement("sidebarshide", "nondisplaycard");
                    }
                    break;
                // Escape restores the default layout: every container loses its sizing and hiding
                // classes, and the sidebar and header are shown again if hidden. The joined string
                // must be exactly "ESCAPE", so this case matches only when no other key has been
                // held since the set was last cleared.
                case "ESCAPE":
                    await InvokeService.RemoveClassFromElement("containerLeft", "divstyleforkeyWidth");
                    await InvokeService.RemoveClassFromElement("containerTop", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerBottom", "divstyleforkeyHeight");
                    await InvokeService.RemoveClassFromElement("containerRight", "divstyleforkeyWidth");

                    await InvokeService.RemoveClassFromElement("containerLeft", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTop", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerLeftbottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerTopBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerBottom", "nondisplaycard");
                    await InvokeService.RemoveClassFromElement("containerRight", "nondisplaycard");

                    // Each class is checked before removal, so a remove call is made only for an
                    // element that is actually hidden.
                    var res = await InvokeService.IsHasClassFromElement("sidebarshide", "nondisplaycard");
                    if (res)
                    {
                        await InvokeService.RemoveClassFromElement("sidebarshide", "nondisplaycard");
                    }
                    var resx = await InvokeService.IsHasClassFromElement("header", "nondisplaycard");
                    if (resx)
                    {
                        await InvokeService.RemoveClassFromElement("header", "nondisplaycard");
                    }
                    // The set is also cleared here, so the next key starts a new chord without
                    // waiting for a keyup.
                    PressedKeys = new HashSet<string>();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the layout tree. An outer full-size div holds the focusable wrapper, which contains
    /// the nav menu, the header and the routed page Body. The off-canvas shortcut list follows the
    /// outer div at the top level.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "width:100%;height:100%");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "layout-wrapper layout-content-navbar main-content no-focus-outline");
        // The keyboard handlers sit on the wrapper, so they see key events that bubble up from
        // anywhere inside it. A tabindex of -1 lets the div take focus from script without joining
        // the tab order.
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(5, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyUp));
        builder.AddAttribute(6, "tabindex", "-1");
        // Stores the wrapper in MyElementRef so the first-render focus call can reach it.
        builder.AddElementReferenceCapture(7, value => MyElementRef = value);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "layout-container");

        builder.OpenComponent<Components.SiteNavMenu>(10);
        builder.CloseComponent();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "layout-page");
        builder.AddAttribute(13, "style", "background-color: white;");

        builder.OpenComponent<Components.Header>(14);
        builder.CloseComponent();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "content-wrapper");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "main-container container-xxl flex-grow-1 container-p-y");
        // Body is the page content that LayoutComponentBase supplies for the current route.
        builder.AddContent(19, Body);
        builder.CloseElement();

        // These five closes end content-wrapper, layout-page, layout-container, the keyboard
        // wrapper and the outer div, in that order. The off-canvas panel below therefore renders
        // as a sibling of the outer div.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The off-canvas panel with id offcanvasEnd holds the shortcuts list. It sits outside the
        // keyboard wrapper, so keydowns inside it do not bubble up to HandleKeyDown.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "offcanvas offcanvas-end");
        builder.AddAttribute(22, "id", "offcanvasEnd");
        builder.AddAttribute(24, "aria-labelledby", "offcanvasEndLabel");
        builder.OpenComponent<Components.ShortCuts>(25);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
