/*
 * Renders the upper-right card: a header that lets the user pick a view, followed by the view that
 * matches the pick. The header reports each choice through OnSelectedOptionChanged, which stores
 * it, forwards it to the parent through SelectBottomRightPanel and re-renders. The Issues and
 * Overview views report chosen data through SelectedData, which passes it up to
 * SelectedDataForUpperRight.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using URI = System.Uri;
using Tarantula_MAUI.Views.Components;
using MethodInvocation = System.Reflection.ConstructorInfo;
using static System.Net.WebRequestMethods;
using System.Runtime;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Tarantula_MAUI.Views.UpperRight;
using NullReferenceException = System.NullReferenceException;
using Tarantula_MAUI.Models;
using static System.Net.Mime.MediaTypeNames;
namespace Tarantula_MAUI.Views.Pages
{
    public class UpperRightPanel : BaseComponent
    {
        [Inject]
        private Tarantula_MAUI.Models.Invoke InvokeService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private Invoke Invoke { get; set; }

        /// <summary>
        /// Starts as "Overview", which no case names, so the first render falls to the default
        /// branch and shows the Overview view.
        /// </summary>
        public string SelectedOption = "Overview";



        /// <summary>
        /// Handed to the header as a plain Action rather than an EventCallback, so nothing
        /// re-renders this component on its own; StateHasChanged is what swaps the view below the
        /// header. The parent is told through SelectBottomRightPanel without waiting on its task.
        /// </summary>
        public void OnSelectedOptionChanged(string newOption)
        {
            SelectedOption = newOption;
            SelectBottomRightPanel.InvokeAsync(SelectedOption);
            StateHasChanged();
        }
        [Parameter]
        public EventCallback<string> SelectBottomRightPanel { get; set; } // Event to notify parent of changes

        [Parameter]
        public EventCallback<string> SelectedDataForUpperRight { get; set; } // Event to notify parent of changes

        /// <summary>
        /// Holds an optional type label alongside an int and double pair.
        /// </summary>
        public class RightPanelData
        {
            public string? Type { get; set; }
            public KeyValuePair<int, double> PercentagAndCount { get; set; }

        }

        /// <summary>
        /// Forwards a value chosen in the Issues or Overview view to the parent unchanged.
        /// </summary>
        public void SelectedData(string data)
        {
            SelectedDataForUpperRight.InvokeAsync(data);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card h-100");
            builder.OpenComponent<UpRightHeader>(2);
            builder.AddComponentParameter(3, "SelectedOption", SelectedOption);
            builder.AddComponentParameter(4, "SelectedOptionChanged", new Action<string>(OnSelectedOptionChanged));
            builder.CloseComponent();
            // Matching is case-sensitive; any value other than the four named cases, including the
            // initial "Overview", renders the Overview view.
            switch (SelectedOption)
            {
                case "SiteStructure":
                    builder.OpenComponent<UpperRight.SiteStructure>(5);
                    builder.CloseComponent();
                    break;
                case "ResponseTime":
                    builder.OpenComponent<UpperRight.ResponseTime>(6);
                    builder.CloseComponent();
                    break;
                case "Issues":
                    builder.OpenComponent<UpperRight.Issues>(7);
                    builder.AddComponentParameter(8, "SelectedData", EventCallback.Factory.Create<string>(this, SelectedData));
                    builder.CloseComponent();
                    break;
                case "Api":
                    builder.OpenComponent<UpperRight.Api>(9);
                    builder.CloseComponent();
                    break;
                default:
                    builder.OpenComponent<UpperRight.Overview>(10);
                    builder.AddComponentParameter(11, "SelectedData", EventCallback.Factory.Create<string>(this, SelectedData));
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
        }

    }
}
