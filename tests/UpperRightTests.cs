/*
 * Checks the dashboard's upper-right panel, with its Overview counts, Issues list, Site structure
 * and Response time bands, along with the rows these send when picked and the files their export
 * writes. Most tests crawl NewSite's eight links with TestApp.Crawl, then render Dashboard and
 * choose the panel in its select. Some render first and let the crawl's end or a Clear refresh the
 * table. Helpers read cells as trimmed text, find Overview sections under their title rows, and
 * decode the JSON the BottomRightPanel receives. Exports are read back from the download folder
 * TestApp's module initializer sets.
 */
using AngleSharp.Dom;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.Components;
using Tarantula_MAUI.Views.Pages;

namespace Tarantula.Tests;

/// <summary>The upper-right panel on the routed page: Overview, Issues, Site structure, Response time and their exports.</summary>
public class UpperRightTests
{
    /// <summary>
    /// Read when the class is first used, after TestApp's module initializer has set the variable.
    /// </summary>
    private static readonly string Downloads = Environment.GetEnvironmentVariable("TARANTULA_DOWNLOADS");

    /// <summary>Eight internal links: five pages (one 404, one nofollow, one rel=next and AMP), a stylesheet, a script and an image.</summary>
    private static TestSite NewSite()
    {
        var site = new TestSite();
        var u = site.Url;
        // missing.html has no entry, so it answers 404 and is the site's only client error; the
        // stylesheet, script and image count as three of the eight internal links.
        return site.Add("/", $"<html><head><title>Home</title><link rel=\"stylesheet\" href=\"{u}css/site.css\"><script src=\"{u}js/app.js\"></script></head><body><h1>Home</h1><img src=\"{u}img/logo.png\">" +
                             $"<a rel=\"next\" href=\"{u}a.html\">A</a><a href=\"{u}blog/b.html\">B</a><a rel=\"nofollow\" href=\"{u}blog/c.html\">C</a><a href=\"{u}missing.html\">M</a></body></html>")
            .Add("/a.html", "<html amp><head><title>A page</title></head><body><h1>A</h1></body></html>")
            .Add("/blog/b.html", "<html><head><title>B page</title></head><body><h1>B</h1></body></html>")
            .Add("/blog/c.html", "<html><head><title>C page</title></head><body><h1>C</h1></body></html>")
            .Add("/css/site.css", "body{}", "text/css")
            .Add("/js/app.js", "var a=1;", "application/javascript")
            .Add("/img/logo.png", "PNG", "image/png");
    }

    private static (BunitContext, IRenderedComponent<Dashboard>) Open(string option, string section = null)
    {
        var ctx = TestApp.NewContext();
        // Gives Dashboard a 300 ms timer when no earlier test has left one in Globals.
        Globals.TimerStateChange ??= new System.Timers.Timer(300);
        var cut = ctx.Render<Dashboard>(p => p.Add(x => x.Type, section));
        // The select chooses which upper-right panel is shown, for example "Overview" or "Issues".
        cut.Find("#exampleFormControlSelect1").Change(option);
        return (ctx, cut);
    }

    private static string[] Cells(IElement row) => row.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray();

    /// <summary>The rows of an Overview section, found under its title row.</summary>
    private static IElement[] OverviewRows(IRenderedComponent<Dashboard> cut, string title) =>
        cut.FindAll("#UR-Overview th").First(th => th.TextContent.Trim() == "◢ " + title).Closest("tbody").NextElementSibling.QuerySelectorAll("tr").ToArray();

    /// <summary>
    /// The count is the second cell of the row whose first cell is the type, for example
    /// ("Internal", "HTML") gives "5". Single throws when the type is missing from the section.
    /// </summary>
    private static string OverviewCount(IRenderedComponent<Dashboard> cut, string title, string type) => Cells(OverviewRows(cut, title).Single(r => Cells(r)[0] == type))[1];

    /// <summary>The addresses the upper-left section table shows.</summary>
    private static IEnumerable<string> SectionUrls(IRenderedComponent<Dashboard> cut, string tableId) => cut.FindAll($"#{tableId} tbody tr").Select(r => Cells(r)[1]);

