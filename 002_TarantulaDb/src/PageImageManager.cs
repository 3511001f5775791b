/*
 * Records the images found on a page in a PageImage table, linking page ids to image ids along
 * with alt text, attribute flags and a size. AddPageImages swaps a page's set by deleting its rows
 * through ClearPage and then inserting the supplied entities. Get returns the current set for one
 * page, and single-row changes go by primary key.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class PageImageManager
    {     
        public string FileName { get; set; }

        public SQLiteConnection DbConn { get; set; }

        public PageImageManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            dbConn.CreateTable<PageImage>();
        }

        public IEnumerable<PageImage> Get(int pageId)
        {
            var sql = $"SELECT * FROM PageImage WHERE pageId = {pageId}";

            return this.DbConn.Query<PageImage>(sql);
        }

        public bool Update(PageImage pageImg)
        {
            return DbConn.Update(pageImg) > 0;
        }

        public int Insert(PageImage pageImg)
        {
            DbConn.Insert(pageImg);
            return pageImg.Id;
        }

        public bool Delete(PageImage pageImg)
        {
            return DbConn.Delete(pageImg) > 0;
        }

        public bool Clear()
        {
            var sql = $"DELETE FROM PageImage";
            return this.DbConn.Execute(sql) > 0;
        }

        /// <summary>
        /// Returns false when the page had no image rows.
        /// </summary>
        public bool ClearPage(int pageId)
        {
            var sql = $"DELETE FROM PageImage WHERE pageId = {pageId}";
            return this.DbConn.Execute(sql) > 0;
        }

        /// <summary>
        /// Changes the caller's objects: each one gets this pageId, and Insert fills in its new Id,
        /// so after the call the list holds the stored keys. An empty list just removes the page's
        /// images, and the result is always true.
        /// </summary>
        public bool AddPageImages(int pageId, List<PageImage> pageImages1)
        {
            // remove all page's images, then insert the new ones
            this.ClearPage(pageId);

            foreach (var img in pageImages1)
            {
                img.PageId = pageId;
                this.Insert(img);
            }

            return true;
        }

        public bool Drop()
        {
            var sql = $"DROP TABLE PageImage";
            return this.DbConn.Execute(sql) > 0;
        }

        // entity
        public record PageImage
        {
            [PrimaryKey]
            [AutoIncrement]
            public int Id { get; set; }

            [ForeignKey(typeof(PageManager.Page))]
            public int PageId { get; set; }

            [ForeignKey(typeof(ImageManager.Image))]
            public int ImageId { get; set; }

            public string Alt { get; set; }

            public bool AltText { get; set; }

            public bool MissingSizeAttributes { get; set; }

            public bool MissingAltAttribute { get; set; }

            /// <summary>
            /// Held as a long, unlike Media.Size, which is an int.
            /// </summary>
            public long Size { get; set; }
        }
    }
}
