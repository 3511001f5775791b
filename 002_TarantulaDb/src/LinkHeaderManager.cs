/*
 * Keeps request and response headers for each link in an sqlite-net table created on construction.
 * Headers are looked up per link, or by link, header name and Type together; AddlinkHeaders
 * replaces a link's whole set by deleting its rows through ClearLink and then inserting each given
 * header.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TarantulaDb
{
    public class LinkHeaderManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public LinkHeaderManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            DbConn.CreateTable<LinkHeader>();
        }
        public IEnumerable<LinkHeader> Get(int linkId)
        {
            var query = $"SELECT * FROM LinkHeader WHERE linkId = {linkId}";
            return DbConn.Query<LinkHeader>(query);
        }
        public LinkHeader Get(int linkId, string header, Type type)
        {
            var query = "SELECT * FROM LinkHeader WHERE linkId = ? AND header = ? AND type = ?";
            // Values bind as ? parameters, so header names containing quotes need no escaping, and
            // the Type enum binds as its number; the first match or null is returned.
            return DbConn.Query<LinkHeader>(query, linkId, header, type).FirstOrDefault();
        }
        /// <summary>
        /// Numbered from 1, so a stored 0 matches neither Response nor Request.
        /// </summary>
        public enum Type
        {
            Response = 1,
            Request = 2
        }
        public record LinkHeader
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            [ForeignKey(typeof(LinkManager.Link))]
            public int LinkId { get; set; }
            public string Header { get; set; }
            public string Setting { get; set; }
            public Type Type { get; set; }
            public LinkHeader()
            {
                Header = "";
                Setting = "";
                // New headers default to Request with an empty name and value, never null.
                Type = Type.Request;
            }
        }

        public bool Update(LinkHeader linkHeader)
        {
            return DbConn.Update(linkHeader) > 0;
        }
        public int Insert(LinkHeader linkHeader)
        {
            DbConn.Insert(linkHeader);
            return linkHeader.Id;
        }
        public bool Delete(LinkHeader linkHeader)
        {
            return DbConn.Delete(linkHeader) > 0;
        }
        public bool Clear()
        {
            var query = $"DELETE FROM LinkHeader";
            return DbConn.Execute(query) > 0;
        }
        public bool ClearLink(int linkId)
        {
            var query = $"DELETE FROM LinkHeader WHERE linkId = {linkId}";
            return DbConn.Execute(query) > 0;
        }
        public List<LinkHeader> AddlinkHeaders(int linkId, List<LinkHeader> headers)
        {
            var result = new List<LinkHeader>();
            // Old rows go first so repeated calls leave only the latest set; a null list throws
            // only after this delete has already run.
            ClearLink(linkId);
            foreach (var header in headers)
            {
                // Each header object is changed in place: LinkId is overwritten and Insert sets
                // its Id, so the returned list holds the same, now keyed, instances as the input.
                header.LinkId = linkId;
                result.Add(header);
                Insert(header);
            }
            return result;
        }
        public bool Drop()
        {
            var query = $"DROP TABLE LinkHeader";
            return DbConn.Execute(query) > 0;
        }

    }
}