    /// <summary>
    /// Issue rows read name, kind, priority, count and percent, for example "Client Error (4xx)",
    /// "Issues", "High", "1", "12%".
    /// </summary>
    private static IElement IssueRow(IRenderedComponent<Dashboard> cut, string type) => cut.FindAll("#UR-Issues tbody tr").First(r => Cells(r)[0] == type);

    private static async Task<string[]> Export(IRenderedComponent<Dashboard> cut, string prefix)
    {
        // Removes earlier exports with the same prefix so that Single finds only the new file;
        // with no download folder yet, there is nothing to remove.
        foreach (var old in Directory.Exists(Downloads) ? Directory.GetFiles(Downloads, prefix + "*") : []) File.Delete(old);
        // The export button is the absolutely positioned button in #containerTopBottom.
        await cut.Find("#containerTopBottom button[style*='absolute']").ClickAsync(new());
        return File.ReadAllLines(Directory.GetFiles(Downloads, prefix + "*").Single());
    }

    /// <summary>
    /// SelectedUpperRightRow holds the picked row as a JSON string, turned back into its typed
    /// result here.
    /// </summary>
    private static Globals.GetUpperRightSelectedResult PickedRow(IRenderedComponent<Dashboard> cut) =>
        Newtonsoft.Json.JsonConvert.DeserializeObject<Globals.GetUpperRightSelectedResult>(cut.FindComponent<BottomRightPanel>().Instance.SelectedUpperRightRow);

    [Fact]
    public async Task OverviewShowsTheSiteCountsWhenTheCrawlEnds()
    {
        using var site = NewSite();
        var (ctx, cut) = Open("Overview");
        using var _ = ctx;

        await TestApp.Crawl(site.Url);

        // The Dashboard is rendered before the crawl, so these rows come from the refresh at the
        // end. Five of eight is 62.5 and one of eight is 12.5, shown as 62% and 12%.
        cut.WaitForAssertion(() => Assert.Equal(
            new[] { "All 8 100%", "HTML 5 62%", "JavaScript 1 12%", "CSS 1 12%", "Images 1 12%", "PDF 0 0%", "Documents 0 0%", "Other 0 0%" },
            OverviewRows(cut, "Internal").Select(r => string.Join(" ", Cells(r)))));
        // missing.html is the one 4xx of the eight internal links.
        Assert.Equal(new[] { "Client Error (4xx)", "1", "12%" }, Cells(OverviewRows(cut, "Response Codes (Internal)").Single(r => Cells(r)[0] == "Client Error (4xx)")));
        // The AMP rows are of the AMP pages, as the AMP section lists them.
        Assert.Equal("1", OverviewCount(cut, "AMP", "All"));
    }

    [Fact]
    public async Task PickingAnOverviewRowSendsItsSectionAndFilter()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Overview");
        using var _ = ctx;

        // Row 0 of the Internal section is All, so row 1 is HTML.
        OverviewRows(cut, "Internal")[1].Click();

