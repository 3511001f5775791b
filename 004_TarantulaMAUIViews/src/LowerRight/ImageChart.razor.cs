/*
 * Computes five image-quality counts from the current crawl and sends them to a bar chart.
 * OnInitialized registers Timer_Elapsed under the chart area. OnAfterRenderAsync sets
 * IsFirstRender and runs ImageData once after the first render, and from then on each timer tick
 * reruns ImageData through InvokeAsync. ImageData refreshes the flattened Images list through
 * GetImages, then counts images that are too large or have alt or size problems, falling back to
 * simple per-image counts over Images if a query throws. CretedChart serializes the five
 * RightPanelData rows to JSON and passes them to InvokeService with the element id chartImage.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json;

namespace Tarantula_MAUI.Views.LowerRight;
public partial class ImageChart : BaseComponent
{
    /// <summary>
    /// Guards the replacement of Images in GetImages and the counting of each item in the fallback
    /// loop in ImageData.
    /// </summary>
    private object locker = new Object();

    [Inject] private Models.Invoke InvokeService { get; set; }
    [Inject] NavigationManager NavigationManager { get; set; }
    [Inject] Models.Invoke Invoke { get; set; }

    /// <summary>
    /// Rebuilt on every ImageData call with five rows in a fixed order, and that order is the order
    /// sent to the chart.
    /// </summary>
    public List<RightPanelData> Image { get; set; } = new List<RightPanelData>();
    /// <summary>
    /// Holds every PageImage from all PageImages entries in one list; the primary queries do not
    /// read it, only the catch fallback does.
    /// </summary>
    public List<TarantulaDb.PageImageManager.PageImage> Images { get; set; } = new List<TarantulaDb.PageImageManager.PageImage>();

    /// <summary>
    /// Stays false until the first render, and until then Timer_Elapsed does nothing.
    /// </summary>
    public bool IsFirstRender { get; set; }

    protected override void OnInitialized()
    {
        // Registers Timer_Elapsed under the Chart area so the counts are recomputed on ticks.
        Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.Chart); //Timer
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender == true)
        {
            // The flag is set before ImageData, so timer ticks from this point on may also call
            // ImageData.
            IsFirstRender = true;
            ImageData();
        }
    }
    /// <summary>
    /// This Gets Imaged and Alt Tag Data
    /// </summary>
    void GetImages()
    {
        // Images is replaced rather than modified, so a ToList snapshot taken earlier keeps the
        // old contents.
        lock (locker)
        {
            if (Controller.Spider != null)
                Images = Controller.Spider.PageImages.SelectMany(kv => kv.Value).ToList();
            else
                Images = new List<TarantulaDb.PageImageManager.PageImage>();
        }
    }
    /// <summary>
    /// This Function Gets Image Data
    /// </summary>
    void ImageData()
    {
        // With no spider nothing is computed and CretedChart is not called, so the chart is left
        // as it was.
        if (Controller.Spider != null)
        {
            GetImages();

            Image = new List<RightPanelData>();

            RightPanelData Over100 = new(); RightPanelData missAlt = new(); RightPanelData AltAttribute = new(); RightPanelData Alt100 = new(); RightPanelData MissingSizeAttributes = new();

            int over100Rows = 0; int missingAlt = 0; int missingAltAttribute = 0; int alt100Rows = 0; int missingSizeAttributes = 0;

            // Each alt or size count is taken per page on which a flagged image appears with a
            // link whose Id is not 0, not per distinct image; for example, one image lacking alt
            // text that appears on three such pages adds 3.
            try
            {
                // over 100 kb
                over100Rows = (Controller.Spider?.Links?.Values?.Where(x => x.Resource == TarantulaDb.LinkManager.Resource.Image && x.ImageSize > 100 * 1024))?.ToList().Count ?? 0;

                // Missing alt text
                List<TarantulaDb.PageImageManager.PageImage> missAltTextData = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value).Where(pageImage => pageImage.AltText).ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();

                // Keeps pages that contain at least one image flagged as missing alt text,
                // matching images by PageImage Id.
                List<Spider.Site.PageInfo> imagePages = Controller.Spider?.PageInfos.Values
                    .Where(pageInfo => pageInfo.Images.Any(imageTuple =>
                        missAltTextData.Any(missingAlt => missingAlt.Id == imageTuple.pageImage.Id)))
                        .ToList() ?? new List<Spider.Site.PageInfo>();

                // From those pages, takes the link of each flagged image, skipping null links and
                // links with Id 0; the number of links gathered is the Missing Alt Text figure.
                var missingAltEntries = imagePages.SelectMany(pageInfo =>
                    pageInfo.Images.Where(imageTuple =>
                        missAltTextData.Any(missingAlt => missingAlt.Id == imageTuple.pageImage.Id) &&
                        imageTuple.link != null &&
                        imageTuple.link != null &&
                        imageTuple.link.Id != 0)
                    .Select(imageTuple => imageTuple.link))
                    .ToList();


                missingAlt = missingAltEntries.Count;

                // Missing alt attribute
                List<TarantulaDb.PageImageManager.PageImage> missAltData = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value).Where(pageImage => string.IsNullOrEmpty(pageImage.Alt)).ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();

                // Same page and link steps as above, this time for images whose Alt is null or
                // empty.
                List<Spider.Site.PageInfo> imagePages2 = Controller.Spider?.PageInfos.Values
                    .Where(pageInfo => pageInfo.Images.Any(imageTuple =>
                        missAltData.Any(missingAlt => missingAlt.Id == imageTuple.pageImage.Id)))
                        .ToList() ?? new List<Spider.Site.PageInfo>();

                var missingAltEntries2 = imagePages2.SelectMany(pageInfo =>
                    pageInfo.Images.Where(imageTuple =>
                        missAltData.Any(missingAlt => missingAlt.Id == imageTuple.pageImage.Id) &&
                        imageTuple.link != null && imageTuple.link.Id != 0)
                    .Select(imageTuple => imageTuple.link))
                    .ToList();

                missingAltAttribute = missingAltEntries2.Count;

                // Alt text over 100 characters
                List<TarantulaDb.PageImageManager.PageImage> over100Data = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value).Where(pageImage => !string.IsNullOrEmpty(pageImage.Alt) && pageImage.Alt.Length > 100).ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();

                // Same steps for alt text longer than 100 characters: a 101-character Alt is
                // counted, and one of exactly 100 is not.
                List<Spider.Site.PageInfo> imagePages3 = Controller.Spider?.PageInfos.Values
                   .Where(pageInfo => pageInfo.Images.Any(imageTuple =>
                       over100Data.Any(missingAlt => missingAlt.Id == imageTuple.pageImage.Id)))
                       .ToList() ?? new List<Spider.Site.PageInfo>();

                var missingAltEntries3 = imagePages3.SelectMany(pageInfo =>
                    pageInfo.Images.Where(imageTuple =>
                        over100Data.Any(missingAlt => missingAlt.Id == imageTuple.pageImage.Id) &&
                        imageTuple.link != null && imageTuple.link.Id != 0)
                    .Select(imageTuple => imageTuple.link))
                    .ToList();

                alt100Rows = missingAltEntries3.Count;

                // Missing Size Attributes
                List<TarantulaDb.PageImageManager.PageImage> missSizeData = Controller.Spider?.PageImages?.SelectMany(kv => kv.Value).Where(pageImage => pageImage.MissingSizeAttributes).ToList() ?? new List<TarantulaDb.PageImageManager.PageImage>();

                // Same steps for images flagged by MissingSizeAttributes.
                List<Spider.Site.PageInfo> imagePages4 = Controller.Spider?.PageInfos.Values
                   .Where(pageInfo => pageInfo.Images.Any(imageTuple =>
                       missSizeData.Any(missingSize => missingSize.Id == imageTuple.pageImage.Id)))
                       .ToList() ?? new List<Spider.Site.PageInfo>();

                var missingAltEntries4 = imagePages4.SelectMany(pageInfo =>
                    pageInfo.Images.Where(imageTuple =>
                        missSizeData.Any(missingAlt => missingAlt.Id == imageTuple.pageImage.Id) &&
                        imageTuple.link != null && imageTuple.link.Id != 0)
                    .Select(imageTuple => imageTuple.link))
                    .ToList();

                missingSizeAttributes = missingAltEntries4.Count;
            }
            catch (Exception e)
            {
                // The fallback counts each PageImage once, however many pages show it, and
                // iterates over a ToList snapshot of Images.
                foreach (var item in Images.ToList())
                {
                    lock (locker)
                    {
                        // Size here is compared in bytes (102400 = 100 * 1024), as the primary
                        // query compares ImageSize.
                        if (item.Size > 102400)  //100 kb
                            over100Rows++;
                        if (item.AltText == true)
                            missingAlt++;
                        if (string.IsNullOrEmpty(item.Alt))
                            missingAltAttribute++;
                        // Checking for null or empty first means Alt.Length is read only on a
                        // non-empty string.
                        if (!string.IsNullOrEmpty(item.Alt))
                        {
                            if (item.Alt.Length > 100)
                                alt100Rows++;
                        }
                        if (item.MissingSizeAttributes == true)
                            missingSizeAttributes++;
                    }
                }
            }

            // The Type strings become the bar labels; with default JsonSerializer settings this
            // row serializes as {"Type":"Over 100kb","Count":3} when three images are over the
            // limit.
            Over100.Type = "Over 100kb"; Over100.Count = over100Rows;
            Image.Add(Over100);

            missAlt.Type = "Missing Alt Text";  missAlt.Count = missingAlt;
            Image.Add(missAlt);

            AltAttribute.Type = "Missing Alt Attribute"; AltAttribute.Count = missingAltAttribute;
            Image.Add(AltAttribute);

            Alt100.Type = "Alt Text Over 100 Characters";  Alt100.Count = alt100Rows;
            Image.Add(Alt100);

            MissingSizeAttributes.Type = "Missing Size Attributes"; MissingSizeAttributes.Count = missingSizeAttributes;
            Image.Add(MissingSizeAttributes);

            // Called only after all five rows are added, so the chart receives the full set.
            CretedChart(Image);
        }
    }
    /// <summary>
    /// This methos converts to json and send json to invoke
    /// </summary>
    /// <param name="imageData"></param>
    void CretedChart(List<RightPanelData> imageData)
    {
        // Default serializer options keep the property names Type and Count exactly as declared.
        string imageDataJson = JsonSerializer.Serialize(imageData);
        InvokeService.createBarChart("chartImage", imageDataJson);
    }

    /// <summary>
    /// One bar of the chart: a label and its count.
    /// </summary>
    public class RightPanelData
    {
        public string Type { get; set; }
        public int Count { get; set; }
    }
    void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Ticks may arrive on a thread other than the renderer's, so InvokeAsync runs the rerender
        // and the recount on the component's dispatcher.
        if (IsFirstRender == true)
            InvokeAsync(() => { StateHasChanged(); ImageData(); });
    }
}
