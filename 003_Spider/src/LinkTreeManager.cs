/*
 * Builds two in-memory trees of crawled links, one for secure links and one for the rest. Each
 * link's page path is split on '/' into nested folder nodes, and the link becomes a leaf in the
 * last folder. AddLink picks the root by IsSecure and walks down, reusing folders by name and
 * skipping a link whose Url is already in that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TarantulaDb;
using Link = TarantulaDb.LinkManager.Link;

namespace Spider
{
    public static class LinkTreeManager
    {
        public static LinkTree TreeHttps;
        public static LinkTree TreeHttp;

        static LinkTreeManager()
        {
            TreeHttps = new LinkTree();
            TreeHttp = new LinkTree();
            TreeHttps.Folder = "https";
            TreeHttp.Folder = "http";
        }
        public static bool Clear()
        {
            // Fresh roots replace the old ones, so any reference held elsewhere still points at
            // the previous tree.
            TreeHttp = new LinkTree();
            TreeHttps = new LinkTree();
            TreeHttps.Folder = "https";
            TreeHttp.Folder = "http";
            return true;
        }
        /// <summary>
        /// Root nodes never get an ElemType set, so they keep the default 0, which matches neither
        /// member.
        /// </summary>
        public enum ElemType { Link = 1, Folder = 2}
        public class LinkTree
        {
            public string Folder;
            public Link Link;
            public List<LinkTree>? Children;
            public ElemType ElemType;
        }
        public static bool AddLink(Link link)
        {
            if  (link.IsSecure) return AddToTree(TreeHttps, link); else return AddToTree(TreeHttp, link);
        }
        private static bool AddToTree(LinkTree tree, Link link)
        {
            string page=link.Page;
            // An empty page adds nothing and returns false.
            if (page=="") return false;
            var path = page.Split('/');
            var currentTree = tree;
            // The last segment is the page name, so it never becomes a folder. For example,
            // "a/b/c.html" gives three parts, folders "a" and "b", and the link under "b". A page
            // without a slash puts the link directly under the root.
            for (int i = 0; i <= path.Count() - 2; i++) 
                currentTree= AddFolder(path[i], currentTree);
            AddLink(link, currentTree);
            return true;
        }
        private static LinkTree AddFolder(string folder, LinkTree parent)
        {
            LinkTree add(string folder, LinkTree parent)
            {
                var child = new LinkTree();
                child.Folder = folder;
                child.ElemType = ElemType.Folder;
                child.Children = new List<LinkTree>();
                parent.Children.Add(child);
                return child;
            }
            // Roots start with null Children, so the list is created on first use.
            if (parent.Children != null && parent.Children.Count > 0)
            {
                if (parent.Children.Any(x => x.ElemType == ElemType.Folder && x.Folder == folder))
                {
                    return parent.Children.First(x => x.ElemType == ElemType.Folder && x.Folder == folder);
                    
                }
                else
                {
                    return add(folder, parent);
                }
            }
            else
            {
                parent.Children = new List<LinkTree>();
                return add(folder, parent);
            }
        }
        private static LinkTree AddLink(Link link, LinkTree parent)
        {
            if (parent.Children == null) parent.Children = new List<LinkTree>();
            // Duplicates are matched by Url only within this one folder.
            if (parent.Children.Any(lk => lk.ElemType== ElemType.Link && lk.Link.Url== link.Url))
            {
                return parent.Children.First(lk => lk.ElemType == ElemType.Link && lk.Link.Url == link.Url);
            }
            else
            {
                var leaf=new LinkTree();
                leaf.ElemType = ElemType.Link;
                leaf.Link = link;
                parent.Children.Add(leaf);
                return leaf;
            }
        }

    }
}
