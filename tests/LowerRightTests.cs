/*
 * Renders the lower-right panel with bUnit and checks its charts and issue texts. Most tests crawl
 * a TestSite, render a section through Panel, and read the counts the panel sent to its JavaScript
 * chart function through Chart, from the invocations bUnit records. Two tests render the Issues
 * option for a serialized RightPanelType row and look for the matching Globals.Belrolia terms.
 * Globals.TimerStateChange is shared static state: Panel creates it if it is missing, and the
 * timer test changes its interval and restores it in a finally block.
 */
using Bunit;
using Newtonsoft.Json.Linq;
using Tarantula_MAUI;
using Tarantula_MAUI.Models;
using Tarantula_MAUI.Views.Pages;

namespace Tarantula.Tests;

/// <summary>The lower-right panel: the section charts and the issue description.</summary>
public class LowerRightTests
{
    /// <summary>Renders the panel as the routed page does, for the section or the upper-right option.</summary>
    private static IRenderedComponent<BottomRightPanel> Panel(BunitContext ctx, string type, string upperRight = "Overview", string row = null)
    {
        // Header creates the shared timer the charts connect to.
        Globals.TimerStateChange ??= new System.Timers.Timer(Globals.REFRESH_WAIT);
        // SelectedUpperRightRow is left null for the chart sections and carries the serialized
        // issue row for Issues.
        return ctx.Render<BottomRightPanel>(p => p.Add(x => x.Type, type).Add(x => x.SelectBottomRightPanel, upperRight).Add(x => x.SelectedUpperRightRow, row));
    }

    /// <summary>The Type/Count pairs and the arguments of the last call of a chart function.</summary>
    private static (Dictionary<string, int> Bars, IReadOnlyList<object> Args) Chart(BunitContext ctx, string function)
    {
        // Takes the last matching call, so a chart drawn more than once is read at its latest
        // draw.
        var call = ctx.JSInterop.Invocations.Last(i => i.Identifier == function);
        // Arguments[1] is a JSON string of objects with Type and Count; ToDictionary throws if a
        // Type repeats.
        var bars = JArray.Parse((string)call.Arguments[1]).ToDictionary(x => (string)x["Type"], x => (int)x["Count"]);
        // The raw arguments are returned so tests can check the canvas id (args[0]) and, for the
        // donut, the total (args[2]).
        return (bars, call.Arguments);
    }

