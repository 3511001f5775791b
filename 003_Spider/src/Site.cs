/*
 * Crawls one website from a start URL and records what it finds in a per-site database file and in
 * the in-memory collections that the views read. StartCrawl, or CrawlFromDb when reloading, seeds
 * `_crawlQueue` through CheckAddLink. CheckAddLink decides scope, crawl limit and robots rules,
 * and it is the only place that inserts new links. Crawl keeps up to `_maxSlots` CrawlLink calls
 * running. Each call holds `_stateLock` while it touches the database or the collections, and lets
 * it go only while a request is on the network. Internal HTML goes through CrawlHtml, FetchURL and
 * GetPageData; every other link gets a HEAD request in CrawlFile. When the queue and
 * PendingLinksCount both reach zero, in-link counts are filled and EndCrawl raises CrawlEnded;
 * sitemap comparison and near-duplicate scoring run later on the gathered data.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TarantulaDb;
using static TarantulaDb.ErrorManager;
using static TarantulaDb.ImageManager;
using static TarantulaDb.LinkHeaderManager;
using static TarantulaDb.LinkManager;
using static TarantulaDb.LinkPageManager;
using static TarantulaDb.MediaManager;
using static TarantulaDb.PageCookieManager;
using static TarantulaDb.PageHeadingManager;
using static TarantulaDb.PageImageManager;
using static TarantulaDb.PageLinkManager;
using static TarantulaDb.PageManager;
using static TarantulaDb.SiteManager;

namespace Spider
{
    /// <summary>
    /// Holds all state for one crawl of one start URL. Besides the crawl itself, its public
    /// collections and counters serve as the data source for sitemap checks and duplicate analysis.
    /// </summary>
    public class Site
    {
        /// <summary>
        /// Appended to the sanitized file name in the constructor, so the same start URL always
        /// maps to the same file under dataPath.
        /// </summary>
        const string DB_FILE_EXTN = ".db";
        /// <summary>
        /// Shared client taken from Globals. GetPage, GetHeaders and GetRobots all send through it,
        /// so the request headers that GetPageHeaders records are the ones this client adds.
        /// </summary>
        private HttpClient _client = Globals.Client;

       
        /// <summary>
        /// The site row for this crawl. CreateDb or InitSite insert it, and GetRobots fills
        /// HasRobots and RobotsText and saves it. On an existing file it stays unset until
        /// StartCrawl calls InitSite.
        /// </summary>
        public TarantulaDb.SiteManager.Site _site;
        public SpiderDb Db { get; set; }
        public string Filename { get; set; }
        private string _dbFilePath { get; set; } = "";

        /// <summary>
        /// Stored pages keyed by UrlWithoutAnchor. CrawlHtml adds only the first page seen for a
        /// key, and CrawledHtmlFromDb adds replayed pages.
        /// </summary>
        private ConcurrentDictionary<string, Page> _pages = new();
        /// <summary>
        /// Every known link, keyed by UrlWithoutAnchor. Presence of a key is the duplicate test in
        /// CheckAddLink. CrawlLink, CrawlFile and CrawlHtml index it directly, so a link must be in
        /// here before it is dequeued.
        /// </summary>
        private ConcurrentDictionary<string, Link> _links = new();
        public Link StartUrl { get; set; }
        /// <summary>
        /// Raised by one for each true result of CheckAddLink, and lowered in the finally blocks of
        /// CrawlHtml and CrawlFile, never below zero. An empty queue with this at zero ends the
        /// crawl in CrawlLink.
        /// </summary>
        public int PendingLinksCount { get; set; }
        /// <summary>
        /// Number of links accepted so far, compared with Settings.LimitCrawl in CheckAddLink and
        /// in StartCrawl's reload loop.
        /// </summary>
        public int TotalLinksCount { get; set; }
        /// <summary>
        /// Stops the dispatch loop in Crawl and the reload loops in CrawlFromDb. Links already
        /// handed to CrawlLink still finish.
        /// </summary>
        public bool IsPause { get; set; }
        /// <summary>
        /// When set, StartCrawl keeps the stored rows, `_site`, the robots rules and the queue as
        /// they are, and skips adding the start link.
        /// </summary>
        public bool IsResume { get; set; } 
     
        public ConcurrentDictionary<string, Page> Pages => _pages;
        public ConcurrentDictionary<string, Link> Links => _links;
        public Dictionary<int, List<(string, string)>> PageHeadings
            => _pageHeadings;
        public Dictionary<int, List<PageLink>> PageLinks
            => _pageLinks;
        public Dictionary<int, List<PageImage>> PageImages
            => _pageImages;
        public Dictionary<int, List<Link>> PageResources
            => _pageResources;
        public Dictionary<Link, PageInfo> PageInfos
          => _pageInfos;
        public List<Error> Errors => _errors;
        /// <summary>
        /// While true, CheckAddLink queues links that are already in `_links` instead of rejecting
        /// them as duplicates. StartCrawl and CrawlFromDb clear it once their reload is done.
        /// </summary>
        public bool IsCrawlFromDb { get; set; }
        public bool IsEnded { get; set; }

        public bool IsCrawlClear { get; set; }
        /// <summary>
        /// Guards `_usedSlots`, which the Crawl loop raises and each CrawlLink lowers from whatever
        /// thread finishes it.
        /// </summary>
        private object tLock = new();
        /// <summary>
        /// Held by a CrawlLink while it uses the shared state (the one db connection and the
        /// collections), and let go only while its request is on the network, so up to _maxSlots
        /// requests stay in flight.
        /// </summary>
        private SemaphoreSlim _stateLock = new(1, 1);
        /// <summary>
        /// Replaced by settings.RequestCount in the constructor. It is the number of CrawlLink
        /// calls Crawl keeps started at once.
        /// </summary>
        private int _maxSlots = 4;
        /// <summary>
        /// Count of CrawlLink calls started and not yet finished. Read and written only under
        /// tLock.
        /// </summary>
        private int _usedSlots = 0;
        /// <summary>
        /// Links waiting to be crawled. Only CheckAddLink enqueues and only Crawl dequeues.
        /// </summary>
        private ConcurrentQueue<Link> _crawlQueue = new();
        /// <summary>
        /// This dictionary and the four below are keyed by page Id and filled with Dictionary.Add,
        /// so storing a second entry for the same page Id throws.
        /// </summary>
        private Dictionary<int, List<(string, string)>> _pageHeadings = new();
        private Dictionary<int, List<PageLink>> _pageLinks = new
();
        private Dictionary<int, List<PageImage>> _pageImages = new();
        private Dictionary<int, List<Link>> _pageResources = new();
        private Dictionary<int, List<Media>> _pageMedias = new();
        /// <summary>
        /// Keyed by the Link instance that was crawled or replayed. Only links that produced a
        /// stored page are added. GetDuplicateContentData replaces the whole dictionary.
        /// </summary>
        private Dictionary<Link, PageInfo> _pageInfos = new();
        private List<Error> _errors = new();
        /// <summary>
        /// Disallow paths filled by ParseRobots and read by GetBlockedByRobots. Until robots.txt is
        /// parsed it is empty, and no link counts as blocked.
        /// </summary>
        private List<string> _disallow { get; set; } = new();
        public ApiSettings ApiSettings { get; set; }
        public CrawlSettings Settings { get; set; }
        /// <summary>
        /// Built from the crawl settings in the constructor. It turns URL strings into Link objects
        /// and pulls links, images, media, CSS, scripts and headings out of a parsed document.
        /// </summary>
        public Parser _parser;

        public bool FoundDbExisting { get; set; }

        public PageSpeedInsight PageSpeedInsight;
        public GoogleAnalytics GoogleAnalytics;
        public OpenAI OpenAI;
        public SEOReport SEOReport;

        public Issues Issues;

        public List<Link> SitemapLinksNotInCrawl = new List<Link>();
        public List<Link> ValidLinks = new List<Link>();
        public List<string> SitemapUrls = new List<string>();
        /// <summary>
        /// One entry per hashed page in this run, duplicates included. FetchURL counts matches in
        /// it to get ExactDuplicates.
        /// </summary>
        private List<string> _mdf5Check = new List<string>();
        /// <summary>
        /// Set by GetValidateUrls to the number of sitemap URLs whose crawled link has a status
        /// above 400.
        /// </summary>
        public int ErrorSitemapUrlsCount { get; set; }
        /// <summary>
        /// Raised once per page scored in GetDuplicateContentData, so it can be read as progress
        /// while that loop runs.
        /// </summary>
        public int CompletePageAnalysisCount { get; set; }

        /// <summary>
        /// Path part of the start URL, such as "/blog/", set in StartCrawl. CheckAddLink joins it
        /// to the domain to scope a subfolder crawl.
        /// </summary>
        public string DomainSubFolders { get; set; } = string.Empty;

        /// <summary>
        /// Parsed pages of HTML resources, keyed by Link and filled by GetPageData. Dictionary.Add
        /// throws if the same key arrives twice.
        /// </summary>
        public Dictionary<Link, Page> PageContent = new Dictionary<Link, Page>();

        public bool IsSubFolderCrawl { get; set; } = false;

        public bool IsCustomCrawl { get; set; } = false;
        public bool IsDomainHasSubFolder { get; set; } = false;

        /// <summary>
        /// When false, CrawlHtml still stores the page but queues none of the links, images, media,
        /// CSS or scripts found on it, and leaves the page-link ids unset.
        /// </summary>
        public bool CrawlNewSitemapUrl { get; set; } = true;

        public List<KeyValuePair<int, string[]>> AIKeywordsList = new List<KeyValuePair<int, string[]>>();

        /// <summary>
        /// Maps a page Id to the pages it is near-duplicate of, each with the shared words joined
        /// by commas. GetDuplicateContentData fills it.
        /// </summary>
        public ConcurrentDictionary<int, List<KeyValuePair<int, string>>> NearDuplicateWordsCollection = new ConcurrentDictionary<int, List<KeyValuePair<int, string>>>();

        /// <summary>
        /// Compared with each User-agent value in ParseRobots. The match is exact and
        /// case-sensitive; a group for "*" applies too.
        /// </summary>
        public string RobotName { get; set; } = "TARANTULA SEO SPIDER";

        public int RequestCount { get; set; } = 4;

        /// <summary>
        /// Matches found for the outer page currently scored in GetDuplicateContentData. It is
        /// reset to 0 after each page.
        /// </summary>
        public int NearDuplicateCount { get; set; } = 0;
        public bool IsFoundAllNearDuplicate { get; set; } = false;
        public bool IsValidateSitemap { get; set; }

        /// <summary>
        /// Similarity scores of the current outer page in GetDuplicateContentData. They are
        /// averaged into ClosestSimilarityMatch on the page and then cleared.
        /// </summary>
        public List<double> ClosestSimilarityMatch = new();
        /// <summary>
        /// Starts at 1. In an "exactUrl" crawl CheckAddLink stores a link only while this is 1 and
        /// then raises it, so only the first link passing the general branch is crawled.
        /// </summary>
        public int ExactUrlCounter { get; set; } = 1;

        /// <summary>
        /// Term reads all status text through this. It must be assigned before any fetch sets a
        /// status.
        /// </summary>
        public Belrolia.Belrolia Belrolia;

        /// <summary>
        /// Raised at the start of StartCrawl and CrawlFromDb.
        /// </summary>
        public event Action CrawlStarted;
        /// <summary>
        /// Raised by EndCrawl, once for each call.
        /// </summary>
        public event Action CrawlEnded;
        /// <summary>
        /// Raised by CrawlHtml for each page it stores, while `_stateLock` is held.
        /// </summary>
        public event Action<PageInfo> GotPage;
        /// <summary>
        /// Raised at the end of every CrawlHtml, also for redirects, oversize and non-HTML
        /// responses, after the link row is updated.
        /// </summary>
        public event Action<Link> LinkUpdated;
        /// <summary>
        /// Raised for each link CheckAddLink inserts. Links queued again during a reload do not
        /// raise it.
        /// </summary>
        public event Action<Link> NewLink;
        /// <summary>
        /// Raised by CrawlFile after a HEAD request, with the response and content headers it
        /// stored.
        /// </summary>
        public event Action<Link, List<LinkHeader>> LinkFetched;
        public event Action<Link> PageLinkForInsight;
        /// <summary>
        /// Raised from the catch in CrawlLink after the error row is written.
        /// </summary>
        public event Action<Link> GotError;

        /// <summary>
        /// Order matters here. `_parser` must exist before StartUrl is parsed, the file path comes
        /// from the parsed URL, and Db must be open before the insight, analytics and OpenAI
        /// helpers are built on it. FoundDbExisting tells the caller whether an earlier crawl's
        /// file was reopened.
        /// </summary>
        public Site(string url, CrawlSettings settings, ApiSettings apiSettings, string dataPath, SEOReport sEOReport, Issues issues)
        {

            this.Settings = settings;
            this.ApiSettings = apiSettings;
            // The crawl concurrency comes from settings.RequestCount, not from this class's own
            // RequestCount property.
            _maxSlots = settings.RequestCount;
            _parser = new(settings);
            StartUrl = _parser.ParseLink(url);
            // Domain plus page of the start URL, made file-safe. Two start URLs that differ only
            // in query or fragment may therefore share one file, depending on what Page holds.
            Filename = Globals.GetValidFilename(this.StartUrl.Domain + StartUrl.Page);
            _dbFilePath = Path.Combine(dataPath, Filename + DB_FILE_EXTN);

            // An existing file is reopened as is, and `_site` stays unset until InitSite. A new
            // file gets its site row at once.
            if (IsDbExisting())
            {
                FoundDbExisting = true;
                OpenDb();
            }
            else
            {
                FoundDbExisting = false;
                CreateDb();
            }
            PageSpeedInsight = new PageSpeedInsight(Db, ApiSettings);
            GoogleAnalytics = new GoogleAnalytics(Db, ApiSettings);
            OpenAI = new OpenAI(Db, ApiSettings);
            SEOReport = sEOReport;
            Issues = issues;
        }

        /// <summary>
        /// Opens a new database file and gives it a single site row for the start URL. The new
        /// row's Id is kept in `_site`.
        /// </summary>
        private bool CreateDb()
        {
            Db = new SpiderDb(_dbFilePath);
            _site = new TarantulaDb.SiteManager.Site();
            _site.StartUrl = StartUrl.Url;
            // Clearing the Sites table before the insert leaves exactly one site row in a new
            // file.
            Db.Sites.Clear();
            _site.Id = Db.Sites.Insert(_site);

            return true;
        }

        /// <summary>
        /// Opens the existing file without touching any rows.
        /// </summary>
        private bool OpenDb()
        {
            Db = new SpiderDb(_dbFilePath);

            return true;
        }

        public bool IsDbExisting()
        {
            if (File.Exists(_dbFilePath))
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Fetches one link with GET and turns the response into a PageInfo. It runs inside
        /// CrawlLink with `_stateLock` held, except during GetPage. Oversize pages, 301/302
        /// redirects and anything that is not text/html return an empty PageInfo whose IsPage is
        /// false. For those, CrawlHtml stores no page and only saves the link's status. HTML
        /// responses are parsed into a Page with readability, duplicate and link counts, plus the
        /// resource lists CrawlHtml queues.
        /// </summary>
        private async Task<PageInfo> FetchURL(
            Link link)
        {
            Page page = new();

            Stopwatch timer = Stopwatch.StartNew();


            // GetPage gives up `_stateLock` for the request and takes it back before returning.
            // Other CrawlLink calls may therefore have changed `_links`, the queue and the
            // counters by the next line.
            var response = await GetPage(link);

            timer.Stop();
            // The timer stops only after GetPage has re-taken `_stateLock`, so ResponseTime also
            // includes any wait for the lock behind other links.
            link.ResponseTime = (int)timer.ElapsedMilliseconds;
            link.HttpVer = response.Version.ToString();

            // ContentLength is in bytes and is integer-divided by 1024, so LimitPageSize is in KB.
            // For example, 60,000,000 bytes gives 58593, which exceeds the default 50000. A
            // missing length becomes -1 / 1024 = 0 and never exceeds the limit.
            if ((response.Content.Headers.ContentLength ?? -1)
                / 1024 > Settings.LimitPageSize)
            {
                // CrawlHtml's finally compares the status with this same Term to mark the link
                // Notcrawled_SizeExceeded instead of Crawled.
                link.Status = Term("siteclass.page-size-exceeded") ?? "";
                Db.Links.Update(link);
                return new PageInfo();
            }

            // Besides the header list, this collects cookies and sets page.XRobots on the local
            // page, which the HTML branch goes on to fill.
            var (headers, cookies, _) = GetPageHeaders(response, link, page);

            // Canonical and hreflang are read from HTTP Link headers here. The HTML tags are read
            // later in GetPageData.
            link.HTTPCanonicalLink = GetHTTPCanonicalHeader(response);
            var (extractedHrefLang, extractedHrefUrl) = GetHTTPHrefLangHeader(response);
            link.HTTPHrefLang = extractedHrefLang;
            link.HTTPHrefUrl = extractedHrefUrl;



            // Only 301 (Moved) and 302 (Found) take this branch. Other statuses, 307 and 308
            // included, go to the content-type test below.
            if (response.StatusCode == HttpStatusCode.Found ||
                response.StatusCode == HttpStatusCode.Moved)
            {
                
                link.StatusCode = (int)response.StatusCode;
     

                switch ((int)response.StatusCode)
                {
                    case 200:
                        link.Status = Term("statuscode.200") ?? "";
                        break;
                    case 301:
                        link.Status = Term("statuscode.301") ?? "";
                        break;
                    case 302:
                        link.Status = Term("statuscode.302") ?? "";
                        break;
                    case 303:
                        link.Status = Term("statuscode.303") ?? "";
                        break;
                    case 304:
                        link.Status = Term("statuscode.304") ?? "";
                        break;
                    case 307:
                        link.Status = Term("statuscode.307") ?? "";
                        break;
                    case 308:
                        link.Status = Term("statuscode.308") ?? "";
                        break;
                    case 400:
                        link.Status = Term("statuscode.400") ?? "";
                        break;
                    case 401:
                        link.Status = Term("statuscode.401") ?? "";
                        break;
                    case 403:
                        link.Status = Term("statuscode.403") ?? "";
                        break;
                    case 404:
                        link.Status = Term("statuscode.404") ?? "";
                        break;
                    case 410:
                        link.Status = Term("statuscode.410") ?? "";
                        break;
                    case 500:
                        link.Status = Term("statuscode.500") ?? "";
                        break;
                    case 501:
                        link.Status = Term("statuscode.501") ?? "";
                        break;
                    case 502:
                        link.Status = Term("statuscode.502") ?? "";
                        break;
                    case 503:
                        link.Status = Term("statuscode.503") ?? "";
                        break;
                    case 504:
                        link.Status = Term("statuscode.504") ?? "";
                        break;
                    default:
                        link.Status = response.StatusCode.ToString();
                        break;
                }

                // The HttpStatusCode enum name, "Moved" or "Found".
                link.RedirectType = response.StatusCode.ToString();

                // A redirecting URL is recorded as not indexable. The target URL is crawled as its
                // own link.
                link.Indexable = false;
                link.IndexableStatus = Term("redirected") ?? "";

                // The Location value is stored as sent and is parsed with the current link passed
                // along to ParseLink.
                link.RedirectUrl = response.Headers.Location.ToString();
                link.RedirectCount += 1;


                // The redirect chain is capped by LimitRedirectsFollowing. Zero means no cap.
                if (Settings.LimitRedirectsFollowing == 0 || link.RedirectCount < Settings.LimitRedirectsFollowing)
                {
                    // With LimitRedirectsFollowing 5, the counts 1 to 4 each queue the next hop. A
                    // link that reaches 5 is recorded without following, so at most four targets
                    // of one chain are queued.
                    Link lnk = new();
                    lnk = _parser.ParseLink(link.RedirectUrl, link);
                    // The target takes the chain's redirect count and the same CrawlDepth. A chain
                    // therefore keeps counting, and a redirect does not push its target one level
                    // deeper.
                    lnk.RedirectCount = link.RedirectCount;
                    lnk.CrawlDepth = link.CrawlDepth;
                    // A target that is already known is not queued again, and the pending count
                    // stays the same.
                    var (redirectLink, isRedirectAdded) = CheckAddLink(lnk);

                    if (isRedirectAdded)
                    {
                        PendingLinksCount++;
                    }

                }

                // The redirect source stores no page. CrawlHtml's finally saves the status,
                // redirect URL and count set above.
                return new PageInfo();
            }


            else if (response != null
                   && response.Content != null
                   && response.Content.Headers != null
                   && response.Content.Headers.ContentType != null
                   && response.Content.Headers.ContentType.MediaType != null
                   && response.Content.Headers.ContentType.MediaType == "text/html")
            {
                // MediaType leaves out parameters, so "text/html; charset=utf-8" reaches this
                // branch and "application/xhtml+xml" does not. The body is read here while
                // `_stateLock` is held again.
                string html = await response.Content.ReadAsStringAsync();


                var docu = new HtmlAgilityPack.HtmlDocument();
                docu.LoadHtml(html);

                (page, link) = GetPageData(response, docu, html, link, page);

                page.ContentSize = response.Content.Headers.ContentLength ?? -1;

                // Text of the whole parsed document, used for the word, sentence and syllable
                // counts below.
                var inText = docu.DocumentNode.InnerText;
                if (!string.IsNullOrEmpty(inText))
                {
                    // Words are runs between spaces, tabs and line breaks, so punctuation stays
                    // attached to a word.
                    var Words = inText.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    page.PageWordCount = Words.Length;
                    var syllableCount = GetSyllableCount(Words);
                    // A sentence ends at '.', '!' or '?' followed by whitespace. Regex.Split
                    // always returns at least one element, so SentenceCount is at least 1 for the
                    // divisions below.
                    var sentences = Regex.Split(inText, @"[.!?][\s]+");
                    page.SentenceCount = sentences.Length;
                    // The stored average is an integer division and the one used for the score is
                    // a double. For 250 words in 12 sentences, the stored value is 20 and the
                    // score uses 20.83.
                    page.AverageWordsPerSentence = page.PageWordCount / page.SentenceCount;
                    double averageWordsPerSentence = (double)page.PageWordCount / page.SentenceCount;
                    double averageSyllablesPerWord = page.PageWordCount > 0 ? (double)syllableCount / page.PageWordCount : 0;
                    // Flesch reading ease. At 20.83 words per sentence and 1.5 syllables per word:
                    // 206.835 − 21.14 − 126.9 ≈ 58.8. The score is then clamped to 0–100.
                    double fleschReadingEase = 206.835 - (1.015 * averageWordsPerSentence) - (84.6 * averageSyllablesPerWord);
                    fleschReadingEase = Math.Max(0, Math.Min(100, fleschReadingEase));
                    page.FleschReadingEaseScore = fleschReadingEase;
                    inText = Regex.Replace(inText, @"\s+", " ");

                }

                // MD5 of the raw HTML string, so only byte-identical markup counts as an exact
                // duplicate.
                var md5Hash = GetMD5Hash(html);
                page.Hash = md5Hash;
                // For example, the third page with the same HTML finds three equal entries after
                // its own Add and stores 2.
                if (!string.IsNullOrEmpty(md5Hash))
                {
                    // _mdf5Check keeps every hash seen in this run. The stored count is the number
                    // of copies of this page crawled before it.
                    _mdf5Check.Add(md5Hash);
                    page.ExactDuplicates = _mdf5Check.Count(hash => hash == md5Hash) - 1;
                }


                // The parser returns the new links to queue and the out-link counts for this page
                // in a single pass. In-link counts are filled by CountInLinks when the crawl ends.
                var (newLinks, outlinks, outlinkUq, externalOutlinks, externalOutlinkUq,
                    containsHttpLinks, pageLinks, _)
                    = _parser.GetLinks(docu, link, StartUrl);

                // Out-link counts come from the same parser pass that produced newLinks. They are
                // stored on the page, and the links themselves go to CrawlHtml through PageInfo.
                page.Outlinks = outlinks;
                page.OutlinksUnique = outlinkUq;
                page.OutlinksExternal = externalOutlinks;
                page.OutlinksExternalUnique = externalOutlinkUq;

                // Mixed content is flagged only for secure pages where the parser reported at
                // least one http link.
                if (link.IsSecure && containsHttpLinks)
                { page.MixedContent = true; }


                // Each extractor returns Links, and the image one also returns Image and PageImage
                // rows. CrawlHtml queues these and ties them to the new page Id.
                var imgFrmPage = _parser.GetImagesFromPage(docu, link);
                var mediaFrmPage = _parser.GetMediaFromPage(docu, link);
                var cssFrmPage = _parser.GetCssFromPage(docu, link);
                var (jsFrmPage, page_js, _, _) = _parser.GetJsFromPage(docu, link);
                var pageLinksFrmPageLinks = pageLinks;



                // IsPage marks this as a parsed page. Message is kept so CrawlHtml can read the
                // status code.
                return new PageInfo
                {
                    Link = link,
                    Css = cssFrmPage,
                    Headers = headers,
                    Headings = _parser.GetHeadingsFromPage(docu),
                    Images = imgFrmPage,
                    IsPage = true,
                    Js = jsFrmPage,
                    Links = newLinks,
                    Media = mediaFrmPage,
                    Message = response,
                    Page = page,
                    PageLinks = pageLinksFrmPageLinks,
                    Cookies = cookies
                };
            }
            else return new PageInfo();

        }



        /// <summary>
        /// Rebuilds a PageInfo for a crawled link from stored rows instead of the network. Links
        /// holds every known link except this one, keyed by Url, and Css, Js and Media are filtered
        /// from that same set. Headings and the stored page links come from this page's rows.
        /// ToDictionary throws if two of the known links share a Url.
        /// </summary>
        private async Task<PageInfo> FetchURLFromDb(Link link, List<Link> Links)
        {
            Page page = new();
            var headers = GetHeadersFromDb(link).ToList();


            var (lnk, pg) = GetPageDataFromDb(link);
            // This blocks the calling thread for 100 ms per replayed page, so reloading 100
            // crawled pages spends at least 10 seconds here.
            Thread.Sleep(100);

            page = pg;
            link = lnk;

            var linkData = GetLinksFromDb(page);
            var links = Links.Where(x => x.Url != link.Url).ToDictionary(x => x.Url);
            var headings = await GetHeadingsFromDb(page);

            var images = await GetImagesFromDb(page, link);

            return new PageInfo
            {
                Link = link,
                IsPage = true,
                Page = page,
                Headers = headers,
                Links = links.Values.ToList(),

                Headings = headings.Select(
                        heading => (heading.Head, heading.Text))
                    .ToList(),

                Images = images,

                Css = links.Values.Where(
                    x => x.Resource == Resource.Stylesheet).ToList(),

                Js = (from resource in links.Values
                      where resource.Resource == Resource.Javascript
                      select resource).ToList(),

                Media = (from resource in links.Values
                         where resource.Resource == Resource.Video
                            || resource.Resource == Resource.Audio
                         select resource).ToList(),

                PageLinks = (List<PageLink>)linkData

            };
        }


        /// <summary>
        /// The caller must hold `_stateLock`. It is released for the GET and taken back in finally,
        /// so the caller holds it again on return, even when the request throws. Without the lock
        /// held, Release throws SemaphoreFullException, because the semaphore's maximum is 1.
        /// </summary>
        private async Task<HttpResponseMessage> GetPage(Link link)
        {
            _stateLock.Release();
            try
            {
                return await _client.GetAsync(link.UrlWithoutAnchor);
            }
            finally
            {
                await _stateLock.WaitAsync();
            }
        }

        /// <summary>
        /// Same lock handling as GetPage, but for a HEAD request, so only status and headers come
        /// back.
        /// </summary>
        private async Task<HttpResponseMessage> GetHeaders(Link link
)
        {

            var request = new HttpRequestMessage(HttpMethod.Head, link.UrlWithoutAnchor);
            _stateLock.Release();
            try
            {
                return await _client.SendAsync(request);
            }
            finally
            {
                await _stateLock.WaitAsync();
            }
        }
        /// <summary>
        /// Used by CrawlFile. The local Page only receives XRobots and is thrown away, and the
        /// cookies are discarded; only the header list and the response are returned.
        /// </summary>
        private async Task<(List<LinkHeader>, HttpResponseMessage)>
               FetchHeaders(
            Link link)
        {
            Page page = new();

            var response = await GetHeaders(link);

            return (GetPageHeaders(response, link, page).Item1, response);
        }

        /// <summary>
        /// Returns the URL from a Link response header with rel="canonical", or an empty string.
        /// Only 2xx responses are read. The URL is the text between the first '&lt;' and the first
        /// '&gt;' of the header value, and it must parse as absolute. The first header containing
        /// rel="canonical" decides the result, even when its URL is rejected.
        /// </summary>
        private string GetHTTPCanonicalHeader(HttpResponseMessage response)
        {

            if (response.IsSuccessStatusCode &&
             response.Headers.TryGetValues("Link", out var linkHeaders))
            {

                // When one header value lists several relations separated by commas, the first
                // '<…>' in the whole value is taken, whichever relation it belongs to.
                var canonicalLink = linkHeaders.Where(header => header.Contains("rel=\"canonical\""))
                              .Select(header =>
                              {
                                  int startIndex = header.IndexOf('<');
                                  int endIndex = header.IndexOf('>');

                                  if (startIndex >= 0 && endIndex >= 0 && endIndex > startIndex)
                                  {

                                      var extractedUrl = header.Substring(startIndex + 1, endIndex - startIndex - 1);

                                      if (!string.IsNullOrEmpty(extractedUrl) && Uri.TryCreate(extractedUrl, UriKind.Absolute, out Uri uri))
                                      {
                                          return extractedUrl;
                                      }
                                  }
                                  return string.Empty;
                              })
                              .FirstOrDefault(url => url != null);

                // A missing match is null, which becomes an empty string.
                return canonicalLink ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills both outputs from Link headers that contain rel="alternate" and hreflang=. The
        /// lambda writes the two locals as a side effect and always returns "", which is not null.
        /// FirstOrDefault therefore stops after the first header value, and only that value is
        /// examined. Non-2xx responses return two empty strings.
        /// </summary>
        private (string, string) GetHTTPHrefLangHeader(HttpResponseMessage response)
        {
            string extractedHrefLang = string.Empty;
            string extractedHrefUrl = string.Empty;

            if (response.IsSuccessStatusCode && response.Headers.TryGetValues("Link", out var linkHeaders))
            {
               var result = linkHeaders.Select(header =>
                {
                    // A value without both markers leaves both outputs empty.
                    if (header.Contains("rel=\"alternate\"") && header.Contains("hreflang="))
                    {
                        // HTTPHrefLang receives the text between the first '<' and '>' of the
                        // value.
                        int startIndex = header.IndexOf('<');
                        int endIndex = header.IndexOf('>');
                        if (startIndex >= 0 && endIndex >= 0 && endIndex > startIndex)
                        {
                            extractedHrefLang = header.Substring(startIndex + 1, endIndex - startIndex - 1);
                            if (!string.IsNullOrEmpty(extractedHrefLang) && Uri.TryCreate(extractedHrefLang, UriKind.Absolute, out Uri uri))
                            {
                                extractedHrefLang = extractedHrefLang;
                            }
                        }

                        // Group 1 captures what follows href= inside a '<…' span, up to a quote,
                        // whitespace or '>'. Without a match the URL output stays empty.
                        var regex = new Regex("<[^>]*?\\s*?href\\s*?=\\s*?[\\\"\\']?([^\\\"\\'\\s>]*)");
                        var hrefMatch = regex.Match(header);
                        if (hrefMatch.Success)
                        {
                            extractedHrefUrl = hrefMatch.Groups[1].Value;
                            if (!string.IsNullOrEmpty(extractedHrefUrl) && Uri.TryCreate(extractedHrefUrl, UriKind.Absolute, out Uri uri))
                            {
                                extractedHrefUrl = extractedHrefUrl;
                            }
                        }
                    }

                    return string.Empty;
                })
                .FirstOrDefault(url => url != null);
                }
            return (extractedHrefLang, extractedHrefUrl);
        }




        /// <summary>
        /// Turns the response, content and request headers into LinkHeader rows, and collects
        /// Set-Cookie values and the X-Robots value on the way. Each non-empty line is split at its
        /// first ':'. A line with no ':' makes h[1] throw. The Page passed in is changed and also
        /// returned.
        /// </summary>
        private (List<LinkHeader>, Dictionary<string, string>, Page) GetPageHeaders(HttpResponseMessage response, Link link, Page page)
        {
            List<LinkHeader> lnkHeaders = new();

            // The collections are printed as text and split back into "Name: value" lines, so
            // Setting keeps the space after the colon.
            var headers = response.Headers.ToString().Split(Environment.NewLine);

            var respHeaders = response.Content.Headers.ToString().Split(Environment.NewLine);

            Dictionary<string, string> cookies = new();

            // Each header is split at its first ':' into name and value, and the cookie name is cut
            // at the first '='. Example: "Set-Cookie: a=b; path=/" gives key " a" trimmed to "a"
            // and value "b; path=/". Dictionary.Add throws if two cookies share a name.
            void AddHeaderCookie(IEnumerable<string> parts)
            {
                string cookieText = string.Join("", parts).Trim();
                int separatorIndex = cookieText.IndexOf("=");
                cookies.Add(cookieText.Substring(0, separatorIndex), cookieText.Substring(separatorIndex + 1));
            }

            // The date part of the response's Date header, with the time dropped. Value throws
            // when the response has no Date header.
            link.LastModifiedDate = Convert.ToDateTime(response.Headers.Date.Value.Date);

            foreach (var header in headers)
            {
                if (header.Length > 0)
                {
                    // Splitting into two parts keeps later colons in the value. For example,
                    // "Date: Mon, 01 10:00:00" becomes the name "Date" and the value " Mon, 01
                    // 10:00:00".
                    var h = header.Split(':', 2);
                    lnkHeaders.Add(new()
                    {
                        Header = h[0],
                        Setting = h[1],
                        Type = TarantulaDb.LinkHeaderManager.Type.Response,
                        LinkId = link.Id
                    });

                    // The whole trimmed, lower-cased name is compared, so only a header named
                    // exactly X-Robots is read.
                    string keyToLower = h[0].Trim().ToLower();
                    switch (keyToLower)
                    {
                        case "set-cookie":
                            // Passes the value part. A cookie without '=' makes IndexOf return -1,
                            // and the Substring call then throws.
                            AddHeaderCookie(h.Skip(1).Take(h.Length - 1));
                            break;
                        case "x-robots":
                            // The raw value is kept, leading space included.
                            page.XRobots = h[1];
                            break;
                    }
                }
            }
            // Content headers such as Content-Type and Content-Length live on Content.Headers.
            // This is where the Content-Length row that CrawlFile reads comes from.
            foreach (var header in respHeaders)
            {
                if (header.Length > 0)
                {
                    var h = header.Split(':', 2);

                    // Content header rows go in as Response type like the ones above, but without
                    // LinkId.
                    lnkHeaders.Add(new()
                    {
                        Header = h[0],
                        Setting = h[1],
                        Type = TarantulaDb.LinkHeaderManager.Type.Response
                    });

                    string keyToLower = h[0].Trim().ToLower();
                    switch (keyToLower)
                    {
                        case "set-cookie":
                            AddHeaderCookie(h.Skip(1).Take(h.Length - 1));
                            break;
                        case "x-robots":
                            page.XRobots = h[1];
                            break;
                    }

                }
            }

            // Request headers are read from the message that was actually sent, so the User-Agent
            // set on the shared client appears here.
            var requestHeader = response.RequestMessage.Headers.ToString().Split(Environment.NewLine);

            // Request rows record the headers of the message actually sent, with Type Request.
            foreach (var header in requestHeader)
            {
                if (header.Length > 0)
                {
                    var h = header.Split(':', 2);

                    lnkHeaders.Add(new()
                    {
                        Header = h[0],
                        Setting = h[1],
                        Type = TarantulaDb.LinkHeaderManager.Type.Request
                    });
                }
            }

            return (lnkHeaders, cookies, page);

        }
      

        /// <summary>
        /// Fills the Page from one HTML response and its parsed document. It sets status fields,
        /// the text content, quality flags and the JSON fields built by the GetPage… helpers. It
        /// also flags link.IsJavaScriptContent, Not200Response and HrefUrls on the Link, and adds
        /// HTML pages to PageContent. It returns the same two objects it was given.
        /// </summary>
        private (Page, Link) GetPageData(HttpResponseMessage response, HtmlAgilityPack.HtmlDocument docu, string html, Link link, Page page)
        {

            page.Url = link.Url;
            page.StatusCode = response.StatusCode;
            page.StatusCodeReason = response.ReasonPhrase;

            page.Html = html.Trim();
            // The document's text content, not markup. The soft-404, readability, lorem ipsum and
            // duplicate checks all read this field.
            page.RenderedHtml = docu.DocumentNode.InnerText;
            page.IsSoft404 = IsSoft404(page.RenderedHtml);
            // Marked as difficult when the reading-ease score is below 60.
            if (CalculateFleschKincaidReadability(page.RenderedHtml) < 60)
            {
                page.ReadabilityDifficult = true;
            }
            if (page.RenderedHtml.Contains("Lorem ipsum"))
            {
                page.LoremIpsum = true;
            }
            // Any occurrence of "script" in the page text sets the flag.
            if (page.RenderedHtml.Contains("script"))
            {
                link.IsJavaScriptContent = true;
            }


            // Any status outside 200–299 sets Not200Response. For example, a 304 that reaches here
            // gives true.
            var statusCode = Convert.ToInt32(response.StatusCode);

            link.Not200Response = statusCode > 299 || statusCode < 200 ? true : false;
            // Each helper sets fields on the same page object and returns it. The assignment keeps
            // the chain readable rather than swapping objects.
            page = GetPageTitles(docu, page);

            page = GetPageMetaDescriptions(docu, page);

            page = GetPageMetaKeywords(docu, page);

            page = GetPageMetaRobots(docu, page);

            page = GetPageCanonicals(docu, page, link);

            page = GetPageMetaRefreshs(docu, page);

            page = GetPageHeadings(docu, page);

            page = GetPageHrefUrlsAndLang(docu, page);
            // The Hreflang view, chart and issues read the alternates from the link.
            link.HrefUrls = page.HrefURL == "{}" ? "" : page.HrefURL;


            // A meta language tag wins over the html lang attribute, even when its content is
            // empty. The html attribute is read only when no such meta tag exists.
            var metaLanguage = docu.DocumentNode.SelectSingleNode("//meta[@name='language']");
            var htmlElement = docu.DocumentNode.SelectSingleNode("//html");

            if (metaLanguage != null)
            {
                page.SiteLang = metaLanguage.GetAttributeValue("content", "").Trim();
            }
            else if (htmlElement != null)
            {
                page.SiteLang = htmlElement.GetAttributeValue("lang", "").Trim();
            }

            page = GetPageRelNextPrev(docu, page);
            page.HttpRelNext = GetHTTPRelNextAttributeLink(response);
            page.HttpRelPrev = GetHTTPRelPrevAttributeLink(response);

            // HtmlAgilityPack keeps the DOCTYPE as a comment node, so this XPath looks for a
            // top-level comment starting with "<!DOCTYPE".
            var DocType = docu.DocumentNode.SelectSingleNode("/comment()[starts-with(.,'<!DOCTYPE')]");
            if (DocType != null)
            {
                page.DocTypeHtml = DocType.InnerHtml;
            }



            var headTag = docu.DocumentNode.SelectSingleNode("//head");

            if (headTag != null)
            {
                page.HeadTag = true;
            }
            else
            {
                page.HeadTag = false;
            }

            var bodyTag = docu.DocumentNode.SelectSingleNode("//body");
            if (bodyTag != null)
            {
                page.BodyTag = true;
            }
            else
            {
                page.BodyTag = false;
            }


            var metaCharset = docu.DocumentNode.SelectSingleNode("//meta[@charset]");
            if (metaCharset != null)
            {
                page.MetaCharset = true;
            }
            else
            {
                page.MetaCharset = false;
            }

            var metaViewport = docu.DocumentNode.SelectSingleNode("//meta[@name='viewport']");
            if (metaViewport != null)
            {
                page.MetaViewPort = true;
            }
            else
            {
                page.MetaViewPort = false;
            }

            // Only a script whose src is exactly this URL sets AMPScript.
            var ampscript = docu.DocumentNode.SelectSingleNode("//script[@src='https://cdn.ampproject.org/v0.js']");
            if (ampscript != null)
            {
                page.AMPScript = true;
            }
            else
            {
                page.AMPScript = false;
            }

            // Null when there is no head. Convert.ToBoolean of null gives false.
            bool? ampBoilerplateExists = headTag?.InnerHtml.Contains("amp project boilerplate", StringComparison.OrdinalIgnoreCase);
            bool isAmpBoilerplateExists = Convert.ToBoolean(ampBoilerplateExists);
            page.AMPBoilerplate = isAmpBoilerplateExists;

            var formTags = docu.DocumentNode.SelectNodes("//form");
            var countFormWithHttpActionURL = formTags?.Count(x => x.GetAttributeValue("action", "").StartsWith("http://")) ?? 0;
            page.FormHttpCount = countFormWithHttpActionURL;

            var srcAndHref = docu.DocumentNode.SelectNodes("//img|//script|//link|//a|//stylesheet");


            // A node counts once when its src or its href starts with "//".
            int protocolRelativeLinksCount = srcAndHref?.Count(node =>
                node.GetAttributeValue("src", "").StartsWith("//") ||
                node.GetAttributeValue("href", "").StartsWith("//")) ?? 0;

            page.ProtocolRelativeLinksCount = protocolRelativeLinksCount;


            // A page counts as AMP when html carries an amp attribute, or when a viewport meta
            // contains the given width and scale text.
            var isAmp = docu.DocumentNode.SelectSingleNode("//html[@amp] | " +"//meta[@name='viewport' and contains(@content, 'width=device-width,minimum-scale=1')]");
            if (isAmp != null)
            {
                page.IsAmp = true;
            }
            else
            {
                page.IsAmp = false;
            }


            if (link.Resource == Resource.Html)
            {

                // Keyed by the Link. Add throws when the same key is already present.
                PageContent.Add(link, page);

            }

            return (page, link);
        }

        /// <summary>
        /// Serializes every title tag as JSON such as {"Title 1":"A","Title 2":"B"}. It stores that
        /// only when the first title has text, so an empty first title leaves Title unset even if
        /// later ones have text. It also flags titles outside head and more than one title.
        /// </summary>
        private Page GetPageTitles(HtmlAgilityPack.HtmlDocument docu, Page page)
        {
            Dictionary<string, string> titleInformation = new Dictionary<string, string>();
            var titleNodes = docu.DocumentNode.SelectNodes("//title");

            if (titleNodes != null)
            {

                titleInformation = titleNodes
                         .Select((ndTitle, index) => new { Index = index, Title = ndTitle.InnerText })
                         .ToDictionary(item => $"Title {item.Index + 1}", item => item.Title);

                if (titleInformation != null && !string.IsNullOrEmpty(titleInformation.Values.FirstOrDefault()))
                {
                    page.Title = JsonConvert.SerializeObject(titleInformation);
                }


                // A title with no head ancestor counts, for example one placed in body.
                var titleNodesOutsideHead = titleNodes.Where(titleNode => titleNode.Ancestors("head").FirstOrDefault() == null);

                if (titleNodesOutsideHead.Any())
                {
                    page.TitleOutsideHead = true;
                }

                if (titleNodes.Count > 1)
                {
                    page.MultipleTitle = true;
                }


            }
            return page;
        }

        /// <summary>
        /// Each non-empty description tag's content, whole, becomes "Meta Description n".
        /// With none, the text is left empty, as readers count it missing.
        /// </summary>
        private Page GetPageMetaDescriptions(HtmlAgilityPack.HtmlDocument docu, Page page)
        {
            Dictionary<string, string> metaDescInformation = new Dictionary<string, string>();
            var metaDescNodes = docu.DocumentNode.SelectNodes("//meta[@name='description']");
            int metDescCount = 1;

            if (metaDescNodes != null)
            {


                foreach (var ndmetaDesc in metaDescNodes)
                {
                    // Content is trimmed before the empty test, so a description of only spaces is
                    // skipped and does not use up a number.
                    string content = ndmetaDesc.GetAttributeValue("content", "").Trim();
                    if (!string.IsNullOrEmpty(content))
                    {
                        string key = $"Meta Description {metDescCount}";
                        metaDescInformation[key] = content;
                        metDescCount++;
                    }
                }



                // Counted over all description tags, empty ones included.
                var metaTagsOutsideHead = metaDescNodes.Where(metaNode => metaNode.Ancestors("head").FirstOrDefault() == null);

                if (metaTagsOutsideHead.Any())
                {
                    page.MetaOutsideHead = true;
                }

            }
            page.MetaDescription = metaDescInformation.Count > 0 ? JsonConvert.SerializeObject(metaDescInformation) : "";

            // More than one description tag sets MultipleMeta; commas in one tag do not.
            page.MultipleMeta = metaDescNodes?.Count > 1;

            return page;
        }

        /// <summary>
        /// Keywords are split on commas, each piece its own entry. More than one keywords tag sets
        /// MultipleMetaKey; commas in one tag do not.
        /// </summary>
        private Page GetPageMetaKeywords(HtmlAgilityPack.HtmlDocument docu, Page page)
        {
            Dictionary<string, string> metaKeyInformation = new Dictionary<string, string>();
            var metaKeyNodes = docu.DocumentNode.SelectNodes("//meta[@name='keywords']");
            int metKeyCount = 1;
            if (metaKeyNodes != null)
            {
                foreach (var ndmetaKey in metaKeyNodes)
                {
                    string content = ndmetaKey.GetAttributeValue("content", "");
                    if (!string.IsNullOrEmpty(content))
                    {
                        // Empty pieces are dropped and numbering goes on across tags. For example,
                        // "a, b,,c" gives Meta Keyword 1 "a", 2 "b" and 3 "c".
                        string[] keywords = content.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var keyword in keywords)
                        {
                            string trimmedKeyword = keyword.Trim();
                            if (!string.IsNullOrEmpty(trimmedKeyword))
                            {
                                string key = $"Meta Keyword {metKeyCount}";
                                metaKeyInformation[key] = trimmedKeyword;
                                metKeyCount++;
                            }
                        }
                    }
                }

            }

            page.MetaKeywords = metaKeyInformation.Count > 0 ? JsonConvert.SerializeObject(metaKeyInformation) : "";

            page.MultipleMetaKey = metaKeyNodes?.Count > 1;
            return page;
        }

        /// <summary>
        /// Stores each non-empty robots tag's trimmed content as "Meta Robots n". Unlike
        /// descriptions and keywords, the JSON is always written, so a page without robots tags
        /// stores "{}".
        /// </summary>
        private Page GetPageMetaRobots(HtmlAgilityPack.HtmlDocument docu, Page page)

        {
            Dictionary<string, string> metaRobotsInformation = new Dictionary<string, string>();
            var metaRobotsNodes = docu.DocumentNode.SelectNodes("//meta[@name='robots']");
            int metaRobotsCount = 1;

            if (metaRobotsNodes != null)
            {
                foreach (var ndmetaRobots in metaRobotsNodes)
                {
                    string content = ndmetaRobots.GetAttributeValue("content", "");
                    if (!string.IsNullOrEmpty(content))
                    {
                        string robotsValue = content.Trim();
                        if (!string.IsNullOrEmpty(robotsValue))
                        {
                            string key = $"Meta Robots {metaRobotsCount}";
                            metaRobotsInformation[key] = robotsValue;
                            metaRobotsCount++;
                        }
                    }
                }
            }
            page.MetaRobots = JsonConvert.SerializeObject(metaRobotsInformation);


            return page;
        }
        /// <summary>
        /// Refresh content is split on commas like keywords, so "5, url=x" becomes two
        /// entries.
        /// </summary>
        private Page GetPageMetaRefreshs(HtmlAgilityPack.HtmlDocument docu, Page page)
        {
            Dictionary<string, string> metaRefreshInformation = new Dictionary<string, string>();
            var metaRefreshNodes = docu.DocumentNode.SelectNodes("//meta[@http-equiv='refresh']");
            int metaRefreshCount = 1;

            if (metaRefreshNodes != null)
            {
                foreach (var metaRefresh in metaRefreshNodes)
                {
                    string content = metaRefresh.GetAttributeValue("content", "");
                    if (!string.IsNullOrEmpty(content))
                    {
                        string[] refreshValues = content.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var refreshValue in refreshValues)
                        {
                            string trimmedRefresh = refreshValue.Trim();
                            if (!string.IsNullOrEmpty(trimmedRefresh))
                            {
                                string key = $"Meta Refresh {metaRefreshCount}";
                                metaRefreshInformation[key] = trimmedRefresh;
                                metaRefreshCount++;
                            }
                        }
                    }
                }
            }
            // Written even when empty, as "{}".
            page.MetaRefresh = JsonConvert.SerializeObject(metaRefreshInformation);
            return page;
        }


        /// <summary>
        /// Keys are the tag name followed by the heading's position among all headings. For
        /// example, h1, h2, h2 give "h1-1", "h2-2" and "h2-3". OriginalName keeps the source's
        /// letter case. The JSON is stored only when the first heading has text.
        /// </summary>
        private Page GetPageHeadings(HtmlAgilityPack.HtmlDocument docu, Page page)
        {
            Dictionary<string, string> headingInformation = new Dictionary<string, string>();
            var headingNodes = docu.DocumentNode.SelectNodes("//h1|//h2|//h3|//h4|//h5|//h6");

            if (headingNodes != null)
            {

                headingInformation = headingNodes
                  .Select((ndmetaHed, index) => new { Index = index, OriginalName = ndmetaHed.OriginalName, Heading = ndmetaHed.InnerText })
                  .ToDictionary(item => $"{item.OriginalName}-{item.Index + 1}", item => item.Heading);

                if (headingInformation != null && !string.IsNullOrEmpty(headingInformation.Values.FirstOrDefault()))
                {
                    page.Heading = JsonConvert.SerializeObject(headingInformation);
                }
            }

            return page;
        }

        /// <summary>
        /// Canonical details are recorded when there are one or more canonical link tags, and
        /// MultipleCanonicals only for two or more. With none, every flag and CanonicalLink stay unset.
        /// </summary>
        private Page GetPageCanonicals(HtmlAgilityPack.HtmlDocument docu, Page page, Link link)
        {
            Dictionary<string, string> canonicalInformation = new();
            var canonicalNodes = docu.DocumentNode.SelectNodes("//link[@rel='canonical']");

            if (canonicalNodes != null)
            {
                page.Canonical = true;
                page.MultipleCanonicals = canonicalNodes.Count > 1;


                // Empty hrefs are skipped, and case differences do not count. Two tags pointing at
                // the same URL in different case are therefore not conflicting.
                var distinctCanonicalCount = canonicalNodes
                         .Select(linkNode => linkNode.GetAttributeValue("href", "").Trim())
                         .Where(canonicalLink => !string.IsNullOrEmpty(canonicalLink))
                         .Distinct(StringComparer.OrdinalIgnoreCase)
                         .Count();

                if (distinctCanonicalCount > 1)
                {
                    page.MultipleConflictingCanonicals = true;
                }


                // The key has no space before the number, as in "Canonical Link1". Empty hrefs
                // keep their entry here.
                canonicalInformation = canonicalNodes
                          .Select((ndmetaRef, index) => new { Index = index, Link = ndmetaRef.GetAttributeValue("href", "").Trim() })
                          .ToDictionary(item => $"Canonical Link{item.Index + 1}", item => item.Link);

                if (canonicalInformation != null && !string.IsNullOrEmpty(canonicalInformation.Values.FirstOrDefault()))
                {
                    page.CanonicalLink = JsonConvert.SerializeObject(canonicalInformation);
                }

                // Compared with link.Url as written. A relative canonical such as "/a" never
                // equals the absolute page URL, so it counts as Canonicalized and not as
                // self-referencing.
                page.SelfReferencingCanonical = canonicalInformation.Values.Any(canonicalLink =>
                         string.Equals(canonicalLink, link.Url, StringComparison.OrdinalIgnoreCase));
                // Canonicalised: a canonical points to another URL than the page's own.
                page.Canonicalized = canonicalInformation.Values.Any(canonicalLink => !string.IsNullOrEmpty(canonicalLink) &&
                         !string.Equals(canonicalLink, link.Url, StringComparison.OrdinalIgnoreCase));

                // An empty href also counts, because "" is not a well-formed absolute URI.
                page.RelativeCanonical = canonicalInformation.Values.Any(canonicalLink => IsRelativeCanonical(canonicalLink));
            }

            return page;
        }
        /// <summary>
        /// Serializes rel=next and rel=prev link tags as "rel='Next' n" and "rel='Prev' n" entries.
        /// Both fields are written every time, as "{}" when there are none. A tag without an href
        /// attribute makes the Attributes lookup throw.
        /// </summary>
        private Page GetPageRelNextPrev(HtmlAgilityPack.HtmlDocument docu, Page page)
        {
            Dictionary<string, string> relnextInformation = new();
            Dictionary<string, string> relprevInformation = new();
            var relnextNodes = docu.DocumentNode.SelectNodes("//link[@rel='next']");
            var relprevNodes = docu.DocumentNode.SelectNodes("//link[@rel='prev']");

            if (relnextNodes != null)
            {
                relnextInformation = relnextNodes
                          .Select((ndNextRel, index) => new { Index = index, Next = ndNextRel.Attributes["href"].Value })
                          .ToDictionary(item => $"rel='Next' {item.Index + 1}", item => item.Next);
            }
            if (relprevNodes != null)
            {
                relprevInformation = relprevNodes
                          .Select((ndPrevRel, index) => new { Index = index, Prev = ndPrevRel.Attributes["href"].Value })
                          .ToDictionary(item => $"rel='Prev' {item.Index + 1}", item => item.Prev);
            }


            if (relnextInformation != null)
            {
                page.RelNext = JsonConvert.SerializeObject(relnextInformation);
            }
            if (relprevInformation != null)
            {
                page.RelPrev = JsonConvert.SerializeObject(relprevInformation);
            }

            return page;
        }
        /// <summary>
        /// Reads alternate link tags that carry hreflang into two dictionaries with the same
        /// numbering. "hreflang 2" and "hrefURL 2" therefore describe the same tag. Both are
        /// written every time, as "{}" when there are none, and GetPageData turns "{}" into an
        /// empty HrefUrls on the link.
        /// </summary>
        private Page GetPageHrefUrlsAndLang(HtmlAgilityPack.HtmlDocument docu, Page page)
        {
            Dictionary<string, string> hreflangInformation = new();
            Dictionary<string, string> hrefURLInformation = new();
            var hrefLangNodes = docu.DocumentNode.SelectNodes("//link[@rel='alternate'][@hreflang]");

            if (hrefLangNodes != null)
            {
                hreflangInformation = hrefLangNodes
                          .Select((ndHrefLang, index) => new { Index = index, HrefLang = ndHrefLang.GetAttributeValue("hreflang", "") })
                          .ToDictionary(item => $"hreflang {item.Index + 1}", item => item.HrefLang);
            }
            if (hrefLangNodes != null)
            {
                hrefURLInformation = hrefLangNodes
                        .Select((ndHrefLang, index) => new { Index = index, HrefURL = ndHrefLang.GetAttributeValue("href", "") })
                        .ToDictionary(item => $"hrefURL {item.Index + 1}", item => item.HrefURL);
            }

            if (hreflangInformation != null)
            {
                page.HrefLang = JsonConvert.SerializeObject(hreflangInformation);
            }
            if (hrefURLInformation != null)
            {
                page.HrefURL = JsonConvert.SerializeObject(hrefURLInformation);
            }

            return page;
        }




        /// <summary>
        /// Returns the link unchanged with its stored page.
        /// </summary>
        private (Link?, Page?) GetPageDataFromDb(Link link)
        {
            Page page = Db.Pages.GetByLinkId(link.Id);

            // A link with no stored page gets a new Page with Id 0. CrawledHtmlFromDb uses that to
            // skip it.
            if (page == null)
            {
                page = new Page();
            }

            return (link, page);
        }

        /// <summary>
        /// Starts or resumes a crawl. A fresh start resets the stored data, creates a site row,
        /// loads robots.txt, sets the scope flags and queues the start link. Then, under
        /// `_stateLock`, it either queues the sitemap URLs that are not yet crawled or merges the
        /// stored links back in. Crawl has no await, so the call at the end runs its loop on this
        /// thread, and StartCrawl returns only after the crawl ends or is paused.
        /// </summary>
        public async Task<bool> StartCrawl()
        {
            CrawlStarted?.Invoke();

            // A resume keeps the stored rows, `_site`, the robots rules and the queue, and adds no
            // start link.
            if (!IsResume)
            {
                Db.CleanUp();
                InitSite();
                Link link = StartUrl;
                link.Type = TarantulaDb.LinkManager.Type.Internal;
                link.Resource = Resource.Html;
                link.Tag = HtmlTag.A;
                // Depth 0 is the start page. LimitDepth is counted from here.
                link.CrawlDepth = 0;

                // robots.txt must be loaded before the first CheckAddLink, because that call
                // already applies the disallow rules. A site that can't be reached ends the crawl
                // here, and the caller gets the error.
                try
                {
                    // GetRobots runs before any CrawlLink, so it does not take `_stateLock`.
                    await GetRobots(link);
                }
                catch
                {
                    EndCrawl();
                    throw;
                }

                // Substring tests on CrawlType. The "exactUrl" mode is tested by equality in
                // CheckAddLink and CrawlLink instead.
                IsSubFolderCrawl = Settings.CrawlType.Contains("subfolder");
                IsCustomCrawl = Settings.CrawlType.Contains("customUrl");
                // For a start URL with the path "/blog/", this gives (true, "/blog/"). For a bare
                // domain, the path "/" has no segments and gives false.
                var (isContainsSubFolder, formattedSubFolders) = CheckAndParseDomainForSubfolder(StartUrl.Url);
                IsDomainHasSubFolder = isContainsSubFolder;
                DomainSubFolders = formattedSubFolders;

                // This goes through the same scope, limit and robots checks as any found link, so
                // a start URL blocked by robots.txt is not queued.
                var (startlink, isAdded) = CheckAddLink(link);

                if (isAdded)
                {
                    PendingLinksCount++;
                }

            }
           
            // On a resume, links taken before the pause may still be working on the shared state.
            await _stateLock.WaitAsync();

            // A sitemap check queues only the sitemap URLs CompareSitemapUrls found missing. The
            // stored-link merge below is skipped.
            if (IsValidateSitemap)
            {
                foreach (var link in SitemapLinksNotInCrawl)
                {
                    var (startlink, isAdded) = CheckAddLink(link);

                    if (isAdded)
                    {
                        PendingLinksCount++;
                    }
                }

            }

            // Every stored row is merged into `_links`, whichever way the crawl started.
            if (!IsValidateSitemap)
            {

                // Stored rows missing from _links are added; a link already in memory keeps its
                // instance, which the queue holds. In a database crawl, QUEUED rows are queued
                // again and CRAWLED rows only count toward the total.
                foreach (var link in Db.Links.GetLinks())
                {
                    // AddOrUpdate's update factory gets the existing value as its second argument.
                    // Returning it keeps the instance already in memory.
                    _links.AddOrUpdate(link.UrlWithoutAnchor, link,
              (key, newval) => { return newval; });



                    // Only in a database crawl. Pending rows go through CheckAddLink, whose
                    // IsCrawlFromDb branch queues them although they are already in `_links`.
                    if (IsCrawlFromDb && link.CrawlStatus == CrawlStatus.Pending)
                    {
                        // CheckAddLink applies its own limit test with '<' after this '<=' test,
                        // so at the limit exactly, the link is still not queued.
                        if (Settings.LimitCrawl == 0 || TotalLinksCount <= Settings.LimitCrawl)
                        {
                            var (startlink, isAdded) = CheckAddLink(link);

                            if (isAdded)
                            {
                                PendingLinksCount++;
                            }
                        }
                    }

                    else if (IsCrawlFromDb && link.CrawlStatus == CrawlStatus.Crawled)
                    {
                        // Crawled rows are not fetched again; they only raise the total that
                        // LimitCrawl is compared with.
                        if (Settings.LimitCrawl == 0 || TotalLinksCount <= Settings.LimitCrawl)
                        {
                            TotalLinksCount++;
                        }

                    }

                }
                // Later calls to CheckAddLink treat known links as duplicates again.
                IsCrawlFromDb = false;

            }
            // Released before the dispatch loop, which starts CrawlLink calls that each wait on
            // this lock.
            _stateLock.Release();

            // Not awaited, but Crawl runs its whole loop before returning.
            Crawl();
            return true;

        }

        /// <summary>
        /// Reloads a stored crawl. It replaces `_links` with the stored links, replays each crawled
        /// page into the view collections, queues the pending ones, and crawls them or ends at
        /// once. CheckAddLink queues known links only while IsCrawlFromDb is true. The method takes
        /// no `_stateLock`, because no CrawlLink runs until Crawl starts at the end.
        /// </summary>
        public async Task<bool> CrawlFromDb()
        {
            CrawlStarted?.Invoke();


            // A new dictionary, so links from an earlier run of this object are dropped.
            _links = new ConcurrentDictionary<string, Link>();
            var links = Db.Links.GetLinks();
            foreach (var link in links)
            {
                _links.AddOrUpdate(link.UrlWithoutAnchor, link,
             (key, newval) => { return newval; });
            }


            var crawledLinks = links.Where(x => x.CrawlStatus == CrawlStatus.Crawled).ToList();
            // Links left in Crawling were in flight when the last run stopped, so they are crawled
            // again.
            var pendingLinks = links.Where(x => x.CrawlStatus == CrawlStatus.Pending || x.CrawlStatus == CrawlStatus.Crawling).ToList();

            // An empty database skips the replay and goes straight to EndCrawl.
            if (links.Count() > 0)
            {
                // Example: 120 stored links of which 100 are crawled and 15 queued or in flight
                // leaves 15 pending; links left uncrawled on purpose (page size, images off) are
                // not pending.
                PendingLinksCount = pendingLinks.Count();
                // Pages are replayed one at a time. A pause stops the replay, and the rest is left
                // out of the collections.
                foreach (var link in crawledLinks)
                {
                    if (IsPause == true)
                        break;
                    await CrawledHtmlFromDb(link, _links.Values.ToList());
                }

                foreach (var link in
                    pendingLinks)
                {
                    if (IsPause == true)
                        break;
                    // The result is ignored because PendingLinksCount was already set from the
                    // list above.
                    CheckAddLink(link);
                }
                // Set after the queueing above, which counts each queued link again.
                TotalLinksCount = links.Count();
            }
            // Cleared once the reload is done, so links found later take the normal path in
            // CheckAddLink instead of queueing known links again.
            IsCrawlFromDb = false;


            // Nothing pending means EndCrawl without CountInLinks. The in-link counts stay as
            // stored.
            if (PendingLinksCount > 0)
            {
                Crawl();
            }
            else
            {
                EndCrawl();
            }
            return true;
        }

        /// <summary>
        /// Replays one crawled link into `_pageInfos`, `_pages`, `_pageHeadings` and `_pageImages`,
        /// the same collections CrawlHtml fills. The images come from the stored page-image rows,
        /// not from the PageInfo.
        /// </summary>
        private async Task CrawledHtmlFromDb(Link link, List<Link> Links)
        {
            PageInfo lnkInfo = await FetchURLFromDb(link, Links);
            // Only links with a stored page are replayed, as the crawl keeps only those, into the
            // same collections the crawl fills for the views.
            if (lnkInfo.Page.Id != 0)
            {
                // Dictionary.Add throws if this link or page Id is already present, for example
                // when a reload runs twice on one object.
                _pageInfos.Add(lnkInfo.Link, lnkInfo);
                _pages.TryAdd(link.UrlWithoutAnchor, lnkInfo.Page);
                _pageHeadings.Add(lnkInfo.Page.Id, lnkInfo.Headings);
                _pageImages.Add(lnkInfo.Page.Id, Db.PageImages.Get(lnkInfo.Page.Id).ToList());
            }
        }


        /// <summary>
        /// Adds a new site row for every fresh start, including on a reopened file, and makes it
        /// the current `_site`.
        /// </summary>
        private bool InitSite()
        {
            _site = new TarantulaDb.SiteManager.Site();
            _site.StartUrl = StartUrl.Url;
            _site.Id = Db.Sites.Insert(_site);
            return true;
        }

        /// <summary>
        /// Dispatch loop that keeps up to _maxSlots CrawlLink calls running. The calls are started
        /// but not awaited. The loop spins until EndCrawl sets IsEnded or a pause is requested; links
        /// already taken are then crawled in full, and a resume goes on from the queue.
        /// Slot counting happens under tLock because CrawlLink frees its slot from another thread.
        /// </summary>
        private async Task Crawl()
        {
            do
            {
                lock (tLock)
                {
                    // For example, with `_maxSlots` 4 and 3 calls running, each pass tries one
                    // dequeue.
                    int idleSlots = _maxSlots - _usedSlots;

                    // An empty queue makes the pass do nothing, and the loop checks again at once
                    // until IsEnded or IsPause is set.
                    for (int i = 0; i < idleSlots; i++)
                    {
                        _crawlQueue.TryDequeue(out var link);

                        if (link != null)
                        {
                            _usedSlots++;
                            // Not awaited. The call runs on this thread until its first await that
                            // does not finish at once. tLock is re-entrant, so a CrawlLink that
                            // finishes in that synchronous part can still lower `_usedSlots` here.
                            CrawlLink(link);
                        }
                    }
                }


            }
            while (!IsEnded && !IsPause);

        }

        /// <summary>
        /// Crawls one dequeued link while holding `_stateLock`, giving it up only inside GetPage
        /// and GetHeaders. Internal HTML goes to CrawlHtml, and everything else, external pages
        /// included, goes to CrawlFile. Any exception is stored as an Error row, added to
        /// `_errors`, raised through GotError and turned into false. In every case the finally
        /// block checks whether the crawl is over, then frees the lock and the slot.
        /// </summary>
        private async Task<bool> CrawlLink(Link link)
        {
            await _stateLock.WaitAsync();
            try
            {
                // External HTML links are only checked with HEAD; their pages are never parsed.
                if (link.Resource == Resource.Html &&
                    link.Type == TarantulaDb.LinkManager.Type.Internal)
                {
                    // The indexer throws if the key is missing. CheckAddLink and the reload code
                    // put every queued link into `_links` first.
                    _links[link.UrlWithoutAnchor].CrawlStatus = CrawlStatus.Crawling;
                    await CrawlHtml(link);

                }
                else
                {
                    _links[link.UrlWithoutAnchor].CrawlStatus = CrawlStatus.Crawling;

                    await CrawlFile(link);
                }

                return true;
            }
            catch (Exception exp)
            {
                // For a failed CrawlFile the status stays Crawling. CrawlHtml's own finally marks
                // the link Crawled or SizeExceeded before the exception reaches here.
                Error error = new();
                error.Message = exp.Message;
                error.Stack = exp.StackTrace;
                error.Information = link.Url;
                error.Date = DateTime.Now;

                Db.Errors.Insert(error);

                GotError?.Invoke(link);
                _errors.Add(error);

                return false;
            }
            finally
            {
                // Ends once nothing is queued and nothing is pending. In an "exactUrl" crawl,
                // CheckAddLink reports later links as added without queueing them, so
                // PendingLinksCount can stay above zero; the second test ends that crawl on an
                // empty queue.
                if ((_crawlQueue.Count == 0 && PendingLinksCount == 0) ||
                    (_crawlQueue.Count == 0 && Settings.CrawlType == "exactUrl"))
                {
                    PendingLinksCount = 0;
                    CountInLinks();
                    EndCrawl();
                }
                // The lock is freed before the slot, so the next CrawlLink the loop starts can
                // take it right away.
                _stateLock.Release();

                lock (tLock)
                {
                    _usedSlots--;
                }
            }
        }

        /// <summary>
        /// Checks a non-page link with a HEAD request. It stores the headers, fills the image size,
        /// and sets the status text and code. It then marks the link Crawled, updates the row and
        /// raises LinkFetched. The pending count drops in finally whatever happens, including the
        /// early return for images.
        /// </summary>
        private async Task CrawlFile(Link link)
        {
            try
            {
                // With CrawlImages off, an image link is saved as Notcrawled with a fixed English
                // status and never requested.
                if (link.Resource == Resource.Image)
                {
                    if (!Settings.CrawlImages)
                    {
                        link.CrawlStatus = CrawlStatus.Notcrawled;
                        link.Status = "Crawl Images is turned off";
                        UpdateLink(link);
                       
                        return;
                    }

                }

                // As in FetchURL, the time includes waiting to re-take `_stateLock` after the
                // response.
                Stopwatch timer = Stopwatch.StartNew();

                (var lnkHeaders, var message) = await FetchHeaders(link);

                timer.Stop();
                link.ResponseTime = (int)timer.ElapsedMilliseconds;

                // Header rows are stored before the status is known, so even error responses keep
                // their headers.
                Db.LinkHeaders.AddlinkHeaders(link.Id, lnkHeaders);

                if (link.Resource == Resource.Image)
                {
                    var image = Db.Images.GetByLinkId(link.Id);
                    // The last Content-Length row wins. Setting keeps its leading space, which
                    // Convert.ToInt32 accepts, so " 2048" gives 2048.
                    var outputString = lnkHeaders?.LastOrDefault(x => x.Header == "Content-Length")?.Setting;
                    if (!string.IsNullOrEmpty(outputString))
                    {
                        link.ImageSize = Convert.ToInt32(outputString);
                        if (image != null) image.Size = link.ImageSize;

                    }
                    Db.Images.Update(image);

                }

                // Known codes get localized text through Term. Any other code uses the enum name,
                // for example "PartialContent" for 206.
                switch ((int)message.StatusCode)
                {
                    case 200:
                        link.Status = Term("statuscode.200") ?? "";
                        break;
                    case 301:
                        link.Status = Term("statuscode.301") ?? "";
                        break;
                    case 302:
                        link.Status = Term("statuscode.302") ?? "";
                        break;
                    case 303:
                        link.Status = Term("statuscode.303") ?? "";
                        break;
                    case 304:
                        link.Status = Term("statuscode.304") ?? "";
                        break;
                    case 307:
                        link.Status = Term("statuscode.307") ?? "";
                        break;
                    case 308:
                        link.Status = Term("statuscode.308") ?? "";
                        break;
                    case 400:
                        link.Status = Term("statuscode.400") ?? "";
                        break;
                    case 401:
                        link.Status = Term("statuscode.401") ?? "";
                        break;
                    case 403:
                        link.Status = Term("statuscode.403") ?? "";
                        break;
                    case 404:
                        link.Status = Term("statuscode.404") ?? "";
                        break;
                    case 410:
                        link.Status = Term("statuscode.410") ?? "";
                        break;
                    case 500:
                        link.Status = Term("statuscode.500") ?? "";
                        break;
                    case 501:
                        link.Status = Term("statuscode.501") ?? "";
                        break;
                    case 502:
                        link.Status = Term("statuscode.502") ?? "";
                        break;
                    case 503:
                        link.Status = Term("statuscode.503") ?? "";
                        break;
                    case 504:
                        link.Status = Term("statuscode.504") ?? "";
                        break;
                    default:
                        link.Status = message.StatusCode.ToString();
                        break;
                }
                link.StatusCode = (int)message.StatusCode;

                // Marks the instance held in `_links`, which is normally the same object as link.
                _links[link.UrlWithoutAnchor].CrawlStatus = CrawlStatus.Crawled;

                link = UpdateLink(link);

                LinkFetched?.Invoke(link,
                    lnkHeaders);

            }
            finally
            {
                if (PendingLinksCount != 0)
                    PendingLinksCount--;
            }
        }


        private async Task<Link> GetJavascriptInAndOutLinks(Link link)
        {
            if (link.Resource == Resource.Javascript)
            {
                var response = await GetPage(link);
                link.JavaScript = await response.Content.ReadAsStringAsync();

                string js = @"['""]((https?:\/\/|www\.)[^'""]+)['""]";
                var links = Regex.Matches(link.JavaScript, js, RegexOptions.IgnoreCase);

                if (links.Count > 0)
                {

                    HashSet<string> jsinLinksUnique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    HashSet<string> jsoutLinksUnique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (Match match in links)
                    {
                        string urlInsideQuotes = match.Groups[1].Value.Trim();


                        jsinLinksUnique.Add(urlInsideQuotes);
                        if (urlInsideQuotes.Contains(link.Url))
                        {
                            jsinLinksUnique.Add(urlInsideQuotes);
                        }
                        else
                        {
                            jsoutLinksUnique.Add(urlInsideQuotes);
                        }

                    }

                    link.JsUniqueInLinks = jsinLinksUnique.Count;
                    link.JsUniqueOutLinks = jsoutLinksUnique.Count;

                }
                else
                {
                    link.JsUniqueInLinks = 0;
                    link.JsUniqueOutLinks = 0;
                }
            }
            return link;
        }

        /// <summary>
        /// Crawls one internal HTML link. It fetches it, sets the status, and, for pages no deeper
        /// than LimitDepth, stores the page with its cookies, images, media, resources, page links
        /// and headings and queues what it found. The finally block sets the final crawl status,
        /// saves the link, raises LinkUpdated and lowers the pending count even when something
        /// above throws.
        /// </summary>
        private async Task CrawlHtml(Link link)
        {
            try
            {
                // Returns with `_stateLock` held again. Data.IsPage is false for redirects,
                // oversize and non-HTML responses.
                PageInfo data = await FetchURL(link);

                // The status is kept for every page, also for pages deeper than LimitDepth.
                if (data.IsPage)
                {
                    switch ((int)data.Message.StatusCode)
                    {
                        case 200:
                            link.Status = Term("statuscode.200") ?? "";
                            break;
                        case 301:
                            link.Status = Term("statuscode.301") ?? "";
                            break;
                        case 302:
                            link.Status = Term("statuscode.302") ?? "";
                            break;
                        case 303:
                            link.Status = Term("statuscode.303") ?? "";
                            break;
                        case 304:
                            link.Status = Term("statuscode.304") ?? "";
                            break;
                        case 307:
                            link.Status = Term("statuscode.307") ?? "";
                            break;
                        case 308:
                            link.Status = Term("statuscode.308") ?? "";
                            break;
                        case 400:
                            link.Status = Term("statuscode.400") ?? "";
                            break;
                        case 401:
                            link.Status = Term("statuscode.401") ?? "";
                            break;
                        case 403:
                            link.Status = Term("statuscode.403") ?? "";
                            break;
                        case 404:
                            link.Status = Term("statuscode.404") ?? "";
                            break;
                        case 410:
                            link.Status = Term("statuscode.410") ?? "";
                            break;
                        case 500:
                            link.Status = Term("statuscode.500") ?? "";
                            break;
                        case 501:
                            link.Status = Term("statuscode.501") ?? "";
                            break;
                        case 502:
                            link.Status = Term("statuscode.502") ?? "";
                            break;
                        case 503:
                            link.Status = Term("statuscode.503") ?? "";
                            break;
                        case 504:
                            link.Status = Term("statuscode.504") ?? "";
                            break;
                        default:
                            link.Status = data.Message.StatusCode.ToString();
                            break;
                    }
                    link.StatusCode = (int)data.Message.StatusCode;
                }

                // A page deeper than LimitDepth keeps its status, but nothing is stored and none
                // of its links are queued. With LimitDepth 5, a page at depth 6 is a dead end.
                if (data.IsPage &&
                    data.Link.CrawlDepth <= Settings.LimitDepth)
                {
                    var pageImgs =
                        new List<PageImage>();

                    var pageMedia =
                        new List<Media>();

                    data.Page.LinkId = link.Id;
                    // The new page Id is the key for its cookies, images, media, resources, page
                    // links, headings and the LinkPage row below.
                    int newPageId = AddPageToDb(data.Page);
                    data.Page.Id = newPageId;

                    // Each link that CheckAddLink accepts raises the pending count, and duplicates
                    // and links out of scope return false.
                    foreach (var foundLink in data.Links)
                    {
                        if (CrawlNewSitemapUrl)
                        {
                            if (CheckAddLink(foundLink).Item2)
                            {
                                PendingLinksCount++;
                            }
                        }
                    }

                    // One PageCookie row per Set-Cookie name collected in GetPageHeaders.
                    foreach (var headerKeyValue in data.Cookies)
                    {
                        var cookie = await AddCookie(headerKeyValue, newPageId);
                    }

                    // Each image arrives as its Link, its Image row and the PageImage row that
                    // ties it to this page.
                    foreach (var (lnk, img, pimg) in data.Images)
                    {
                        if (CrawlNewSitemapUrl)
                        {
                            var image = img;
                            var pageImage = pimg;
                            var foundLink = lnk;


                            // An image without a URL is still stored, but without a link Id.
                            if (foundLink != null && foundLink.Url != "")
                            {
                                var (resultLink, isAdded) = CheckAddLink(foundLink);

                                if (isAdded)
                                {
                                    PendingLinksCount++;
                                }
                                // CheckAddLink returns the known instance for a duplicate, so the
                                // image points at the existing link row. A link rejected for scope
                                // or limit returns a new Link, whose Id is 0.
                                image.LinkId = resultLink.Id;
                            }

                            // An Image row is inserted for every image occurrence, and the
                            // PageImage row ties it to this page.
                            image = AddImage(image);
                            pageImage.ImageId = image.Id;
                            pageImage.PageId = newPageId;
                            pageImgs.Add(pageImage);
                        }

                    }

                    foreach (var m in data.Media)
                    {
                        if (CrawlNewSitemapUrl)
                        {
                            if (m != null)
                            {
                                // Media rows are made only for newly added links. Media already
                                // seen on an earlier page gets no row for this page.
                                var (media, result) = CheckAddLink(m);

                                if (result)
                                {
                                    m.Id = media.Id;
                                    PendingLinksCount++;
                                    var md = AddMedia(media);
                                    pageMedia.Add(md);
                                }
                            }
                        }

                    }

                    // CSS and JS links keep their Id only when newly added. AddPageElements stores
                    // them as this page's resources either way.
                    foreach (var c in data.Css)
                    {
                        if (CrawlNewSitemapUrl)
                        {
                            if (c != null)
                            {

                                var (lnk, result) = CheckAddLink(c);

                                if (result)
                                {
                                    c.Id = lnk.Id;
                                    PendingLinksCount++;
                                }
                            }
                        }

                    }

                    foreach (var j in data.Js)
                    {
                        if (CrawlNewSitemapUrl)
                        {
                            if (j != null)
                            {
                                var (lnk, result) = CheckAddLink(j);

                                if (result)
                                {
                                    j.Id = lnk.Id;
                                    PendingLinksCount++;
                                }
                            }
                        }

                    }

                    // Page links are matched to known links by UrlWithoutAnchor. Unknown ones get
                    // LinkId 0, which CountInLinks never matches with a page.
                    foreach (var l in data.PageLinks)
                    {
                        if (CrawlNewSitemapUrl)
                        {
                            l.PageId = newPageId;

                            var link1 = l.UrlWithoutAnchor;

                            if (_links.ContainsKey(link1))
                            {
                                l.LinkId = _links[link1].Id;
                            }
                            else
                            {
                                l.LinkId = default;
                            }

                        }
                    }

                    // Writes the page's links, images, media and resources to the database and to
                    // the matching in-memory dictionaries.
                    AddPageElements(newPageId,
                      data.PageLinks, pageImgs, data.Css, data.Js, pageMedia);
                    Db.PageHeadings.AddPageHeadings(newPageId, data.Headings);
                    // Dictionary.Add throws if a page Id repeats.
                    _pageHeadings.Add(newPageId, data.Headings);

                    // The first stored page for a URL stays in `_pages`.
                    if (!_pages.ContainsKey(link.UrlWithoutAnchor))
                    {
                        _pages.AddOrUpdate(link.UrlWithoutAnchor, data.Page,
                    (key, newval) => { return newval; });
                    }


                    // Ties the `_links` row to the new page row.
                    var lp = new LinkPage();
                    lp.LinkId = _links[link.UrlWithoutAnchor].Id;
                    lp.PageId = newPageId;
                    Db.LinkPages.Insert(lp);

                    // Only stored pages are kept in _pageInfos, keyed by the Link instance, as a
                    // load from the database rebuilds them.
                    _pageInfos.Add(link, data);
                    GotPage?.Invoke(data);
                }

                // Redirects, oversize pages and non-HTML responses return no headers.
                Db.LinkHeaders.AddlinkHeaders(link.Id, data.Headers?.ToList() ?? new());
            }
            finally
            {
                // Oversize pages carry the Term("siteclass.page-size-exceeded") status and are
                // marked Notcrawled_SizeExceeded instead of Crawled.
                if (link.Status != Term("siteclass.page-size-exceeded"))
                {
                    // Set on the `_links` instance, as in CrawlFile.
                    _links[link.UrlWithoutAnchor].CrawlStatus = CrawlStatus.Crawled;
                }
                else
                {
                    _links[link.UrlWithoutAnchor].CrawlStatus = CrawlStatus.Notcrawled_SizeExceeded;
                }

                // Saves status, codes, timing, redirect and canonical fields to the link row,
                // including for links that stored no page.
                link = UpdateLink(link);
                LinkUpdated?.Invoke(link);

                // The count never goes below zero, even if more links finish than were counted.
                if (PendingLinksCount != 0)
                    PendingLinksCount--;
            }
        }

        /// <summary>
        /// Inserts one cookie row for the page. It runs synchronously.
        /// </summary>
        private async Task<PageCookie> AddCookie(KeyValuePair<string, string> cookie, int pageId)

        {
            PageCookie pageCookie = new();
            pageCookie.PageId = pageId;
            pageCookie.Value = cookie.Value;
            pageCookie.Head = cookie.Key;
            pageCookie.Id = Db.PageCookies.Insert(pageCookie);
            return pageCookie;
        }

        /// <summary>
        /// Inserts a Media row whose size comes from a stored Content-Length response header for
        /// the link, or 0 when there is none.
        /// </summary>
        private Media AddMedia(Link link)
        {
            Media md = new();
            md.LinkId = link.Id;
            var size = Db.LinkHeaders.Get(link.Id, "Content-Length", TarantulaDb.LinkHeaderManager.Type.Response);

            if (size != null)
            {
                md.Size = Convert.ToInt32(size.Setting);
            }
            else
            {
                md.Size = 0;
            }

            md.Id = Db.Medias.Insert(md);

            return md;
        }

        private Image AddImage(Image img)
        {
            img.Id = Db.Images.Insert(img);

            return img;
        }

        private Link UpdateLink(Link link)
        {
            Db.Links.Update(link);

            return link;
        }

        /// <summary>
        /// Decides whether a link joins the crawl. It returns the link to use and whether it counts
        /// as added. The branches are tried in order: subfolder scope, custom include/exclude
        /// rules, the general case, and the reload case while IsCrawlFromDb. Every branch that
        /// stores a link inserts the row, puts it in `_links`, queues it, raises NewLink, raises
        /// TotalLinksCount and hands HTML URLs to PageSpeedInsight. A duplicate returns the
        /// existing instance with false.
        /// </summary>
        private (Link, bool) CheckAddLink(Link lnk)
        {
            // A null argument falls through to the last line and returns an empty link with true.
            if (lnk != null)
            {
                if (!_links.ContainsKey(lnk.UrlWithoutAnchor))
                {
                    if (Settings.LimitCrawl == 0 || TotalLinksCount < Settings.LimitCrawl)
                    {
                        // Taken only for a subfolder crawl whose start URL has a path. In that
                        // case a link outside the subfolder stops here with false; the later
                        // branches are not tried.
                        if (IsSubFolderCrawl == true && IsDomainHasSubFolder == true)
                        {
                            // With the subfolder "/blog/", a link is kept when its normalized form
                            // contains domain + "/blog/". See IsUrlPartOf.
                            if (IsUrlPartOf(Path.Join(StartUrl.Domain, DomainSubFolders), lnk.Url))
                            {

                                // When robots rules are honoured, a blocked link is not stored or
                                // queued, and returns false below, so callers do not count it as
                                // pending.
                                if (!Settings.RespectRobotsText || !GetBlockedByRobots(lnk))
                                {
                                    // When RespectRobotsText is off, blocked links are crawled
                                    // anyway and only flagged.
                                    lnk.BlockedByRobots = GetBlockedByRobots(lnk);
                                    Db.Links.Insert(lnk);

                                    _links.AddOrUpdate(lnk.UrlWithoutAnchor, lnk,
                           (key, newval) => { return newval; });

                                    _crawlQueue.Enqueue(lnk);

                                    NewLink?.Invoke(lnk);

                                    TotalLinksCount++;
                                    if (lnk.Resource == Resource.Html) this.PageSpeedInsight.AddLink(lnk.Url);

                                }

                                // True exactly when the link was stored above.
                                return (lnk, !Settings.RespectRobotsText || !GetBlockedByRobots(lnk));

                            }
                            // Outside the subfolder, an empty link is returned, so callers that
                            // copy its Id get 0.
                            return (new Link(), false);
                        }
                    }
                }
                if (!_links.ContainsKey(lnk.UrlWithoutAnchor))
                {
                    if (Settings.LimitCrawl == 0 || TotalLinksCount < Settings.LimitCrawl)
                    {
                        // The start URL is exempt from the custom rules.
                        if (lnk.Url != StartUrl.Url && IsCustomCrawl)
                        {
                            // The settings default to empty strings, not null, so a custom crawl
                            // normally enters here. Empty patterns then pass every URL.
                            if (Settings.CrawlIncludeRegex != null || Settings.CrawlExcludeRegex != null)
                            {
                                // A link must match at least one include pattern, or there must be
                                // none, and it must match no exclude pattern.
                                if (CheckIncludeRegex(lnk.Url, Settings.CrawlIncludeRegex) && CheckExcludeRegex(lnk.Url, Settings.CrawlExcludeRegex))
                                {

                                    if (!Settings.RespectRobotsText || !GetBlockedByRobots(lnk))
                                    {
                                        lnk.BlockedByRobots = GetBlockedByRobots(lnk);
                                        Db.Links.Insert(lnk);

                                        _links.AddOrUpdate(lnk.UrlWithoutAnchor, lnk,
                               (key, newval) => { return newval; });

                                        _crawlQueue.Enqueue(lnk);

                                        NewLink?.Invoke(lnk);

                                        TotalLinksCount++;
                                        if (lnk.Resource == Resource.Html) this.PageSpeedInsight.AddLink(lnk.Url);
                                    }

                                    return (lnk, !Settings.RespectRobotsText || !GetBlockedByRobots(lnk));

                                }
                                // A link rejected by the patterns returns an empty link with
                                // false.
                                return (new Link(), false);
                            }
                        }

                    }
                }
                // The general branch, used when the scoped branches above do not apply.
                if (!_links.ContainsKey(lnk.UrlWithoutAnchor))
                {
                    if (Settings.LimitCrawl == 0 || TotalLinksCount < Settings.LimitCrawl)
                    {

                        if (!Settings.RespectRobotsText || !GetBlockedByRobots(lnk))
                        {
                            lnk.BlockedByRobots = GetBlockedByRobots(lnk);
                            // Reads as (exactUrl and counter 1) or not exactUrl. In an "exactUrl"
                            // crawl only the first link that gets here is stored.
                            if (Settings.CrawlType == "exactUrl" && ExactUrlCounter == 1 || (Settings.CrawlType != "exactUrl"))
                            {
                                ExactUrlCounter++;
                                Db.Links.Insert(lnk);

                                _links.AddOrUpdate(lnk.UrlWithoutAnchor, lnk,
                       (key, newval) => { return newval; });

                                _crawlQueue.Enqueue(lnk);

                                NewLink?.Invoke(lnk);

                                TotalLinksCount++;
                                if (lnk.Resource == Resource.Html) this.PageSpeedInsight.AddLink(lnk.Url);
                            }


                        }

                        // This result follows the robots test only.
                        return (lnk, !Settings.RespectRobotsText || !GetBlockedByRobots(lnk));

                    }
                }

                // Reached for links already in `_links`. During a reload they are queued again
                // without a new row or a NewLink event.
                if (IsCrawlFromDb)
                {
                    if (Settings.LimitCrawl == 0 || TotalLinksCount < Settings.LimitCrawl)
                    {

                        if (!Settings.RespectRobotsText || !GetBlockedByRobots(lnk))
                        {
                            lnk.BlockedByRobots = GetBlockedByRobots(lnk);
                            _crawlQueue.Enqueue(lnk);

                            TotalLinksCount++;
                            if (lnk.Resource == Resource.Html) this.PageSpeedInsight.AddLink(lnk.Url);
                        }

                        return (lnk, !Settings.RespectRobotsText || !GetBlockedByRobots(lnk));
                    }
                }
                // A duplicate returns the instance already known, so callers get its Id, with
                // false.
                if (_links.TryGetValue(lnk.UrlWithoutAnchor, out
                    Link l))
                {
                    return (l, false);
                }
                // An unknown link beyond LimitCrawl returns an empty link with false.
                return (new Link(), false);

            }
            return (new Link(), true);
        }

        /// <summary>
        /// Writes the page's links, images, media and combined CSS+JS resources, each both to the
        /// database and to the matching dictionary keyed by pageId. Those dictionaries use Add, so
        /// a second call for the same page throws.
        /// </summary>
        private bool AddPageElements(int pageId, List<PageLink> links,
     List<PageImage> pageImages, List<Link> css, List<Link> js, List<Media> media)
        {
            Db.PageLinks.AddPageLinks(pageId, links);
            _pageLinks.Add(pageId, links);

            Db.PageImages.AddPageImages(pageId, pageImages);
            _pageImages.Add(pageId, pageImages);

            Db.PageMedias.AddPageMedias(pageId, media);
            _pageMedias.Add(pageId, media);

            // CSS first, then JS, stored together as the page's resources.
            var resources = css.Concat(js).ToList();
            Db.PageResources.AddPageResources(pageId, resources);
            _pageResources.Add(pageId, resources);

            return true;
        }

        /// <summary>
        /// Fills the in-link counts of each page in _pageInfos from the stored links of every
        /// page, so pages replayed from the database count too. A link from a page to itself is
        /// not counted.
        /// </summary>
        private void CountInLinks()
        {
            // All stored page-link rows, grouped by the link they point to.
            var linksTo = Db.PageLinks.DbConn.Table<PageLink>().ToLookup(x => x.LinkId);
            foreach (var page in _pageInfos.Values.Select(x => x.Page))
            {
                // Rows from the page itself are excluded. For example, rows pointing at LinkId 7
                // from pages 3, 3, 5 and the page's own Id give InLinksCount 3.
                var inLinks = linksTo[page.LinkId].Where(x => x.PageId != page.Id).ToList();
                page.InLinksCount = page.InternalInLinksCount = inLinks.Count;
                // In the same example, the distinct source pages 3 and 5 give 2.
                page.InternalUniqueInLinksCount = inLinks.Select(x => x.PageId).Distinct().Count();
                Db.Pages.Update(page);
            }
        }

        /// <summary>
        /// Returns the page's Id as read after Insert. CrawlHtml uses it as the new page's key.
        /// </summary>
        private int AddPageToDb(Page page)
        {
            Db.Pages.Insert(page);

            return page.Id;
        }

        /// <summary>
        /// Sets IsEnded on the helpers and on this object, which stops the Crawl loop, then raises
        /// CrawlEnded. Each call raises the event again.
        /// </summary>
        public void EndCrawl()
        {
            this.PageSpeedInsight.IsEnded = true;
            this.GoogleAnalytics.IsEnded = true;
            this.OpenAI.IsEnded = true;
            this.IsEnded = true;
            CrawlEnded?.Invoke();
        }

        /// <summary>
        /// A null page reads the rows for Id 0.
        /// </summary>
        public IEnumerable<PageLink> GetLinksFromDb(Page page)
        {
            return Db.PageLinks.Get(page?.Id ?? 0);
        }

        public IEnumerable<LinkHeader> GetHeadersFromDb(Link lnk)
        {
            return Db.LinkHeaders.Get(lnk?.Id ?? 0);
        }

        public async Task<IEnumerable<PageHeading>> GetHeadingsFromDb(
            Page page)
        {
            return Db.PageHeadings.Get(page.Id);
        }

        /// <summary>
        /// Returns a single entry built from the Image row for the link's Id and an empty
        /// PageImage. The page argument is not read.
        /// </summary>
        public async Task<List<(Link, Image, PageImage)>> GetImagesFromDb(Page page, Link link)
        {
            var newImages = new List<(Link lnk, Image img, PageImage imgp)>();

            Image image = Db.Images.Get(link.Id);
            PageImage pageImage = new();
            newImages.Add((link, image, pageImage));
            return newImages;
        }
     
        /// <summary>
        /// For example, "/a" and "../a" are relative, and so is "page.html", which is not a
        /// well-formed absolute URI. An absolute http URL is not.
        /// </summary>
        private bool IsRelativeCanonical(string url)
        {
            if (url.StartsWith("/") || url.StartsWith("../"))
            {

                return true;
            }
            else if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Used by GetPageData for the difficulty flag. Its counts differ from FetchURL's score,
        /// and the result is not clamped.
        /// </summary>
        private double CalculateFleschKincaidReadability(string text)
        {
            // Text with no words or sentences has no score, and so is never below a limit.
            double score = double.NaN;
            if (!string.IsNullOrEmpty(text))
            {
                // A word is any run of non-whitespace.
                int wordCount = Regex.Matches(text, @"[\S]+").Count;
                // Every '.', '!' or '?' counts. For example, "e.g. this." has three sentence
                // marks.
                int sentenceCount = Regex.Matches(text, @"[.!?]").Count;
                int syllableCount = CalculateSyllableCount(text);
                if (wordCount > 0 && sentenceCount > 0 && syllableCount > 0)
                {
                    // For example, 100 words, 5 sentences and 150 syllables give 206.835 − 20.3 −
                    // 126.9 ≈ 59.6, which is below 60 and so counts as difficult.
                    score = 206.835 - 1.015 * ((double)wordCount / sentenceCount) - 84.6 * ((double)syllableCount / wordCount);
                }
            }
            return score;
        }
        /// <summary>
        /// Sums GetCountSyllablesInWord over words split on spaces, tabs and line breaks.
        /// </summary>
        private int CalculateSyllableCount(string text)
        {
            return text.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                       .Sum(word => GetCountSyllablesInWord(word));
        }
        /// <summary>
        /// Gives 32 lowercase hex characters over the UTF-8 bytes. FetchURL uses it as the page
        /// fingerprint for exact duplicates.
        /// </summary>
        private string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "x2" writes each byte as two lowercase hex digits.
                    sb.Append(hashBytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Returns the first comma-separated piece of the Link headers that contains rel="next",
        /// with its '&lt;…&gt;' and parameters, not the bare URL. It returns null when the header
        /// exists without such a piece, and an empty string for non-2xx responses or no Link
        /// header.
        /// </summary>
        private string GetHTTPRelNextAttributeLink(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode && response.Headers.TryGetValues("Link", out var linkHeaders))
            {
                // Splitting on ',' also splits a URL that contains a comma.
                return linkHeaders.SelectMany(linkValue => linkValue.Split(','))
                                  .FirstOrDefault(link => link.Contains("rel=\"next\"", StringComparison.OrdinalIgnoreCase));
            }
            return string.Empty;
        }

        /// <summary>
        /// Same as GetHTTPRelNextAttributeLink, for rel="prev".
        /// </summary>
        private string GetHTTPRelPrevAttributeLink(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode && response.Headers.TryGetValues("Link", out var linkHeaders))
            {
                return linkHeaders.SelectMany(linkValue => linkValue.Split(','))
                                  .FirstOrDefault(link => link.Contains("rel=\"prev\"", StringComparison.OrdinalIgnoreCase));
            }
            return string.Empty;
        }
        /// <summary>
        /// Sum of GetCountSyllablesInWord over the given words.
        /// </summary>
        public int GetSyllableCount(string[] words)
        {
            int totalSyllables = 0;
            foreach (string word in words)
            {
                totalSyllables += GetCountSyllablesInWord(word);
            }
            return totalSyllables;
        }

        /// <summary>
        /// Counts runs of vowels, with 'y' included, in the lower-cased word, and returns at least
        /// 1. For example, "reading" has the runs "ea" and "i", giving 2, and "brr" has none,
        /// giving 1.
        /// </summary>
        public int GetCountSyllablesInWord(string word)
        {
            word = word.ToLower();
            int syllableCount = 0;
            bool prevCharIsVowel = false;
            for (int i = 0; i < word.Length; i++)
            {
                char currentChar = word[i];
                if (IsVowel(currentChar))
                {
                    if (!prevCharIsVowel)
                    {
                        syllableCount++;
                        prevCharIsVowel = true;
                    }
                }
                else
                {
                    prevCharIsVowel = false;
                    if (i == word.Length - 1 && currentChar == 'e')
                    {
                        syllableCount--;
                    }
                }
            }
            // Words with no vowel still count as one syllable.
            return Math.Max(syllableCount, 1);
        }
        /// <summary>
        /// True when the page text contains either phrase, ignoring case.
        /// </summary>
        private bool IsSoft404(string text)
        {
            // The second phrase uses the typographic apostrophe, so text with the ASCII apostrophe
            // does not match it.
            string[] soft404Checks = {
                  "Page Not Found",
                  "404 Page Can’t Be Found",
                };
            bool soft404 = false;
            foreach (var check in soft404Checks)
            {
                if (text.Contains(check, StringComparison.OrdinalIgnoreCase))
                {
                    soft404 = true;
                    break;
                }
            }
            return soft404;
        }
        /// <summary>
        /// 'y' counts as a vowel.
        /// </summary>
        public bool IsVowel(char c)
        {
            return "aeiouy".Contains(c);
        }

        /// <summary>
        /// Prefix test of the link's Page (with one leading "/") against each Disallow path.
        /// Example: with "/private" disallowed, "/private-x" is also blocked. Allow lines and
        /// wildcards are not interpreted.
        /// </summary>
        private bool GetBlockedByRobots(Link link)
        {
            // For example, Page "private/x" becomes "/private/x", which starts with the Disallow
            // path "/private".
            string slug = "/" + link.Page.TrimStart('/');
            foreach (string disallowedLink in _disallow)
            {
                if (slug.StartsWith(disallowedLink))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Collects Disallow paths from groups for "*" or for RobotName exactly. User-agent lines
        /// stacked above one rule set share it.
        /// </summary>
        private void ParseRobots(string robotsText)
        {
            // Rebuilds the list from scratch for each call.
            var lines = robotsText.Split('\n');
            _disallow = new List<string>();
            var correctBot = false;
            var agentLines = false;
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                if (trimmedLine.ToLower().StartsWith("user-agent"))
                {
                    // Consecutive User-agent lines keep a match made by an earlier one. A
                    // User-agent line after rules starts a new group. For example, "User-agent:
                    // *", "Disallow: /a", "User-agent: other", "Disallow: /b" yields only "/a".
                    correctBot = correctBot && agentLines;
                    agentLines = true;
                    var kvp = trimmedLine.Split(':');
                    if (kvp.Length > 1)
                    {
                        var userAgent = kvp[1].Trim();
                        if (userAgent == "*"
                             | userAgent == this.RobotName)
                        {
                            correctBot = true;
                        }
                    }
                }

                // A rule line ends the run of User-agent lines for the current group.
                if (trimmedLine.ToLower().StartsWith("allow") || trimmedLine.ToLower().StartsWith("disallow"))
                {
                    agentLines = false;
                }

                if (trimmedLine.ToLower().StartsWith("disallow") & correctBot)
                {
                    // Splitting on every ':' keeps only the text up to the second colon of a
                    // Disallow line.
                    var kvp = trimmedLine.Split(':');
                    if (kvp.Length > 1)
                    {
                        var disallowed = kvp[1].Trim();
                        if (disallowed != "")
                        {
                            _disallow.Add(disallowed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches robots.txt from the start URL's scheme and host. A 200, also after a single
        /// 301/302 hop to the address the redirect names, stores and parses the text. Any other
        /// status records that there is no robots file, and the site row is saved in every case.
        /// </summary>
        private async Task GetRobots(Link startUrl)
        {
            // robots.txt is read from the root of the start URL's host, not from a subfolder start
            // path.
            string url = startUrl.Protocol + startUrl.Domain + "/" + "robots.txt";
            // Sent outside `_stateLock`, because no CrawlLink runs yet. A network failure throws
            // to StartCrawl, which ends the crawl.
            var response = await _client.GetAsync(url);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                string result = await response.Content.ReadAsStringAsync();
                _site.HasRobots = true;
                _site.RobotsText = result;
                ParseRobots(_site.RobotsText);
            }

            else if (response.StatusCode == HttpStatusCode.Found ||
              response.StatusCode == HttpStatusCode.Moved)
            {
                // A relative Location is resolved against the robots URL. The second response is
                // read whatever its status, and only a 200 keeps its text.
                HttpResponseMessage redirectResponse = await _client.GetAsync(new Uri(new Uri(url), response.Headers.Location));
                string result = await redirectResponse.Content.ReadAsStringAsync();
                _site.HasRobots = redirectResponse.StatusCode == HttpStatusCode.OK;
                _site.RobotsText = _site.HasRobots ? result : "";
                ParseRobots(_site.RobotsText);
            }
            else
            {
                _site.HasRobots = false;
            }


            // Saved even when there is no robots file, so HasRobots is stored as false.
            Db.Sites.Update(_site);
        }
        /// <summary>
        /// Returns whether the URL's path has at least one segment, and the path itself. For
        /// example, a start URL with the path "/shop/items" gives (true, "/shop/items"). An
        /// unparsable URL gives (false, "").
        /// </summary>
        public (bool, string) CheckAndParseDomainForSubfolder(string url)
        {
            string subfolders = string.Empty;

            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                subfolders = uri.AbsolutePath;

                string removedDomain = subfolders;

                return (removedDomain.Split('/', StringSplitOptions.RemoveEmptyEntries).Length >= 1, subfolders);
            }

            return (false, "");
        }

        public static bool IsUrlPartOf(string mainUrl, string urlToCheck)
        {
            mainUrl = NormalizeUrl(mainUrl);
            urlToCheck = NormalizeUrl(urlToCheck);

            return urlToCheck.Contains(mainUrl);
        }

        /// <summary>
        /// Drops everything up to "://", then the query and fragment from whichever comes first,
        /// and ends the result with a slash.
        /// </summary>
        private static string NormalizeUrl(string url)
        {
            int protocolIndex = url.IndexOf("://");
            if (protocolIndex != -1)
            {
                url = url.Substring(protocolIndex + 3);
            }
            int queryIndex = url.IndexOf('?');
            int fragmentIndex = url.IndexOf('#');
            // The cut is at the first '?' or '#', whichever is earlier. Missing ones count as the
            // end of the string.
            int endIndex = Math.Min(queryIndex != -1 ? queryIndex : url.Length,
                               fragmentIndex != -1 ? fragmentIndex : url.Length);
            url = url.Substring(0, endIndex);
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            return url;
        }

        /// <summary>
        /// Patterns are one per line, split on Environment.NewLine and trimmed. Any match lets the
        /// URL in, and an empty setting lets every URL in. An invalid pattern makes Regex.IsMatch
        /// throw inside CheckAddLink.
        /// </summary>
        public static bool CheckIncludeRegex(string url, string regexPatterns)
        {
            if (!string.IsNullOrEmpty(regexPatterns))
            {
                var patterns = regexPatterns.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var pattern in patterns)
                {
                    string cleanedPattern = pattern.Trim();

                    if (Regex.IsMatch(url, cleanedPattern))
                    {
                        return true;
                    }
                }
            
                return false;
            }
            return true;
        }
        /// <summary>
        /// The opposite of CheckIncludeRegex: any matching pattern rejects the URL, and an empty
        /// setting rejects none.
        /// </summary>
        public static bool CheckExcludeRegex(string url, string regexPatterns)
        {
            if (!string.IsNullOrEmpty(regexPatterns))
            {
                var patterns = regexPatterns.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var pattern in patterns)
                {
                    string cleanedPattern = pattern.Trim();

                    if (Regex.IsMatch(url, cleanedPattern))
                    {
                        return false;
                    }
                }
            
                return true;
            }
            return true;
        }
        /// <summary>
        /// Resolves a URL against the start URL, for sitemap entries.
        /// </summary>
        public Link ParseLink(string url)
        {
            return _parser.ParseLink(url, StartUrl);
        }

        /// <summary>
        /// Records afresh the sitemap URLs that are not yet among the crawled links, comparing them
        /// without www and without a trailing slash. Once any are given, IsValidateSitemap makes
        /// StartCrawl queue them.
        /// </summary>
        public void CompareSitemapUrls(List<string> sitemapUrls)
        {
            SitemapUrls = sitemapUrls;
            SitemapLinksNotInCrawl.Clear();
            if (SitemapUrls.Count > 0)
            {
                IsValidateSitemap = true;
                foreach (var url in SitemapUrls)
                {
                    // Compares each sitemap URL with every known key, so the cost grows with
                    // sitemap size times link count.
                    if (!Links.Any(x => CleanUrl(x.Key) == CleanUrl(url)))
                    {
                        // The duplicate test here uses the raw URL, not the cleaned form.
                        if (SitemapLinksNotInCrawl == null || !SitemapLinksNotInCrawl.Any(x => x.Url == url))
                        {
                            SitemapLinksNotInCrawl.Add(ParseLink(url));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Splits the crawled links that appear in the sitemap into valid ones, status below 400,
        /// and errors, status above 400. A status of exactly 400 falls in neither. ValidLinks and
        /// the error count are reset first.
        /// </summary>
        public void GetValidateUrls()
        {
            ValidLinks.Clear();
            ErrorSitemapUrlsCount = 0;
            if (Links.Count > 0)
            {
                foreach (var link in Links)
                {
                    // The key is UrlWithoutAnchor, cleaned the same way as the sitemap URL.
                    if (SitemapUrls.Any(x => CleanUrl(x) == CleanUrl(link.Key) && link.Value.StatusCode < 400))
                    {
                        ValidLinks.Add(link.Value);
                    }
                    else if (SitemapUrls.Any(x => CleanUrl(x) == CleanUrl(link.Key) && link.Value.StatusCode > 400))
                    {
                        ErrorSitemapUrlsCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the sitemap links whose crawled status is above 400, without touching ValidLinks
        /// or ErrorSitemapUrlsCount.
        /// </summary>
        public Int32 GetValidateUrls2()
        {
            Int32 count = 0;
            if (Links.Count > 0)
            {
                foreach (var link in Links)
                {
                    if (SitemapUrls.Any(x => CleanUrl(x) == CleanUrl(link.Key) && link.Value.StatusCode > 400))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        private static string CleanUrl(string url)
        {
            url = url.Replace("http://www.", "http://", StringComparison.OrdinalIgnoreCase)
                     .Replace("https://www.", "https://", StringComparison.OrdinalIgnoreCase);
            url = url.EndsWith("/") ? url.Substring(0, url.Length - 1) : url;

            return url;
        }

        /// <summary>
        /// Belrolia must be assigned before any status text is looked up, or this call throws.
        /// </summary>
        public string Term(string term)
        {
            return this.Belrolia.Term(term);
        }
        /// <summary>
        /// Scores each pair of 200-status pages by the words they share. Every such page is
        /// compared with every other, so the work grows with the square of the page count. Matches
        /// at or above NearDuplicatesThresholdLimit are written to the outer page: the partner ids
        /// with scores, the number of matches and the mean score. The shared words go to
        /// NearDuplicateWordsCollection. Finally the given dictionary becomes `_pageInfos`.
        /// </summary>
        public void GetDuplicateContentData(Dictionary<Link, PageInfo> pageInfo)
        {
            // Filtered on the link's status code. The query is evaluated again by each loop that
            // reads it.
            var nonEmptyPage = pageInfo.Where(x => x.Key.StatusCode == 200);
            foreach (var outloop in nonEmptyPage)
            {
                // Words of the cleaned text, with the empty pieces left by repeated spaces
                // removed.
                string[] words = CleanText(outloop.Value.Page.RenderedHtml).Split(' ');
                words = words.Where(item => !String.IsNullOrEmpty(item)).ToArray();
                foreach (var innerloop in nonEmptyPage)
                {
                    if (outloop.Key.Url != innerloop.Key.Url)
                    {
                        string[] wordsTmp = CleanText(innerloop.Value.Page.RenderedHtml).Split(' ');
                        wordsTmp = wordsTmp.Where(item => !String.IsNullOrEmpty(item)).ToArray();
                        // Only words of four or more characters are compared. Intersect also
                        // removes repeats, so a shared word counts once.
                        var intersect = words.Where(word => word.Length >= Convert.ToInt32(4)).ToList().Intersect(wordsTmp.Where(word => word.Length >= Convert.ToInt32(4)).ToList());

                        double nearMatched = Convert.ToDouble(intersect.Count());
                        // The mean word count uses all words, short ones included, with integer
                        // division. For example, 301 and 200 words give 250.
                        double sum = (words.Count() + wordsTmp.Count()) / 2;
                        if (sum != 0)
                        {
                            // With 50 shared long words and a mean of 250: 50 / 250 × 100 = 20.00.
                            double similarityScore = Math.Round(nearMatched / sum * 100, 2);
                            // The threshold defaults to 0, which makes every pair with words a
                            // match.
                            if (similarityScore >= Settings.NearDuplicatesThresholdLimit)
                            {
                                this.NearDuplicateCount++;
                                this.ClosestSimilarityMatch.Add(similarityScore);
                                // Builds a comma list of "partnerId-score" entries and appends to
                                // any value already present.
                                outloop.Value.Page.NearDuplicatePagesIdsWithPercentage = String.IsNullOrEmpty(outloop.Value.Page.NearDuplicatePagesIdsWithPercentage) ? $"{innerloop.Value.Page.Id}-{similarityScore}" : outloop.Value.Page.NearDuplicatePagesIdsWithPercentage + $",{innerloop.Value.Page.Id}-{similarityScore}";
                                // The first match for a page creates its list, and later matches
                                // add to it.
                                if (this.NearDuplicateWordsCollection.TryGetValue(outloop.Value.Page.Id, out List<KeyValuePair<int, string>> words2))
                                {
                                    words2.Add(new KeyValuePair<int, string>(innerloop.Value.Page.Id, String.Join(",", intersect)));
                                }
                                else
                                {
                                    this.NearDuplicateWordsCollection.TryAdd(outloop.Value.Page.Id, new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(innerloop.Value.Page.Id, String.Join(",", intersect)) });
                                }

                            }
                        }

                    }
                }
                // Mean of this page's match scores. A page with no matches keeps its earlier
                // value.
                if (ClosestSimilarityMatch.Count > 0)
                {
                    var average = this.ClosestSimilarityMatch.Average();
                    outloop.Value.Page.ClosestSimilarityMatch = average;
                }
                outloop.Value.Page.NoNearDuplicates = this.NearDuplicateCount;
                // Both per-page counters are reset before the next outer page.
                this.ClosestSimilarityMatch.Clear();
                this.NearDuplicateCount = 0;
                this.CompletePageAnalysisCount++;
            }
            // Replaces the crawl's dictionary with the one scored here.
            this._pageInfos = pageInfo;

        }
        /// <summary>
        /// Every character outside ASCII letters and digits becomes a space, so accented letters
        /// split words. The text is then lower-cased.
        /// </summary>
        public string CleanText(string text)
        {
            text = Regex.Replace(text, @"[^a-zA-Z0-9]", " ");
            text = text.ToLower();
            return text;
        }
        /// <summary>
        /// Settings a crawl reads. The shown code reads LimitCrawl, LimitDepth,
        /// LimitRedirectsFollowing, LimitPageSize, RequestCount, CrawlImages, RespectRobotsText,
        /// CrawlType, the two regex lists and NearDuplicatesThresholdLimit.
        /// </summary>
        public class CrawlSettings
        {
            /// <summary>
            /// 0 means no limit in CheckAddLink and StartCrawl.
            /// </summary>
            public int LimitCrawl { get; set; } = 500;
            public int EliteLimitCrawl { get; set; } = 1500;
            /// <summary>
            /// Pages with CrawlDepth up to and including this value are stored and followed.
            /// </summary>
            public int LimitDepth { get; set; } = 5;
            public int LimitFolderDepth { get; set; } = 5;
            public int LimitQueryStrings { get; set; } = 5;
            /// <summary>
            /// 0 means no cap. Otherwise a chain stops once a link's redirect count reaches this
            /// value.
            /// </summary>
            public int LimitRedirectsFollowing { get; set; } = 5;
            public int LimitUrlsPerLink { get; set; } = 10000;
            public bool CheckDuplicatesIndexable { get; set; }
            /// <summary>
            /// Minimum similarity score, in percent, for a near-duplicate match. It defaults to 0.
            /// </summary>
            public int NearDuplicatesThresholdLimit { get; set; }
            public int EliteLimitUrlsPerLink { get; set; } = 1500;
            /// <summary>
            /// In KB, compared with Content-Length divided by 1024.
            /// </summary>
            public int LimitPageSize { get; set; } = 50000;
            /// <summary>
            /// Copied into `_maxSlots`, the number of links crawled at once.
            /// </summary>
            public int RequestCount { get; set; } = 4;
            public bool CrawlImages { get; set; } = true;
            public bool RespectRobotsText { get; set; } = true;
            /// <summary>
            /// Compared by equality with "exactUrl" and by substring with "subfolder" and
            /// "customUrl". The default matches none of them, so links take the general branch of
            /// CheckAddLink.
            /// </summary>
            public string CrawlType { get; set; } = "SubDomains";
            /// <summary>
            /// Patterns one per line. Empty means no restriction.
            /// </summary>
            public string CrawlIncludeRegex { get; set; } = string.Empty;
            public string CrawlExcludeRegex { get; set; } = string.Empty;
            public string Name { get; set; } = string.Empty;
            public string AgencyName { get; set; } = string.Empty;
            public string Email { get; set; } = string.Empty;
            public string LogoUrl { get; set; } = "Images/icon-logo.png";
        }
        /// <summary>
        /// Result of one fetch or replay. The empty PageInfo returned for redirects, oversize and
        /// non-HTML responses has IsPage false and null Page, Headers and lists, so readers check
        /// IsPage first.
        /// </summary>
        public class PageInfo
        {
            public Link Link;
            /// <summary>
            /// True only for parsed HTML pages and replayed pages.
            /// </summary>
            public bool IsPage { get; set; }
            public Page Page { get; set; }
            public List<LinkHeader> Headers { get; set; }
            public Dictionary<string, string> Cookies { get; set; } = new Dictionary<string, string>();
            public List<Link> Links { get; set; }
            public List<(string, string)> Headings { get; set; }
            public List<(Link link, Image image, PageImage pageImage)> Images { get; set; }
            public List<Link> Css { get; set; }
            public List<Link> Js { get; set; }
            public List<Link> Media { get; set; }
            public HttpResponseMessage Message { get; set; }
            public List<PageLink> PageLinks { get; set; }
        }



    }


}
