/*
 * Opens one SQLite database file and hands the same connection and path to a manager for each
 * table, grouped as crawl data, Google request data and AI keyword data. Callers reach a table
 * only through its property, so every manager reads and writes through the single shared
 * connection. CleanUp empties the listed tables but keeps the schema and the file. Drop removes
 * the tables, closes the connection and deletes the file, after which the instance can no longer
 * be used.
 */
using SQLite;
using System;
using System.IO;

namespace TarantulaDb
{
    //------------------------------------------------------------------
    public class SpiderDb
    {
        /// <summary>
        /// The only connection to the file; every manager gets this same instance, and only Drop
        /// closes it.
        /// </summary>
        private SQLiteConnection conn;
        //------------------------------------------------------------------
        //access to tables by their roles in the programs
        //------------------------------------------------------------------
        //tables for crawling operations
        public ImageManager? Images { get; }
        public LinkManager? Links { get; }
        public LinkPageManager? LinkPages { get; }
        public MediaManager? Medias { get; }
        public PageCookieManager? PageCookies { get; }
        public LinkHeaderManager? LinkHeaders { get; }
        public PageHeadingManager? PageHeadings { get; }
        public PageImageManager? PageImages { get; }
        public PageLinkManager? PageLinks { get; }
        public PageResourcesManager? PageResources { get; }
        public PageMediasManager? PageMedias { get; }
        public PageManager? Pages { get; }
        public SiteManager? Sites { get; }
        //tables for google requests
        public PageSpeedInsightsManager? PageSpeedInsights { get; }
        public ErrorManager? Errors { get; }
        public AnalyticManager? Analytics { get; }
        public GoogleAnalyticAccountManager? GoogleAnalyticAccounts { get; }
        public GoogleAnalyticAccountPropertiesManager? Properties { get; }
        //open AI and Rewrite tables
        public AIKeywordsManager? AIKeywords { get; }
        public RewriteKeywordsManager? RewriteKeywords { get; }
        //---------------------------------------------
        //convenience
        public string? fileName { get; set; }

        //constructor----------------------------------------------------------
        public SpiderDb(string filePath)
        {
            fileName = filePath;
            // ReadWrite with Create opens the file or makes it if missing, and FullMutex puts
            // SQLite in serialized mode so the shared connection can be used from several threads;
            // the last argument stores DateTime values as ticks.
            conn = new SQLiteConnection(fileName, SQLiteOpenFlags.ReadWrite |
                                                            SQLiteOpenFlags.Create |
                                                        SQLiteOpenFlags.FullMutex, true);

            //create all managers-----------------------------------------------
            //crawling operations
            Sites = new SiteManager(fileName, conn);
            // Every manager gets the same path and connection, and since SiteManager creates its
            // table when constructed, the Site table exists once this constructor returns.
            Links = new LinkManager(fileName, conn);
            Pages = new PageManager(fileName, conn);
            Images = new ImageManager(fileName, conn);
            Medias = new MediaManager(fileName, conn);
            LinkHeaders = new LinkHeaderManager(fileName, conn);
            LinkPages = new LinkPageManager(fileName, conn);
            PageCookies = new PageCookieManager(fileName, conn);
            PageHeadings = new PageHeadingManager(fileName, conn);
            PageImages = new PageImageManager(fileName, conn);
            PageLinks = new PageLinkManager(fileName, conn);
            PageResources = new PageResourcesManager(fileName, conn);
            PageMedias = new PageMediasManager(fileName, conn);
            //GoogleAnalytics and pageSpeed Insights
            PageSpeedInsights = new PageSpeedInsightsManager(fileName, conn);
            Errors = new ErrorManager(fileName, conn);
            Analytics = new AnalyticManager(fileName, conn);
            GoogleAnalyticAccounts = new GoogleAnalyticAccountManager(fileName, conn);
            Properties = new GoogleAnalyticAccountPropertiesManager(fileName, conn);
            //AI and rewriting
            AIKeywords = new AIKeywordsManager(fileName, conn);
            RewriteKeywords = new RewriteKeywordsManager(fileName, conn);
        }
        //-------------------------------------------
        public void CleanUp()
        {
            // Deletes rows only, so tables and file remain; GoogleAnalyticAccounts and Properties
            // are not in this list, so their rows survive a cleanup.
            PageCookies.Clear();
            LinkHeaders.Clear();
            PageHeadings.Clear();
            PageLinks.Clear();
            LinkPages.Clear();
            Links.Clear();
            Pages.Clear();
            PageImages.Clear();
            Images.Clear();
            Sites.Clear();
            Images.Clear();
            Medias.Clear();
            PageMedias.Clear();
            PageResources.Clear();
            PageSpeedInsights.Clear();
            Analytics.Clear();
            AIKeywords.Clear();
            RewriteKeywords.Clear();
            Errors.Clear();
        }
        //---------------------------------------------------
        public void Drop()
        {
            // The connection must still be open while these drops run, which is why conn.Close
            // comes only after the last one.
            PageCookies.Drop();
            LinkHeaders.Drop();
            PageHeadings.Drop();
            PageLinks.Drop();
            LinkPages.Drop();
            Links.Drop();
            Pages.Drop();
            PageImages.Drop();
            Images.Drop();
            Sites.Drop();
            Medias.Drop();
            PageMedias.Drop();
            PageResources.Drop();
            PageSpeedInsights.Drop();
            Analytics.Drop();
            AIKeywords.Drop();
            RewriteKeywords.Drop();
            Errors.Drop();
            // The connection is closed before the delete, since deleting a file that is still held
            // open could fail.
            conn.Close();

            //https://stackoverflow.com/questions/26727522/delete-file-that-is-being-used-by-another-process
            GC.Collect();
            // Forcing a collection and waiting for finalizers lets objects still awaiting
            // finalization release their file handles before the delete.
            GC.WaitForPendingFinalizers();
            // After this the managers still point at a closed connection, so this SpiderDb must
            // not be used again.
            File.Delete(fileName);
        }
    }
}
