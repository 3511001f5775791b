/*
 * Stores crawl site settings and progress counters as Site rows in a table on a shared SQLite
 * connection, through sqlite-net. The constructor creates the table on the connection it is given,
 * so it must run before any query. Every other method then goes straight to that connection. Both
 * reads fall back to a freshly built Site holding the defaults when no row matches, so callers get
 * an object either way. Insert, Update and Delete key rows by the auto-increment Id, and Clear and
 * Drop empty or remove the whole table.
 */
using SQLite;

using System.Linq;

namespace TarantulaDb
{
    //----------------------------------------------------------------------------------------------
    public class SiteManager
    {
        /// <summary>
        /// Defaults copied into every new Site, both by its field initializers and by its
        /// constructor: at most 500 pages, depth 5, and no moving up the hierarchy.
        /// </summary>
        private const int DEFAULT_MAX_PAGE_COUNT = 500;
        private const bool GO_UP_IN_HIERARCHY = false;
        private const int DEFAULT_MAX_DEPTH = 5;

        //---------------------------------------------
        public string? FileName { get; set; }
        /// <summary>
        /// Shared with the other managers and not owned here, so nothing in this class closes it.
        /// </summary>
        public SQLiteConnection? DbConn { get; set; }
        //---------------------------------------------

        public SiteManager(string? fileName, SQLiteConnection? dbConn)
        {
            this.FileName = fileName;
            this.DbConn = dbConn;

            // Creates the Site table from the record's public properties if it is missing, so the
            // connection must be non-null and open when the manager is built.
            dbConn.CreateTable<Site>();
        }
        //------------------------------------------------------------------------------------------
        public Site? Get()
        {
            var sql = $"SELECT * FROM Site";
            // With no WHERE or ORDER BY this takes whichever row SQLite yields first, which is
            // only well defined while the table holds a single site.
            var site = DbConn.Query<Site>(sql).FirstOrDefault();
            // An empty table gives a default Site with Id 0 rather than null, so a caller can test
            // Id to tell it apart from a stored row.
            if (site != null)
                return site;
            else
                return new Site();
        }
        //===========================================================================
        public Site? Get(int siteId)
        {
            var sql = "SELECT * FROM Site WHERE id = ?";
            // siteId is bound to the ? placeholder as a parameter, and an unknown id yields a
            // default Site with Id 0.
            var site = DbConn.Query<Site>(sql, siteId).FirstOrDefault();
            if (site != null)
                return site;
            else
                return new Site();
        }
        //===========================================================================
        public bool Update(Site? site)
        {
            // sqlite-net matches the row by the primary key Id, so a Site that was never inserted
            // (Id 0) updates nothing and this returns false.
            int n = DbConn.Update(site);
            return n > 0;
        }
        //=====================================================================
        public int Insert(Site? site)
        {
            // sqlite-net writes the generated auto-increment key back into site.Id, so the value
            // returned below is the new row's id.
            DbConn.Insert(site);
            return site.Id;
        }
        //===========================================================================
        public bool Delete(Site? site)
        {
            return DbConn.Delete(site) > 0;
        }
        //===========================================================================
        public bool Clear()
        {
            // Removes every row but keeps the table, and returns true only if at least one row was
            // deleted.
            return DbConn.DeleteAll<Site>() > 0;
        }
        //=======================================================
        public bool Drop()
        {
            var sql = "DROP TABLE Site";
            return DbConn.Execute(sql) > 0;
        }

        //==============================================================================
        //==============================================================================
        //==============================================================================
        public record Site
        {
            /// <summary>
            /// These private fields carry no mapping; only the public properties below become
            /// columns.
            /// </summary>
            private int maxDepth = DEFAULT_MAX_DEPTH;
            private bool obeyRobots = true;
            private string startUrl = "";
            private int pageCount;
            private int crawledCount;
            private int crawledDepth;
            private bool goUp;
            private int maxPageCount = DEFAULT_MAX_PAGE_COUNT;
            private bool hasRobots;
            private string robotsText;
            private bool respectRobotsText;

            /// <summary>
            /// Reapplies the manager's default limits and turns RespectRobotsText off, while
            /// ObeyRobots stays true from its initializer.
            /// </summary>
            public Site()
            {
                MaxDepth = DEFAULT_MAX_DEPTH;
                MaxPageCount = DEFAULT_MAX_PAGE_COUNT;
                GoUp = GO_UP_IN_HIERARCHY;
                RespectRobotsText = false;
            }
            //--------------------------------------------------------------------

            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            //=================================================================================
            public int MaxDepth
            {
                get { return maxDepth; }
                set
                {
                    maxDepth = value;
                }
            }
            //=================================================================================
            public bool ObeyRobots
            {
                get { return obeyRobots; }
                set
                {
                    obeyRobots = value;
                }
            }
            //=================================================================================
            public string StartUrl
            {
                get { return startUrl; }
                set
                {
                    startUrl = value;
                }
            }
            //=================================================================================
            public int PageCount
            {
                get { return pageCount; }
                set
                {
                    pageCount = value;
                }
            }
            //=================================================================================
            public int CrawledCount
            {
                get { return crawledCount; }
                set
                {
                    crawledCount = value;
                }
            }
            //=================================================================================
            public int CrawledDepth
            {
                get { return crawledDepth; }
                set
                {
                    crawledDepth = value;
                }
            }
            //=================================================================================
            public bool GoUp
            {
                get { return goUp; }
                set
                {
                    goUp = value;
                }
            }
            //=================================================================================
            public int MaxPageCount
            {
                get { return maxPageCount; }
                set
                {
                    maxPageCount = value;
                }
            }
            //=================================================================================
            public bool HasRobots
            {
                get { return hasRobots; }
                set
                {
                    hasRobots = value;
                }
            }
            //=================================================================================
            public string RobotsText
            {
                // robotsText has no initializer, so this returns null until it is assigned, unlike
                // StartUrl, which starts empty.
                get { return robotsText; }
                set
                {
                    robotsText = value;
                }
            }

            public bool RespectRobotsText
            {
                get { return respectRobotsText; }
                set { respectRobotsText = value; }
            }
        }
    }
}
