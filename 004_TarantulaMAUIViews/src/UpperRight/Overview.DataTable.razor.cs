/*
 * Builds the rows of the overview table, one OverdoneTestData per check, such as title, meta
 * description, headings, images, canonical links, structured data, speed and analytics. Page-level
 * counts come from the parent's adjusted PageInfo stack and are split into internal pages
 * (LinkType Internal) and external pages (ExternalMain or ExternalSub). Image checks match page
 * images against the missing-alt, over-100 and missing-size lists, and duplicate counts come from
 * the model's PageManager. Before it builds the rows, GenerateDataTable writes the image totals
 * into _parent.ImageData, so calling it also updates that shared state. The directive below
 * switches nullable annotations and warnings off for this file.
 */
#nullable disable
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Spider.DataExport;
using Spider.Enums;
using Spider.FileTools;
using Spider.Linq;
using static Spider.Site;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Tarantula_MAUI.Licenses;
using static TarantulaDb.ImageManager;
using static TarantulaDb.LinkManager;
using static TarantulaDb.PageImageManager;

namespace Tarantula_MAUI.Views.UpperRight;

public partial class Overview : BaseComponent
{
    /// <summary>
    /// Generate data table
    /// </summary>
    /// <returns></returns>
    private List<OverdoneTestData> GenerateDataTable()
    {
        // These three lists hold the image records for each problem. The queries below compare
        // them by Id, using Any inside per-image lambdas, so the work grows with pages times
        // images per page times list length.
        List<PageImage> missAltData = ZalroraUtility.GetMissAltImageInfos();
        // Used by the over-100kb and image-over rows and by the TotalOver100 and
        // TotalOver100External counts.
        List<PageImage> over100Data = ZalroraUtility.GetOver100ImageInfos();
        // Used by the missing-size row and by the TotalMissSize and TotalMissSizeExternal counts.
        List<PageImage> missSizeData = ZalroraUtility.GetMissSizeImageInfos();
        // Each figure is the Length of an ImageManager result array, and
        // Resource.ToTarantulaModel() is called again for each one. These three counts become the
        // Missing column of the image rows, and imageOver100Count is also the TotalTotal of the
        // over-100kb row.
        int imageMissAltCount = Resource.ToTarantulaModel().ImageManager.GetMissAltImages().Length;
        int imageOver100Count = Resource.ToTarantulaModel().ImageManager.GetOver100Images().Length;
        int imageMissSizeCount = Resource.ToTarantulaModel().ImageManager.GetMissSizeImages().Length;
        // Number of individual images across pages, stored on the parent below as
        // TotalImageCounts.
        int individualImageCount = Resource.ToTarantulaModel().PageImageManager.GetIndividualImageCount();
        // The image figures are stored on the parent before any row is built, so each call to this
        // method overwrites the parent's previous values.
        _parent.ImageData.MissAlt = imageMissAltCount;
        _parent.ImageData.Over100 = imageOver100Count;
        _parent.ImageData.MissSize = imageMissSizeCount;
        // The property is read once, so every count below uses this same stack object. Each LINQ
        // call enumerates the ConcurrentStack again, and a ConcurrentStack enumeration works on a
        // snapshot taken at that moment. If the stack changes while this method runs, different
        // rows, or even different columns of one row, can reflect different moments.
        ConcurrentStack<PageInfo> adjustedPageInfos = _parent.GetAdjustedPageInfo;
        _parent.ImageData.TotalImageCounts = individualImageCount;

        // Counts pages, not images. A page counts once if any of its images has an Item3 Id found
        // in the missing-alt list and a non-null Item1 with a nonzero Id. The ?. together with ==
        // true makes a page whose Images is null count as no match. Example: a page whose images
        // have Item3 Ids 5 and 8, both in missAltData and each with Item1 Id 12, adds 1, not 2.
        // The result becomes the TotalTotal of the image-alt row.
        int TotalMissAlt = adjustedPageInfos.Count(pageInfo => pageInfo.Images?.Any(imageTuple => missAltData.Any(missingAlt =>
                                                                                                                            missingAlt.Id == imageTuple.Item3.Id &&
                                                                                                                            imageTuple.Item1 != null &&
                                                                                                                            imageTuple.Item1.Id != 0)) == true);

        // Counts pages with at least one image whose Item3 Id is in the over-100 list. Unlike
        // TotalMissAlt, this test does not look at Item1. The result becomes the TotalTotal of the
        // image-over row.
        int TotalOver100 = adjustedPageInfos.Count(pageInfo => pageInfo.Images.Any(imageTuple =>
                                                                                            over100Data.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)));

