/*
 * Renders a header with a dropdown of five report views, a hidden export button and, only when
 * Issues is chosen, a search box. Changing the dropdown stores the new value, hands it to the
 * parent through SelectedOptionChanged and then awaits the injected Invoke service's
 * ChangeIsCreateChartVarible. Option labels come from Term lookups, while the option values are
 * fixed strings such as "Issues" that the render compares against.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.Components
{
    public class UpRightHeader : BaseComponent
    {
        [Parameter] public EventCallback<string> Overviewdata { get; set; }

        /// <summary>
        /// Must be non-null during rendering, since BuildRenderTree calls Equals on it.
        /// </summary>
        [Parameter]
        public string SelectedOption { get; set; }

        /// <summary>
        /// A plain Action rather than an EventCallback, so invoking it does not by itself re-render
        /// the parent.
        /// </summary>
        [Parameter]
        public Action<string> SelectedOptionChanged { get; set; }

        /// <summary>
        /// The local value is updated first, so this component shows the new option even if the
        /// parent ignores the callback; a null callback is skipped.
        /// </summary>
        public async Task OnOptionChanged(ChangeEventArgs e)
        {
            SelectedOption = e.Value.ToString();
            SelectedOptionChanged?.Invoke(SelectedOption);
            await InvokeService.ChangeIsCreateChartVarible();

        }

        /// <summary>
        /// Passes straight through to the Invoke service's SearchOverview.
        /// </summary>
        public async Task SearchOverview()
        {
            await this.InvokeService.SearchOverview();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-wrap mt-1 justify-content-between paddingdiv");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-2 d-flex ");

            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "class", "form-select me-2 w-px-150");
            builder.AddAttribute(6, "id", "exampleFormControlSelect1");
            // The value attribute plus onchange give one-way binding: the select shows
            // SelectedOption, and changes flow back only through OnOptionChanged.
            builder.AddAttribute(7, "value", SelectedOption);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOptionChanged));

            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", "Overview");
            builder.AddContent(11, Term("upperRightHeader.overview"));
            builder.CloseElement();

            builder.AddMarkupContent(12, "\n            ");
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", "Issues");
            builder.AddContent(15, Term("upperRightHeader.issues"));
            builder.CloseElement();

            builder.AddMarkupContent(16, "\n            ");
            builder.OpenElement(17, "option");
            builder.AddAttribute(18, "value", "SiteStructure");
            builder.AddContent(19, Term("upperRightHeader.siteStructure"));
            builder.CloseElement();

            builder.AddMarkupContent(20, "\n            ");
            builder.OpenElement(21, "option");
            builder.AddAttribute(22, "value", "ResponseTime");
            builder.AddContent(23, Term("upperRightHeader.responseTime"));
            builder.CloseElement();

            builder.AddMarkupContent(24, "\n            ");
            builder.OpenElement(25, "option");
            builder.AddAttribute(26, "value", "Api");
            builder.AddContent(27, Term("upperRightHeader.api"));
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(28, "\n        ");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "class", "btn btn-outline-primary d-flex justify-content-evenly align-items-center br-4");
            builder.AddAttribute(31, "type", "submit");
            // Hidden with visibility rather than removed, so it still takes up space in the flex
            // row.
            builder.AddAttribute(32, "style", "visibility: hidden !important;");
            builder.AddMarkupContent(33, "<img src=\"Images/export-white.png\" class=\"me-1\"> ");
            builder.AddContent(34, Term("ai-keyword.header-btn-export"));
            builder.CloseElement();

            builder.CloseElement();

            // The comparison is case-sensitive, so only the exact "Issues" option value shows the
            // search form.
            if (SelectedOption.Equals("Issues"))
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "mb-2");

                builder.OpenElement(37, "form");
                builder.AddAttribute(38, "class", "d-flex");
                // A string handler is emitted as a plain HTML attribute, so the browser runs
                // "return false" and pressing Enter does not submit the page.
                builder.AddAttribute(39, "onsubmit", "return false");
                builder.AddMarkupContent(40, "<input id=\"searchInput\" class=\"form-control me-2 w-px-150\" type=\"search\" placeholder=\"Search\" aria-label=\"Search\">\n                ");

                builder.OpenElement(41, "button");
                builder.AddAttribute(42, "class", "btn btn-outline-primary custom-btn d-flex justify-content-evenly align-items-center");
                builder.AddAttribute(43, "type", "button");
                // This is also a plain attribute: the browser calls the script function
                // searchTable with 'UR-Issues', and no C# handler runs.
                builder.AddAttribute(44, "onclick", "searchTable('UR-Issues')");
                builder.AddMarkupContent(45, "<img src=\"Images/search-white.png\" class=\"me-1\"> ");
                builder.AddContent(46, Term("ai-keyword.header-btn-search"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        [Inject] Invoke InvokeService { get; set; }

        [Inject] NavigationManager NavigationManager { get; set; }

        [Inject] Invoke Invoke { get; set; }
    }
}
