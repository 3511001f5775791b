/*
 * Builds a directory tree of the crawled site from the paths of the start domain's links and shows
 * it as a table through the TreeView component. Directories reads Controller.Spider.Links and
 * builds a DirectoryNode tree rooted at the domain, with link counts on each node.
 * ConvertToTreeViewItems and GetChildren then copy that tree into TreeViewItems objects, which
 * BuildRenderTree passes to TreeView. The tree is built once in OnInitialized when a spider
 * exists, then rebuilt from scratch on every tick of the upper-right timer. No node survives from
 * one tick to the next.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Tarantula_MAUI.Models;
using System.Timers;

namespace Tarantula_MAUI.Views.UpperRight;

public class SiteStructure : BaseComponent
{
    [Inject] private Tarantula_MAUI.Models.Invoke InvokeService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private Tarantula_MAUI.Models.Invoke Invoke { get; set; }
    
    /// <summary>
    /// Holds a single root item after a build, or nothing when there is no crawl.
    /// </summary>
    private List<TreeViewItems> TreeViewItems = new List<TreeViewItems>();
    
    protected override void OnInitialized()
    {
        // Hooks the rebuild to the upper-right timer; the call below fills the tree at once
        // instead of waiting for the first tick.
        Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.UpperRight);
        if (Controller.Spider != null)
        {
            Directories();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await InvokeService.MakeTableResize("UR-SiteStructure");
        }
    }

    private void Directories()
    {
        // Without a crawl, as after Clear, there is no tree.
        if (Controller.Spider == null)
        {
            TreeViewItems = new();
            InvokeAsync(StateHasChanged);
            return;
        }
        // The domain of the start address becomes the root node's name.
        var domainUrl = Controller.Spider.StartUrl.Domain;
        // Keeps every non-empty path. The domain test is a substring match, so any address that
        // merely contains the domain text is included.
        var directoriesCount = Controller.Spider.Links.Values.Where(x => x.Url.Contains(domainUrl))
            .Select(x => new Uri(x.Url).AbsolutePath.Trim('/'))
            .Where(path => !string.IsNullOrEmpty(path) && path != "/")
            .ToList();
        
        // Same filter as above, split by the link's Indexable flag, so the root's two counts add
        // up to its total.
        var onlyIndexableDir = Controller.Spider.Links.Values.Where(x => x.Url.Contains(domainUrl) && x.Indexable)
            .Select(x => new Uri(x.Url).AbsolutePath.Trim('/'))
            .Where(path => !string.IsNullOrEmpty(path) && path != "/")
            .ToList();
        
        var onlyNoIndexableDir = Controller.Spider.Links.Values.Where(x => x.Url.Contains(domainUrl) && !x.Indexable)
            .Select(x => new Uri(x.Url).AbsolutePath.Trim('/'))
            .Where(path => !string.IsNullOrEmpty(path) && path != "/")
            .ToList();

        DirectoryNode root = new DirectoryNode()
        {
            DirectoryName = domainUrl, DirectoryCount = directoriesCount.Count,
            IndexableCount = onlyIndexableDir.Count, NonIndexableCount = onlyNoIndexableDir.Count
        };
        
        // Walks each path one segment at a time, creating missing nodes. E.g. "blog/a" and
        // "blog/b" give one "blog" child of the root with count 2, and under it "a" and "b" with
        // count 1 each. Duplicate paths are counted again.
        foreach (var directory in directoriesCount)
        {
            DirectoryNode path = root;
            foreach (string part in directory.Split('/'))
            {
                // Names are matched only among the current node's children, so the same segment
                // under different parents makes separate nodes.
                DirectoryNode node = path.Children.FirstOrDefault(c => c.DirectoryName == part);
                if (node == null)
                {
                    node = new DirectoryNode { DirectoryName = part };
                    path.Children.Add(node);
                }

                path = node;

                // The whole path, not the segment, decides the flag. Every node along "blog/a"
                // gets the indexable count when "blog/a" is among the indexable paths.
                bool isIndexable = false;
                foreach (var dir2 in onlyIndexableDir)
                {
                    // The path passing through this node counts as indexable when it is one of the
                    // indexable paths.
                    if (dir2 == directory)
                    {
                        node.IndexableCount++;
                        isIndexable = true;
                        break;
                    }
                }

                if (!isIndexable)
                    node.NonIndexableCount++;
                
                // Each node's count is the number of paths passing through it.
                node.DirectoryCount++;
            }
        }

        TreeViewItems = ConvertToTreeViewItems(root);
        // Directories also runs on the timer's thread, so the redraw goes through InvokeAsync.
        InvokeAsync(() => { StateHasChanged();});
    }

    public class DirectoryNode
    {
        public string DirectoryName { get; set; }
        public int DirectoryCount { get; set; }
        public int IndexableCount { get; set; }
        public int NonIndexableCount { get; set; }
        public List<DirectoryNode> Children { get; set; } = new List<DirectoryNode>();
    }
    
    /// <summary>
    /// Wraps the root in a one-item list, the form TreeView takes as Items.
    /// </summary>
    private List<TreeViewItems> ConvertToTreeViewItems(DirectoryNode node)
    {
        List<TreeViewItems> items = new List<TreeViewItems>();
        var treeViewItem = new TreeViewItems("", null, false, false)
        {
            DirectoryName = node.DirectoryName,
            DirectoryCount = node.DirectoryCount,
                IndexableCount = node.IndexableCount,
                NonIndexableCount = node.NonIndexableCount,
            Children = GetChildren(node),
        };
        items.Add(treeViewItem);
        return items;
    }

    /// <summary>
    /// Copies the tree depth-first and keeps each node's children in the order they were first
    /// seen.
    /// </summary>
    private List<TreeViewItems> GetChildren(DirectoryNode node)
    {
        List<TreeViewItems> children = new List<TreeViewItems>();
        foreach (var child in node.Children)
        {
            var childTreeViewItem = new TreeViewItems("", null, false, false)
            {
                DirectoryName = child.DirectoryName,
                DirectoryCount = child.DirectoryCount,
                IndexableCount = child.IndexableCount,
                NonIndexableCount = child.NonIndexableCount,
                Children = GetChildren(child),
            };
            children.Add(childTreeViewItem);
        }

        return children;
    }

    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Rebuilds the whole tree on every tick rather than updating the old one.
        Directories();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card overflow-hidden");
        // An empty list means there is no tree: no spider at start-up or after Clear, or no timer
        // tick has come yet.
        if (TreeViewItems.Count != 0)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "table-responsive text-nowrap");
            builder.AddAttribute(4, "id", "both-scrollbars-example");

            builder.OpenElement(5, "table");
            builder.AddAttribute(6, "class", "table table-striped");
            builder.AddAttribute(7, "id", "UR-SiteStructure");

            builder.OpenElement(8, "thead");
            builder.OpenElement(9, "tr");
            builder.OpenElement(10, "th");
            builder.AddContent(11, Term("sitestructure.path"));
            builder.CloseElement();
            builder.OpenElement(13, "th");
            builder.AddContent(14, Term("sitestructure.urls"));
            builder.CloseElement();
            builder.OpenElement(16, "th");
            builder.AddContent(17, Term("sitestructure.indexable"));
            builder.CloseElement();
            builder.OpenElement(19, "th");
            builder.AddContent(20, Term("sitestructure.nonindexable"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "tbody");
            builder.AddAttribute(23, "class", "table-border-bottom-0");
            // The tree rows are drawn by TreeView inside the tbody, starting at level 1 for the
            // root.
            builder.OpenComponent<Tarantula_MAUI.Views.Components.TreeView>(24);
            builder.AddComponentParameter(25, "Items", TreeViewItems);
            builder.AddComponentParameter(26, "Level", 1);
            builder.AddComponentParameter(27, "OnSelect", EventCallback.Factory.Create<TreeViewItems>(this, item => item.DirectoryName.ToString()));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "mt-4");
            builder.OpenComponent<Tarantula_MAUI.Views.Components.NotFound>(30);
            builder.AddComponentParameter(31, "Message", "");
            builder.AddComponentParameter(32, "Heading", Term("no-data"));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
