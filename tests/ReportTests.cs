/*
 * Crawls small TestSite instances and drives the Sitemap, Issues (as ErrorsView) and SiteNavMenu
 * report views with bUnit. It checks the files they write to TARANTULA_DOWNLOADS, their popups and
 * searches, and the counts that the crawler's SEOReport and Issues summaries compute. Each site
 * builder fixes the pages that a test's numbers rest on. ValidateSitemap and DownloadReport wrap
 * the multi-step UI flows, and WaitForCall polls the recorded JS calls on the view's renderer.
 * Tests read results through the static Controller.Spider, so the figures always belong to the
 * most recent crawl.
 */
using System.IO.Compression;
using System.Xml.Linq;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.Components;
using SitemapView = Tarantula_MAUI.Views.MainArea.Sitemap;
using ErrorsView = Tarantula_MAUI.Views.MainArea.Issues;

namespace Tarantula.Tests;

/// <summary>Sitemap, SEO report and crawl-errors views after a crawl of a small local site.</summary>
public class ReportTests
{
    /// <summary>
    /// Created once when the class is first used, so every test can write, delete and read files
    /// there; TARANTULA_DOWNLOADS has to be set beforehand, since a null path makes CreateDirectory
    /// throw.
    /// </summary>
    private static readonly string Downloads = Directory.CreateDirectory(Environment.GetEnvironmentVariable("TARANTULA_DOWNLOADS")!).FullName;

    /// <summary>Home (a title of 45 characters, a description of 180, a canonical link to A, an image with alt text and one without) links two pages sharing a title and description, one page without a description, one with a title of 58 characters and a description of 210, and a dead external link.</summary>
    private static TestSite SmallSite()
    {
        var site = new TestSite();
        // The link to port 9 on the loopback address is the dead external link: the tests serve
        // nothing there, so it becomes the Issues view's broken link and the report's one dofollow
        // external link. Of the two images, the one without alt gives the report's single empty
        // alt text.
        site.Add("/", $"<html><head><title>{new string('h', 45)}</title><meta name=\"description\" content=\"{new string('h', 180)}\"><link rel=\"canonical\" href=\"{site.Url}a.html\"></head><body><img src=\"{site.Url}a.png\" alt=\"A\"><img src=\"{site.Url}a.png\"><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}b.html\">B</a> <a href=\"{site.Url}c.html\">C</a> <a href=\"{site.Url}d.html\">D</a> <a href=\"http://127.0.0.1:9/gone.html\">Gone</a></body></html>")
            .Add("/a.html", "<html><head><title>Same</title><meta name=\"description\" content=\"Same text\"></head><body>A</body></html>")
            .Add("/b.html", "<html><head><title>Same</title><meta name=\"description\" content=\"Same text\"></head><body>B</body></html>")
            .Add("/c.html", "<html><head><title>C</title></head><body>C</body></html>")
            .Add("/d.html", $"<html><head><title>{new string('d', 58)}</title><meta name=\"description\" content=\"{new string('d', 210)}\"></head><body>D</body></html>")
            .Add("/a.png", "png", "image/png");
        return site;
    }

