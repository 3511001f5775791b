/*
 * Renders a full-size not-found block: a centered image above a bold heading and a message
 * paragraph, both filled from parameters. Unlike the compact variant, these elements stack
 * vertically inside a single wrapper div with no inner flex row.
 */
using Microsoft.AspNetCore.Components;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.Components
{
    public class NotFound : BaseComponent
    {
        [Parameter]
        public string? Heading { get; set; }

        [Parameter]
        public string? Message { get; set; }

        /// <summary>
        /// The image is a static markup fragment at sequence 3, while heading and message are
        /// dynamic content at 6 and 10, so on a rerender only those two values can change.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "misc-wrapper text-center ");
            __builder.AddAttribute(2, "id", "both-scrollbars-example");
            __builder.AddMarkupContent(3, "<div><img src=\"images/modal/notfoundimg.png\" class=\"img-fluid mb-2\"></div>\n    ");
            __builder.OpenElement(4, "strong");
            __builder.AddAttribute(5, "class", "mb-2 mx-2 nocrawltext");
            __builder.AddContent(6, Heading);
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\n    ");
            __builder.OpenElement(8, "p");
            __builder.AddAttribute(9, "class", "mb-4 mx-2 labelmodaltext");
            __builder.AddContent(10, Message);
            __builder.CloseElement();
            // Closes the outer wrapper; strong and p were each closed right after their content.
            __builder.CloseElement();
        }
        [Inject]
        Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; } = default!;
        [Inject]
        Invoke Invoke { get; set; } = default!;
    }
}
