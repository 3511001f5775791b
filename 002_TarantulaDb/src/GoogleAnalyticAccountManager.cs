/*
 * Keeps analytics account ids and names in an sqlite-net table on a caller-supplied connection,
 * created on construction if absent. Only reading all rows and inserting one are offered here.
 */
using System.Collections.Generic;
using SQLite;

namespace TarantulaDb
{
    public class GoogleAnalyticAccountManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public GoogleAnalyticAccountManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            DbConn.CreateTable<GoogleAnalyticAccount>();
        }

        public IEnumerable<GoogleAnalyticAccount> Gets()
        {
            var query = $"SELECT * FROM GoogleAnalyticAccount";
            return DbConn.Query<GoogleAnalyticAccount>(query);
        }
        public int Insert(GoogleAnalyticAccount analytic)
        {
            DbConn.Insert(analytic);
            // The Id read back here is the auto-increment key sqlite-net set on the object during
            // the insert.
            return analytic.Id;
        }

        public class GoogleAnalyticAccount
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string AccountId { get; set; }
            public string AccountName { get; set; }
        }

    }
}
