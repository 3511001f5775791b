/*
 * Stores named settings as key and text value rows in a database file that this class opens
 * itself, rather than on a shared connection. Get looks a key up and can hand back an unsaved
 * default. Both Update overloads save by inserting when Id is 0 and updating otherwise.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Linq;

namespace TarantulaDb
{
    public class SettingsManager
    {
        private SQLiteConnection _dbConnection;
        public SQLiteConnection DbConn { get { return _dbConnection; }}
        public string FileName { get; set; }

        public class Setting
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            [Unique]
            public string Key { get; set; }
            public string Value { get; set; }
        }

        public SettingsManager (string fileName)
        {
            FileName = fileName;
            // FullMutex opens the connection in serialized mode, so it can be used from several
            // threads.
            _dbConnection = new SQLiteConnection(FileName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: true);
            DbConn.CreateTable<Setting>();
        }
        public Setting Get(string key, string? defaultVal = null)
        {
            // The Key match is exact and case-sensitive; because Key is unique, at most one row
            // matches.
            var setting = DbConn.Table<Setting>().FirstOrDefault(setti => setti.Key == key);
            // A missing key with no default returns null, so callers that pass no default must
            // check for it.
            if(setting == null && defaultVal != null)
            {
                return new Setting { Key = key, Value = defaultVal };
            }
            else
            {
                return setting;
            }
        }
        /// <summary>
        /// Inserting a Setting whose Key already exists breaks the unique index and throws.
        /// </summary>
        public int Update(Setting setting)
        {
            if (setting.Id > 0)
            {
                DbConn.Update(setting);
            }else
            {
                DbConn.Insert(setting);
            }
            return setting.Id;
        }
        /// <summary>
        /// Example: Update("theme", 3) on a fresh file gets a default Setting with Id 0 and Value
        /// "3", inserts it and returns the new Id; a second call finds the row and updates it.
        /// value must not be null, since ToString is called on it.
        /// </summary>
        public int Update(string key, object value)
        {
            var setting = Get(key, value.ToString());
            setting.Value = value.ToString();
            return Update(setting);
        }
        public bool Drop()
        {
            // The table is not created again, so later Get or Update calls fail until a new
            // manager is constructed.
            DbConn.DropTable<Setting>();
            return true;
        }
    }
}
