/*
 * Builds the count tables of an overview panel from crawl results. It first derives the
 * duplicate-title count from PageTitlesList, then walks three collections in turn: Links for
 * per-link rows (resource kinds, protocol, response codes, URL traits, pagination, JavaScript,
 * directives, hreflang), Pages for page flags matched to links by id, and PageInfos for headers,
 * titles, meta tags, headings, content, canonicals, AMP and robots tokens. Every tally is a local
 * variable, so each run starts from zero. Only after all loops finish are the eighteen panel lists
 * replaced and filled, one row per count, each labelled with the text fetched through Term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Web;
using TarantulaDb;
using static TarantulaDb.LinkManager;
using static TarantulaDb.PageManager;
using static Spider.Site;
using Type = TarantulaDb.LinkManager.Type;

namespace Tarantula_MAUI.Views.UpperRight;

public partial class Overview : BaseComponent
{
    #region GetDataSectionOne
    /// <summary>
    /// Takes no input and returns nothing; it reads the shared collections and writes the panel
    /// list fields. The lists are only reassigned after the three loops, so an exception escaping a
    /// loop leaves the previous lists untouched. Only the duplicate-title query and the
    /// exact-duplicate query are wrapped in try blocks.
    /// </summary>
    private void GetAllSectionData()
    {
        // Each has* object is a fresh RightPanelData. It is handed, untouched, to the matching Add
        // call at the end together with its counter. The loops never write to these objects, only
        // to the int counters.
        var hasInternalAll = new RightPanelData();
        var hasInternalHtml = new RightPanelData();
        var hasInternalJavascript = new RightPanelData();
        var hasInternalCss = new RightPanelData();
        var hasInternalImage = new RightPanelData();
        var hasInternalPdf = new RightPanelData();
        var hasInternalDoc = new RightPanelData();
        var hasInternalOther = new RightPanelData();
        // internalAll counts every Type.Internal link. Six counters count one resource kind each.
        // internalOther collects the internal links whose Resource is none of those six.
        int internalAll = 0;
        int internalHTML = 0;
        int internalJavascript = 0;
        int internalCSS = 0;
        int internalImage = 0;
        int internalPDF = 0;
        int internalDoc = 0;
        int internalOther = 0;

        // The external group repeats the internal layout for Type.External links, but its "other"
        // row uses a different test, described where externalOther is incremented.
        var hasExternalAll = new RightPanelData();
        var hasExternalHtml = new RightPanelData();
        var hasExternalJavascript = new RightPanelData();
        var hasExternalCss = new RightPanelData();
        var hasExternalImage = new RightPanelData();
        var hasExternalPdf = new RightPanelData();
        var hasExternalDoc = new RightPanelData();
        var hasExternalOther = new RightPanelData();
        int externalAll = 0;
        int externalHTML = 0;
        int externalJavascript = 0;
        int externalCSS = 0;
        int externalImage = 0;
        int externalPDF = 0;
        int externalDoc = 0;
        int externalOther = 0;

        // Security rows draw on three sources. SecurityAll, Http, Https, FormUrlInsecure and
        // UnsafeCrossOriginLinks come from the Links loop. MixedContent, FormOnHttpUrl and
        // ProtocolRelativeResourceLinks come from the Pages loop. The four missing-header rows
        // come from the PageInfos loop.
        var hasSecurityAll = new RightPanelData();
        var hasSecurityHttp = new RightPanelData();
        var hasSecurityHttps = new RightPanelData();
        var hasSecurityMixedContent = new RightPanelData();
        var hasSecurityFormUrlInsecure = new RightPanelData();
        var hasSecurityFormOnHttpUrl = new RightPanelData();
        var hasSecurityUnsafeCrossOriginLinks = new RightPanelData();
        var hasSecurityProtocolRelativeResourceLinks = new RightPanelData();
        var hasSecurityMissingHSTSHeader = new RightPanelData();
        var hasSecurityMissingContentSecurityPolicyHeader = new RightPanelData();
        var hasSecurityMissingXContentTypeOptionsHeader = new RightPanelData();
        var hasSecurityMissingXFrameOptionsHeader = new RightPanelData();
        int SecurityAll = 0;
        int SecurityHttp = 0;
        int SecurityHttps = 0;
        int SecurityMixedContent = 0;
        int SecurityFormUrlInsecure = 0;
        int SecurityFormOnHttpUrl = 0;
        int SecurityUnsafeCrossOriginLinks = 0;
        int SecurityProtocolRelativeResourceLinks = 0;
        int SecurityMissingHSTSHeader = 0;
        int SecurityMissingContentSecurityPolicyHeader = 0;
        int SecurityMissingXContentTypeOptionsHeader = 0;
        int SecurityMissingXFrameOptionsHeader = 0;

        // These hasResponseCodeInternal* objects are paired with the ResponseCodeInternalExternal*
        // counters and feed the combined internal-plus-external rows. The internal-only rows use
        // the hasResponseCodeInternalOnly* objects declared next.
        var hasResponseCodeInternalAll = new RightPanelData();
        var hasResponseCodeInternalBlockedByRobotstxt = new RightPanelData();
        var hasResponseCodeInternalNoResponse = new RightPanelData();
        var hasResponseCodeInternalSuccess = new RightPanelData();
        var hasResponseCodeInternalRedirection3xx = new RightPanelData();
        var hasResponseCodeInternalClientError4xx = new RightPanelData();
        var hasResponseCodeInternalServerError5xx = new RightPanelData();
        var hasResponseCodeInternalRedirectionjavascript = new RightPanelData();
        var hasResponseCodeInternalRedirectionmetarefresh = new RightPanelData();
        int ResponseCodeInternalExternalAll = 0;
        int ResponseCodeInternalExternalBlockedByRobotstxt = 0;
        int ResponseCodeInternalExternalNoResponse = 0;
        int ResponseCodeInternalExternalSuccess = 0;
        int ResponseCodeInternalExternalRedirection3xx = 0;
        int ResponseCodeInternalExternalClientError4xx = 0;
        int ResponseCodeInternalExternalServerError5xx = 0;
        int ResponseCodeInternalExternalRedirectionjavascript = 0;
        int ResponseCodeInternalExternalRedirectionmetarefresh = 0;

        // Internal-only response rows. Their counters are the ResponseCodeInternal* names without
        // "External", matched to these objects in the AddResponseCodeInternal calls.
        var hasResponseCodeInternalOnlyAll = new RightPanelData();
        var hasResponseCodeInternalOnlyBlockedByRobotstxt = new RightPanelData();
        var hasResponseCodeInternalOnlyNoResponse = new RightPanelData();
        var hasResponseCodeInternalOnlySuccess = new RightPanelData();
        var hasResponseCodeInternalOnlyRedirection3xx = new RightPanelData();
        var hasResponseCodeInternalOnlyClientError4xx = new RightPanelData();
        var hasResponseCodeInternalOnlyServerError5xx = new RightPanelData();
        var hasResponseCodeInternalOnlyRedirectionjavascript = new RightPanelData();
        var hasResponseCodeInternalOnlyRedirectionmetarefresh = new RightPanelData();
        int ResponseCodeInternalAll = 0;
        int ResponseCodeInternalBlockedByRobotstxt = 0;
        int ResponseCodeInternalNoResponse = 0;
        int ResponseCodeInternalSuccess = 0;
        int ResponseCodeInternalRedirection3xx = 0;
        int ResponseCodeInternalClientError4xx = 0;
        int ResponseCodeInternalServerError5xx = 0;
        int ResponseCodeInternalRedirectionjavascript = 0;
        int ResponseCodeInternalRedirectionmetarefresh = 0;

        // External-only response rows, filled from Type.External links in the Links loop and
        // passed to AddResponseCodeExternal.
        var hasResponseCodeExternalAll = new RightPanelData();
        var hasResponseCodeExternalBlockedByRobotstxt = new RightPanelData();
        var hasResponseCodeExternalNoResponse = new RightPanelData();
        var hasResponseCodeExternalSuccess = new RightPanelData();
        var hasResponseCodeExternalRedirection3xx = new RightPanelData();
        var hasResponseCodeExternalClientError4xx = new RightPanelData();
        var hasResponseCodeExternalServerError5xx = new RightPanelData();
        var hasResponseCodeExternalRedirectionjavascript = new RightPanelData();
        var hasResponseCodeExternalRedirectionmetarefresh = new RightPanelData();
        int ResponseCodeExternalAll = 0;
        int ResponseCodeExternalBlockedByRobotstxt = 0;
        int ResponseCodeExternalNoResponse = 0;
        int ResponseCodeExternalSuccess = 0;
        int ResponseCodeExternalRedirection3xx = 0;
        int ResponseCodeExternalClientError4xx = 0;
        int ResponseCodeExternalServerError5xx = 0;
        int ResponseCodeExternalRedirectionjavascript = 0;
        int ResponseCodeExternalRedirectionmetarefresh = 0;

        // URL rows count links whose Url contains the start domain. Each trait row reads one
        // boolean flag already set on the link, except the length row, which measures Url itself.
        var hasURLAll = new RightPanelData();
        var hasURLNonascii = new RightPanelData();
        var hasURLUnderscores = new RightPanelData();
        var hasURLUppercase = new RightPanelData();
        var hasURLSlashes = new RightPanelData();
        var hasURLSpace = new RightPanelData();
        var hasURLParameters = new RightPanelData();
        var hasURLrepetitivePath = new RightPanelData();
        var hasURLOver115characters = new RightPanelData();
        int URLAll = 0;
        int URLNonascii = 0;
        int URLUnderscores = 0;
        int URLUppercase = 0;
        int URLSlashes = 0;
        int URLSpace = 0;
        int URLParameters = 0;
        int URLrepetitivePath = 0;
        int URLOver115characters = 0;

        // Title rows are filled in the PageInfos loop, apart from PageTitleDuplicate, which is set
        // once in the try block before any loop runs.
        var hasPageTitleAll = new RightPanelData();
        var hasPageTitleMissing = new RightPanelData();
        var hasPageTitleDuplicate = new RightPanelData();
        var hasPageTitleOver60characters = new RightPanelData();
        var hasPageTitleBelow30characters = new RightPanelData();
        var hasPageTitleBelow200pixels = new RightPanelData();
        var hasPageTitleSameAsH1 = new RightPanelData();
        var hasPageTitleMultiple = new RightPanelData();
        var hasPageTitleOutsideHead = new RightPanelData();
        int PageTitleAll = 0;
        int PageTitleMissing = 0;
        int PageTitleDuplicate = 0;
        int PageTitleOver60characters = 0;
        int PageTitleBelow30characters = 0;
        int PageTitleBelow200pixels = 0;
        int PageTitleSameAsH1 = 0;
        int PageTitleMultiple = 0;
        int PageTitleOutsideHead = 0;

        // The counter for the 985-pixel row is MetaDescOver985chars, declared further down with
        // the other late counters rather than in this block.
        var hasMetaDescAll = new RightPanelData();
        var hasMetaDescMissing = new RightPanelData();
        var hasMetaDescOver155characters = new RightPanelData();
        var hasMetaDescBelow70characters = new RightPanelData();
        var hasMetaDescOver985pixels = new RightPanelData();
        var hasMetaDescMultiple = new RightPanelData();
        var hasMetaDescOutsideHead = new RightPanelData();
        int MetaDescAll = 0;
        int MetaDescMissing = 0;
        int MetaDescOver155characters = 0;
        int MetaDescBelow70characters = 0;
        int MetaDescMultiple = 0;
        int MetaDescOutsideHead = 0;

        // Meta keyword rows cover the total of internal pages, internal pages with no keywords
        // string, and internal pages flagged MultipleMetaKey.
        var hasMetaKeyAll = new RightPanelData();
        var hasMetaKeyMissing = new RightPanelData();
        var hasMetaKeyMultiple = new RightPanelData();
        int MetaKeyAll = 0;
        int MetaKeyMissing = 0;
        int MetaKeyMultiple = 0;

        // Heading rows read the H1 list that MainArea.SectionData.H1s extracts from each page's
        // Heading data.
        var hasHeadingAll = new RightPanelData();
        var hasHeadingMissing = new RightPanelData();
        var hasHeadingOver70characters = new RightPanelData();
        var hasHeadingMultiple = new RightPanelData();
        int HeadingAll = 0;
        int HeadingMissing = 0;
        int HeadingOver70characters = 0;
        int HeadingMultiple = 0;

        // Only ContentAll is declared here. The six content issue counters are the *Data variables
        // declared after the duplicate-title block.
        var hasContentAll = new RightPanelData();
        var hasContentExactDuplicates = new RightPanelData();
        var hasContentLowContentPages = new RightPanelData();
        var hasContentSoft404Pages = new RightPanelData();
        var hasContentReadabilityDifficult = new RightPanelData();
        var hasContentReadabilityverydifficult = new RightPanelData();
        var hasContentLoremIpsumplaceholder = new RightPanelData();
        int ContentAll = 0;
        
        // Canonical rows are filled from flags and from the CanonicalLink string on each PageInfos
        // page.
        var hasCanonicalsAll = new RightPanelData();
        var hasCanonicalsContains = new RightPanelData();
        var hasCanonicalsSelfReferencing = new RightPanelData();
        var hasCanonicalsCanonicalised = new RightPanelData();
        var hasCanonicalsMissing = new RightPanelData();
        var hasCanonicalsMultiple = new RightPanelData();
        var hasCanonicalsMultipleConflicting = new RightPanelData();
        var hasCanonicalsNonIndexCanonical = new RightPanelData();
        int CanonicalsAll = 0;
        int CanonicalsContains = 0;
        int CanonicalsSelfReferencing = 0;
        int CanonicalsCanonicalised = 0;
        int CanonicalsMissing = 0;
        int CanonicalsMultiple = 0;
        int CanonicalsMultipleConflicting = 0;
        int CanonicalsNonIndexCanonical = 0;

        // Pagination rows read per-link flags in the Links loop, and none of them tests Type.
        var hasPaginationAll = new RightPanelData();
        var hasPaginationContains = new RightPanelData();
        var hasPaginationIsFirstPage = new RightPanelData();
        var hasPaginationIsPaginated = new RightPanelData();
        var hasPaginationURLNotInAnchotTag = new RightPanelData();
        var hasPaginationNon200PaginationURL = new RightPanelData();
        var hasPaginationUnlinkedPaginationURL = new RightPanelData();
        var hasPaginationNonIndexable = new RightPanelData();
        int PaginationAll = 0;
        int PaginationContains = 0;
        int PaginationIsFirstPage = 0;
        int PaginationIsPaginated = 0;
        int PaginationURLNotInAnchotTag = 0;
        int PaginationNon200PaginationURL = 0;
        int PaginationUnlinkedPaginationURL = 0;
        int PaginationNonIndexable = 0;

        // hreflang rows are counted over every link in Links. HrefUrls decides whether a link has
        // hreflang data at all.
        var hasHREFLangAll = new RightPanelData();
        var hasHREFLangCintainHref = new RightPanelData();
        var hasHREFLangNon200 = new RightPanelData();
        var hasHREFLangMissReturnLink = new RightPanelData();
        var hasHREFLangMultiple = new RightPanelData();
        var hasHREFLangMissSelfReferenceLink = new RightPanelData();
        var hasHREFLangNotusingcanon = new RightPanelData();
        var hasHREFLangMissxdefault = new RightPanelData();
        var hasHREFLangmiss = new RightPanelData();
        var hasHREFLangoutsidehead = new RightPanelData();
        int HREFLangAll = 0;
        int HREFLangCintainHref = 0;
        int HREFLangNon200 = 0;
        int HREFLangMissReturnLink = 0;
        int HREFLangMultiple = 0;
        int HREFLangMissSelfReferenceLink = 0;
        int HREFLangNotusingcanon = 0;
        int HREFLangMissxdefault = 0;
        int HREFLangmiss = 0;
        int HREFLangoutsidehead = 0;

        // AMP rows are counted in the PageInfos loop. Apart from AMPAll, which reads Page.IsAmp,
        // the rows key off whether the page has an AmpLink.
        var hasAMPAll = new RightPanelData();
        var hasAMPNon200Response = new RightPanelData();
        var hasAMPMissingNonAMPReturnLink = new RightPanelData();
        var hasAMPMissingCanonicaltoNonAMP = new RightPanelData();
        var hasAMPNonIndexableCanonical = new RightPanelData();
        var hasAMPNonIndexable = new RightPanelData();
        var hasAMPIndexable = new RightPanelData();
        var hasAMPMissingHtmlAmpTag = new RightPanelData();
        var hasAMPMissingDoctypeHTMLTag = new RightPanelData();
        var hasAMPMissingHeadTag = new RightPanelData();
        var hasAMPMissingBodyTag = new RightPanelData();
        var hasAMPMissingCanonical = new RightPanelData();
        var hasAMPMissingMetaCharsetTag = new RightPanelData();
        var hasAMPMissingMetaViewportTag = new RightPanelData();
        var hasAMPMissingAmpScript = new RightPanelData();
        var hasAMPMissingAmpBoilerplate = new RightPanelData();
        int AMPAll = 0;
        int AMPNon200Response = 0;
        int AMPMissingNonAMPReturnLink = 0;
        int AMPMissingCanonicaltoNonAMP = 0;
        int AMPNonIndexableCanonical = 0;
        int AMPNonIndexable = 0;
        int AMPIndexable = 0;
        int AMPMissingHtmlAmpTag = 0;
        int AMPMissingDoctypeHTMLTag = 0;
        int AMPMissingHeadTag = 0;
        int AMPMissingBodyTag = 0;
        int AMPMissingCanonical = 0;
        int AMPMissingMetaCharsetTag = 0;
        int AMPMissingMetaViewportTag = 0;
        int AMPMissingAmpScript = 0;
        int AMPMissingAmpBoilerplate = 0;
        
        // JavaScript rows count links whose Resource is Javascript, whatever their Type.
        var hasJavaScriptAll = new RightPanelData();
        var hascontainsJavaScriptlinks = new RightPanelData();
        var hascontainsJavaScriptContent = new RightPanelData();
        var hasJSNoIndexOnly = new RightPanelData();
        var hasJSNoFollowOnly = new RightPanelData();
        int JavaScriptAll = 0;
        int containsJavaScriptlinks = 0;
        int containsJavaScriptContent = 0;
        int JSNoIndexOnly = 0;
        int JSNoFollowOnly = 0;
        
        // The four robots-token rows (no-archive, no-snippet, max image preview and max video
        // preview) take their counts from variables declared after the duplicate-title block. Each
        // of those counts is backed by a HashSet of link ids.
        var hasDirectiveAll = new RightPanelData();
        var hasDirectiveIndex = new RightPanelData();
        var hasDirectiveNoIndex = new RightPanelData();
        var hasDirectiveFollow = new RightPanelData();
        var hasDirectiveNoFollow = new RightPanelData();
        var hasDirectiveNoArchive = new RightPanelData();
        var hasDirectiveNoSnippet = new RightPanelData();
        var hasDirectiveMaxImagePreview = new RightPanelData();
        var hasDirectiveMaxVideoPreview = new RightPanelData();
        
        // Index and no-index are opposite tests on the same internal links, so DirectiveIndex plus
        // DirectiveNotIndex always equals DirectiveAll. The follow pair works the same way.
        int DirectiveAll = 0;
        int DirectiveIndex = 0;
        int DirectiveNotIndex = 0;
        int DirectiveFollow = 0;
        int DirectiveNotFollow = 0;

        // Any exception from the two queries below is written to the console and
        // PageTitleDuplicate stays 0. The assignment only happens once the whole expression has
        // finished.
        try
        {

            // Flattens PageTitlesList into (title text, outer key) pairs, groups them by title
            // text and keeps groups with more than one pair. The result maps a shared title to the
            // keys carrying it. For example, "Home" under keys 3 and 7 plus "About" under 5 yields
            // {"Home": [3, 7]}. A key whose own inner collection holds the same text twice also
            // forms a group, listing that key twice.
            Dictionary<string, List<int>> duplicateTitles = PageTitlesList
                .SelectMany(kvp => kvp.Value.Select(innerKvp => (innerKvp.Value, kvp.Key)))
                .GroupBy(tuple => tuple.Item1)
                .Where(group => group.Count() > 1)
                .ToDictionary(group => group.Key, group => group.Select(tuple => tuple.Key).ToList());

            // Counts the internal entries of Controller.Spider.PageInfos whose link Id appears in
            // any duplicate list; with the map above, pages 3 and 7 give 2. If Spider or PageInfos
            // is null, the null-conditional chain yields null and the count falls back to 0. Each
            // page is counted once even if its id sits in several lists, since the filter only
            // asks whether any list contains it.
            PageTitleDuplicate = Controller.Spider?.PageInfos?.Where(link => link.Key?.Type == Type.Internal)
                .Where(link => duplicateTitles.Any(kvp => kvp.Value.Contains(link.Key.Id)))
                .ToDictionary(x => x.Key, x => x.Value)?.Count ?? 0;
        }
        catch (Exception ex)
        {
            // Only the message is written and no row is marked as failed, so a failure shows as a
            // duplicate count of zero.
            Console.WriteLine("An error occurred: " + ex.Message);
        }

        // These counters are filled inside the PageInfos loop and declared here rather than beside
        // their row objects above. The four HashSets record the link ids already counted for each
        // robots token, so a link shared by several pages is counted once per token.
        int MetaDescOver985chars = 0;
        int ContentExactDuplicatesData = 0;
        int ContentLowData = 0;
        int ContentSoft404Data = 0;
        int ContentReadabilityDifficultData = 0;
        int ContentReadabilityverydifficultData = 0;
        int ContentLoremIpsumplaceholderData = 0;
        int NoArchiveMetaDirectivedata = 0;
        int NoSnippetMetaDirectiveData = 0;
        int MaximagePreviewMetaData = 0;
        int MaxvideoPreviewMetaData = 0;
        var NoArchiveIds = new HashSet<int>();
        var NoSnippetIds = new HashSet<int>();
        var MaxImagePreviewIds = new HashSet<int>();
        var MaxVideoPreviewIds = new HashSet<int>();

        // First pass: one visit per link in Links. Every row is an independent if, so one link can
        // add to many rows at once. For example, a 404 internal HTML link raises internalAll,
        // internalHTML, SecurityAll, the combined and internal-only 4xx rows, DirectiveAll and
        // HREFLangAll, among others.
        foreach (var link in Links)
        {
            // The lock is taken per element inside the foreach, not around the enumeration. Code
            // elsewhere that locks the same locker object can therefore run between two links. The
            // counters themselves are locals and need no locking.
            lock (locker)
            {
                // Only Type.Internal entries count as internal. Every internal row below repeats this
                // test, so the internal breakdown never includes external links.
                if (link.Type == Type.Internal)
                {
                    internalAll++;
                }
                if (link.Type == Type.Internal)
                {
                    // The kind test calls ToString on both link.Resource and the Resource member.
                    // The outer IsNullOrEmpty check only admits links whose Resource has a
                    // non-empty string form.
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Html.ToString()))
                        {
                            internalHTML++;
                        }
                    }
                }
                if (link.Type == Type.Internal)
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Javascript.ToString()))
                        {
                            internalJavascript++;
                        }
                    }
                }
                if (link.Type == Type.Internal)
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Stylesheet.ToString()))
                        {
                            internalCSS++;
                        }
                    }
                }
                if (link.Type == Type.Internal)
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Image.ToString()))
                        {
                            internalImage++;
                        }
                    }
                }
                if (link.Type == Type.Internal)
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Pdf.ToString()))
                        {
                            internalPDF++;
                        }
                    }
                }
                if (link.Type == Type.Internal)
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Doc.ToString()))
                        {
                            internalDoc++;
                        }
                    }
                }
                // internalOther compares Resource with != against the six kinds counted above, not
                // through string forms. Any other Resource value on an internal link lands here.
                if (link.Type == Type.Internal && link.Resource != Resource.Html && link.Resource != Resource.Javascript && link.Resource != Resource.Stylesheet
                    && link.Resource != Resource.Image && link.Resource != Resource.Pdf && link.Resource != Resource.Doc)
                {
                    internalOther++;
                }
                // External rows compare Type by its string form rather than with ==. Both the
                // external and the internal tests are evaluated for every link.
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    externalAll++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Html.ToString()))
                        {
                            externalHTML++;
                        }
                    }
                }
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Javascript.ToString()))
                        {
                            externalJavascript++;
                        }
                    }
                }
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Stylesheet.ToString()))
                        {
                            externalCSS++;
                        }
                    }
                }
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Image.ToString()))
                        {
                            externalImage++;
                        }
                    }
                }
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Pdf.ToString()))
                        {
                            externalPDF++;
                        }
                    }
                }
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals(Resource.Doc.ToString()))
                        {
                            externalDoc++;
                        }
                    }
                }
                // Unlike internalOther, this row does not exclude the six kinds. It counts an
                // external link only when Resource's string form equals the exact, case-sensitive
                // text "other".
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    if (!string.IsNullOrEmpty(link.Resource.ToString()))
                    {
                        if (link.Resource.ToString().Equals("other"))
                        {
                            externalOther++;
                        }
                    }
                }
                // SecurityAll is the count of internal links, the base for the protocol rows
                // below.
                if (link.Type == Type.Internal)
                {
                    SecurityAll++;
                }

                if (link.Type == Type.Internal && !string.IsNullOrEmpty(link.Url.ToString()) && link.Protocol.ToString().Equals("http://"))
                {
                    SecurityHttp++;
                }

                if (link.Type == Type.Internal && !string.IsNullOrEmpty(link.Url.ToString()) && link.Protocol.ToString().Equals("https://"))
                {
                    SecurityHttps++;
                }

                // The form-url-insecure row counts every internal link whose IsSecure flag is
                // false.
                if (link.Type == Type.Internal && !link.IsSecure)
                {
                    SecurityFormUrlInsecure++;
                }

                // UnSafeCrossOriginLinks is a flag already set on the link; this step only tallies
                // it for internal links.
                if (link.Type == Type.Internal && link.UnSafeCrossOriginLinks)
                {
                    SecurityUnsafeCrossOriginLinks++;
                }

                // The combined group accepts Internal and External links. A link with any other
                // Type value is left out of all nine combined rows.
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    ResponseCodeInternalExternalAll++;
                }

                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    if (link.BlockedByRobots)
                    {
                        ResponseCodeInternalExternalBlockedByRobotstxt++;
                    }
                }
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    // Status 444 is the no-response row. Because 444 also lies in 400 to 499, the
                    // same link also counts in the 4xx row below, so the no-response and
                    // client-error rows overlap.
                    if (link.StatusCode == 444)
                    {
                        ResponseCodeInternalExternalNoResponse++;
                    }
                }

                // Success matches exactly 200. Other 2xx codes such as 204 count only in the All
                // row among the status rows.
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    if (link.StatusCode == 200)
                    {
                        ResponseCodeInternalExternalSuccess++;
                    }
                }
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    // Ranges are half-open: 300 through 399 is redirection and 400 through 499 is
                    // client error. StatusCode is widened with Convert.ToInt64 before comparing.
                    if (Convert.ToInt64(link.StatusCode) >= 300 && Convert.ToInt64(link.StatusCode) < 400)
                    {
                        ResponseCodeInternalExternalRedirection3xx++;
                    }
                }
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    if (Convert.ToInt64(link.StatusCode) >= 400 && Convert.ToInt64(link.StatusCode) < 500)
                    {
                        ResponseCodeInternalExternalClientError4xx++;
                    }
                }
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    // The server-error row has no upper bound, so any code of 500 or above counts,
                    // for example 503 or 599.
                    if (Convert.ToInt64(link.StatusCode) >= 500)
                    {
                        ResponseCodeInternalExternalServerError5xx++;
                    }
                }
                // JavaScript and meta-refresh redirection are link flags tested independently of
                // StatusCode, so a 200 link can also count as a redirection here.
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    if (link.RedirectionJavaScript)
                    {
                        ResponseCodeInternalExternalRedirectionjavascript++;
                    }
                }
                if (link.Type == Type.Internal || link.Type == Type.External)
                {
                    if (link.RedirectionMetaRefresh)
                    {
                        ResponseCodeInternalExternalRedirectionmetarefresh++;
                    }

                }
                // The internal-only group uses the same rules as the combined group, restricted to
                // Type.Internal. Changing a threshold in one group should be matched in the other two,
                // or the three panels stop agreeing.
                if (link.Type == Type.Internal)
                {
                    ResponseCodeInternalAll++;
                }

                // Each internal-only test puts the Type check and the condition in one expression.
                // The outcome per link matches the nested form used in the combined group.
                if (link.Type == Type.Internal && link.BlockedByRobots)
                {
                    ResponseCodeInternalBlockedByRobotstxt++;
                }
                if (link.Type == Type.Internal && (link.StatusCode == 444))
                {
                    ResponseCodeInternalNoResponse++;
                }

                if (link.Type == Type.Internal && (link.StatusCode == 200))
                {
                    ResponseCodeInternalSuccess++;
                }
                // These use the same half-open 3xx and 4xx ranges and open-ended 5xx test as the
                // combined group. A 444 internal link again counts as both no-response and 4xx.
                if (link.Type == Type.Internal && Convert.ToInt64(link.StatusCode) >= 300 && Convert.ToInt64(link.StatusCode) < 400)
                {
                    ResponseCodeInternalRedirection3xx++;
                }
                if (link.Type == Type.Internal && Convert.ToInt64(link.StatusCode) >= 400 && Convert.ToInt64(link.StatusCode) < 500)
                {
                    ResponseCodeInternalClientError4xx++;
                }
                if (link.Type == Type.Internal && Convert.ToInt64(link.StatusCode) >= 500)
                {
                    ResponseCodeInternalServerError5xx++;
                }
                if (link.Type == Type.Internal && link.RedirectionJavaScript)
                {
                    ResponseCodeInternalRedirectionjavascript++;
                }
                if (link.Type == Type.Internal && link.RedirectionMetaRefresh)
                {
                    ResponseCodeInternalRedirectionmetarefresh++;

                }

                // The external-only group mirrors the internal-only group for Type.External links.
                if (link.Type.ToString().Equals(Type.External.ToString()))
                {
                    ResponseCodeExternalAll++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()) && link.BlockedByRobots)
                {
                    ResponseCodeExternalBlockedByRobotstxt++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()) && (link.StatusCode == 444))
                {
                    ResponseCodeExternalNoResponse++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()) && (link.StatusCode == 200))
                {
                    ResponseCodeExternalSuccess++;
                }
                // External status rows use the same bounds: 300 to 399, 400 to 499, and 500 or
                // above.
                if (link.Type.ToString().Equals(Type.External.ToString()) && Convert.ToInt64(link.StatusCode) >= 300 && Convert.ToInt64(link.StatusCode) < 400)
                {
                    ResponseCodeExternalRedirection3xx++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()) && Convert.ToInt64(link.StatusCode) >= 400 && Convert.ToInt64(link.StatusCode) < 500)
                {
                    ResponseCodeExternalClientError4xx++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()) && Convert.ToInt64(link.StatusCode) >= 500)
                {
                    ResponseCodeExternalServerError5xx++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()) && link.RedirectionJavaScript)
                {
                    ResponseCodeExternalRedirectionjavascript++;
                }
                if (link.Type.ToString().Equals(Type.External.ToString()) && link.RedirectionMetaRefresh)
                {
                    ResponseCodeExternalRedirectionmetarefresh++;
                }

                // The URL group only counts links whose Url contains the crawled site's domain
                // (StartUrl.Domain). The match is an ordinal, case-sensitive substring
                // test. A null Url would throw here, because Contains is called on it directly.
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain))
                {
                    URLAll++;

                }
                // Every URL trait row repeats the domain test, so a flagged link outside the start
                // domain counts in none of them.
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain) && link.HasNonAscii)
                {
                    URLNonascii++;
                }
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain) && link.HasUnderscore)
                {
                    URLUnderscores++;
                }
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain) && link.HasUppercase)
                {
                    URLUppercase++;
                }
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain) && link.HasDoubleSlash)
                {
                    URLSlashes++;
                }
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain) && link.HasSpace)
                {
                    URLSpace++;
                }
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain) && link.HasParameters)
                {
                    URLParameters++;
                }
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain) && link.RepetitivePath)
                {
                    URLrepetitivePath++;
                }
                if (link.Url.Contains(Controller.Spider.StartUrl.Domain))
                {
                    // The length row counts Urls of 116 characters or more; a Url of exactly 115
                    // characters does not count.
                    if (link.Url?.Length > 115)
                    {
                        URLOver115characters++;
                    }
                }
                // PaginationAll and PaginationContains test the same flag, so the two rows always
                // show the same number.
                if (link.Pagination)
                {
                    PaginationAll++;
                }
                if (link.Pagination)
                {
                    PaginationContains++;
                }
                // Each remaining pagination row counts its own flag without requiring
                // link.Pagination.
                if (link.IsFirstPage)
                {
                    PaginationIsFirstPage++;
                }
                if (link.IsPaginatedPage)
                {
                    PaginationIsPaginated++;

                }
                if (link.IsPgURLNotInAnchor)
                {
                    PaginationURLNotInAnchotTag++;
                }
                if (link.IsNon200)
                {
                    PaginationNon200PaginationURL++;

                }
                if (link.UnlinkedPagination)
                {
                    PaginationUnlinkedPaginationURL++;
                }
                if (link.NonIndexablePagination)
                {
                    PaginationNonIndexable++;

                }
                // The JavaScript total counts every link whose Resource is Javascript, internal or
                // external alike.
                if (link.Resource == Resource.Javascript)
                {
                    JavaScriptAll++;
                }
                // Each JavaScript sub-row adds one condition to the Javascript resource test: a
                // non-empty JavaScript string, the IsJavaScriptContent flag, or the NoIndex or
                // NoFollow flag.
                if (!string.IsNullOrEmpty(link.JavaScript) && link.Resource == Resource.Javascript)
                {
                    containsJavaScriptlinks++;
                }
                if (link.IsJavaScriptContent && link.Resource == Resource.Javascript)
                {
                    containsJavaScriptContent++;
                }
                if (link.NoIndex && link.Resource == Resource.Javascript)
                {
                    JSNoIndexOnly++;
                }
                if (link.NoFollow && link.Resource == Resource.Javascript)
                {
                    JSNoFollowOnly++;

                }
                // The directive rows reuse the NoIndex and NoFollow link flags, restricted to
                // internal links. The same flags also feed the JavaScript no-index and no-follow
                // rows for Javascript resources of any Type.
                if (link.Type == Type.Internal)
                {
                    DirectiveAll++;
                }
                if (link.Type == Type.Internal && !link.NoIndex)
                {
                    DirectiveIndex++;
                }
                if (link.Type == Type.Internal && link.NoIndex)
                {
                    DirectiveNotIndex++;
                }
                if (link.Type == Type.Internal && !link.NoFollow)
                {
                    DirectiveFollow++;
                }
                if (link.Type == Type.Internal && link.NoFollow)
                {
                    DirectiveNotFollow++;
                }

                // HREFLangAll rises for every link with no Type test, so it equals the number of
                // links in Links.
                HREFLangAll++;

                // HREFLangCintainHref and HREFLangmiss test opposite sides of
                // IsNullOrEmpty(HrefUrls), so together they always add up to HREFLangAll.
                if (!string.IsNullOrEmpty(link.HrefUrls))
                {
                    HREFLangCintainHref++;
                }
                // Counts links that carry hreflang data but whose StatusCode is anything other
                // than 200, including redirects and 444.
                if (!string.IsNullOrEmpty(link.HrefUrls) && link.StatusCode != 200)
                {
                    HREFLangNon200++;
                }
                if (!string.IsNullOrEmpty(link.HrefUrls) && link.StatusCode != 200)
                {
                    HREFLangMissReturnLink++;
                }
                // Each remaining hreflang issue row needs non-empty HrefUrls plus one link flag:
                // MissingSelfReferencing, MultipleEntries, NotCanonical, MissingXDefault or
                // HrefOutsideHead.
                if (!string.IsNullOrEmpty(link.HrefUrls) && link.MissingSelfReferencing)
                {
                    HREFLangMissSelfReferenceLink++;
                }
                if (!string.IsNullOrEmpty(link.HrefUrls) && link.MultipleEntries)
                {
                    HREFLangMultiple++;
                }
                if (!string.IsNullOrEmpty(link.HrefUrls) && link.NotCanonical)
                {
                    HREFLangNotusingcanon++;
                }
                if (!string.IsNullOrEmpty(link.HrefUrls) && link.MissingXDefault)
                {
                    HREFLangMissxdefault++;
                }
                if (string.IsNullOrEmpty(link.HrefUrls))
                {
                    HREFLangmiss++;
                }
                if (!string.IsNullOrEmpty(link.HrefUrls) && link.HrefOutsideHead)
                {
                    HREFLangoutsidehead++;
                }
            }
        }

        // Second pass: page-level security flags. A page adds to a row once for every link in
        // Controller.Spider.Links whose Id equals page.LinkId, so a page with no matching link
        // adds nothing. No Type test is applied here.
        foreach (var page in Pages)
        {
            lock (locker)
            {
                // The match scans all link values for each page, so the work grows with the number
                // of pages times the number of links.
                foreach (var link in Controller.Spider.Links.Values.Where(link => link.Id == page.LinkId))
                {
                    if (page.MixedContent)
                    {
                        SecurityMixedContent += 1;
                    }

                    // Both counts become yes-or-no per page. A page with 5 protocol-relative
                    // links, or with 3 forms on http, adds 1, not 5 or 3.
                    if (page.ProtocolRelativeLinksCount > 0)
                    {
                        SecurityProtocolRelativeResourceLinks++;
                    }
                    if (page.FormHttpCount > 0)
                    {
                        SecurityFormOnHttpUrl++;
                    }

                }
            }
        }

        // Third pass: one PageInfos entry per page, carrying its Headers, Link, Page and Links.
        // Most rows here require keyValuePair.Link.Type to be Internal. Several canonical, AMP,
        // title and description rows do not, as noted where they are counted.
        foreach (var keyValuePair in PageInfos)
        {
            lock (locker)
            {
                // A header counts as present only when some entry's Header equals the name
                // exactly, using ordinal, case-sensitive comparison. A page whose header is
                // written in lower case, such as "strict-transport-security", is still counted as
                // missing. An empty Headers collection makes All return true, so such a page
                // counts as missing all four headers.
                if (keyValuePair.Headers.All(header => !header.Header.Equals("Strict-Transport-Security")) && keyValuePair.Link.Type == Type.Internal)
                {
                    SecurityMissingHSTSHeader += 1;
                }
                if (keyValuePair.Headers.All(header => !header.Header.Equals("Content-Security-Policy")) && keyValuePair.Link.Type == Type.Internal)
                {
                    SecurityMissingContentSecurityPolicyHeader += 1;
                }
                if (keyValuePair.Headers.All(header => !header.Header.Equals("X-Content-Type-Options")) && keyValuePair.Link.Type == Type.Internal)
                {
                    SecurityMissingXContentTypeOptionsHeader += 1;
                }
                if (keyValuePair.Headers.All(header => !header.Header.Equals("X-Frame-Options")) && keyValuePair.Link.Type == Type.Internal)
                {
                    SecurityMissingXFrameOptionsHeader += 1;
                }

                // PageTitleAll is the number of internal pages and the base for the title rows.
                if (keyValuePair.Link.Type == Type.Internal)
                {
                    PageTitleAll++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.MultipleTitle)
                {
                    PageTitleMultiple++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.TitleOutsideHead)
                {
                    PageTitleOutsideHead++;
                }
                if (keyValuePair.Link.Type == Type.Internal)
                {
                    // A null or empty title string counts as missing.
                    if (string.IsNullOrEmpty(keyValuePair?.Page?.Title))
                    {
                        PageTitleMissing++;
                    }
                }


                // The title string is passed to Globals.DeserializeToDictionary, and the first
                // entry's value is taken as the title text. An empty dictionary gives a default
                // pair whose Value is null, which the IsNullOrEmpty checks below then skip.
                if (!string.IsNullOrEmpty(keyValuePair.Page.Title))
                {
                    Dictionary<string, string> dictionary = Globals.DeserializeToDictionary(keyValuePair?.Page?.Title);
                    string firstValue = dictionary.FirstOrDefault().Value;
                    // Length limits are inclusive: a title of exactly 60 characters counts as over
                    // 60, and one of exactly 30 counts as below 30.
                    if (!string.IsNullOrEmpty(firstValue) && firstValue.Length >= 60 && keyValuePair.Link.Type == Type.Internal)
                    {
                        PageTitleOver60characters++;
                    }
                    if (!string.IsNullOrEmpty(firstValue) && firstValue.Length <= 30 && keyValuePair.Link.Type == Type.Internal)
                    {
                        PageTitleBelow30characters++;
                    }
                    // Pixel width is estimated at 10 pixels per character, so only titles under 20
                    // characters count. A 19-character title gives 190 and counts; a 20-character
                    // one gives 200 and does not. Such short titles also count in the below-30
                    // row.
                    if (!string.IsNullOrEmpty(firstValue) && firstValue.Length * 10 < 200 && keyValuePair.Link.Type == Type.Internal)
                    {
                        PageTitleBelow200pixels++;


                    }
                    // Compares the page's first title with this page's H1 texts, as the Titles
                    // view's filter does.
                    if (!string.IsNullOrEmpty(firstValue) && MainArea.SectionData.H1s(keyValuePair.Page.Heading).Contains(firstValue))
                    {
                        PageTitleSameAsH1++;
                    }

                }
                // Meta description rows follow the title pattern: MetaDescAll counts internal
                // pages, and the multiple and outside-head rows read page flags.
                if (keyValuePair.Link.Type == Type.Internal)
                {
                    MetaDescAll++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.MultipleMeta)
                {
                    MetaDescMultiple++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.MetaOutsideHead)
                {
                    MetaDescOutsideHead++;
                }
                if (!string.IsNullOrEmpty(keyValuePair.Page.MetaDescription))
                {
                    // As with titles, the description string goes through
                    // Globals.DeserializeToDictionary, and only the first entry's value is
                    // measured.
                    Dictionary<string, string> dictionary = Globals.DeserializeToDictionary(keyValuePair.Page.MetaDescription);
                    string firstValue = dictionary.FirstOrDefault().Value;

                    // These limits are inclusive too: exactly 155 characters counts as over 155,
                    // and exactly 70 counts as below 70.
                    if (keyValuePair.Link.Type == Type.Internal && !string.IsNullOrEmpty(firstValue) && firstValue.Length >= 155)
                    {
                        MetaDescOver155characters++;
                    }
                    if (keyValuePair.Link.Type == Type.Internal && !string.IsNullOrEmpty(firstValue) && firstValue.Length <= 70)
                    {
                        MetaDescBelow70characters++;
                    }
                    // Width uses the same estimate of 10 pixels per character. A 99-character
                    // description (990) counts; a 98-character one (980) does not.
                    if (keyValuePair.Link.Type == Type.Internal && !string.IsNullOrEmpty(firstValue) && firstValue.Length * 10 > 985)
                    {
                        MetaDescOver985chars++;

                    }

                }
                else
                {
                    // The missing row is the else of the non-empty test above and has no Type
                    // condition. A PageInfos entry of any Type with an empty description adds to
                    // it.
                    MetaDescMissing++;
                }

                if (keyValuePair.Link.Type == Type.Internal)
                {
                    MetaKeyAll++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.MultipleMetaKey)
                {
                    MetaKeyMultiple++;
                }
                // A null or empty MetaKeywords string on an internal page counts as missing.
                if (keyValuePair.Link.Type == Type.Internal && string.IsNullOrEmpty(keyValuePair.Page.MetaKeywords))
                {
                    MetaKeyMissing++;
                }
                // The H1 rows read the page's h1 entries of Heading, as the Headings view does:
                // every internal page counts in HeadingAll, one with no H1 text as missing.
                if (keyValuePair.Link.Type == Type.Internal)
                {
                    // Only the first H1 is measured for length and presence. h1s.Count alone
                    // decides the multiple row.
                    List<string> h1s = MainArea.SectionData.H1s(keyValuePair.Page.Heading);
                    string firstValue = h1s.FirstOrDefault();

                    HeadingAll++;
                    if (string.IsNullOrEmpty(firstValue))
                    {
                        HeadingMissing++;
                    }
                    // The over-70 limit is inclusive: a first H1 of exactly 70 characters counts.
                    if (!string.IsNullOrEmpty(firstValue) && firstValue.Length >= 70)
                    {
                        HeadingOver70characters++;

                    }
                    if (h1s.Count > 1)
                    {
                        HeadingMultiple++;
                    }
                }

                // The content total counts internal pages only. Each content row below also
                // requires Type.Internal, except the exact-duplicate row.
                if (keyValuePair.Link.Type == Type.Internal)
                {
                    ContentAll++;
                }
                // This query runs once per PageInfos entry and overwrites
                // ContentExactDuplicatesData each time, so the last run's value is the one shown.
                // It groups all Spider.PageInfos by page Hash, keeps groups of two or more, drops
                // entries whose Hash is null, and counts the rest. For example, hashes A, A, B,
                // null, null give 2. No Type test applies, and a null Spider or PageInfos gives 0.
                try
                {
                    ContentExactDuplicatesData = Controller.Spider?.PageInfos?.GroupBy(x => x.Value?.Page?.Hash)
                        .Where(group => group.Count() > 1)
                        .SelectMany(group => group)
                        .Where(x => x.Value?.Page?.Hash != null)
                        .ToDictionary(x => x.Key, x => x.Value).Count ?? 0;
                }
                catch (Exception ex)
                {
                    // Log the exception for debugging
                    Console.WriteLine("An error occurred: " + ex.Message);

                    // If the query throws, the current page is counted when it is internal and its
                    // ExactDuplicates is above 0. The count is added to whatever value the
                    // variable already held.
                    if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.ExactDuplicates > 0)
                    {
                        ContentExactDuplicatesData++;
                    }
                }

                // A page is low-content below 200 words; exactly 200 words does not count.
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.PageWordCount < 200)
                {
                    ContentLowData++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.IsSoft404)
                {
                    ContentSoft404Data++;
                }
                // Readability bands are half-open on the Flesch score: above 30 up to 60 is
                // difficult, and above 0 up to 30 is very difficult. A score of 60 is difficult
                // and 30 is very difficult. A score of 0, a negative score or anything above 60
                // counts in neither.
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.FleschReadingEaseScore <= 60.0 && keyValuePair.Page.FleschReadingEaseScore > 30.0)
                {
                    ContentReadabilityDifficultData++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.FleschReadingEaseScore <= 30.0 && keyValuePair.Page.FleschReadingEaseScore > 0.0)
                {
                    ContentReadabilityverydifficultData++;
                }
                if (keyValuePair.Link.Type == Type.Internal && keyValuePair.Page.LoremIpsum)
                {
                    ContentLoremIpsumplaceholderData++;
                }

                // Only CanonicalsAll checks Type. The other canonical rows count every PageInfos
                // entry whose flag is set.
                if (keyValuePair.Link.Type == Type.Internal)
                {
                    CanonicalsAll++;
                }
                if (keyValuePair.Page.Canonical)
                {
                    CanonicalsContains++;
                }
                if (keyValuePair.Page.SelfReferencingCanonical)
                {
                    CanonicalsSelfReferencing++;
                }
                if (keyValuePair.Page.Canonicalized)
                {
                    CanonicalsCanonicalised++;
                }
                // An empty or null CanonicalLink counts as missing, independently of the Canonical
                // flag used in the contains row.
                if (string.IsNullOrEmpty(keyValuePair.Page.CanonicalLink))
                {
                    CanonicalsMissing++;
                }
                if (keyValuePair.Page.MultipleCanonicals)
                {
                    CanonicalsMultiple++;
                }
                if (keyValuePair.Page.MultipleConflictingCanonicals)
                {
                    CanonicalsMultipleConflicting++;
                }
                // The non-index canonical row is fed by the page's RelativeCanonical flag.
                if (keyValuePair.Page.RelativeCanonical)
                {
                    CanonicalsNonIndexCanonical++;
                }
                // AMPAll reads Page.IsAmp. Every other AMP row selects pages by a non-empty
                // AmpLink or, in the two missing-link rows, by an empty one.
                if (keyValuePair?.Page?.IsAmp == true)
                {
                    AMPAll++;
                }
                // The non-200 row compares Page.StatusCode with HttpStatusCode.OK. This is the
                // page's own status, not the link StatusCode used in the Links loop.
                if (!string.IsNullOrEmpty(keyValuePair?.Page?.AmpLink) && keyValuePair.Page.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    AMPNon200Response++;
                }
                // Every page without an AmpLink counts in the missing-return-link row. Pages that
                // also lack a CanonicalLink count in the next row as well.
                if (string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingNonAMPReturnLink++;
                }
                if (string.IsNullOrEmpty(keyValuePair.Page.AmpLink) && string.IsNullOrEmpty(keyValuePair.Page.CanonicalLink))
                {
                    AMPMissingCanonicaltoNonAMP++;
                }
                // The non-indexable canonical row needs a non-indexable link plus both an AmpLink
                // and a CanonicalLink on the page.
                if (!keyValuePair.Link.Indexable && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink) && !string.IsNullOrEmpty(keyValuePair.Page.CanonicalLink))
                {
                    AMPNonIndexableCanonical++;
                }
                // For pages with an AmpLink, the non-indexable and indexable rows split them by
                // Link.Indexable, so their sum equals the number of such pages.
                if (!keyValuePair.Link.Indexable && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPNonIndexable++;
                }
                if (keyValuePair.Link.Indexable && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPIndexable++;
                }

                // Each missing-tag row pairs one page value (an empty string or a false flag) with
                // a non-empty AmpLink. Pages without an AmpLink never count in these rows.
                if (string.IsNullOrEmpty(keyValuePair.Page.AmpHtml) && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingHtmlAmpTag++;


                }
                if (string.IsNullOrEmpty(keyValuePair.Page.DocTypeHtml) && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingDoctypeHTMLTag++;


                }

                if (!keyValuePair.Page.HeadTag && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingHeadTag++;
                }
                if (!keyValuePair.Page.BodyTag && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingBodyTag++;
                }
                if (!keyValuePair.Page.Canonical && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingCanonical++;
                }

                if (!keyValuePair.Page.MetaCharset && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingMetaCharsetTag++;
                }
                if (!keyValuePair.Page.MetaViewPort && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingMetaViewportTag++;


                }

                if (!keyValuePair.Page.AMPScript && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingAmpScript++;
                }
                if (!keyValuePair.Page.AMPBoilerplate && !string.IsNullOrEmpty(keyValuePair.Page.AmpLink))
                {
                    AMPMissingAmpBoilerplate++;
                }
                // Robots tokens are only read from internal pages whose MetaRobots is non-empty.
                // The string is lowercased first, so "NOARCHIVE" matches as well.
                if (keyValuePair.Link.Type == Type.Internal && !string.IsNullOrEmpty(keyValuePair.Page.MetaRobots))
                {
                    string robotsString = keyValuePair.Page.MetaRobots.ToLower();
                    // Collapses the page's Links to one link per Id, keeping the first link of
                    // each group.
                    IEnumerable<TarantulaDb.LinkManager.Link> distinctLinks = keyValuePair.Links.GroupBy(kvp => kvp.Id).Select(group => group.First());
                    foreach (var link in distinctLinks)
                    {
                        // These rows count link ids, not pages. When a token is found on the page,
                        // each of the page's distinct links is added the first time its id is seen
                        // for that token. A page "noarchive, nosnippet" with links 1, 2, 2 adds 2
                        // to both rows. A later page "noarchive" with links 2 and 3 then adds only
                        // 1, for id 3. Matching is by substring, so "max-image-preview:large"
                        // counts in the image row.
                        if (robotsString.Contains("noarchive") && NoArchiveIds.Add(link.Id))
                        {
                            NoArchiveMetaDirectivedata++;
                        }

                        if (robotsString.Contains("nosnippet") && NoSnippetIds.Add(link.Id))
                        {
                            NoSnippetMetaDirectiveData++;
                        }

                        if (robotsString.Contains("max-image-preview") && MaxImagePreviewIds.Add(link.Id))
                        {
                            MaximagePreviewMetaData++;
                        }

                        if (robotsString.Contains("max-video-preview") && MaxVideoPreviewIds.Add(link.Id))
                        {
                            MaxvideoPreviewMetaData++;
                        }


                    }
                }
            }
        }


        // The lists are replaced, not cleared, so each run starts with empty lists. Any reference
        // held to an old list keeps the old rows.
        Internal = new List<RightPanelData>();
        External = new List<RightPanelData>();
        Security = new List<RightPanelData>();
        InternalExternal = new List<RightPanelData>();
        ResponseCodeInternal = new List<RightPanelData>();
        ResponseCodeExternal = new List<RightPanelData>();
        URL = new List<RightPanelData>();
        PageTitle = new List<RightPanelData>();
        MetaDescription = new List<RightPanelData>();
        MetaKeyword = new List<RightPanelData>();
        Heading = new List<RightPanelData>();
        PageContent = new List<RightPanelData>();
        CanonicalLink = new List<RightPanelData>();
        Pagination = new List<RightPanelData>();
        HrefLang = new List<RightPanelData>();
        AMP = new List<RightPanelData>();
        JavaScripts = new List<RightPanelData>();
        Directive = new List<RightPanelData>();

        #region CollapseTables
        // Rows are added in a fixed order within each group. Each call passes the fresh
        // RightPanelData, the count and the text Term returns for the key; a null result is
        // replaced by an empty string.
        AddInternal(hasInternalAll, internalAll, Term("overviewCS.all") ?? "");
        AddInternal(hasInternalHtml, internalHTML, Term("overviewCS.html") ?? "");
        AddInternal(hasInternalJavascript, internalJavascript, Term("overviewCS.javascript") ?? "");
        AddInternal(hasInternalCss, internalCSS, Term("overviewCS.css") ?? "");
        AddInternal(hasInternalImage, internalImage, Term("overviewCS.image") ?? "");
        AddInternal(hasInternalPdf, internalPDF, Term("overviewCS.pdf") ?? "");
        AddInternal(hasInternalDoc, internalDoc, Term("overviewCS.document") ?? "");
        AddInternal(hasInternalOther, internalOther, Term("overviewCS.other") ?? "");

        // External rows mirror the internal ones, including the "other" row fed by the exact-text
        // "other" test.
        AddExternal(hasExternalAll, externalAll, Term("overviewCS.all") ?? "");
        AddExternal(hasExternalHtml, externalHTML, Term("overviewCS.html") ?? "");
        AddExternal(hasExternalJavascript, externalJavascript, Term("overviewCS.javascript") ?? "");
        AddExternal(hasExternalCss, externalCSS, Term("overviewCS.css") ?? "");
        AddExternal(hasExternalImage, externalImage, Term("overviewCS.image") ?? "");
        AddExternal(hasExternalPdf, externalPDF, Term("overviewCS.pdf") ?? "");
        AddExternal(hasExternalDoc, externalDoc, Term("overviewCS.document") ?? "");
        AddExternal(hasExternalOther, externalOther, Term("overviewCS.other") ?? "");


        // Security rows mix counts from all three passes: mixed content, forms on http and
        // protocol-relative links from the Pages loop, and the four missing-header rows from
        // PageInfos.
        AddSecurity(hasSecurityAll, SecurityAll, Term("overviewCS.all") ?? "");
        AddSecurity(hasSecurityHttp, SecurityHttp, Term("overviewCS.http") ?? "");
        AddSecurity(hasSecurityHttps, SecurityHttps, Term("overviewCS.https") ?? "");
        AddSecurity(hasSecurityMixedContent, SecurityMixedContent, Term("overviewCS.mixed-content") ?? "");
        AddSecurity(hasSecurityFormUrlInsecure, SecurityFormUrlInsecure, Term("overviewCS.form-url-insecure") ?? "");
        AddSecurity(hasSecurityFormOnHttpUrl, SecurityFormOnHttpUrl, Term("overviewCS.form-on-http-url") ?? "");
        AddSecurity(hasSecurityUnsafeCrossOriginLinks, SecurityUnsafeCrossOriginLinks, Term("overviewCS.unsafe-cross-origin-links") ?? "");
        AddSecurity(hasSecurityProtocolRelativeResourceLinks, SecurityProtocolRelativeResourceLinks, Term("overviewCS.protocol-relative-resource-links") ?? "");
        AddSecurity(hasSecurityMissingHSTSHeader, SecurityMissingHSTSHeader, Term("overviewCS.missing-hsts-header") ?? "");
        AddSecurity(hasSecurityMissingContentSecurityPolicyHeader, SecurityMissingContentSecurityPolicyHeader, Term("overviewCS.missing-content-security-policy-header") ?? "");
        AddSecurity(hasSecurityMissingXContentTypeOptionsHeader, SecurityMissingXContentTypeOptionsHeader, Term("overviewCS.missing-x-content-type-options-header") ?? "");
        AddSecurity(hasSecurityMissingXFrameOptionsHeader, SecurityMissingXFrameOptionsHeader, Term("overviewCS.missing-x-frame-options-header") ?? "");

        // The combined response-code rows go to AddResponseCodeInternalExternal, pairing the
        // hasResponseCodeInternal* objects with the ResponseCodeInternalExternal* counts.
        AddResponseCodeInternalExternal(hasResponseCodeInternalAll, ResponseCodeInternalExternalAll, Term("overviewCS.all") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalBlockedByRobotstxt, ResponseCodeInternalExternalBlockedByRobotstxt, Term("overviewCS.blocked-by-robots-txt") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalNoResponse, ResponseCodeInternalExternalNoResponse, Term("overviewCS.no-response") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalSuccess, ResponseCodeInternalExternalSuccess, Term("overviewCS.success") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalRedirection3xx, ResponseCodeInternalExternalRedirection3xx, Term("overviewCS.redirection-3xx") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalClientError4xx, ResponseCodeInternalExternalClientError4xx, Term("overviewCS.client-error-4xx") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalServerError5xx, ResponseCodeInternalExternalServerError5xx, Term("overviewCS.server-error-5xx") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalRedirectionjavascript, ResponseCodeInternalExternalRedirectionjavascript, Term("overviewCS.redirection-javascript") ?? "");
        AddResponseCodeInternalExternal(hasResponseCodeInternalRedirectionmetarefresh, ResponseCodeInternalExternalRedirectionmetarefresh, Term("overviewCS.redirection-meta-refresh") ?? "");

        // Internal-only rows pair the hasResponseCodeInternalOnly* objects with the
        // ResponseCodeInternal* counts.
        AddResponseCodeInternal(hasResponseCodeInternalOnlyAll, ResponseCodeInternalAll, Term("overviewCS.all") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlyBlockedByRobotstxt, ResponseCodeInternalBlockedByRobotstxt, Term("overviewCS.blocked-by-robots-txt") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlyNoResponse, ResponseCodeInternalNoResponse, Term("overviewCS.no-response") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlySuccess, ResponseCodeInternalSuccess, Term("overviewCS.success") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlyRedirection3xx, ResponseCodeInternalRedirection3xx, Term("overviewCS.redirection-3xx") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlyClientError4xx, ResponseCodeInternalClientError4xx, Term("overviewCS.client-error-4xx") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlyServerError5xx, ResponseCodeInternalServerError5xx, Term("overviewCS.server-error-5xx") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlyRedirectionjavascript, ResponseCodeInternalRedirectionjavascript, Term("overviewCS.redirection-javascript") ?? "");
        AddResponseCodeInternal(hasResponseCodeInternalOnlyRedirectionmetarefresh, ResponseCodeInternalRedirectionmetarefresh, Term("overviewCS.redirection-meta-refresh") ?? "");

        AddResponseCodeExternal(hasResponseCodeExternalAll, ResponseCodeExternalAll, Term("overviewCS.all") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalBlockedByRobotstxt, ResponseCodeExternalBlockedByRobotstxt, Term("overviewCS.blocked-by-robots-txt") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalNoResponse, ResponseCodeExternalNoResponse, Term("overviewCS.no-response") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalSuccess, ResponseCodeExternalSuccess, Term("overviewCS.success") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalRedirection3xx, ResponseCodeExternalRedirection3xx, Term("overviewCS.redirection-3xx") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalClientError4xx, ResponseCodeExternalClientError4xx, Term("overviewCS.client-error-4xx") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalServerError5xx, ResponseCodeExternalServerError5xx, Term("overviewCS.server-error-5xx") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalRedirectionjavascript, ResponseCodeExternalRedirectionjavascript, Term("overviewCS.redirection-javascript") ?? "");
        AddResponseCodeExternal(hasResponseCodeExternalRedirectionmetarefresh, ResponseCodeExternalRedirectionmetarefresh, Term("overviewCS.redirection-meta-refresh") ?? "");

        // URL rows only reflect links whose Url contained the start domain when the Links loop
        // ran.
        AddURL(hasURLAll, URLAll, Term("overviewCS.all") ?? "");
        AddURL(hasURLNonascii, URLNonascii, Term("overviewCS.non-ascii") ?? "");
        AddURL(hasURLUnderscores, URLUnderscores, Term("overviewCS.underscores") ?? "");
        AddURL(hasURLUppercase, URLUppercase, Term("overviewCS.uppercase") ?? "");
        AddURL(hasURLSlashes, URLSlashes, Term("overviewCS.slashes") ?? "");
        AddURL(hasURLSpace, URLSpace, Term("overviewCS.space") ?? "");
        AddURL(hasURLParameters, URLParameters, Term("overviewCS.parameters") ?? "");
        AddURL(hasURLrepetitivePath, URLrepetitivePath, Term("overviewCS.repetitive-path") ?? "");
        AddURL(hasURLOver115characters, URLOver115characters, Term("overviewCS.over-115-characters") ?? "");

        AddPageTitle(hasPageTitleAll, PageTitleAll, Term("overviewCS.all") ?? "");
        AddPageTitle(hasPageTitleMissing, PageTitleMissing, Term("overviewCS.title-missing") ?? "");
        // PageTitleDuplicate is the value computed before the loops; it stays 0 if that query
        // threw.
        AddPageTitle(hasPageTitleDuplicate, PageTitleDuplicate, Term("overviewCS.title-duplicate") ?? "");
        AddPageTitle(hasPageTitleOver60characters, PageTitleOver60characters, Term("overviewCS.title-over-60-characters") ?? "");
        AddPageTitle(hasPageTitleBelow30characters, PageTitleBelow30characters, Term("overviewCS.title-below-30-characters") ?? "");
        AddPageTitle(hasPageTitleBelow200pixels, PageTitleBelow200pixels, Term("overviewCS.title-below-200-pixels") ?? "");
        AddPageTitle(hasPageTitleSameAsH1, PageTitleSameAsH1, Term("overviewCS.title-same-as-h1") ?? "");
        AddPageTitle(hasPageTitleMultiple, PageTitleMultiple, Term("overviewCS.title-multiple") ?? "");
        AddPageTitle(hasPageTitleOutsideHead, PageTitleOutsideHead, Term("overviewCS.title-outside-head") ?? "");

        AddMetaDiscrp(hasMetaDescAll, MetaDescAll, Term("overviewCS.all") ?? "");
        AddMetaDiscrp(hasMetaDescMissing, MetaDescMissing, Term("overviewCS.meta-description-missing") ?? "");
        AddMetaDiscrp(hasMetaDescOver155characters, MetaDescOver155characters, Term("overviewCS.meta-description-over-155-characters") ?? "");
        AddMetaDiscrp(hasMetaDescBelow70characters, MetaDescBelow70characters, Term("overviewCS.meta-description-below-70-characters") ?? "");
        // The 985-pixel row takes MetaDescOver985chars, the counter declared after the
        // duplicate-title block.
        AddMetaDiscrp(hasMetaDescOver985pixels, MetaDescOver985chars, Term("overviewCS.meta-description-over-985-pixels") ?? "");
        AddMetaDiscrp(hasMetaDescMultiple, MetaDescMultiple, Term("overviewCS.meta-description-multiple") ?? "");
        AddMetaDiscrp(hasMetaDescOutsideHead, MetaDescOutsideHead, Term("overviewCS.meta-description-outside-head") ?? "");

        AddMetaKey(hasMetaKeyAll, MetaKeyAll, Term("overviewCS.all") ?? "");
        AddMetaKey(hasMetaKeyMissing, MetaKeyMissing, Term("overviewCS.meta-keywords-missing") ?? "");
        AddMetaKey(hasMetaKeyMultiple, MetaKeyMultiple, Term("overviewCS.meta-keywords-multiple") ?? "");

        AddHeadings(hasHeadingAll, HeadingAll, Term("overviewCS.all") ?? "");
        AddHeadings(hasHeadingMissing, HeadingMissing, Term("overviewCS.headings-missing") ?? "");
        AddHeadings(hasHeadingOver70characters, HeadingOver70characters, Term("overviewCS.headings-over-70-characters") ?? "");
        AddHeadings(hasHeadingMultiple, HeadingMultiple, Term("overviewCS.headings-h1-multiple") ?? "");

        // Content issue rows pass the *Data counters. ContentExactDuplicatesData holds the value
        // from the last query run in the PageInfos loop.
        AddContent(hasContentAll, ContentAll, Term("overviewCS.all") ?? "");
        AddContent(hasContentExactDuplicates, ContentExactDuplicatesData, Term("overviewCS.content-exact-duplicates") ?? "");
        AddContent(hasContentLowContentPages, ContentLowData, Term("overviewCS.content-low-content-pages") ?? "");
        AddContent(hasContentSoft404Pages, ContentSoft404Data, Term("overviewCS.content-soft-404-pages") ?? "");
        AddContent(hasContentReadabilityDifficult, ContentReadabilityDifficultData, Term("overviewCS.content-readability-difficult") ?? "");
        AddContent(hasContentReadabilityverydifficult, ContentReadabilityverydifficultData, Term("overviewCS.content-readability-very-difficult") ?? "");
        AddContent(hasContentLoremIpsumplaceholder, ContentLoremIpsumplaceholderData, Term("overviewCS.content-lorem-ipsum-placeholder") ?? "");

        // Apart from the All row, the canonical counts include PageInfos entries of every Type.
        AddCanonicals(hasCanonicalsAll, CanonicalsAll, Term("overviewCS.all") ?? "");
        AddCanonicals(hasCanonicalsContains, CanonicalsContains, Term("overviewCS.canonicals-contains") ?? "");
        AddCanonicals(hasCanonicalsSelfReferencing, CanonicalsSelfReferencing, Term("overviewCS.canonicals-self-referencing") ?? "");
        AddCanonicals(hasCanonicalsCanonicalised, CanonicalsCanonicalised, Term("overviewCS.canonicals-canonicalised") ?? "");
        AddCanonicals(hasCanonicalsMissing, CanonicalsMissing, Term("overviewCS.canonicals-missing") ?? "");
        AddCanonicals(hasCanonicalsMultiple, CanonicalsMultiple, Term("overviewCS.canonicals-multiple") ?? "");
        AddCanonicals(hasCanonicalsMultipleConflicting, CanonicalsMultipleConflicting, Term("overviewCS.canonicals-multiple-conflicting") ?? "");
        AddCanonicals(hasCanonicalsNonIndexCanonical, CanonicalsNonIndexCanonical, Term("overviewCS.canonicals-nonindex-canonical") ?? "");

        // The All and contains-pagination rows receive the same number, since both counters read
        // link.Pagination.
        AddPagination(hasPaginationAll, PaginationAll, Term("overviewCS.all") ?? "");
        AddPagination(hasPaginationContains, PaginationContains, Term("overviewCS.pagination-contains-pagination") ?? "");
        AddPagination(hasPaginationIsFirstPage, PaginationIsFirstPage, Term("overviewCS.pagination-is-first-page") ?? "");
        AddPagination(hasPaginationIsPaginated, PaginationIsPaginated, Term("overviewCS.pagination-is-paginated-2+-pages") ?? "");
        AddPagination(hasPaginationURLNotInAnchotTag, PaginationURLNotInAnchotTag, Term("overviewCS.pagination-url-not-in-anchor-tag") ?? "");
        AddPagination(hasPaginationNon200PaginationURL, PaginationNon200PaginationURL, Term("overviewCS.pagination-non-200-pagination-url") ?? "");
        AddPagination(hasPaginationUnlinkedPaginationURL, PaginationUnlinkedPaginationURL, Term("overviewCS.pagination-unlinked-pagination-url") ?? "");
        AddPagination(hasPaginationNonIndexable, PaginationNonIndexable, Term("overviewCS.pagination-non-indexable") ?? "");

        // The hreflang rows use their own label keys, starting with "overviewCS.href-all" rather
        // than the shared "overviewCS.all" key used by the other groups' total rows.
        AddHREFLang(hasHREFLangAll, HREFLangAll, Term("overviewCS.href-all") ?? "");
        AddHREFLang(hasHREFLangCintainHref, HREFLangCintainHref, Term("overviewCS.herf-cintainhref") ?? "");
        AddHREFLang(hasHREFLangNon200, HREFLangNon200, Term("overviewCS.href-non200") ?? "");
        AddHREFLang(hasHREFLangMissReturnLink, HREFLangMissReturnLink, Term("overviewCS.href-missreturn") ?? "");
        AddHREFLang(hasHREFLangMultiple, HREFLangMultiple, Term("overviewCS.href0multiple") ?? "");
        AddHREFLang(hasHREFLangMissSelfReferenceLink, HREFLangMissSelfReferenceLink, Term("overviewCS.href-missself") ?? "");
        AddHREFLang(hasHREFLangNotusingcanon, HREFLangNotusingcanon, Term("overviewCS.href-notusingcon") ?? "");
        AddHREFLang(hasHREFLangMissxdefault, HREFLangMissxdefault, Term("overviewCS.href-missxdef") ?? "");
        AddHREFLang(hasHREFLangmiss, HREFLangmiss, Term("overviewCS.href-miss") ?? "");
        AddHREFLang(hasHREFLangoutsidehead, HREFLangoutsidehead, Term("overviewCS.href-outsidehead") ?? "");

        // AMP rows, in the order their counters were filled in the PageInfos loop.
        AddAMP(hasAMPAll, AMPAll, Term("overviewCS.all") ?? "");
        AddAMP(hasAMPNon200Response, AMPNon200Response, Term("overviewCS.amp-non-200-response") ?? "");
        AddAMP(hasAMPMissingNonAMPReturnLink, AMPMissingNonAMPReturnLink, Term("overviewCS.amp-missing-non-amp-return-link") ?? "");
        AddAMP(hasAMPMissingCanonicaltoNonAMP, AMPMissingCanonicaltoNonAMP, Term("overviewCS.amp-missing-canonical-to-non-amp") ?? "");
        AddAMP(hasAMPNonIndexableCanonical, AMPNonIndexableCanonical, Term("overviewCS.amp-non-indexable-canonical") ?? "");
        AddAMP(hasAMPNonIndexable, AMPNonIndexable, Term("overviewCS.amp-non-indexable") ?? "");
        AddAMP(hasAMPIndexable, AMPIndexable, Term("overviewCS.amp-indexable") ?? "");
        AddAMP(hasAMPMissingHtmlAmpTag, AMPMissingHtmlAmpTag, Term("overviewCS.amp-missing-html-amp-tag") ?? "");
        AddAMP(hasAMPMissingDoctypeHTMLTag, AMPMissingDoctypeHTMLTag, Term("overviewCS.amp-missing-doctype-html-tag") ?? "");
        AddAMP(hasAMPMissingHeadTag, AMPMissingHeadTag, Term("overviewCS.amp-missing-head-tag") ?? "");
        AddAMP(hasAMPMissingBodyTag, AMPMissingBodyTag, Term("overviewCS.amp-missing-body-tag") ?? "");
        AddAMP(hasAMPMissingCanonical, AMPMissingCanonical, Term("overviewCS.amp-missing-canonical") ?? "");
        AddAMP(hasAMPMissingMetaCharsetTag, AMPMissingMetaCharsetTag, Term("overviewCS.amp-missing-meta-charset-tag") ?? "");
        AddAMP(hasAMPMissingMetaViewportTag, AMPMissingMetaViewportTag, Term("overviewCS.amp-missing-meta-viewport-tag") ?? "");
        AddAMP(hasAMPMissingAmpScript, AMPMissingAmpScript, Term("overviewCS.amp-missing-amp-script") ?? "");
        AddAMP(hasAMPMissingAmpBoilerplate, AMPMissingAmpBoilerplate, Term("overviewCS.amp-missing-amp-boilerplate") ?? "");



        // JavaScript rows carry counts from links of any Type whose Resource is Javascript.
        AddJavaScript(hasJavaScriptAll, JavaScriptAll, Term("overviewCS.all") ?? "");
        AddJavaScript(hascontainsJavaScriptlinks, containsJavaScriptlinks, Term("overviewCS.contains-javascript-links") ?? "");
        AddJavaScript(hascontainsJavaScriptContent, containsJavaScriptContent, Term("overviewCS.contains-javascript-content") ?? "");
        AddJavaScript(hasJSNoIndexOnly, JSNoIndexOnly, Term("overviewCS.js-no-index-only") ?? "");
        AddJavaScript(hasJSNoFollowOnly, JSNoFollowOnly, Term("overviewCS.js-no-follow-only") ?? "");

        // Directive rows: the first five come from the Links loop, and the last four come from the
        // robots-token counts of the PageInfos loop.
        AddDirective(hasDirectiveAll, DirectiveAll, Term("overviewCS.all") ?? "");
        AddDirective(hasDirectiveIndex, DirectiveIndex, Term("overviewCS.directives-index") ?? "");
        AddDirective(hasDirectiveNoIndex, DirectiveNotIndex, Term("overviewCS.directives-no-index") ?? "");
        AddDirective(hasDirectiveFollow, DirectiveFollow, Term("overviewCS.directives-follow") ?? "");
        AddDirective(hasDirectiveNoFollow, DirectiveNotFollow, Term("overviewCS.directives-no-follow") ?? "");
        // These four counts are numbers of distinct link ids, gathered through the HashSets, not
        // numbers of pages.
        AddDirective(hasDirectiveNoArchive, NoArchiveMetaDirectivedata, Term("overviewCS.directives-no-archive") ?? "");
        AddDirective(hasDirectiveNoSnippet, NoSnippetMetaDirectiveData, Term("overviewCS.directives-no-snippet") ?? "");
        AddDirective(hasDirectiveMaxImagePreview, MaximagePreviewMetaData, Term("overviewCS.directives-max-image-preview") ?? "");
        AddDirective(hasDirectiveMaxVideoPreview, MaxvideoPreviewMetaData, Term("overviewCS.directives-max-video-preview") ?? "");




        #endregion
    }
    #endregion
}