    /// <summary>Home links A and B; no two of the three pages are alike.</summary>
    private static TestSite ThreePages()
    {
        var site = new TestSite();
        // Used where distinct pages are needed: the generated sitemap, and the exact-copy count,
        // which later replaces b.html to make a copy.
        site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}b.html\">B</a></body></html>")
            .Add("/a.html", "<html><head><title>A</title></head><body>A</body></html>")
            .Add("/b.html", "<html><head><title>B</title></head><body>B</body></html>");
        return site;
    }

    /// <summary>Home links two pages, one with a capital letter; its sitemap also lists a page nothing links to and a page that is gone.</summary>
    private static TestSite SitemapSite()
    {
        var site = new TestSite();
        // Five url entries: the root, a.html and Mixed.html, which the crawl reaches, plus
        // extra.html, which no link reaches, and gone.html, which has no page and answers 404.
        // Validation thus finds two listed pages the crawl lacks.
        var locs = string.Concat(new[] { "", "a.html", "extra.html", "Mixed.html", "gone.html" }.Select(page => $"<url>\n<loc>{site.Url}{page}</loc>\n</url>\n"));
        site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}Mixed.html\">Mixed</a></body></html>")
            .Add("/a.html", "<html><head><title>A</title></head><body>A</body></html>")
            .Add("/Mixed.html", "<html><head><title>Mixed</title></head><body>Mixed</body></html>")
            .Add("/extra.html", "<html><head><title>Extra</title></head><body>Extra</body></html>")
            .Add("/sitemap.xml", $"<urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">\n{locs}</urlset>", "application/xml");
        return site;
    }

    /// <summary>Crawls the site, opens the sitemap view on its sitemap and presses Validate.</summary>
    private static async Task<IRenderedComponent<SitemapView>> ValidateSitemap(TestSite site, BunitContext ctx)
    {
        // The crawl comes first, so validation has crawled links to compare with.
        await TestApp.Crawl(site.Url);
        var view = ctx.Render<SitemapView>();
        // The textarea appears once the view has read the site's sitemap.xml.
        view.WaitForAssertion(() => Assert.Contains("<textarea", view.Markup));
        // The third button is Validate; it is clicked without InvokeAsync, and callers wait for
        // the popup themselves.
        view.FindAll("button")[2].Click();
        return view;
    }

    /// <summary>The program's context with the refresh timer the header creates at start.</summary>
    private static BunitContext NewContext()
    {
        // Views rendered without a Header still get the refresh timer; ??= creates it once for the
        // process, with a 300 ms interval, and keeps it across tests.
        Globals.TimerStateChange ??= new System.Timers.Timer(300);
        return TestApp.NewContext();
    }

    /// <summary>Waits up to ten seconds for a JS call of the view, reading the calls on its renderer, where the view makes them.</summary>
    private static async Task WaitForCall<T>(IRenderedComponent<T> view, BunitContext ctx, string identifier) where T : IComponent
    {
        var called = false;
        // Polls every 100 ms, at most 100 times, so for about 10 seconds; on timeout it returns
        // quietly and the caller's assertions fail instead.
        for (var i = 0; i < 100 && !called; i++)
        {
            await Task.Delay(100);
            // The calls are read inside InvokeAsync, on the renderer's dispatcher, where the view
            // makes them.
            await view.InvokeAsync(() => called = ctx.JSInterop.Invocations.Any(call => call.Identifier == identifier));
        }
    }

    private static void Branding(string name, string email, string agency)
    {
        // The report reads these three stored settings; with all three empty it asks for them
        // before generating.
        Globals.Settings.Update("Name", name);
        Globals.Settings.Update("Email", email);
        Globals.Settings.Update("AgencyName", agency);
    }

    private static string DownloadReport(IRenderedComponent<SiteNavMenu> menu)
    {
        var zipPath = Path.Combine(Downloads, "SEOReport.zip");
        // Removes an older zip so the file opened below can only be the new one; File.Delete does
        // nothing when there is none.
        File.Delete(zipPath);
        menu.Find("#seoreport").Click();
        // The primary footer button downloads; generation is taken as done once every modal has
        // closed, within 30 seconds.
        menu.Find(".modal-footer .btn-primary").Click();
        menu.WaitForAssertion(() => Assert.Empty(menu.FindAll(".modal")), TimeSpan.FromSeconds(30));
        using var zip = ZipFile.OpenRead(zipPath);
        // The zip holds the report's assets beside report.html, whose text is returned; a missing
        // entry throws at GetEntry's null.
        Assert.NotNull(zip.GetEntry("SEOReport/assets/report.css"));
        using var reader = new StreamReader(zip.GetEntry("SEOReport/report.html")!.Open());
        return reader.ReadToEnd();
    }

    // Jobs

    [Fact]
    public async Task SeoReportZipHoldsTheFilledReport()
    {
        using var site = SmallSite();
        using var ctx = NewContext();
        Branding("Ann Auditor", "ann@agency.test", "Agency Test");
        await TestApp.Crawl(site.Url);

        var html = DownloadReport(ctx.Render<SiteNavMenu>());

        // No "{{" left means every placeholder of the report template was filled.
        Assert.DoesNotContain("{{", html);
        Assert.Contains("Agency Test", html);
        Assert.Contains("ann@agency.test", html);
    }

    [Fact]
    public async Task WithoutBrandingTheWarningOffersSettingsOrGenerateAnyway()
    {
        using var site = SmallSite();
        using var ctx = NewContext();
        Branding("", "", "");
        await TestApp.Crawl(site.Url);
        var menu = ctx.Render<SiteNavMenu>();

        menu.Find("#seoreport").Click();
        // With no branding, the modal first warns and names what is missing.
        Assert.Contains(Globals.Belrolia.Term("seo-report.name-email-agency-logo"), menu.Find(".modal-body").TextContent);
        // The first footer button leads to the settings page.
        menu.FindAll(".modal-footer button")[0].Click();
        Assert.EndsWith("/settings", ctx.Services.GetRequiredService<NavigationManager>().Uri);

        menu.Find("#seoreport").Click();
        // The second footer button goes on without branding, and the footer then offers the
        // download.
        menu.FindAll(".modal-footer button")[1].Click();
        Assert.Contains(Globals.Belrolia.Term("seo-report.btn-download"), menu.Find(".modal-footer").TextContent);
    }

    [Fact]
    public async Task GeneratedSitemapListsTheCrawledPagesWithW3CDates()
    {
        using var site = ThreePages();
        var spider = await TestApp.Crawl(site.Url);
        // Deletes an older sitemap.xml so the file loaded below is the one generated now.
        File.Delete(Path.Combine(Downloads, "sitemap.xml"));
        using var ctx = NewContext();
        var view = ctx.Render<SitemapView>();
        // ThreePages serves no sitemap.xml, so the view shows its not-found text and the generate
        // button.
        view.WaitForAssertion(() => Assert.Contains(Globals.Belrolia.Term("sitemap.not-found"), view.Markup));

        // button.ms-auto generates the sitemap; its toast is awaited as the sign that the file is
        // written.
        view.Find("button.ms-auto").Click();

        await WaitForCall(view, ctx, "toastAlert");
        var xml = XDocument.Load(Path.Combine(Downloads, "sitemap.xml"));
        var ns = XNamespace.Get("http://www.sitemaps.org/schemas/sitemap/0.9");
        // Expected: every crawled link that answered 200, compared with the loc entries after both
        // are sorted.
        var crawled = spider.Links.Values.Where(l => l.StatusCode == 200).Select(l => l.Url).OrderBy(u => u);
        Assert.Equal(crawled, xml.Descendants(ns + "loc").Select(e => e.Value).OrderBy(u => u));
        // Each lastmod is a date alone, year-month-day, with no time part.
        Assert.All(xml.Descendants(ns + "lastmod"), e => Assert.Matches(@"^\d{4}-\d{2}-\d{2}$", e.Value));
    }

    [Fact]
    public async Task ValidatingASitemapShowsThePageTheCrawlLacks()
    {
        using var site = SitemapSite();
        using var ctx = NewContext();

        var view = await ValidateSitemap(site, ctx);

        view.WaitForAssertion(() => Assert.Contains(Globals.Belrolia.Term("sitemap.popup1-text-foundurl"), view.Markup));
        // The popup gives 2 listed URLs missing from the crawl, extra.html and gone.html;
        // Mixed.html was crawled, so it matches.
        Assert.Contains(Globals.Belrolia.Term("sitemap.popup1-text-thereare") + "2" + Globals.Belrolia.Term("sitemap.popup1-text-urlsinsitemap"), view.Find(".modal-body label").TextContent);

        // A sitemap of more than 10,000 URLs adds the count-exceeded popup, and its close button closes it.
        site.Add("/sitemap.xml", $"<urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">{string.Concat(Enumerable.Range(0, 10001).Select(i => $"\n<loc>{site.Url}p{i}.html</loc>"))}\n</urlset>", "application/xml");
        // ValidateSitemap crawls the site again before validating the new sitemap.
        view = await ValidateSitemap(site, ctx);
        view.WaitForAssertion(() => Assert.Contains(Globals.Belrolia.Term("sitemap.popup2-text-countexceeded"), view.Markup), TimeSpan.FromSeconds(30));
        // The count-exceeded popup is added last, so the last close button is its own.
        await view.InvokeAsync(() => view.FindAll(".modal-headerclose").Last().Click());
        Assert.DoesNotContain(Globals.Belrolia.Term("sitemap.popup2-text-countexceeded"), view.Markup);
    }

    [Fact]
    public async Task ErrorsListShowsTheBrokenLinkAndExportsIt()
    {
        using var site = SmallSite();
        await TestApp.Crawl(site.Url);
        using var ctx = NewContext();
        var view = ctx.Render<ErrorsView>();

        view.WaitForAssertion(() => Assert.Contains("http://127.0.0.1:9/gone.html", view.Find("tbody").TextContent));
        // Removes earlier exports so Single finds only the file written now.
        foreach (var old in Directory.GetFiles(Downloads, "issues *.csv")) File.Delete(old);
        // The export button; the downloadFile call is awaited as the sign that the CSV is written.
        await view.InvokeAsync(() => view.Find("button.btn-outline-primary").Click());

        await WaitForCall(view, ctx, "downloadFile");
        Assert.Contains("http://127.0.0.1:9/gone.html", File.ReadAllText(Directory.GetFiles(Downloads, "issues *.csv").Single()));
    }

    [Fact]
    public async Task ClearEmptiesTheOpenErrorsList()
    {
        using var site = SmallSite();
        using var ctx = NewContext();
        // The Header holds the Clear button and is rendered before the crawl.
        var header = ctx.Render<Header>();
        await TestApp.Crawl(site.Url);
        var view = ctx.Render<ErrorsView>();
        view.WaitForAssertion(() => Assert.NotEmpty(view.FindAll("tbody tr")));

        await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.clear").Click());

        // Within 2 seconds and with no new crawl, the open list redraws empty.
        view.WaitForAssertion(() => Assert.Empty(view.FindAll("tbody tr")), TimeSpan.FromSeconds(2));
    }

    [Fact]
    public async Task SearchWithNoMatchEmptiesTheErrorsList()
    {
        using var site = SmallSite();
        await TestApp.Crawl(site.Url);
        using var ctx = NewContext();
        var view = ctx.Render<ErrorsView>();
        view.WaitForAssertion(() => Assert.NotEmpty(view.FindAll("tbody tr")));

        await view.InvokeAsync(() => view.Find("input.search-input").Change("no-such-error"));
        // button.custom-btn is the search button.
        await view.InvokeAsync(() => view.Find("button.custom-btn").Click());

        // No error holds the text, so no row is left.
        Assert.Empty(view.FindAll("tbody tr"));

        // An advanced search on the error's address: its summary in the box, searched again, is not taken as text.
        await view.InvokeAsync(() => view.FindAll("#advancetablesearch select")[0].Change("Information"));
        await view.InvokeAsync(() => view.Find("#advancetablesearch input").Change("gone"));
        await view.InvokeAsync(() => view.Find("#advancetablesearch .modal-footer .btn-primary").Click());
        // Only the port-9 link's row contains "gone".
        Assert.Single(view.FindAll("tbody tr"));
        await view.InvokeAsync(() => view.Find("button.custom-btn").Click());
        // Searching again from the box keeps the same single row.
        Assert.Single(view.FindAll("tbody tr"));

        // An empty stack is a condition too; an unfinished pattern matches nothing and breaks no search.
        await view.InvokeAsync(() => view.FindAll("#advancetablesearch select")[0].Change("Stack"));
        await view.InvokeAsync(() => view.FindAll("#advancetablesearch select")[1].Change("IsEmpty"));
        await view.InvokeAsync(() => view.Find("#advancetablesearch input").Change(""));
        await view.InvokeAsync(() => view.Find("#advancetablesearch .modal-footer .btn-primary").Click());
        Assert.Empty(view.FindAll("tbody tr"));
        await view.InvokeAsync(() => view.FindAll("#advancetablesearch select")[1].Change("MatchesRegex"));
        await view.InvokeAsync(() => view.Find("#advancetablesearch input").Change("("));
        await view.InvokeAsync(() => view.Find("#advancetablesearch .modal-footer .btn-primary").Click());
        Assert.Empty(view.FindAll("tbody tr"));
    }

    // Rules

    [Fact]
    public async Task ReportCountsDuplicatesMissingDescriptionsDofollowLinksCanonicalsAndEmptyAlts()
    {
        using var site = SmallSite();
        using var ctx = NewContext();
        Branding("Ann Auditor", "ann@agency.test", "Agency Test");
        await TestApp.Crawl(site.Url);

        DownloadReport(ctx.Render<SiteNavMenu>());

        var report = Controller.Spider.SEOReport;
        // a.html and b.html share both title and description, so each duplicate count is 2, one
        // per page.
        Assert.Equal((2, 2), (report.DuplicateTitles, report.DuplicateMetaDescriptions));
        // c.html alone has no description.
        Assert.Equal(1, report.EmptyMetaDescription);
        // The port-9 link is the one dofollow link to another host.
        Assert.Equal(1, report.DofollowExternalLinks);
        // Home holds the one canonical link and the one image without alt.
        Assert.Equal((1, 1), (report.NumberOfPageWithRelCanonical, report.EmptyAltText));
        // The canonical row links to a.html, the canonical's target.
        Assert.Contains($"<td class=\"w-50\"><a href=\"{site.Url}a.html\">", report.PagesCanonicalRow);
        // Titles over 55 and descriptions over 200 characters are too long, measured on their text.
        Assert.Equal((1, 1), (report.TooLongTitles, report.TooLongMetaDescription));
        // The row gives d.html's title length, 58.
        Assert.Contains("<td class=\"w-50\">58</td>", report.TooLongTitlesRow);
        // A page's plain-http error and warning add to those of its page checks, counted afresh by each summary.
        Controller.Spider.Issues.GetAllSectionData();
        // a.html's tally in the per-page issue data.
        var tally = Controller.Spider.Issues.IssuesLinkData.Single(kv => kv.Key.Url == $"{site.Url}a.html").Value;
        Assert.Equal((3, 8), (tally.IssuesCount, tally.WarningsCount));
        // The sitemap is found as the Sitemap view finds it.
        Assert.Equal(Globals.Belrolia.Term("no"), report.IsSitemap);
        using var withSitemap = SitemapSite();
        // Crawling SitemapSite and building the report again turns the answer to yes.
        await TestApp.Crawl(withSitemap.Url);
        await Controller.Spider.SEOReport.GetSEOReportData();
        Assert.Equal(Globals.Belrolia.Term("yes"), Controller.Spider.SEOReport.IsSitemap);
    }

    /// <summary>Counts of the crawler's issue summary, which the SEO report's header reads.</summary>
    private static async Task<int[]> SummaryCounts(TestSite site, params string[] keys)
    {
        // Crawls the site and rebuilds the issue summary. For each key it finds the one row whose
        // Type is the localized issues-UR. term and returns its count, the Key of
        // PercentageAndCount. Single throws if that row is missing or repeated.
        await TestApp.Crawl(site.Url);
        var issues = Controller.Spider.Issues;
        issues.GetAllSectionData();
        return keys.Select(key => issues.SectionData.Single(r => r.Type == Globals.Belrolia.Term("issues-UR." + key)).PercentageAndCount.Key).ToArray();
    }

    [Fact]
    public async Task SummaryCountsAPageWithNoTitleDescriptionOrKeywordsAsMissingThem()
    {
        using var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title><meta name=\"description\" content=\"Home page\"><meta name=\"keywords\" content=\"home\"></head><body><a href=\"{site.Url}a.html\">A</a></body></html>")
            .Add("/a.html", "<html><head></head><body>A</body></html>");

        // Only a.html lacks a title, a description and keywords; home has all three, so each count
        // is 1.
        Assert.Equal(new[] { 1, 1, 1 }, await SummaryCounts(site, "titles-missing", "meta-description-missing", "meta-keywords-missing"));
    }

    [Fact]
    public async Task SummaryCountsEachPageThatHasAnExactCopy()
    {
        using var site = ThreePages();
        // No two pages are alike, so the count is 0.
        Assert.Equal(new[] { 0 }, await SummaryCounts(site, "content-exact-duplicates"));

        // b.html now serves the same page as a.html; both pages of the pair count, giving 2.
        site.Add("/b.html", "<html><head><title>A</title></head><body>A</body></html>");
        Assert.Equal(new[] { 2 }, await SummaryCounts(site, "content-exact-duplicates"));
    }

    [Fact]
    public async Task ReportCountsEveryClientAndServerErrorAndMarksThePagesWithErrors()
    {
        using var site = new TestSite();
        // missing.html is linked but not served, so together with 403 and 410 it makes three 4xx
        // links; 502 and 503 make two 5xx links.
        site.Add("/", $"<html><head><title>Home</title></head><body>{string.Concat(new[] { "missing", "forbidden", "gone", "down", "busy" }.Select(p => $"<a href=\"{site.Url}{p}.html\">{p}</a> "))}</body></html>")
            .Add("/forbidden.html", "Forbidden", status: 403)
            .Add("/gone.html", "Gone", status: 410)
            .Add("/down.html", "Bad gateway", status: 502)
            .Add("/busy.html", "Unavailable", status: 503);
        await TestApp.Crawl(site.Url);
        // The issue summary is built before the report, which reads it.
        Controller.Spider.Issues.GetAllSectionData();

        await Controller.Spider.SEOReport.GetSEOReportData();

        var report = Controller.Spider.SEOReport;
        Assert.Equal((3, 2), (report.NumberOf4XXStatusCodeLinks, report.NumberOf5XXStatusCodeLinks));
        // Both counts are above zero, so each gets the remove icon.
        Assert.Equal(("assets/remove.png", "assets/remove.png"), (report.NumberOf4XXStatusCodeLinksIcons, report.NumberOf5XXStatusCodeLinksIcons));
        // Plain-http pages each have an error, so each is a page with errors.
        Assert.Equal(Controller.Spider.Issues.IssuesLinkData.Count(x => x.Value.IssuesCount > 0), report.PagesWithW3CHTMLErrorsAndWarnings);
        Assert.Equal("assets/remove.png", report.PagesWithW3CHTMLErrorsAndWarningsIcon);
    }

    [Fact]
    public void ReportChartSlicesShareTheCircleWithoutAnyError()
    {
        var issues = new Spider.Issues { IssueCount = 0, OppCount = 1, WarningCount = 3 };

        // Of 4 counted items, the opportunity takes 1/4 of 360 = 90 degrees and the warnings take
        // 3/4 = 270; with no issues there is no issue slice.
        Assert.Equal((0, 90, 270), (issues.GetIssueDegree(), issues.GetOppDegree(), issues.GetWarningDegree()));
    }

    [Fact]
    public async Task ReportIsProducedBeforeAnyPageIsCrawled()
    {
        using var site = SmallSite();
        using var ctx = NewContext();
        Branding("Ann Auditor", "ann@agency.test", "Agency Test");
        // InitCrawl sets the crawl up without running it, so the report is built with no crawled
        // page.
        Controller.InitCrawl(site.Url);

        Assert.DoesNotContain("{{", DownloadReport(ctx.Render<SiteNavMenu>()));
    }

    [Fact]
    public async Task CrawlChoiceCrawlsThePagesOnlyTheSitemapListsAndValidatingAgainFindsNoneMissing()
    {
        using var site = SitemapSite();
        using var ctx = NewContext();
        var view = await ValidateSitemap(site, ctx);
        view.WaitForAssertion(() => Assert.NotEmpty(view.FindAll(".modal")));
        // Slows the site so the crawl started next is still running when the view is checked.
        site.Delay = 300;

        // The secondary footer button chooses to crawl the listed pages the crawl lacks.
        await view.InvokeAsync(() => view.Find(".modal-footer .btn-secondary").Click());

        // No header here, so no timer tick: once drawn while the crawl runs, only its end redraws the view.
        for (var i = 0; i < 100 && Controller.Spider.PendingLinksCount == 0; i++)
            await Task.Delay(10);
        // Draws the view by hand while the crawl runs.
        await view.InvokeAsync(() => view.Render());
        // Validate is disabled while the crawl runs.
        Assert.True(view.FindAll("button")[2].HasAttribute("disabled"));
        await TestApp.WaitForEnd();
        // It is enabled again once the crawl ends.
        view.WaitForAssertion(() => Assert.False(view.FindAll("button")[2].HasAttribute("disabled")), TimeSpan.FromSeconds(2));
        // extra.html was crawled and answered 200; gone.html answered 404.
        Assert.Equal((200, 404), (Controller.Spider.Links[$"{site.Url}extra.html"].StatusCode, Controller.Spider.Links[$"{site.Url}gone.html"].StatusCode));
        // Addresses keep their case, so Mixed.html was not crawled again under a lower-case key.
        Assert.DoesNotContain($"{site.Url}mixed.html", Controller.Spider.Links.Keys);

        // Each header still listening reads the results at the crawl's end.
        Controller.Spider.GetValidateUrls();
        Controller.Spider.GetValidateUrls();
        // 4 valid links (root, a.html, extra.html, Mixed.html) and 1 sitemap URL in error
        // (gone.html), not doubled by the second call.
        Assert.Equal((4, 1), (Controller.Spider.ValidLinks.Count, Controller.Spider.ErrorSitemapUrlsCount));

        // Validating again finds nothing missing, so no popup is left once the spinner is gone.
        await view.InvokeAsync(() => view.FindAll("button")[2].Click());
        view.WaitForAssertion(() => Assert.DoesNotContain("spinner-grow", view.Markup));
        Assert.Empty(view.FindAll(".modal"));
    }

    [Fact]
    public async Task AWindowLeftByAReloadNoLongerAnswersTheCrawlEnd()
    {
        // Here gone.html is served too, so every sitemap page can be crawled.
        using var site = SitemapSite().Add("/gone.html", "<html><head><title>Back</title></head><body>Back</body></html>");
        // A first context stands for a window before a reload: its Header and Dashboard are
        // rendered and then disposed.
        var before = NewContext();
        before.Render<Header>();
        before.Render<Tarantula_MAUI.Views.Pages.Dashboard>();
        before.Dispose();
        using var ctx = NewContext();
        var header = ctx.Render<Header>();
        var view = await ValidateSitemap(site, ctx);
        view.WaitForAssertion(() => Assert.NotEmpty(view.FindAll(".modal")));

        // Chooses to crawl the missing pages.
        view.Find(".modal-footer .btn-secondary").Click();

        var validated = Globals.Belrolia.Term("header.alert-sitemapvalidated-msg");
        // The live Header's toast reports the validated sitemap at the crawl's end.
        header.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations["toastAlert"], i => (string)i.Arguments[1]! == validated), TimeSpan.FromSeconds(10));
        // The disposed context records no such toast.
        Assert.DoesNotContain(before.JSInterop.Invocations["toastAlert"], i => (string)i.Arguments[1]! == validated);
    }

    [Fact]
    public async Task DiscardChoiceClosesThePopup()
    {
        using var site = SitemapSite();
        using var ctx = NewContext();
        var view = await ValidateSitemap(site, ctx);
        view.WaitForAssertion(() => Assert.NotEmpty(view.FindAll(".modal")));

        // The primary footer button discards.
        await view.InvokeAsync(() => view.Find(".modal-footer .btn-primary").Click());

        Assert.Empty(view.FindAll(".modal"));
        // The toast says no error URL was found.
        Assert.Contains(ctx.JSInterop.Invocations["toastAlert"], i => (string)i.Arguments[1]! == Globals.Belrolia.Term("sitemap.alert-noerrorurlfound"));
    }

    [Fact]
    public void ResetRemovesTheLastAddedSearchGroup()
    {
        using var ctx = NewContext();
        var view = ctx.Render<ErrorsView>();
        view.FindAll(".orSection .btn-primary").Last().Click(); // Or: adds group 2
        // The second input belongs to the new group 2.
        view.FindAll(".orSection input")[1].Change("only-in-group-2");

        // btn-danger is the reset button.
        view.Find(".btn-danger").Click();

        // One empty input remains: group 2 was removed, and the first group's value is empty.
        Assert.Equal(new[] { "" }, view.FindAll(".orSection input").Select(i => i.GetAttribute("value") ?? ""));
    }
}