    [Fact]
    public async Task TitlesChartDrawsTheCrawledSitesTitleCounts()
    {
        using var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}b.html\">B</a> <a href=\"{site.Url}c.html\">C</a></body></html>")
            .Add("/a.html", "<html><head><title>Home</title></head><body>A</body></html>")
            .Add("/b.html", "<html><head></head><body>B</body></html>")
            .Add("/c.html", $"<html><head><title>{new string('t', 65)}</title></head><body>C</body></html>");
        // Titles: Home and /a.html share "Home", /b.html has none, and /c.html has 65 characters.
        await TestApp.Crawl(site.Url);
        using var ctx = TestApp.NewContext();

        Panel(ctx, "titles");

        var (bars, args) = Chart(ctx, "createBarChart");
        Assert.Equal("chartTitle", args[0]);
        Assert.Equal(1, bars["Missing"]);
        // The two pages titled "Home" both count as duplicates.
        Assert.Equal(2, bars["Duplicate"]);
        Assert.Equal(1, bars["Over 60 characters"]);
        // Both "Home" titles are 4 characters. /c.html is too long, and /b.html has no title to
        // measure.
        Assert.Equal(2, bars["Below 30 characters"]);
    }

    [Fact]
    public async Task UrlChartCountsTheCrawledSitesUrls()
    {
        using var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{site.Url}a_b.html\">A</a></body></html>")
            .Add("/a_b.html", "<html><head><title>A</title></head><body>A</body></html>");
        await TestApp.Crawl(site.Url);
        using var ctx = TestApp.NewContext();

        Panel(ctx, "url");

        // /a_b.html is the only URL with an underscore.
        Assert.Equal(1, Chart(ctx, "createBarChart").Bars["Underscores"]);
    }

    [Fact]
    public async Task InternalDonutCountsResourcesAndTotal()
    {
        using var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title><script src=\"{site.Url}app.js\"></script><link rel=\"stylesheet\" href=\"{site.Url}s.css\"></head><body><a href=\"{site.Url}a.html\">A</a><img src=\"{site.Url}i.png\" alt=\"i\"></body></html>")
            .Add("/a.html", "<html><head><title>A</title></head><body>A</body></html>")
            .Add("/app.js", "var a = 1;", "application/javascript")
            .Add("/s.css", "body {}", "text/css")
            .Add("/i.png", "png", "image/png");
        await TestApp.Crawl(site.Url);
        using var ctx = TestApp.NewContext();

        Panel(ctx, "internal");

        var (bars, args) = Chart(ctx, "createDonutChart");
        Assert.Equal("internalChart", args[0]);
        // HTML counts the two pages, / and /a.html; the script, stylesheet and image count once
        // each.
        Assert.Equal(new Dictionary<string, int> { ["HTML"] = 2, ["JavaScript"] = 1, ["CSS"] = 1, ["Image"] = 1, ["Other"] = 0 }, bars);
        // The total, 2 + 1 + 1 + 1 + 0 = 5, is passed as its own argument.
        Assert.Equal(5, args[2]);
    }

    [Fact]
    public void PickedIssueShowsItsDescriptionAndHowToFix()
    {
        using var ctx = TestApp.NewContext();
        // The issue row names the titles section and its "missing" issue; the pair (1, 50) fills
        // the row's count slot.
        var row = Newtonsoft.Json.JsonConvert.SerializeObject(new RightPanelType<string, string, KeyValuePair<int, double>, string>("titles", "missing", new(1, 50), null));

        var panel = Panel(ctx, null, "Issues", row);

        Assert.Contains(Globals.Belrolia.Term("issuedesc.title:missing"), panel.Markup);
        Assert.Contains(Globals.Belrolia.Term("issuehowtofix.title:missing"), panel.Markup);
    }

    // Faults in the rules and branches.

    [Fact]
    public async Task ChartShownBeforeTheCrawlIsDrawnOnTheNextTimerTick()
    {
        using var site = new TestSite();
        site.Add("/", "<html><head><title>Home</title></head><body>Home</body></html>");
        // With no Spider, the panel's first render has no crawl to chart.
        Controller.Spider = null;
        using var ctx = TestApp.NewContext();
        // The panel is rendered before the crawl, so the chart can only come from a later redraw.
        var panel = Panel(ctx, "internal");
        await TestApp.Crawl(site.Url);

        // A 50 ms interval and up to 50 waits of 100 ms give the timer about five seconds to
        // redraw the panel.
        Globals.TimerStateChange.Interval = 50;
        Globals.TimerStateChange.Enabled = true;
        try
        {
            // Another test's header may still switch the shared timer off when its start-up checks return.
            for (var i = 0; i < 50 && !panel.Markup.Contains("id=\"internalChart\""); i++)
            {
                Globals.TimerStateChange.Enabled = true;
                await Task.Delay(100);
            }
            Assert.Contains("id=\"internalChart\"", panel.Markup);
        }
        finally
        {
            // Restored in finally, even on failure, so later tests sharing the timer find it
            // stopped at its normal interval.
            Globals.TimerStateChange.Enabled = false;
            Globals.TimerStateChange.Interval = Globals.REFRESH_WAIT;
        }
        // The redraw also calls the donut chart function.
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "createDonutChart");
    }

    [Fact]
    public async Task Over100KbCountsImagesAbove100KiloBytes()
    {
        using var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title></head><body><img src=\"{site.Url}big.png\" alt=\"b\"><img src=\"{site.Url}small.png\" alt=\"s\"></body></html>")
            .Add("/big.png", "png", "image/png")
            .Add("/small.png", "png", "image/png");
        var spider = await TestApp.Crawl(site.Url);
        // The sizes the crawler reads from Content-Length, in bytes.
        spider.Links.Values.Single(l => l.Url.EndsWith("big.png")).ImageSize = 150 * 1024;
        spider.Links.Values.Single(l => l.Url.EndsWith("small.png")).ImageSize = 2 * 1024;
        using var ctx = TestApp.NewContext();

        Panel(ctx, "images");

        Assert.Equal(1, Chart(ctx, "createBarChart").Bars["Over 100kb"]);
    }

    [Fact]
    public async Task SecurityChartCountsPagesWithProtocolRelativeLinksAndHttpForms()
    {
        using var site = new TestSite();
        // Home has two protocol-relative images but counts once, as one page. Its forms post over
        // https.
        site.Add("/", $"<html><head><title>Home</title></head><body><img src=\"//127.0.0.1:1/x.png\" alt=\"x\"><img src=\"//127.0.0.1:1/y.png\" alt=\"y\"><form action=\"https://127.0.0.1:1/f\"></form><form action=\"https://127.0.0.1:1/g\"></form><a href=\"{site.Url}a.html\">A</a><a href=\"{site.Url}b.html\">B</a></body></html>")
            .Add("/a.html", "<html><head><title>A</title></head><body><form action=\"http://127.0.0.1:1/f\"></form></body></html>")
            .Add("/b.html", "<html><head><title>B</title></head><body><form action=\"http://127.0.0.1:1/f\"></form></body></html>");
        await TestApp.Crawl(site.Url);
        using var ctx = TestApp.NewContext();

        Panel(ctx, "security");

        var bars = Chart(ctx, "createBarChart").Bars;
        Assert.Equal(1, bars["Protocol Relative Resource Links"]);
        // /a.html and /b.html each post a form to an http URL, so the count is 2.
        Assert.Equal(2, bars["Form on HTTP URL"]);
        // Mixed content is an https page's; these pages are all plain http.
        Assert.Equal(0, bars["Mixed Content"]);
    }

    [Fact]
    public void ResponseCodeIssueKeysWithBracketsResolve()
    {
        using var ctx = TestApp.NewContext();
        // The issue key "redirection(3XX)" contains brackets.
        var row = Newtonsoft.Json.JsonConvert.SerializeObject(new RightPanelType<string, string, KeyValuePair<int, double>, string>("responsecodeinternal", "redirection(3XX)", new(1, 50), null));

        var panel = Panel(ctx, null, "Issues", row);

        // The description is found under "responsecodeinternal:" but the how-to-fix text under
        // "responsecode:", and the panel shows both.
        Assert.Contains((string)Globals.Belrolia.Terms["issuedesc"]["responsecodeinternal:redirection(3XX)"], panel.Markup);
        Assert.Contains((string)Globals.Belrolia.Terms["issuehowtofix"]["responsecode:redirection(3XX)"], panel.Markup);
    }
}
