/*
 * Keeps a SQLite table of PageLink records, each tied to a page through PageId, over a connection
 * passed in by the caller. The constructor creates the table first, so the other methods can run
 * right after construction. Links are read per page with Get, replaced per page with AddPageLinks,
 * or changed one row at a time with Insert, Update and Delete. Clear and Drop act on the whole
 * table.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class PageLinkManager
    {
        /// <summary>
        /// Manages all page links in page
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="dbConn"></param>
        public PageLinkManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            // sqlite-net creates the table only if it is missing, so building several managers on
            // one connection is harmless.
            this.DbConn.CreateTable<PageLink>();
        }

        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        /// <summary>
        /// Get all links for a page.
        /// </summary>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public IEnumerable<PageLink> Get(int pageId)
        {
            // SQLite table names ignore case, so the lowercase pageLink qualifier still names the
            // PageLink table; the ? is bound to pageId.
            string query = "SELECT * FROM PageLink WHERE pageLink.pageId = ?";
            return DbConn.Query<PageLink>(query, pageId);
        }

        /// <summary>
        /// Updates the given page link record.
        /// </summary>
        /// <param name="pagelink"></param>
        /// <returns></returns>
        public bool Update(PageLink pagelink)
        {
            // The row is matched by its primary key Id, so a record never inserted (Id 0) changes
            // nothing and gives false.
            return this.DbConn.Update(pagelink) > 0;
        }

        #region CRUD methods

        /// <summary>
        /// Insert the given page link record.
        /// </summary>
        /// <param name="pageLink"></param>
        public int Insert(PageLink pageLink)
        {
            // sqlite-net writes the new autoincrement key back into pageLink.Id, which is why the
            // object's Id is returned.
            this.DbConn.Insert(pageLink);
            return pageLink.Id;
        }

        public bool Delete(PageLink PageLink)
        {
            return this.DbConn.Delete(PageLink) > 0;
        }

        public bool ClearPage(int pageId)
        {
            string query = "DELETE FROM PageLink WHERE pageId = ?";
            // False only means the page had no links, not that the delete failed.
            return DbConn.Execute(query, pageId) > 0;
        }

        public bool AddPageLinks(int pageId, List<PageLink> pageLinks)
        {
            // The result is ignored because a page with no earlier links returns false. For
            // example, if page 5 had 3 links and the list holds 2, then 3 rows are removed and 2
            // are inserted as given.
            ClearPage(pageId);
            foreach (PageLink pageLink in pageLinks)
            {
                Insert(pageLink);
            }
            return true;
        }

        public bool Clear()
        {
            string query = "DELETE FROM PageLink";
            // Returns false when the table was already empty.
            return DbConn.Execute(query) > 0;
        }

        public bool Drop()
        {
            string query = "DROP TABLE PageLink";
            // After a drop, the table exists again only once a new manager is constructed.
            return DbConn.Execute(query) > 0;
        }

        #endregion

        public record PageLink
        {
            /// <summary>
            /// Strings start empty rather than null. AMPLink and Type are left null.
            /// </summary>
            public PageLink()
            {
                From = string.Empty;
                To = string.Empty;
                Text = string.Empty;
                Html = string.Empty;
                AltText = String.Empty;
                Follow = String.Empty;
                Target = String.Empty;
                RelNext = String.Empty;
                RelPrev = String.Empty;
                Hreflang = String.Empty;
                HTTPHreflang = String.Empty;
                PathType = PathType.Absolute;
                LinkPath = String.Empty;
                Position = LinkPosition.Content;
                LinkOrigin = LinkOrigin.Html;
                Url = String.Empty;
                UrlWithoutAnchor = string.Empty;
                ReturnLinkElement = true;
            }

            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }

            /// <summary>
            /// PageId is the column that Get and ClearPage filter on.
            /// </summary>
            [ForeignKey(typeof(PageManager.Page))]
            public int PageId { get; set; }

            /// <summary>
            /// Nullable, so a page link can be stored without a matching Link row.
            /// </summary>
            [ForeignKey(typeof(LinkManager.Link))]
            public int? LinkId { get; set; }

            public LinkManager.Resource Resource { get; set; }

            public string From { get; set; }

            public string To { get; set; }

            public string Text { get; set; }

            public string Html { get; set; }

            public string AltText { get; set; }

            public string Follow { get; set; }

            public string Target { get; set; }

            public string RelNext { get; set; }

            public string RelPrev { get; set; }

            public string Hreflang { get; set; }

            public string HTTPHreflang { get; set; }

            public bool RelHTTPNext { get; set; }

            public bool RelHTTPPrev { get; set; }

            public PathType PathType { get; set; }

            public string LinkPath { get; set; }

            public LinkPosition Position { get; set; }

            public LinkOrigin LinkOrigin { get; set; }

            /// <summary>
            /// Indexed makes sqlite-net add an index on the Url column.
            /// </summary>
            [Indexed]
            public string Url { get; set; }

            public string UrlWithoutAnchor { get; set; }

            public bool ReturnLinkElement { get; set; }

            public bool UnLinkedHref { get; set; }

            public string AMPLink { get; set; }

            public string Type { get; set; }

            public bool RedirectionJavaScript { get; set; }

            public bool RedirectionMetaRefresh { get; set; }
        }

        /// <summary>
        /// Members start at 1, so a stored 0 matches no named member.
        /// </summary>
        public enum PathType
        {
            Absolute = 1,
            Root_Relative = 2,
            Path_Relative = 3
        }

        public enum LinkPosition
        {
            Head = 1,
            Content = 2,
            Footer = 3,
            Nav = 4
        }

        public enum LinkOrigin
        {
            Html = 1,
        }
    }
}
