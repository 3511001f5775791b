// Stand-in for the online CSS validator (nu/?out=text&doc=) that Spider.SEOReport calls: it fetches the
// stylesheet named by doc, has a CSS validator package from the npm registry (package.json beside
// this file) check it, and answers one "Error: ..." line per problem found, in plain text.
using System.Diagnostics;
using System.Text.Json;

namespace RemoteServices;

public class CssValidator
{
    private readonly string _folder;
    private readonly HttpClient _client = new();

    public CssValidator(string folder) => _folder = folder;

    public async Task<string> Check(string doc)
    {
        HttpResponseMessage response;
        try
        {
            response = await _client.GetAsync(doc);
        }
        catch (Exception ex)
        {
            return "IO Error: " + ex.Message;
        }
        if (!response.IsSuccessStatusCode)
            return $"IO Error: HTTP resource not retrievable. The HTTP status from the remote server was: {(int)response.StatusCode}.";

        var problems = await Validate(await response.Content.ReadAsStringAsync());
        return problems.Count == 0
            ? "The document validates."
            : string.Join("\n", problems.Select(p => $"Error: line {p.GetProperty("line")}, column {p.GetProperty("column")}: {p.GetProperty("message").GetString()}"));
    }

    /// <summary>Runs the package's command on the stylesheet; it prints a JSON list of problems.</summary>
    private async Task<List<JsonElement>> Validate(string css)
    {
        var start = new ProcessStartInfo("node", [Path.Combine(_folder, "node_modules", "csstree-validator", "bin", "validate.js"), "--reporter", "json"])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(start)!;
        await process.StandardInput.WriteAsync(css);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        // The command prints its list to stderr and exits 1, whether or not it found problems.
        var json = (await output).TrimStart().StartsWith('[') ? await output : await errors;
        if (!json.TrimStart().StartsWith('['))
            throw new InvalidOperationException("CSS check failed: " + json);
        return JsonSerializer.Deserialize<List<JsonElement>>(json)!;
    }
}
