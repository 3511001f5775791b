/*
 * Shared setup for the UI tests: it prepares a temporary environment, builds bUnit contexts with
 * the app's services, drives crawls through the static Controller, and serves test pages over
 * HTTP. A module initializer sets the config and download folders before any test runs; NewContext
 * registers services with AddTarantula, and Crawl and WaitForEnd start Controller.Spider and poll
 * until it ends. TestSite reserves a free loopback port, answers from an in-memory page table
 * after an optional delay, and returns 404 for paths it does not hold. Tests share Controller and
 * Globals statics, so the assembly attribute turns off parallel runs.
 */
using System.Net;
using System.Runtime.CompilerServices;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Tarantula_MAUI;
using Tarantula_MAUI.Views.Components;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tarantula.Tests;

/// <summary>
/// Starts the program the way the host does (AppServices.AddTarantula), with its data folder and
/// download folder in a temporary place, and crawls sites served by TestSite.
/// </summary>
public static class TestApp
{
    /// <summary>
    /// The process id keeps test runs in separate processes in separate folders.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "tarantula-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void Init()
    {
        // Runs once, when the test assembly loads; the config folder is created here, while the
        // download folder is only named.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
        Environment.SetEnvironmentVariable("TARANTULA_DOWNLOADS", Path.Combine(Root, "downloads"));
    }

    public static BunitContext NewContext()
    {
        var ctx = new BunitContext();
        // Loose mode returns defaults for JS calls no test has set up and still records each call
        // in Invocations, which tests read for toasts and class changes.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddTarantula();
        return ctx;
    }

    /// <summary>The header's button that shows the term's text.</summary>
    public static IElement HeaderButton(IRenderedComponent<Header> header, string termKey) =>
        header.FindAll("button").First(b => b.TextContent.Contains(Globals.Belrolia.Term(termKey)));

    /// <summary>Crawls the URL through Controller as the header does, and waits for the end.</summary>
    public static async Task<Spider.Site> Crawl(string url, bool startOver = true)
    {
        // Globals.Settings stays null until AddTarantula has run, so a throwaway service
        // collection sets the globals when no context has been built yet.
        if (Globals.Settings == null)
            new ServiceCollection().AddTarantula();
        Controller.InitCrawl(url);
        // IsResume is the inverse of startOver: true here continues a saved crawl instead of
        // starting afresh.
        Controller.Spider.IsResume = !startOver;
        await Controller.Crawl();
        await WaitForEnd();
        return Controller.Spider;
    }

    public static async Task WaitForEnd()
    {
        // Up to 600 polls of 50 ms, about thirty seconds, before the assert fails the test.
        for (var i = 0; i < 600 && !Controller.Spider.IsEnded; i++)
            await Task.Delay(50);
        Assert.True(Controller.Spider.IsEnded, "the crawl did not end");
    }
}

/// <summary>A small site served on 127.0.0.1: path -> (status, content type, body, extra headers).</summary>
public sealed class TestSite : IDisposable
{
    private readonly HttpListener _listener = new();
    public Dictionary<string, (int Status, string Type, string Body, Dictionary<string, string> Headers)> Pages { get; } = new();
    public string Url { get; }

    /// <summary>Milliseconds each answer waits, so a crawl can be paused midway.</summary>
    public int Delay { get; set; }

    public TestSite()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once so HttpListener
        // can bind the same port.
        var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Url = $"http://127.0.0.1:{port}/";
        // HttpListener prefixes must end in a slash, which Url does.
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // Serve runs unawaited for the listener's whole life and ends when Dispose closes it.
        _ = Serve();
    }

    public TestSite Add(string path, string body, string type = "text/html", int status = 200, Dictionary<string, string> headers = null)
    {
        // Adding a path again replaces its entry, which tests use to change one page of a site;
        // null headers become an empty set.
        Pages[path] = (status, type, body, headers ?? new());
        return this;
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once the listener is closed, which ends the loop quietly.
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            // Requests are answered one at a time: the next one is not accepted until this one has
            // waited Delay and been written, so three pages at 300 ms take at least 900 ms.
            await Task.Delay(Delay);
            // Pages are keyed by AbsolutePath, so a query string does not change the match; an
            // unknown path gets 404 and a small HTML body.
            var found = Pages.TryGetValue(ctx.Request.Url!.AbsolutePath, out var page);
            ctx.Response.StatusCode = found ? page.Status : 404;
            ctx.Response.ContentType = found ? page.Type : "text/html";
            if (found)
                foreach (var h in page.Headers) ctx.Response.Headers[h.Key] = h.Value;
            var bytes = System.Text.Encoding.UTF8.GetBytes(found ? page.Body : "<html><body>Not found</body></html>");
            ctx.Response.ContentLength64 = bytes.Length;
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
