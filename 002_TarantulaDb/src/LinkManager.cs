/*
 * Stores one row per discovered URL in an sqlite-net Link table created when the manager is built,
 * with lookup by Id, a read of all rows, and key-based Update, Delete and Insert. Link carries
 * crawl state plus many per-page flags and strings; the enums give the tag, resource kind, link
 * type and crawl status, which sqlite-net saves as their integer values.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TarantulaDb
{
    public class LinkManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public LinkManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;

            DbConn.CreateTable<Link>();
        }
        public Link Get(int id)
        {
            var query = $"SELECT * FROM Link WHERE id = {id}";
            // Returns null when no row has this id, unlike a default-object fallback, so callers
            // must handle null.
            return DbConn.Query<Link>(query).FirstOrDefault();
        }
        public IEnumerable<Link> GetLinks()
        {
            var query = $"SELECT * FROM Link";
            return DbConn.Query<Link>(query);
        }
        public bool Update(Link link)
        {
            return DbConn.Update(link) > 0;
        }
        public int Insert(Link link)
        {
            DbConn.Insert(link);
            return link.Id;
        }
        public bool Delete(Link link)
        {
            return DbConn.Delete(link) > 0;
        }
        public bool Clear()
        {
            var query = $"DELETE FROM Link";
            // Clear deletes the rows but keeps the table, whereas after Drop the table exists
            // again only once a new LinkManager is constructed.
            return DbConn.Execute(query) > 0;
        }
        public bool Drop()
        {
            var query = $"DROP TABLE Link";
            return DbConn.Execute(query) > 0;
        }
        /// <summary>
        /// The element a link was found in; numbering starts at 1, so a stored 0 matches no member.
        /// </summary>
        public enum HtmlTag
        {
            A = 1,
            Img = 2,
            Link = 3,
            Script = 4,
            Audio = 5,
            Video = 6
        }
        /// <summary>
        /// The kind of content behind the URL, stored as its number, so renumbering members would
        /// change the meaning of rows already saved.
        /// </summary>
        public enum Resource
        {
            Html = 1,
            Image = 2,
            Stylesheet = 3,
            Javascript = 4,
            Video = 5,
            Pdf = 6,
            Doc = 7,
            Archive = 8,
            Audio = 9

        }
        public enum Type
        {
            Internal = 1,
            External = 2,
            Section = 3
        }
        /// <summary>
        /// Rows start as Pending through the Link default; the two Notcrawled values separate the
        /// exceeded-size case from other skipped links.
        /// </summary>
        public enum CrawlStatus
        {
            Pending = 1,
            Crawling = 2,
            Crawled = 3,
            Notcrawled_SizeExceeded = 4,
            Notcrawled = 5
        }

        /// <summary>
        /// One table row per URL, written and read whole by sqlite-net, so every public property
        /// here becomes a column.
        /// </summary>
        public class Link
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public bool IsSecure { get; set; }
            /// <summary>
            /// TimeStamp and LastModifiedDate have no initializer, so they hold DateTime.MinValue
            /// until assigned.
            /// </summary>
            public DateTime TimeStamp { get; set; }
            public int ResponseTime { get; set; }
            public int CrawlDepth { get; set; }

            /// <summary>
            /// Indexed adds a plain, non-unique index on Url, speeding queries that filter by it
            /// while still allowing duplicate URLs.
            /// </summary>
            [Indexed]
            public string Url { get; set; } = "";
            public string Text { get; set; } = "";
            public string Html { get; set; } = "";
            public string Domain { get; set; } = "";
            public string Page { get; set; } = "";
            public string Anchor { get; set; } = "";
            public string UrlWithoutAnchor { get; set; } = "";
            public string Protocol { get; set; } = "";
            public string Www { get; set; } = "";

            /// <summary>
            /// With these defaults a Link inserted with only a Url is saved as a pending,
            /// indexable, internal HTML link found in an A tag.
            /// </summary>
            public CrawlStatus CrawlStatus { get; set; } = CrawlStatus.Pending;
            public int StatusCode { get; set; }
            public bool Indexable { get; set; } = true;
            public HtmlTag Tag { get; set; } = HtmlTag.A;
            public Type Type { get; set; } = Type.Internal;
            public Resource Resource { get; set; } = Resource.Html;

            public string HttpVer { get; set; } = "";
            public string Status { get; set; } = "";
            public string IndexableStatus { get; set; } = "";

            public string JavaScript { get; set; } = "";

            ///URL Meta
            public bool HasNonAscii { get; set; }
            public bool HasUnderscore { get; set; }
            public bool HasUppercase { get; set; }
            public bool HasDoubleSlash { get; set; }
            public bool HasSpace { get; set; }
            /// <summary>
            /// CharCount is the one count among the URL fields here; the rest are flags that start
            /// false.
            /// </summary>
            public int CharCount { get; set; }
            public bool HasParameters { get; set; }
            public bool HasCorrectUrlFormate { get; set; }
            public bool HasUrlEncoding { get; set; }

            ///Robots Meta
            public bool NoIndex { get; set; }
            public bool NoFollow { get; set; }

            ///Response
            public bool Not200Response { get; set; }
            public bool BlockedByRobots { get; set; }

            ///JavaScript Features
            public int JsUniqueInLinks { get; set; }
            public int JsUniqueOutLinks { get; set; }

            ///HREF URLS
            public string HrefUrls { get; set; } = "";


            ///Hreflang and Sitemaps

            public bool HrefLang { get; set; }
            /// <summary>
            /// HrefLangSitemap has no initializer, so unlike the string fields around it, it stays
            /// null until set.
            /// </summary>
            public string HrefLangSitemap { get; set; }
            public string HrefUrlsSitemap { get; set; } = "";

            public bool NoindexReturnLink { get; set; }
            public bool MultipleEntries { get; set; }
            public bool MissingSelfReferencing { get; set; }
            public bool NotCanonical { get; set; }
            public bool MissingXDefault { get; set; }

            ///Others
            public bool HrefOutsideHead { get; set; }
            public bool UnSafeCrossOriginLinks { get; set; }
            public bool RepetitivePath { get; set; }

            ///Redirection
            public bool RedirectionJavaScript { get; set; }
            public bool RedirectionMetaRefresh { get; set; }
            /// <summary>
            /// string.Empty and "" are the same value, so redirect fields start empty like the
            /// other strings.
            /// </summary>
            public string RedirectUrl { get; set; } = string.Empty;
            public string RedirectType { get; set; } = string.Empty;
            public int RedirectCount { get; set; }


            ///Image
            public int ImageSize { get; set; }


            public string HTTPCanonicalLink { get; set; } = string.Empty;
            public string HTTPHrefLang { get; set; } = string.Empty;
            public string HTTPHrefUrl { get; set; } = string.Empty;

            ///Pagination Meta
            public bool Pagination { get; set; } = false;
            public bool IsFirstPage { get; set; } = false;
            public bool IsPaginatedPage { get; set; } = false;
            public bool IsPgURLNotInAnchor { get; set; } = false;
            public bool IsNon200 { get; set; } = false;
            public bool UnlinkedPagination { get; set; } = false;
            public bool NonIndexablePagination { get; set; } = false;

            public DateTime LastModifiedDate { get; set; }

            public bool IsJavaScriptContent { get; set; }

        }
    }
}
