using Tarantula_MAUI;

namespace Tarantula.Tests;

public class StartTests
{
    [Fact]
    public async Task CrawlOfASmallSiteFindsItsPages()
    {
        using var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}b.html\">B</a></body></html>")
            .Add("/a.html", $"<html><head><title>A</title></head><body><a href=\"{site.Url}\">Home</a></body></html>")
            .Add("/b.html", "<html><head><title>B</title></head><body>B</body></html>");

        var spider = await TestApp.Crawl(site.Url);

        Assert.Equal(new[] { "/", "/a.html", "/b.html" }, spider.Pages.Values.Select(p => new Uri(spider.Links.Values.First(l => l.Id == p.LinkId).Url).AbsolutePath).OrderBy(x => x));
    }
}
