/*
 * Finds and downloads a site's sitemap. The constructor derives robots.txt and sitemap.xml
 * addresses from the base URL. Each public call first reads robots.txt, whose Sitemap line can
 * replace the sitemap address, and then requests the sitemap. GetSiteMaps returns the raw body,
 * and GetSitemapUrls pulls out the loc entries. SiteMapUrl is shared mutable state, so a later
 * call starts from whatever an earlier robots or redirect step left in it.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Spider;

public class Sitemap
{
    private string RobotUrl { get; set; } = string.Empty;
    private string SiteMapUrl { get; set; } = string.Empty;
    private List<string> SitemapUrls = new List<string>();
    private List<TarantulaDb.LinkManager.Link> links = new List<TarantulaDb.LinkManager.Link>();
    private HttpClient _client = Globals.Client;
    public Sitemap(string baseUrl)
    {
        // Relative resolution depends on the trailing slash: a base ending in /blog/ gives
        // /blog/robots.txt, while one ending in /blog gives /robots.txt.
        this.RobotUrl = new Uri(new Uri(baseUrl), "robots.txt").AbsoluteUri;
        this.SiteMapUrl = new Uri(new Uri(baseUrl), "sitemap.xml").AbsoluteUri;
    }
    public async Task<string> GetSiteMaps()
    {
        // This must run before the request because it may overwrite SiteMapUrl.
        await IsRobotHasSitemap();
        using (HttpResponseMessage response = await _client.GetAsync(SiteMapUrl))
        {
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            else if (response.StatusCode == HttpStatusCode.Found || response.StatusCode == HttpStatusCode.Moved)
            {
                // The leading slash makes the path absolute, so the sitemap is looked for at the
                // root of the redirect target's host, and SiteMapUrl keeps this value for later
                // calls.
                SiteMapUrl = new Uri(new Uri(response.Headers.Location.AbsoluteUri), "/sitemap.xml").AbsoluteUri;
                using (HttpResponseMessage response2 = await _client.GetAsync(SiteMapUrl))
                {
                    if (response2.IsSuccessStatusCode)
                    {
                        return await response2.Content.ReadAsStringAsync();
                    }
                    return "emptydata";
                }
            }
            // Every failure returns the text "emptydata" rather than an empty string, so callers
            // must compare against that value.
            return "emptydata";
        }
    }
    public async Task<List<string>> GetSitemapUrls()
    {
        List<string> urls = new List<string>();
        await IsRobotHasSitemap();
        using (HttpResponseMessage response = await _client.GetAsync(SiteMapUrl))
        {
            if (response.IsSuccessStatusCode)
            {
                string content = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(content))
                {
                    // Addresses are returned as written, and a loc element is only found when it
                    // starts its own line.
                    string[] lines = content.Trim().Split("\n");
                    if (lines.Length > 0)
                    {
                        foreach (var item in lines)
                        {
                            if (Regex.IsMatch(item, @"^\s*<loc>", RegexOptions.IgnoreCase))
                            {
                                // For "<loc>a</loc>", start is 5 and end is 6, which yields "a". A
                                // line whose closing tag is on another line fails end > start and
                                // is skipped.
                                int start = item.IndexOf(">") + 1;
                                int end = item.LastIndexOf(@"</loc>", StringComparison.OrdinalIgnoreCase);
                                if (start >= 0 && end > start)
                                {
                                    string x = item.Substring(start, end - start).Trim();
                                    urls.Add(x);
                                }
                            }
                        }
                    }
                }
            }
        }
        return urls;

    }
    async private Task IsRobotHasSitemap()
    {
        string result = string.Empty;
        using (HttpResponseMessage response = await _client.GetAsync(RobotUrl))
        {
            if (response.IsSuccessStatusCode)
            {
                // Any non-success status leaves result empty, so SiteMapUrl keeps its previous
                // value.
                result = await response.Content.ReadAsStringAsync();
            }

            if (!string.IsNullOrEmpty(result))
            {
                string[] lines = result
                    .ToLower()
                    .Trim()
                    .Split("\n");

                if (lines.Length > 0)
                {
                    // The text was lowercased above, so any address taken from it is lowercase
                    // too.
                    this.GetSitemapUrlFromRobot(lines);
                }
            }
        }
    }
    private void GetSitemapUrlFromRobot(string[] lines)
    {
        foreach (var item in lines)
        {
            if (Regex.IsMatch(item, @"^Sitemap:\s", RegexOptions.IgnoreCase))
            {
                // Only the first Sitemap line counts, and everything after the directive's colon
                // is taken, so colons inside the address survive.
                this.SiteMapUrl = item.Substring(item.IndexOf(":") + 1).Trim();
                return;
            }
        }
        return;
    }
}
