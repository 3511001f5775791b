/*
 * Wraps a sqlite-net connection to keep a LinkPage table that pairs link ids with page ids. The
 * constructor creates the table. After that, Insert, Update and Delete act on single rows by
 * primary key, and Clear and Drop act on the whole table. Each method reports success from the
 * affected-row count that the connection returns.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class LinkPageManager
    {     
        public string FileName { get; set; }

        public SQLiteConnection DbConn { get; set; }

        public LinkPageManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            dbConn.CreateTable<LinkPage>();
        }

        public bool Update(LinkPage linkPage)
        {
            // Update matches the row by Id. An entity that was never inserted still has Id 0,
            // matches no row and yields false.
            return DbConn.Update(linkPage) > 0;
        }

        public int Insert(LinkPage linkPage)
        {
            DbConn.Insert(linkPage);
            return linkPage.Id;
        }

        public bool Delete(LinkPage linkPage)
        {
            return DbConn.Delete(linkPage) > 0;
        }

        public bool Clear()
        {
            var sql = $"DELETE FROM LinkPage";
            return this.DbConn.Execute(sql) > 0;
        }

        public bool Drop()
        {
            var sql = $"DROP TABLE LinkPage";
            return this.DbConn.Execute(sql) > 0;
        }

        // entity
        public record LinkPage
        {
            [PrimaryKey]
            [AutoIncrement]
            public int Id { get; set; }

            [ForeignKey(typeof(LinkManager.Link))]
            public int LinkId { get; set; }

            [ForeignKey(typeof(PageManager.Page))]
            public int PageId { get; set; }
        }
    }
}