        // Counts image entries rather than pages. SelectMany flattens the matching images from
        // every page, keeping those whose Item3 Id is in the over-100 list and whose Item1 is
        // non-null with a nonzero Id. A page with three such images adds 3, and the same image
        // listed on two pages adds 2. The Select to Item1 does not change the count. The result
        // becomes the TotalExternal of the image-over row.
        int TotalOver100External = adjustedPageInfos.SelectMany(pageInfo => pageInfo.Images.Where(imageTuple => over100Data.Any(missingAlt =>
                                                                                                                        missingAlt.Id == imageTuple.Item3.Id &&
                                                                                                                        imageTuple.Item1 != null &&
                                                                                                                        imageTuple.Item1.Id != 0)).Select(imageTuple => imageTuple.Item1)).Count();

        // Page count built like TotalOver100, but against the missing-size list. It becomes the
        // TotalTotal of the missing-size row.
        int TotalMissSize = adjustedPageInfos.Count(pageInfo => pageInfo.Images.Any(imageTuple =>
                                                                                           missSizeData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)));

        // Image-entry count built like TotalOver100External, but against the missing-size list, so
        // every matching image on every page adds one. It becomes the TotalExternal of the
        // missing-size row.
        int TotalMissSizeExternal = adjustedPageInfos.SelectMany(pageInfo => pageInfo.Images.Where(imageTuple => {
            // The Item1 checks sit inside the inner Any, so an image passes only when its Item3 Id
            // matches a missing-size record and its Item1 is non-null with a nonzero Id.
            return missSizeData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id && imageTuple.Item1 != null && imageTuple.Item1.Id != 0);
        }).Select(imageTuple => imageTuple.Item1)).Count();

        // The order of this list is the table's row order. Internal columns keep pages whose
        // LinkType is Internal, and External columns keep ExternalMain or ExternalSub, so pages of
        // any other LinkType appear only in the overall columns. Duplicate is the Length of the
        // matching PageManager duplicate array, or 0. The meta keyword, H1, H2, text ratio,
        // canonical link, directive, hreflang and JavaScript rows take TotalTotal from a parent
        // property but recount their other columns from the pages. The structured data row counts
        // only ResponseCode 200 entries from the parent's structured-data and page-link
        // collections.
        return new List<OverdoneTestData>
            {
                new() {
                    // Each row's label comes from Term with a key, except H1 and H2, which use
                    // literal text. In this title row, Total and Missing test Title != null and
                    // Title == null, so together they equal the adjusted page count: with 10
                    // pages, 7 of them titled, TotalTotal is 7 and Missing is 3. The image rows
                    // leave MissingInternal, MissingExternal and Duplicate unassigned. From the
                    // site maps row onward only TotalTotal is filled, plus TotalInternal for site
                    // maps. The analytics and search console totals are 0 unless the matching
                    // connected flag is set, and custom search uses 0 when count is null.
                    Description = Term("description.title"),
                    TotalTotal = adjustedPageInfos.Count(pageInfo => pageInfo.Title != null),
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.Title != null && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.Title != null && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing = adjustedPageInfos.Count(pageInfo => pageInfo.Title == null),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => pageInfo.Title == null && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => pageInfo.Title == null && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate = Resource.ToTarantulaModel().PageManager.GetDuplicateTitles().Length,
                },
                new(){
                    Description = Term("description.metaDescription"),
                    TotalTotal = adjustedPageInfos.Count(pageInfo => !string.IsNullOrEmpty(pageInfo.MetaDescription)),
                    TotalInternal = adjustedPageInfos.Count(pageInfo => !string.IsNullOrEmpty(pageInfo.MetaDescription) && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => !string.IsNullOrEmpty(pageInfo.MetaDescription) && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing = adjustedPageInfos.Count(pageInfo => string.IsNullOrEmpty(pageInfo.MetaDescription)),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => string.IsNullOrEmpty(pageInfo.MetaDescription) && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => string.IsNullOrEmpty(pageInfo.MetaDescription) && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate = Resource.ToTarantulaModel().PageManager.GetDuplicateMetaDescriptions().Length,
                },
                new() {
                    Description = Term("description.metaKeyword"),
                    TotalTotal =  _parent.PageMetaKeywords,
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageMetaKeywordsCount > 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageMetaKeywordsCount > 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing =  adjustedPageInfos.Count(pageInfo => string.IsNullOrEmpty(pageInfo.PageMetaKeywords)),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => string.IsNullOrEmpty(pageInfo.PageMetaKeywords) && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => string.IsNullOrEmpty(pageInfo.PageMetaKeywords) && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate =  Resource.ToTarantulaModel().PageManager.GetDuplicateMetaKeywords().Length,
                },
                new() {
                    Description = "H1",
                    TotalTotal =  _parent.PageHeadings1,
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings1Count != 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings1Count != 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings1.Count == 0),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings1.Count == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings1.Count == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate =  Resource.ToTarantulaModel().PageManager.GetDuplicateHeadings1().Length,
                },
                new() {
                    Description = "H2",
                    TotalTotal = _parent.PageHeadings2,
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings2Count != 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings2Count != 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings2.Count == 0),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings2.Count == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageHeadings2.Count == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate =  Resource.ToTarantulaModel().PageManager.GetDuplicateHeadings2().Length,
                },
                new() {
                    Description = Term("description.textRatio"),
                    TotalTotal =  _parent.PageContents,
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.TextRatio != 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.TextRatio != 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing = adjustedPageInfos.Count(pageInfo => pageInfo.TextRatio == 0),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => pageInfo.TextRatio == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => pageInfo.TextRatio == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate = 0
                },
                new()
                {
                    Description =Term("description.imageAltMissing"),
                    TotalTotal = TotalMissAlt,
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.Images.Any(imageTuple => missAltData.Any(missingAlt =>
                                                                                                 missingAlt.Id == imageTuple.Item3.Id &&
                                                                                                 imageTuple.Item1 != null &&
                                                                                                 imageTuple.Item1.Id != 0) && pageInfo.LinkType == LinkTypes.Internal) == true),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.Images.Any(imageTuple => missAltData.Any(missingAlt =>
                                                                                                 missingAlt.Id == imageTuple.Item3.Id &&
                                                                                                 imageTuple.Item1 != null &&
                                                                                                 imageTuple.Item1.Id == 0) && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)) == true),
                    Missing = imageMissAltCount,
                },
                new() {
                    Description = Term("description.imageOver100kb"),
                    TotalTotal =  imageOver100Count,
                    TotalInternal =  adjustedPageInfos.Count(pageInfo => pageInfo.Images.Any(imageTuple => over100Data.Any(missingAlt=>
                                                                                              missingAlt.Id == imageTuple.Item3.Id && imageTuple.Item1 != null && imageTuple.Item1.Id != 0) &&  pageInfo.LinkType == LinkTypes.Internal)== true ),
                    TotalExternal =  adjustedPageInfos.Count(pageInfo => pageInfo.Images.Any(imageTuple => over100Data.Any(missingAlt=>
                                                                                              missingAlt.Id == imageTuple.Item3.Id && imageTuple.Item1 != null && imageTuple.Item1.Id == 0)
                                                                                              && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub))== true ),
                    Missing = imageOver100Count,
                },
                new() {
                    Description = Term("description.imageOver"),
                    TotalTotal =  TotalOver100,
                    TotalInternal = adjustedPageInfos.Count(pageInfo =>
                                                            pageInfo.Images?.Select(imageTuple => imageTuple.Item1)
                                                                            .Where(missingAlt => missingAlt != null)
                                                                            .Any(pageInfoImage => over100Data.Any(missingAlt => missingAlt.Id == pageInfoImage.Id)) == true
                                                                            && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = TotalOver100External,
                    Missing = imageOver100Count,
                },
                //ImagesWithout size
                new() {
                    Description = Term("description.imageMissSize"),
                    TotalTotal =  TotalMissSize,
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.Images.Any(imageTuple => missSizeData.Any(missingAlt=>
                                                                                              missingAlt.Id == imageTuple.Item3.Id && imageTuple.Item1 != null && imageTuple.Item1.Id != 0)
                                                                                              &&  pageInfo.LinkType == LinkTypes.Internal)== true ),
                    TotalExternal = TotalMissSizeExternal,

                    Missing = imageMissSizeCount,
                },
                new() {
                    Description = Term("description.canonicalLink"),
                    TotalTotal =  _parent.PageCanonicalLinksCount,
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageCanonicalLinks.Count > 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageCanonicalLinks.Count > 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing = adjustedPageInfos.Count(pageInfo => pageInfo.PageCanonicalLinks.Count == 0),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageCanonicalLinks.Count == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageCanonicalLinks.Count == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate =  Resource.ToTarantulaModel().PageManager.GetDuplicateCanonicalLinks().Length,
                },
                new() {
                    Description = Term("overview.pagination"),
                    TotalTotal =  _parent.PageLinkHrefLangsCount,
                    TotalInternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount > 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount > 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing =  adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount == 0),
                    MissingInternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate = 0
                },
                new(){
                    Description = Term("overview.directive"),
                    TotalTotal =  _parent.PageCustomTags,
                    TotalInternal =  adjustedPageInfos.Count(pageInfo => pageInfo.PageCustomTags.Count > 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageCustomTags.Count > 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing = adjustedPageInfos.Count(pageInfo => pageInfo.PageCustomTags.Count == 0),
                    MissingInternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageCustomTags.Count == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo =>  pageInfo.PageCustomTags.Count  == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate = 0
                },
                new() {
                    Description = Term("description.hrefLang"),
                    TotalTotal =  _parent.PageLinkHrefLangsCount,
                    TotalInternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount > 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount > 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing =  adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount == 0),
                    MissingInternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo =>  pageInfo.PageLinkHrefLangsCount == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate = 0
                },
                new(){
                    Description = Term("description.javaScript"),
                    TotalTotal =  _parent.PageJsLinksCount,
                    TotalInternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageJsLinksCount > 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageJsLinksCount > 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Missing =  adjustedPageInfos.Count(pageInfo => pageInfo.PageJsLinksCount == 0),
                    MissingInternal= adjustedPageInfos.Count(pageInfo =>  pageInfo.PageJsLinksCount == 0 && pageInfo.LinkType == LinkTypes.Internal),
                    MissingExternal = adjustedPageInfos.Count(pageInfo =>  pageInfo.PageJsLinksCount == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub)),
                    Duplicate = 0
                },
                new() {
                    Description = Term("overview.amp"),
                    TotalTotal =  adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount > 0 && pageInfo.ResponseCode == 200),
                    TotalInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount > 0 && pageInfo.LinkType == LinkTypes.Internal && pageInfo.ResponseCode == 200),
                    TotalExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount > 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub) && pageInfo.ResponseCode == 200),
                    Missing = adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount == 0 && pageInfo.ResponseCode == 200),
                    MissingInternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount == 0 && pageInfo.LinkType == LinkTypes.Internal && pageInfo.ResponseCode == 200),
                    MissingExternal = adjustedPageInfos.Count(pageInfo => pageInfo.PageLinkHrefLangsCount == 0 && (pageInfo.LinkType == LinkTypes.ExternalMain || pageInfo.LinkType == LinkTypes.ExternalSub) && pageInfo.ResponseCode == 200),
                    Duplicate = 0
                },
                new() {
                    Description = Term("description.structuredData"),
                    TotalTotal =  _parent.StructuredDataAdjusted.AsParallel().Count(element=> element.ResponseCode  == 200),
                    TotalInternal =  _parent.StructuredDataAdjusted.AsParallel().Where(element => element.IsInternal && element.ResponseCode == 200).Count(),
                    TotalExternal = _parent.StructuredDataAdjusted.AsParallel().Where(element => element.IsExternal && element.ResponseCode == 200).Count(),
                    Missing = _parent.PageLinks.AsParallel().Where(page => page.StructuredData is null && page.ResponseCode == 200).Count(),
                    MissingInternal =  _parent.PageLinks.AsParallel().Where(page => page.StructuredData is null && page.LinkType == LinkTypes.Internal && page.ResponseCode == 200).Count(),
                    MissingExternal = _parent.PageLinks.AsParallel().Where(page => page.StructuredData is null && (page.LinkType == LinkTypes.ExternalMain || page.LinkType == LinkTypes.ExternalSub) && page.ResponseCode == 200).Count(),
                    Duplicate = 0
                },
                new(){
                    Description = Term("description.siteMaps"),
                    TotalTotal = _parent.SiteMapHomeLinks,
                    TotalInternal=  adjustedPageInfos.Count(pageInfo => pageInfo.FileMap != null && pageInfo.FileMap.Id != 0 && pageInfo.LinkType == LinkTypes.Internal),
                    TotalExternal= 0,
                    Missing = 0,
                    MissingInternal= 0,
                    MissingExternal = 0,
                    Duplicate = 0
                },
                new(){
                    Description = Term("description.speeds"),
                    TotalTotal =  Resource.ToTarantulaModel().PageSpeedManager.GetCount,
                    TotalInternal= 0,
                    TotalExternal= 0,
                    Missing =  0,
                    MissingInternal= 0,
                    MissingExternal = 0,
                    Duplicate = 0
                },
                new(){
                    Description = Term("overview.customSearch"),
                    TotalTotal =  count?.Count ?? 0,
                    TotalInternal= 0,
                    TotalExternal= 0,
                    Missing =  0,
                    MissingInternal= 0,
                    MissingExternal = 0,
                    Duplicate = 0
                },
                new(){
                    Description = Term("analytics.analytics"),
                    TotalTotal =  ISRANConnectedAnalytics ? Resource.ToTarantulaModel().PageManager.GetAnalyticPageCount() : 0,
                    TotalInternal= 0,
                    TotalExternal= 0,
                    Missing =  0,
                    MissingInternal= 0,
                    MissingExternal = 0,
                    Duplicate = 0
                },
                new(){
                    Description = Term("analytics.analytics"),
                    TotalTotal =  ISRANConnectedSearchConsole ? _parent.SearchConsoleManager.GetLastCount() : 0,
                    TotalInternal= 0,
                    TotalExternal= 0,
                    Missing =  0,
                    MissingInternal= 0,
                    MissingExternal = 0,
                    Duplicate = 0
                }
            };

    }
}
