/*
 * Stores media entries in a Media table through a shared sqlite-net connection; each entry is
 * audio or video, with a link id and a byte size. The constructor creates the table, and Get reads
 * one row by id. The other methods change single rows by primary key, or empty or drop the whole
 * table.
 */
using System;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb
{
    public class MediaManager
    {     
        public string FileName { get; set; }

        public SQLiteConnection DbConn { get; set; }

        public MediaManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            dbConn.CreateTable<Media>();
        }

        public Media Get(int id)
        {
            var sql = $"SELECT * FROM Media WHERE id = {id}";

            // Returns null when no row has that id, because FirstOrDefault falls back to the
            // default of a reference type.
            return this.DbConn.Query<Media>(sql).FirstOrDefault();
        }

        public bool Update(Media media)
        {
            return DbConn.Update(media) > 0;
        }

        public int Insert(Media media)
        {
            DbConn.Insert(media);
            return media.Id;
        }

        public bool Delete(Media media)
        {
            return DbConn.Delete(media) > 0;
        }

        public bool Clear()
        {
            var sql = $"DELETE FROM Media";
            return this.DbConn.Execute(sql) > 0;
        }

        public bool Drop()
        {
            var sql = $"DROP TABLE Media";
            return this.DbConn.Execute(sql) > 0;
        }

        // entity
        public class Media
        {
            [PrimaryKey]
            [AutoIncrement]
            public int Id { get; set; }

            public MediaType Type { get; set; }

            [ForeignKey(typeof(LinkManager.Link))]
            public int LinkId { get; set; }

            // content-length in bytes  
            public int Size { get; set; }
        }

        /// <summary>
        /// Members start at 1, so a Media created without setting Type holds 0, which names neither
        /// member.
        /// </summary>
        public enum MediaType : int
        {
            Audio = 1,
            Video = 2
        }
    }
}
