/*
 * Wraps a SQLite connection to store crawled pages: the constructor makes sure a Page table
 * exists, and the methods then read, insert, update, delete or wipe its rows. Each Page row
 * records one fetched URL with its HTTP result, its HTML and many computed content and SEO
 * metrics. Through LinkId, each row points at a row of a separate Link table. HasUrl is the one
 * query that reads that Link table.
 */
using System.Linq;
using System.Net;
using SQLiteNetExtensions.Attributes;

namespace TarantulaDb;

public class PageManager
{
    public string FileName { get; set; }
    public SQLite.SQLiteConnection DbConn { get; set; }

    /// <summary>
    /// In sqlite-net, CreateTable creates the table when it is missing and adds columns for new
    /// properties. Once an instance is built, every method below can rely on the table existing.
    /// </summary>
    public PageManager(string fileName, SQLite.SQLiteConnection dbConn)
    {
        FileName = fileName;
        DbConn = dbConn;

        dbConn.CreateTable<Page>();
    }

    public Page Get(int id)
    {
        // The id is an int, so interpolating it yields plain numeric SQL; Get(5) runs SELECT *
        // FROM Page WHERE Id = 5.
        var q = $"SELECT * FROM {nameof(Page)} WHERE Id = {id}";

        // FirstOrDefault gives null when no row has that Id, so callers must check for null.
        var result = DbConn.Query<Page>(q).FirstOrDefault();

        return result;
    }

    public bool Update(Page page)
    {
        // sqlite-net matches the row by the Id primary key and returns the affected count, so a
        // page whose Id is absent from the table gives false.
        var result = DbConn.Update(page);

        return result > 0;
    }

    public int Insert(Page page)
    {
        // sqlite-net's Insert writes the auto-incremented Id back into the object. That is why the
        // id is read from page afterwards rather than from the call's return value.
        DbConn.Insert(page);

        return page.Id;
    }

    public bool Delete(Page page)
    {
        // Deletion is by primary key; false means no row had page.Id.
        var result = DbConn.Delete(page);

        return result > 0;
    }

    public bool Clear()
    {
        var q = $"DELETE FROM {nameof(Page)}";

        // Execute returns the number of deleted rows, so clearing an already empty table returns
        // false even though the statement succeeded.
        var result = DbConn.Execute(q);

        return result > 0;
    }

    // check to see if URL has already been crawled
    public bool HasUrl(string url)
    {
        // The url is bound to the ? placeholder rather than interpolated into the text. A Link
        // table with Id and urlWithoutAnchor columns must exist on this connection. The query
        // counts Page rows joined to any Link row whose urlWithoutAnchor equals the url.
        var q =
            $"SELECT COUNT({nameof(Page)}.Id) FROM Link INNER JOIN {nameof(Page)} WHERE Link.urlWithoutAnchor = ? AND {nameof(Page)}.{nameof(Page.LinkId)} = Link.Id";

        var result = DbConn.ExecuteScalar<int>(q, url);

        return result > 0;
    }

    public Page GetByLinkId(int linkId)
    {
        // With no ORDER BY, if several pages share a LinkId any one of them may come back. It
        // returns null when none match.
        var q = $"SELECT * FROM {nameof(Page)} WHERE {nameof(Page.LinkId)} = {linkId}";

        var result = DbConn.Query<Page>(q).FirstOrDefault();

        return result;
    }

    public bool Drop()
    {
        var q = $"DROP TABLE {nameof(Page)}";

        var result = DbConn.Execute(q);

        return result > 0;
    }

    /// <summary>
    /// Database table to hold the URLs that have been crawled
    /// </summary>
    public record Page
    {
        /// <summary>
        /// Auto incrementing Id for the database table
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Foreign key to the Link table
        /// This is the URL that was crawled
        /// </summary>
        [ForeignKey(typeof(Page))]
        public int LinkId { get; set; }

