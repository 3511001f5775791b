/*
 * Keeps a flat list of rows, each tying a link id to a text of rewrite keywords, on a connection
 * the caller supplies. The constructor creates the table. Gets returns every row with no filter,
 * Insert adds one, and Clear or Drop removes them all. No method here edits or deletes a single
 * row.
 */
using SQLite;

namespace TarantulaDb
{
    public class RewriteKeywordsManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public RewriteKeywordsManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            DbConn.CreateTable<RewriteKeyword>();
        }
        public IEnumerable<RewriteKeyword> Gets()
        {
            var sql = $"SELECT * FROM RewriteKeyword";
            var rewrite_keywords = DbConn.Query<RewriteKeyword>(sql);
            return rewrite_keywords;
        }
        /// <summary>
        /// sqlite-net fills the new Id into the passed object, and that Id is what gets returned.
        /// </summary>
        public int Insert(RewriteKeyword rewriteKeyword)
        {
            DbConn.Insert(rewriteKeyword);
            return rewriteKeyword.Id;
        }
        /// <summary>
        /// Returns false when the table was already empty.
        /// </summary>
        public bool Clear()
        {
            var sql = "DELETE FROM RewriteKeyword";

            var rewriteKeywordsDeleted = DbConn.Execute(sql);
            return rewriteKeywordsDeleted > 0;
        }
        public bool Drop()
        {
            var sql = "DROP TABLE RewriteKeyword";

            var dropped = DbConn.Execute(sql);
            return dropped > 0;
        }

        public class RewriteKeyword
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            /// <summary>
            /// A plain integer column with no ForeignKey attribute, unlike the link ids in the page
            /// managers.
            /// </summary>
            public int LinkId { get; set; }
            public string RewriteKeywords { get; set; }
        }
    }
}
