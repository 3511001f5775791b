/*
 * A node of a folder tree. The constructor sets the name, the children, and the selection and
 * collapse flags. The three counts start at zero and are set afterwards through their setters.
 */
namespace Tarantula_MAUI.Models
{
    /// <summary>
    /// One folder of the site structure tree, with its page counts and its sub-folders.
    /// </summary>
    public class TreeViewItems
    {
        public string DirectoryName { get; set; }
        public int DirectoryCount { get; set; }
        public int IndexableCount { get; set; }
        public int NonIndexableCount { get; set; }
        public List<TreeViewItems> Children { get; set; }
        /// <summary>
        /// This is false for a null Children and for an empty one, so a leaf may hold either.
        /// </summary>
        public bool IsChildren => Children != null && Children.Count > 0;
        public bool IsSelected { get; set; }
        public bool Iscollepsed { get; set; }

        public TreeViewItems(string directoryName, List<TreeViewItems> children, bool isSelected, bool iscollepsed)
        {
            DirectoryName = directoryName;
            Children = children;
            IsSelected = isSelected;
            Iscollepsed = iscollepsed;
        }
    }
}
