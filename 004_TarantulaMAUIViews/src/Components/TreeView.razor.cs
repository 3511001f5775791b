/*
 * Renders a hierarchy of TreeViewItems as HTML table rows, one row per item with its name, an icon
 * and three counts, and nests another TreeView below each expanded folder with Level raised by
 * one. Clicking the folder arrow, the name or a count cell flips the item's Iscollepsed flag,
 * while clicking elsewhere on the row selects it. Selection travels upward: each nested instance
 * passes the clicked item to its parent through OnSelect, and the Level 1 instance resets
 * IsSelected across its whole list. Collapse and selection state live on the items themselves, so
 * they persist across re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI.Views.Components
{
    public class TreeView : BaseComponent
    {
        public TreeView()
        {
            InitializeItems(Items);
        }

        /// <summary>
        /// Walks the list depth-first and marks each item and all its descendants as collapsed; a
        /// null list at any depth is skipped.
        /// </summary>
        private void InitializeItems(List<TreeViewItems> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.Iscollepsed = true;
                    InitializeItems(item.Children);
                }
            }
        }

        /// <summary>
        /// Items are mutated in place, since the collapse and selection flags are written straight
        /// onto these objects.
        /// </summary>
        [Parameter] public List<TreeViewItems> Items {  get; set; }
        /// <summary>
        /// Depth of this instance; it sets the row indent and decides which instance applies
        /// selection.
        /// </summary>
        [Parameter] public int Level { get; set; }
        [Parameter] public EventCallback<TreeViewItems> OnSelect { get; set; }


        /// <summary>
        /// Handles a row click at this level or a selection arriving from a child. For an item at
        /// Level 3 under a root with Level 1, the Level 3 instance forwards it to Level 2, which
        /// forwards it to Level 1, where selection is applied before the outer OnSelect fires.
        /// </summary>
        private async Task ItemSelected(TreeViewItems selectedItems)
        {

            // Only the top level updates flags, because only its list reaches every item.
            if (Level == 1)
            {
                UpdateSelection(Items, selectedItems);
            }
            await OnSelect.InvokeAsync(selectedItems);
        }

        private void ToggleCollapse(TreeViewItems item)
        {
            item.Iscollepsed = !item.Iscollepsed;
        }

        /// <summary>
        /// Sets IsSelected true for the item equal to selectedItems and false for every other
        /// visited item, descending wherever IsChildren is set, so an earlier selection is cleared
        /// in the same pass.
        /// </summary>
        private void UpdateSelection(List<TreeViewItems> items, TreeViewItems selectedItems)
        {
            foreach (var item in items)
            {
                item.IsSelected = item == selectedItems;
                if (item.IsChildren)
                {
                    UpdateSelection(item.Children, selectedItems);
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An empty list emits no markup, so an expanded folder with no children adds no rows.
            if (Items.Count() == 0)
            {
                return;
            }

            foreach (var item in Items)
            {
                builder.OpenElement(0, "tr");
                builder.AddAttribute(1, "class", "item" + (item.IsSelected ? " selected" : ""));
                // A row click selects the item; the inner spans stop propagation so their clicks
                // only toggle collapse.
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ItemSelected(item)));

                builder.OpenElement(3, "td");
                // The indent grows 16px per level, e.g. Level 3 gives 48px.
                builder.AddAttribute(4, "style", "padding-left: " + (Level * 16).ToString() + "px !important; max-width: 250px !important");

                if (item.IsChildren)
                {
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "style", "margin-right: 10px");
                    builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(item)));
                    // Without this, toggling a folder would also fire the row's onclick and select
                    // it.
                    builder.AddEventStopPropagationAttribute(8, "onclick", true);
                    builder.AddContent(9, item.Iscollepsed ? "▶" : "◢");
                    if (item.Iscollepsed)
                    {
                        builder.AddMarkupContent(10, "<img style=\"margin-left: 5px\" src=\"Images/folder-close.png\">");
                    }
                    else
                    {
                        builder.AddMarkupContent(11, "<img style=\"margin-left: 5px\" src=\"Images/Folder-icon.png\">");
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "arrow-placeholder");
                    builder.AddAttribute(14, "style", "margin-right: 10px");

                    // The icon is chosen by substring, and the first match in this order wins, so
                    // "a.css.js" gets the CSS icon; names with none of these get no icon.
                    var name = item.DirectoryName.ToString();
                    if (name.Contains(".css"))
                    {
                        builder.AddMarkupContent(15, "<img style=\"margin-left: 5px\" src=\"Images/css-file.png\">");
                    }
                    else if (name.Contains(".js"))
                    {
                        builder.AddMarkupContent(16, "<img style=\"margin-left: 5px\" src=\"Images/js-file.png\">");
                    }
                    else if (name.Contains(".jpg"))
                    {
                        builder.AddMarkupContent(17, "<img style=\"margin-left: 5px\" src=\"Images/icons8-jpg.png\">");
                    }
                    else if (name.Contains(".png"))
                    {
                        builder.AddMarkupContent(18, "<img style=\"margin-left: 5px\" src=\"Images/icons8-png.png\">");
                    }
                    else if (name.Contains(".html"))
                    {
                        builder.AddMarkupContent(19, "<img style=\"margin-left: 5px\" src=\"Images/icons8-html.png\">");
                    }
                    builder.CloseElement();
                }

                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(item)));
                builder.AddEventStopPropagationAttribute(22, "onclick", true);
                builder.AddAttribute(23, "style", "cursor: pointer; max-width: 250px !important");
                builder.AddContent(24, item.DirectoryName);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(25, "\n            ");
                builder.OpenElement(26, "td");
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(item)));
                builder.AddEventStopPropagationAttribute(29, "onclick", true);
                builder.AddAttribute(30, "style", "cursor: pointer;");
                builder.AddContent(31, item.DirectoryCount);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(32, "\n            ");
                builder.OpenElement(33, "td");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(item)));
                builder.AddEventStopPropagationAttribute(36, "onclick", true);
                builder.AddAttribute(37, "style", "cursor: pointer;");
                builder.AddContent(38, item.IndexableCount);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(39, "\n            ");
                builder.OpenElement(40, "td");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(item)));
                builder.AddEventStopPropagationAttribute(43, "onclick", true);
                builder.AddAttribute(44, "style", "cursor: pointer;");
                builder.AddContent(45, item.NonIndexableCount);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                // Children render after the parent's closing tr as sibling rows, and only while
                // expanded.
                if (item.IsChildren && !item.Iscollepsed)
                {
                    builder.OpenComponent<TreeView>(46);
                    builder.AddComponentParameter(47, "Items", item.Children);
                    builder.AddComponentParameter(48, "Level", Level + 1);
                    // Binding to this instance's ItemSelected is what lets a deep selection bubble
                    // up to Level 1.
                    builder.AddComponentParameter(49, "OnSelect", EventCallback.Factory.Create<TreeViewItems>(this, ItemSelected));
                    builder.CloseComponent();
                }
            }
        }

        [Inject] NavigationManager NavigationManager { get; set; }

        [Inject] Invoke Invoke { get; set; }
    }
}
