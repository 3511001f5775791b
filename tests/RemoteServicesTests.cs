/*
 * Checks the program's jobs that reach remote services: licence activation, free key requests, the
 * update check, credit history and the stylesheet check counted by the SEO report. A local host
 * from StandIn.Create answers them, and its address is put in TARANTULA_SERVICES before each test.
 * The refusals, the unpaid state and the lack of a newer version that the tests assert are that
 * host's answers. DisposeAsync restores the variable and runs the program's start again so it
 * reads the old address, then stops the host.
 */
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using RemoteServices;
using Tarantula_MAUI;
using Tarantula_MAUI.Classes;
using Tarantula_MAUI.Views.Components;

namespace Tarantula.Tests;

/// <summary>
/// Jobs that call remote services, against the stand-in (stubs/RemoteServices) started by each
/// test and reached through TARANTULA_SERVICES, read by the program's start.
/// </summary>
public class RemoteServicesTests : IAsyncLifetime
{
    /// <summary>
    /// The value from before the test, put back by DisposeAsync.
    /// </summary>
    private readonly string _before = Environment.GetEnvironmentVariable("TARANTULA_SERVICES");
    private WebApplication _standIn;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port; the real address is read after StartAsync.
        _standIn = StandIn.Create("--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning");
        await _standIn.StartAsync();
        Environment.SetEnvironmentVariable("TARANTULA_SERVICES", _standIn.Urls.First());
    }

    public async Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("TARANTULA_SERVICES", _before);
        // Runs the program's start again so it reads the restored address before the host stops.
        new ServiceCollection().AddTarantula();
        await _standIn.DisposeAsync();
    }

    /// <summary>
    /// Fills the modal's first two inputs, name and then email, and submits with its last footer
    /// button.
    /// </summary>
    private static void Activate(IRenderedComponent<Header> header, string name, string email)
    {
        header.FindAll(".modal-body input")[0].Change(name);
        header.FindAll(".modal-body input")[1].Change(email);
        header.FindAll(".modal-footer button").Last().Click();
    }

    [Fact]
    public void PaidActivationShowsTheRefusalInTheModal()
    {
        using var ctx = TestApp.NewContext();
        var header = ctx.Render<Header>();

        // The order code is filled first; with it empty, the activate button only raises the
        // field-empty toast, as the next test shows.
        header.Find("input[aria-label=OrderCode]").Change("ORDER-1");
        header.FindAll("button").First(b => b.TextContent == Globals.Belrolia.Term("header.btn-activate-licence")).Click();
        Activate(header, "Jane Doe", "jane@site.test");

        // The service's refusal is shown in the basic modal's label; up to 10 seconds are allowed
        // for the remote call.
        header.WaitForAssertion(() => Assert.Contains("Code Invalid", header.Find("#basicModal .labelmodaltext").TextContent), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void EmptyOrderCodeGivesTheFieldEmptyToast()
    {
        using var ctx = TestApp.NewContext();
        var header = ctx.Render<Header>();

        header.FindAll("button").First(b => b.TextContent == Globals.Belrolia.Term("header.btn-activate-licence")).Click();

        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "toastAlert" && (string)i.Arguments[0] == Globals.Belrolia.Term("header.alert-field-empty"));
        // The order code input is still shown after the refused click.
        Assert.NotNull(header.Find("input[aria-label=OrderCode]"));
    }

    [Fact]
    public void FreeKeyRequestShowsTheRefusal()
    {
        using var ctx = TestApp.NewContext();
        var header = ctx.Render<Header>();

        header.FindAll("button").First(b => b.TextContent == Globals.Belrolia.Term("header.getyourlicence")).Click();
        Activate(header, "Jane Doe", "jane@site.test");

        header.WaitForAssertion(() => Assert.Contains("Account InActive", header.Find("#basicModal .labelmodaltext").TextContent), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void UpdateCheckFindsTheCurrentVersion()
    {
        using var ctx = TestApp.NewContext();
        var updater = new Updater(Globals.AppCastsURL);

        // An empty answer and a NewVersion equal to the running VersionString: the feed offers no
        // newer version.
        Assert.Equal("", updater.IsUpdateAvailable());
        Assert.Equal(Globals.VersionString, updater.NewVersion);
    }

    [Fact]
    public void CreditPageShowsTheUnpaidState()
    {
        using var ctx = TestApp.NewContext();

        var page = ctx.Render<Tarantula_MAUI.Views.Pages.CreditHistory>();

        // The message is the service's reply for an unpaid licence, and the table shows the
        // no-data term.
        page.WaitForAssertion(() => Assert.Equal("No member found for this licence", page.Find("#creditMessage").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains(Globals.Belrolia.Term("no-data-found"), page.Markup);
    }

    [Fact]
    public async Task SeoReportCountsTheErrorsOfAStylesheet()
    {
        using var site = new TestSite();
        site.Add("/", $"<html><head><title>Home</title><link rel=\"stylesheet\" href=\"{site.Url}site.css\"></head><body>Home</body></html>")
            .Add("/site.css", "body { colr: red; }\na { color: 12px; }", "text/css");
        using var ctx = TestApp.NewContext();
        var spider = await TestApp.Crawl(site.Url);

        await spider.SEOReport.GetSEOReportData();
        // A second report counts afresh.
        await spider.SEOReport.GetSEOReportData();

        // One page has stylesheet faults and is marked with the remove icon, and its row counts 2
        // errors; counting afresh keeps the second run from adding to the first.
        Assert.Equal(1, spider.SEOReport.PagesWithW3CCSSErrorsAndWarnings);
        Assert.Equal("assets/remove.png", spider.SEOReport.PagesWithW3CCSSErrorsAndWarningsIcon);
        Assert.Contains("2 Errors", spider.SEOReport.PagesWithW3CCSSErrorsAndWarningsRow);
    }
}