        /// <summary>
        /// The URL that was crawled may be different that Link.UrlWithoutAnchor
        /// due to redirects
        /// </summary>
        public string Url { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// The enum is stored by sqlite-net as its integer value, for example 404 for NotFound.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        public string StatusCodeReason { get; set; } = string.Empty;

        public string Html { get; set; } = string.Empty;

        public string MetaDescription { get; set; } = string.Empty;

        public string MetaKeywords { get; set; } = string.Empty;

        public string MetaRobots { get; set; } = string.Empty;

        public string XRobots { get; set; } = string.Empty;

        public string MetaRefresh { get; set; } = string.Empty;

        public string CanonicalLink { get; set; } = string.Empty;

        public string AmpLink { get; set; } = string.Empty;

        public string AmpHtml { get; set; } = string.Empty;

        /// <summary>
        /// The hash of the Html using sha256 and then converted to a base64 string
        /// </summary>
        public string Hash { get; set; } = string.Empty;

        public int ResponseTime { get; set; }

        public int LastModified { get; set; }

        public string RedirectUrl { get; set; } = string.Empty;

        public string RedirectType { get; set; } = string.Empty;

        public int CrawlTime { get; set; }

        public int OutlinksExternalUnique { get; set; }

        public int OutlinksExternal { get; set; }

        public int OutlinksUnique { get; set; }

        public int Outlinks { get; set; }

        public bool MixedContent { get; set; }

        public int PageWordCount { get; set; }

        public long ContentSize { get; set; }

        public int ExternalInLinksCount { get; set; }

        public int InternalInLinksCount { get; set; }

        public int InternalUniqueInLinksCount { get; set; }

        public int InLinksCount { get; set; }

        public string SiteLang { get; set; } = string.Empty;

        public string HttpCanonical { get; set; } = string.Empty;

        public string DocTypeHtml { get; set; } = string.Empty;

        public bool HeadTag { get; set; }

        public bool BodyTag { get; set; }

        public bool MetaCharset { get; set; }

        public bool MetaViewPort { get; set; }

        public bool AMPScript { get; set; }

        public bool AMPBoilerplate { get; set; }

        public bool Canonical { get; set; }

        public string RelNext { get; set; } = "";

        public string RelPrev { get; set; } = "";

        public string HttpRelNext { get; set; } = "";

        public string HttpRelPrev { get; set; } = "";

        public int FormHttpCount { get; set; }

        public int ProtocolRelativeLinksCount { get; set; }

        public bool TitleOutsideHead { get; set; }

        public bool MultipleTitle { get; set; }

        public bool MetaOutsideHead { get; set; }

        public bool MultipleMeta { get; set; }

        public bool MultipleMetaKey { get; set; }

        public int SentenceCount { get; set; }

        public int AverageWordsPerSentence { get; set; }

        public double FleschReadingEaseScore { get; set; }

        public string RenderedHtml { get; set; } = "";

        public double ClosestSimilarityMatch { get; set; }

        public int NoNearDuplicates { get; set; }

        public string NearDuplicatePagesIdsWithPercentage { get; set; } = "";

        public bool IsAmp { get; set; }

        public int ExactDuplicates { get; set; }

        public bool IsSoft404 { get; set; }

        public bool ReadabilityDifficult { get; set; }

        public bool LoremIpsum { get; set; }

        public bool SelfReferencingCanonical { get; set; }

        public bool Canonicalized { get; set; }

        public bool MultipleCanonicals { get; set; }

        public bool MultipleConflictingCanonicals { get; set; }

        public bool RelativeCanonical { get; set; }

        /// <summary>
        /// Unlike the string properties above, these three have no initializer, so a new Page holds
        /// null in them until they are set.
        /// </summary>
        public string Heading { get; set; }
        public string HrefURL { get; set; }

        public string HrefLang { get; set; }
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 has no named member.
    /// </summary>
    public enum RedirectTypes
    {
        Http_Redirect = 1,
        Javascript_Redirect = 2
    }
}
