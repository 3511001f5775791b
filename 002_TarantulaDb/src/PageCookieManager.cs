/*
 * Keeps name and value pairs for pages in a PageCookie table, keyed by page id, over a shared
 * sqlite-net connection. Get returns every row for one page. The other methods insert, update or
 * delete single rows by Id, or empty or drop the table.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class PageCookieManager
    {     
        public string FileName { get; set; }

        public SQLiteConnection DbConn { get; set; }

        public PageCookieManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            dbConn.CreateTable<PageCookie>();
        }

        public IEnumerable<PageCookie> Get(int pageId)
        {
            var sql = $"SELECT * FROM PageCookie WHERE pageId = {pageId}";

            // A page with no cookies gives an empty sequence rather than null.
            return this.DbConn.Query<PageCookie>(sql);
        }

        public bool Update(PageCookie pageCookie)
        {
            return DbConn.Update(pageCookie) > 0;
        }

        public int Insert(PageCookie pageCookie)
        {
            // sqlite-net writes the generated key back into the AutoIncrement Id, which is why the
            // entity's Id can be returned after the insert.
            DbConn.Insert(pageCookie);
            return pageCookie.Id;
        }

        public bool Delete(PageCookie pageCookie)
        {
            return DbConn.Delete(pageCookie) > 0;
        }

        public bool Clear()
        {
            var sql = $"DELETE FROM PageCookie";
            return this.DbConn.Execute(sql) > 0;
        }

        public bool Drop()
        {
            var sql = $"DROP TABLE PageCookie";
            return this.DbConn.Execute(sql) > 0;
        }

        // entity
        public record PageCookie
        {
            [PrimaryKey]
            [AutoIncrement]
            public int Id { get; set; }

            [ForeignKey(typeof(PageManager.Page))]
            public int PageId { get; set; }

            public string Head { get; set; }

            public string Value { get; set; }
        }
    }
}
