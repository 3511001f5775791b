/*
 * Renders the upper-left card and picks one main-area view from the Type parameter. Most views are
 * built through AddMainAreaComponent, which gives each one the same link-id callback and the
 * SelectedUpperRightRow value. A few views get only the callback or nothing at all, and an unknown
 * type falls back to a not-found card. A link id raised by the shown child goes through URLLinkId
 * into URLLinkIdOnUpperLeft, so the parent learns of it without the child referring to the parent.
 */
using MethodInvocation = System.Reflection.ConstructorInfo;
using URI = System.Uri;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Tarantula_MAUI.Views.Components;
using Tarantula_MAUI.Views.MainArea;
using static System.Net.WebRequestMethods;
using System.Runtime;
using Tarantula_MAUI.Models;
namespace Tarantula_MAUI.Views.Pages
{

    public class UpperLeftPanel : BaseComponent
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private Invoke InvokeService { get; set; }
        [Inject]
        private Invoke Invoke { get; set; }
        /// <summary>
        /// Matched case-sensitively against the lowercase names in BuildRenderTree; null or any
        /// other value renders the NotFound card.
        /// </summary>
        [Parameter]
        public string Type { get; set; }

        /// <summary>
        /// These default texts are read only by the NotFound branch.
        /// </summary>
        public string Heading { get; set; } = "Start a Crawl";
        public string Message { get; set; } = "No data to show yet";


        /// <summary>
        /// Passed unchanged to every child built by AddMainAreaComponent; the branches built by
        /// hand do not receive it.
        /// </summary>
        [Parameter]
        public string SelectedUpperRightRow { get; set; }


        [Parameter]
        public EventCallback<long> URLLinkIdOnUpperLeft { get; set; } // Event to notify parent of changes

        /// <summary>
        /// Receives a link id from whichever child is shown and relays it to the parent through
        /// URLLinkIdOnUpperLeft, without waiting on the returned task.
        /// </summary>
        public void URLLinkId(long LinkId)
        {
            URLLinkIdOnUpperLeft.InvokeAsync(LinkId); // Notify parent with the new value
            
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card h-100");
            builder.AddAttribute(2, "id", "uLPanel");
            // Each helper call uses three sequence numbers (start, start+1, start+2), so start
            // numbers step by 3: internal takes 3 to 5 and external starts at 6. Branches that add
            // no parameters take one number each, as 57 to 59 show, and rewritewithai's 60 to 62
            // end just before analytics at 63.
            switch (Type)
            {
                case "internal":
                    AddMainAreaComponent<MainArea.Internal>(builder, 3);
                    break;
                case "external":
                    AddMainAreaComponent<MainArea.External>(builder, 6);
                    break;
                case "security":
                    AddMainAreaComponent<MainArea.Security>(builder, 9);
                    break;
                case "responsecode":
                    AddMainAreaComponent<MainArea.ResponseCode>(builder, 12);
                    break;
                case "url":
                    AddMainAreaComponent<MainArea.URL>(builder, 15);
                    break;
                case "titles":
                    AddMainAreaComponent<MainArea.Titles>(builder, 18);
                    break;
                case "metadescription":
                    AddMainAreaComponent<MainArea.MetaDescription>(builder, 21);
                    break;
                case "metakeywords":
                    AddMainAreaComponent<MainArea.MetaKeywords>(builder, 24);
                    break;
                case "aikeywords":
                    AddMainAreaComponent<MainArea.AIKeywords>(builder, 27);
                    break;
                case "headings":
                    AddMainAreaComponent<MainArea.Heading>(builder, 30);
                    break;
                case "content":
                    AddMainAreaComponent<MainArea.Content>(builder, 33);
                    break;
                case "images":
                    AddMainAreaComponent<MainArea.Images>(builder, 36);
                    break;
                case "canonicals":
                    AddMainAreaComponent<MainArea.Canonicals>(builder, 39);
                    break;
                case "pagination":
                    AddMainAreaComponent<MainArea.Pagination>(builder, 42);
                    break;
                case "directive":
                    AddMainAreaComponent<MainArea.Directive>(builder, 45);
                    break;
                case "hreflang":
                    AddMainAreaComponent<MainArea.Hreflang>(builder, 48);
                    break;
                case "javascript":
                    AddMainAreaComponent<MainArea.JavaScript>(builder, 51);
                    break;
                case "amp":
                    AddMainAreaComponent<MainArea.AMP>(builder, 54);
                    break;
                case "sitemap":
                    builder.OpenComponent<MainArea.Sitemap>(57);
                    builder.CloseComponent();
                    break;
                case "robot":
                    builder.OpenComponent<MainArea.Robot>(58);
                    builder.CloseComponent();
                    break;
                case "speed":
                    builder.OpenComponent<MainArea.Speed>(59);
                    builder.CloseComponent();
                    break;
                case "rewritewithai":
                    AddMainAreaComponent<MainArea.RewriteWithAI>(builder, 60);
                    break;
                case "analytics":
                    // Gets the link-id callback but not SelectedUpperRightRow, so it is built by
                    // hand with the two numbers 63 and 64.
                    builder.OpenComponent<MainArea.Analytics>(63);
                    builder.AddComponentParameter(64, "URLLinkId", EventCallback.Factory.Create<long>(this, URLLinkId));
                    builder.CloseComponent();
                    break;
                case "issues":
                    builder.OpenComponent<MainArea.Issues>(65);
                    builder.CloseComponent();
                    break;
                default:
                    // Shown for unmatched types with the default heading and message, which
                    // nothing in this class changes.
                    builder.OpenComponent<NotFound>(66);
                    builder.AddComponentParameter(67, "Heading", Heading);
                    builder.AddComponentParameter(68, "Message", Message);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Opens TComponent at sequence, then sets URLLinkId to a callback bound to this component
        /// and SelectedUpperRightRow at the next two numbers, so callers must leave sequence+1 and
        /// sequence+2 free. Adding a parameter here would need a wider gap between every case's
        /// start number.
        /// </summary>
        private void AddMainAreaComponent<TComponent>(RenderTreeBuilder builder, int sequence) where TComponent : IComponent
        {
            builder.OpenComponent<TComponent>(sequence);
            builder.AddComponentParameter(sequence + 1, "URLLinkId", EventCallback.Factory.Create<long>(this, URLLinkId));
            builder.AddComponentParameter(sequence + 2, "SelectedUpperRightRow", SelectedUpperRightRow);
            builder.CloseComponent();
        }


    }
}
