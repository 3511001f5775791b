/*
 * Shows the description and how-to-fix text for the issue row selected in the upper-right panel. A
 * parent passes the selection as a JSON string through the SelectedUpperRightRow parameter. The
 * parameter's setter deserializes it and joins the section type and filter type into a
 * "section:filter" string in IssueTextType. It then calls GetDescription and GetHowToFix, which
 * switch on that string to pick a localisation key and fetch its text through Term from
 * BaseComponent. BuildRenderTree then renders either the two text blocks or a NotFound
 * placeholder, depending only on whether Description is non-empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Tarantula_MAUI.Models;
using Tarantula_MAUI.Views.Components;

namespace Tarantula_MAUI.Views.UpperRight
{
    /// <summary>
    /// Renders through a hand-written BuildRenderTree override rather than Razor markup, so every
    /// element, attribute and sequence number is set in code below.
    /// </summary>
    public class IssueDescription : BaseComponent
    {
        /// <summary>
        /// Localised description for the current IssueTextType. It is empty when the type has no
        /// case in GetDescription or when Term returns null, and BuildRenderTree checks exactly
        /// that emptiness to choose the NotFound branch.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Localised how-to-fix text for the current IssueTextType, shown under the description. It
        /// comes from a separate switch, so it can be empty even when Description is not.
        /// </summary>
        public string HowToFix { get; set; }
        /// <summary>
        /// Lookup string built as SelectSectionType + ":" + FilterType; for example, section
        /// "titles" and filter "missing" give "titles:missing". Both switches use exact,
        /// case-sensitive string matching, so any difference in letter case or punctuation falls to
        /// the default branch and yields an empty string.
        /// </summary>
        public string IssueTextType { get; set; }
        /// <summary>
        /// Raw JSON of the last selection exactly as the parent passed it, kept so the parameter
        /// getter can hand back the same string.
        /// </summary>
        public string _selectedUpperRightRow { get; set; }

        /// <summary>
        /// Blazor assigns this parameter when the parent renders with a new value, before this
        /// component's BuildRenderTree runs. Parsing in the setter therefore makes Description and
        /// HowToFix current for that same render.
        /// </summary>
        [Parameter]
        public string SelectedUpperRightRow
        {
            get => _selectedUpperRightRow;
            set
            {
                // Stored before the null check, so the getter reflects the incoming value even
                // when it is null.
                _selectedUpperRightRow = value;

                // Only a non-null value is parsed; assigning null leaves IssueTextType,
                // Description and HowToFix holding their earlier values.
                if (_selectedUpperRightRow != null)
                {
                    // Newtonsoft.Json maps the JSON text onto GetUpperRightSelectedResult; only
                    // its SelectSectionType and FilterType are read here.
                    var selectedValue = Newtonsoft.Json.JsonConvert.DeserializeObject<Globals.GetUpperRightSelectedResult>(_selectedUpperRightRow);

                    // Worked example: SelectSectionType "responsecode" and FilterType
                    // "clienterror(4xx)" give "responsecode:clienterror(4xx)", which both switches
                    // below recognise.
                    IssueTextType = selectedValue.SelectSectionType + ":" + selectedValue.FilterType;

                    // Must follow the IssueTextType assignment, because GetDescription switches on
                    // that property instead of taking an argument.
                    Description = GetDescription();

                    // Also reads IssueTextType and runs independently of the description lookup,
                    // so one text can resolve while the other stays empty.
                    HowToFix = GetHowToFix();
                }
            }
        }


        /// <summary>
        /// Maps IssueTextType to an "issuedesc" localisation key and returns the text Term gives
        /// for it, turning a null result into an empty string so callers only ever see text or "".
        /// Key spellings do not always follow the case labels, so each key is written out in full
        /// rather than built from IssueTextType.
        /// </summary>
        private string GetDescription()
        {
            switch (IssueTextType)
            {
                // Security labels map to keys with the same section and filter names, prefixed
                // with "issuedesc.".
                case "security:http":
                    // If Term returns null for this key, ?? turns it into "", and BuildRenderTree
                    // then treats the selection like an unknown type and shows NotFound.
                    return Term("issuedesc.security:http") ?? "";
                case "security:formurlinsecure":
                    return Term("issuedesc.security:formurlinsecure") ?? "";
                case "security:unsafecrossoriginlinks":
                    return Term("issuedesc.security:unsafecrossoriginlinks") ?? "";
                case "security:mixedcontent":
                    return Term("issuedesc.security:mixedcontent") ?? "";
                case "security:formonhttpurl":
                    return Term("issuedesc.security:formonhttpurl") ?? "";
                case "security:protocolrelativeresourcelinks":
                    return Term("issuedesc.security:protocolrelativeresourcelinks") ?? "";
                case "security:missinghstsheader":
                    return Term("issuedesc.security:missinghstsheade") ?? "";
                case "security:missingcontentsecuritypolicyheader":
                    return Term("issuedesc.security:missingcontentsecuritypolicyheade") ?? "";
                case "security:missingxcontenttypeoptionsheader":
                    return Term("issuedesc.security:missingxcontenttypeoptionsheader") ?? "";
                case "security:missingxframeoptionsheader":
                    return Term("issuedesc.security:missingxframeoptionsheader") ?? "";

                // Plain responsecode labels use lowercase "3xx", "4xx" and "5xx" inside
                // parentheses, while their keys drop the parentheses; for example,
                // "redirection(3xx)" maps to "issuedesc.responsecode:redirection3xx".
                case "responsecode:blockedbyrobots.txt":
                    return Term("issuedesc.responsecode:blockedbyrobots.txt") ?? "";
                case "responsecode:noresponse":
                    return Term("issuedesc.responsecode:noresponse") ?? "";
                case "responsecode:redirection(3xx)":
                    return Term("issuedesc.responsecode:redirection3xx") ?? "";
                case "responsecode:clienterror(4xx)":
                    return Term("issuedesc.responsecode:clienterror4xx") ?? "";
                case "responsecode:servererror(5xx)":
                    return Term("issuedesc.responsecode:servererror5xx") ?? "";

                // Internal response-code labels spell the class in uppercase, as in "3XX". A
                // FilterType of "redirection(3xx)" in this section would therefore match none of
                // these cases and return an empty string.
                case "responsecodeinternal:blockedbyrobots.txt":
                    return Term("issuedesc.responsecodeinternal:blockedbyrobots.txt") ?? "";
                case "responsecodeinternal:noresponse":
                    return Term("issuedesc.responsecodeinternal:noresponse") ?? "";
                case "responsecodeinternal:redirection(3XX)":
                    // The key is passed verbatim in bracketed form rather than the dotted form
                    // used elsewhere, so Term receives this exact string.
                    return Term("issuedesc['responsecodeinternal:redirection(3XX)']") ?? "";
                case "responsecodeinternal:clienterror(4XX)":
                    return Term("issuedesc['responsecodeinternal:clienterror(4XX)']") ?? "";
                case "responsecodeinternal:servererror(5XX)":
                    return Term("issuedesc['responsecodeinternal:servererror(5XX)']") ?? "";

                // External response-code cases mirror the internal ones, with the same uppercase
                // class spelling and the same bracketed key form for the 3XX, 4XX and 5XX entries.
                case "responsecodeexternal:blockedbyrobots.txt":
                    return Term("issuedesc.responsecodeexternal:blockedbyrobots.txt") ?? "";
                case "responsecodeexternal:noresponse":
                    return Term("issuedesc.responsecodeexternal:noresponse") ?? "";
                case "responsecodeexternal:redirection(3XX)":
                    return Term("issuedesc['responsecodeexternal:redirection(3XX)']") ?? "";
                case "responsecodeexternal:clienterror(4XX)":
                    return Term("issuedesc['responsecodeexternal:clienterror(4XX)']") ?? "";
                case "responsecodeexternal:servererror(5XX)":
                    return Term("issuedesc['responsecodeexternal:servererror(5XX)']") ?? "";

                // URL-structure labels map to keys that keep the section name "url".
                case "url:nonascii":
                    return Term("issuedesc.url:nonascii") ?? "";
                case "url:underscores":
                    return Term("issuedesc.url:underscores") ?? "";
                case "url:uppercase":
                    return Term("issuedesc.url:uppercase") ?? "";
                case "url:space":
                    return Term("issuedesc.url:space") ?? "";
                case "url:slashes":
                    return Term("issuedesc.url:slashes") ?? "";
                case "url:repetitivepath":
                    // This key joins section and filter with a hyphen rather than a colon, unlike
                    // the other url keys.
                    return Term("issuedesc.url-repetitivepath") ?? "";
                case "url:parameters":
                    return Term("issuedesc.url:parameters") ?? "";
                case "url:over115characters":
                    return Term("issuedesc.url:over115characters") ?? "";

                // Labels use the plural section "titles", while the keys use the singular "title".
                case "titles:missing":
                    return Term("issuedesc.title:missing") ?? "";
                case "titles:duplicate":
                    return Term("issuedesc.title:duplicate") ?? "";
                case "titles:over60characters":
                    return Term("issuedesc.title:over60characters") ?? "";
                case "titles:below30characters":
                    return Term("issuedesc.title:below30characters") ?? "";
                case "titles:below200pixels":
                    return Term("issuedesc.title:below200pixels") ?? "";
                case "titles:sameash1":
                    return Term("issuedesc.title:sameash1") ?? "";
                case "titles:multiple":
                    return Term("issuedesc.title:multiple") ?? "";
                case "titles:outsidehead":
                    return Term("issuedesc.title:outsidehead") ?? "";

                // Meta description labels map to keys under the shortened "metadiscrp" name.
                case "metadescription:missing":
                    return Term("issuedesc.metadiscrp:missing") ?? "";
                case "metadescription:over155characters":
                    return Term("issuedesc.metadiscrp:over155characters") ?? "";
                case "metadescription:below70characters":
                    return Term("issuedesc.metadiscrp:below70characters") ?? "";
                case "metadescription:over985pixels":
                    return Term("issuedesc.metadiscrp:over985pixels") ?? "";
                case "metadescription:multiple":
                    return Term("issuedesc.metadiscrp:multiple") ?? "";
                case "metadescription:outsidehead":
                    return Term("issuehowtofix.metadiscrp:outsidehead") ?? "";

                // Meta keyword labels map to keys under "metakey".
                case "metakeywords:missing":
                    return Term("issuedesc.metakey:missing") ?? "";
                case "metakeywords:multiple":
                    return Term("issuedesc.metakey:multiple") ?? "";

                // Heading labels map to keys with the same section and filter names.
                case "headings:missing":
                    return Term("issuedesc.headings:missing") ?? "";
                case "headings:over70characters":
                    return Term("issuedesc.headings:over70characters") ?? "";
                case "headings:multiple":
                    return Term("issuedesc.headings:multiple") ?? "";

                // Content cases cover duplicate, low-content and soft-404 pages plus two
                // readability levels.
                case "content:exactduplicates":
                    return Term("issuedesc.content:exactduplicates") ?? "";
                case "content:lowcontentpages":
                    return Term("issuedesc.content:lowcontentpages") ?? "";
                case "content:soft404pages":
                    return Term("issuedesc.content:soft404pages") ?? "";
                case "content:readabilitydifficult":
                    return Term("issuehowtofix.content:readabilityverydifficult") ?? "";
                case "content:readabilityverydifficult":
                    return Term("issuedesc.content:readabilityverydifficult") ?? "";

                // Canonical labels map to keys with matching section and filter names.
                case "canonicals:selfreferencing":
                    return Term("issuedesc.canonicals:selfreferencing") ?? "";
                case "canonicals:canonicalised":
                    return Term("issuedesc.canonicals:canonicalised") ?? "";
                case "canonicals:missing":
                    return Term("issuedesc.canonicals:missing") ?? "";
                case "canonicals:multiple":
                    return Term("issuedesc.canonicals:multiple") ?? "";
                case "canonicals:multipleconflicting":
                    return Term("issuedesc.canonicals:multipleconflicting") ?? "";
                case "canonicals:canonicalisrelative":
                    return Term("issuedesc.canonicals:canonicalisrelative") ?? "";

                // Pagination labels map to keys with matching section and filter names.
                case "pagination:containspagination":
                    return Term("issuedesc.pagination:containspagination") ?? "";
                case "pagination:paginationurlnotinanchortag":
                    return Term("issuedesc.pagination:paginationurlnotinanchortag") ?? "";
                case "pagination:non200paginationurl":
                    return Term("issuedesc.pagination:non200paginationurl") ?? "";
                case "pagination:unlinkedpaginationurl":
                    return Term("issuedesc.pagination:unlinkedpaginationurl") ?? "";
                case "pagination:nonindexable":
                    return Term("issuedesc.pagination:nonindexable") ?? "";

                // Labels use "hreflang", while the keys use the plural "hreflangs".
                case "hreflang:non200hreflangurls":
                    return Term("issuedesc.hreflangs:non200hreflangurls") ?? "";
                case "hreflang:multipleentries":
                    return Term("issuedesc.hreflangs:multipleentries") ?? "";
                case "hreflang:missingselfreference":
                    return Term("issuedesc.hreflangs:missingselfreference") ?? "";
                case "hreflang:notusingcanonical":
                    return Term("issuedesc.hreflangs:notusingcanonical") ?? "";
                case "hreflang:missingxdefault":
                    return Term("issuedesc.hreflangs:missingxdefault") ?? "";
                case "hreflang:missing":
                    return Term("issuedesc.hreflangs:missing") ?? "";

                // AMP cases cover response status, indexability, canonical links and a set of
                // missing tags.
                case "amp:non200response":
                    return Term("issuedesc.amp:non200response") ?? "";
                case "amp:missingnonampreturnlink":
                    return Term("issuedesc.amp:missingnonampreturnlink") ?? "";
                case "amp:missingcanonicaltononamp":
                    return Term("issuedesc.amp:missingcanonicaltononamp") ?? "";
                case "amp:nonindexablecanonical":
                    return Term("issuedesc.amp:nonindexablecanonical") ?? "";
                case "amp:nonindexable":
                    return Term("issuedesc.amp:nonindexable") ?? "";
                case "amp:missinghtmlamptag":
                    return Term("issuedesc.amp:missinghtmlamptag") ?? "";
                // The "!" is part of both the label and the key, so FilterType must contain it to
                // match.
                case "amp:missing!doctypehtmltag":
                    return Term("issuedesc.amp:missing!doctypehtmltag") ?? "";
                case "amp:missingheadtag":
                    return Term("issuedesc.amp:missingheadtag") ?? "";
                case "amp:missingbodytag":
                    return Term("issuedesc.amp:missingbodytag") ?? "";
                case "amp:missingcanonical":
                    return Term("issuedesc.amp:missingcanonical") ?? "";
                case "amp:missingmetacharsettag":
                    return Term("issuedesc.amp:missingmetacharsettag") ?? "";
                case "amp:missingmetaviewporttag":
                    return Term("issuedesc.amp:missingmetaviewporttag") ?? "";

                // Image labels and description keys both use "images", whereas GetHowToFix uses
                // the singular "image" for the same issues.
                case "images:over100kb":
                    return Term("issuedesc.images:over100kb") ?? "";
                case "images:missingalttext":
                    return Term("issuedesc.images:missingalttext") ?? "";
                case "images:missingaltattribute":
                    return Term("issuedesc.images:missingaltattribute") ?? "";
                case "images:alttextover100characters":
                    return Term("issuedesc.images:alttextover100characters") ?? "";
                case "images:missingsizeattributes":
                    return Term("issuedesc.images:missingsizeattributes") ?? "";

                // The label is all lowercase, but the key keeps a capital "O" in "noindexOnly";
                // the key string is passed unchanged.
                case "javascript:noindexonly":
                    return Term("issuedesc.javascript:noindexOnly") ?? "";
                case "javascript:nofollowonly":
                    return Term("issuedesc.javascript:nofollowonly") ?? "";
                case "javascript:canonicalmismatch":
                    return Term("issuedesc.javascript:canonicalmismatch") ?? "";

                // Any IssueTextType not listed yields an empty description, which makes
                // BuildRenderTree show the NotFound placeholder instead of the text blocks.
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Counterpart of GetDescription for the "issuehowtofix" keys, with the same null-to-empty
        /// rule. Internal and external response codes reuse the plain responsecode keys, so all
        /// three sections show the same fix text. Labels with no case here return an empty string
        /// even when the description has one.
        /// </summary>
        private string GetHowToFix()
        {
            switch (IssueTextType)
            {
                // Security
                case "security:http":
                    // Worked example: "security:http" gives the key "issuehowtofix.security:http".
                    // A null result from Term becomes "", which leaves only the fix paragraph
                    // blank.
                    return Term("issuehowtofix.security:http") ?? "";
                case "security:formurlinsecure":
                    return Term("issuehowtofix.security:formurlinsecure") ?? "";
                case "security:unsafecrossoriginlinks":
                    return Term("issuehowtofix.security:unsafecrossoriginlinks") ?? "";
                case "security:mixedcontent":
                    return Term("issuehowtofix.security:mixedcontent") ?? "";
                case "security:formonhttpurl":
                    return Term("issuehowtofix.security:formonhttpurl") ?? "";
                case "security:protocolrelativeresourcelinks":
                    return Term("issuehowtofix.security:protocolrelativeresourcelinks") ?? "";
                case "security:missinghstsheader":
                    return Term("issuehowtofix.security:missinghstsheade") ?? "";
                case "security:missingcontentsecuritypolicyheader":
                    return Term("issuehowtofix.security:missingcontentsecuritypolicyheade") ?? "";
                case "security:missingxcontenttypeoptionsheader":
                    return Term("issuehowtofix.security:missingxcontenttypeoptionsheader") ?? "";
                case "security:missingxframeoptionsheader":
                    return Term("issuehowtofix.security:missingxframeoptionsheader") ?? "";

                // Response Code
                case "responsecode:blockedbyrobots.txt":
                    return Term("issuehowtofix.responsecode:blockedbyrobots.txt") ?? "";
                case "responsecode:noresponse":
                    return Term("issuehowtofix.responsecode:noresponse") ?? "";
                // Matching is case-sensitive, so this capital-C label is a separate entry from the
                // lowercase one above; both resolve to the same key.
                case "responseCode:blockedbyrobots.txt":
                    return Term("issuehowtofix.responsecode:blockedbyrobots.txt") ?? "";
                // The plain responsecode keys drop the parentheses here too; for example,
                // "redirection(3xx)" gives "issuehowtofix.responsecode:redirection3xx".
                case "responsecode:redirection(3xx)":
                    return Term("issuehowtofix.responsecode:redirection3xx") ?? "";
                case "responsecode:clienterror(4xx)":
                    return Term("issuehowtofix.responsecode:clienterror4xx") ?? "";
                case "responsecode:servererror(5xx)":
                    return Term("issuehowtofix.responsecode:servererror5xx") ?? "";

                // Internal labels share the plain responsecode keys. The 3XX, 4XX and 5XX entries
                // use the bracketed form with the class in uppercase.
                case "responsecodeinternal:blockedbyrobots.txt":
                    return Term("issuehowtofix.responsecode:blockedbyrobots.txt") ?? "";
                case "responsecodeinternal:redirection(3XX)":
                    return Term("issuehowtofix['responsecode:redirection(3XX)']") ?? "";
                case "responsecodeinternal:clienterror(4XX)":
                    return Term("issuehowtofix['responsecode:clienterror(4XX)']") ?? "";
                case "responsecodeinternal:servererror(5XX)":
                    return Term("issuehowtofix['responsecode:servererror(5XX)']") ?? "";


                // External labels resolve to the same keys as the internal ones above, so the two
                // sections show identical fix text.
                case "responsecodeexternal:blockedbyrobots.txt":
                    return Term("issuehowtofix.responsecode:blockedbyrobots.txt") ?? "";
                case "responsecodeexternal:redirection(3XX)":
                    return Term("issuehowtofix['responsecode:redirection(3XX)']") ?? "";
                case "responsecodeexternal:clienterror(4XX)":
                    return Term("issuehowtofix['responsecode:clienterror(4XX)']") ?? "";
                case "responsecodeexternal:servererror(5XX)":
                    return Term("issuehowtofix['responsecode:servererror(5XX)']") ?? "";
                // Url Structure
                case "url:nonascii":
                    return Term("issuehowtofix.url:nonascii") ?? "";
                case "url:underscores":
                    return Term("issuehowtofix.url:underscores") ?? "";
                case "url:uppercase":
                    return Term("issuehowtofix.url:uppercase") ?? "";
                case "url:space":
                    return Term("issuehowtofix.url:space") ?? "";
                case "url:slashes":
                    return Term("issuehowtofix.url:slashes") ?? "";
                case "url:repetitivepath":
                    // As in GetDescription, this key joins section and filter with a hyphen rather
                    // than a colon.
                    return Term("issuehowtofix.url-repetitivepath") ?? "";
                case "url:parameters":
                    return Term("issuehowtofix.url:parameters") ?? "";
                case "url:over115characters":
                    return Term("issuehowtofix.url:over115characters") ?? "";

                // Page Title
                case "titles:missing":
                    // Title fix keys use the singular "title" section, matching the description
                    // keys.
                    return Term("issuehowtofix.title:missing") ?? "";
                case "titles:duplicate":
                    return Term("issuehowtofix.title:duplicate") ?? "";
                case "titles:over60characters":
                    return Term("issuehowtofix.title:over60characters") ?? "";
                case "titles:below30characters":
                    return Term("issuehowtofix.title:below30characters") ?? "";
                case "titles:below200pixels":
                    return Term("issuehowtofix.title:below200pixels") ?? "";
                case "titles:sameash1":
                    return Term("issuehowtofix.title:sameash1") ?? "";
                case "titles:multiple":
                    return Term("issuehowtofix.title:multiple") ?? "";
                case "titles:outsidehead":
                    return Term("issuehowtofix.title:outsidehead") ?? "";



                // Meta Descriptions
                case "metadescription:missing":
                    // Meta description fix keys use the shortened "metadiscrp" name.
                    return Term("issuehowtofix.metadiscrp:missing") ?? "";
                case "metadescription:over155characters":
                    return Term("issuehowtofix.metadiscrp:over155characters") ?? "";
                case "metadescription:below70characters":
                    return Term("issuehowtofix.metadiscrp:below70characters") ?? "";
                case "metadescription:over985pixels":
                    return Term("issuehowtofix.metadiscrp:over985pixels") ?? "";
                case "metadescription:multiple":
                    return Term("issuehowtofix.metadiscrp:multiple") ?? "";
                case "metadescription:outsidehead":
                    return Term("issuehowtofix.metadiscrp:outsidehead") ?? "";

                // Meta Keywords
                case "metakeywords:missing":
                    return Term("issuehowtofix.metakey:missing") ?? "";
                case "metakeywords:multiple":
                    return Term("issuehowtofix.metakey:multiple") ?? "";

                // Headings
                case "headings:missing":
                    return Term("issuehowtofix.headings:missing") ?? "";
                case "headings:over70characters":
                    return Term("issuehowtofix.headings:over70characters") ?? "";
                case "headings:multiple":
                    return Term("issuehowtofix.headings:multiple") ?? "";

                // Content
                case "content:exactduplicates":
                    return Term("issuehowtofix.content:exactduplicates") ?? "";
                case "content:lowcontentpages":
                    return Term("issuehowtofix.content:lowcontentpages") ?? "";
                case "content:soft404pages":
                    return Term("issuehowtofix.content:soft404pages") ?? "";
                // Both readability labels resolve to the same "readabilityverydifficult" key, so
                // they share one fix text.
                case "content:readabilitydifficult":
                    return Term("issuehowtofix.content:readabilityverydifficult") ?? "";
                case "content:readabilityverydifficult":
                    return Term("issuehowtofix.content:readabilityverydifficult") ?? "";

                // Canonical
                case "canonicals:selfreferencing":
                    return Term("issuehowtofix.canonicals:selfreferencing") ?? "";
                case "canonicals:canonicalised":
                    return Term("issuehowtofix.canonicals:canonicalised") ?? "";
                case "canonicals:missing":
                    return Term("issuehowtofix.canonicals:missing") ?? "";
                case "canonicals:multiple":
                    return Term("issuehowtofix.canonicals:multiple") ?? "";
                case "canonicals:multipleconflicting":
                    return Term("issuehowtofix.canonicals:multipleconflicting") ?? "";
                case "canonicals:canonicalisrelative":
                    return Term("issuehowtofix.canonicals:canonicalisrelative") ?? "";

                // Pagination
                case "pagination:containspagination":
                    return Term("issuehowtofix.pagination:containspagination") ?? "";
                case "pagination:paginationurlnotinanchortag":
                    return Term("issuehowtofix.pagination:paginationurlnotinanchortag") ?? "";
                case "pagination:non200paginationurl":
                    return Term("issuehowtofix.pagination:non200paginationurl") ?? "";
                case "pagination:unlinkedpaginationurl":
                    return Term("issuehowtofix.pagination:unlinkedpaginationurl") ?? "";
                case "pagination:nonindexable":
                    return Term("issuehowtofix.pagination:nonindexable") ?? "";

                // Hreflang
                case "hreflang:non200hreflangurls":
                    // Hreflang fix keys use the plural "hreflangs" section, as the description
                    // keys do.
                    return Term("issuehowtofix.hreflangs:non200hreflangurls") ?? "";
                case "hreflang:multipleentries":
                    return Term("issuehowtofix.hreflangs:multipleentries") ?? "";
                case "hreflang:missingselfreference":
                    return Term("issuehowtofix.hreflangs:missingselfreference") ?? "";
                case "hreflang:notusingcanonical":
                    return Term("issuehowtofix.hreflangs:notusingcanonical") ?? "";
                case "hreflang:missingxdefault":
                    return Term("issuehowtofix.hreflangs:missingxdefault") ?? "";
                case "hreflang:missing":
                    return Term("issuehowtofix.hreflangs:missing") ?? "";

                // Amp
                case "amp:non200response":
                    return Term("issuehowtofix.amp:non200response") ?? "";
                case "amp:missingnonampreturnlink":
                    return Term("issuehowtofix.amp:missingnonampreturnlink") ?? "";
                case "amp:missingcanonicaltononamp":
                    return Term("issuehowtofix.amp:missingcanonicaltononamp") ?? "";
                case "amp:nonindexablecanonical":
                    return Term("issuehowtofix.amp:nonindexablecanonical") ?? "";
                case "amp:nonindexable":
                    return Term("issuehowtofix.amp:nonindexable") ?? "";
                case "amp:missinghtmlamptag":
                    return Term("issuehowtofix.amp:missinghtmlamptag") ?? "";
                case "amp:missing!doctypehtmltag":
                    return Term("issuehowtofix.amp:missing!doctypehtmltag") ?? "";
                case "amp:missingheadtag":
                    return Term("issuehowtofix.amp:missingheadtag") ?? "";
                case "amp:missingbodytag":
                    return Term("issuehowtofix.amp:missingbodytag") ?? "";
                case "amp:missingcanonical":
                    return Term("issuehowtofix.amp:missingcanonical") ?? "";
                case "amp:missingmetacharsettag":
                    return Term("issuehowtofix.amp:missingmetacharsettag") ?? "";
                case "amp:missingmetaviewporttag":
                    return Term("issuehowtofix.amp:missingmetaviewporttag") ?? "";

                // Images
                case "images:over100kb":
                    // Image fix keys use the singular "image" section, unlike the "images" keys in
                    // GetDescription.
                    return Term("issuehowtofix.image:over100kb") ?? "";
                case "images:missingalttext":
                    return Term("issuehowtofix.image:missingalttext") ?? "";
                case "images:missingaltattribute":
                    return Term("issuehowtofix.image:missingaltattribute") ?? "";
                case "images:alttextover100characters":
                    return Term("issuehowtofix.image:alttextover100characters") ?? "";
                case "images:missingsizeattributes":
                    return Term("issuehowtofix.image:missingsizeattributes") ?? "";


                // JavaScript
                case "javascript:noindexonly":
                    // The key keeps a capital "O" in "noindexOnly", while the label is lowercase.
                    return Term("issuehowtofix.javascript:noindexOnly") ?? "";
                case "javascript:nofollowonly":
                    return Term("issuehowtofix.javascript:nofollowonly") ?? "";
                case "javascript:canonicalmismatch":
                    return Term("issuehowtofix.javascript:canonicalmismatch") ?? "";
                // Unmatched types give an empty how-to-fix text. Its paragraph is still rendered,
                // empty, whenever Description is non-empty.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds the markup directly: an outer wrapper div, always present, holding either the
        /// description and how-to-fix blocks or the NotFound component. Sequence numbers are fixed
        /// per source position so Blazor's diffing can line up frames between renders. Gaps such as
        /// 9, 13 and 18 are allowed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "misc-wrapper");
            builder.AddAttribute(2, "id", "both-scrollbars-example");

            // The branch depends only on Description; the text blocks still render when HowToFix
            // is empty.
            if (!string.IsNullOrEmpty(Description))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class");

                // First block: the localised "issue-desc.description" heading above the
                // Description paragraph.
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "me-3 p-2");
                builder.OpenElement(7, "h4");
                builder.AddContent(8, Term("issue-desc.description"));
                // Each CloseElement ends the most recently opened element, so the order of Open
                // and Close calls defines the nesting: the h4 and p sit inside the block div,
                // which sits inside the div opened at sequence 3.
                builder.CloseElement();
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "class", "mb-n1");
                builder.AddContent(12, Description);
                builder.CloseElement();
                // Closes the first block div, so the second block becomes its sibling rather than
                // its child.
                builder.CloseElement();

                // Second block: mirrors the first with the how-to-fix heading and the HowToFix
                // text; its paragraph has no mb-n1 class.
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "me-3 p-2");
                builder.OpenElement(16, "h4");
                builder.AddContent(17, Term("issue-desc.howtofix"));
                builder.CloseElement();
                builder.OpenElement(19, "p");
                builder.AddContent(20, HowToFix);
                builder.CloseElement();
                builder.CloseElement();

                // Closes the inner container opened at sequence 3, leaving the outer wrapper open
                // until the end.
                builder.CloseElement();
            }
            else
            {
                // Shown when no description text is available. This covers the first render,
                // before any non-null selection arrives, and any IssueTextType that GetDescription
                // does not list.
                builder.OpenComponent<NotFound>(21);
                // Passes the localised "issue-desc.noissueselected" text as the Heading parameter
                // of NotFound.
                builder.AddComponentParameter(22, "Heading", Term("issue-desc.noissueselected"));
                builder.CloseComponent();
            }

            // Closes the outer wrapper div opened at sequence 0, which both branches share.
            builder.CloseElement();
        }


        /// <summary>
        /// Filled by Blazor's dependency injection when the component is created; it is nullable
        /// because the framework, not a constructor, assigns it.
        /// </summary>
        [Inject]
        NavigationManager? NavigationManager { get; set; }

        /// <summary>
        /// Also supplied by dependency injection, typed as the Invoke class from
        /// Tarantula_MAUI.Models.
        /// </summary>
        [Inject]
        Tarantula_MAUI.Models.Invoke? Invoke { get; set; }
    }
}
