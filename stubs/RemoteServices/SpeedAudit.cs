// Stand-in for the page-speed audit service (pagespeedonline/v5/runPagespeed) and the field-data
// service (v1/records:queryRecord, v1/records:queryHistoryRecord) that Spider.PageSpeedInsight
// calls. Nothing is rendered here: the page asked about is fetched, with the scripts, stylesheets
// and images it names, and the answers hold only what those fetches measure (times, byte sizes,
// counts, elements) in the shapes PageSpeedInsight reads. Figures that need a rendering browser or
// real visitors are left out. A request with no key is refused, as the real services refuse it.
using System.Diagnostics;
using System.Text.Json.Nodes;
using HtmlAgilityPack;

namespace RemoteServices;

public class SpeedAudit
{
    /// <summary>Fetches in one field-data round; the p75 is taken over them.</summary>
    private const int Samples = 5;

    private readonly HttpClient _client = new();

    /// <summary>The times to first byte of each round measured for an address, oldest round first.</summary>
    private readonly Dictionary<string, List<(DateTime Date, List<int> Times)>> _rounds = new();

    private record Fetch(string Url, string Type, int Status, string MimeType, int Bytes, double Start, double FirstByte, double End, byte[] Body);

    public void Map(WebApplication app)
    {
        app.MapGet("/pagespeedonline/v5/runPagespeed", async (HttpRequest request) =>
        {
            if (string.IsNullOrEmpty(request.Query["key"]))
                return MissingKey();
            string url = request.Query["url"];
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return Error(400, "INVALID_ARGUMENT", "Invalid value at 'url'");
            return await Audit(uri, request.Query["strategy"].ToString());
        });
        app.MapPost("/v1/records:queryRecord", (HttpRequest request) => Field(request, false));
        app.MapPost("/v1/records:queryHistoryRecord", (HttpRequest request) => Field(request, true));
    }

    private static IResult MissingKey() => Error(403, "PERMISSION_DENIED", "The request is missing a valid API key.");

    private static IResult Error(int code, string status, string message) =>
        Results.Json(new { error = new { code, message, status } }, statusCode: code);

    private async Task<Fetch> Get(Uri uri, string type, Stopwatch clock)
    {
        var start = clock.Elapsed.TotalMilliseconds;
        using var response = await _client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
        var firstByte = clock.Elapsed.TotalMilliseconds;
        var body = await response.Content.ReadAsByteArrayAsync();
        return new Fetch(response.RequestMessage!.RequestUri!.ToString(), type, (int)response.StatusCode,
            response.Content.Headers.ContentType?.MediaType ?? "", body.Length, start, firstByte, clock.Elapsed.TotalMilliseconds, body);
    }

    /// <summary>Loads the page and what it names, and lists each load as the lab audit does.</summary>
    private async Task<IResult> Audit(Uri uri, string strategy)
    {
        var clock = Stopwatch.StartNew();
        Fetch page;
        try
        {
            page = await Get(uri, "Document", clock);
        }
        catch (HttpRequestException ex)
        {
            return Error(400, "INVALID_ARGUMENT", "The audit returned error: FAILED_DOCUMENT_REQUEST. " + ex.Message);
        }
        if (page.Status >= 400)
            return Error(400, "INVALID_ARGUMENT", $"The audit returned error: ERRORED_DOCUMENT_REQUEST. (Status code: {page.Status})");

        var html = new HtmlDocument();
        html.LoadHtml(System.Text.Encoding.UTF8.GetString(page.Body));
        var named = Named(html, "//script[@src]", "src", "Script")
            .Concat(Named(html, "//link[@href][contains(translate(@rel, 'STYLESHEET', 'stylesheet'), 'stylesheet')]", "href", "Stylesheet"))
            .Concat(Named(html, "//img[@src]", "src", "Image"));
        var loads = new List<Fetch> { page };
        // Each resource is fetched one after another on the shared clock, whereas Lighthouse loads
        // a page's resources in parallel in a browser. Only scripts, stylesheet links and images
        // named in the HTML are fetched.
        foreach (var (src, type) in named.DistinctBy(n => n.Src))
        {
            if (!Uri.TryCreate(new Uri(page.Url), src, out var resource) || !resource.Scheme.StartsWith("http"))
                continue;
            try { loads.Add(await Get(resource, type, clock)); }
            catch (HttpRequestException) { }
        }

        var responseTime = Math.Round(page.FirstByte - page.Start);
        var audits = new JsonObject
        {
            ["network-requests"] = new JsonObject
            {
                ["id"] = "network-requests",
                ["title"] = "Network Requests",
                ["score"] = null,
                ["scoreDisplayMode"] = "informative",
                ["details"] = new JsonObject
                {
                    ["type"] = "table",
                    ["items"] = new JsonArray(loads.Select(l => (JsonNode)new JsonObject
                    {
                        ["url"] = l.Url,
                        ["resourceType"] = l.Type,
                        ["statusCode"] = l.Status,
                        ["mimeType"] = l.MimeType,
                        ["transferSize"] = l.Bytes,
                        ["resourceSize"] = l.Bytes,
                        ["networkRequestTime"] = Math.Round(l.Start, 1),
                        ["networkEndTime"] = Math.Round(l.End, 1),
                    }).ToArray()),
                },
            },
            ["total-byte-weight"] = new JsonObject
            {
                ["id"] = "total-byte-weight",
                ["numericValue"] = loads.Sum(l => l.Bytes),
                ["numericUnit"] = "byte",
            },
            ["server-response-time"] = new JsonObject
            {
                ["id"] = "server-response-time",
                ["numericValue"] = responseTime,
                ["numericUnit"] = "millisecond",
                ["details"] = new JsonObject
                {
                    ["type"] = "opportunity",
                    // The audit's target is 100 ms; what the page takes beyond it is the saving.
                    ["overallSavingsMs"] = Math.Max(responseTime - 100, 0),
                    ["items"] = new JsonArray(new JsonObject { ["url"] = page.Url, ["responseTime"] = responseTime }),
                },
            },
            ["dom-size"] = new JsonObject
            {
                ["id"] = "dom-size",
                ["numericValue"] = html.DocumentNode.Descendants().Count(n => n.NodeType == HtmlNodeType.Element),
                ["numericUnit"] = "element",
            },
            // Layout shifts are seen only while a browser renders the page; the audit is listed as
            // not run, as the service lists an audit that failed.
            ["cumulative-layout-shift"] = new JsonObject
            {
                ["id"] = "cumulative-layout-shift",
                ["score"] = null,
                ["scoreDisplayMode"] = "error",
                ["errorMessage"] = "The page was not rendered, so no layout shift was measured.",
            },
        };
        return Results.Json(new JsonObject
        {
            ["id"] = page.Url,
            ["analysisUTCTimestamp"] = DateTime.UtcNow.ToString("o"),
            ["lighthouseResult"] = new JsonObject
            {
                ["requestedUrl"] = uri.ToString(),
                ["finalUrl"] = page.Url,
                ["fetchTime"] = DateTime.UtcNow.ToString("o"),
                ["configSettings"] = new JsonObject { ["formFactor"] = strategy, ["onlyCategories"] = new JsonArray("performance") },
                ["audits"] = audits,
            },
        });
    }

