/*
 * Turns a finished crawl held on a Site into an audit summary: for each SEO, security,
 * response-code, URL, content, hreflang, AMP, image and JavaScript check, it counts the links,
 * pages or images that fail it. GetAllSectionData first copies the Site collections into lists. It
 * then runs separate passes over links, pages, page infos and images, and each pass adds to local
 * counters. For most checks a pass also adds to a per-link tally of issues and warnings kept in
 * IssuesLinkData, which later passes keep adding to. Each counter then becomes one RightPanelData
 * row with a label from Term, a category, a section, a priority and a share of
 * Site.TotalLinksCount, and the number of non-zero rows in each category is stored on Site.Issues.
 * The three degree methods turn an instance's own counts into pie-slice angles.
 */
using Belrolia;
using System.Net;
using static TarantulaDb.PageManager;
using static TarantulaDb.LinkManager;
using static TarantulaDb.PageImageManager;
using Newtonsoft.Json;
using static TarantulaDb.LinkHeaderManager;
using System.Collections.Concurrent;

namespace Spider;

/// <summary>
/// Builds the audit summary for one crawl. Fill Site (and Belrolia, which Term uses) before calling
/// GetAllSectionData: the method reads Site.Links, Site.Pages, Site.PageInfos, Site.PageImages,
/// Site.PageHeadings, Site.StartUrl and Site.TotalLinksCount, and it writes its totals to
/// Site.Issues rather than to this instance.
/// </summary>
public class Issues
{
  /// <summary>
  /// Values run from 1 to 4. No row made below uses Total, so the category totals at the end of
  /// GetAllSectionData only ever come from Issues, Warnings and Opportunity rows.
  /// </summary>
  public enum Category { Issues = 1, Warnings, Opportunity, Total };
  private Category SelectedCategory = Category.Total;
  /// <summary>
  /// The values are High 1, Low 2 and Medium 3, so sorting rows by the number puts Low before
  /// Medium; the numeric order is not the order of severity.
  /// </summary>
  public enum Priority { High = 1, Low, Medium };
  /// <summary>
  /// Each row made in GetAllSectionData carries one of these values as its group key; the first
  /// value is 1.
  /// </summary>
  public enum Sections { Internal = 1, External, SecurityData, ResponseCodeData, ResponseCodeDataInternal, ResponseCodeDataExternal, ULR, PageTitles, MetaDescriptions, MetaKeywords, Headings, HeadingsData, ContentData, ImageData, Canonicals, PaginationData, Directives, HrefLangs, JavaScriptData, HtmlAMP, StructuredData, SiteMapsData, SpeedData, CustomSearchData, AnalyticsData, SearchConsoleData }
  /// <summary>
  /// Cleared and refilled by each GetAllSectionData call, with one row per AddSections call in call
  /// order. Rows whose count is 0 are kept.
  /// </summary>
  public List<RightPanelData> SectionData { get; set; } = new List<RightPanelData>();
  /// <summary>
  /// Snapshot of the Site.Links values, taken by GetLinks at the start of each run. The link pass
  /// and the JavaScript pass read this list, while the page pass reads Site.Links directly.
  /// </summary>
  public List<Link> Links { get; set; } = new();
  /// <summary>
  /// Snapshot of the Site.Pages values that the page pass walks.
  /// </summary>
  public List<Page> Pages { get; set; } = new();
  /// <summary>
  /// Snapshot of the Site.PageInfos values. Both the duplicate-hash set and the page-info pass read
  /// it.
  /// </summary>
  public List<Site.PageInfo> PageInfos { get; set; } = new();
  /// <summary>
  /// Every page's images in one flat list, built by GetImages and read by the image pass.
  /// </summary>
  public List<TarantulaDb.PageImageManager.PageImage> Images { get; set; } = new();
  /// <summary>
  /// Per-link tally of issues and warnings, cleared at the start of each run. A link gets an entry
  /// only when at least one tallied check fires for it, so links that pass every tallied check stay
  /// absent.
  /// </summary>
  public ConcurrentDictionary<Link, SEOReportData> IssuesLinkData { get; set; } = new();
  /// <summary>
  /// Source of the row labels; Term calls it directly.
  /// </summary>
  public Belrolia.Belrolia? Belrolia;
  private RightPanelData? SelectedItem;
  /// <summary>
  /// Held around GetImages and around each item's step in the link, page, page-info and image
  /// loops. The JavaScript loop takes no lock.
  /// </summary>
  object locker = new object();
  /// <summary>
  /// Source of every collection read here and the target of the category totals. GetLinks and its
  /// siblings accept null, but the URL checks, the page pass, Parcent with a non-zero count, and
  /// the final totals all dereference it.
  /// </summary>
  public Site? Site;
  /// <summary>
  /// Inputs to the three degree methods. When this instance is the one Site.Issues refers to, a run
  /// of GetAllSectionData fills them; otherwise they hold whatever the caller stores.
  /// </summary>
  public int IssueCount { get; set; }
  public int OppCount { get; set; }
  public int WarningCount { get; set; }
  /// <summary>
  /// Copies the values into a new list, so links added to Site.Links during a run are not seen by
  /// the passes that use Links. A null Site gives an empty list.
  /// </summary>
  private void GetLinks()
  {
    Links = Site != null ? Site.Links.Values.ToList() : new List<TarantulaDb.LinkManager.Link>();
  }
  /// <summary>
  /// Same copy for pages; the page pass walks this list.
  /// </summary>
  private void GetPages()
  {
    Pages = Site != null ? Site.Pages.Values.ToList() : new List<TarantulaDb.PageManager.Page>();
  }
  /// <summary>
  /// Same copy for page infos; an empty result simply leaves the page-info pass and the duplicate
  /// set empty.
  /// </summary>
  private void GetPageInfos()
  {
    PageInfos = Site != null ? Site.PageInfos.Values.ToList() : new List<Site.PageInfo>();
  }
  /// <summary>
  /// SelectMany joins the per-page image lists into one list, so an image stored under two pages is
  /// counted once for each list that holds it.
  /// </summary>
  private void GetImages()
  {
    lock (locker)
      Images = Site != null ? Site.PageImages.SelectMany(kv => kv.Value).ToList() : new List<TarantulaDb.PageImageManager.PageImage>();
  }
  /// <summary>
  /// Returns the issue share of a full circle: IssueCount over the sum of all three counts, times
  /// 360. With 2 issues, 3 opportunities and 5 warnings it is 2/10 of 360, which is 72 degrees.
  /// With all three counts at 0 it returns 0.
  /// </summary>
  public double GetIssueDegree()
  {
    double angle = 0;
    // The guard keeps the sum off zero in the division.
    if (IssueCount + OppCount + WarningCount > 0)
    {
      angle = (double)IssueCount / (IssueCount + OppCount + WarningCount);
    }
    // Multiplying by 100 and then dividing by 100 leaves the fraction unchanged apart from
    // floating-point rounding, so the result is fraction × 360.
    angle = angle * 100;
    return ((angle / 100) * 360);
  }
  /// <summary>
  /// The opportunity slice uses the same total. With 2, 3 and 5, it is 3/10 of 360, which is 108
  /// degrees.
  /// </summary>
  public double GetOppDegree()
  {
    double angle = 0;
    if (IssueCount + OppCount + WarningCount > 0)
    {
      angle = (double)OppCount / (IssueCount + OppCount + WarningCount);
    }
    // Same scale step as in GetIssueDegree; the result is OppCount's fraction of the sum, times
    // 360.
    angle = angle * 100;
    return ((angle / 100) * 360);
  }
  /// <summary>
  /// The warning slice works the same way. With 2, 3 and 5, it is 5/10 of 360, which is 180
  /// degrees. When any count is above 0, the three slices add up to 360.
  /// </summary>
  public double GetWarningDegree()
  {
    double angle = 0;
    if (IssueCount + OppCount + WarningCount > 0)
    {
      angle = (double)WarningCount / (IssueCount + OppCount + WarningCount);
    }
    // Same scale step; with all counts at 0 the guard leaves angle at 0, so this returns 0.
    angle = angle * 100;
    return ((angle / 100) * 360);
  }

