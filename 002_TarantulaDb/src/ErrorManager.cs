/*
 * Records error reports in an sqlite-net table and reads, edits and removes them by primary key.
 * The constructor creates the table if needed; LogError builds a timestamped row and passes it to
 * Insert, which returns the new key.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TarantulaDb
{
    public class ErrorManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public ErrorManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            DbConn.CreateTable<Error>();
        }

        public bool LogError(string message, string information, string stack)
        {
            var error = new Error();
            error.Message = message;
            error.Information = information;
            error.Stack = stack;
            // Local time is stored, not UTC, so dates logged on machines in different time zones
            // do not compare directly.
            error.Date = DateTime.Now;
            // Insert returns the auto-increment key set on the record, and SQLite keys start at 1,
            // so a positive value means a key was assigned.
            return Insert(error) > 0;
        }
        public record Error
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Message { get; set; }
            public string Information { get; set; }
            public string Stack { get; set; }
            public DateTime? Date { get; set; }
        }

        public List<Error> Get()
        {
            var query = $"SELECT * FROM Error";
            var errors = DbConn.Query<Error>(query);
            return errors != null ? errors : new List<Error>();
        }
        public Error Get(int errorId)
        {
            var query = $"SELECT * FROM Error WHERE id = {errorId}";
            var error = DbConn.Query<Error>(query).FirstOrDefault();
            // A missing id yields a fresh Error with Id 0 and null fields rather than null, so a
            // miss shows up as Id 0.
            return error != null ? error : new Error();
        }

        public bool Update(Error error)
        {
            // Update and Delete find the row by Id, so the passed record must carry the key it was
            // saved under.
            return DbConn.Update(error) > 0;
        }
       
        public int Insert(Error error)
        {
            DbConn.Insert(error);
            return error.Id;
        }

        public bool Delete(Error error)
        {
            return DbConn.Delete(error) > 0;
        }

        public bool Clear()
        {
            return DbConn.DeleteAll<Error>() > 0;
        }

        public bool Drop()
        {
            var query = $"DROP TABLE Error";
            return DbConn.Execute(query) > 0;
        }
    }
}
