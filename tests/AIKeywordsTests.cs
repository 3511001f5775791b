using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RemoteServices;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.MainArea;

namespace Tarantula.Tests;

/// <summary>
/// AI Keywords and Rewrite with AI after a crawl, against the stand-in (chat-completions and
/// credits) started by each test and reached through TARANTULA_SERVICES.
/// </summary>
public class AIKeywordsTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance for each test, so these fields hold the values from before that
    /// test's setup, and DisposeAsync restores them.
    /// </summary>
    private readonly string _before = Environment.GetEnvironmentVariable("TARANTULA_SERVICES");
    private readonly string _saleCode = Globals.SaleCode;
    private WebApplication _standIn;
    private TestSite _site;

    public async Task InitializeAsync()
    {
        // Header creates the timer the views attach to; these tests render no header.
        Globals.TimerStateChange ??= new System.Timers.Timer(Globals.REFRESH_WAIT);
        _standIn = StandIn.Create("--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning");
        await _standIn.StartAsync();
        // Urls holds the real bound address only after StartAsync, so this must come after the
        // start.
        Environment.SetEnvironmentVariable("TARANTULA_SERVICES", _standIn.Urls.First());
        new ServiceCollection().AddTarantula();

        _site = new TestSite();
        // The home page links to spiders.html by absolute URL so that the crawl reaches it.
        _site.Add("/", $"<html><head><title>Home</title></head><body><a href=\"{_site.Url}spiders.html\">Spiders</a></body></html>")
            .Add("/spiders.html", "<html><head><title>Garden Spiders</title></head><body><article><h1>Spiders in the garden</h1><p>Spiders spin webs. Webs catch flies.</p></article></body></html>");
        await TestApp.Crawl(_site.Url);
    }

    public async Task DisposeAsync()
    {
        Globals.SaleCode = _saleCode;
        Environment.SetEnvironmentVariable("TARANTULA_SERVICES", _before);
        new ServiceCollection().AddTarantula();
        _site.Dispose();
        await _standIn.DisposeAsync();
    }

    private Credits.Member Pay()
    {
        Globals.SaleCode = "SALE-AI";
        return _standIn.Services.GetRequiredService<Credits>().AddMember("SALE-AI", "Jane Doe", "jane@site.test", 10);
    }

    /// <summary>
    /// Reads the third cell of the one row whose second cell is the spiders.html URL. Single throws
    /// if no row, or more than one row, matches.
    /// </summary>
    private string Answer<T>(IRenderedComponent<T> view) where T : IComponent =>
        view.FindAll("tbody tr").Single(tr => tr.Children[1].TextContent.Trim() == $"{_site.Url}spiders.html").Children[2].TextContent.Trim();

    /// <summary>
    /// Clicks the first button in that same row.
    /// </summary>
    private void Ask<T>(IRenderedComponent<T> view) where T : IComponent =>
        view.FindAll("tbody tr").Single(tr => tr.Children[1].TextContent.Trim() == $"{_site.Url}spiders.html").QuerySelector("button")!.Click();

    [Fact]
    public void AskingWhileUnpaidIsRefusedWithTheCreditServersMessage()
    {
        using var ctx = TestApp.NewContext();
        var view = ctx.Render<AIKeywords>();

        Ask(view);

        view.WaitForAssertion(() => Assert.Equal("No member found for this licence", view.Find("#aiMessage").TextContent), TimeSpan.FromSeconds(10));
        // A refused request must store nothing.
        Assert.Empty(Controller.Spider.Db.AIKeywords.Gets());
    }

    [Fact]
    public void PaidKeywordsOfThePageComeBackStoredAndListed()
    {
        var member = Pay();
        using var ctx = TestApp.NewContext();
        var view = ctx.Render<AIKeywords>();

        Ask(view);

        view.WaitForAssertion(() => Assert.Equal("spiders, garden, webs, spin, catch", Answer(view)), TimeSpan.FromSeconds(10));
        Assert.Equal("spiders, garden, webs, spin, catch", Controller.Spider.Db.AIKeywords.Gets().Single().Keywords);
        // With 10 credits at the start, the charge is the difference from what remains; for
        // example, a cost of 1 leaves 9.
        Assert.Equal(10 - Globals.AIKeywordsUsedCredit, member.Credit);
    }

    [Fact]
    public void PaidRewriteOfThePageComesBackStoredAndListed()
    {
        var member = Pay();
        using var ctx = TestApp.NewContext();
        var view = ctx.Render<RewriteWithAI>();

        Ask(view);

        view.WaitForAssertion(() => Assert.Equal("Spiders in the garden Spiders spin webs. Webs catch flies.", Answer(view)), TimeSpan.FromSeconds(10));
        Assert.Single(Controller.Spider.Db.RewriteKeywords.Gets());
        Assert.Equal(10 - Globals.AIRewriteUsedCredit, member.Credit);
    }

    [Fact]
    public async Task ExportWritesTheAnswersToACsvFile()
    {
        var page = Controller.Spider.Links.Values.First(l => l.Url == $"{_site.Url}spiders.html");
        Controller.Spider.Db.AIKeywords.Insert(new TarantulaDb.AIKeywordsManager.AIKeywords { LinkId = page.Id, Keywords = "spiders, webs" });
        using var ctx = TestApp.NewContext();
        var downloads = Environment.GetEnvironmentVariable("TARANTULA_DOWNLOADS");
        // Files from earlier runs are removed so that Single below sees only this export. The
        // Exists check covers a first run, when the folder may not exist yet.
        foreach (var old in Directory.Exists(downloads) ? Directory.GetFiles(downloads, "Keywords *") : []) File.Delete(old);

        await ctx.Render<AIKeywords>().Find("button[type=submit]").ClickAsync(new());

        // Each exported line quotes both the URL and the keywords.
        Assert.Contains($"\"{page.Url}\",\"spiders, webs\"", File.ReadAllLines(Directory.GetFiles(downloads, "Keywords *").Single()));
    }
}
