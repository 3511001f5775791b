/*
 * Holds the state of the Overview component: injected services, two nested row types, display
 * colors, the current selection, one list of RightPanelData per report category, and lists of
 * database links, pages, page infos and images. Every list field starts as an empty list rather
 * than null, so reading one before it is filled yields zero items. The category lists are declared
 * nullable, so a later assignment can still set them to null.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;
using System.Text.Json;
using Tarantula_MAUI.Models;
using TarantulaDb;

namespace Tarantula_MAUI.Views.UpperRight
{
    public partial class Overview : BaseComponent
    {
        /// <summary>
        /// Blazor fills [Inject] properties after the constructor runs and before initialization,
        /// so these are null only when read from the constructor. IFileSaver is the Community
        /// Toolkit service for writing a stream to a location the user picks.
        /// </summary>
        [Inject] private IFileSaver? FileSave { get; set; }
        [Inject] private Invoke? InvokeService { get; set; }
        [Inject] private NavigationManager? NavigationManager { get; set; }
        [Inject] private Invoke? Invoke { get; set; }

        /// <summary>
        /// Because this lock target is per instance, a lock on it only serializes threads that work
        /// on the same Overview object.
        /// </summary>
        private object locker = new();

        public class RightPanelData
        {
            public string? Type { get; set; }
            /// <summary>
            /// The key is an int and the value a double, packed into one KeyValuePair, so a row
            /// carries both numbers in one property.
            /// </summary>
            public KeyValuePair<int, double> PercentagAndCount { get; set; }
        }

        public class Externals
        {
            public string? Type { get; set; }
            public KeyValuePair<int, double> PercentagAndCount { get; set; }
        }

        private string CollapsedColor { get; set; } = "white";
        private string ExpandedColor { get; set; } = "white";
        private string HoverColor { get; set; } = "white";
        private bool IsAnimated { get; set; } = true;

        private List<RightPanelData> SelectedSection = new();
        private string? SelectedSec = string.Empty;
        public string? SectionValType { get; set; } = string.Empty;
        private string? SecExtraData = string.Empty;
        /// <summary>
        /// It starts at -1, which is outside every zero-based list index.
        /// </summary>
        private int SelectedRowIndex = -1;

        /// <summary>
        /// The outer map is safe for concurrent adds and lookups by int key. Each inner Dictionary
        /// is not, so concurrent writes to one inner map need their own guarding.
        /// </summary>
        private ConcurrentDictionary<int, Dictionary<string, string>> PageTitlesList { get; set; } = new();

        /// <summary>
        /// Each category list holds RightPanelData rows, each pairing a Type string with its two
        /// numbers.
        /// </summary>
        public List<RightPanelData>? Summary { get; set; } = new();
        public List<RightPanelData>? Internal { get; set; } = new();
        public List<RightPanelData>? External { get; set; } = new();
        public List<RightPanelData>? Security { get; set; } = new();
        public List<RightPanelData>? InternalExternal { get; set; } = new();
        public List<RightPanelData>? ResponseCodeInternal { get; set; } = new();
        public List<RightPanelData>? ResponseCodeExternal { get; set; } = new();
        public List<RightPanelData>? URL { get; set; } = new();
        public List<RightPanelData>? PageTitle { get; set; } = new();
        public List<RightPanelData>? MetaDescription { get; set; } = new();
        public List<RightPanelData>? MetaKeyword { get; set; } = new();
        public List<RightPanelData>? Heading { get; set; } = new();
        public List<RightPanelData>? PageHeadingH2 { get; set; } = new();
        public List<RightPanelData>? PageContent { get; set; } = new();
        public List<RightPanelData>? Image { get; set; } = new();
        public List<RightPanelData>? JavaScripts { get; set; } = new();
        public List<RightPanelData>? CanonicalLink { get; set; } = new();
        public List<RightPanelData>? Pagination { get; set; } = new();
        public List<RightPanelData>? Directive { get; set; } = new();
        public List<RightPanelData>? HrefLang { get; set; } = new();
        public List<RightPanelData>? JavaScript { get; set; } = new();
        public List<RightPanelData>? AMP { get; set; } = new();
        public List<RightPanelData>? Structured_Data { get; set; } = new();
        public List<RightPanelData>? SiteMaps { get; set; } = new();
        public List<RightPanelData>? Speed { get; set; } = new();
        public List<RightPanelData>? CustomSearch { get; set; } = new();
        public List<RightPanelData>? Analytics { get; set; } = new();
        public List<RightPanelData>? SearchConsole { get; set; } = new();

        /// <summary>
        /// These hold whole records from the database and crawler types, unlike the summary rows
        /// above.
        /// </summary>
        public List<TarantulaDb.LinkManager.Link> Links { get; set; } = new();
        public List<TarantulaDb.PageManager.Page> Pages { get; set; } = new();
        public List<Spider.Site.PageInfo> PageInfos { get; set; } = new();
        public List<TarantulaDb.PageImageManager.PageImage> Images { get; set; } = new();
    }
}
