/*
 * Drives the Settings and ApiIntegration pages through bUnit by changing inputs found by element
 * id and clicking save, then checks what Globals reads back or what a following crawl uses. The
 * constructor snapshots the stored Setting rows, and Dispose writes them back, clears the product
 * code and upgrade flags, and reloads the crawl settings. Some tests crawl a local TestSite, so
 * the saved values must reach the crawler and not just the page.
 */
using Bunit;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.Pages;
using Setting = TarantulaDb.SettingsManager.Setting;

namespace Tarantula.Tests;

/// <summary>The settings and API integration pages. Every stored setting is put back after each test.</summary>
public class SettingsTests : IDisposable
{
    private readonly BunitContext _ctx = TestApp.NewContext();
    /// <summary>
    /// xUnit builds a new instance for each test, so this snapshot is taken before that test
    /// changes anything.
    /// </summary>
    private readonly List<Setting> _saved = Globals.Settings.DbConn.Table<Setting>().ToList();

    public void Dispose()
    {
        // Everything is deleted first so rows added during the test do not survive alongside the
        // restored ones.
        Globals.Settings.DbConn.DeleteAll<Setting>();
        Globals.Settings.DbConn.InsertAll(_saved);
        // The free-tier test sets the product code, which would otherwise limit every later test.
        Globals.ProdCode = string.Empty;
        Globals.IsUpgradedPopupFree = Globals.IsUpgradedPopupElite = false;
        // Called for its effect of reloading settings from the restored table; the returned tuple
        // is discarded.
        Globals.GetCrawlSettings();
        _ctx.Dispose();
    }

    [Fact]
    public async Task SettingsPageSavesWhatTheNextCrawlGets()
    {
        using var site = new TestSite();
        // The home page links to a.html, so a one-page result shows that the exactUrl type kept
        // the crawl to the start address.
        site.Add("/", $"<html><body><a href=\"{site.Url}a.html\">A</a></body></html>")
            .Add("/a.html", "<html><body>A</body></html>");
        var page = _ctx.Render<Settings>();
        page.Find("#DepthLimit").Change("3");
        page.Find("#exactUrl").Change(true);
        page.Find("#AgencyName").Change("Test Agency");
        page.Find("#saveSettings").Click();

        // The agency name is read from Globals straight after the click, with no reload between.
        Assert.Equal("Test Agency", Globals.CrawlSettings.AgencyName);
        var spider = await TestApp.Crawl(site.Url);
        Assert.Equal(3, spider.Settings.LimitDepth);
        Assert.Equal("exactUrl", spider.Settings.CrawlType);
        Assert.Single(spider.Pages);
    }

    [Fact]
    public void SettingsPageRefusesABadNumberOrRule()
    {
        var page = _ctx.Render<Settings>();
        // The first save fails on the non-numeric depth, and the second save, with the depth
        // fixed, fails on the include rule that does not start with .*.
        page.Find("#DepthLimit").Change("three");
        page.Find("#saveSettings").Click();
        page.Find("#DepthLimit").Change("3");
        page.Find("#CrawlIncludeRegex").Change("[a-z");
        page.Find("#saveSettings").Click();

        var toasts = _ctx.JSInterop.Invocations["toastAlert"];
        // Toasts are compared in order, and the message is the second argument of each toastAlert
        // call.
        Assert.Equal(new[] { "Depth limit: enter a whole number.", "Each include or exclude rule must begin with .*" }, toasts.Select(t => t.Arguments[1]));
        // The defaults passed to Get apply only when the setting was never stored.
        Assert.NotEqual("three", Globals.Settings.Get("DepthLimit", "5").Value);
        Assert.NotEqual("[a-z", Globals.Settings.Get("CrawlIncludeRegex", "").Value);
    }

    [Fact]
    public void ApiIntegrationPageSavesThePageSpeedSettings()
    {
        var page = _ctx.Render<ApiIntegration>();
        page.Find("#PageSpeedAPiKey").Change("key-1");
        page.Find("#IsGetPageSpeedData").Change(true);
        page.Find("#IsGetPageSpeedDataForAll").Change(true);
        page.Find("#saveApiSettings").Click();

        var (_, api) = Globals.GetCrawlSettings();
        Assert.Equal(("key-1", true, true), (api.PageSpeedAPiKey, api.IsGetPageSpeedData, api.IsGetPageSpeedDataForAll));
    }

    [Fact]
    public void FreeTierKeepsItsLimitsOnBothPages()
    {
        // The product code is the enum name in lower case.
        Globals.ProdCode = Globals.Products.TarantulaFree.ToString().ToLower();
        var settings = _ctx.Render<Settings>();
        settings.Find("#CrawlLimit").Change("10000");
        settings.Find("#subdomains").Change(true);
        settings.Find("#saveSettings").Click();
        var api = _ctx.Render<ApiIntegration>();
        api.Find("#IsGetPageSpeedData").Change(true);
        api.Find("#saveApiSettings").Click();

        var (crawl, apiSettings) = Globals.GetCrawlSettings();
        // Free tier expects the 500-page limit, the subfolder type in place of the requested
        // subdomains, and PageSpeed left off despite being switched on.
        Assert.Equal((500, "subfolder", false), (crawl.LimitCrawl, crawl.CrawlType, apiSettings.IsGetPageSpeedData));
    }

    [Fact]
    public async Task NearDuplicateSwitchRunsTheCheckAtTheEndOfTheCrawl()
    {
        using var site = new TestSite();
        // a.html and b.html have identical text, so each has exactly one near duplicate: the
        // other.
        var text = "apple banana cherry damson elder fig grape";
        site.Add("/", $"<html><body><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}b.html\">B</a></body></html>")
            .Add("/a.html", $"<html><body>{text}</body></html>")
            .Add("/b.html", $"<html><body>{text}</body></html>");
        var page = _ctx.Render<Settings>();
        page.Find("#NearDuplicatesDetection").Change(true);
        page.Find("#saveSettings").Click();

        // The check runs in Controller's handler of the site's end event, ahead of this one.
        Controller.InitCrawl(site.Url);
        var spider = Controller.Spider;
        var ended = new TaskCompletionSource();
        // Subscribed before the crawl starts so the end event cannot be missed.
        spider.CrawlEnded += () => ended.TrySetResult();
        await Controller.Crawl();
        // The timeout makes a crawl that never ends fail the test and not hang it.
        await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // Page can be null, which the null-conditional treats as not matching.
        Assert.Equal(2, spider.PageInfos.Values.Count(p => p.Page?.NoNearDuplicates == 1));
    }
}