    /// <summary>Nearest-rank 75th percentile.</summary>
    private static int P75(List<int> times) => times.Order().ElementAt((int)Math.Ceiling(0.75 * times.Count) - 1);

    private static IEnumerable<(string Src, string Type)> Named(HtmlDocument html, string xpath, string attribute, string type) =>
        html.DocumentNode.SelectNodes(xpath)?.Select(n => (HtmlEntity.DeEntitize(n.GetAttributeValue(attribute, "")), type)) ?? [];

    /// <summary>
    /// Field data: one round of fetches of the address gives the p75 time to first byte of this
    /// period; the history answer lists the p75 of every round measured so far.
    /// </summary>
    private async Task<IResult> Field(HttpRequest request, bool history)
    {
        if (string.IsNullOrEmpty(request.Query["key"]))
            return MissingKey();
        var body = await JsonNode.ParseAsync(request.Body);
        var url = body?["url"]?.ToString() ?? body?["origin"]?.ToString();
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return Error(400, "INVALID_ARGUMENT", "Invalid value at 'url'");

        var times = new List<int>();
        var clock = Stopwatch.StartNew();
        try
        {
            // Five fetches made from here take the place of the real visitors whose visits the
            // field-data service aggregates.
            for (var i = 0; i < Samples; i++)
            {
                var fetch = await Get(uri, "Document", clock);
                if (fetch.Status >= 400)
                    return Error(404, "NOT_FOUND", "No field data found for this URL.");
                times.Add((int)Math.Round(fetch.FirstByte - fetch.Start));
            }
        }
        catch (HttpRequestException)
        {
            return Error(404, "NOT_FOUND", "No field data found for this URL.");
        }
        List<(DateTime Date, List<int> Times)> rounds;
        lock (_rounds)
        {
            rounds = _rounds.TryGetValue(uri.ToString(), out var list) ? list : _rounds[uri.ToString()] = new();
            // The history gains one round per call, whereas the real history answer lists a run of
            // weekly periods.
            rounds.Add((DateTime.UtcNow.Date, times));
            rounds = rounds.ToList();
        }

        var bins = new[] { (Start: 0, End: (int?)800), (800, 1800), (1800, null) };
        double Density((int Start, int? End) bin, List<int> values) =>
            Math.Round((double)values.Count(t => t >= bin.Start && (bin.End == null || t < bin.End)) / values.Count, 4);
        JsonObject Date(DateTime d) => new() { ["year"] = d.Year, ["month"] = d.Month, ["day"] = d.Day };
        JsonObject Period(DateTime d) => new() { ["firstDate"] = Date(d), ["lastDate"] = Date(d) };

        var metric = history
            ? new JsonObject
            {
                ["histogramTimeseries"] = new JsonArray(bins.Select(b => (JsonNode)new JsonObject
                {
                    ["start"] = b.Start,
                    ["end"] = b.End,
                    ["densities"] = new JsonArray(rounds.Select(r => (JsonNode)Density(b, r.Times)).ToArray()),
                }).ToArray()),
                ["percentilesTimeseries"] = new JsonObject { ["p75s"] = new JsonArray(rounds.Select(r => (JsonNode)P75(r.Times)).ToArray()) },
            }
            : new JsonObject
            {
                ["histogram"] = new JsonArray(bins.Select(b => (JsonNode)new JsonObject { ["start"] = b.Start, ["end"] = b.End, ["density"] = Density(b, times) }).ToArray()),
                ["percentiles"] = new JsonObject { ["p75"] = P75(times) },
            };
        var record = new JsonObject
        {
            ["key"] = new JsonObject { ["formFactor"] = body?["formFactor"]?.ToString(), ["url"] = uri.ToString() },
            ["metrics"] = new JsonObject { ["experimental_time_to_first_byte"] = metric },
        };
        if (history)
            record["collectionPeriods"] = new JsonArray(rounds.Select(r => (JsonNode)Period(r.Date)).ToArray());
        else
            record["collectionPeriod"] = Period(DateTime.UtcNow.Date);
        return Results.Json(new JsonObject { ["record"] = record });
    }
}
