/*
 * Wraps one sqlite-net table of keyword rows, each tied to a link id, using the connection the
 * caller hands in. The constructor creates the table if it is absent, so an instance can be read
 * or written at once, and every method goes through that same shared connection.
 */
using System.Collections.Generic;
using SQLite;

namespace TarantulaDb
{
    public class AIKeywordsManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public AIKeywordsManager(string fileName, SQLiteConnection dbConn) 
        {
            FileName = fileName;
            DbConn = dbConn;

            DbConn.CreateTable<AIKeywords>();
        }

        public IEnumerable<AIKeywords> Gets()
        {
            var query = $"SELECT * FROM AIKeywords";
            return DbConn.Query<AIKeywords>(query);
        }
        public int Insert(AIKeywords aiKeywords)
        {
            DbConn.Insert(aiKeywords);
            // sqlite-net writes the new auto-increment key back onto the passed object during the
            // insert, so the returned Id is that assigned value.
            return aiKeywords.Id;
        }

        public bool Clear()
        {
            var query = $"DELETE FROM AIKeywords";
            return DbConn.Execute(query) > 0;
        }

        public bool Drop()
        {
            var query = $"DROP TABLE AIKeywords";
            return DbConn.Execute(query) > 0;
        }
        public class AIKeywords
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int LinkId { get; set; }
            public string Keywords { get; set; }
        }
       
    }
}
