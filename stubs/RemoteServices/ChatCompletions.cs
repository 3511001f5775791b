// Stand-in for the chat-completions service (v1/chat/completions) that Spider's AskAI calls with a
// bearer key and one user message naming a page's URL. It fetches that page and answers in the
// service's response shape (choices[].message.content). For the keywords prompt the answer is the
// words found most often in the page's title, headings and text, stop words left out,
// comma-separated. A rewrite is beyond what any package served here can do: for the rewrite prompt
// the answer is the page's article text as it stands.
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RemoteServices;

public class ChatCompletions
{
    private static readonly HashSet<string> StopWords = new(
        ("a about above after again against all am an and any are as at be because been before being below " +
         "between both but by can could did do does doing down during each few for from further had has have " +
         "having he her here hers herself him himself his how i if in into is it its itself just me more most " +
         "my myself no nor not now of off on once only or other our ours ourselves out over own same she should " +
         "so some such than that the their theirs them themselves then there these they this those through to " +
         "too under until up very was we were what when where which while who whom why will with would you " +
         "your yours yourself yourselves").Split(' '));

    private readonly HttpClient _client = new();

    public void Map(WebApplication app)
    {
        app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
        {
            if (!request.Headers.Authorization.ToString().StartsWith("Bearer "))
                return Results.Json(new { error = new { message = "No key given", type = "invalid_request_error" } }, statusCode: 401);

            var body = await JsonDocument.ParseAsync(request.Body);
            var prompt = body.RootElement.GetProperty("messages")[0].GetProperty("content").GetString();
            var url = Regex.Match(prompt, @"https?://\S+").Value;
            var html = await _client.GetStringAsync(url);

            var answer = prompt.Contains("re-write") ? Article(html) : string.Join(", ", Keywords(html));
            return Results.Json(new
            {
                id = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model = body.RootElement.GetProperty("model").GetString(),
                choices = new[] { new { index = 0, message = new { role = "assistant", content = answer }, finish_reason = "stop" } },
            });
        });
    }

    /// <summary>The five words found most often in the title, headings and text (first found first on a tie).</summary>
    private static IEnumerable<string> Keywords(string html)
    {
        var text = Text(Inner(html, "title")) + " " + string.Join(" ", Regex.Matches(html, @"<h[1-6][^>]*>(.*?)</h[1-6]>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Select(m => Text(m.Groups[1].Value))) + " " + Text(Inner(html, "body"));
        return Regex.Matches(text.ToLowerInvariant(), @"\p{L}[\p{L}\p{N}'-]*").Select(m => m.Value)
            .Where(word => word.Length > 2 && !StopWords.Contains(word))
            .GroupBy(word => word).OrderByDescending(group => group.Count()).Take(5).Select(group => group.Key);
    }

    /// <summary>The text of the page's article element, else of its body.</summary>
    private static string Article(string html)
    {
        var article = Inner(html, "article");
        return Text(article != "" ? article : Inner(html, "body"));
    }

    private static string Inner(string html, string tag) =>
        Regex.Match(html, $@"<{tag}\b[^>]*>(.*?)</{tag}>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;

    /// <summary>The text of an HTML fragment: scripts and styles dropped, tags removed, entities decoded, spaces joined.</summary>
    private static string Text(string html)
    {
        html = Regex.Replace(html, @"<(script|style)\b.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")), @"\s+", " ").Trim();
    }
}
