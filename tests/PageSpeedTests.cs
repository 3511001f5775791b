/*
 * Drives the Speed view through bUnit against a local service host that StandIn.Create starts on a
 * free port for each test. TARANTULA_SERVICES is pointed at that host, and the program's start
 * runs again so it reads the address. Each test then crawls a small TestSite and checks the rows,
 * the stored page speed records, the one-row fetch from the context menu, the export and the
 * searches. InitializeAsync saves the three page speed settings before any test changes them.
 * DisposeAsync writes them back, reloads the crawl settings, restores the variable and runs the
 * start again, so later tests see the earlier configuration. The helpers find rows by their first
 * cell, the page URL.
 */
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using RemoteServices;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.Components;
using Tarantula_MAUI.Views.MainArea;

namespace Tarantula.Tests;

/// <summary>
/// The Speed view's jobs, against the page-speed audit and field-data stand-in (stubs/RemoteServices)
/// started by each test and reached through TARANTULA_SERVICES.
/// </summary>
public class PageSpeedTests : IAsyncLifetime
{
    /// <summary>The settings the tests change, with the defaults Globals.GetCrawlSettings reads them with.</summary>
    private static readonly Dictionary<string, string> Defaults = new() { ["PageSpeedAPiKey"] = "", ["IsGetPageSpeedData"] = "false", ["IsGetPageSpeedDataForAll"] = "false" };
    /// <summary>
    /// Read when the test object is built, before InitializeAsync changes the variable;
    /// DisposeAsync writes it back, and a null value there removes the variable again.
    /// </summary>
    private readonly string _before = Environment.GetEnvironmentVariable("TARANTULA_SERVICES");
    /// <summary>
    /// Each setting's value from before the test, written back by DisposeAsync.
    /// </summary>
    private readonly Dictionary<string, string> _settings = new();
    private WebApplication _standIn;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port, so no fixed port has to be free; the Warning
        // level keeps request logs out of the test output.
        _standIn = StandIn.Create("--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning");
        await _standIn.StartAsync();
        // The bound address is only known once StartAsync has run, so the variable is set after
        // it.
        Environment.SetEnvironmentVariable("TARANTULA_SERVICES", _standIn.Urls.First());
        // The new collection is thrown away: the call is made so the program's start runs again
        // and reads the address just set.
        new ServiceCollection().AddTarantula();
        // Saves each setting as it stands now, read with the same fallback
        // Globals.GetCrawlSettings uses, before Set changes it.
        foreach (var (key, value) in Defaults)
            _settings[key] = Globals.Settings.Get(key, value).Value;
    }

    public async Task DisposeAsync()
    {
        foreach (var (key, value) in _settings)
            Globals.Settings.Update(key, value);
        // Reads the crawl settings again from the restored values, since some tests change
        // Globals.ApiSettings directly without touching the stored settings.
        Globals.GetCrawlSettings();
        Environment.SetEnvironmentVariable("TARANTULA_SERVICES", _before);
        // Runs the program's start again so it reads the restored address; the host is stopped
        // only after that.
        new ServiceCollection().AddTarantula();
        await _standIn.DisposeAsync();
    }

    /// <summary>
    /// Stores the API key and the two switches Globals.GetCrawlSettings reads: on turns page speed
    /// data on, and forAll asks for it for every crawled page.
    /// </summary>
    private static void Set(string key, bool on, bool forAll)
    {
        Globals.Settings.Update("PageSpeedAPiKey", key);
        Globals.Settings.Update("IsGetPageSpeedData", on);
        Globals.Settings.Update("IsGetPageSpeedDataForAll", forAll);
    }

    /// <summary>A home page naming a stylesheet and a script from another host, and one more page.</summary>
    private static TestSite Site()
    {
        var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title><link rel=\"stylesheet\" href=\"{site.Url}site.css\"><script src=\"{site.Url.Replace("127.0.0.1", "localhost")}app.js\"></script></head><body><a href=\"{site.Url}a.html\">A</a></body></html>")
            .Add("/a.html", "<html><head><title>A</title></head><body>A</body></html>")
            .Add("/site.css", "body { color: red; }", "text/css")
            .Add("/app.js", "console.log('a');", "text/javascript");
        return site;
    }

    /// <summary>Crawls the site with page speed data on for every page, and waits for its two rows.</summary>
    private static async Task<IRenderedComponent<Speed>> CrawlIntoSpeed(BunitContext ctx, TestSite site, string key)
    {
        Set(key, true, true);
        // The Header is rendered because it sets up the refresh timer whose ticks redraw the Speed
        // view while the crawl runs.
        ctx.Render<Header>();
        var speed = ctx.Render<Speed>();
        await TestApp.Crawl(site.Url);
        // Only the two HTML pages get rows, not site.css or app.js. They are sorted before
        // comparing because the table's order is not checked, and 20 seconds allows for the crawl
        // plus a page speed request per page.
        speed.WaitForAssertion(() => Assert.Equal([site.Url, site.Url + "a.html"], Urls(speed).Order()), TimeSpan.FromSeconds(20));
        return speed;
    }

    private static IEnumerable<string> Urls(IRenderedComponent<Speed> speed) =>
        speed.FindAll("#speedSection tbody tr").Select(r => r.Children[0].TextContent);

    /// <summary>
    /// Takes the last row with that URL: after a one-row fetch the page is listed twice, and the
    /// newer row with the fetched figures comes last. Throws when no row matches.
    /// </summary>
    private static string[] Cells(IRenderedComponent<Speed> speed, string url) =>
        speed.FindAll("#speedSection tbody tr").Last(r => r.Children[0].TextContent == url).Children.Select(c => c.TextContent).ToArray();

    private static async Task GetPageSpeed(IRenderedComponent<Speed> speed, string url)
    {
        // Right-clicks the row, then clicks the first link of the context menu, the get-page-speed
        // action; both steps run through InvokeAsync on the renderer's dispatcher.
        await speed.InvokeAsync(() => speed.FindAll("#speedSection tbody tr").First(r => r.Children[0].TextContent == url).ContextMenu());
        await speed.InvokeAsync(() => speed.Find("#contextMenu a").Click());
    }

    /// <summary>
    /// True if any toastAlert call had the localized term for key as its first argument and type,
    /// such as success or warning, as its third.
    /// </summary>
    private static bool Toasted(BunitContext ctx, string key, string type) =>
        ctx.JSInterop.Invocations.Any(i => i.Identifier == "toastAlert" && (string)i.Arguments[0] == Globals.Belrolia.Term(key) && (string)i.Arguments[2] == type);

    [Fact]
    public async Task CrawlListsEveryHtmlPageWithItsFigures()
    {
        using var site = Site();
        using var ctx = TestApp.NewContext();

        var speed = await CrawlIntoSpeed(ctx, site, "test-key");

        // Requests, HTML, stylesheet and script counts of each page.
        Assert.Equal(["3", "1", "1", "1"], new[] { 3, 6, 10, 12 }.Select(i => Cells(speed, site.Url)[i]));
        // The second page loads nothing else: one request, its HTML, no stylesheet and no script.
        Assert.Equal(["1", "1", "0", "0"], new[] { 3, 6, 10, 12 }.Select(i => Cells(speed, site.Url + "a.html")[i]));
        // Both are stored with their address and figures.
        var stored = Controller.Spider.Db.PageSpeedInsights.DbConn.Table<TarantulaDb.PageSpeedInsightsManager.PageSpeedInsights>().ToList();
        Assert.Equal([site.Url, site.Url + "a.html"], stored.Select(p => p.Url).Order());
        Assert.All(stored, p => Assert.NotNull(p.TotalRequests));
        // The script comes from another host than the page.
        Assert.Equal(new int?[] { 1, 0 }, stored.OrderBy(p => p.Url).Select(p => p.ThirdPartyCount));
        // The size savings (bytes, under 1 KB here) are shown in KB with their decimals.
        Assert.Equal(string.Format("{0:F2} KB", stored.Single(p => p.Url == site.Url).TotalSizeSavings / 1024.0), Cells(speed, site.Url)[1]);

        // A page of the sitemap that the crawl goes on to after it ended gets its row too.
        site.Add("/extra.html", "<html><head><title>Extra</title></head><body>Extra</body></html>")
            .Add("/sitemap.xml", $"<urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">\n<loc>{site.Url}extra.html</loc>\n</urlset>", "application/xml");
        // The Sitemap view shows a textarea once it has read the site's sitemap.xml, which was
        // just added with extra.html, a page no link reaches.
        var sitemap = ctx.Render<Sitemap>();
        sitemap.WaitForAssertion(() => Assert.Contains("<textarea", sitemap.Markup));
        // The third button is Validate; it finds extra.html missing from the crawl and opens a
        // popup.
        await sitemap.InvokeAsync(() => sitemap.FindAll("button")[2].Click());
        sitemap.WaitForAssertion(() => Assert.NotEmpty(sitemap.FindAll(".modal-footer .btn-secondary")));
        // The popup's secondary button chooses to crawl the missing page; with page speed data
        // still on for every page, that page gets a Speed row as well.
        await sitemap.InvokeAsync(() => sitemap.Find(".modal-footer .btn-secondary").Click());
        speed.WaitForAssertion(() => Assert.Contains(site.Url + "extra.html", Urls(speed)), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task ClearEmptiesTheOpenTable()
    {
        using var site = Site();
        using var ctx = TestApp.NewContext();
        // The Header is rendered here because the Clear button is in it.
        Set("test-key", true, true);
        var header = ctx.Render<Header>();
        var speed = ctx.Render<Speed>();
        await TestApp.Crawl(site.Url);
        speed.WaitForAssertion(() => Assert.Contains(site.Url, Urls(speed)), TimeSpan.FromSeconds(20));

        await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.clear").Click());

        // The tbody text is checked within 2 seconds and with no new crawl, so the open view has
        // to redraw as soon as the data is cleared.
        speed.WaitForAssertion(() => Assert.DoesNotContain(site.Url, speed.Find("#speedSection tbody").TextContent), TimeSpan.FromSeconds(2));
    }

    [Fact]
    public async Task GetPageSpeedFetchesTheDataOfOneRow()
    {
        using var site = Site();
        using var ctx = TestApp.NewContext();
        // With no key every request is refused, so the rows come without figures.
        var speed = await CrawlIntoSpeed(ctx, site, "");
        // Cell 3 is the request count, empty because every page speed request was refused.
        Assert.Equal("", Cells(speed, site.Url)[3]);
        // Changed on Globals.ApiSettings directly, not through Set, so the fetch that follows runs
        // with a key and without data for every page.
        Globals.ApiSettings.PageSpeedAPiKey = "test-key";
        Globals.ApiSettings.IsGetPageSpeedDataForAll = false;

        await GetPageSpeed(speed, site.Url);

        // The success toast is raised on the click, before the figures arrive.
        Assert.True(Toasted(ctx, "getting-page-speed-data", "success"));
        // Cells reads the last home row, the one the fetch added, which now shows 3 requests.
        speed.WaitForAssertion(() => Assert.Equal("3", Cells(speed, site.Url)[3]), TimeSpan.FromSeconds(20));
        // The fetched row is added next to the crawl's two rows rather than replacing the home
        // row.
        Assert.Equal(3, speed.FindAll("#speedSection tbody tr").Count);
    }

    [Fact]
    public async Task GetPageSpeedWithPageSpeedDataOffGivesTheWarning()
    {
        using var site = Site();
        using var ctx = TestApp.NewContext();
        var speed = await CrawlIntoSpeed(ctx, site, "");
        // The key is still empty; with page speed data off, the fetch stops at the warning.
        Globals.ApiSettings.IsGetPageSpeedData = false;

        await GetPageSpeed(speed, site.Url);

        Assert.True(Toasted(ctx, "enable-pagespeedapi", "warning"));
        // The page insight link count is still the crawl's two pages, so the refused fetch added
        // none.
        Assert.Equal(2, Controller.Spider.PageSpeedInsight.TotalLinksCountPageInsight);
    }

    [Fact]
    public async Task ExportWritesEveryRow()
    {
        using var site = Site();
        using var ctx = TestApp.NewContext();
        var speed = await CrawlIntoSpeed(ctx, site, "test-key");

        // The export button; ClickAsync is awaited inside InvokeAsync so the file is written
        // before it is read.
        await speed.InvokeAsync(() => speed.Find("button.btn-outline-primary").ClickAsync(new()));

        // The downloadFile call's first argument is the file name; the file lies in the
        // TARANTULA_DOWNLOADS directory.
        var fileName = (string)ctx.JSInterop.Invocations.Single(i => i.Identifier == "downloadFile").Arguments[0];
        var lines = File.ReadAllLines(Path.Combine(Environment.GetEnvironmentVariable("TARANTULA_DOWNLOADS"), fileName));
        // One heading line plus the two page rows.
        Assert.Equal(3, lines.Length);
        // Matching the URL followed by a comma picks only the home line, since a.html's line
        // starts with the same URL; column 3 holds its 3 requests, as in the view.
        Assert.Equal("3", lines.Single(l => l.StartsWith(site.Url + ",")).Split(',')[3]);
    }

    [Fact]
    public async Task SearchKeepsTheMatchingRows()
    {
        using var site = Site();
        using var ctx = TestApp.NewContext();
        var speed = await CrawlIntoSpeed(ctx, site, "test-key");

        await speed.InvokeAsync(() => speed.Find("input.search-input").Change("a.html"));
        await speed.InvokeAsync(() => speed.FindAll("button").First(b => b.TextContent.Contains(Globals.Belrolia.Term("speed.header-btn-search"))).Click());

        // Only a.html contains the text; the home URL does not.
        speed.WaitForAssertion(() => Assert.Equal([site.Url + "a.html"], Urls(speed)));
    }

    [Fact]
    public async Task AdvancedSearchKeepsTheRowsMatchingACondition()
    {
        using var site = Site();
        using var ctx = TestApp.NewContext();
        var speed = await CrawlIntoSpeed(ctx, site, "test-key");

        // The first select picks the column and the second the comparison, the input takes the
        // value, and the footer's primary button applies them.
        await speed.InvokeAsync(() => speed.FindAll("#advancetablesearch select")[0].Change("TotalRequests"));
        await speed.InvokeAsync(() => speed.FindAll("#advancetablesearch select")[1].Change("GreaterThan"));
        await speed.InvokeAsync(() => speed.Find("#advancetablesearch input").Change("1.5"));
        await speed.InvokeAsync(() => speed.Find("#advancetablesearch .modal-footer .btn-primary").Click());

        // Home has 3 requests and a.html has 1, so only home is above 1.5.
        speed.WaitForAssertion(() => Assert.Equal([site.Url], Urls(speed)));
        // The box then shows the condition as a bracketed summary.
        Assert.Equal("[TotalRequests] GreaterThan '1.5'", speed.Find("input.search-input").GetAttribute("value"));

        // Searched again from the box, the summary is not taken as text; an unfinished pattern matches nothing and breaks no search.
        await speed.InvokeAsync(() => speed.FindAll("button").First(b => b.TextContent.Contains(Globals.Belrolia.Term("speed.header-btn-search"))).Click());
        Assert.Equal([site.Url], Urls(speed));
        // Only the comparison and the value change; the column is still TotalRequests, and "(" is
        // an unfinished pattern.
        await speed.InvokeAsync(() => speed.FindAll("#advancetablesearch select")[1].Change("MatchesRegex"));
        await speed.InvokeAsync(() => speed.Find("#advancetablesearch input").Change("("));
        await speed.InvokeAsync(() => speed.Find("#advancetablesearch .modal-footer .btn-primary").Click());
        Assert.DoesNotContain(site.Url, Urls(speed));

        // Text is matched whatever its case: every page's script time rates "Fast".
        await speed.InvokeAsync(() => speed.FindAll("#advancetablesearch select")[0].Change("JavaScriptExecutionTimeCategory"));
        await speed.InvokeAsync(() => speed.FindAll("#advancetablesearch select")[1].Change("Equal"));
        await speed.InvokeAsync(() => speed.Find("#advancetablesearch input").Change("fast"));
        await speed.InvokeAsync(() => speed.Find("#advancetablesearch .modal-footer .btn-primary").Click());
        Assert.Equal(2, Urls(speed).Count());
    }
}
