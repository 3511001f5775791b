/*
 * Stores per-URL metric rows in an sqlite-net table on a connection supplied by the caller.
 * Building the manager creates the table if absent; Gets reads every row, Insert adds one, Clear
 * empties the table and Drop removes it.
 */
using System.Collections.Generic;
using SQLite;

namespace TarantulaDb
{
    public class AnalyticManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public AnalyticManager(string fileName, SQLiteConnection dbConn) 
        {
            FileName = fileName;
            DbConn = dbConn;

            DbConn.CreateTable<Analytic>();
        }

        public IEnumerable<Analytic> Gets()
        {
            var query = $"SELECT * FROM Analytic";
            return DbConn.Query<Analytic>(query);
        }
        public int Insert(Analytic analytic)
        {
            DbConn.Insert(analytic);
            // Id is filled in by sqlite-net's insert from the auto-increment key, so it is only
            // meaningful after the row is saved.
            return analytic.Id;
        }

        public bool Clear()
        {
            var query = $"DELETE FROM Analytic";
            // Execute returns the count of affected rows, so an already empty table gives false
            // even though nothing went wrong.
            return DbConn.Execute(query) > 0;
        }

        public bool Drop()
        {
            var query = $"DROP TABLE Analytic";
            return DbConn.Execute(query) > 0;
        }
        public class Analytic
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string URL { get; set; }
            public decimal Session { get; set; } = 0;
            public decimal SessionsPerUser { get; set; } = 0;
            public decimal NewUser { get; set; } = 0;
            public decimal AverageSessionDuration { get; set; } = 0;
            public decimal BounceRate { get; set; } = 0;
            public decimal ScreenPageViewsPerSession { get; set; } = 0;
        }
       
    }
}
