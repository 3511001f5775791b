/*
 * Turns one fetched page, already parsed by HtmlAgilityPack, into link, page-link, heading, image,
 * media, stylesheet and script records for a crawl. GetLinks walks seven element kinds and
 * resolves each href or src through ParseLink against the current page. It returns deduplicated
 * Link records for anchors, one PageLink per element, and counters. The Get*FromPage methods
 * resolve against rootLink instead, and some run Parallel.ForEach under lockObject. Every
 * collector except GetHeadingsFromPage and ParseLink adds to the private _UrlsPerLinkCounter.
 * Nothing resets that counter, so Settings.LimitUrlsPerLink caps their combined output over the
 * instance's lifetime.
 */
using HtmlAgilityPack;
using TarantulaDb;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using StringSplitOptions = System.StringSplitOptions;

using Query = System.Collections.Specialized.NameValueCollection;

using System.Web;

namespace Spider
{
    public class Parser
    {
        public Belrolia.Belrolia Belrolia;

        /// <summary>
        /// Supplies every limit read here: LimitFolderDepth, LimitQueryStrings and
        /// LimitUrlsPerLink. Its CrawlType value "subdomains" switches internal matching from exact
        /// domain equality to a substring test against the root domain.
        /// </summary>
        public Site.CrawlSettings Settings;
        /// <summary>
        /// Shared running total of accepted URLs across GetLinks, GetImagesFromPage,
        /// GetMediaFromPage, GetCssFromPage and GetJsFromPage. It only grows, so with
        /// LimitUrlsPerLink 100 and 80 already counted by GetLinks, GetImagesFromPage stops after
        /// its 21st image (counter 101).
        /// </summary>
        private int _UrlsPerLinkCounter;
        /// <summary>
        /// Held only inside the Parallel.ForEach bodies, where it guards the result list and
        /// _UrlsPerLinkCounter. GetLinks and GetImagesFromPage use plain loops and increment the
        /// counter without it.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// Sets only Settings; Belrolia stays unassigned here.
        /// </summary>
        public Parser(Site.CrawlSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Anchors are the only elements that produce Link records, counters and limit checks.
        /// Images, video, audio, iframes, link and script elements only add PageLink entries to
        /// pageLinks, with no depth, query or per-link limits applied to them.
        /// </summary>
        public (
            List<TarantulaDb.LinkManager.Link> links,
            int totalPageLinks,
            int uniqueLinks,
            int externalLinks,
            int uniqueExternalLinks,
            bool containsNoneHTTPS,
            List<TarantulaDb.PageLinkManager.PageLink> pageLinks,
            (int externalPageLinks, int internalLinks, int totalDistinctPageLinks, int crawledInternalUrls) counts
            ) GetLinks(HtmlAgilityPack.HtmlDocument docu, TarantulaDb.LinkManager.Link curUrl, TarantulaDb.LinkManager.Link rootLink)
        {
            // HtmlAgilityPack's SelectNodes returns null, not an empty collection, when nothing
            // matches, which is why each element loop below is wrapped in a null check.
            var anchorNodes = docu.DocumentNode.SelectNodes("//a");
            // Unlike the other queries, this one only finds images that sit somewhere inside
            // <body>.
            var imageNodes = docu.DocumentNode.SelectNodes("//body//img");
            var videoNodes = docu.DocumentNode.SelectNodes("//video");
            var audioNodes = docu.DocumentNode.SelectNodes("//audio");
            var iframeNodes = docu.DocumentNode.SelectNodes("//iframe");
            var linkNodes = docu.DocumentNode.SelectNodes("//link");
            var scriptNodes = docu.DocumentNode.SelectNodes("//script");

            // Link records for anchors with a non-empty href, kept unique by their full Url,
            // anchor fragment included.
            List<TarantulaDb.LinkManager.Link> links = new List<TarantulaDb.LinkManager.Link>();
            // Despite the name, this collects a PageLink for every processed element of every
            // kind, and it is returned as pageLinks.
            List<TarantulaDb.PageLinkManager.PageLink> jsLinks = new List<TarantulaDb.PageLinkManager.PageLink>();

            // Counts every anchor reached by the loop, including those later skipped by the depth
            // or query limits, because it increments before those checks.
            int totalPageLinks = 0;
            int uniqueLinks = 0;
            int externalLinks = 0;
            int uniqueExternalLinks = 0;
            int externalPageLinks = 0;
            // Counts same-domain anchors that point at a different page, duplicates included, so
            // it can exceed the size of seenUrls.
            int internalLinks = 0;
            int totalDistinctPageLinks = 0;
            int crawledInternalUrls = 0;
            bool containsNoneHTTPS = false;

            // Distinct UrlWithoutAnchor values of internal anchors to other pages; its size
            // becomes crawledInternalUrls.
            HashSet<string> seenUrls = new HashSet<string>();

            // Raw href strings of all anchors, with "" for a missing href, gathered up front so
            // the pagination check can see anchors that come later in the page.
            List<string> pageHrefs = new List<string>();

            if (anchorNodes != null)
            {
                pageHrefs.AddRange(anchorNodes.Select(node => node.GetAttributeValue("href", "")));

                foreach (var element in anchorNodes)
                {
                    string href = string.Empty;

                    TarantulaDb.PageLinkManager.PageLink pl = new TarantulaDb.PageLinkManager.PageLink();

                    // Defaulting to an empty string lets the Contains calls below run without null
                    // checks.
                    string rel = element.GetAttributeValue("rel", string.Empty);
                    string metaNoindex = element.GetAttributeValue("meta-noindex", string.Empty);

                    string target = element.GetAttributeValue("target", "");
                    string hrefAttibute = element.GetAttributeValue("href", string.Empty);
                    string hreflang = element.GetAttributeValue("hreflang", string.Empty);
                    string xDefault = element.GetAttributeValue("x-default", string.Empty);

                    totalPageLinks++;
                    if (element.Attributes["href"] != null)
                    {
                        href = element.Attributes["href"].Value;
                    }
                    else
                    {
                        href = "";
                    }

                    // Resolves against the current page rather than the crawl root, so relative
                    // hrefs take the current page's folder, scheme and domain. ParseLink returns a
                    // blank Link if anything in it throws.
                    var parsedLink = ParseLink(href, curUrl);

                    if (element.Name == "a")
                    {
                        // Term dereferences Belrolia, so that field must already be set here; a
                        // null term falls back to "".
                        pl.Type = Term("parserclass.hyperlink") ?? "";
                    }
                    else if (element.Name == "link" && element.GetAttributeValue("rel", "") == "canonical")
                    {
                        pl.Type = Term("parserclass.htmlcanonical") ?? "";
                    }

                    // Check if the folder depth or number of query strings exceed the specified limits
                    if (parsedLink.Page.Split('/').Count() > Settings.LimitFolderDepth || ExceedsMaxQueryStrings(parsedLink.Url, Settings.LimitQueryStrings))
                    {
                        // Page "/a/b/c" splits into "", "a", "b", "c", so it counts as 4 and is
                        // skipped when LimitFolderDepth is 3. A skipped anchor adds nothing to
                        // links or pageLinks and does not advance _UrlsPerLinkCounter.
                        continue;
                    }

                    // Check for unsafe cross-origin links
                    if (target == "_blank" && string.IsNullOrEmpty(rel))
                    {
                        // Only an anchor with no rel at all is flagged; any rel value, whatever it
                        // says, clears the condition.
                        parsedLink.UnSafeCrossOriginLinks = true;
                    }

                    // Check the "rel" attribute for "nofollow" and "meta-noindex"
                    if (element.GetAttributeValue("rel", "").Contains("nofollow", StringComparison.OrdinalIgnoreCase))
                    {
                        // A case-insensitive "nofollow" in rel takes precedence, and the page's
                        // robots meta tag is then not consulted for this anchor.
                        parsedLink.Indexable = false;
                        parsedLink.IndexableStatus = "nofollow";
                        parsedLink.NoFollow = true;
                    }
                    else
                    {
                        // Check the "robots" meta tag for "noindex"
                        var robotsMetaTag = docu.DocumentNode.SelectSingleNode("//meta[@name='robots']");
                        // The robots meta tag is looked up again for each anchor but belongs to
                        // the whole page. On a page whose robots content contains "noindex"
                        // (case-sensitive here), every anchor without nofollow gets NoIndex.
                        if (robotsMetaTag != null && robotsMetaTag.GetAttributeValue("content", "").Contains("noindex"))
                        {
                            parsedLink.Indexable = false;
                            parsedLink.IndexableStatus = "meta tag";
                            parsedLink.NoIndex = true;
                        }
                        else
                        {
                            parsedLink.Indexable = true;
                        }
                    }

                    // Looks for "noindex" in the anchor's own rel or meta-noindex attribute,
                    // ignoring case; the page-level robots tag plays no part.
                    if (IsReturnLinkNoindex(rel, metaNoindex))
                    {
                        parsedLink.NoindexReturnLink = true;
                    }

                    // Check for missing x-default
                    if (string.IsNullOrWhiteSpace(xDefault) && !string.IsNullOrWhiteSpace(hreflang))
                    {
                        // Set when the anchor has a non-blank hreflang but its x-default attribute
                        // is missing or blank.
                        parsedLink.MissingXDefault = true;
                    }

                    // Check if the link is inside the <head>
                    if (!IsHreflangInHead(element))
                    {
                        // The ancestor walk finds no <head> for any anchor in the body, so the
                        // flag is set whether or not the anchor carries hreflang.
                        parsedLink.HrefOutsideHead = true;
                    }

                    // Check if the anchor rel="next" or "prev"
                    if (rel.Contains("next", StringComparison.OrdinalIgnoreCase) || rel.Contains("prev", StringComparison.OrdinalIgnoreCase))
                    {
                        //Check the page the href wasn't in a tags or buttons
                        if (!pageHrefs.Contains(hrefAttibute))
                        {
                            // The comparison is an exact match on raw href strings, so "/p?page=2"
                            // and "/p?page=2&" count as different.
                            parsedLink.IsPgURLNotInAnchor = true;
                            parsedLink.UnlinkedPagination = true;
                        }

                        // Check if the response code is not 200
                        if (!string.IsNullOrEmpty(hrefAttibute))
                        {
                            // ParseLink never assigns StatusCode, so this compares against the
                            // value a newly built Link starts with.
                            parsedLink.IsNon200 = parsedLink.StatusCode != 200;
                        }

                        // Check for non-indexable status code
                        if (!string.IsNullOrEmpty(hrefAttibute))
                        {
                            // Uses the same test as IsNon200, so both flags always carry the same
                            // value.
                            parsedLink.NonIndexablePagination = parsedLink.StatusCode != 200;
                        }

                        // Mark as pagination
                        parsedLink.Pagination = true;
                    }

                    // Check if the anchor is the first page of a paginated series
                    if (rel.Contains("next", StringComparison.OrdinalIgnoreCase) && !rel.Contains("prev", StringComparison.OrdinalIgnoreCase))
                    {
                        // rel="next" alone marks a first page, but rel="prev next" marks a
                        // paginated page and not a first page.
                        parsedLink.IsFirstPage = true;
                    }

                    // Check if the anchor is a paginated page of a series
                    if (rel.Contains("prev", StringComparison.OrdinalIgnoreCase))
                    {
                        parsedLink.IsPaginatedPage = true;
                    }

                    // Check if href is a valid URL
                    if (!string.IsNullOrWhiteSpace(hrefAttibute) && IsHrefWellFormatted(hrefAttibute))
                    {
                        string[] pathSegments = new Uri(hrefAttibute).AbsolutePath
                            .Split('/')
                            .Where(segment => !string.IsNullOrEmpty(segment))
                            .ToArray();

                        // Check if the path has repetitive segments
                        if (HasRepetitivePath(pathSegments))
                        {
                            parsedLink.RepetitivePath = true;
                        }

                        // Check for JavaScript redirection
                        if (IsJavaScriptRedirection(hrefAttibute))
                        {
                            parsedLink.RedirectionJavaScript = true;
                        }

                        // Check for Meta Refresh redirection
                        if (IsMetaRefreshRedirection(hrefAttibute))
                        {
                            parsedLink.RedirectionMetaRefresh = true;
                        }
                    }

                    // Trimming removes only outer whitespace; inner line breaks in the anchor text
                    // stay.
                    parsedLink.Text = element.InnerText.Trim();
                    parsedLink.Html = element.InnerHtml.Trim();
                    // Depth is one past the current page's depth.
                    parsedLink.CrawlDepth = curUrl.CrawlDepth + 1;

                    // Tests the raw href and can only turn the flag on, keeping any true value
                    // ParseLink already set from the resolved Url.
                    if (href.Contains("_"))
                    {
                        parsedLink.HasUnderscore = true;
                    }

                    // IsHasNonAscii counts only characters above 255, so a Latin-1 letter such as
                    // "é" does not set this.
                    if (IsHasNonAscii(href))
                    {
                        parsedLink.HasNonAscii = true;
                    }

                    // Length of the raw href as written in the page, not of the resolved Url.
                    parsedLink.CharCount = href.Length;

                    // A relative href takes curUrl's scheme in ParseLink, so every relative link
                    // on an http page sets this flag.
                    if (!parsedLink.IsSecure)
                    {
                        containsNoneHTTPS = true;
                    }

                    // From is the current page without its fragment, while To and Url hold the
                    // resolved target with its fragment.
                    pl.From = curUrl.UrlWithoutAnchor;
                    pl.To = parsedLink.Url;
                    pl.Text = element.InnerText.Trim();
                    pl.Html = element.InnerHtml.Trim();
                    // Target receives the fragment that ParseLink split off, not the target
                    // attribute read earlier.
                    pl.Target = parsedLink.Anchor;
                    pl.LinkOrigin = TarantulaDb.PageLinkManager.LinkOrigin.Html;
                    pl.LinkPath = element.XPath;
                    pl.Url = parsedLink.Url;
                    pl.UrlWithoutAnchor = parsedLink.UrlWithoutAnchor;
                    pl.RedirectionJavaScript = parsedLink.RedirectionJavaScript;
                    pl.RedirectionMetaRefresh = parsedLink.RedirectionMetaRefresh;

                    if (element.Attributes["alt"] != null)
                    {
                        pl.AltText = element.Attributes["alt"].Value;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relprev"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["rel='Next'"] != null)
                    {
                        pl.RelNext = element.Attributes["rel='Next'"].Value;
                    }

                    if (element.Attributes["rel='prev'"] != null)
                    {
                        pl.RelPrev = element.Attributes["rel='prev'"].Value;
                    }

                    if (element.Attributes["hreflang"] != null)
                    {
                        pl.Hreflang = element.Attributes["hreflang"].Value;
                    }

                    // HTTPHreflang is copied only when the element carries both hreflang and
                    // httphreglang.
                    if (element.Attributes["hreflang"] != null && element.Attributes["httphreglang"] != null)
                    {
                        pl.HTTPHreflang = element.Attributes["httphreglang"].Value;
                    }

                    if (element.Attributes["amp-link"] != null)
                    {
                        pl.AMPLink = element.Attributes["amp-link"].Value;
                    }

                    // Classified from the raw href. "//cdn.x/a" starts with "/" and counts as
                    // root-relative, while "mailto:x", "#top" and an empty href all fall to
                    // path-relative.
                    if (href.StartsWith("http:") || href.StartsWith("https:"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Absolute;
                    }
                    else if (href.StartsWith("/") || href.StartsWith("\\"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Root_Relative;
                    }
                    else
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Path_Relative;
                    }

                    // Precedence is head, then nav, then footer, so an anchor in a footer nested
                    // inside a nav is recorded as Nav.
                    if (element.Ancestors().Any(nd => nd.Name == "head"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Head;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "nav"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Nav;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "footer"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Footer;
                    }
                    else
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Content;
                    }


                    // Added before the empty-href test, so an anchor without href still appears in
                    // pageLinks but never in links.
                    jsLinks.Add(pl);

                    // Only non-empty hrefs reach classification, deduplication, the counters and
                    // the per-link limit.
                    if (href != "")
                    {
                        // This overwrites the Type that ParseLink set, comparing against the
                        // current page with case-sensitive string equality. Href "/p#top" on page
                        // "/p" gives Page "/p" and becomes a Section.
                        if (parsedLink.Domain == curUrl.Domain)
                        {
                            if (parsedLink.Page == curUrl.Page)
                            {
                                parsedLink.Type = TarantulaDb.LinkManager.Type.Section;

                            }
                            else
                            {
                                parsedLink.Type = TarantulaDb.LinkManager.Type.Internal;

                                internalLinks++;

                                seenUrls.Add(parsedLink.UrlWithoutAnchor);
                            }
                        }
                        else
                        {
                            // In subdomains mode neither branch changes any counter, so
                            // externalLinks and externalPageLinks stay 0 for anchors to other
                            // domains.
                            if (Settings.CrawlType == "subdomains")
                            {
                                // A plain substring test, so "blog.x.com" is internal for root
                                // domain "x.com".
                                if (parsedLink.Domain.Contains(rootLink.Domain))
                                {
                                    parsedLink.Type = TarantulaDb.LinkManager.Type.Internal;
                                }
                                else
                                {
                                    parsedLink.Type = TarantulaDb.LinkManager.Type.External;

                                }

                            }
                            else
                            {
                                parsedLink.Type = TarantulaDb.LinkManager.Type.External;

                                // In the default mode externalPageLinks and externalLinks always
                                // rise together.
                                externalPageLinks++;

                                externalLinks++;

                            }

                        }

                        // Matches the lower-case extension at the very end of the full Url with a
                        // case-sensitive comparison. "a.PDF" or "a.pdf#p2" get no Resource here,
                        // and unmatched links keep whatever ParseLink left.
                        if (parsedLink.Url.EndsWith(".zip") || parsedLink.Url.EndsWith(".rar"))
                        {
                            parsedLink.Resource = TarantulaDb.LinkManager.Resource.Archive;
                        }
                        else if (parsedLink.Url.EndsWith(".pdf"))
                        {
                            parsedLink.Resource = TarantulaDb.LinkManager.Resource.Pdf;
                        }
                        else if (parsedLink.Url.EndsWith(".doc") || parsedLink.Url.EndsWith(".docx") || parsedLink.Url.EndsWith(".vcf"))
                        {
                            parsedLink.Resource = TarantulaDb.LinkManager.Resource.Doc;
                        }
                        else if (parsedLink.Url.EndsWith(".jpg") || parsedLink.Url.EndsWith(".jpeg") || parsedLink.Url.EndsWith(".png") || parsedLink.Url.EndsWith(".gif"))
                        {
                            parsedLink.Resource = TarantulaDb.LinkManager.Resource.Image;
                        }

                        // Copied after classification, so on the PageLink only anchors with a
                        // non-empty href receive a Resource.
                        pl.Resource = parsedLink.Resource;

                        parsedLink.Tag = TarantulaDb.LinkManager.HtmlTag.A;

                        // A linear scan on the full Url, so "/p#a" and "/p#b" are both kept as
                        // unique links.
                        if (!links.Any(x => x.Url == parsedLink.Url))
                        {
                            links.Add(parsedLink);
                            uniqueLinks++;

                            if (parsedLink.Type == TarantulaDb.LinkManager.Type.External)
                            {
                                uniqueExternalLinks++;
                            }
                        }


                        // A fresh scan of all anchors on every processed non-empty href, kept as
                        // the total. The scan counts hrefs that start with "http" and contain
                        // curUrl.Url. With 3 such anchors and 10 processed hrefs the total is 3.
                        totalDistinctPageLinks = anchorNodes.Count(tag =>
                        {
                            string tagHref = tag.GetAttributeValue("href", "");
                            return !string.IsNullOrEmpty(tagHref) && tagHref.StartsWith("http") && tagHref.Contains(curUrl.Url);
                        });

                        // Refreshed after every processed href, so the returned value matches
                        // seenUrls at the point the loop ended.
                        crawledInternalUrls = seenUrls.Count;

                        // Counts every non-empty href, duplicates included, and adds before it
                        // checks. On a fresh instance with LimitUrlsPerLink 2, the third href is
                        // still recorded and then the loop stops. The break ends only the anchor
                        // loop; the other element loops still run.
                        _UrlsPerLinkCounter++;
                        if (_UrlsPerLinkCounter > Settings.LimitUrlsPerLink)
                        {
                            break;
                        }
                    }
                }
            }

            // Images, like the other non-anchor kinds, go only into pageLinks: no Link record,
            // limits, counters or Resource.
            if (imageNodes != null)
            {
                foreach (var element in imageNodes)
                {
                    string href = string.Empty;

                    TarantulaDb.PageLinkManager.PageLink pl = new TarantulaDb.PageLinkManager.PageLink();

                    if (element.Attributes["src"] != null)
                    {
                        href = element.Attributes["src"].Value;
                    }
                    else
                    {
                        href = "";
                    }

                    // Resolves against the current page, as anchors do, while GetImagesFromPage
                    // resolves the same images against rootLink.
                    var parsedLink = ParseLink(href, curUrl);

                    if (element.Name == "img")
                    {
                        pl.Type = "Image";
                    }

                    pl.From = curUrl.UrlWithoutAnchor;
                    pl.To = parsedLink.Url;
                    pl.Text = element.InnerText.Trim();
                    pl.Html = element.InnerHtml.Trim();
                    // Receives the src fragment, if any.
                    pl.Target = parsedLink.Anchor;
                    pl.LinkOrigin = TarantulaDb.PageLinkManager.LinkOrigin.Html;
                    pl.LinkPath = element.XPath;
                    pl.Url = parsedLink.Url;
                    pl.UrlWithoutAnchor = parsedLink.UrlWithoutAnchor;
                    pl.RedirectionJavaScript = parsedLink.RedirectionJavaScript;
                    pl.RedirectionMetaRefresh = parsedLink.RedirectionMetaRefresh;

                    if (element.Attributes["alt"] != null)
                    {
                        pl.AltText = element.Attributes["alt"].Value;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relprev"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }
                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["rel='Next'"] != null)
                    {
                        pl.RelNext = element.Attributes["rel='Next'"].Value;
                    }

                    if (element.Attributes["rel='prev'"] != null)
                    {
                        pl.RelPrev = element.Attributes["rel='prev'"].Value;
                    }

                    if (element.Attributes["hreflang"] != null)
                    {
                        pl.Hreflang = element.Attributes["hreflang"].Value;
                    }

                    if (element.Attributes["hreflang"] != null && element.Attributes["httphreglang"] != null)
                    {
                        pl.HTTPHreflang = element.Attributes["httphreglang"].Value;
                    }

                    if (element.Attributes["amp-link"] != null)
                    {
                        pl.AMPLink = element.Attributes["amp-link"].Value;
                    }

                    if (href.StartsWith("http:") || href.StartsWith("https:"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Absolute;
                    }
                    else if (href.StartsWith("/") || href.StartsWith("\\"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Root_Relative;
                    }
                    else
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Path_Relative;
                    }

                    if (element.Ancestors().Any(nd => nd.Name == "head"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Head;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "nav"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Nav;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "footer"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Footer;
                    }
                    else
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Content;
                    }


                    jsLinks.Add(pl);


                }
            }

            // Only the element's own src is read; a video whose sources sit in child elements gets
            // an empty href here, with those children visible only in Html.
            if (videoNodes != null)
            {
                foreach (var element in videoNodes)
                {
                    string href = string.Empty;

                    TarantulaDb.PageLinkManager.PageLink pl = new TarantulaDb.PageLinkManager.PageLink();

                    if (element.Attributes["src"] != null)
                    {
                        href = element.Attributes["src"].Value;
                    }
                    else
                    {
                        href = "";
                    }

                    var parsedLink = ParseLink(href, curUrl);

                    if (element.Name == "video")
                    {
                        pl.Type = "Video";
                    }

                    pl.From = curUrl.UrlWithoutAnchor;
                    pl.To = parsedLink.Url;
                    pl.Text = element.InnerText.Trim();
                    pl.Html = element.InnerHtml.Trim();
                    pl.Target = parsedLink.Anchor;
                    pl.LinkOrigin = TarantulaDb.PageLinkManager.LinkOrigin.Html;
                    pl.LinkPath = element.XPath;
                    pl.Url = parsedLink.Url;
                    pl.UrlWithoutAnchor = parsedLink.UrlWithoutAnchor;
                    pl.RedirectionJavaScript = parsedLink.RedirectionJavaScript;
                    pl.RedirectionMetaRefresh = parsedLink.RedirectionMetaRefresh;

                    if (element.Attributes["alt"] != null)
                    {
                        pl.AltText = element.Attributes["alt"].Value;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relprev"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }
                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["rel='Next'"] != null)
                    {
                        pl.RelNext = element.Attributes["rel='Next'"].Value;
                    }

                    if (element.Attributes["rel='prev'"] != null)
                    {
                        pl.RelPrev = element.Attributes["rel='prev'"].Value;
                    }

                    if (element.Attributes["hreflang"] != null)
                    {
                        pl.Hreflang = element.Attributes["hreflang"].Value;
                    }

                    if (element.Attributes["hreflang"] != null && element.Attributes["httphreglang"] != null)
                    {
                        pl.HTTPHreflang = element.Attributes["httphreglang"].Value;
                    }

                    if (element.Attributes["amp-link"] != null)
                    {
                        pl.AMPLink = element.Attributes["amp-link"].Value;
                    }

                    if (href.StartsWith("http:") || href.StartsWith("https:"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Absolute;
                    }
                    else if (href.StartsWith("/") || href.StartsWith("\\"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Root_Relative;
                    }
                    else
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Path_Relative;
                    }

                    if (element.Ancestors().Any(nd => nd.Name == "head"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Head;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "nav"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Nav;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "footer"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Footer;
                    }
                    else
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Content;
                    }


                    jsLinks.Add(pl);
                }
            }

            // Handled the same way as video: own src only, one PageLink each.
            if (audioNodes != null)
            {
                foreach (var element in audioNodes)
                {

                    string href = string.Empty;

                    TarantulaDb.PageLinkManager.PageLink pl = new TarantulaDb.PageLinkManager.PageLink();

                    if (element.Attributes["src"] != null)
                    {
                        href = element.Attributes["src"].Value;
                    }
                    else
                    {
                        href = "";
                    }

                    var parsedLink = ParseLink(href, curUrl);

                    if (element.Name == "audio")
                    {
                        pl.Type = "Audio ";
                    }

                    pl.From = curUrl.UrlWithoutAnchor;
                    pl.To = parsedLink.Url;
                    pl.Text = element.InnerText.Trim();
                    pl.Html = element.InnerHtml.Trim();
                    pl.Target = parsedLink.Anchor;
                    pl.LinkOrigin = TarantulaDb.PageLinkManager.LinkOrigin.Html;
                    pl.LinkPath = element.XPath;
                    pl.Url = parsedLink.Url;
                    pl.UrlWithoutAnchor = parsedLink.UrlWithoutAnchor;
                    pl.RedirectionJavaScript = parsedLink.RedirectionJavaScript;
                    pl.RedirectionMetaRefresh = parsedLink.RedirectionMetaRefresh;

                    if (element.Attributes["alt"] != null)
                    {
                        pl.AltText = element.Attributes["alt"].Value;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relprev"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }
                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["rel='Next'"] != null)
                    {
                        pl.RelNext = element.Attributes["rel='Next'"].Value;
                    }

                    if (element.Attributes["rel='prev'"] != null)
                    {
                        pl.RelPrev = element.Attributes["rel='prev'"].Value;
                    }

                    if (element.Attributes["hreflang"] != null)
                    {
                        pl.Hreflang = element.Attributes["hreflang"].Value;
                    }

                    if (element.Attributes["hreflang"] != null && element.Attributes["httphreglang"] != null)
                    {
                        pl.HTTPHreflang = element.Attributes["httphreglang"].Value;
                    }

                    if (element.Attributes["amp-link"] != null)
                    {
                        pl.AMPLink = element.Attributes["amp-link"].Value;
                    }

                    if (href.StartsWith("http:") || href.StartsWith("https:"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Absolute;
                    }
                    else if (href.StartsWith("/") || href.StartsWith("\\"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Root_Relative;
                    }
                    else
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Path_Relative;
                    }

                    if (element.Ancestors().Any(nd => nd.Name == "head"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Head;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "nav"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Nav;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "footer"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Footer;
                    }
                    else
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Content;
                    }


                    jsLinks.Add(pl);



                }
            }

            // Every iframe is recorded here whatever its host; GetMediaFromPage keeps only some of
            // them.
            if (iframeNodes != null)
            {
                foreach (var element in iframeNodes)
                {

                    string href = string.Empty;

                    TarantulaDb.PageLinkManager.PageLink pl = new TarantulaDb.PageLinkManager.PageLink();

                    if (element.Attributes["src"] != null)
                    {
                        href = element.Attributes["src"].Value;
                    }
                    else
                    {
                        href = "";
                    }

                    var parsedLink = ParseLink(href, curUrl);

                    if (element.Name == "iframe")
                    {
                        pl.Type = "IFrame";
                    }

                    pl.From = curUrl.UrlWithoutAnchor;
                    pl.To = parsedLink.Url;
                    pl.Text = element.InnerText.Trim();
                    pl.Html = element.InnerHtml.Trim();
                    pl.Target = parsedLink.Anchor;
                    pl.LinkOrigin = TarantulaDb.PageLinkManager.LinkOrigin.Html;
                    pl.LinkPath = element.XPath;
                    pl.Url = parsedLink.Url;
                    pl.UrlWithoutAnchor = parsedLink.UrlWithoutAnchor;
                    pl.RedirectionJavaScript = parsedLink.RedirectionJavaScript;
                    pl.RedirectionMetaRefresh = parsedLink.RedirectionMetaRefresh;

                    if (element.Attributes["alt"] != null)
                    {
                        pl.AltText = element.Attributes["alt"].Value;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relprev"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }
                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["rel='Next'"] != null)
                    {
                        pl.RelNext = element.Attributes["rel='Next'"].Value;
                    }

                    if (element.Attributes["rel='prev'"] != null)
                    {
                        pl.RelPrev = element.Attributes["rel='prev'"].Value;
                    }

                    if (element.Attributes["hreflang"] != null)
                    {
                        pl.Hreflang = element.Attributes["hreflang"].Value;
                    }

                    if (element.Attributes["hreflang"] != null && element.Attributes["httphreglang"] != null)
                    {
                        pl.HTTPHreflang = element.Attributes["httphreglang"].Value;
                    }

                    if (element.Attributes["amp-link"] != null)
                    {
                        pl.AMPLink = element.Attributes["amp-link"].Value;
                    }

                    if (href.StartsWith("http:") || href.StartsWith("https:"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Absolute;
                    }
                    else if (href.StartsWith("/") || href.StartsWith("\\"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Root_Relative;
                    }
                    else
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Path_Relative;
                    }

                    if (element.Ancestors().Any(nd => nd.Name == "head"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Head;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "nav"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Nav;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "footer"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Footer;
                    }
                    else
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Content;
                    }


                    jsLinks.Add(pl);



                }
            }

            // All <link> elements are selected and typed "CSS", since the only test is the element
            // name; the rel value is not checked.
            if (linkNodes != null)
            {
                foreach (var element in linkNodes)
                {
                    string href = string.Empty;

                    TarantulaDb.PageLinkManager.PageLink pl = new TarantulaDb.PageLinkManager.PageLink();

                    if (element.Attributes["href"] != null)
                    {
                        href = element.Attributes["href"].Value;
                    }
                    else
                    {
                        href = "";
                    }

                    var parsedLink = ParseLink(href, curUrl);

                    if (element.Name == "link")
                    {
                        pl.Type = "CSS";
                    }

                    pl.From = curUrl.UrlWithoutAnchor;
                    pl.To = parsedLink.Url;
                    pl.Text = element.InnerText.Trim();
                    pl.Html = element.InnerHtml.Trim();
                    pl.Target = parsedLink.Anchor;
                    pl.LinkOrigin = TarantulaDb.PageLinkManager.LinkOrigin.Html;
                    pl.LinkPath = element.XPath;
                    pl.Url = parsedLink.Url;
                    pl.UrlWithoutAnchor = parsedLink.UrlWithoutAnchor;
                    pl.RedirectionJavaScript = parsedLink.RedirectionJavaScript;
                    pl.RedirectionMetaRefresh = parsedLink.RedirectionMetaRefresh;

                    if (element.Attributes["alt"] != null)
                    {
                        pl.AltText = element.Attributes["alt"].Value;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relprev"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }
                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["rel='Next'"] != null)
                    {
                        pl.RelNext = element.Attributes["rel='Next'"].Value;
                    }

                    if (element.Attributes["rel='prev'"] != null)
                    {
                        pl.RelPrev = element.Attributes["rel='prev'"].Value;
                    }

                    if (element.Attributes["hreflang"] != null)
                    {
                        pl.Hreflang = element.Attributes["hreflang"].Value;
                    }


                    if (element.Attributes["amp-link"] != null)
                    {
                        pl.AMPLink = element.Attributes["amp-link"].Value;
                    }

                    if (href.StartsWith("http:") || href.StartsWith("https:"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Absolute;
                    }
                    else if (href.StartsWith("/") || href.StartsWith("\\"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Root_Relative;
                    }
                    else
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Path_Relative;
                    }

                    if (element.Ancestors().Any(nd => nd.Name == "head"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Head;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "nav"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Nav;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "footer"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Footer;
                    }
                    else
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Content;
                    }


                    jsLinks.Add(pl);
                }
            }

            // Inline scripts have no src, so they get an empty href and their code ends up in Text
            // and Html.
            if (scriptNodes != null)
            {
                foreach (var element in scriptNodes)
                {

                    string href = string.Empty;

                    TarantulaDb.PageLinkManager.PageLink pl = new TarantulaDb.PageLinkManager.PageLink();

                    if (element.Attributes["src"] != null)
                    {
                        href = element.Attributes["src"].Value;
                    }
                    else
                    {
                        href = "";
                    }

                    var parsedLink = ParseLink(href, curUrl);

                    if (element.Name == "script")
                    {
                        pl.Type = "JavaScript";
                    }

                    pl.From = curUrl.UrlWithoutAnchor;
                    pl.To = parsedLink.Url;
                    pl.Text = element.InnerText.Trim();
                    pl.Html = element.InnerHtml.Trim();
                    pl.Target = parsedLink.Anchor;
                    pl.LinkOrigin = TarantulaDb.PageLinkManager.LinkOrigin.Html;
                    pl.LinkPath = element.XPath;
                    pl.Url = parsedLink.Url;
                    pl.UrlWithoutAnchor = parsedLink.UrlWithoutAnchor;
                    pl.RedirectionJavaScript = parsedLink.RedirectionJavaScript;
                    pl.RedirectionMetaRefresh = parsedLink.RedirectionMetaRefresh;

                    if (element.Attributes["alt"] != null)
                    {
                        pl.AltText = element.Attributes["alt"].Value;
                    }

                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["http-relprev"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }
                    if (element.Attributes["http-relnext"] != null)
                    {
                        pl.RelHTTPNext = true;
                    }

                    if (element.Attributes["rel='Next'"] != null)
                    {
                        pl.RelNext = element.Attributes["rel='Next'"].Value;
                    }

                    if (element.Attributes["rel='prev'"] != null)
                    {
                        pl.RelPrev = element.Attributes["rel='prev'"].Value;
                    }

                    if (element.Attributes["hreflang"] != null)
                    {
                        pl.Hreflang = element.Attributes["hreflang"].Value;
                    }

                    if (element.Attributes["hreflang"] != null && element.Attributes["httphreglang"] != null)
                    {
                        pl.HTTPHreflang = element.Attributes["httphreglang"].Value;
                    }

                    if (element.Attributes["amp-link"] != null)
                    {
                        pl.AMPLink = element.Attributes["amp-link"].Value;
                    }

                    if (href.StartsWith("http:") || href.StartsWith("https:"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Absolute;
                    }
                    else if (href.StartsWith("/") || href.StartsWith("\\"))
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Root_Relative;
                    }
                    else
                    {
                        pl.PathType = TarantulaDb.PageLinkManager.PathType.Path_Relative;
                    }

                    if (element.Ancestors().Any(nd => nd.Name == "head"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Head;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "nav"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Nav;
                    }
                    else if (element.Ancestors().Any(nd => nd.Name == "footer"))
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Footer;
                    }
                    else
                    {
                        pl.Position = TarantulaDb.PageLinkManager.LinkPosition.Content;
                    }


                    jsLinks.Add(pl);
                }
            }


            // jsLinks is returned in the pageLinks slot.
            return (
                links,
                totalPageLinks,
                uniqueLinks,
                externalLinks,
                uniqueExternalLinks,
                containsNoneHTTPS,
                jsLinks,
                (
                    externalPageLinks,
                    internalLinks,
                    totalDistinctPageLinks,
                    crawledInternalUrls
                )
            );
        }

        /// <summary>
        /// Matches a data: URL carrying HTML by its prefix, ignoring case;
        /// "DATA:TEXT/HTML;charset=utf-8,..." qualifies.
        /// </summary>
        private bool IsMetaRefreshRedirection(string href)
        {
            // Check if the href contains "data:text/html;" or "data:text/html;base64,"
            return href.StartsWith("data:text/html;", StringComparison.OrdinalIgnoreCase) ||
                   href.StartsWith("data:text/html;base64,", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// True for hrefs that begin with the javascript: scheme in any letter case.
        /// </summary>
        private bool IsJavaScriptRedirection(string href)
        {
            return href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsHrefWellFormatted(string href)
        {
            Regex urlRegex = new Regex(@"^(https?|ftp)://[^\s/$.?#].[^\s]*$", RegexOptions.IgnoreCase);
            return urlRegex.IsMatch(href);
        }

        /// <summary>
        /// Looks only for neighbouring equal segments, so ["a", "a"] is true but ["a", "b", "a"] is
        /// false.
        /// </summary>
        private bool HasRepetitivePath(string[] pathSegments)
        {
            if (pathSegments.Length < 2)
            {
                return false; // Less than 2 segments means no repetition
            }

            for (int i = 0; i < pathSegments.Length - 1; i++)
            {
                if (pathSegments[i] == pathSegments[i + 1])
                {
                    return true; // Repeated segment found
                }
            }

            return false;
        }

        /// <summary>
        /// Walks every ancestor up to the document root and matches "head" in any letter case;
        /// GetLinks calls it for anchors.
        /// </summary>
        private bool IsHreflangInHead(HtmlNode anchor)
        {
            var parent = anchor.ParentNode;
            while (parent != null)
            {
                if (string.Equals(parent.Name, "head", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                parent = parent.ParentNode;
            }
            return false;
        }

        /// <summary>
        /// Either string containing "noindex" in any case is enough.
        /// </summary>
        private bool IsReturnLinkNoindex(string relNoindex, string metaNoindex)
        {
            // Check if the values indicate "noindex"
            return relNoindex.Contains("noindex", StringComparison.OrdinalIgnoreCase) ||
                   metaNoindex.Contains("noindex", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares UTF-16 code units with 255, so "café" (é is 233) gives false and any CJK
        /// character gives true.
        /// </summary>
        public bool IsHasNonAscii(string chars)
        {
            if (chars.Any(c => (int)c > 255))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Results are grouped by level, not document order: all h1 entries, then h2, then h3, so
        /// an h2 that precedes an h1 in the page is listed after it. The method returns an empty
        /// list when none exist.
        /// </summary>
        public List<(string tagName, string innerText)> GetHeadingsFromPage(HtmlAgilityPack.HtmlDocument docu)
        {
            var h1Tags = docu.DocumentNode.SelectNodes("//h1");
            var h2Tags = docu.DocumentNode.SelectNodes("//h2");
            var h3Tags = docu.DocumentNode.SelectNodes("//h3");

            List<(string tagName, string innerText)> headingsList = new List<(string tagName, string innerText)>();

            if (h1Tags != null)
            {
                foreach (var element in h1Tags)
                {
                    // Collect <h1> tags information
                    headingsList.Add(("h1", element.InnerText.Trim()));
                }
            }

            if (h2Tags != null)
            {
                foreach (var element in h2Tags)
                {
                    // Collect <h2> tags information
                    headingsList.Add(("h2", element.InnerText.Trim()));
                }
            }

            if (h3Tags != null)
            {
                foreach (var element in h3Tags)
                {

                    // Collect <h3> tags information
                    headingsList.Add(("h3", element.InnerText.Trim()));
                }
            }

            return headingsList;
        }

        /// <summary>
        /// Sources resolve against rootLink, not the page being read. Each tuple pairs a Link, an
        /// Image and a PageImage. An img with no or empty src keeps a blank Link and Image, and a
        /// data source gets a null Link.
        /// </summary>
        public List<(TarantulaDb.LinkManager.Link, TarantulaDb.ImageManager.Image, TarantulaDb.PageImageManager.PageImage)> GetImagesFromPage(HtmlAgilityPack.HtmlDocument docu, TarantulaDb.LinkManager.Link rootLink)
        {
            HtmlNodeCollection imgTags = docu.DocumentNode.SelectNodes("//body//img");
            List<(TarantulaDb.LinkManager.Link lnk, TarantulaDb.ImageManager.Image img, TarantulaDb.PageImageManager.PageImage pageimg)> imagesList = new List<(TarantulaDb.LinkManager.Link lnk, TarantulaDb.ImageManager.Image img, TarantulaDb.PageImageManager.PageImage pageimg)>();

            if (imgTags != null)
            {
                foreach (var element in imgTags.ToList())
                {
                    TarantulaDb.LinkManager.Link lnk = new TarantulaDb.LinkManager.Link();
                    TarantulaDb.ImageManager.Image img = new TarantulaDb.ImageManager.Image();
                    TarantulaDb.PageImageManager.PageImage pageimg = new TarantulaDb.PageImageManager.PageImage();

                    // Check if src exists and is not empty
                    if (element.Attributes["src"] != null && element.Attributes["src"].Value != "")
                    {
                        var src = element.Attributes["src"].Value;

                        // The test is a case-sensitive "data" prefix on the raw src.
                        if (!src.StartsWith("data"))
                        {
                            lnk = ParseLink(src, rootLink);

                            if (lnk.Page.Split('/').Count() > Settings.LimitFolderDepth || ExceedsMaxQueryStrings(lnk.Url, Settings.LimitQueryStrings))
                            {
                                // A skipped image is neither added nor counted toward the limit.
                                continue;
                            }

                            img.SrcType = TarantulaDb.ImageManager.Image.SourceType.Link;
                            img.Src = src;
                            lnk.Resource = TarantulaDb.LinkManager.Resource.Image;
                            lnk.Tag = TarantulaDb.LinkManager.HtmlTag.Img;

                        }
                        else
                        {

                            // Callers must expect a null Link in the tuple for inline data images.
                            lnk = null;
                            img.Src = src;

                            img.SrcType = TarantulaDb.ImageManager.Image.SourceType.Data;
                            img.LinkId = null;

                        }

                    }
                    // Check if alt exists and alt key has a value
                    if (element.Attributes["alt"] != null)
                    {
                        // An alt that is present but empty still counts as present here, so
                        // MissingAltAttribute stays false.
                        pageimg.Alt = element.Attributes["alt"].Value;
                    }
                    else
                    {
                        pageimg.MissingAltAttribute = true;
                    }

                    // True for a missing, empty or whitespace alt, so an img without alt sets both
                    // this and MissingAltAttribute.
                    if (string.IsNullOrWhiteSpace(element.GetAttributeValue("alt", "")))
                    {
                        pageimg.AltText = true;
                    }

                    // One of width or height is enough to clear this flag.
                    if (element.Attributes["width"] == null && element.Attributes["height"] == null)
                    {
                        pageimg.MissingSizeAttributes = true;
                    }

                    imagesList.Add((lnk, img, pageimg));
                    // The image is added before the check, so the item that pushes the counter
                    // over the limit is still returned.
                    _UrlsPerLinkCounter++;
                    if (_UrlsPerLinkCounter > Settings.LimitUrlsPerLink)
                    {
                        break;
                    }

                }
                return imagesList;
            }

            return new List<(TarantulaDb.LinkManager.Link lnk, TarantulaDb.ImageManager.Image img, TarantulaDb.PageImageManager.PageImage pageimg)>();
        }

        /// <summary>
        /// Runs three parallel passes one after another, each finishing before the next starts.
        /// Within a pass, items land in media in thread order, not document order, and elements
        /// without src are built but never added.
        /// </summary>
        public List<TarantulaDb.LinkManager.Link> GetMediaFromPage(HtmlAgilityPack.HtmlDocument docu, TarantulaDb.LinkManager.Link rootLink)
        {
            var vdos = docu.DocumentNode.SelectNodes("//video");
            var auds = docu.DocumentNode.SelectNodes("//audio");
            var ytbs = docu.DocumentNode.SelectNodes("//iframe");

            List<TarantulaDb.LinkManager.Link> media = new List<TarantulaDb.LinkManager.Link>();

            // Process video nodes
            if (vdos != null)
            {
                // ParseLink runs outside the lock; only the shared list and counter are touched
                // inside it.
                Parallel.ForEach(vdos.ToList(), (vid, state) =>
                {
                    TarantulaDb.LinkManager.Link lnk = vid.Attributes["src"] != null ? ParseLink(vid.Attributes["src"].Value, rootLink) : new TarantulaDb.LinkManager.Link();

                    lnk.Resource = TarantulaDb.LinkManager.Resource.Video;
                    if (vid.Attributes["src"] != null)
                    {
                        if (lnk.Page.Split('/').Length > Settings.LimitFolderDepth)
                        {
                            return; // Skip the analysis for this URL
                        }
                        // Check if the number of query strings exceeds the limit
                        if (ExceedsMaxQueryStrings(lnk.Url, Settings.LimitQueryStrings))
                        {
                            return; // Skip the analysis for this URL
                        }

                        lock (lockObject)
                        {
                            media.Add(lnk);
                            _UrlsPerLinkCounter++;
                            if (_UrlsPerLinkCounter > Settings.LimitUrlsPerLink)
                            {
                                // Break stops new iterations from being scheduled but lets running
                                // ones, and those at lower indexes, finish. Each of those adds its
                                // item once the counter is already past the limit, so media can
                                // end up longer than the limit allows.
                                state.Break();
                            }
                        }
                    }
                });
            }

            // Process audio nodes
            if (auds != null)
            {
                Parallel.ForEach(auds.ToList(), (aud, state) =>
                {
                    TarantulaDb.LinkManager.Link lnk = aud.Attributes["src"] != null ? ParseLink(aud.Attributes["src"].Value, rootLink) : new TarantulaDb.LinkManager.Link();

                    lnk.Resource = TarantulaDb.LinkManager.Resource.Audio;
                    if (aud.Attributes["src"] != null)
                    {
                        if (lnk.Page.Split('/').Length > Settings.LimitFolderDepth)
                        {
                            return; // Skip the analysis for this URL
                        }
                        // Check if the number of query strings exceeds the limit
                        if (ExceedsMaxQueryStrings(lnk.Url, Settings.LimitQueryStrings))
                        {
                            return; // Skip the analysis for this URL
                        }

                        lock (lockObject)
                        {
                            media.Add(lnk);
                            _UrlsPerLinkCounter++;
                            if (_UrlsPerLinkCounter > Settings.LimitUrlsPerLink)
                            {
                                state.Break();
                            }
                        }
                    }
                });
            }

            // Process YouTube video nodes
            if (ytbs != null)
            {
                // Each pass starts again even if an earlier one broke, so while the counter is
                // over the limit every pass still adds whatever its first running iterations
                // accept.
                Parallel.ForEach(ytbs.ToList(), (yt, state) =>
                {
                    TarantulaDb.LinkManager.Link lnk = yt.Attributes["src"] != null ? ParseLink(yt.Attributes["src"].Value, rootLink) : new TarantulaDb.LinkManager.Link();
                    lnk.Resource = TarantulaDb.LinkManager.Resource.Video;
                    if (yt.Attributes["src"] != null)
                    {
                        if (yt.Attributes["src"].Value.ToLower().StartsWith("https://youtube.com")
                          || yt.Attributes["src"].Value.ToLower().StartsWith("https://player.vimeo.com"))
                        {
                            if (lnk.Page.Split('/').Length > Settings.LimitFolderDepth)
                            {
                                return; // Skip the analysis for this URL
                            }
                            // Check if the number of query strings exceeds the limit
                            if (ExceedsMaxQueryStrings(lnk.Url, Settings.LimitQueryStrings))
                            {
                                return; // Skip the analysis for this URL
                            }

                            lock (lockObject)
                            {
                                media.Add(lnk);
                                _UrlsPerLinkCounter++;
                                if (_UrlsPerLinkCounter > Settings.LimitUrlsPerLink)
                                {
                                    state.Break();
                                }
                            }
                        }
                    }
                });
            }

            return media;
        }

        public List<TarantulaDb.LinkManager.Link> GetCssFromPage(HtmlAgilityPack.HtmlDocument docu, TarantulaDb.LinkManager.Link rootLink)
        {
            // The XPath matches rel exactly and case-sensitively, so rel="Stylesheet" or
            // rel="stylesheet preload" is not selected.
            var csss = docu.DocumentNode.SelectNodes("//link[@rel='stylesheet']");

            List<TarantulaDb.LinkManager.Link> csss_ = new List<TarantulaDb.LinkManager.Link>();

            // Process CSS nodes
            if (csss != null)
            {
                Parallel.ForEach(csss.ToList(), (cs, state) =>
                {
                    // ParseLink runs even without an href, using an empty string, but only
                    // elements that have an href attribute are added.
                    TarantulaDb.LinkManager.Link lnk = ParseLink(cs.Attributes["href"] != null ? cs.Attributes["href"].Value : string.Empty, rootLink);
                    lnk.Resource = TarantulaDb.LinkManager.Resource.Stylesheet;
                    if (cs.Attributes["href"] != null)
                    {
                        if (lnk.Page.Split('/').Length > Settings.LimitFolderDepth)
                        {
                            return; // Skip the analysis for this URL
                        }
                        // Check if the number of query strings exceeds the limit
                        if (ExceedsMaxQueryStrings(lnk.Url, Settings.LimitQueryStrings))
                        {
                            return; // Skip the analysis for this URL
                        }

                        lock (lockObject)
                        {
                            csss_.Add(lnk);
                            _UrlsPerLinkCounter++;
                            if (_UrlsPerLinkCounter > Settings.LimitUrlsPerLink)
                            {
                                state.Break();
                            }
                        }
                    }
                });
            }

            return csss_;
        }

        public (List<TarantulaDb.LinkManager.Link> jss_, int totalJS, int internalJs, int externalJS) GetJsFromPage(HtmlAgilityPack.HtmlDocument docu, TarantulaDb.LinkManager.Link rootLink)
        {
            var scripts = docu.DocumentNode.SelectNodes("//script");

            List<TarantulaDb.LinkManager.Link> jss = new List<TarantulaDb.LinkManager.Link>();
            int totalJS = 0;
            int internalJs = 0;
            int externalJS = 0;

            // Process JS nodes
            if (scripts != null)
            {
                // Scripts whose src is missing or only whitespace are skipped before any parsing.
                Parallel.ForEach(scripts.ToList(), (scr, state) =>
                {
                    if (!string.IsNullOrWhiteSpace(scr.Attributes?["src"]?.Value))
                    {
                        TarantulaDb.LinkManager.Link lnk = ParseLink(scr.Attributes["src"].Value, rootLink);
                        lnk.Resource = TarantulaDb.LinkManager.Resource.Javascript;

                        if (lnk.Page.Split('/').Length > Settings.LimitFolderDepth)
                        {
                            return; // Skip the analysis for this URL
                        }
                        // Check if the number of query strings exceeds the limit
                        if (ExceedsMaxQueryStrings(lnk.Url, Settings.LimitQueryStrings))
                        {
                            return; // Skip the analysis for this URL
                        }


                        lock (lockObject)
                        {
                            jss.Add(lnk);
                            _UrlsPerLinkCounter++;
                            if (_UrlsPerLinkCounter > Settings.LimitUrlsPerLink)
                            {
                                state.Break();
                            }
                        }
                    }
                });
            }

            return (jss, totalJS, internalJs, externalJS);
        }

        public TarantulaDb.LinkManager.Link ParseLink(string url, TarantulaDb.LinkManager.Link rootLink)
        {
            try
            {
                bool isSecure;
                string rootDomain = "";
                string rootPage = "";
                string www = "";
                string anchor = "";
                string protocol;
                string dom = "";

                //---
                //1 get the protocol.

                if (url.StartsWith("https:"))
                {
                    isSecure = true;
                    protocol = "https://";

                    // Absolute input never sets rootDomain or rootPage, so the host comes from the
                    // URL itself and no relative resolution happens.
                    url = url.Split("://")[1];
                }
                else if (url.StartsWith("http:"))
                {
                    isSecure = false;
                    protocol = "http://";

                    url = url.Split("://")[1];
                }
                else if (url != "")
                {
                    if (rootLink != null)
                    {
                        rootDomain = rootLink.Domain;
                        rootPage = rootLink.Page;

                        if (rootLink.IsSecure)
                        {
                            isSecure = true;
                            protocol = "https://";
                        }
                        else
                        {
                            isSecure = false;
                            protocol = "http://";
                        }
                    }
                    else
                    {
                        isSecure = false;
                        protocol = "http://";
                    }

                }
                else
                {
                    // Empty input gets no protocol and leaves rootDomain empty, so the later split
                    // takes an empty domain.
                    isSecure = false;
                    protocol = "";
                }



                //3) Find WWW
                if (url.StartsWith("www."))
                {//www. 
                    www = "www.";
                    url = url.Replace("www.", "");
                }

                var dirs = url.Split(separator: '/');

                //set domain
                if (string.IsNullOrEmpty(rootDomain))
                {
                    // When no root domain applies, the first segment is the host; blanking it
                    // makes the later join start the path with "/".
                    rootDomain = dirs[0];
                    dirs[0] = "";
                }

                //get anchor
                var lastSeg = dirs.Length - 1;

                var last = dirs[lastSeg];
                if (last.Contains('#'))
                {
                    // Only the last segment is checked, and text after a second "#" is dropped by
                    // taking index 1.
                    anchor = last.Split('#')[1];
                }

                if (!string.IsNullOrEmpty(rootDomain))
                {
                    if (dirs.Length > 1)
                    {
                        dom = String.Join('/', dirs);
                        dom = dom.Split('#')[0];
                    }
                    else
                    {
                        dom = dirs[0];
                    }
                }
                else
                {
                    // Runs only when the root domain is also empty, as with empty input.
                    dom = String.Join('/', dirs.Skip(1));
                    dom = dom.Split('#')[0];
                }

                if (!string.IsNullOrEmpty(rootPage) && !dom.StartsWith("/"))
                {
                    // Resolves relative input against the root page's folder ("#..." and "?..."
                    // against the page itself); root-relative input keeps its own path. Root
                    // Page "/blog/a.html" with "post/1#c" gives Page "/blog/post/1" and anchor "c".
                    dom = ("#?".Contains(dom.FirstOrDefault()) ? rootPage : rootPage.Substring(0, rootPage.LastIndexOf('/') + 1)) + dom;
                }

                TarantulaDb.LinkManager.Link link = new TarantulaDb.LinkManager.Link();
                link.Anchor = anchor;
                link.Domain = www + rootDomain;
                link.IsSecure = isSecure;
                link.Page = dom;
                link.Www = www;
                link.Protocol = protocol;
                // A "/" is inserted between domain and path unless one side already supplies it. A
                // trailing "/" is appended when the input ended with one but the decoded path does
                // not.
                link.UrlWithoutAnchor = protocol + www + rootDomain + (!rootDomain.EndsWith("/") && !dom.StartsWith("/") ? "/" + Globals.UrlDecode(dom) : Globals.UrlDecode(dom)) + (url.EndsWith("/") && !String.IsNullOrEmpty(dom) && !Globals.UrlDecode(dom).EndsWith("/") ? "/" : "");
                link.Url = link.UrlWithoutAnchor + (!string.IsNullOrEmpty(anchor) ? "#" + anchor : "");

                if (Settings.CrawlType == "subdomains")
                {
                    link.Type = link.Domain.Contains(rootLink.Domain) ? TarantulaDb.LinkManager.Type.Internal : TarantulaDb.LinkManager.Type.External;
                }
                else
                {
                    link.Type = link.Domain.ToLower() == rootLink.Domain.ToLower() ? TarantulaDb.LinkManager.Type.Internal : TarantulaDb.LinkManager.Type.External;
                }
                link.HasParameters = Utility.HasParameters(link.Url);
                link.HasCorrectUrlFormate = Utility.HasCorrectUrlFormate(link.Url);
                // new Uri rejects a result that is not an absolute URI, and any such exception,
                // like any other in this block, falls to the catch.
                link.HasDoubleSlash = Utility.HasDoubleSlash(new Uri(link.Url).AbsolutePath);
                link.HasNonAscii = Utility.HasNonACII(link.Url);
                link.HasSpace = Utility.HasSpace(link.Url);
                link.HasUnderscore = Utility.HasUnderscores(link.Url);
                link.HasUppercase = Utility.HasUppercase(link.Url);
                link.HasUrlEncoding = Uri.UnescapeDataString(url) != url;

                return link;
            }
            catch (Exception)
            {

                // Any failure yields a newly built Link rather than an exception, so callers
                // cannot tell a bad URL from an empty result.
                return new TarantulaDb.LinkManager.Link();
            }
        }

        public TarantulaDb.LinkManager.Link ParseLink(string url)
        {
            // The root is a newly built Link, so relative input has only that object's Domain,
            // Page and IsSecure to resolve against.
            return ParseLink(url, new TarantulaDb.LinkManager.Link());
        }



        public bool ExceedsMaxQueryStrings(string url, int maxQueryStrings)
        {
            // Relative or malformed URLs always return false.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                var query = HttpUtility.ParseQueryString(uri.Query);
                // Counts distinct keys, since the collection merges repeats: "?a=1&b=2&a=3" gives
                // 2, which exceeds a limit of 1.
                return query.Count > maxQueryStrings;
            }
            return false;
        }
        /// <summary>
        /// Belrolia is not set by the constructor and must be assigned before GetLinks meets an
        /// anchor, since each anchor calls this.
        /// </summary>
        public string Term(string term)
        {
            return Belrolia.Term(term);
        }

    }
}