  /// <summary>
  /// One row of the summary: the label text, the count with its share of all links, and the
  /// category, section and priority the row is filed under.
  /// </summary>
  public class RightPanelData
  {
    public string? Type { get; set; }
    /// <summary>
    /// Key is the raw count and Value is the rounded percentage from Parcent. For example, 3
    /// flagged links out of 40 gives (3, 8).
    /// </summary>
    public KeyValuePair<int, double> PercentageAndCount { get; set; }
    public Category category { get; set; }
    public Sections Sections { get; set; }
    public Priority Priority { get; set; }
  }
  /// <summary>
  /// Per-link tally stored in IssuesLinkData. The link pass makes one new instance per link; the
  /// page and page-info passes go on counting on the link's stored tally.
  /// </summary>
  public class SEOReportData
  {
    public int IssuesCount { get; set; }
    public int WarningsCount { get; set; }
  }

  /// <summary>
  /// Rebuilds SectionData and IssuesLinkData from the current Site collections.
  /// </summary>
  public void GetAllSectionData()
  {
    // Cleared first so that tallies from an earlier run don't carry over. The later passes look up
    // an existing entry and add to it, so stale entries would inflate the new counts.
    IssuesLinkData.Clear();
    // The four snapshots are taken before any pass runs. The link, JavaScript, page-info and image
    // passes read these lists; the page pass reads only Pages from them.
    GetLinks();
    GetPages();
    GetPageInfos();
    GetImages();

    // One fresh RightPanelData per reported check, and every counter below starts at 0 for this
    // run. AddSections fills and appends each row at the end, so no row object is shared between
    // runs.
    var WellformednessData = new RightPanelData();
    var SecurityLinksData = new RightPanelData();
    var SecurityFormsData = new RightPanelData();
    var SecurityData = new RightPanelData();
    var SecurityFormsHTTPData = new RightPanelData();
    var SecurityResourceData = new RightPanelData();
    var SecurityHSTSData = new RightPanelData();
    var SecurityCSPData = new RightPanelData();
    var SecurityCTOData = new RightPanelData();
    var SecurityXFOData = new RightPanelData();
    int https = 0;
    int unsafecrossoriginlinks = 0;
    int unsafecrossoriginlinksblank = 0;
    int mixedcontent = 0;
    int formonhttppage = 0;
    int protocolrelativeresourcelinks = 0;
    int MissingHSTSHeader = 0;
    int MissingCSPHeader = 0;
    int MissingXCTOHeader = 0;
    int MissingXFOHeader = 0;
    var ResponseCodeData = new RightPanelData();
    var ResponseCodeDataBlockedByRobots = new RightPanelData();
    var ResponseCodeDataNoResponse = new RightPanelData();
    var ResponseCodeDataRedirection = new RightPanelData();
    var ResponseCodeDataClientError = new RightPanelData();
    var ResponseCodeDataServerError = new RightPanelData();
    int checkedlinks = 0;
    int blockedbyrobotstxt = 0;
    int noresponse = 0;
    int okresponse = 0;
    // InternalRedirection3XX, internalclienterror4XX, internalservererror5XX and the two
    // redirection counters after them take internal and external links together. The internal_ and
    // external_ counters further down split the same checks by type.
    int InternalRedirection3XX = 0;
    int internalclienterror4XX = 0;
    int internalservererror5XX = 0;
    int InternalRedirectionJavaScript = 0;
    int InternalRedirectionMetaRefresh = 0;
    var ResponseCodeDataBlockedByRobotsInternal = new RightPanelData();
    var ResponseCodeDataNoResponseInternal = new RightPanelData();
    var ResponseCodeDataRedirectionInternal = new RightPanelData();
    var ResponseCodeDataClientErrorInternal = new RightPanelData();
    var ResponseCodeDataServerErrorInternal = new RightPanelData();
    var ResponseCodeDataJavaScriptInternal = new RightPanelData();
    var ResponseCodeDataMetaRefreshInternal = new RightPanelData();
    int internal_links = 0;
    int internal_blockedbyrobotstxt = 0;
    int internal_noresponse = 0;
    int internal_ok = 0;
    int internal_redirection = 0;
    int internal_clienterror = 0;
    int internal_servererror = 0;
    int internal_js_redirection = 0;
    int internal_meta_redirection = 0;
    var ResponseCodeDataBlockedByRobotsExternal = new RightPanelData();
    var ResponseCodeDataNoResponseExternal = new RightPanelData();
    var ResponseCodeDataRedirectionExternal = new RightPanelData();
    var ResponseCodeDataClientErrorExternal = new RightPanelData();
    var ResponseCodeDataServerErrorExternal = new RightPanelData();
    int external_links = 0;
    int external_blockedbyrobotstxt = 0;
    int external_noresponse = 0;
    int external_ok = 0;
    int external_redirection = 0;
    int external_clienterror = 0;
    int external_servererror = 0;
    int external_js_redirection = 0;
    int external_meta_redirection = 0;
    var UrlsData = new RightPanelData();
    var UrlsDataUnderscores = new RightPanelData();
    var UrlsDataUppercase = new RightPanelData();
    var UrlsDataSpaces = new RightPanelData();
    var UrlsDataParameters = new RightPanelData();
    var UrlsData115Characters = new RightPanelData();
    int CountFilenameUrls = 0;
    int CountHasNonAscii = 0;
    int CountHasUnderscore = 0;
    int CountHasUppercase = 0;
    int CountHasDoubleSlash = 0;
    int CountHasSpace = 0;
    int CountHasParameters = 0;
    int CountRepetitivePath = 0;
    int CountOver115Characters = 0;
    var PageTitlesMissing = new RightPanelData();
    var PageTitlesOver60Characters = new RightPanelData();
    var PageTitlesbelow30Characters = new RightPanelData();
    var PageTitlesbelow200Pixels = new RightPanelData();
    var PageTitlesH1 = new RightPanelData();
    var PageTitlesMultiple = new RightPanelData();
    int TitlesMissingCount = 0;
    int TitlesOver60CharactersCount = 0;
    int TitlesBelow30CharactersCount = 0;
    int TitlesBelow20PixelsCount = 0;
    int TitlesH1Count = 0;
    int MultipleTitleCount = 0;
    int TitleOutsideHeadCount = 0;
    var MetaDescriptionsMissing = new RightPanelData();
    var MetaDescriptionsOver155Characters = new RightPanelData();
    var MetaDescriptionsBelow70Characters = new RightPanelData();
    var MetaDescriptionsbelow985Pixels = new RightPanelData();
    var MetaDescriptionsMultiple = new RightPanelData();
    int DescriptionMissingCount = 0;
    int DescriptionOver155CharactersCount = 0;
    int DescriptionBelow70CharactersCount = 0;
    int DescriptionBelow985PixelsCount = 0;
    int DescriptionInternalCount = 0;
    int MultipleMetaCount = 0;
    int MetaOutsideHeadCount = 0;
    var MetaKeywordsMissing = new RightPanelData();
    var MetaKeywordsMultiple = new RightPanelData();
    int MetaKeywordsInternalCount = 0;
    int MetaKeywordsMissingCount = 0;
    int MultipleMetaKeyCount = 0;
    var HeadingsMissing = new RightPanelData();
    var HeadingsOver70Characters = new RightPanelData();
    var HeadingsMultiple = new RightPanelData();
    int HeadingFoundCount = 0;
    int HeadingMissing = 0;
    int HeadingOver70CharactersCount = 0;
    int HeadingMultipleCount = 0;
    var Content = new RightPanelData();
    var ContentLow = new RightPanelData();
    var ContentSoft = new RightPanelData();
    var ContentReadability = new RightPanelData();
    var ContentSpelling = new RightPanelData();
    int ContentEDCount = 0;
    int ContentLowCount = 0;
    int ContentSoftCount = 0;
    int ContentReadabilityCount = 0;
    int ContentLoremIpsumCount = 0;
    var Canonicals = new RightPanelData();
    var CanonicalsNonSelf = new RightPanelData();
    var CanonicalsCanonicalised = new RightPanelData();
    var CanonicalsMissing = new RightPanelData();
    var CanonicalsMultiple = new RightPanelData();
    var CanonicalsMultipleC = new RightPanelData();
    var CanonicalsCanonicalR = new RightPanelData();
    int CanonicalsCount = 0;
    int CanonicalsNonSelfCount = 0;
    int CanonicalsCanonicalisedCount = 0;
    int CanonicalsMissingCount = 0;
    int CanonicalsMultipleCount = 0;
    int CanonicalsMultipleCCount = 0;
    int CanonicalsCanonicalRCount = 0;
    var Pagination = new RightPanelData();
    var PaginationUrlAnchorTag = new RightPanelData();
    var PaginationNon200Url = new RightPanelData();
    var PaginationUnlinkedUrl = new RightPanelData();
    var PaginationNonIndexable = new RightPanelData();
    int CountPagination = 0;
    int CountIsPagination = 0;
    int CountIsFirstPage = 0;
    int CountIsPaginatedPage = 0;
    int CountIsPgURLNotInAnchor = 0;
    int CountIsNon200 = 0;
    int CountUnlinkedPagination = 0;
    int CountNonIndexablePagination = 0;
    int CountHrefLang = 0;
    int CountHrefLangValues = 0;
    int HreflangNon200HrefLangUrls = 0;
    int HreflangMultipleentries = 0;
    int HreflangMissingselfreference = 0;
    int HreflangNotUsingCanonical = 0;
    int HreflangMissingXdefault = 0;
    int HreflangMissing = 0;
    int HreflangOutsideHead = 0;
    var HrefLangs = new RightPanelData();
    var HrefLangsNon200 = new RightPanelData();
    var HrefLangsMultiple = new RightPanelData();
    var HrefLangsMissingSelf = new RightPanelData();
    var HrefLangsNotUsing = new RightPanelData();
    var HrefLangsMissingX = new RightPanelData();
    var HrefLangsMissing = new RightPanelData();
    var HtmlAmp = new RightPanelData();
    var HtmlAmplinkmissingnon = new RightPanelData();
    var HtmlAmpMissingcanonical = new RightPanelData();
    var HtmlAmpNonindexable = new RightPanelData();
    var HtmlAmpNonindexableCanonical = new RightPanelData();
    var HtmlAmpmissingHtml = new RightPanelData();
    var HtmlAmpDoctypeHtml = new RightPanelData();
    var HtmlAmpHead = new RightPanelData();
    var HtmlAmpBody = new RightPanelData();
    var HtmlAmpCanonical = new RightPanelData();
    var HtmlAmpBMetaCharset = new RightPanelData();
    var HtmlAmpMetaViewport = new RightPanelData();
    int AmpAmpLink = 0;
    int AmpNonReturnLink = 0;
    int CountNon200Response = 0;
    int AmpMissingCanonicalTonon = 0;
    int AmpIndexableCount = 0;
    int Amp_NonIndexableCanonical = 0;
    int AmpNonIndexableCount = 0;
    int HtmlAmpMissingCount = 0;
    int AmpMissingDoctypeHtmlTag = 0;
    int AmpMissingHeadTag = 0;
    int AmpMissingBodyTag = 0;
    int AmpMissingCanonicalCount1 = 0;
    int AmpMissingMetaCharset = 0;
    int AmpMissingMetaViewport = 0;
    var ImageDataOver100KB = new RightPanelData();
    var ImageDataMissingAltText = new RightPanelData();
    var ImageDataMissingAltAttribute = new RightPanelData();
    var ImageDataAltTextOver100Characters = new RightPanelData();
    var ImageDataMissingSizeAttributes = new RightPanelData();
    int CountImageOver100KB = 0;
    int CountAltText = 0;
    int CountAltEmpty = 0;
    int CountAltOver100 = 0;
    int CountOfMissingSizeAttributes = 0;
    var JavaScriptNoindexOnly = new RightPanelData();
    var JavaScriptNoFollowOnly = new RightPanelData();
    int JavaScriptNoIndexCount = 0;
    int JavaScriptNoFollowCount = 0;
    // Link pass. Each link gets a fresh tally. Every check that fires adds 1 to its IssuesCount or
    // WarningsCount and stores that same object under the link, so increments made after it is
    // stored also change the stored entry.
    foreach (var link in Links)
    {
      // The lock covers one link's whole set of checks, so the counters and tally for that link
      // are updated as one step.
      lock (locker)
      {
        // IssuesLinkData was cleared at the start, so this new object is the only tally the link
        // can have after this pass; the page and page-info passes look it up and add to it.
        SEOReportData SEOReport = new SEOReportData();
        // Type is compared through its text form, so the test matches when the enum name is
        // Internal and the link has a non-empty Url.
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
         !string.IsNullOrEmpty(link.Url.ToString()) && link.Protocol.ToString().Equals("http://"))
        {
          https = https + 1;
          SEOReport.IssuesCount++;
          // AddOrUpdate stores this instance whether or not the link already has one. Because the
          // same object is stored each time, repeated calls for one link leave a single entry.
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        // An internal link whose IsSecure is false adds a warning; its row is labelled with the
        // form-url-insecure term.
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
         !link.IsSecure)
        {
          unsafecrossoriginlinks = unsafecrossoriginlinks + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        // An internal link with UnSafeCrossOriginLinks set adds a warning; its row is labelled
        // with the unsafe-cross-origin-links term.
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        link.UnSafeCrossOriginLinks)
        {
          unsafecrossoriginlinksblank = unsafecrossoriginlinksblank + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        // Counts links typed Internal or External. Links of any other type skip every combined
        // response check below.
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          checkedlinks = checkedlinks + 1;
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          // A blocked internal link also fires the internal-only check further down, so it adds 2
          // warnings to its tally. A blocked external link adds 2 through the external-only check.
          if (link.BlockedByRobots)
          {
            blockedbyrobotstxt = blockedbyrobotstxt + 1;
            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          // Status 444 is the value this code treats as no response. An internal link with 444
          // ends with 2 warnings, one from here and one from the internal check.
          if (link.StatusCode == 444)
          {
            noresponse = noresponse + 1;
            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          // Only exactly 200 counts as OK. No tally change is made.
          if (link.StatusCode == (200))
          {
            okresponse = okresponse + 1;
          }
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          // Status 300 to 399 counts as a redirection; Convert.ToInt64 turns the status into a
          // number for the range test. An internal 301 ends with 2 warnings, one from this block
          // and one from the internal one.
          if (Convert.ToInt64(link.StatusCode) >= 300 &&
        Convert.ToInt64(link.StatusCode) < 400)
          {
            InternalRedirection3XX = InternalRedirection3XX + 1;
            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          // Status 400 to 499 adds to IssuesCount, not WarningsCount. An internal 404 ends with
          // IssuesCount 2, and it is counted once in internalclienterror4XX and once in
          // internal_clienterror.
          if (Convert.ToInt64(link.StatusCode) >= 400 &&
        Convert.ToInt64(link.StatusCode) < 500)
          {
            internalclienterror4XX = internalclienterror4XX + 1;
            SEOReport.IssuesCount++;
            IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          // There is no upper bound, so any status from 500 up counts here and adds a warning.
          if (Convert.ToInt64(link.StatusCode) >= 500)
          {
            internalservererror5XX = internalservererror5XX + 1;
            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          // JavaScript and meta-refresh redirections are counted without touching the tally.
          if (link.RedirectionJavaScript)
          {
            InternalRedirectionJavaScript = InternalRedirectionJavaScript + 1;
          }
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) ||
        link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          if (link.RedirectionMetaRefresh)
          {
            InternalRedirectionMetaRefresh = InternalRedirectionMetaRefresh + 1;
          }
        }
        // From here the same response checks run again for internal links only. Their counters
        // feed the rows whose labels carry the internal terms.
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
        {
          internal_links = internal_links + 1;
        }
        // Fires together with the combined blocked check above, so this is the second warning for
        // a blocked internal link.
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        link.BlockedByRobots)
        {
          internal_blockedbyrobotstxt = internal_blockedbyrobotstxt + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        link.StatusCode == 444)
        {
          internal_noresponse = internal_noresponse + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        link.StatusCode == 200)
        {
          internal_ok = internal_ok + 1;
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        Convert.ToInt64(link.StatusCode) >= 300 &&
        Convert.ToInt64(link.StatusCode) < 400)
        {
          internal_redirection = internal_redirection + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        Convert.ToInt64(link.StatusCode) >= 400 &&
        Convert.ToInt64(link.StatusCode) < 500)
        {
          internal_clienterror = internal_clienterror + 1;
          SEOReport.IssuesCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        Convert.ToInt64(link.StatusCode) >= 500)
        {
          internal_servererror = internal_servererror + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        link.RedirectionJavaScript)
        {
          internal_js_redirection = internal_js_redirection + 1;
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        link.RedirectionMetaRefresh)
        {
          internal_meta_redirection = internal_meta_redirection + 1;
        }
        // The external-only checks mirror the internal ones, using the same thresholds and the
        // same warning or issue kind for each check.
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()))
        {
          external_links = external_links + 1;
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()) &&
        link.BlockedByRobots)
        {
          external_blockedbyrobotstxt = external_blockedbyrobotstxt + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()) &&
        link.StatusCode == 444)
        {
          external_noresponse = external_noresponse + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()) &&
        link.StatusCode == 200)
        {
          external_ok = external_ok + 1;
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()) &&
        Convert.ToInt64(link.StatusCode) >= 300 &&
        Convert.ToInt64(link.StatusCode) < 400)
        {
          external_redirection = external_redirection + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals((TarantulaDb.LinkManager.Type.External).ToString()) &&
        Convert.ToInt64(link.StatusCode) >= 400 &&
        Convert.ToInt64(link.StatusCode) < 500)
        {
          external_clienterror = external_clienterror + 1;
          SEOReport.IssuesCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals((TarantulaDb.LinkManager.Type.External).ToString()) &&
        Convert.ToInt64(link.StatusCode) >= 500)
        {
          external_servererror = external_servererror + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()) &&
        link.RedirectionJavaScript)
        {
          external_js_redirection = external_js_redirection + 1;
        }
        if (link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.External.ToString()) &&
        link.RedirectionMetaRefresh)
        {
          external_meta_redirection = external_meta_redirection + 1;
        }
        // Only links whose Url contains the site's domain get the URL checks. Site is dereferenced
        // here without a null check, so a null Site throws even though GetLinks allows it.
        if (link.Url.Contains(Site.StartUrl.Domain))
        {
          // Counts every link that passes the domain test, with no tally change.
          CountFilenameUrls = CountFilenameUrls + 1;
        }
        // Contains is a plain substring test, so a URL on another host that carries the domain
        // text in its path or query also gets these checks.
        if (link.Url.Contains(Site.StartUrl.Domain) &&
        link.HasNonAscii)
        {
          CountHasNonAscii = CountHasNonAscii + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        // Underscores are counted but add nothing to the tally; they become an Opportunity row.
        if (link.Url.Contains(Site.StartUrl.Domain) &&
        link.HasUnderscore)
        {
          CountHasUnderscore = CountHasUnderscore + 1;
        }
        if (link.Url.Contains(Site.StartUrl.Domain) &&
        link.HasUppercase)
        {
          // Uppercase letters in the URL add a warning.
          CountHasUppercase = CountHasUppercase + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Url.Contains(Site.StartUrl.Domain) &&
        link.HasDoubleSlash)
        {
          CountHasDoubleSlash = CountHasDoubleSlash + 1;
        }
        // A space in the URL is the only URL check that adds to IssuesCount.
        if (link.Url.Contains(Site.StartUrl.Domain) &&
        link.HasSpace)
        {
          CountHasSpace = CountHasSpace + 1;
          SEOReport.IssuesCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.Url.Contains(Site.StartUrl.Domain) &&
        link.HasParameters)
        {
          CountHasParameters = CountHasParameters + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        // Repetitive paths and double slashes are counted without a tally change.
        if (link.Url.Contains(Site.StartUrl.Domain) &&
        link.RepetitivePath)
        {
          CountRepetitivePath = CountRepetitivePath + 1;
        }
        if (link.Url.Contains(Site.StartUrl.Domain))
        {
          // The test is strictly greater than 115: a URL of 116 characters counts, and one of
          // exactly 115 does not.
          if (link.Url?.Length > 115)
          {
            CountOver115Characters = CountOver115Characters + 1;
          }
        }
        // The pagination checks don't depend on Type or on the domain, so they run for every link.
        // Pagination is counted twice, into CountPagination and into CountIsPagination; the row
        // uses CountIsPagination.
        if (link.Pagination)
        {
          CountPagination = CountPagination + 1;
        }
        if (link.Pagination)
        {
          CountIsPagination = CountIsPagination + 1;
        }
        if (link.IsFirstPage)
        {
          CountIsFirstPage = CountIsFirstPage + 1;
        }
        if (link.IsPaginatedPage)
        {
          CountIsPaginatedPage = CountIsPaginatedPage + 1;
        }
        // A paginated URL that isn't in an anchor tag, a non-200 pagination link and a
        // non-indexable pagination link each add a warning. Unlinked pagination adds none.
        if (link.IsPgURLNotInAnchor)
        {
          CountIsPgURLNotInAnchor = CountIsPgURLNotInAnchor + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.IsNon200)
        {
          CountIsNon200 = CountIsNon200 + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (link.UnlinkedPagination)
        {
          CountUnlinkedPagination = CountUnlinkedPagination + 1;
        }
        if (link.NonIndexablePagination)
        {
          CountNonIndexablePagination = CountNonIndexablePagination + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
        }
      }
    }
    // Second pass over the same snapshot, without the lock. It only counts links whose Resource is
    // Javascript and that carry noindex or nofollow, and it adds nothing to the tallies.
    foreach (var link in Links)
    {
      if (link.NoIndex && link.Resource == TarantulaDb.LinkManager.Resource.Javascript)
      {
        JavaScriptNoIndexCount = JavaScriptNoIndexCount + 1;
      }
      if (link.NoFollow && link.Resource == TarantulaDb.LinkManager.Resource.Javascript)
      {
        JavaScriptNoFollowCount = JavaScriptNoFollowCount + 1;
      }
    }
    // Page pass. The mixed-content, protocol-relative and HTTP-form flags live on the page, but
    // the warnings go to the tally of each link whose Id equals the page's LinkId.
    foreach (var item in Pages)
    {
      lock (locker)
      {
        // This fresh object is used only when a matching link has no tally from the link pass. It
        // is stored under that link on the first check that fires.
        SEOReportData SEOReport = new SEOReportData();
        // Monitor lets a thread re-enter a lock it already holds, so this nested lock on the same
        // object does not block.
        lock (locker)
        {
          // If more than one link shares a LinkId, the page's counters go up once per matching
          // link, and each link's checks add to its tally from the link pass.
          foreach (var link in Site.Links.Values.Where(link => link.Id == item.LinkId))
          {
            // If two matching links both lack a tally, the second one picks up the object already
            // stored for the first, and both links then point at one tally.
            SEOReport = IssuesLinkData.GetValueOrDefault(link) ?? SEOReport;
            if (item.MixedContent)
            {
              mixedcontent = mixedcontent + 1;
              SEOReport.WarningsCount++;
              IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
            }
            // A page adds 1 here however many protocol-relative links it has, so a count of 5
            // still adds 1 per matching link.
            if (item.ProtocolRelativeLinksCount > 0)
            {
              protocolrelativeresourcelinks = protocolrelativeresourcelinks + 1;
              SEOReport.WarningsCount++;
              IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
            }
            // A form on an HTTP URL adds to IssuesCount, not WarningsCount.
            if (item.FormHttpCount > 0)
            {
              formonhttppage = formonhttppage + 1;
              SEOReport.IssuesCount++;
              IssuesLinkData.AddOrUpdate(link, SEOReport, (key, oldValue) => SEOReport);
            }
          }
        }
      }
    }
    // PageInfo pass: security headers, titles, meta, headings, content, canonicals, hreflang and
    // AMP. Every check that fires for item.Link adds to the link's tally from the passes above.
    // A page whose HTML hash another crawled page shares is an exact duplicate.
    var copiedHashes = PageInfos.Where(x => !string.IsNullOrEmpty(x.Page.Hash)).GroupBy(x => x.Page.Hash).Where(g => g.Count() > 1).Select(g => g.Key).ToHashSet();
    // Each PageInfo pairs a Page with its Link; every check below reads one or the other.
    foreach (var item in PageInfos)
    {
      lock (locker)
      {
        // Continues the link's tally from the earlier passes, or starts a new object that is
        // stored on the first check that fires.
        SEOReportData SEOReport = IssuesLinkData.GetValueOrDefault(item.Link) ?? new SEOReportData();
        // All is true on an empty list, so an internal page with no recorded headers counts as
        // missing all four security headers and adds 4 warnings. Only a header whose name equals
        // one of these exact texts counts as present.
        if (item.Headers.All(header => !header.Header.Equals("Strict-Transport-Security")))
        {
          if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
          {
            MissingHSTSHeader = MissingHSTSHeader + 1;

            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (item.Headers.All(header => !header.Header.Equals("Content-Security-Policy")))
        {
          if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
          {
            MissingCSPHeader = MissingCSPHeader + 1;

            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (item.Headers.All(header => !header.Header.Equals("X-Content-Type-Options")))
        {
          if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
          {
            MissingXCTOHeader = MissingXCTOHeader + 1;

            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        if (item.Headers.All(header => !header.Header.Equals("X-Frame-Options")))
        {
          if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
          {
            MissingXFOHeader = MissingXFOHeader + 1;

            SEOReport.WarningsCount++;
            IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
          }
        }
        // Counts every internal PageInfo whatever its status.
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
        {
          CountNon200Response = CountNon200Response + 1;
        }
        // Multiple titles and titles outside the head are counted for internal pages only, with no
        // tally change.
        if (item.Page.MultipleTitle)
        {
          if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
          {
            MultipleTitleCount = MultipleTitleCount + 1;
          }
        }
        if (item.Page.TitleOutsideHead)
        {
          if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
          {
            TitleOutsideHeadCount = TitleOutsideHeadCount + 1;
          }
        }
        // Title is stored as a JSON object, or as "" for a page with none. The first entry's value
        // is taken as the title; an empty field or an empty first value counts as a missing title.
        // Text that is not valid JSON throws and ends the whole run.
        {
          // FirstOrDefault on an empty dictionary gives a default pair whose Value is null, so
          // "{}" also counts as missing.
          var title = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Page.Title)?.FirstOrDefault().Value;
          if (string.IsNullOrEmpty(title))
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              TitlesMissingCount = TitlesMissingCount + 1;
              SEOReport.IssuesCount++;
              IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
            }
          }

          // The test is >= 60, so a title of exactly 60 characters counts as over 60.
          if (!string.IsNullOrEmpty(title) && title.Length >= 60)
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              TitlesOver60CharactersCount = TitlesOver60CharactersCount + 1;
            }
          }
          // The test is <= 30, so a 30-character title counts as below 30. A 25-character title
          // counts here but not in the pixel check that follows (25 × 10 = 250).
          if (!string.IsNullOrEmpty(title) && title.Length <= 30)
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              TitlesBelow30CharactersCount = TitlesBelow30CharactersCount + 1;
            }
          }
          // Width is estimated at 10 pixels per character, so this is true for titles of 1 to 19
          // characters: 19 gives 190, and 20 gives 200, which fails the < 200 test.
          if (!string.IsNullOrEmpty(title) && ((title.Length * 10) < 200))
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              TitlesBelow20PixelsCount = TitlesBelow20PixelsCount + 1;
            }
          }
          // Counts the page when its title is one of its own H1 texts, as the Titles view's
          // filter does. It is not limited to internal links.
          if (!string.IsNullOrEmpty(title) && H1s(item.Page.Heading).Contains(title))
          {
            TitlesH1Count = TitlesH1Count + 1;
          }
        }
        // Counts every internal PageInfo whatever its description; the same happens for keywords
        // below.
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
        {
          DescriptionInternalCount = DescriptionInternalCount + 1;
        }
        // Multiple descriptions and descriptions outside the head are counted for internal pages
        // only, with no tally change.
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        item.Page.MultipleMeta)
        {
          MultipleMetaCount = MultipleMetaCount + 1;
        }
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        item.Page.MetaOutsideHead)
        {
          MetaOutsideHeadCount = MetaOutsideHeadCount + 1;
        }
        {
          // Parsed the same way as Title: "" and "{}" count as missing, and text that is not valid
          // JSON throws.
          var description = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Page.MetaDescription)?.FirstOrDefault().Value;
          if (string.IsNullOrEmpty(description))
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString())
            )
            {
              DescriptionMissingCount = DescriptionMissingCount + 1;
              SEOReport.IssuesCount++;
              IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
            }
          }

          // The test is >= 155, so a description of exactly 155 characters counts.
          if (!string.IsNullOrEmpty(description) && description.Length >= 155)
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              DescriptionOver155CharactersCount = DescriptionOver155CharactersCount + 1;
            }
          }
          // The test is <= 70, so a description of exactly 70 characters counts as below 70.
          if (!string.IsNullOrEmpty(description) && description.Length <= 70)
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              DescriptionBelow70CharactersCount = DescriptionBelow70CharactersCount + 1;
            }
          }
          // At 10 pixels per character this is true from 99 characters up (990 > 985, while 98
          // gives 980). The row is labelled with the over-985-pixels term.
          if (!string.IsNullOrEmpty(description) && ((description.Length * 10) > 985))
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              DescriptionBelow985PixelsCount = DescriptionBelow985PixelsCount + 1;
            }
          }
        }
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
        {
          MetaKeywordsInternalCount = MetaKeywordsInternalCount + 1;
        }
        // Multiple keyword tags are counted for internal pages only, with no tally change.
        if (item.Page.MultipleMetaKey)
        {
          if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
          {
            MultipleMetaKeyCount = MultipleMetaKeyCount + 1;
          }
        }
        {
          // MetaKeywords uses the same format. A page whose field is empty is counted as missing.
          var keywords = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.Page.MetaKeywords)?.FirstOrDefault().Value;
          // A missing keywords field on an internal page adds to IssuesCount.
          if (string.IsNullOrEmpty(keywords))
          {
            if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()))
            {
              MetaKeywordsMissingCount = MetaKeywordsMissingCount + 1;
              SEOReport.IssuesCount++;
              IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
            }
          }
        }
        // The heading counts read the page's H1 texts, as the Headings view does, and include
        // external links, unlike the title and meta checks above. A page with none is missing.
        var headings = H1s(item.Page.Heading);
        // Only the first H1 text decides found, missing and the length test.
        var head = headings.FirstOrDefault();
        if (!string.IsNullOrEmpty(head))
        {
          HeadingFoundCount = HeadingFoundCount + 1;
        }
        // An empty first H1 text counts as missing even when later H1 entries have text.
        if (string.IsNullOrEmpty(head))
        {
          HeadingMissing++;
          SEOReport.IssuesCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // The test is >= 70, so a first H1 of exactly 70 characters counts.
        if (!string.IsNullOrEmpty(head) && head.Length >= 70)
        {
          HeadingOver70CharactersCount = HeadingOver70CharactersCount + 1;
        }

        // Counts pages with two or more H1 entries, even when their texts are empty; no tally
        // change.
        if (headings.Count > 1)
        {
          HeadingMultipleCount = HeadingMultipleCount + 1;
        }
        // With two internal pages that share one hash, both count, so the count is 2. If one of
        // the two is external, the hash is still in the set but only the internal page counts,
        // giving 1.
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        copiedHashes.Contains(item.Page.Hash))
        {
          ContentEDCount = ContentEDCount + 1;
          SEOReport.IssuesCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // The test is strictly below 200 words: 199 counts and 200 does not. Low content, soft
        // 404, hard readability and lorem ipsum are counted for internal pages only, with no tally
        // change.
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        item.Page.PageWordCount < 200)
        {
          ContentLowCount = ContentLowCount + 1;
        }
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        item.Page.IsSoft404)
        {
          ContentSoftCount = ContentSoftCount + 1;
        }
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        item.Page.ReadabilityDifficult)
        {
          ContentReadabilityCount = ContentReadabilityCount + 1;
        }
        if (item.Link.Type.ToString().Equals(TarantulaDb.LinkManager.Type.Internal.ToString()) &&
        item.Page.LoremIpsum)
        {
          ContentLoremIpsumCount = ContentLoremIpsumCount + 1;
        }
        // The canonical checks are not limited to internal links.
        if (item.Page.Canonical)
        {
          CanonicalsCount = CanonicalsCount + 1;
        }
        // SelfReferencingCanonical is counted into CanonicalsNonSelfCount, and that row is
        // labelled with the self-referencing term.
        if (item.Page.SelfReferencingCanonical)
        {
          CanonicalsNonSelfCount = CanonicalsNonSelfCount + 1;
        }
        // A canonicalised page adds a warning.
        if (item.Page.Canonicalized)
        {
          CanonicalsCanonicalisedCount = CanonicalsCanonicalisedCount + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // Any page with a null or empty CanonicalLink adds a warning, whether it is internal or
        // external.
        if (string.IsNullOrEmpty(item.Page.CanonicalLink))
        {
          CanonicalsMissingCount = CanonicalsMissingCount + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (item.Page.MultipleCanonicals)
        {
          CanonicalsMultipleCount = CanonicalsMultipleCount + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // Conflicting and relative canonicals are counted with no tally change.
        if (item.Page.MultipleConflictingCanonicals)
        {
          CanonicalsMultipleCCount = CanonicalsMultipleCCount + 1;
        }
        if (item.Page.RelativeCanonical)
        {
          CanonicalsCanonicalRCount = CanonicalsCanonicalRCount + 1;
        }
        // HrefLang
        if (item.Links.Count() > 0)
        {
          // CountHrefLang is overwritten, not added to, so after the loop it holds the Links count
          // of the last PageInfo that had any links.
          var mylinks = item.Links.Count();
          CountHrefLang = mylinks;
        }

        // The hreflang checks read fields on the Link rather than the Page, and they apply to
        // external links as well.
        if (!string.IsNullOrEmpty(item.Link.HrefUrls))
        {
          CountHrefLangValues = CountHrefLangValues + 1;
        }
        // Any status other than exactly 200 counts when the link has hreflang URLs.
        if (!string.IsNullOrEmpty(item.Link.HrefUrls) &&
        item.Link.StatusCode != 200)
        {
          HreflangNon200HrefLangUrls = HreflangNon200HrefLangUrls + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // A missing self-reference, hreflang outside the head and not using the canonical are
        // counted with no tally change.
        if (!string.IsNullOrEmpty(item.Link.HrefUrls) &&
        item.Link.MissingSelfReferencing)
        {
          HreflangMissingselfreference = HreflangMissingselfreference + 1;
        }
        if (!string.IsNullOrEmpty(item.Link.HrefUrls) &&
        item.Link.MultipleEntries)
        {
          HreflangMultipleentries = HreflangMultipleentries + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (!string.IsNullOrEmpty(item.Link.HrefUrls) &&
        item.Link.NotCanonical)
        {
          HreflangNotUsingCanonical = HreflangNotUsingCanonical + 1;
        }
        if (!string.IsNullOrEmpty(item.Link.HrefUrls) &&
        item.Link.MissingXDefault)
        {
          HreflangMissingXdefault = HreflangMissingXdefault + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // Every page whose link has no hreflang URLs adds a warning.
        if (string.IsNullOrEmpty(item.Link.HrefUrls))
        {
          HreflangMissing = HreflangMissing + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (!string.IsNullOrEmpty(item.Link.HrefUrls) &&
        item.Link.HrefOutsideHead)
        {
          HreflangOutsideHead = HreflangOutsideHead + 1;
        }
        // AMP
        if (!string.IsNullOrEmpty(item.Page.AmpLink) &&
        item.Page.StatusCode != HttpStatusCode.OK)
        {
          // A page that declares an AMP link but whose own StatusCode is not OK adds to
          // IssuesCount.
          AmpNonReturnLink = AmpNonReturnLink + 1;
          SEOReport.IssuesCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // A page with no AmpLink adds a warning, so every non-AMP page adds one. The row is
        // labelled with the missing-non-amp-return-link term.
        if (string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpAmpLink = AmpAmpLink + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (!string.IsNullOrEmpty(item.Page.AmpLink) &&
        string.IsNullOrEmpty(item.Page.CanonicalLink))
        {
          // A page with an AMP link but no canonical link adds a warning.
          AmpMissingCanonicalTonon = AmpMissingCanonicalTonon + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        // Every page counted here also counts in AmpNonIndexableCount below, which drops the
        // canonical condition.
        if (!item.Link.Indexable &&
        !string.IsNullOrEmpty(item.Page.AmpLink) &&
        !string.IsNullOrEmpty(item.Page.CanonicalLink))
        {
          Amp_NonIndexableCanonical = Amp_NonIndexableCanonical + 1;
        }

        if (!item.Link.Indexable &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpNonIndexableCount = AmpNonIndexableCount + 1;
        }
        if (item.Link.Indexable &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          // Indexable AMP pages are counted with no tally change.
          AmpIndexableCount = AmpIndexableCount + 1;
        }
        if (string.IsNullOrEmpty(item.Page.AmpHtml) &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          // From here every check requires a non-empty AmpLink. A missing DOCTYPE, head or body
          // adds a warning, while a missing html AMP tag, canonical, charset or viewport is only
          // counted.
          HtmlAmpMissingCount = HtmlAmpMissingCount + 1;
        }
        if (string.IsNullOrEmpty(item.Page.DocTypeHtml) &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpMissingDoctypeHtmlTag = AmpMissingDoctypeHtmlTag + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (!item.Page.HeadTag &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpMissingHeadTag = AmpMissingHeadTag + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (!item.Page.BodyTag &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpMissingBodyTag = AmpMissingBodyTag + 1;
          SEOReport.WarningsCount++;
          IssuesLinkData.AddOrUpdate(item.Link, SEOReport, (key, oldValue) => SEOReport);
        }
        if (!item.Page.Canonical &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpMissingCanonicalCount1 = AmpMissingCanonicalCount1 + 1;
        }
        if (!item.Page.MetaCharset &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpMissingMetaCharset = AmpMissingMetaCharset + 1;
        }
        if (!item.Page.MetaViewPort &&
        !string.IsNullOrEmpty(item.Page.AmpLink))
        {
          AmpMissingMetaViewport = AmpMissingMetaViewport + 1;
        }
      }
    }
    //Images info
    foreach (var image in Images.ToList())
    {
      // The loop walks a copy of Images, so a GetImages call that replaces the list does not
      // disturb it. Image checks add nothing to the link tallies.
      lock (locker)
      {
        // The test is > 102,400 (100 × 1024), so a size of exactly 102,400 does not count.
        if (image.Size > 100 * 1024)
        {
          CountImageOver100KB = CountImageOver100KB + 1;
        }
        // Images with the AltText flag set are counted under the missing-alt-text label.
        if (image.AltText)
        {
          CountAltText = CountAltText + 1;
        }
        // A null or empty Alt is counted under the missing-alt-attribute label.
        if (string.IsNullOrEmpty(image.Alt))
        {
          CountAltEmpty = CountAltEmpty + 1;
        }
        // Alt text of 101 characters or more counts; exactly 100 does not.
        if (!string.IsNullOrEmpty(image.Alt) && image.Alt.Length > 100)
        {
          CountAltOver100 = CountAltOver100 + 1;
        }
        if (image.MissingSizeAttributes)
        {
          CountOfMissingSizeAttributes = CountOfMissingSizeAttributes + 1;
        }
      }
    }

    // Cleared right before the 87 rows below are added, so SectionData holds only this run's rows.
    SectionData.Clear();
    // Each call fills one row with its counter, its label from Term (an empty label when Term
    // returns null), a category, a section and a priority. The category given here, not the tally
    // kind above, decides which of the three totals at the end the row counts toward.
    AddSections(WellformednessData, https, Term("issues-UR.http") ?? "", Category.Issues, Sections.SecurityData, Priority.High);
    AddSections(SecurityLinksData, unsafecrossoriginlinks, Term("issues-UR.form-url-insecure") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(SecurityFormsData, unsafecrossoriginlinksblank, Term("issues-UR.unsafe-cross-origin-links") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(SecurityData, mixedcontent, Term("issues-UR.mixed-content") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(SecurityFormsHTTPData, formonhttppage, Term("issues-UR.form-on-http-url") ?? "", Category.Issues, Sections.SecurityData, Priority.High);
    AddSections(SecurityResourceData, protocolrelativeresourcelinks, Term("issues-UR.protocol-relative-resource-links") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(SecurityHSTSData, MissingHSTSHeader, Term("issues-UR.missing-hsts-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(SecurityCSPData, MissingCSPHeader, Term("issues-UR.missing-content-security-policy-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(SecurityCTOData, MissingXCTOHeader, Term("issues-UR.missing-x-content-type-options-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(SecurityXFOData, MissingXFOHeader, Term("issues-UR.missing-x-frame-options-header") ?? "", Category.Warnings, Sections.SecurityData, Priority.Low);
    AddSections(ResponseCodeDataBlockedByRobots, blockedbyrobotstxt, Term("issues-UR.blocked-by-robots-txt") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.High);
    AddSections(ResponseCodeDataNoResponse, noresponse, Term("issues-UR.no-response") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.High);
    AddSections(ResponseCodeDataRedirection, InternalRedirection3XX, Term("issues-UR.redirection-3XX") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.Low);
    AddSections(ResponseCodeDataClientError, internalclienterror4XX, Term("issues-UR.client-error-4XX") ?? "", Category.Issues, Sections.ResponseCodeData, Priority.High);
    AddSections(ResponseCodeDataServerError, internalservererror5XX, Term("issues-UR.server-error-5XX") ?? "", Category.Warnings, Sections.ResponseCodeData, Priority.Low);
    // The internal response-code rows are filed under ResponseCodeDataExternal, the same section
    // as the external rows that follow.
    AddSections(ResponseCodeDataBlockedByRobotsInternal, internal_blockedbyrobotstxt, Term("issues-UR.response-code-internal-blocked-by-robots-txt") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.High);
    AddSections(ResponseCodeDataNoResponseInternal, internal_noresponse, Term("issues-UR.response-code-internal-no-response") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.High);
    AddSections(ResponseCodeDataRedirectionInternal, internal_redirection, Term("issues-UR.response-code-internal-redirection-3xx") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.Low);
    AddSections(ResponseCodeDataClientErrorInternal, internal_clienterror, Term("issues-UR.response-code-internal-client-error-4xx") ?? "", Category.Issues, Sections.ResponseCodeDataExternal, Priority.High);
    AddSections(ResponseCodeDataServerErrorInternal, internal_servererror, Term("issues-UR.response-code-internal-server-error-5xx") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.Low);
    AddSections(ResponseCodeDataBlockedByRobotsExternal, external_blockedbyrobotstxt, Term("issues-UR.response-code-external-blocked-by-robots-txt") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.High);
    AddSections(ResponseCodeDataNoResponseExternal, external_noresponse, Term("issues-UR.response-code-external-no-response") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.High);
    AddSections(ResponseCodeDataRedirectionExternal, external_redirection, Term("issues-UR.response-code-external-redirection-3xx") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.Low);
    AddSections(ResponseCodeDataClientErrorExternal, external_clienterror, Term("issues-UR.response-code-external-client-error-4xx") ?? "", Category.Issues, Sections.ResponseCodeDataExternal, Priority.High);
    AddSections(ResponseCodeDataServerErrorExternal, external_servererror, Term("issues-UR.response-code-external-server-error-5xx") ?? "", Category.Warnings, Sections.ResponseCodeDataExternal, Priority.Low);
    AddSections(UrlsData, CountHasNonAscii, Term("issues-UR.url-non-ascii") ?? "", Category.Warnings, Sections.ULR, Priority.Low);
    // Underscore URLs add nothing to the link tallies but still make an Opportunity row.
    AddSections(UrlsDataUnderscores, CountHasUnderscore, Term("issues-UR.url-underscores") ?? "", Category.Opportunity, Sections.ULR, Priority.Low);
    AddSections(UrlsDataUppercase, CountHasUppercase, Term("issues-UR.url-uppercase") ?? "", Category.Warnings, Sections.ULR, Priority.Low);
    AddSections(UrlsDataSpaces, CountHasSpace, Term("issues-UR.url-space") ?? "", Category.Issues, Sections.ULR, Priority.Low);
    AddSections(UrlsDataParameters, CountHasParameters, Term("issues-UR.url-parameters") ?? "", Category.Warnings, Sections.ULR, Priority.Low);
    AddSections(UrlsData115Characters, CountOver115Characters, Term("issues-UR.url-over-115-characters") ?? "", Category.Opportunity, Sections.ULR, Priority.Low);
    AddSections(PageTitlesMissing, TitlesMissingCount, Term("issues-UR.titles-missing") ?? "", Category.Issues, Sections.PageTitles, Priority.High);
    AddSections(PageTitlesOver60Characters, TitlesOver60CharactersCount, Term("issues-UR.titles-over-60-characters") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Medium);
    AddSections(PageTitlesbelow30Characters, TitlesBelow30CharactersCount, Term("issues-UR.titles-below-30-characters") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Medium);
    AddSections(PageTitlesbelow200Pixels, TitlesBelow20PixelsCount, Term("issues-UR.titles-below-200-pixels") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Medium);
    AddSections(PageTitlesH1, TitlesH1Count, Term("issues-UR.titles-same-as-h1") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Low);
    AddSections(PageTitlesMultiple, MultipleTitleCount, Term("issues-UR.titles-multiple") ?? "", Category.Opportunity, Sections.PageTitles, Priority.Low);
    AddSections(MetaDescriptionsMissing, DescriptionMissingCount, Term("issues-UR.meta-description-missing") ?? "", Category.Issues, Sections.MetaDescriptions, Priority.High);
    AddSections(MetaDescriptionsOver155Characters, DescriptionOver155CharactersCount, Term("issues-UR.meta-description-over-155-characters") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Medium);
    AddSections(MetaDescriptionsBelow70Characters, DescriptionBelow70CharactersCount, Term("issues-UR.meta-description-below-70-characters") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Medium);
    AddSections(MetaDescriptionsbelow985Pixels, DescriptionBelow985PixelsCount, Term("issues-UR.meta-description-over-985-pixels") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Medium);
    AddSections(MetaDescriptionsMultiple, MultipleMetaCount, Term("issues-UR.meta-description-multiple") ?? "", Category.Opportunity, Sections.MetaDescriptions, Priority.Low);
    AddSections(MetaKeywordsMissing, MetaKeywordsMissingCount, Term("issues-UR.meta-keywords-missing") ?? "", Category.Issues, Sections.MetaKeywords, Priority.High);
    AddSections(MetaKeywordsMultiple, MultipleMetaKeyCount, Term("issues-UR.meta-keywords-multiple") ?? "", Category.Opportunity, Sections.MetaKeywords, Priority.Low);
    AddSections(HeadingsMissing, HeadingMissing, Term("issues-UR.headings-missing") ?? "", Category.Issues, Sections.Headings, Priority.High);
    AddSections(HeadingsOver70Characters, HeadingOver70CharactersCount, Term("issues-UR.headings-over-70-characters") ?? "", Category.Opportunity, Sections.Headings, Priority.Medium);
    AddSections(HeadingsMultiple, HeadingMultipleCount, Term("issues-UR.headings-h1-multiple") ?? "", Category.Opportunity, Sections.Headings, Priority.Low);
    AddSections(Content, ContentEDCount, Term("issues-UR.content-exact-duplicates") ?? "", Category.Issues, Sections.ContentData, Priority.High);
    AddSections(ContentLow, ContentLowCount, Term("issues-UR.content-low-content-pages") ?? "", Category.Opportunity, Sections.ContentData, Priority.Medium);
    AddSections(ContentSoft, ContentSoftCount, Term("issues-UR.content-soft-404-pages") ?? "", Category.Opportunity, Sections.ContentData, Priority.Medium);
    AddSections(ContentReadability, ContentReadabilityCount, Term("issues-UR.content-readability-very-difficult") ?? "", Category.Opportunity, Sections.ContentData, Priority.Low);
    // The row for CanonicalsNonSelfCount uses the self-referencing label.
    AddSections(CanonicalsNonSelf, CanonicalsNonSelfCount, Term("issues-UR.canonicals-self-referencing") ?? "", Category.Opportunity, Sections.Canonicals, Priority.Medium);
    AddSections(CanonicalsCanonicalised, CanonicalsCanonicalisedCount, Term("issues-UR.canonicals-canonicalised") ?? "", Category.Warnings, Sections.Canonicals, Priority.High);
    AddSections(CanonicalsMissing, CanonicalsMissingCount, Term("issues-UR.canonicals-missing") ?? "", Category.Warnings, Sections.Canonicals, Priority.Medium);
    AddSections(CanonicalsMultiple, CanonicalsMultipleCount, Term("issues-UR.canonicals-multiple") ?? "", Category.Warnings, Sections.Canonicals, Priority.Low);
    AddSections(CanonicalsMultipleC, CanonicalsMultipleCCount, Term("issues-UR.canonicals-multiple-conflicting") ?? "", Category.Opportunity, Sections.Canonicals, Priority.Medium);
    AddSections(CanonicalsCanonicalR, CanonicalsCanonicalRCount, Term("issues-UR.canonicals-canonical-is-relative") ?? "", Category.Opportunity, Sections.Canonicals, Priority.Medium);
    // The contains-pagination row is filed under Sections.Canonicals, not PaginationData.
    AddSections(Pagination, CountIsPagination, Term("issues-UR.pagination-contains-pagination") ?? "", Category.Opportunity, Sections.Canonicals, Priority.Medium);
    AddSections(PaginationUrlAnchorTag, CountIsPgURLNotInAnchor, Term("issues-UR.pagination-url-not-in-anchor-tag") ?? "", Category.Warnings, Sections.PaginationData, Priority.Low);
    AddSections(PaginationNon200Url, CountIsNon200, Term("issues-UR.pagination-non-200-pagination-url") ?? "", Category.Warnings, Sections.PaginationData, Priority.High);
    AddSections(PaginationUnlinkedUrl, CountUnlinkedPagination, Term("issues-UR.pagination-unlinked-pagination-url") ?? "", Category.Opportunity, Sections.PaginationData, Priority.High);
    AddSections(PaginationNonIndexable, CountNonIndexablePagination, Term("issues-UR.pagination-non-indexable") ?? "", Category.Warnings, Sections.PaginationData, Priority.High);
    AddSections(HrefLangsNon200, HreflangNon200HrefLangUrls, Term("issues-UR.hreflang-non-200-hreflang-urls") ?? "", Category.Warnings, Sections.HrefLangs, Priority.High);
    AddSections(HrefLangsMultiple, HreflangMultipleentries, Term("issues-UR.hreflang-multiple-entries") ?? "", Category.Warnings, Sections.HrefLangs, Priority.Low);
    AddSections(HrefLangsMissingSelf, HreflangMissingselfreference, Term("issues-UR.hreflang-missing-self-reference") ?? "", Category.Opportunity, Sections.HrefLangs, Priority.Low);
    AddSections(HrefLangsNotUsing, HreflangNotUsingCanonical, Term("issues-UR.hreflang-not-using-canonical") ?? "", Category.Opportunity, Sections.HrefLangs, Priority.Low);
    AddSections(HrefLangsMissingX, HreflangMissingXdefault, Term("issues-UR.hreflang-missing-x-default") ?? "", Category.Warnings, Sections.HrefLangs, Priority.Medium);
    AddSections(HrefLangsMissing, HreflangMissing, Term("issues-UR.hreflang-missing") ?? "", Category.Warnings, Sections.HrefLangs, Priority.Low);
    AddSections(HtmlAmp, AmpNonReturnLink, Term("issues-UR.amp-non-200-response") ?? "", Category.Issues, Sections.HtmlAMP, Priority.Medium);
    // AmpAmpLink, the count of pages without an AMP link, feeds the missing-non-amp-return-link
    // row.
    AddSections(HtmlAmplinkmissingnon, AmpAmpLink, Term("issues-UR.amp-missing-non-amp-return-link") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.Low);
    AddSections(HtmlAmpMissingcanonical, AmpMissingCanonicalTonon, Term("issues-UR.amp-missing-canonical-to-non-amp") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.Low);
    AddSections(HtmlAmpNonindexableCanonical, Amp_NonIndexableCanonical, Term("issues-UR.amp-non-indexable-canonical") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
    AddSections(HtmlAmpNonindexable, AmpNonIndexableCount, Term("issues-UR.amp-non-indexable") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
    AddSections(HtmlAmpmissingHtml, HtmlAmpMissingCount, Term("issues-UR.amp-missing-html-amp-tag") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
    AddSections(HtmlAmpDoctypeHtml, AmpMissingDoctypeHtmlTag, Term("issues-UR.amp-missing-doctype-html-tag") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.Low);
    AddSections(HtmlAmpHead, AmpMissingHeadTag, Term("issues-UR.amp-missing-head-tag") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.High);
    AddSections(HtmlAmpBody, AmpMissingBodyTag, Term("issues-UR.amp-missing-body-tag") ?? "", Category.Warnings, Sections.HtmlAMP, Priority.High);
    AddSections(HtmlAmpCanonical, AmpMissingCanonicalCount1, Term("issues-UR.amp-missing-canonical") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Low);
    AddSections(HtmlAmpBMetaCharset, AmpMissingMetaCharset, Term("issues-UR.amp-missing-meta-charset-tag") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Medium);
    AddSections(HtmlAmpMetaViewport, AmpMissingMetaViewport, Term("issues-UR.amp-missing-meta-viewport-tag") ?? "", Category.Opportunity, Sections.HtmlAMP, Priority.Medium);
    AddSections(ImageDataOver100KB, CountImageOver100KB, Term("issues-UR.images-over-100kb") ?? "", Category.Opportunity, Sections.ImageData, Priority.Medium);
    // CountAltText feeds the missing-alt-text row and CountAltEmpty feeds the
    // missing-alt-attribute row.
    AddSections(ImageDataMissingAltText, CountAltText, Term("issues-UR.images-missing-alt-text") ?? "", Category.Issues, Sections.ImageData, Priority.Low);
    AddSections(ImageDataMissingAltAttribute, CountAltEmpty, Term("issues-UR.images-missing-alt-attribute") ?? "", Category.Issues, Sections.ImageData, Priority.Low);
    AddSections(ImageDataAltTextOver100Characters, CountAltOver100, Term("issues-UR.images-alt-text-over-100-characters") ?? "", Category.Opportunity, Sections.ImageData, Priority.Low);
    AddSections(ImageDataMissingSizeAttributes, CountOfMissingSizeAttributes, Term("issues-UR.images-missing-size-attributes") ?? "", Category.Opportunity, Sections.ImageData, Priority.Low);
    AddSections(JavaScriptNoindexOnly, JavaScriptNoIndexCount, Term("issues-UR.javascript-no-index-only") ?? "", Category.Opportunity, Sections.JavaScriptData, Priority.Low);
    AddSections(JavaScriptNoFollowOnly, JavaScriptNoFollowCount, Term("issues-UR.javascript-no-follow-only") ?? "", Category.Opportunity, Sections.JavaScriptData, Priority.Low);

    // The totals count rows, not pages: with 3 Issue rows above 0, IssueCount is 3 whatever their
    // counts are, and rows with count 0 are left out. Site.Issues must be non-null here.
    Site.Issues.IssueCount = SectionData.Count(data => data.PercentageAndCount.Key > 0 && data.category == Category.Issues);
    Site.Issues.WarningCount = SectionData.Count(data => data.PercentageAndCount.Key > 0 && data.category == Category.Warnings);
    Site.Issues.OppCount = SectionData.Count(data => data.PercentageAndCount.Key > 0 && data.category == Category.Opportunity);
  }

  /// <summary>
  /// Fills objData through GetData, which returns the same instance, then sets the filing fields
  /// and appends it. Passing one object twice would add the same row twice.
  /// </summary>
  private void AddSections(RightPanelData objData, int count, string type, Category category, Sections sections, Priority priority)
  {
    objData = GetData(objData, count, type);
    objData.category = category;
    objData.Sections = sections;
    objData.Priority = priority;
    SectionData.Add(objData);
  }

  /// <summary>The texts of a page's H1 headings (keys "h1-1", "h1-4"...), as the views read them.</summary>
  private static List<string> H1s(string? heading)
  {
    // A null or empty heading gives an empty list. Keys are matched with OrdinalIgnoreCase, so
    // "H1-2" also counts, and only the values are kept. Text that is not valid JSON throws.
    return string.IsNullOrEmpty(heading) ? new List<string>()
      : JsonConvert.DeserializeObject<Dictionary<string, string>>(heading)!.Where(h => h.Key.StartsWith("h1-", StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).ToList();
  }

  /// <summary>
  /// Sets the label and the count with its percentage on the given object and returns that same
  /// object; it creates no new row.
  /// </summary>
  private RightPanelData GetData(RightPanelData dataReturn, int count, string type)
  {
    double parcent;

    parcent = Parcent(count);

    dataReturn.Type = type;
    dataReturn.PercentageAndCount = new KeyValuePair<int, double>(count, parcent);
    return dataReturn;
  }

  /// <summary>
  /// Gives the count's share of Site.TotalLinksCount as a whole percentage. Math.Round rounds
  /// halves to even by default: 1 of 8 gives 12.5, which becomes 12, and 3 of 40 gives 7.5, which
  /// becomes 8. A count of 0 or a total of 0 gives 0, and because the count is tested first, Site
  /// is not read when the count is 0. Nothing caps the result at 100.
  /// </summary>
  private double Parcent(long urlsCount)
  {
    if (urlsCount > 0 && Site.TotalLinksCount > 0)
    {
      return Math.Round((urlsCount / (double)Site.TotalLinksCount) * 100);
    }
    return 0;
  }

  /// <summary>
  /// Belrolia must be set before GetAllSectionData runs, because it is dereferenced without a null
  /// check.
  /// </summary>
  public string? Term(string term)
  {
    return Belrolia.Term(term);
  }
}
