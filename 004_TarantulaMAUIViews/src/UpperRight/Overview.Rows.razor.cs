/*
 * Builds the image rows of the overview's right panel, and gives each panel section a small helper
 * that turns a count and a label into a row. ImageData counts five image issues from the spider's
 * crawl data. These are links over 100 KB, images with the AltText flag set, empty alt, alt over
 * 100 characters, and missing size attributes. If any of those queries throws, it recounts from
 * the Images collection instead. Each Add helper passes its row, count and label to GetData and
 * appends the returned row to its section's list, so a list such as Image must exist before its
 * helper runs.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;
using System.Linq;
using TarantulaDb;
using static Spider.Site;
using static TarantulaDb.LinkManager;

namespace Tarantula_MAUI.Views.UpperRight
{
    public partial class Overview
    {
        /// <summary>
        /// Calls GetImages first so Images is ready for the fallback path. It then replaces Image
        /// with a fresh list so that calling this again does not pile up duplicate rows; the other
        /// section lists are not reset here.
        /// </summary>
        void ImageData()
        {
            GetImages();
            Image = new List<RightPanelData>();
            RightPanelData overOneHundredKB = new RightPanelData();
            RightPanelData missAltText = new RightPanelData();
            RightPanelData missAltAttribute = new RightPanelData();
            RightPanelData altTextOverHundred = new RightPanelData();
            RightPanelData missingSize = new RightPanelData();

            int imagesOverOneHundredKB = 0;
            int imagesMissingAltText = 0;
            int imagesMissingAltAttribute = 0;
            int imagesAltTextOverOneHundredChar = 0;
            int imagesMissingSize = 0;

            // Any null along a ?. chain gives 0 or an empty list rather than an exception, so only
            // a failure inside a query reaches the catch.
            try
            {
                // Counts link entries whose resource type is Image and whose ImageSize is strictly
                // over 102400 bytes. An image of exactly 102400 bytes is not counted; one of
                // 102401 bytes is.
                imagesOverOneHundredKB = Controller.Spider?.Links?.Values?.Where(x => x.Resource == Resource.Image && x.ImageSize > 100 * 1024).ToList()?.Count() ?? 0;
                // Flattens every page's image list and keeps the entries whose AltText flag is
                // set; only their Ids are used in the next two steps.
                var missAltTextData = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value)?.Where(pageImage => pageImage.AltText)?.ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();
                // Narrows the pages to those that reference at least one flagged image, matching
                // on the tuple's Item3.Id, so the counting step scans fewer pages.
                var missImg = Controller.Spider?.PageInfos?.Values?.Where(pageInfo => pageInfo.Images.Any(imageTuple => missAltTextData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))?.ToList() ?? new List<PageInfo>();
                // Counts image tuples, not distinct images: a flagged image referenced by three
                // pages adds 3. Tuples whose Item1 is null or has Id 0 are skipped.
                imagesMissingAltText = missImg?.SelectMany(pageInfo => pageInfo.Images.Where(imageTuple => missAltTextData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id && imageTuple.Item1 != null && imageTuple.Item1 != null && imageTuple.Item1.Id != 0)).Select(imageTuple => imageTuple.Item1)).ToList()?.Count() ?? 0;


                // Same three steps as above, but an image is flagged when its Alt is null or
                // empty.
                var missAltData = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value)?.Where(pageImage => string.IsNullOrEmpty(pageImage.Alt))?.ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();
                var missImg1 = Controller.Spider?.PageInfos?.Values?.Where(pageInfo => pageInfo.Images.Any(imageTuple => missAltData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))?.ToList() ?? new List<PageInfo>();
                imagesMissingAltAttribute = missImg1?.SelectMany(pageInfo => pageInfo.Images.Where(imageTuple => missAltData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id&& imageTuple.Item1 != null && imageTuple.Item1 != null && imageTuple.Item1.Id != 0) ).Select(imageTuple => imageTuple.Item1)).ToList()?.Count() ?? 0;

                // Alt must be non-empty and longer than 100 characters, so a 100-character alt is
                // not counted and a 101-character one is.
                var over100Data = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value)?.Where(pageImage => !string.IsNullOrEmpty(pageImage.Alt) && pageImage.Alt.Length > 100)?.ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();
                var missImg2 = Controller.Spider?.PageInfos?.Values?.Where(pageInfo => pageInfo.Images.Any(imageTuple => over100Data.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))?.ToList() ?? new List<PageInfo>();
                imagesAltTextOverOneHundredChar = missImg2?.SelectMany(pageInfo => pageInfo.Images.Where(imageTuple => over100Data.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id && imageTuple.Item1 != null && imageTuple.Item1.Id != 0)).Select(imageTuple => imageTuple.Item1)).ToList()?.Count() ?? 0;

                // Same three steps, flagging images whose MissingSizeAttributes is set.
                var missSizeData = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value)?.Where(pageImage => pageImage.MissingSizeAttributes )?.ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();
                var missImg3 = Controller.Spider?.PageInfos?.Values?.Where(pageInfo => pageInfo.Images.Any(imageTuple => missSizeData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id)))?.ToList() ?? new List<PageInfo>();
                imagesMissingSize = missImg3?.SelectMany(pageInfo => pageInfo.Images.Where(imageTuple => missSizeData.Any(missingAlt => missingAlt.Id == imageTuple.Item3.Id && imageTuple.Item1 != null && imageTuple.Item1.Id != 0)).Select(imageTuple => imageTuple.Item1)).ToList()?.Count() ?? 0;
            }
            catch (Exception ex)
            {
                // On any exception the counts come from Images instead, adding at most one per
                // image, with no per-page multiplication. ToList makes the loop iterate a new list
                // rather than Images itself.
                foreach (var i in Images.ToList())
                {
                    // Each image's checks run while holding locker.
                    lock (locker)
                    {
                        // Here the test uses the image's Size, where the query path used the
                        // link's ImageSize. The threshold is the same: strictly over 102400 bytes.
                        if (i.Size > (1024 * 100))
                        {
                            imagesOverOneHundredKB++;
                        }
                        if (i.AltText)
                        {
                            imagesMissingAltText++;
                        }
                        // An image with empty Alt is counted here and never in the over-100 check
                        // below, because that check requires a non-empty Alt.
                        if (string.IsNullOrEmpty(i.Alt))
                        {
                            imagesMissingAltAttribute++;
                        }
                        if (!string.IsNullOrEmpty(i.Alt) && i.Alt.Length > 100)
                        {
                            imagesAltTextOverOneHundredChar++;
                        }
                        if (i.MissingSizeAttributes)
                        {
                            imagesMissingSize++;
                        }
                    }
                }
            }

            // Rows are appended in this fixed order, which is the order they hold in Image. A Term
            // lookup that returns null becomes an empty label.
            AddImage(overOneHundredKB, imagesOverOneHundredKB, Term("overviewCS.image-over-100kb") ?? "");
            AddImage(missAltText, imagesMissingAltText, Term("overviewCS.image-missing-alt-text") ?? "");
            AddImage(missAltAttribute, imagesMissingAltAttribute, Term("overviewCS.image-missing-alt-attribute") ?? "");
            AddImage(altTextOverHundred, imagesAltTextOverOneHundredChar, Term("overviewCS.image-alt-text-over-100-characters") ?? "");
            AddImage(missingSize, imagesMissingSize, Term("overviewCS.image-missing-size-attributes") ?? "");
        }
        /// <summary>
        /// Every Add helper has the same shape. GetData builds or fills the row from the count and
        /// label, and the object it returns, not necessarily the one passed in, is appended to the
        /// section list. Reassigning the parameter does not affect the caller's variable.
        /// </summary>
        void AddHREFLang(RightPanelData hreflangData, int count, string type)
        {
            hreflangData = GetData(hreflangData, count, type);
            HrefLang.Add(hreflangData);
        }
        void AddDirective(RightPanelData directive, int count, string type)
        {
            directive = GetData(directive, count, type);
            Directive.Add(directive);
        }
        void AddAMP(RightPanelData ampData, int count, string type)
        {
            ampData = GetData(ampData, count, type);
            AMP.Add(ampData);
        }
        void AddSummary(RightPanelData summaryData, int count, string type)
        {
            summaryData = GetData(summaryData, count, type);
            Summary.Add(summaryData);
        }
        void AddInternal(RightPanelData internalData, int count, string type)
        {
            internalData = GetData(internalData, count, type);
            Internal.Add(internalData);
        }
        void AddExternal(RightPanelData externalData, int count, string type)
        {
            externalData = GetData(externalData, count, type);
            External.Add(externalData);
        }
        void AddSecurity(RightPanelData securityData, int count, string type)
        {
            securityData = GetData(securityData, count, type);
            Security.Add(securityData);
        }
        void AddResponseCodeInternalExternal(RightPanelData internalExternalData, int count, string type)
        {
            internalExternalData = GetData(internalExternalData, count, type);
            InternalExternal.Add(internalExternalData);
        }
        void AddResponseCodeInternal(RightPanelData internalRData, int count, string type)
        {
            internalRData = GetData(internalRData, count, type);
            ResponseCodeInternal.Add(internalRData);
        }
        void AddResponseCodeExternal(RightPanelData externalRData, int count, string type)
        {
            externalRData = GetData(externalRData, count, type);
            ResponseCodeExternal.Add(externalRData);
        }
        void AddURL(RightPanelData urlData, int count, string type)
        {
            urlData = GetData(urlData, count, type);
            URL.Add(urlData);
        }
        void AddPageTitle(RightPanelData pageTitleData, int count, string type)
        {
            pageTitleData = GetData(pageTitleData, count, type);
            PageTitle.Add(pageTitleData);
        }
        /// <summary>
        /// Apart from the console write for a positive count, this works like the other helpers.
        /// The row appended depends only on GetData's result.
        /// </summary>
        void AddMetaDiscrp(RightPanelData metaDisData, int count, string type)
        {
            if(count > 0)
            {
                Console.WriteLine("");
            }
            metaDisData = GetData(metaDisData, count, type);
            MetaDescription.Add(metaDisData);
        }
        void AddMetaKey(RightPanelData metaKeyData, int count, string type)
        {
            metaKeyData = GetData(metaKeyData, count, type);
            MetaKeyword.Add(metaKeyData);
        }
        void AddHeadings(RightPanelData headingsH1Data, int count, string type)
        {
            headingsH1Data = GetData(headingsH1Data, count, type);
            Heading.Add(headingsH1Data);

        }
        void AddContent(RightPanelData contentData, int count, string type)
        {
            contentData = GetData(contentData, count, type);
            PageContent.Add(contentData);
        }
        void AddPagination(RightPanelData paginationData, int count, string type)
        {
            paginationData = GetData(paginationData, count, type);
            Pagination.Add(paginationData);
        }

        /// <summary>
        /// In this file it is called by ImageData, which recreates Image just before the five
        /// calls.
        /// </summary>
        void AddImage(RightPanelData imageData, int count, string type)
        {
            imageData = GetData(imageData, count, type);
            Image.Add(imageData);
        }
        void AddJavaScript(RightPanelData js, int count, string type)
        {
            js = GetData(js, count, type);
            JavaScripts.Add(js);
        }
        void AddCanonicals(RightPanelData canonicalsData, int count, string type)
        {
            canonicalsData = GetData(canonicalsData, count, type);
            CanonicalLink.Add(canonicalsData);
        }
    }

}
