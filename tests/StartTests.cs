/*
 * Drives the header, layout and dashboard components through bUnit against small TestSite servers,
 * checking how a crawl starts, pauses, resumes, clears and fails, and how chords and the sidebar
 * navigate. Most tests submit a URL through the header form, which starts a crawl through the
 * static Controller, then poll Controller.Spider with TestApp.WaitForEnd before reading rendered
 * markup or the JS interop calls bUnit recorded. Controller.Spider and Globals are shared by every
 * test, so state left by one test is what the next one starts from, and the assembly runs tests
 * one at a time.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.Components;
using Tarantula_MAUI.Views.Pages;
using Tarantula_MAUI.Views.Shared;

namespace Tarantula.Tests;

public class StartTests
{
    /// <summary>
    /// Home links to a.html and b.html, A links back to Home and B links nowhere, so a crawl from
    /// the root finds three pages. Delay slows every answer so a test can act while the crawl is
    /// still running.
    /// </summary>
    private static TestSite SmallSite(int delay = 0)
    {
        var site = new TestSite { Delay = delay };
        site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{site.Url}a.html\">A</a> <a href=\"{site.Url}b.html\">B</a></body></html>")
            .Add("/a.html", $"<html><head><title>A</title></head><body><a href=\"{site.Url}\">Home</a></body></html>")
            .Add("/b.html", "<html><head><title>B</title></head><body>B</body></html>");
        return site;
    }

    /// <summary>
    /// Change fires the input's bound change handler before the submit, so the form sees the URL.
    /// Awaiting SubmitAsync does not promise the crawl has ended, so callers that read results
    /// still call TestApp.WaitForEnd.
    /// </summary>
    private static async Task<IRenderedComponent<Header>> CrawlFromHeader(BunitContext ctx, string url)
    {
        var header = ctx.Render<Header>();
        header.Find("input.urlsearch").Change(url);
        await header.Find("form").SubmitAsync();
        return header;
    }

    [Fact]
    public void MainWindowOpensWithSidebarHeaderAndLicenceModal()
    {
        using var ctx = TestApp.NewContext();

        var layout = ctx.Render<MainLayout>();

        Assert.NotNull(layout.Find("#sidebarshide #internal"));
        Assert.NotNull(layout.Find("input.urlsearch"));
        // The term is polled rather than read once, for up to ten seconds, because it is not
        // asserted to be present at the first render.
        layout.WaitForAssertion(() => Assert.Contains(Globals.Belrolia.Term("header.activateTarantulaSEO"), layout.Markup), TimeSpan.FromSeconds(10));
    }

    /// <summary>Address and status code of each row the Internal section table shows.</summary>
    private static string[] InternalRows(IRenderedComponent<Dashboard> dashboard)
    {
        // Cell 1 is the address and cell 3 the status, giving strings such as ".../a.html 200".
        // Sorting removes the order in which pages finished.
        return dashboard.FindAll("#internalSection tbody tr").Select(tr => $"{tr.Children[1].TextContent} {tr.Children[3].TextContent}").OrderBy(x => x).ToArray();
    }

    [Fact]
    public async Task TheOpenSectionTableShowsTheFinalRowsWhenTheCrawlEnds()
    {
        // Each answer waits 200 ms, so the dashboard is rendered and the timer is stopped while
        // the crawl is still running.
        using var site = SmallSite(delay: 200);
        // Add replaces the b.html entry, so B now links to c.html, a 301 back to the root, and to
        // gone.html, which has no entry and gets the 404 fallback. The redirect target is already
        // known, so the table ends with five rows.
        site.Add("/b.html", $"<html><body><a href=\"{site.Url}c.html\">C</a> <a href=\"{site.Url}gone.html\">Gone</a></body></html>").Add("/c.html", "", status: 301, headers: new() { ["Location"] = site.Url });
        using var ctx = TestApp.NewContext();

        await CrawlFromHeader(ctx, site.Url);
        var dashboard = ctx.Render<Dashboard>(p => p.Add(x => x.Type, "internal"));
        // No tick comes now, as when the last one comes before the last rows: only the end can refresh the table.
        Globals.TimerStateChange.Enabled = false;
        await TestApp.WaitForEnd();

        // The order matches OrderBy in InternalRows: a space sorts before a letter, so "{site.Url}
        // 200" comes before "{site.Url}a.html 200".
        var final = new[] { $"{site.Url} 200", $"{site.Url}a.html 200", $"{site.Url}b.html 200", $"{site.Url}c.html 301", $"{site.Url}gone.html 404" };
        dashboard.WaitForAssertion(() => Assert.Equal(final, InternalRows(dashboard)), TimeSpan.FromSeconds(2));
    }

    [Fact]
    public async Task HeaderCrawlsPausesResumesAndClears()
    {
        // With 300 ms per answer and a pause right after the start, fewer than three pages can be
        // fetched in the 1200 ms wait, which shows the pause holds.
        using var site = SmallSite(delay: 300);
        using var ctx = TestApp.NewContext();

        var header = await CrawlFromHeader(ctx, site.Url);
        var dashboard = ctx.Render<Dashboard>(p => p.Add(x => x.Type, "internal"));
        // InvokeAsync runs the click on the renderer's dispatcher instead of the test thread.
        await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.pause").Click());
        await Task.Delay(1200);
        Assert.False(Controller.Spider.IsEnded);
        // The paused crawl has neither ended nor fetched all three SmallSite pages.
        Assert.True(Controller.Spider.Pages.Count < 3);

        await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.resume").Click());
        await TestApp.WaitForEnd();
        Assert.Equal(3, Controller.Spider.Pages.Count);

        // Any row's address begins with site.Url, so clicking the first row, whichever page it is,
        // must put site.Url into the lower-right panel.
        await dashboard.InvokeAsync(() => dashboard.FindAll("#internalSection tbody tr")[0].Click());
        Assert.Contains(site.Url, dashboard.Find("#ButtonlPanel").TextContent);

        await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.clear").Click());
        // Loose JSInterop records the toastAlert call without running any script, so the clear
        // message can be checked in Invocations.
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "toastAlert" && (string)i.Arguments[0] == Globals.Belrolia.Term("header.alert-crawlcleared"));
        // The table, the Overview counts, the lower-left panel and the chart are as before a first crawl.
        dashboard.WaitForAssertion(() => Assert.DoesNotContain(site.Url, dashboard.Markup), TimeSpan.FromSeconds(2));
        // The second cell of the Overview table holds the count, which is back to "0".
        Assert.Equal("0", dashboard.FindAll("#UR-Overview td")[1].TextContent);
        Assert.Contains(Globals.Belrolia.Term("startcrawl"), dashboard.Find("#uLPanel").TextContent);
        Assert.Contains(Globals.Belrolia.Term("startacrawl"), dashboard.Find("#containerBottom").TextContent);

        // A new crawl of the site still offers Load, and fills the table again; the window is free while the site is slow to answer.
        await header.Find("form").SubmitAsync();
        // The input still holds the URL, so submitting again finds the saved crawl and shows the
        // found-existing modal with its Load and Start choices.
        Assert.Contains(Globals.Belrolia.Term("header.header-model.found-existing-crawl"), header.Markup);
        // Each answer now takes two seconds, yet the Start click must return within one second, so
        // the click's handler cannot be waiting on page fetches.
        site.Delay = 2000;
        var watch = System.Diagnostics.Stopwatch.StartNew();
        await header.InvokeAsync(() => header.FindAll("button").First(b => b.TextContent.Contains(Globals.Belrolia.Term("header.header-model.start"))).Click());
        Assert.True(watch.ElapsedMilliseconds < 1000);
        await TestApp.WaitForEnd();
        // The new crawl fills the table with the same three pages.
        dashboard.WaitForAssertion(() => Assert.Equal(3, InternalRows(dashboard).Length), TimeSpan.FromSeconds(2));
    }

    [Fact]
    public async Task ACrawlWhoseSiteCannotBeReachedShowsTheErrorAndOffersCrawlAgain()
    {
        using var ctx = TestApp.NewContext();

        // A loopback address on which no TestSite listens, so the first request fails.
        var header = await CrawlFromHeader(ctx, "http://127.0.0.1:9/");

        Assert.Contains(ctx.JSInterop.Invocations["toastAlert"], i => (string)i.Arguments[0]! == Globals.Belrolia.Term("something-wents-wrong"));
        // After the failure the Crawl button is shown again, so the user can retry.
        Assert.False(TestApp.HeaderButton(header, "header.crawl").HasAttribute("hidden"));
    }

    [Fact]
    public async Task PagesInFlightEndingAfterClearLeaveTheHeaderAsClearLeftIt()
    {
        // 500 ms per answer keeps a.html and b.html in flight long enough for the pause and Clear
        // to land while they are fetched.
        using var site = SmallSite(delay: 500);
        using var ctx = TestApp.NewContext();
        var header = await CrawlFromHeader(ctx, site.Url);
        // A page counts as in flight when Spider.Links holds its full URL with status Crawling.
        bool Fetching(string page) => Controller.Spider.Links.TryGetValue(site.Url + page, out var link) && link.CrawlStatus == TarantulaDb.LinkManager.CrawlStatus.Crawling;
        // Polls up to 200 times at 10 ms, about two seconds, and stops early once both pages are
        // being fetched.
        for (var i = 0; i < 200 && !(Fetching("a.html") && Fetching("b.html")); i++)
            await Task.Delay(10);
        // Keeps the Spider being cleared, since after Clear Controller.Spider is null and could no
        // longer be reached.
        var cleared = Controller.Spider;

        // The Clear's own end comes first, the pages' end after it.
        var ends = 0;
        var lateEnd = new TaskCompletionSource();
        // The TaskCompletionSource completes on the second CrawlEnded, the one raised when the
        // fetches finish.
        cleared.CrawlEnded += () => { if (++ends == 2) lateEnd.TrySetResult(); };

        await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.pause").Click());
        await header.InvokeAsync(() => TestApp.HeaderButton(header, "header.clear").Click());
        await lateEnd.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // Re-renders so the markup shows the header's state after the late end, which must still
        // hide Clear.
        header.Render();
        Assert.True(TestApp.HeaderButton(header, "header.clear").HasAttribute("hidden"));
        // With no crawl left, Clear does nothing.
        await header.InvokeAsync(() => header.Instance.ClearCrawl());
        Assert.Null(Controller.Spider);
    }

    [Fact]
    public async Task ACrawledUrlThatIsPartOfASavedOneJoinsTheRecentSites()
    {
        using var site = SmallSite();
        using var ctx = TestApp.NewContext();

        // A URL under /slow/ and then its folder, which is a prefix of the first; SmallSite serves
        // neither, so both pages answer 404.
        await CrawlFromHeader(ctx, site.Url + "slow/0.html");
        await TestApp.WaitForEnd();
        await CrawlFromHeader(ctx, site.Url + "slow/");
        await TestApp.WaitForEnd();

        // A fresh Header reads the saved recent sites; the shorter URL must be added alongside the
        // longer one, not matched to it.
        var sites = ctx.Render<Header>().FindAll(".SpanSearchli span").Select(span => span.TextContent).ToList();
        Assert.Contains(site.Url + "slow/0.html", sites);
        Assert.Contains(site.Url + "slow/", sites);
    }

    [Fact]
    public async Task EmptyOrBlankUrlGivesTheMissingUrlToast()
    {
        using var ctx = TestApp.NewContext();

        await CrawlFromHeader(ctx, "");
        await CrawlFromHeader(ctx, "   ");

        // Empty and whitespace-only input each produce exactly one missing-URL toast, two in all.
        Assert.Equal(2, ctx.JSInterop.Invocations["toastAlert"].Count(i => (string)i.Arguments[0] == Globals.Belrolia.Term("header.alert-missingurl")));
    }

    [Fact]
    public async Task AWordThatIsNoUrlEndsInTheErrorToast()
    {
        using var ctx = TestApp.NewContext();

        // Off the test thread, so that a header still waiting for a link fails the test instead of holding it.
        var crawl = Task.Run(() => CrawlFromHeader(ctx, "garden-tools"));

        // WhenAny never throws on timeout, so completion is checked after at most ten seconds.
        await Task.WhenAny(crawl, Task.Delay(10000));
        Assert.True(crawl.IsCompleted, "the header still waits for a link");
        Assert.Contains(ctx.JSInterop.Invocations["toastAlert"], i => (string)i.Arguments[0] == Globals.Belrolia.Term("something-wents-wrong"));

        // The same word again finds its db; Start then ends the same way.
        var header = await CrawlFromHeader(ctx, "garden-tools");
        // The modal's Start button is the one whose text equals the term exactly; ClickAsync gets
        // default mouse arguments, and Task.Run keeps a hang off the test thread as above.
        var start = Task.Run(() => header.InvokeAsync(() => header.FindAll("button").First(b => b.TextContent == Globals.Belrolia.Term("header.header-model.start")).ClickAsync(new())));
        await Task.WhenAny(start, Task.Delay(10000));
        Assert.True(start.IsCompleted, "Start still waits for a link");
    }

    [Fact]
    public async Task SecondCrawlOfTheSameSiteOpensTheExistingCrawlModal()
    {
        using var site = SmallSite();
        // TestApp.Crawl saves a finished crawl of the site before any header exists, so the
        // header's first submit finds it.
        await TestApp.Crawl(site.Url);
        using var ctx = TestApp.NewContext();

        var header = await CrawlFromHeader(ctx, site.Url);

        Assert.Contains(Globals.Belrolia.Term("header.header-model.found-existing-crawl"), header.Markup);
    }

    [Fact]
    public void SidebarAndChordsNavigateToASection()
    {
        using var ctx = TestApp.NewContext();
        var layout = ctx.Render<MainLayout>();

        layout.Find("#sidebarshide #external").Click();
        // bUnit's NavigationManager records the navigation, so its Uri ends with the section's
        // route.
        Assert.EndsWith("/external", ctx.Services.GetService<NavigationManager>()!.Uri);

        var wrapper = layout.Find(".layout-wrapper");
        foreach (var key in new[] { "Control", "Shift", "I" })
            wrapper.KeyDown(key);
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "simulateAnchorClick" && (string)i.Arguments[0] == "internal");

        // A layout chord, then Escape, removes the size class the chord added.
        foreach (var (chord, id, size) in new[] { ("U+R", "containerRight", "divstyleforkeyWidth"), ("B+L", "containerLeftbottom", "divstyleforkeyHeight") })
        {
            // Counts removeClassFromElement calls for this chord's element and size class, to
            // compare before and after Escape.
            int Removed() => ctx.JSInterop.Invocations["removeClassFromElement"].Count(i => (string)i.Arguments[0] == id && (string)i.Arguments[1] == size);
            wrapper.KeyUp("Escape");
            foreach (var key in new[] { "Control", "Shift" }.Concat(chord.Split('+')))
                wrapper.KeyDown(key);
            Assert.Contains(ctx.JSInterop.Invocations["addClassToElement"], i => (string)i.Arguments[0] == id && (string)i.Arguments[1] == size);
            var before = Removed();
            wrapper.KeyUp("Control");
            wrapper.KeyDown("Escape");
            // Releasing Control and then pressing Escape adds exactly one removal of the class the
            // chord added.
            Assert.Equal(before + 1, Removed());
        }
    }
}
