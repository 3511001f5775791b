/*
 * Holds a page's headings, each a tag and its text, in a PageHeading table over a shared
 * sqlite-net connection. AddPageHeadings replaces a page's whole set: it first calls ClearPage,
 * then calls Insert for each pair. Get reads the set back by page id, and Clear and Drop act on
 * the whole table.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class PageHeadingManager
    {     
        public string FileName { get; set; }

        public SQLiteConnection DbConn { get; set; }

        public PageHeadingManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            dbConn.CreateTable<PageHeading>();
        }

        public IEnumerable<PageHeading> Get(int pageId)
        {
            var sql = $"SELECT * FROM PageHeading WHERE pageId = {pageId}";

            return this.DbConn.Query<PageHeading>(sql);

        }

        public bool Update(PageHeading pageHeading)
        {
            return DbConn.Update(pageHeading) > 0;
        }

        public int Insert(PageHeading pageHeading)
        {
            DbConn.Insert(pageHeading);
            return pageHeading.Id;
        }

        public bool Delete(PageHeading pageHeading)
        {
            return DbConn.Delete(pageHeading) > 0;
        }

        public bool Clear()
        {
            var sql = $"DELETE FROM PageHeading";
            return this.DbConn.Execute(sql) > 0;
        }

        public bool ClearPage(int pageId)
        {
            var sql = $"DELETE FROM PageHeading WHERE PageId = {pageId}";
            // Returns false when the page had no headings, a result that AddPageHeadings ignores.
            return this.DbConn.Execute(sql) > 0;
        }

        public bool AddPageHeadings(int pageId, List<(string, string)> headings)
        {
            // remove all page's headings, then insert the new ones
            this.ClearPage(pageId);
            
            // Item1 becomes Head and Item2 becomes Text. For page 7 with [("h2", "Intro"), ("h3",
            // "Setup")], the page's old rows are deleted and two new rows with fresh ids are
            // written. An empty list leaves the page with no headings.
            foreach (var heading in headings)
            {
                PageHeading ph = new PageHeading();

                ph.PageId = pageId;
                ph.Head = heading.Item1;
                ph.Text = heading.Item2;

                this.Insert(ph);
            }

            // Always true, whatever ClearPage and the inserts reported.
            return true;
        }

        public bool Drop()
        {
            var sql = $"DROP TABLE PageHeading";
            return this.DbConn.Execute(sql) > 0;
        }

        // entity
        public record PageHeading
        {
            [PrimaryKey]
            [AutoIncrement]
            public int Id { get; set; }

            [ForeignKey(typeof(PageManager.Page))]
            public int PageId { get; set; }

            public string? Head { get; set; }

            public string? Text { get; set; } 
        }
    }
}
