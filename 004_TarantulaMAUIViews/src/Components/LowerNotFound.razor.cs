/*
 * Renders a compact empty-state row: a small no-data image beside a bold heading and a message
 * paragraph, both filled from the caller's parameters. The markup is built directly through the
 * render tree builder rather than from a template, so any layout change is made in
 * BuildRenderTree.
 */
using Microsoft.AspNetCore.Components;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.Components
{
    public class LowerNotFound : BaseComponent
    {

        /// <summary>
        /// Shown in bold next to the image; a null heading leaves the strong element empty instead
        /// of failing.
        /// </summary>
        [Parameter]
        public string? Heading { get; set; }

        [Parameter]
        public string? Message { get; set; }

        /// <summary>
        /// The sequence numbers 0 to 13 stay fixed for each call so renders can be diffed frame by
        /// frame; adding or moving elements means renumbering, and each OpenElement needs a
        /// matching CloseElement.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "misc-wrapper text-center ");
            __builder.AddAttribute(2, "id", "both-scrollbars-example");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "justify-content-center d-flex");
            __builder.AddMarkupContent(5, "<div class=\"me-3\"><img src=\"images/modal/nodatasmall.png\" class=\"img-fluid\"></div>\n        ");
            __builder.OpenElement(6, "div");
            __builder.OpenElement(7, "strong");
            __builder.AddAttribute(8, "class", "smallnocrawltext");
            __builder.AddContent(9, Heading);
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n            <br>\n            ");
            __builder.OpenElement(11, "p");
            __builder.AddAttribute(12, "class", "smallnocrawltext");
            __builder.AddContent(13, Message);
            __builder.CloseElement();
            // These three closes end the text column, the flex row and the outer wrapper, in that
            // order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        [Inject]
        Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; } = default!;
        [Inject]
        Invoke Invoke { get; set; } = default!;
    }
}
