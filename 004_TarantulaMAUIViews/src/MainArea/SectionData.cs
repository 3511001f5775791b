using static TarantulaDb.LinkManager;
using PageInfo = Spider.Site.PageInfo;

namespace Tarantula_MAUI.Views.MainArea
{
    /// <summary>
    /// What several section views read from the crawl: the crawled pages, the page of a link, the
    /// first value of the JSON maps a page keeps its titles, descriptions and headings in, and the
    /// resource filters Internal and External share.
    /// </summary>
    public static class SectionData
    {
        /// <summary>The crawled pages of the site, as Overview counts them.</summary>
        public static IEnumerable<PageInfo> InternalPages()
        {
            return Controller.Spider.PageInfos.Values.ToList().Where(info => info.Link.Type == TarantulaDb.LinkManager.Type.Internal);
        }

        /// <summary>The crawled page of each link id, for the views whose rows are links.</summary>
        public static Dictionary<int, PageInfo> PagesByLinkId()
        {
            return Controller.Spider.PageInfos.Values.ToList().GroupBy(info => info.Link.Id).ToDictionary(group => group.Key, group => group.First());
        }

        /// <summary>The links the filter keeps, each with its crawled page (null for links that are no page).</summary>
        public static IEnumerable<LinkRow> LinkRows(Func<Link, bool> which)
        {
            var pages = PagesByLinkId();
            return Controller.Spider.Links.Values.Where(which).Select(link => new LinkRow { Link = link, Info = pages.GetValueOrDefault(link.Id) });
        }

        public class LinkRow
        {
            public Link Link { get; set; }
            public PageInfo Info { get; set; }
        }

        /// <summary>The images on the crawled pages that link to a crawled image, one row per use.</summary>
        public static IEnumerable<ImageRow> ImageRows()
        {
            var links = Controller.Spider.Links.Values.GroupBy(link => link.Id).ToDictionary(group => group.Key, group => group.First());
            return InternalPages().SelectMany(info => info.Images.Where(image => image.image?.LinkId != null && links.ContainsKey(image.image.LinkId.Value))
                .Select(image => new ImageRow { Page = info.Link, Link = links[image.image.LinkId.Value], PageImage = image.pageImage }));
        }

        public class ImageRow
        {
            /// <summary>The page the image is on.</summary>
            public Link Page { get; set; }
            /// <summary>The image's own link.</summary>
            public Link Link { get; set; }
            public TarantulaDb.PageImageManager.PageImage PageImage { get; set; }
        }

        /// <summary>The values of a page's JSON map ("Title 1": "...", "h1-1": "..."), in order.</summary>
        public static List<string> Values(string json)
        {
            return string.IsNullOrEmpty(json) ? new List<string>() : Globals.DeserializeToDictionary(json).Values.ToList();
        }

        /// <summary>The texts of a page's H1 headings (keys "h1-1", "h1-4"...).</summary>
        public static List<string> H1s(string json)
        {
            return string.IsNullOrEmpty(json) ? new List<string>()
                : Globals.DeserializeToDictionary(json).Where(heading => heading.Key.StartsWith("h1-", StringComparison.OrdinalIgnoreCase)).Select(heading => heading.Value).ToList();
        }

        /// <summary>
        /// The crawled pages, each with the texts the section reads from it (titles, descriptions,
        /// keywords, H1s) and how many pages share its first text.
        /// </summary>
        public static IEnumerable<PageRow> PageRows(Func<PageInfo, List<string>> texts)
        {
            var rows = InternalPages().Select(info => new PageRow { Info = info, Texts = texts(info) }).ToList();
            var counts = rows.Where(row => row.First != "").GroupBy(row => row.First).ToDictionary(group => group.Key, group => group.Count());
            rows.ForEach(row => row.SameFirstCount = counts.GetValueOrDefault(row.First));
            return rows;
        }

        public class PageRow
        {
            public PageInfo Info { get; set; }
            public List<string> Texts { get; set; }
            public string First => Texts.FirstOrDefault() ?? string.Empty;
            public int SameFirstCount { get; set; }
        }

        /// <summary>
        /// Overview's Internal and External rows: one per resource kind, and Other for the rest.
        /// </summary>
        public static List<(string Section, string Term, Func<Link, bool> Match)> ResourceFilters(string section)
        {
            return new()
            {
                (section, "overviewCS.html", link => link.Resource == Resource.Html),
                (section, "overviewCS.javascript", link => link.Resource == Resource.Javascript),
                (section, "overviewCS.css", link => link.Resource == Resource.Stylesheet),
                (section, "overviewCS.image", link => link.Resource == Resource.Image),
                (section, "overviewCS.pdf", link => link.Resource == Resource.Pdf),
                (section, "overviewCS.document", link => link.Resource == Resource.Doc),
                (section, "overviewCS.other", link => link.Resource != Resource.Html && link.Resource != Resource.Javascript && link.Resource != Resource.Stylesheet
                    && link.Resource != Resource.Image && link.Resource != Resource.Pdf && link.Resource != Resource.Doc),
            };
        }

        public static string Indexability(Link link)
        {
            return link.Indexable ? Globals.Belrolia.Term("mainarea.indexable") : Globals.Belrolia.Term("mainarea.non-indexable");
        }

        /// <summary>The columns of a table of links.</summary>
        public static List<(string Term, Func<Link, object> Value)> LinkColumns()
        {
            return new()
            {
                ("mainarea.address", link => link.Url),
                ("mainarea.content-type", link => link.Resource),
                ("mainarea.status-code", link => link.StatusCode),
                ("mainarea.status", link => link.Status),
                ("mainarea.indexability", link => Indexability(link)),
                ("mainarea.response-time", link => link.ResponseTime),
                ("mainarea.crawl-depth", link => link.CrawlDepth),
            };
        }
    }
}
