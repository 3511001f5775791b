/*
 * Stores image records in an sqlite-net table created when the manager is built, with lookups by
 * Id or by the owning link's id. Update and Delete match the row by primary key, and Insert
 * returns the key sqlite-net assigns.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace TarantulaDb
{
    public class ImageManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public ImageManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            DbConn.CreateTable<Image>();
        }
        public List<Image> Get()
        {
            var query = $"SELECT * FROM Image";
            return DbConn.Query<Image>(query).ToList();
        }
        /// <summary>
        /// Returns the first matching row or null; when several images share a link id, which one
        /// comes first is left to SQLite because the query has no ORDER BY.
        /// </summary>
        public Image GetByLinkId(int linkId)
        {
            var query = $"SELECT * FROM Image WHERE linkId == {linkId}";
            return DbConn.Query<Image>(query).FirstOrDefault();
        }
        public Image Get(int Id)
        {
            var query = $"SELECT * FROM Image WHERE Id == {Id}";
            return DbConn.Query<Image>(query).FirstOrDefault();
        }
        public bool Update(Image image)
        {
            return DbConn.Update(image) > 0;
        }
        public int Insert(Image image)
        {
            DbConn.Insert(image);

            return image.Id;
        }
        public bool Delete(Image image)
        {
            return DbConn.Delete(image) > 0;
        }
        public bool Clear()
        {
            var query = $"DELETE FROM Image";
            return DbConn.Execute(query) > 0;
        }
        public bool Drop()
        {
            var query = $"DROP TABLE Image";
            return DbConn.Execute(query) > 0;
        }

        public class Image
        {
            public enum SourceType
            {
                Link = 1,
                Data = 2
            }
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Src { get; set; }
            public int UseCount { get; set; }
            public int Size { get; set; }

            /// <summary>
            /// The ForeignKey attribute comes from SQLiteNetExtensions; LinkId is nullable so an
            /// image can be stored with no owning link, and such rows never match GetByLinkId.
            /// </summary>
            [ForeignKey(typeof(LinkManager.Link))]
            public int? LinkId { get; set; }

            /// <summary>
            /// Saved as the enum's integer value, 1 for Link or 2 for Data.
            /// </summary>
            public SourceType SrcType { get; set; }

            /// <summary>
            /// A new Image starts with an empty Src and SrcType Link instead of a null string and
            /// 0, which names no SourceType member.
            /// </summary>
            public Image()
            {
                Src = "";
                SrcType = SourceType.Link;
            }
        }
    }
}
