/*
 * Crawls small sites served by TestSite and checks what the crawler stored: the Links, Pages and
 * PageLinks rows, the Site's in-memory dictionaries and, in one test, the views that read them.
 * The constructor writes depth, size and redirect limits into the static Globals.Settings before
 * every test, and Dispose deletes those keys again. Tests share static state: Globals.Settings,
 * Controller.Spider, Controller's NewLink event and Globals.TimerStateChange. Rows turns database
 * rows into path strings, so a whole crawl, a paused and resumed crawl, and a reload from the
 * database can all be checked against the same SmallSiteRows. The Parser tests call ParseLink and
 * GetLinks directly on HTML strings, with no server.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Spider;
using Tarantula_MAUI;
using TarantulaDb;
using static TarantulaDb.LinkManager;
using Page = TarantulaDb.PageManager.Page;
using PageLink = TarantulaDb.PageLinkManager.PageLink;
using Globals = Tarantula_MAUI.Globals;

namespace Tarantula.Tests;

/// <summary>Each test crawls with the settings below, saved as the settings view would; the defaults come back after it.</summary>
public class CrawlTests : IDisposable
{
    /// <summary>
    /// Every key a test in this class writes with Settings.Update; Dispose deletes only these, so a
    /// new key written by a test must be added here or its value carries into the next test.
    /// </summary>
    static readonly string[] SettingKeys = { "DepthLimit", "PageSizeLimit", "RedirectsFollowingLimit", "RespectRobotsTxt", "CrawlType", "CrawlExcludeRegex" };

    public CrawlTests()
    {
        // Globals.Settings is static and outlives each test instance, so the services are
        // registered only when it has no value yet; the lines below rely on that registration to
        // set it.
        if (Globals.Settings == null)
            new ServiceCollection().AddTarantula();
        // With these limits the expected rows show /deep/d2.html (depth 2) fetched but not stored
        // as a page, and /big.html (over 3000 characters) marked Notcrawled_SizeExceeded, while
        // every smaller page is crawled.
        Globals.Settings.Update("DepthLimit", 1);
        Globals.Settings.Update("PageSizeLimit", 1);
        Globals.Settings.Update("RedirectsFollowingLimit", 2);
    }

    public void Dispose()
    {
        // Runs after every test and deletes all six keys whether or not that test wrote them; a
        // key with no row deletes nothing.
        foreach (var key in SettingKeys) Globals.Settings.DbConn.Execute("DELETE FROM Setting WHERE Key = ?", key);
    }

    /// <summary>
    /// A start page with relative and root-relative links, a chain of two redirects, a path that
    /// robots.txt disallows, an oversize page, an image and a stylesheet; /deep/ pages go one
    /// level further each.
    /// </summary>
    static TestSite SmallSite()
    {
        // The site is created before the Add chain because the redirect Location headers are built
        // from its Url.
        var site = new TestSite();
        // Because robots.txt disallows /private/, x.html shows up in the expected rows only as a
        // page link with "(no link)".
        site.Add("/robots.txt", "User-agent: *\nDisallow: /private/", "text/plain")
            .Add("/", """<html><head><title>Home</title><link rel="stylesheet" href="/css/site.css"></head><body><h1>Home</h1><a href="deep/d1.html">D1</a> <a href="/old">Old</a> <a href="/private/x.html">X</a> <a href="big.html">Big</a> <img src="img/logo.png" alt="logo"></body></html>""")
            .Add("/old", "", status: 301, headers: new() { ["Location"] = site.Url + "older" })
            .Add("/older", "", status: 302, headers: new() { ["Location"] = site.Url + "b.html" })
            .Add("/b.html", "<html><body>B</body></html>")
            .Add("/big.html", "<html><body>" + new string('x', 3000) + "</body></html>")
            .Add("/deep/d1.html", """<html><head><title>D1</title></head><body><a href="d2.html">D2</a> <a href="/">Home</a> <img src="pic.png" alt="pic"></body></html>""")
            .Add("/deep/d2.html", """<html><head><title>D2</title></head><body><a href="d3.html">D3</a></body></html>""")
            .Add("/deep/d3.html", "<html><body>D3</body></html>")
            .Add("/private/x.html", "<html><body>X</body></html>")
            .Add("/img/logo.png", "PNG", "image/png")
            .Add("/deep/pic.png", "PNG", "image/png")
            .Add("/css/site.css", "body{}", "text/css");
        // The caller owns the returned site and disposes it with using, which stops it from
        // serving.
        return site;
    }

    /// <summary>Starts a crawl as the header does and pauses it at the first link found on the start page.</summary>
    static async Task PausedCrawl(string url)
    {
        // InitCrawl comes first because the pause handler and the assertion below read the
        // Controller's new Spider.
        Controller.InitCrawl(url);
        // The start URL is the first link reported, so the handler skips it and pauses at the
        // first link found on that page.
        Action<Link> pause = link => { if (link.Url != url) Controller.PauseCrawl(); };
        Controller.NewLink += pause;
        await Controller.Crawl();
        // NewLink is a static event, so a handler left attached would pause the crawls of later
        // tests.
        Controller.NewLink -= pause;
        // Confirms the crawl stopped because of the pause and not because it ended; otherwise the
        // resume tests would check nothing.
        Assert.False(Controller.Spider.IsEnded);
    }

    /// <summary>The Links, Pages and PageLinks rows by path, so that runs can be compared whatever the row ids.</summary>
    static string[] Rows(Site spider)
    {
        // All three tables are read through the Links connection, so they come from the crawl's
        // one database.
        var conn = spider.Db.Links.DbConn;
        var links = conn.Table<Link>().ToList();
        var pages = conn.Table<Page>().ToList();
        // For example, a Page row whose LinkId belongs to the "/" link, with InLinksCount 1,
        // becomes "page / in 1". A PageLink whose LinkId matches no Link row falls back to the
        // path of its own Url plus "(no link)". Single throws if two links share an id, so
        // duplicate ids fail the test instead of being hidden.
        return links.Select(l => $"link {l.Page} {l.CrawlStatus} {l.StatusCode} {l.CrawlDepth}")
            .Concat(pages.Select(p => $"page {links.Single(l => l.Id == p.LinkId).Page} in {p.InLinksCount}"))
            .Concat(conn.Table<PageLink>().ToList().Select(pl => $"pagelink {links.Single(l => l.Id == pages.Single(p => p.Id == pl.PageId).LinkId).Page} -> {links.SingleOrDefault(l => l.Id == pl.LinkId)?.Page ?? new Uri(pl.Url).AbsolutePath + " (no link)"}"))
            .OrderBy(x => x).ToArray();
    }

    /// <summary>
    /// Nine link rows, matching the TotalLinksCount of 9 asserted with them. Only / and
    /// /deep/d1.html have page rows, and /deep/d3.html, /b.html and /private/x.html have no link
    /// row.
    /// </summary>
    static readonly string[] SmallSiteRows =
    {
        "link / Crawled 200 0",
        "link /big.html Notcrawled_SizeExceeded 0 1",
        "link /css/site.css Crawled 200 0",
        "link /deep/d1.html Crawled 200 1",
        "link /deep/d2.html Crawled 200 2",
        "link /deep/pic.png Crawled 200 0",
        "link /img/logo.png Crawled 200 0",
        "link /old Crawled 301 1",
        "link /older Crawled 302 1",
        "page / in 1",
        "page /deep/d1.html in 1",
        "pagelink / -> /big.html",
        "pagelink / -> /css/site.css",
        "pagelink / -> /deep/d1.html",
        "pagelink / -> /img/logo.png",
        "pagelink / -> /old",
        "pagelink / -> /private/x.html (no link)",
        "pagelink /deep/d1.html -> /",
        "pagelink /deep/d1.html -> /deep/d2.html",
        "pagelink /deep/d1.html -> /deep/pic.png",
    };

    [Fact]
    public async Task CrawlOfASmallSiteStoresTheRightRowsAndCounts()
    {
        // Disposing the site at the end of the test stops it from serving.
        using var site = SmallSite();

        var spider = await TestApp.Crawl(site.Url);

        Assert.Equal(SmallSiteRows, Rows(spider));
        // Nine links found and none pending means the crawl finished the whole queue.
        Assert.Equal((9, 0), (spider.TotalLinksCount, spider.PendingLinksCount));
        Assert.Equal(new[] { "/", "/deep/d1.html" }, spider.PageInfos.Keys.Select(l => l.Page).OrderBy(x => x));
        // PageHeadings is keyed by page id and holds (tag, text) pairs; Home's only heading is its
        // h1.
        Assert.Equal(new[] { ("h1", "Home") }, spider.PageHeadings[spider.Pages[site.Url].Id]);
        Assert.Equal("Home", spider.Db.PageHeadings.Get(spider.Pages[site.Url].Id).Single().Text);
        // 3 is the length of the "PNG" body served for the logo.
        Assert.Equal(3, spider.Links[site.Url + "img/logo.png"].ImageSize);
        var headers = spider.Db.LinkHeaders.Get(spider.Links[site.Url].Id).ToList();
        Assert.Contains(headers, h => h.Header == "Content-Type" && h.Setting.Trim() == "text/html");
        // The same LinkHeaders rows also hold a User-Agent entry; both values are compared after
        // Trim.
        Assert.Equal("TARANTULA SEO SPIDER", headers.Single(h => h.Header == "User-Agent").Setting.Trim());
        Assert.Empty(spider.Db.Errors.Get());
        // No page has a sentence, so none has a reading-ease score to rate as difficult.
        Assert.All(spider.Pages.Values, p => Assert.False(p.ReadabilityDifficult));
    }

    [Fact]
    public async Task CustomCrawlLeavesOutTheLinksMatchingAnyExcludeRule()
    {
        using var site = SmallSite();
        // CrawlType and CrawlExcludeRegex are both in SettingKeys, so Dispose removes them after
        // this test.
        Globals.Settings.Update("CrawlType", "customUrl");
        // Rules are separated by newlines. "deep/.*" removes d1.html, d2.html and pic.png, and
        // "big" removes big.html, which leaves the five links asserted below.
        Globals.Settings.Update("CrawlExcludeRegex", "deep/.*" + Environment.NewLine + "big");

        var spider = await TestApp.Crawl(site.Url);

        Assert.Equal(new[] { "/", "/css/site.css", "/img/logo.png", "/old", "/older" }, spider.Db.Links.GetLinks().Select(l => l.Page).OrderBy(x => x));
    }

    [Fact]
    public async Task PauseThenResumeEndsWithTheSameRowsAsAWholeCrawl()
    {
        using var site = SmallSite();

        await PausedCrawl(site.Url);
        // ResumeCrawl alone does not restart the crawl; Crawl has to be awaited again.
        Controller.ResumeCrawl();
        await Controller.Crawl();
        // Rows are read only after WaitForEnd, so links still in flight are stored before the
        // comparison.
        await TestApp.WaitForEnd();

        // Matching the whole-crawl rows exactly shows that links crawled before the pause are not
        // stored a second time.
        Assert.Equal(SmallSiteRows, Rows(Controller.Spider));
        Assert.Equal((9, 0), (Controller.Spider.TotalLinksCount, Controller.Spider.PendingLinksCount));
    }

    [Fact]
    public async Task LoadOfAnExistingCrawlReplaysItsPagesWithoutNewRows()
    {
        using var site = SmallSite();
        var crawled = await TestApp.Crawl(site.Url);

        // InitCrawl with the same URL sets up a new Spider over the database the first crawl
        // wrote.
        Controller.InitCrawl(site.Url);
        Assert.True(Controller.Spider.FoundDbExisting);
        // These flags and LimitCrawl are set before CrawlFromDb runs, as a load of a saved crawl
        // sets them.
        Controller.Spider.IsCrawlFromDb = true;
        Controller.Spider.IsResume = true;
        Controller.Spider.Settings.LimitCrawl = 0;
        // Task.Run runs CrawlFromDb on a pool thread, and the test awaits it.
        await Task.Run(Controller.CrawlFromDb);
        await TestApp.WaitForEnd();

        // Each line includes row ids, so the replay must rebuild the same Link and Page ids,
        // titles, headings and images, and not only the same URLs.
        string[] Infos(Site s) => s.PageInfos.Select(x => $"{x.Key.Id} {x.Key.Url} {x.Value.Page.Id} {x.Value.Page.Title}")
            .Concat(s.Pages.Select(x => $"page {x.Key} {x.Value.Id}"))
            .Concat(s.PageHeadings.SelectMany(x => x.Value.Select(h => $"heading {x.Key} {h}")))
            .Concat(s.PageImages.SelectMany(x => x.Value.Select(i => $"image {x.Key} {i.ImageId}")))
            .OrderBy(x => x).ToArray();
        Assert.Equal(Infos(crawled), Infos(Controller.Spider));
        // The replayed Home page gets back its one stylesheet from the stored rows.
        Assert.Equal(new[] { site.Url + "css/site.css" }, Controller.Spider.PageInfos.Single(x => x.Key.Url == site.Url).Value.Css.Select(l => l.Url));
        // The replay adds no rows to the database.
        Assert.Equal(SmallSiteRows, Rows(Controller.Spider));
        Assert.Equal((9, 0), (Controller.Spider.TotalLinksCount, Controller.Spider.PendingLinksCount));
    }

    [Fact]
    public async Task LoadOfAPausedCrawlCrawlsWhatWasLeftOnce()
    {
        using var site = SmallSite();
        await PausedCrawl(site.Url);
        // Only after this delay does the new InitCrawl read a database in which the pre-pause
        // links are complete.
        await Task.Delay(1000); // the links taken before the pause finish, as before the app is closed

        Controller.InitCrawl(site.Url);
        Controller.Spider.IsCrawlFromDb = true;
        Controller.Spider.IsResume = true;
        Controller.Spider.Settings.LimitCrawl = 0;
        await Task.Run(Controller.CrawlFromDb);
        await TestApp.WaitForEnd();

        // Links left pending at the pause are crawled once; a second crawl of any of them would
        // add rows or break Single in Rows.
        Assert.Equal(SmallSiteRows, Rows(Controller.Spider));
        Assert.Equal((9, 0), (Controller.Spider.TotalLinksCount, Controller.Spider.PendingLinksCount));
        Assert.Equal(new[] { "/", "/deep/d1.html" }, Controller.Spider.PageInfos.Keys.Select(l => l.Page).OrderBy(x => x));
    }

    [Fact]
    public void RelativeLinksResolveAgainstTheCurrentPage()
    {
        // A Parser built directly from default CrawlSettings, so no crawl or server is involved.
        var parser = new Parser(new Site.CrawlSettings()) { Belrolia = new Belrolia.Belrolia("en") };
        var root = parser.ParseLink("https://site.test/");
        // The page is parsed against the root, so relative links on it resolve from /blog/.
        var page = parser.ParseLink("https://site.test/blog/post.html", root);
        // Set to 2 so the links found on this page must come out at depth 3.
        page.CrawlDepth = 2;
        var doc = new HtmlAgilityPack.HtmlDocument();
        doc.LoadHtml("""<html><body><a href="next.html">Next</a> <a href="/about.html">About</a> <a href="archive/2020.html">2020</a> <img src="img/a.png"></body></html>""");

        // GetLinks returns eight values; only links (first) and pageLinks (seventh) are checked
        // here.
        var (links, _, _, _, _, _, pageLinks, _) = parser.GetLinks(doc, page, root);

        // "next.html" and "archive/2020.html" resolve from the page's folder /blog/, while
        // "/about.html" resolves from the host root. Only anchors are listed here; the image is
        // not.
        Assert.Equal(new[] { "https://site.test/blog/next.html", "https://site.test/about.html", "https://site.test/blog/archive/2020.html" }, links.Select(l => l.Url));
        Assert.All(links, l => Assert.Equal(3, l.CrawlDepth));
        // The image is the last page link, resolved from /blog/ like the relative anchors.
        Assert.Equal("https://site.test/blog/img/a.png", pageLinks.Last().Url);
        Assert.Equal("https://site.test/about.html", parser.ParseLink("/about.html", root).Url);
    }

    [Fact]
    public void SubdomainCrawlTypesLinksByTheirHostAndPercentEncodedLinksAreFlagged()
    {
        // Subdomains crawl type: links are typed by their host.
        var parser = new Parser(new Site.CrawlSettings { CrawlType = "subdomains" }) { Belrolia = new Belrolia.Belrolia("en") };
        var root = parser.ParseLink("https://site.test/");
        var doc = new HtmlAgilityPack.HtmlDocument();
        doc.LoadHtml("""<html><body><a href="https://blog.site.test/">Blog</a> <a href="https://other.test/share?u=site.test">Share</a></body></html>""");

        var (links, _, _, _, _, _, _, _) = parser.GetLinks(doc, root, root);

        // blog.site.test counts as Internal. other.test is External even though its query string
        // contains "site.test", so the type depends on the host alone.
        Assert.Equal(new[] { LinkManager.Type.Internal, LinkManager.Type.External }, links.Select(l => l.Type));
        // Only the URL holding %20 is flagged.
        Assert.Equal((true, false), (parser.ParseLink("https://site.test/a%20b.html", root).HasUrlEncoding, parser.ParseLink("https://site.test/about.html", root).HasUrlEncoding));
    }

    /// <summary>
    /// Home has one canonical, an hreflang alternate, one description over 155 characters with commas, two keywords
    /// tags, a stylesheet, a script and a Last-Modified header; /a.html has no description, one
    /// keywords tag of three words, a canonical to Home and two sentences of four words and six
    /// syllables; /hard.html has two short sentences of longer words. Each value is read where its tab,
    /// view or chart reads it.
    /// </summary>
    [Fact]
    public async Task CrawlStoresPageDataAsItsReadersReadIt()
    {
        using var site = new TestSite();
        // The description is "Home, sweet home" (16 characters) plus 12 × ", garden tools" (14
        // each), 184 characters in all, over the 155 limit.
        site.Add("/", $"""<html><head><link rel="canonical" href="{site.Url}"><link rel="alternate" hreflang="fr" href="{site.Url}fr/"><meta name="description" content="Home, sweet home{string.Concat(Enumerable.Repeat(", garden tools", 12))}"><meta name="keywords" content="home"><meta name="keywords" content="sweet"><link rel="stylesheet" href="/s.css"><script src="/app.js"></script></head><body>One two three. Four five six. <a href="a.html">A</a> <a href="hard.html">Hard</a></body></html>""",
                headers: new() { ["Last-Modified"] = "Sun, 13 Dec 2026 21:00:00 GMT" })
            .Add("/a.html", $"""<html><head><meta name="keywords" content="garden, tools, spade"><link rel="canonical" href="{site.Url}"></head><body>Happy cat. Happy dog.</body></html>""")
            .Add("/hard.html", """<html><head><meta name="description" content="Hard"></head><body>Modern travel costs money. Careful planning helps.</body></html>""")
            .Add("/s.css", "body{}", "text/css")
            .Add("/app.js", "var a;", "application/javascript");

        var spider = await TestApp.Crawl(site.Url);
        var home = spider.Pages[site.Url];
        var info = spider.PageInfos.Values.Single(i => i.Page.Id == home.Id);

        // Resources are listed in document order: the stylesheet before the script.
        Assert.Equal(new[] { site.Url + "s.css", site.Url + "app.js" }, spider.PageResources[home.Id].Select(l => l.Url));
        // The page info splits the two resources by kind, while the database holds both as two
        // rows.
        Assert.Equal((1, 1, 2), (info.Css.Count, info.Js.Count, spider.Db.PageResources.Get(home.Id).Count()));
        var headers = spider.Db.LinkHeaders.Get(spider.Links[site.Url].Id);
        Assert.Equal("Sun, 13 Dec 2026 21:00:00 GMT", headers.Single(h => h.Header == "Last-Modified").Setting.Trim());
        Assert.Equal((true, false), (home.Canonical, home.MultipleCanonicals));
        Assert.Contains(site.Url, home.CanonicalLink);
        Assert.True(home.AverageWordsPerSentence > 0);
        var a = spider.Pages[site.Url + "a.html"];
        // Home has two keywords tags, so it is flagged. /a.html has one tag with three words and
        // is not.
        Assert.Equal((true, false), (home.MultipleMetaKey, a.MultipleMetaKey));
        // /a.html's canonical points to another URL, Home, so it is canonicalized; Home's
        // canonical points to itself.
        Assert.Equal((false, true), (home.Canonicalized, a.Canonicalized));
        // 206.835 - 1.015 * 4/2 words per sentence - 84.6 * 6/4 syllables per word.
        Assert.Equal(77.905, a.FleschReadingEaseScore, 6);
        Assert.All(spider.Pages.Values, p => Assert.False(p.IsAmp));
        // Words of one syllable read easily; words of nearly two, as in /hard.html, read as difficult.
        Assert.Equal((false, false, true), (home.ReadabilityDifficult, a.ReadabilityDifficult, spider.Pages[site.Url + "hard.html"].ReadabilityDifficult));

        // The views rendered below use the shared timer, so it is created here if no earlier test
        // has done so.
        Globals.TimerStateChange ??= new System.Timers.Timer(Globals.REFRESH_WAIT);
        using var ctx = TestApp.NewContext();
        // Finds the Hreflang table row whose second cell is Home's URL and checks that it shows
        // the fr alternate.
        Assert.Contains(site.Url + "fr/", ctx.Render<Tarantula_MAUI.Views.MainArea.Hreflang>().FindAll("tbody tr").Single(tr => tr.Children[1].TextContent.Trim() == site.Url).TextContent);
        ctx.Render<Tarantula_MAUI.Views.Pages.BottomRightPanel>(p => p.Add(x => x.Type, "metadescription").Add(x => x.SelectBottomRightPanel, "Overview"));
        // The chart data is the second argument of the last createBarChart call: a JSON array of
        // Type/Count objects.
        var bars = Newtonsoft.Json.Linq.JArray.Parse((string)ctx.JSInterop.Invocations.Last(i => i.Identifier == "createBarChart").Arguments[1]);
        // Missing is 1 (/a.html; /hard.html has "Hard"), Multiple is 0, and Over 155 characters is
        // 1 (Home, at 184).
        Assert.Equal((1, 0, 1), ((int)bars.Single(b => (string)b["Type"] == "Missing")["Count"], (int)bars.Single(b => (string)b["Type"] == "Multiple")["Count"], (int)bars.Single(b => (string)b["Type"] == "Over 155 characters")["Count"]));
    }

    [Fact]
    public async Task RobotsFileMovedToAnotherHostIsReadWhereTheRedirectPoints()
    {
        using var other = new TestSite();
        // The Disallow rule is served only by the other host.
        other.Add("/robots.txt", "User-agent: *\nDisallow: /private/", "text/plain");
        using var site = new TestSite();
        // The crawled site's robots.txt answers with a 301 to the other host's file.
        site.Add("/robots.txt", "", status: 301, headers: new() { ["Location"] = other.Url + "robots.txt" })
            .Add("/", """<html><body><a href="/private/x.html">X</a></body></html>""")
            .Add("/private/x.html", "<html><body>X</body></html>");
        // With robots not respected, /private/x.html is still crawled and gets a link row, which
        // Single below requires.
        Globals.Settings.Update("RespectRobotsTxt", false);

        var spider = await TestApp.Crawl(site.Url);

        // The flag can only come from the rules read at the redirect target.
        Assert.True(spider.Db.Links.GetLinks().Single(l => l.Page == "/private/x.html").BlockedByRobots);
    }

    [Theory]
    [InlineData("User-agent: *\nDisallow: /private/")]
    [InlineData("User-agent: *\nUser-agent: other\nDisallow: /private/")]
    public async Task RobotsRulesMatchTheLinksPathWhenNotRespectedToo(string robots)
    {
        using var site = new TestSite();
        site.Add("/robots.txt", robots, "text/plain")
            .Add("/", """<html><body><a href="/private/x.html">X</a> <a href="open.html">Open</a></body></html>""")
            .Add("/private/x.html", "<html><body>X</body></html>")
            .Add("/open.html", "<html><body>Open</body></html>");

        // Not respecting robots.txt still stores all three links, so each one's BlockedByRobots
        // can be read.
        Globals.Settings.Update("RespectRobotsTxt", false);

        var spider = await TestApp.Crawl(site.Url);

        // The rule matches only the path under /private/, so / and /open.html stay unflagged.
        Assert.Equal(new[] { "/ False", "/open.html False", "/private/x.html True" },
            spider.Db.Links.GetLinks().Select(l => $"{l.Page} {l.BlockedByRobots}").OrderBy(x => x));
    }
}
