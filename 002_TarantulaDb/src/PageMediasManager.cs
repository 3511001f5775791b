/*
 * Links pages to media items, one row per page and media pair, through a connection the caller
 * supplies. The constructor creates the table, so every other method relies on it; after Drop they
 * fail until a new manager is built. AddPageMedias replaces a page's whole set by clearing its
 * rows and then inserting one row for each media item, so the stored set follows the latest list
 * passed in.
 */
using static TarantulaDb.MediaManager;
using static TarantulaDb.PageManager;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class PageMediasManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        /// <summary>
        /// dbConn must already be open; FileName is only kept, and no method here reads it.
        /// </summary>
        public PageMediasManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            DbConn.CreateTable<PageMedia>();
        }
        public IEnumerable<PageMedia> Get(int pageId)
        {
            var sql = "SELECT * FROM pageMedia WHERE pageId = ?";
            var pageMedias = DbConn.Query<PageMedia>(sql, pageId);
            return pageMedias;
        }
        /// <summary>
        /// Update and Delete find the row by Id, so the record must carry the Id that Insert set;
        /// when no row matches they return false.
        /// </summary>
        public bool Update(PageMedia pageMedia)
        {
            var pageMediaEdited = DbConn.Update(pageMedia);
            return pageMediaEdited > 0;
        }
        /// <summary>
        /// sqlite-net's Insert writes the new auto-increment key back into pageMedia.Id, which is
        /// why the object's Id can be returned.
        /// </summary>
        public int Insert(PageMedia pageMedia)
        {
            DbConn.Insert(pageMedia);
            return pageMedia.Id;
        }
        public bool Delete(PageMedia pageMedia)
        {
            var pageMediaDeleted = DbConn.Delete(pageMedia);
            return pageMediaDeleted > 0;
        }
        /// <summary>
        /// False also means the table was already empty, not only that something failed.
        /// </summary>
        public bool Clear()
        {
            var sql = "DELETE FROM pageMedia";

            var pageMediasDeleted = DbConn.Execute(sql);
            return pageMediasDeleted > 0;
        }
        public bool ClearPage(int pageId)
        {
            var sql = "DELETE FROM pageMedia WHERE pageId = ?";

            var pageMediasDeleted = DbConn.Execute(sql, pageId);
            return pageMediasDeleted > 0;
        }

        /// <summary>
        /// An empty list just clears the page, and a media item listed twice gets two rows; the
        /// result is true in every case.
        /// </summary>
        public bool AddPageMedias(int pageId, List<Media> media)
        {
            this.ClearPage(pageId);
            foreach (var m in media)
            {
                var page_media = new PageMedia();
                page_media.PageId = pageId;
                page_media.MediaId = m.Id;
                this.Insert(page_media);
            }
            return true;
        }
        public bool Drop()
        {
            var sql = "DROP TABLE pageMedia";

            var dropped = DbConn.Execute(sql);
            return dropped > 0;
        }
        public record PageMedia
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            [ForeignKey(typeof(Page))]
            public int PageId { get; set; }
            [ForeignKey(typeof(Media))]
            public int MediaId { get; set; }
        }
    }
}
