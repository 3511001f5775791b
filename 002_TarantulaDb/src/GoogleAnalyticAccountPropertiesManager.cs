/*
 * Holds property rows, each with its own id, name and the AccountId string it belongs to, in an
 * sqlite-net table created on construction if absent. Gets returns every row; Insert adds one and
 * returns its new key.
 */
using SQLite;
using System.Collections.Generic;

namespace TarantulaDb
{
    public class GoogleAnalyticAccountPropertiesManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public GoogleAnalyticAccountPropertiesManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            DbConn.CreateTable<Propertie>();
        }

        public IEnumerable<Propertie> Gets()
        {
            var query = $"SELECT * FROM Propertie";
            return DbConn.Query<Propertie>(query);
        }
        public int Insert(Propertie properties)
        {
            DbConn.Insert(properties);
            return properties.Id;
        }

        public class Propertie
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string PropertyId { get; set; }
            /// <summary>
            /// AccountId is a plain string with no foreign-key attribute, so nothing in this table
            /// ties it to a stored account row.
            /// </summary>
            public string AccountId { get; set; }
            public string PropertyName { get; set; }
        }

    }
}
