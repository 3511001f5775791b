/*
 * Exercises the library classes directly, with no UI: Belrolia term lookup, SpiderDb storage that
 * lasts across instances on one file, robots.txt parsing by Robot, and how Parser sorts the links
 * of a page.
 */
using Spider;
using TarantulaDb;
using static TarantulaDb.LinkManager;

namespace Tarantula.Tests;

public class LibraryTests
{
    [Fact]
    public void BelroliaLooksUpNestedKeyAndFallsBackToTheKey()
    {
        var belrolia = new Belrolia.Belrolia("en");

        Assert.Equal("Yes", belrolia.Term("yes"));
        Assert.Equal("Crawl", belrolia.Term("header.crawl"));
        // A key that is not found comes back unchanged as the term.
        Assert.Equal("header.no-such-key", belrolia.Term("header.no-such-key"));
    }

    [Fact]
    public void SpiderDbCreatesEveryTableAndKeepsRows()
    {
        // A new GUID in the name gives each run its own database file.
        var file = Path.Combine(Path.GetTempPath(), $"spiderdb-{Guid.NewGuid():N}.db");
        var db = new SpiderDb(file);
        var link = new Link { Url = "https://site.test/a", Type = LinkManager.Type.External, Resource = Resource.Image };
        var id = db.Links.Insert(link);

        // A second SpiderDb on the same file must read back what the first one wrote.
        var again = new SpiderDb(file);
        var stored = again.Links.Get(link.Id);
        Assert.Equal("https://site.test/a", stored.Url);
        Assert.Equal(LinkManager.Type.External, stored.Type);
        Assert.Equal(Resource.Image, stored.Resource);
        Assert.False(again.Pages.HasUrl("https://site.test/a"));
        Assert.Empty(again.RewriteKeywords.Gets());
        again.Drop();
        // Drop must delete the database file as well as clear the data.
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void RobotParsesRulesPerUserAgent()
    {
        var robot = new Robot("https://site.test/");
        // The input mixes \n and \r\n line endings, puts a Disallow before any User-agent line,
        // and has an empty Disallow. The assertions show that the early rule joins no group and
        // that the empty Disallow adds no path.
        robot.ParseRobotTxt("Disallow: /before\nUser-agent: *\r\nDisallow: /private/\nAllow: /private/open\nDisallow:\n\nUser-agent: bot2\nDisallow: /all" +
            "\nUser-agent: a\nDisallow:\nUser-agent: b\nUser-agent: c\nDisallow: /shared");

        Assert.Equal(new[] { "/private/" }, robot.BotDataDictionary["*"][false]);
        Assert.Equal(new[] { "/private/open" }, robot.BotDataDictionary["*"][true]);
        Assert.Equal(new[] { "/all" }, robot.BotDataDictionary["bot2"][false]);
        // Rules are keyed true for Allow and false for Disallow; a key exists only once a rule of
        // that kind is added.
        Assert.False(robot.BotDataDictionary["bot2"].ContainsKey(true));
        // User-agent lines stacked above one rule set share it; an empty Disallow ends a group.
        Assert.Empty(robot.BotDataDictionary["a"]);
        Assert.All(new[] { "b", "c" }, agent => Assert.Equal(new[] { "/shared" }, robot.BotDataDictionary[agent][false]));
    }

    [Fact]
    public void ParserSortsLinksOfAPage()
    {
        var parser = new Parser(new Site.CrawlSettings()) { Belrolia = new Belrolia.Belrolia("en") };
        var root = parser.ParseLink("https://site.test/");
        var doc = new HtmlAgilityPack.HtmlDocument();
        doc.LoadHtml("""
            <html><head><link rel="stylesheet" href="https://site.test/css/site.css"></head><body>
            <a href="https://site.test/about.html">About</a>
            <a href="https://other.test/x">Other</a>
            <a href="https://site.test/#top">Top</a>
            <a href="https://site.test/files/report.pdf">Report</a>
            </body></html>
            """);

        // The fourth tuple element is the count of external links; here only other.test is
        // external, so the count is 1.
        var (links, total, _, external, _, _, _, _) = parser.GetLinks(doc, root, root);

        Assert.Contains(links, l => l.Url == "https://site.test/about.html" && l.Type == LinkManager.Type.Internal && l.Resource == Resource.Html);
        Assert.Contains(links, l => l.Url == "https://other.test/x" && l.Type == LinkManager.Type.External);
        Assert.Contains(links, l => l.Url == "https://site.test/files/report.pdf" && l.Resource == Resource.Pdf);
        // A fragment link to the root page becomes a Section link, with an anchor that has no '#'.
        Assert.Contains(links, l => l.Anchor == "top" && l.Type == LinkManager.Type.Section);
        Assert.Equal(1, external);
        var css = parser.GetCssFromPage(doc, root);
        Assert.Contains(css, l => l.Url == "https://site.test/css/site.css" && l.Resource == Resource.Stylesheet);
        // Any uppercase letter flags the URL for the URL: Uppercase issue.
        Assert.True(parser.ParseLink("https://site.test/About.html").HasUppercase);
        Assert.False(root.HasUppercase);
    }
}