        var picked = PickedRow(cut);
        // HTML sends the internal section with the html filter, its count of 5, 62.0 percent and
        // empty custom data.
        Assert.Equal(("internal", "html", 5, 62.0, ""), (picked.SelectSectionType, picked.FilterType, picked.PercentagAndCount.Key, picked.PercentagAndCount.Value, picked.CustomData));
        Assert.Contains("selected", OverviewRows(cut, "Internal")[1].ClassList);
    }

    [Fact]
    public async Task IssuesListsIssuesWithCountsAndCategoryButtonsFilterIt()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Issues");
        using var _ = ctx;

        Assert.Equal(new[] { "Client Error (4xx)", "Issues", "High", "1", "12%" }, Cells(IssueRow(cut, "Client Error (4xx)")));
        var kinds = cut.FindAll("#UR-Issues tbody tr").Select(r => Cells(r)[1]).ToList();
        Assert.Contains("Issues", kinds); Assert.Contains("Warnings", kinds); Assert.Contains("Opportunity", kinds);

        // Category buttons start with their name; after a click only that kind remains, and the
        // button's text becomes "Warnings: n" with n equal to the rows shown.
        cut.FindAll("button.google-analytics-btn").First(b => b.TextContent.StartsWith("Warnings")).Click();

        var warnings = cut.FindAll("#UR-Issues tbody tr").Select(r => Cells(r)[1]).ToList();
        Assert.All(warnings, k => Assert.Equal("Warnings", k));
        Assert.Equal($"Warnings: {warnings.Count}", cut.FindAll("button.google-analytics-btn").First(b => b.TextContent.StartsWith("Warnings")).TextContent);
    }

    [Fact]
    public async Task IssuesListsAPageWithNoTitleAsMissingItsTitle()
    {
        using var site = new TestSite();
        // bare.html has no title element, so it is the one page with a missing title.
        site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{site.Url}bare.html\">Bare</a></body></html>")
            .Add("/bare.html", "<html><body><h1>Bare</h1></body></html>");
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Issues");
        using var _ = ctx;

        Assert.Equal("1", Cells(IssueRow(cut, "Page Titles: Missing"))[3]);
    }

    [Fact]
    public async Task PickingAnIssueShowsItsDescription()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Issues");
        using var _ = ctx;

        IssueRow(cut, "Client Error (4xx)").Click();

        Assert.Contains(Globals.Belrolia.Term("issuedesc.responsecode:clienterror4xx"), cut.Find("#containerBottom").TextContent);
    }

    [Fact]
    public async Task SiteStructureShowsTheFoldersWithIndexableCounts()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("SiteStructure");
        using var _ = ctx;

        // TrimStart drops the expand markers from folder names. blog holds b.html and c.html;
        // c.html, reached only by the nofollow link, counts in the last column instead of the
        // middle one, giving "blog 2 1 1".
        var rows = cut.FindAll("#UR-SiteStructure tbody tr").Select(r => string.Join(" ", Cells(r)).TrimStart('◢', '▶')).ToList();
        Assert.Contains("blog 2 1 1", rows);
        Assert.Contains("b.html 1 1 0", rows);
        Assert.Contains("c.html 1 0 1", rows);
        Assert.Contains("a.html 1 1 0", rows);
    }

    [Fact]
    public async Task ResponseTimeShowsEachLinkInOneBand()
    {
        using var site = NewSite();
        var spider = await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("ResponseTime");
        using var _ = ctx;

        var rows = cut.FindAll("#UR-ResponseTime tbody tr").Select(Cells).ToList();
        // Ten one-second bands, "0 - 1" to "9 - 10"; their counts add up to all eight links, so
        // each link falls into exactly one band.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => $"{i} - {i + 1}"), rows.Select(r => r[0]));
        Assert.Equal(8, rows.Sum(r => int.Parse(r[1])));
    }

    [Fact]
    public async Task OverviewExportWritesTheRowsOfThePanel()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Overview");
        using var _ = ctx;

        var lines = await Export(cut, "overview");

        // Each block is headed by its own section title (Pagination's too, not "URL").
        foreach (var title in new[] { "Internal", "Pagination" })
        {
            var rows = OverviewRows(cut, title);
            Assert.Equal(rows.Select(r => string.Join(",", Cells(r))), lines.Skip(Array.IndexOf(lines, title) + 1).Take(rows.Length));
        }
    }

    [Fact]
    public async Task IssuesExportWritesTheRowsOfThePanel()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Issues");
        using var _ = ctx;

        var lines = await Export(cut, "issues_");

        Assert.Equal(cut.FindAll("#UR-Issues tbody tr").Select(r => string.Join(",", Cells(r))), lines.Skip(1));
    }

    [Fact]
    public async Task ResponseTimeExportWritesTheRowsOfThePanel()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("ResponseTime");
        using var _ = ctx;

        var lines = await Export(cut, "response_times_");

        // Each exported line is the row's cells joined by commas, led by "' " and with the
        // trailing percent sign left off.
        Assert.Equal(cut.FindAll("#UR-ResponseTime tbody tr").Select(r => "' " + string.Join(",", Cells(r)).TrimEnd('%')), lines.Skip(1));
    }

    [Fact]
    public async Task ExportingWithNoCrawlGivesTheExportMessage()
    {
        // Controller.Spider is static, so it is set to null only for this test and put back in
        // finally for the tests after it.
        var spider = Controller.Spider;
        Controller.Spider = null;
        try
        {
            foreach (var option in new[] { "Overview", "Issues", "ResponseTime" })
            {
                var (ctx, cut) = Open(option);
                using var _ = ctx;
                await cut.Find("#containerTopBottom button[style*='absolute']").ClickAsync(new());
                // Even with no crawl, each panel's export shows the success toast exactly once in
                // its own context.
                Assert.Single(ctx.JSInterop.Invocations, i => i.Identifier == "toastAlert" && (string)i.Arguments[0] == "Export successful");
            }
        }
        finally { Controller.Spider = spider; }
    }

    [Fact]
    public async Task IssuesSiteStructureAndResponseTimeShowNoCrawlOnceCleared()
    {
        foreach (var option in new[] { "Issues", "SiteStructure", "ResponseTime" })
        {
            // A new site for each panel; Overview is chosen first, then the crawl runs, and the
            // panel being tested is picked afterwards.
            using var site = NewSite();
            var (ctx, cut) = Open("Overview");
            using var _ = ctx;
            var header = ctx.Render<Header>();
            await TestApp.Crawl(site.Url);
            cut.Find("#exampleFormControlSelect1").Change(option);
            // Waits until the crawl's rows are shown, so the empty table after Clear shows the
            // Clear and not a table that was never filled.
            cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll($"#UR-{option} tbody tr")));

            await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.clear").Click());

            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll($"#UR-{option} tbody tr")), TimeSpan.FromSeconds(2));
        }
    }

    // The rules the jobs rest on.

    [Fact]
    public async Task ResponseTimeBandHoldsTheLinksOfItsWholeSecondOnly()
    {
        using var site = NewSite();
        var spider = await TestApp.Crawl(site.Url);
        // Zip sets times in the Links dictionary's order: the first link gets 1000 ms, the second
        // 1999 ms and the other six 999 ms.
        foreach (var (link, ms) in spider.Links.Values.Zip(new[] { 1000, 1999, 999, 999, 999, 999, 999, 999 }))
            link.ResponseTime = ms;
        var (ctx, cut) = Open("ResponseTime");
        using var _ = ctx;

        var counts = cut.FindAll("#UR-ResponseTime tbody tr").Select(r => int.Parse(Cells(r)[1])).ToList();
        // 999 ms falls in "0 - 1" (six links) while 1000 and 1999 fall in "1 - 2" (two links), so
        // a band holds times from n to n+1 whole seconds, up to but not including n+1.
        Assert.Equal(new[] { 6, 2 }, counts.Take(2));
        // Two of eight links is 25.0 percent, written in the export without a percent sign.
        Assert.Contains("' 1 - 2,2,25.0", await Export(cut, "response_times_"));
    }

    [Fact]
    public async Task IssueRowsAreSentUnderTheirOwnSection()
    {
        using var site = NewSite();
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Issues");
        using var _ = ctx;

        // Each issue key, looked up as a term, must send its own section when picked, for example
        // http sends "security".
        foreach (var (type, section) in new[] { ("pagination-contains-pagination", "pagination"), ("canonicals-missing", "canonicals"), ("http", "security"), ("titles-below-30-characters", "titles") })
        {
            IssueRow(cut, Globals.Belrolia.Term("issues-UR." + type)).Click();
            Assert.Equal(section, PickedRow(cut).SelectSectionType);
        }
    }

    // Overview and Issues rows: the URL group, same as H1, the H1 rows, picked rows filtering the section.

    [Fact]
    public async Task UrlGroupCountsTheSitesUrlsAndSameAsH1AndTheH1RowsReadEachPagesOwnH1s()
    {
        // Home's and A's titles are their h1, and A has two. B's title is Home's h1, but B has only
        // an h2 of 70 characters and an h3. C and the 404 page have no heading.
        using var site = NewSite().Add("/a.html", "<html><head><title>A page</title></head><body><h1>A page</h1><h1>A2</h1></body></html>")
            .Add("/blog/b.html", $"<html><head><title>Home</title></head><body><h2>{new string('b', 70)}</h2><h3>B</h3></body></html>")
            .Add("/blog/c.html", "<html><head><title>C page</title></head><body>C</body></html>");
        // Same as H1 is 2: Home and A have a title equal to their own first h1. B's title equals
        // Home's h1, not one of B's own, so it does not count. H1 Missing is 3: B, C and the 404.
        // Over 70 is 0 because B's long heading is an h2. Multiple is 1, for A.
        await TestApp.Crawl(site.Url);
        var (ctx, cut) = Open("Overview");
        using var _ = ctx;

        Assert.Equal("8", OverviewCount(cut, "URL", "All"));
        Assert.Equal("2", OverviewCount(cut, "Page Titles", "Same as H1"));
        Assert.Equal(new[] { "5", "3", "0", "1" }, new[] { "All", "H1 Missing", "H1 Over 70 Characters", "Multiple H1" }.Select(type => OverviewCount(cut, "Headings", type)));
        ctx.Render<BottomRightPanel>(p => p.Add(x => x.Type, "headings").Add(x => x.SelectBottomRightPanel, "Overview"));
        // The last createBarChart call for chartHeadings carries the bars as a JSON array in its
        // second argument, one Count for each H1 row.
        var bars = Newtonsoft.Json.Linq.JArray.Parse((string)ctx.JSInterop.Invocations["createBarChart"].Last(i => (string)i.Arguments[0] == "chartHeadings").Arguments[1]);
        Assert.Equal(new[] { 3, 0, 1 }, bars.Select(b => (int)b["Count"]));
        cut.Find("#exampleFormControlSelect1").Change("Issues");
        Assert.Equal(new[] { "2", "3", "1" }, new[] { "Page Titles: Same as H1", "H1: Missing", "H1: Multiple" }.Select(type => Cells(IssueRow(cut, type))[3]));
        // With no page over 70, Issues shows no row for it, while Overview lists it with 0.
        Assert.DoesNotContain(cut.FindAll("#UR-Issues tbody tr"), r => Cells(r)[0] == "H1: Over 70 Characters");
        // The crawler's own issues, which the SEO report reads.
        var issues = Controller.Spider.Issues;
        // GetAllSectionData fills SectionData, whose counts for the same keys must match the
        // panel: 2, 3, 0 and 1.
        issues.GetAllSectionData();
        Assert.Equal(new[] { 2, 3, 0, 1 }, new[] { "titles-same-as-h1", "headings-missing", "headings-over-70-characters", "headings-h1-multiple" }
            .Select(key => issues.SectionData.Single(r => r.Type == Globals.Belrolia.Term("issues-UR." + key)).PercentageAndCount.Key));
    }

    [Fact]
    public async Task PickedExternalResponseCodeAndIssueRowsFilterTheSection()
    {
        // A second site linked from a.html gives one external link, answering 200.
        using var other = new TestSite().Add("/", "<html><body>Other</body></html>");
        using var site = NewSite().Add("/a.html", $"<html><head><title>A page</title></head><body><h1>A</h1><h1>A2</h1><a href=\"{other.Url}\">O</a></body></html>");
        await TestApp.Crawl(site.Url);
        // With the responsecode section open, picking external Success (2xx) filters its table to
        // the other site's root alone.
        var (ctx, cut) = Open("Overview", "responsecode");
        using var _ = ctx;

        OverviewRows(cut, "Response Codes (External)").Single(r => Cells(r)[0] == "Success (2xx)").Click();
        Assert.Equal(new[] { other.Url }, SectionUrls(cut, "responseCodeSection"));

        // A second context opens Issues with the headings section; picking H1: Multiple filters
        // that table to a.html, the only page with two h1s.
        var (ctx2, issues) = Open("Issues", "headings");
        using var __ = ctx2;
        IssueRow(issues, "H1: Multiple").Click();
        Assert.Equal(new[] { site.Url + "a.html" }, SectionUrls(issues, "headingsSection"));
    }
}
