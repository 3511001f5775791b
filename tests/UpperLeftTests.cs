/*
 * Crawls a small local site, then renders UpperLeftPanel for one section type, optionally with a
 * selected upper-right row, and checks the table rows it shows. The panel reads the crawl results
 * left on Controller.Spider, so every test crawls first and renders afterwards. The constructor
 * makes sure the shared refresh timer exists.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Tarantula_MAUI;
using Tarantula_MAUI.Models;
using Tarantula_MAUI.Views.Pages;

namespace Tarantula.Tests;

public class UpperLeftTests
{
    public UpperLeftTests()
    {
        // Header creates the timer the views attach to; these tests render no header.
        Globals.TimerStateChange ??= new System.Timers.Timer(Globals.REFRESH_WAIT);
    }

    private static async Task<TestSite> CrawlSite()
    {
        var site = new TestSite();
        // The fixture gives each view something to show: a self canonical and a German hreflang on
        // the home page, a page b with no title, and robots.txt with one Disallow and one Allow
        // rule.
        site.Add("/", $"<html><head><title>Home</title><link rel=\"canonical\" href=\"{site.Url}\"><link rel=\"alternate\" hreflang=\"de\" href=\"{site.Url}a.html\"></head><body><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}b.html\">B</a></body></html>")
            .Add("/a.html", $"<html><head><title>A</title></head><body><a href=\"{site.Url}\">Home</a></body></html>")
            .Add("/b.html", "<html><head></head><body>B</body></html>")
            .Add("/robots.txt", "User-agent: *\nDisallow: /private/\nAllow: /private/open", "text/plain");
        await TestApp.Crawl(site.Url);
        return site;
    }

    private static IRenderedComponent<UpperLeftPanel> Render(BunitContext ctx, string type, string selectedRow = null, Action<long> picked = null)
    {
        // The callback's receiver is a throwaway object, and when no handler is given a no-op is
        // used so clicks have somewhere to go.
        return ctx.Render<UpperLeftPanel>(p => p
            .Add(x => x.Type, type)
            .Add(x => x.SelectedUpperRightRow, selectedRow)
            .Add(x => x.URLLinkIdOnUpperLeft, EventCallback.Factory.Create<long>(new object(), picked ?? (_ => { }))));
    }

    private static List<string> Addresses(IRenderedComponent<UpperLeftPanel> panel)
    {
        // The second cell holds the address, and sorting makes the comparison independent of
        // render order.
        return panel.FindAll("tbody tr").Select(tr => tr.Children[1].TextContent.Trim()).OrderBy(x => x).ToList();
    }

    [Fact]
    public async Task SectionViewsShowTheCrawledRowsOrTheirEmptyState()
    {
        using var site = await CrawlSite();
        using var ctx = TestApp.NewContext();

        // Sorted, the bare site URL comes first because it is a prefix of the other two.
        Assert.Equal(new[] { site.Url, $"{site.Url}a.html", $"{site.Url}b.html" }, Addresses(Render(ctx, "internal")));
        // The site has no JavaScript files, so this section shows its empty state.
        Assert.Contains("No data found", Render(ctx, "javascript").Markup);
        // The stored JSON maps show as their URLs.
        Assert.Contains(site.Url, Render(ctx, "canonicals").FindAll("tbody tr").Select(tr => tr.Children[2].TextContent.Trim()));
        Assert.Contains($"{site.Url}a.html", Render(ctx, "hreflang").FindAll("tbody tr").Select(tr => tr.Children[2].TextContent.Trim()));
    }

    [Fact]
    public async Task AnOverviewFilterOfTheSectionKeepsOnlyItsRows()
    {
        using var site = await CrawlSite();
        using var ctx = TestApp.NewContext();

        // The serialized row names the titles section and its missing filter, and b.html is the
        // only page without a title.
        var missingTitles = Newtonsoft.Json.JsonConvert.SerializeObject(new RightPanelType<string, string, KeyValuePair<int, double>, string>("titles", "missing", new(1, 33), ""));
        Assert.Equal(new[] { $"{site.Url}b.html" }, Addresses(Render(ctx, "titles", missingTitles)));
        // The same filter picked in another section leaves this one unfiltered.
        var missingDescriptions = Newtonsoft.Json.JsonConvert.SerializeObject(new RightPanelType<string, string, KeyValuePair<int, double>, string>("metadescription", "missing", new(3, 100), ""));
        // The filter belongs to metadescription, so the titles view ignores it and lists all three
        // pages.
        Assert.Equal(3, Addresses(Render(ctx, "titles", missingDescriptions)).Count);
    }

    [Fact]
    public async Task PickingARowRaisesItsLinkId()
    {
        using var site = await CrawlSite();
        using var ctx = TestApp.NewContext();
        long picked = 0;

        var panel = Render(ctx, "internal", picked: id => picked = id);
        // The row is chosen by its address cell, and the click should raise that link's Id.
        panel.FindAll("tbody tr").First(tr => tr.Children[1].TextContent.Trim() == $"{site.Url}a.html").Click();

        Assert.Equal(Controller.Spider.Links.Values.First(l => l.Url == $"{site.Url}a.html").Id, picked);
    }

    [Fact]
    public async Task RobotViewShowsTheRulesOfTheSitesRobotsTxt()
    {
        using var site = await CrawlSite();
        using var ctx = TestApp.NewContext();

        // Each row's text is split on newlines into trimmed cells: user agent, rule type, path.
        var rules = Render(ctx, "robot").FindAll("tbody tr").Select(tr => tr.TextContent.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToList();

        Assert.Contains(rules, r => r.SequenceEqual(new[] { "*", "Disallow", "/private/" }));
        Assert.Contains(rules, r => r.SequenceEqual(new[] { "*", "Allow", "/private/open" }));
    }

    [Fact]
    public async Task AIKeywordsViewShowsTheKeywordsStoredForAPageAfterTheCrawl()
    {
        using var site = await CrawlSite();
        using var ctx = TestApp.NewContext();
        var page = Controller.Spider.Links.Values.First(l => l.Url == $"{site.Url}a.html");
        // The keywords are inserted after the crawl, so the view must read them from the database
        // at render time.
        Controller.Spider.Db.AIKeywords.Insert(new TarantulaDb.AIKeywordsManager.AIKeywords { LinkId = page.Id, Keywords = "spiders, webs" });

        var row = Render(ctx, "aikeywords").FindAll("tbody tr").Single(tr => tr.Children[1].TextContent.Trim() == page.Url);

        // The third cell holds the stored keyword text.
        Assert.Equal("spiders, webs", row.Children[2].TextContent.Trim());
    }
}
