/*
 * Each method forwards its arguments by name to one function of the page's script and awaits the
 * call. IsHasClassFromElement is the only one that returns a value, a bool. AppServices registers
 * the class as scoped, so each view gets an instance built on the JS runtime of its own scope.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Tarantula_MAUI.Models
{
    /// <summary>
    /// Calls the functions of the app's script (wwwroot/js/app.js) that change the page outside
    /// the render tree: classes, clicks, toasts, focus, downloads, tables and charts.
    /// </summary>
    public class Invoke
    {
        private readonly IJSRuntime _js;

        public Invoke(IJSRuntime js)
        {
            _js = js;
        }

        public async Task AddClassToElement(string id, string className) => await _js.InvokeVoidAsync("addClassToElement", id, className);

        public async Task RemoveClassFromElement(string id, string className) => await _js.InvokeVoidAsync("removeClassFromElement", id, className);

        /// <summary>
        /// This is the only call that reads a result back, taking the script's answer as a bool.
        /// </summary>
        public async Task<bool> IsHasClassFromElement(string id, string className) => await _js.InvokeAsync<bool>("isHasClassFromElement", id, className);

        public async Task SimulateAnchorClick(string anchorId) => await _js.InvokeVoidAsync("simulateAnchorClick", anchorId);

        public async Task ToastAlert(string title, string message, string type) => await _js.InvokeVoidAsync("toastAlert", title, message, type);

        /// <summary>
        /// An ElementReference hands the script the element itself rather than an id, and it only
        /// points at an element once that element has rendered.
        /// </summary>
        public async Task OnAppStartFocus(ElementReference element) => await _js.InvokeVoidAsync("focusElement", element);

        public async Task ChangeIsCreateChartVarible() => await _js.InvokeVoidAsync("changeIsCreateChartVarible");

        public async Task SearchOverview() => await _js.InvokeVoidAsync("searchOverview");

        /// <summary>
        /// The bytes travel as one Base64 string, so the script receives text rather than a byte
        /// array, together with the file name.
        /// </summary>
        public async Task DownloadFile(string fileName, byte[] bytes) => await _js.InvokeVoidAsync("downloadFile", fileName, Convert.ToBase64String(bytes));

        public async Task MakeTableResize(string tableId) => await _js.InvokeVoidAsync("makeTableResize", tableId);

        public async Task RemoveSelectedClassFromAllRows(ElementReference table) => await _js.InvokeVoidAsync("removeSelectedClassFromAllRows", table);

        /// <summary>
        /// The script gets the pointer's viewport coordinates, ClientX and ClientY, to place the
        /// menu.
        /// </summary>
        public async Task ShowContextMenu(MouseEventArgs e, object row) => await _js.InvokeVoidAsync("showContextMenu", e.ClientX, e.ClientY);

        public async Task createBarChart(string elementId, string json) => await _js.InvokeVoidAsync("createBarChart", elementId, json);

        public async Task CreateDonutChart(string elementId, string json, int total) => await _js.InvokeVoidAsync("createDonutChart", elementId, json, total);
    }
}
