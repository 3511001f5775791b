/*
 * Links pages to the links they use, one row per page and link pair, on a connection the caller
 * supplies. The constructor creates the table, so every other method relies on it; after Drop they
 * fail until a new manager is built. AddPageResources replaces a page's whole set by clearing its
 * rows and then inserting one row for each link, so the stored set follows the latest list passed
 * in. Rows are found and changed by Id or by page id.
 */
using static TarantulaDb.LinkManager;
using static TarantulaDb.PageManager;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class PageResourcesManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        /// <summary>
        /// dbConn must already be open; FileName is only kept, and no method here reads it.
        /// </summary>
        public PageResourcesManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            DbConn.CreateTable<PageResource>();
        }
        public IEnumerable<PageResource> Get(int pageId)
        {
            var sql = "SELECT * FROM PageResource WHERE pageId = ?";
            var pageResources = DbConn.Query<PageResource>(sql, pageId);
            return pageResources;
        }
        /// <summary>
        /// Update and Delete match on Id, so a record not yet inserted (Id 0) returns false.
        /// </summary>
        public bool Update(PageResource pageResource)
        {
            var pageResourceEdited = DbConn.Update(pageResource);
            return pageResourceEdited > 0;
        }
        public int Insert(PageResource pageResource)
        {
            DbConn.Insert(pageResource);
            return pageResource.Id;
        }
        public bool Delete(PageResource pageResource)
        {
            var pageResourceDeleted = DbConn.Delete(pageResource);
            return pageResourceDeleted > 0;
        }
        public bool Clear()
        {
            var sql = "DELETE FROM PageResource";

            var pageResourcesDeleted = DbConn.Execute(sql);
            return pageResourcesDeleted > 0;
        }
        /// <summary>
        /// Returns false when the page has no rows, which is not an error.
        /// </summary>
        public bool ClearPage(int pageId)
        {
            var sql = "DELETE FROM PageResource WHERE pageId = ?";

            var pageResourcesDeleted = DbConn.Execute(sql, pageId);
            return pageResourcesDeleted > 0;
        }

        /// <summary>
        /// Each row takes its LinkId from the link's Id, so the links must already be inserted;
        /// Type stays 0 because nothing here sets it. Calling DbConn.Insert directly fills each
        /// row's Id just as this.Insert would. An empty list only clears the page.
        /// </summary>
        public bool AddPageResources(int pageId, List<Link> pageResources)
        {
            this.ClearPage(pageId);
            foreach (var pr in pageResources)
            {
                var page_resource = new PageResource();
                page_resource.PageId = pageId;
                page_resource.LinkId = pr.Id;
                DbConn.Insert(page_resource);
            }
            return true;
        }
        public bool Drop()
        {
            var sql = "DROP TABLE PageResource";

            var dropped = DbConn.Execute(sql);
            return dropped > 0;
        }
        public record PageResource
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            [ForeignKey(typeof(Page))]
            public int PageId { get; set; }
            [ForeignKey(typeof(Link))]
            public int LinkId { get; set; }
            /// <summary>
            /// A plain int column; no method in this manager reads or sets it.
            /// </summary>
            public int Type { get; set; }
        }
    }
}
