using Bunit;
using Google.Apis.AnalyticsData.v1beta;
using Google.Apis.AnalyticsData.v1beta.Data;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha;
using Google.Apis.GoogleAnalyticsAdmin.v1alpha.Data;
using Google.Apis.Util.Store;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.MainArea;

namespace Tarantula.Tests;

/// <summary>The Analytics view on a crawled site: its account panel, the sign-in, and the rows the analytics service answers.</summary>
public class AnalyticsTests : IDisposable
{
    private static readonly string Downloads = Environment.GetEnvironmentVariable("TARANTULA_DOWNLOADS");
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the real PATH from before
    /// it is replaced.
    /// </summary>
    private readonly string _path = Environment.GetEnvironmentVariable("PATH");

    /// <summary>Where the sign-in library keeps the last session (the store GoogleAnalytics.cs signs in with).</summary>
    private readonly FileDataStore _session = new("Google Analytics 4");

    /// <summary>No browser launcher can be found, so the sign-in library fails before it would open one.</summary>
    public AnalyticsTests() => Environment.SetEnvironmentVariable("PATH", TestApp.Root);

    /// <summary>
    /// Restores PATH and empties every shared store this class fills.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", _path);
        GoogleAnalyticsAdminService.Accounts.Clear();
        AnalyticsDataService.Reports.Clear();
        Spider.Globals.Credential = null;
        // Removes the stored token, so the next test's reconnect finds no last session.
        _session.ClearAsync().Wait();
    }

    /// <summary>
    /// The crawl comes first so the view has a crawl's data to open on.
    /// </summary>
    private static async Task<(TestSite, BunitContext, IRenderedComponent<Analytics>)> CrawlAndOpen()
    {
        var site = new TestSite().Add("/", "<html><head><title>Home</title></head><body>Home</body></html>");
        await TestApp.Crawl(site.Url);
        var ctx = TestApp.NewContext();
        // ??= leaves an existing timer in place rather than replacing it on each test.
        Globals.TimerStateChange ??= new System.Timers.Timer(300);
        return (site, ctx, ctx.Render<Analytics>());
    }

    /// <summary>
    /// Builds one report row: the path as its only dimension, then the metrics in the order given.
    /// </summary>
    private static Row Row(string path, params string[] metrics) =>
        new() { DimensionValues = [new DimensionValue { Value = path }], MetricValues = metrics.Select(m => new MetricValue { Value = m }).ToList() };

    private static string[] Rows(IRenderedComponent<Analytics> cut) =>
        cut.FindAll("#analyticsSection tbody tr").Select(r => string.Join(" ", r.QuerySelectorAll("td").Select(c => c.TextContent))).ToArray();

    /// <summary>
    /// Matches trimmed button text exactly; First throws if no button has that text.
    /// </summary>
    private static void Click(IRenderedComponent<Analytics> cut, string text) =>
        cut.FindAll("#advancetablesearch button").First(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public async Task BeforeSignInTheViewAsksForAnAccountAndProperty()
    {
        var (site, ctx, cut) = await CrawlAndOpen();
        using var _ = site; using var __ = ctx;

        Assert.Equal(new[] { "Select an account", "Select a property" }, cut.FindAll("select.form-control").Select(s => s.TextContent.Trim()));
        // Split with a null separator splits on any whitespace, so the line breaks and indentation
        // in the button markup collapse to single spaces.
        Assert.Equal(new[] { "Reconnect with Last Session", "Login to Google Analytics" },
            cut.FindAll("button.login-with-google-btn").Select(b => string.Join(" ", b.TextContent.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))));
    }

    [Fact]
    public async Task SignInThatCannotCompleteEndsInTheViewsErrorToast()
    {
        var (site, ctx, cut) = await CrawlAndOpen();
        using var _ = site; using var __ = ctx;

        // Index 1 is the "Login to Google Analytics" button, as the order asserted in the first
        // test shows.
        await cut.FindAll("button.login-with-google-btn")[1].ClickAsync(new());

        var toast = Assert.Single(ctx.JSInterop.Invocations, i => i.Identifier == "toastAlert");
        Assert.Equal("Something went wrong", toast.Arguments[0]);
        Assert.StartsWith("Failed to launch browser", (string)toast.Arguments[1]);
        Assert.Null(Spider.Globals.Credential);
    }

    [Fact]
    public async Task TheViewListsSearchesAndExportsTheServicesRows()
    {
        var (site, ctx, cut) = await CrawlAndOpen();
        using var _ = site; using var __ = ctx;
        // With a token already stored, reconnecting (button 0) completes without needing a
        // browser.
        await _session.StoreAsync("user", new TokenResponse { AccessToken = "test", RefreshToken = "test", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow });
        GoogleAnalyticsAdminService.Accounts.Add(new GoogleAnalyticsAdminV1alphaAccountSummary
        {
            Account = "accounts/1", DisplayName = "Test account",
            PropertySummaries = [new GoogleAnalyticsAdminV1alphaPropertySummary { Parent = "accounts/1", Property = "properties/2", DisplayName = "site.test" }]
        });
        // An account whose PropertySummaries is null must still be listed without failing.
        GoogleAnalyticsAdminService.Accounts.Add(new GoogleAnalyticsAdminV1alphaAccountSummary { Account = "accounts/3", DisplayName = "Account with no property", PropertySummaries = null });
        AnalyticsDataService.Reports["properties/2"] = [Row("/", "10", "1.5", "4", "30.255", "0.5", "2"), Row("/blog/a", "3", "1", "1", "12", "0.25", "1.5")];
        // The 30.255 duration appears as 30.26 (two decimal places), and each row is prefixed by
        // its position.
        string[] rows = ["1 https://site.test/ 10 1.5 4 30.26 0.5 2", "2 https://site.test/blog/a 3 1 1 12 0.25 1.5"];

        await cut.FindAll("button.login-with-google-btn")[0].ClickAsync(new());
        Assert.Equal("success", ctx.JSInterop.Invocations.Single(i => i.Identifier == "toastAlert").Arguments[2]);
        cut.FindAll("select.form-control")[0].Change("accounts/1");
        cut.FindAll("select.form-control")[1].Change("properties/2");
        // Fetched where a comma is the decimal mark, the service's figures keep their value.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The culture is restored straight after the fetch so later steps, such as typing "0.3",
        // are read as usual.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        await cut.FindAll("button.google-analytics-btn")[1].ClickAsync(new());
        System.Globalization.CultureInfo.CurrentCulture = culture;
        // Re-renders so the rows fetched by the awaited click appear in the markup.
        cut.Render();
        Assert.Equal(rows, Rows(cut));

        // Opened again, the view shows the rows stored in the crawl's db and searches them.
        cut = ctx.Render<Analytics>();
        // A freshly rendered view shows the same rows, read back from what the fetch stored.
        Assert.Equal(rows, Rows(cut));
        cut.Find("input.search-input").Change("blog");
        cut.Find("button.custom-btn").Click();
        Assert.Equal(new[] { "1 https://site.test/blog/a 3 1 1 12 0.25 1.5" }, Rows(cut));

        // BounceRate greater than 0.3 keeps "/" (0.5) and drops "/blog/a" (0.25), leaving only the
        // first row.
        cut.FindAll("#advancetablesearch select")[0].Change("BounceRate");
        cut.FindAll("#advancetablesearch select")[1].Change("GreaterThan");
        cut.Find("#advancetablesearch input").Change("0.3");
        Click(cut, "Or");
        Click(cut, "Reset");
        Click(cut, "OK");
        Assert.Equal(rows[..1], Rows(cut));
        // Searched again from the box, the summary is not taken as text.
        cut.Find("button.custom-btn").Click();
        Assert.Equal(rows[..1], Rows(cut));

        // Earlier exports are deleted so that Single finds only the file this click writes.
        foreach (var old in Directory.Exists(Downloads) ? Directory.GetFiles(Downloads, "analytics_*") : []) File.Delete(old);
        await cut.Find("button.br-4").ClickAsync(new());
        // Only the filtered row is exported, with every value quoted and the duration rounded as
        // on screen.
        Assert.Equal(new[] { "URL,Sessions,Sessions per User,New Users,Average Session Duration,Bounce Rate,Views per Session", "\"https://site.test/\",\"10\",\"1.5\",\"4\",\"30.26\",\"0.5\",\"2\"" },
            File.ReadAllLines(Directory.GetFiles(Downloads, "analytics_*").Single()));

        // An unfinished pattern matches nothing and breaks no search.
        cut.FindAll("#advancetablesearch select")[1].Change("MatchesRegex");
        // "(" is an unclosed regex group; the search still completes, and the first row must not
        // be among the results.
        cut.Find("#advancetablesearch input").Change("(");
        Click(cut, "OK");
        Assert.DoesNotContain(rows[0], Rows(cut));
    }
}
