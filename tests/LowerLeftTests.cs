using Bunit;
using Tarantula_MAUI.Views.LowerLeft;
using Tarantula_MAUI.Views.Pages;

namespace Tarantula.Tests;

/// <summary>Crawls one small site once; each test picks a URL and renders the lower-left panel for it.</summary>
public class LowerLeftSite : IAsyncLifetime
{
    public TestSite Site { get; } = new();
    public Spider.Site Spider { get; private set; }

    public async Task InitializeAsync()
    {
        var url = Site.Url;
        Site.Add("/", $"<html><head><title>Home page</title><meta name=\"description\" content=\"Home description\"><meta name=\"keywords\" content=\"garden, tools, spade\"><link rel=\"stylesheet\" href=\"{url}css/site.css\"></head>" +
                      $"<body><a href=\"{url}a.html\">Go to A</a> <a href=\"{url}b.html\">B</a> <a href=\"{url}c.html\">C</a> <img src=\"{url}img/logo.png\" alt=\"Logo alt\"> <a href=\"{url}\">Top</a></body></html>")
            .Add("/a.html", $"<html><head><title>Page A</title></head><body><a href=\"{url}\">Back home</a></body></html>")
            .Add("/b.html", "<html><head><title>Twin</title></head><body>Twin page</body></html>")
            .Add("/c.html", "<html><head><title>Twin</title></head><body>Twin page</body></html>")
            .Add("/css/site.css", "body{}", "text/css")
            .Add("/img/logo.png", "png", "image/png");
        Spider = await TestApp.Crawl(url);
        // The crawl can report its end while a page is still being stored (the crawler's
        // concurrency fault, mended apart), so wait for the four pages.
        for (var i = 0; i < 100 && Spider.Pages.Count < 4; i++)
            await Task.Delay(50);
    }

    public Task DisposeAsync()
    {
        Site.Dispose();
        return Task.CompletedTask;
    }
}

public class LowerLeftTests : IClassFixture<LowerLeftSite>
{
    private readonly LowerLeftSite _crawl;

    public LowerLeftTests(LowerLeftSite crawl) => _crawl = crawl;

    /// <summary>
    /// Renders the panel for the picked URL and clicks the tab. The page is found by URL, not by
    /// link id as the routed page does, because concurrent crawl requests can still give links
    /// repeated ids (a crawler fault being mended apart).
    /// </summary>
    private IRenderedComponent<BottomLeftPanel> PickAndOpen(BunitContext ctx, string path, string tab)
    {
        var link = _crawl.Spider.Links.First(x => x.Key == _crawl.Site.Url + path);
        var page = _crawl.Spider.PageInfos.First(x => x.Key.UrlWithoutAnchor == link.Key).Value;
        var panel = ctx.Render<BottomLeftPanel>(p => p.Add(x => x.Link, link).Add(x => x.Page, page));
        panel.FindAll("button").First(b => b.TextContent == tab).Click();
        return panel;
    }

    [Fact]
    public void WithNoUrlPickedThePanelShowsNotFound()
    {
        using var ctx = TestApp.NewContext();
        var panel = ctx.Render<BottomLeftPanel>();

        Assert.Contains("No URL Selected", panel.Markup);
        Assert.Empty(panel.FindComponents<Details>());
    }

    [Fact]
    public void DetailsShowThePickedPage()
    {
        using var ctx = TestApp.NewContext();
        var panel = PickAndOpen(ctx, "a.html", "Details");

        Assert.Contains("Page A", panel.FindComponent<Details>().Markup);
        Assert.Contains("garden, tools, spade", PickAndOpen(ctx, "", "Details").FindComponent<Details>().Markup);
    }

    [Fact]
    public void InlinksShowTheLinksToThePickedPage()
    {
        using var ctx = TestApp.NewContext();
        var panel = PickAndOpen(ctx, "a.html", "Inlinks");

        Assert.Contains("Go to A", panel.FindComponent<Inlinks>().Markup);
        // The home page's link to itself is no inlink, as the Details count has it.
        Assert.DoesNotContain("Top", PickAndOpen(ctx, "", "Inlinks").FindComponent<Inlinks>().Markup);
    }

    [Fact]
    public void OutlinksShowTheLinksOfThePickedPage()
    {
        using var ctx = TestApp.NewContext();
        var panel = PickAndOpen(ctx, "a.html", "Outlinks");

        Assert.Contains("Back home", panel.FindComponent<Outlinks>().Markup);
    }

    [Fact]
    public void ImagesShowTheAltText()
    {
        using var ctx = TestApp.NewContext();
        var panel = PickAndOpen(ctx, "", "Images");

        Assert.Contains("Logo alt", panel.FindComponent<Images>().Markup);
    }

    [Fact]
    public void ResourcesShowTheStylesheet()
    {
        using var ctx = TestApp.NewContext();
        var panel = PickAndOpen(ctx, "", "Resources");

        Assert.Contains($"{_crawl.Site.Url}css/site.css", panel.FindComponent<Resources>().Markup);
    }

    [Fact]
    public void SerpShowsTheDescriptionAndItsLength()
    {
        using var ctx = TestApp.NewContext();
        var serp = PickAndOpen(ctx, "", "SERP").FindComponent<SERP>();

        Assert.Contains("Home description", serp.Markup);
        Assert.Contains("<td>16</td>", serp.Markup);
    }

    [Fact]
    public void DuplicateDetailsShowThePageWithTheSameHtml()
    {
        using var ctx = TestApp.NewContext();
        var duplicates = PickAndOpen(ctx, "b.html", "Duplicate details").FindComponent<DuplicateDetails>();

        Assert.Equal($"{_crawl.Site.Url}c.html", duplicates.Find("tbody td").TextContent);
    }

    /// <summary>
    /// Crawls a one-page site of its own: with several links crawled at once a link can take
    /// another's id, and its stored headers then replace the other's.
    /// </summary>
    public class HeadersTab
    {
        [Fact]
        public async Task HeadersShowTheStoredResponseHeaders()
        {
            using var site = new TestSite();
            site.Add("/", "<html><head><title>Home</title></head><body>Home</body></html>", headers: new() { ["X-Home-Only"] = "home-header" });
            var spider = await TestApp.Crawl(site.Url);
            using var ctx = TestApp.NewContext();
            var panel = ctx.Render<BottomLeftPanel>(p => p.Add(x => x.Link, spider.Links.First()).Add(x => x.Page, spider.PageInfos.Values.First()));

            panel.FindAll("button").First(b => b.TextContent == "Headers").Click();

            Assert.Contains("X-Home-Only", panel.FindComponent<Headers>().Markup);
        }
    }
}
