/*
 * Shows the crawler's errors in a virtualized table, reloads them from a timer registered through
 * Globals, filters them with a main search box and an advanced search dialog, and exports the
 * shown rows as a CSV file. GetErrors takes the spider's list as the unfiltered source in
 * ErrorsCopy. Once a search has run, it stores a filtered list in Errors, which the table, row
 * numbers, keyboard selection and export all read. The advanced search keeps numbered groups
 * joined by OR, each a list of SearchSection conditions joined by AND, and MatchesSearchCriteria
 * evaluates them for one error at a time. The main box writes its text into the first condition of
 * group 1, and the dialog's OK button writes a summary of every condition back into the box.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System.Text;

namespace Tarantula_MAUI.Views.MainArea
{
    /// <summary>
    /// All markup comes from BuildRenderTree at the end of the class, whose buttons and inputs call
    /// the search, selection and export methods and write into the fields below.
    /// </summary>
    public class Issues : BaseComponent
    {
        /// <summary>
        /// Used by ExportCSV to save the generated file through the platform's save dialog before
        /// the download and toast happen.
        /// </summary>
        [Inject]
        private CommunityToolkit.Maui.Storage.IFileSaver FileSave { get; set; }

        /// <summary>
        /// Script bridge used here for table resizing, clearing row highlighting, the file download
        /// and toast messages.
        /// </summary>
        [Inject]
        private Models.Invoke InvokeService { get; set; }

        /// <summary>
        /// Set by either search button and not reset anywhere in this class; while true, GetErrors
        /// and ApplyAtsSearch show a filtered list instead of the full one.
        /// </summary>
        private bool IsSearchButtonClicked { get; set; }

        /// <summary>
        /// Index into Errors of the row chosen by keyboard or click; -1 means none yet, so ArrowUp
        /// then does nothing and ArrowDown moves to row 0.
        /// </summary>
        private int SelectedRowIndex = -1;

        /// <summary>
        /// Rows the table shows and the export writes: either the spider's list itself or a new
        /// filtered list.
        /// </summary>
        private List<TarantulaDb.ErrorManager.Error> Errors { get; set; } = new();

        /// <summary>
        /// Assigned the spider's list object itself, so it holds the full set that each filter
        /// starts from, including errors added after the search ran.
        /// </summary>
        private List<TarantulaDb.ErrorManager.Error> ErrorsCopy { get; set; } = new();

        /// <summary>
        /// Highest group key handed out so far; AddOrSearchSection increments it before adding, so
        /// a key is not reused after Reset or a delete.
        /// </summary>
        private int CounterForAts { get; set; } = 1;

        /// <summary>
        /// Bound to the header's search box; after OK in the dialog it holds the summary of all
        /// conditions instead of typed text.
        /// </summary>
        private string SearchInput { get; set; } = string.Empty;
        // The summary of the advanced search last written into the main search box.
        private string UpdateToMainSearchInputField;

        /// <summary>
        /// Scratch buffer for BuildStringForMainSearchField, emptied at the end of each call so
        /// summaries do not pile up.
        /// </summary>
        private StringBuilder AtsSearchCriterionAsString { get; set; } = new();
        /// <summary>
        /// Advanced search state: key is the OR group number, value the AND conditions of that
        /// group. Group 1 is created in the constructor and is never removed, because
        /// DeleteOrSearchSection ignores key 1 and Reset removes only the largest key while more
        /// than one group remains; each group also keeps at least one condition. MainSearch and
        /// MatchesSearchCriteria index group 1 directly and rely on both rules.
        /// </summary>
        private Dictionary<int, List<SearchSection>> KeyValuePairOfAts { get; set; } = new();

        [Inject]
        NavigationManager NavigationManager { get; set; }
        [Inject]
        Models.Invoke Invoke { get; set; }

        /// <summary>
        /// Filled by the element reference capture on the table in BuildRenderTree and passed to
        /// the script call that clears row highlighting.
        /// </summary>
        ElementReference internalTableRef;

        /// <summary>
        /// Id of the highlighted error; each row compares its own Id against it while rendering to
        /// get the selected class.
        /// </summary>
        private long SelectedLinkId;

        public Issues()
        {
            // Seeds group 1 with one default condition (Information, Contains, empty text) to
            // match the starting value of CounterForAts, which is the lone blank Contains state
            // that MatchesSearchCriteria treats as matching everything.
            KeyValuePairOfAts.Add(CounterForAts, new List<SearchSection> { new SearchSection { } });
        }
        protected override void OnInitialized()
        {
            // Hooks the reload to the main area's timer so each elapsed tick calls GetErrors, then
            // loads once at once so the first render already has rows.
            Globals.ConnectTimer(Timer_Elapsed, Globals.Areas.MainArea);
            GetErrors();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The table with id issuesSection exists in the DOM only after the first render,
                // so the resize script is attached then, and only once.
                await InvokeService.MakeTableResize("issuesSection");
            }
        }

        private void GetErrors()
        {
            // Without a crawler, as after Clear, the lists are emptied.
            if (Controller.Spider is null)
            {
                Errors = new();
                ErrorsCopy = new();
                // GetErrors also runs from the timer callback, outside the renderer's context, so
                // re-rendering is queued through InvokeAsync rather than calling StateHasChanged
                // directly.
                InvokeAsync(StateHasChanged);
            }
            else
            {
                // Both fields point at the crawler's own list; Errors is swapped for a filtered
                // list just below when a search is active, while ErrorsCopy keeps the full list.
                Errors = Controller.Spider.Errors;

                ErrorsCopy = Controller.Spider.Errors;

                if (IsSearchButtonClicked)
                {
                    // Reapplies the active search on every reload, so errors the crawler finds
                    // after the search was run are filtered the same way.
                    Errors = Errors.Where(link => MatchesSearchCriteria(link, KeyValuePairOfAts)).ToList();
                }

                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
        }

        // This function returns a string as a CSV to the ExportCsv() function
        private string GenerateCSVString(List<TarantulaDb.ErrorManager.Error> errors)
        {
            // Column headings use the same terms as the table header, so the file follows the
            // current language.
            StringBuilder csvBuilder = new StringBuilder();

            // Adding the header to the CSV
            csvBuilder.AppendLine($"{Term("issues.table-head-message")},{Term("issues.table-head-information")},{Term("issues.table-head-stack")}");

            // Iterating through each error and creating a CSV string
            foreach (var error in errors)
            {
                // Each field is wrapped in double quotes with inner quotes doubled, so commas and
                // line breaks stay inside one field: the text say "x" is written as "say ""x""". A
                // null field becomes an empty quoted field.
                csvBuilder.AppendLine($"\"{error.Message?.Replace("\"", "\"\"")}\",\"{error.Information?.Replace("\"", "\"\"")}\",\"{error.Stack?.Replace("\"", "\"\"")}\"");
            }

            return csvBuilder.ToString();
        }

        // This function will trigger when the user click on export button
        // This function will GenerateCSVString with use of Error object as a parameter and the string is automatically converted as a CSV file and the pop up menu is given to the user to save in a particular directory.
        private async Task ExportCSV()
        {
            // Generated CSV string from the Error data
            string csv = GenerateCSVString(Errors);

            // Generating a unique filename with current DataTime value
            string fileName = $"{Term("issues.export-filename")}" + " " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

            //Convert the string into a byte array
            byte[] csvBytes = System.Text.Encoding.UTF8.GetBytes(csv);

            // Errors is exported, so an active search limits the file to the rows on screen; the
            // using block disposes the stream after the save and download calls finish.
            using (var memoryStream = new MemoryStream(csvBytes))
            {
                // Shows the platform save dialog; when the result does not report success, neither
                // the download nor the success toast happens.
                var result = await FileSave.SaveAsync(fileName, memoryStream);
                if (result.IsSuccessful)
                {
                    // The same bytes and file name go to the script download as well, followed by
                    // a success toast.
                    await InvokeService.DownloadFile(fileName, csvBytes);
                    await InvokeService.ToastAlert($"{Term("issues.export-alert-exportsucceed")}", $"{Term("issues.export-alert-exported")}", "success");
                }
            }
        }

        // This function is use to retrieve search input from the landing page search field if the Key is equivalent to 1
        private void MainSearch(int key)
        {
            // Marks a search as active before filtering, so later timer reloads in GetErrors keep
            // applying it.
            IsSearchButtonClicked = true;

            // Key 1 always exists, so for the header's search button, which passes 1, this check
            // holds.
            if (KeyValuePairOfAts.ContainsKey(key))
            {
                // Retrieve first SearchRecords Object
                var SearchRecords = KeyValuePairOfAts[key].FirstOrDefault();

                // Only the text is copied; the condition keeps its own column and type, by default
                // Information and Contains, so the main box searches the Information column unless
                // the dialog changed it. FirstOrDefault is not null because a group never loses
                // its last condition. The summary of the advanced search is not search text, so
                // while the box shows it the conditions stay as they are.
                if (SearchInput != UpdateToMainSearchInputField)
                    SearchRecords.SearchInputATS = SearchInput;
            }

            // Filters the full list by every group, not just group 1, so conditions set in the
            // dialog still apply together with the main box text.
            ApplyAtsSearch();
        }

        // This function is called when the user presses the OR button or (plus button)
        // this function create a new SERACH option
        private void AddOrSearchSection()
        {
            // Incrementing the key for the next section
            CounterForAts++;

            // The new group starts with one default condition; the click's re-render shows it as a
            // new block in the dialog.
            KeyValuePairOfAts.Add(CounterForAts, new List<SearchSection> { new SearchSection { } });
        }

        // this function is called when the user presses the delete Or button
        // this function deletes the OR section
        private void DeleteOrSearchSection(int key)
        {
            // Group 1 is kept so the main box always has a condition to write into; other keys are
            // removed without renumbering, so keys can have gaps.
            if (key > 1)
            {
                KeyValuePairOfAts.Remove(key);
            }
        }

        // this function is called when the user presses the Add button (plus button)
        // this function adds the AND section and allows the user to filter the search results further
        private void AddAndSearchSection(int key)
        {
            // Appends a blank default condition; it does not copy the values of the row whose
            // button was pressed.
            KeyValuePairOfAts[key].Add(new SearchSection { });
        }

        // this function is called when the user presses the delete And button
        // this function deletes the AND section
        private void DeleteAndSearchSection(KeyValuePair<int, List<SearchSection>> keyValuePair, SearchSection searchSection)
        {
            // keyValuePair.Value is the group's list itself, so the count is current; refusing to
            // remove the last condition keeps FirstOrDefault in MainSearch non-null and every
            // group with at least one AND result.
            if (keyValuePair.Value.Count > 1)
            {
                KeyValuePairOfAts[keyValuePair.Key].Remove(searchSection);
            }
        }

        // This function is called when the user presses the reset button
        private void Reset()
        {
            if (KeyValuePairOfAts.Keys.Count > 1)
            {
                // One group per press, the one with the largest key and never group 1; the
                // remaining conditions and the current filter stay as they are until OK or Search
                // is pressed again.
                KeyValuePairOfAts.Remove(KeyValuePairOfAts.Keys.Max());
            }
        }

        // This function is called when the user presses OK button in Ats
        private void HandleSearchButtonClick()
        {
            // Order matters: the filter runs first, then the summary goes into SearchInput and
            // UpdateToMainSearchInputField, so a later main search recognizes the summary and does
            // not copy it into group 1 as search text.
            IsSearchButtonClicked = true;

            ApplyAtsSearch();

            BuildStringForMainSearchField(KeyValuePairOfAts);
        }

        // This function is called to apply the current search filters
        private void ApplyAtsSearch()
        {
            // Without a crawler there is nothing to filter, and before any search the full list
            // stays shown.
            if (Controller.Spider is not null && IsSearchButtonClicked)
            {
                // Starts from ErrorsCopy, not from the already filtered Errors, so both narrowing
                // and widening a search work.
                Errors = ErrorsCopy.Where(link => MatchesSearchCriteria(link, KeyValuePairOfAts)).ToList();
            }
        }

        // This function sets the Search field to the current search criteria as a string
        private void BuildStringForMainSearchField(Dictionary<int, List<SearchSection>> keyValuePairsOfATS)
        {

            // Walks groups and their conditions in the dictionary's enumeration order, producing
            // text such as [Message] Contains 'time' OR ([Stack] StartsWith 'at') And
            // ([Information] Equal 'x').
            foreach (KeyValuePair<int, List<SearchSection>> orSections in keyValuePairsOfATS)
            {
                foreach (SearchSection SearchSection in orSections.Value)
                {
                    // A lone condition is written bare; conditions in a group of two or more are
                    // each wrapped in parentheses.
                    if (orSections.Value.Count == 1)
                    {
                        AtsSearchCriterionAsString.Append($"[{SearchSection.SearchColumn}] {SearchSection.SearchType} '{SearchSection.SearchInputATS}'");
                    }
                    else
                    {
                        AtsSearchCriterionAsString.Append($"([{SearchSection.SearchColumn}] {SearchSection.SearchType} '{SearchSection.SearchInputATS}')");
                    }

                    // SearchSection does not override equality, so this compares references and
                    // puts And between conditions but not after the last one.
                    if (SearchSection != orSections.Value.Last())
                    {
                        AtsSearchCriterionAsString.Append(" And ");
                    }
                }
                // Appends OR after a group whose key is below the number of groups: with keys 1, 2
                // and 3 it follows groups 1 and 2 but not 3.
                if (orSections.Key < keyValuePairsOfATS.Count)
                {
                    AtsSearchCriterionAsString.Append(" OR ");
                }
            }

            // The summary replaces the box text and is remembered so MainSearch can tell it apart
            // from typed text.
            UpdateToMainSearchInputField = AtsSearchCriterionAsString.ToString();

            SearchInput = UpdateToMainSearchInputField;

            // The builder is a field reused between calls, so it has to be emptied here.
            AtsSearchCriterionAsString.Clear();
        }

        /// <summary>
        /// An error passes when every condition of at least one group holds. Text comparisons
        /// lowercase both the column and the input, so they ignore case. An unknown column, or a
        /// regex or number that does not parse, returns false for the whole error at once, even if
        /// another group would have matched.
        /// </summary>
        private bool MatchesSearchCriteria(TarantulaDb.ErrorManager.Error link, Dictionary<int, List<SearchSection>> keyValuePair)
        {
            var andResults = new List<bool>();

            var orResults = new List<bool>();

            // Extract the search input from the keyValuePair
            string searchInput = keyValuePair[1].FirstOrDefault()?.SearchInputATS?.ToString();

            // Check if every OR section has a condition for the Indexable search column
            bool isAnyKeyContainsColumnIndexable = keyValuePair.Values.All(searchSections => searchSections.Any(section => section.SearchColumn == "Indexable"));

            // A lone Contains condition with no text, the state the view opens in, matches every error

            if (keyValuePair.Count == 1 && keyValuePair[1].Count == 1 && keyValuePair[1][0].SearchType == "Contains" && searchInput == "" && !isAnyKeyContainsColumnIndexable)
            {
                // Needed because the Contains case below adds false for empty text; without it,
                // pressing Search in the freshly opened view with nothing typed would hide every
                // error. A blank Contains inside a larger query still fails.
                return true;
            }

            // Iterate through each search section in the dictionary
            foreach (var kvp in keyValuePair)
            {
                // Each condition adds one entry to andResults, and the group passes only when all
                // of its entries are true.
                foreach (var searchSection in kvp.Value)
                {
                    // Convert the search input to lowercase for case-insensitive comparison
                    string searchInputAsString = searchSection.SearchInputATS?.ToLower();

                    // Initialize columnValueAsString with an empty string
                    string columnValueAsString = "";

                    // Determine the value to search based on the search column
                    switch (searchSection.SearchColumn)
                    {
                        // Both sides are lowercased, so Equal compares 'Timeout' and 'TIMEOUT' as
                        // the same text.
                        case "Message":
                            columnValueAsString = link.Message.ToLower();
                            break;
                        case "Information":
                            columnValueAsString = link.Information.ToLower();
                            break;
                        case "Stack":
                            columnValueAsString = link.Stack.ToLower();
                            break;
                        default:
                            // Returns from the whole method, so an unknown column fails the error
                            // for all groups, not just this one.
                            return false; // Invalid search column
                    }

                    // Based on the search type, check if the columnValueAsString matches the search input
                    switch (searchSection.SearchType)
                    {
                        case "Contains":
                            // Empty or null text gives false instead of true, since every string
                            // contains the empty string; that keeps a blank Contains row from
                            // matching everything.
                            if(!string.IsNullOrEmpty(searchInputAsString))
                                andResults.Add(columnValueAsString.Contains(searchInputAsString));
                            else
                                andResults.Add(false);
                            break;
                        case "DoNotContain":
                            andResults.Add(!columnValueAsString.Contains(searchInputAsString));
                            break;
                        case "Equal":
                            // Compared after lowercasing, so Equal and DoNotEqual ignore case.
                            andResults.Add(columnValueAsString == searchInputAsString);
                            break;
                        case "DoNotEqual":
                            andResults.Add(columnValueAsString != searchInputAsString);
                            break;
                        case "MatchesRegex":
                            // The input is a regular expression, not literal text: 'a.c' also
                            // matches 'abc'. A pattern that does not parse fails the error, as a
                            // number that does not parse does below.
                            try { andResults.Add(System.Text.RegularExpressions.Regex.IsMatch(columnValueAsString, searchInputAsString, System.Text.RegularExpressions.RegexOptions.IgnoreCase)); }
                            catch (ArgumentException) { return false; }
                            break;
                        case "DoesNotMatchesRegex":
                            // The negation of MatchesRegex, but a pattern that does not parse
                            // still fails the error instead of passing it.
                            try { andResults.Add(!System.Text.RegularExpressions.Regex.IsMatch(columnValueAsString, searchInputAsString, System.Text.RegularExpressions.RegexOptions.IgnoreCase)); }
                            catch (ArgumentException) { return false; }
                            break;
                        case "StartsWith":
                            // StartsWith and EndsWith use the lowercased values, so a message
                            // starting with 'Timeout' passes StartsWith 'time'.
                            andResults.Add(columnValueAsString.StartsWith(searchInputAsString));
                            break;
                        case "DoesNotStartWith":
                            andResults.Add(!columnValueAsString.StartsWith(searchInputAsString));
                            break;
                        case "EndsWith":
                            andResults.Add(columnValueAsString.EndsWith(searchInputAsString));
                            break;
                        case "DoesNotEndWith":
                            andResults.Add(!columnValueAsString.EndsWith(searchInputAsString));
                            break;
                        case "LessThan":
                            // Both the column text and the input must parse as numbers in the
                            // current culture: column '12' LessThan input '20' adds true, while
                            // column 'abc' leaves the method with false.
                            if (double.TryParse(columnValueAsString, out double columnValue) && double.TryParse(searchInputAsString, out double searchValue))
                            {
                                andResults.Add(columnValue < searchValue);
                            }
                            else
                                return false; // Return false if parsing fails
                            break;
                        case "GreaterThan":
                            // Same parsing rule as LessThan; column '5' GreaterThan input '3' adds
                            // true.
                            if (double.TryParse(columnValueAsString, out double num1) && double.TryParse(searchInputAsString, out double num2))
                            {
                                andResults.Add(num1 > num2);
                            }
                            else
                            {
                                return false; // Return false if parsing fails
                            }
                            break;
                        case "IsEmpty":
                            // The input is ignored here; the lowercased column text is not null at
                            // this point, so only an empty column passes IsEmpty.
                            andResults.Add(string.IsNullOrEmpty(columnValueAsString));
                            break;
                        case "IsNotEmpty":
                            andResults.Add(!string.IsNullOrEmpty(columnValueAsString));
                            break;
                        default:
                            // A type not listed above acts like Contains, but without the
                            // empty-text check.
                            andResults.Add(columnValueAsString.Contains(searchInputAsString));
                            break;
                    }
                }
                // All is true for an empty list, but a group always keeps at least one condition,
                // so this reflects real results.
                if (andResults.All(result => result))
                {
                    orResults.Add(true);
                }
                // The same list is reused for each group, so it is emptied before the next one.
                andResults.Clear();
            }
            // OR across groups: a single passing group is enough.
            return orResults.Any(result => result);
        }
        public int? GetRowNumber(object element)
        {
            var list = Errors;
            if (list == null)
                return null;

            // Finds the error's position by reference, so the third error gives index 2 and row
            // number 3. An element missing from the list counts every item and gives Count + 1.
            // Each call walks the list from the start.
            var index = list.TakeWhile(x => !ReferenceEquals(x, element)).Count();
            return index + 1;
        }

        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs? e)
        {
            // Each timer tick reloads the list and reapplies any active search.
            GetErrors();
        }

        public void ShowResultOnAllTabs(long linkId)
        {
            // Stored first, so the next render marks the row with this Id even when its index is
            // not found.
            SelectedLinkId = linkId;

            // Asks the script side to clear the row highlighting in the captured table before the
            // new selection renders.
            InvokeService.RemoveSelectedClassFromAllRows(internalTableRef);

            // FindIndex gives the first row with this Id; when the row is not in the current list,
            // SelectedRowIndex keeps its old value.
            var getIndex = Errors.FindIndex(link => link.Id == linkId);

            if (getIndex != -1)
            {
                SelectedRowIndex = getIndex;
            }
        }

        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Keeps the index within 0 to Errors.Count - 1; from the starting -1, ArrowUp does
            // nothing and ArrowDown selects row 0. Key events reach this handler from focused
            // rows.
            if (e.Key == "ArrowUp" && SelectedRowIndex > 0)
            {
                SelectedRowIndex--;
                FocusRow(SelectedRowIndex);
            }
            else if (e.Key == "ArrowDown" && SelectedRowIndex < Errors.Count - 1)
            {
                SelectedRowIndex++;
                FocusRow(SelectedRowIndex);
            }
        }

        private void FocusRow(int selectedRowIndex)
        {
            // Errors may have been replaced by a shorter list since the index was set, so the
            // bounds are checked again.
            if (selectedRowIndex >= 0 && selectedRowIndex < Errors.Count)
            {
                var selectedError = Errors.ElementAt(selectedRowIndex);
                var linkId = selectedError.Id;
                // Selection goes through the row's Id, the same path a mouse click takes.
                ShowResultOnAllTabs(linkId);
            }
        }

        /// <summary>
        /// Builds the header, the table and the advanced search dialog by hand. Sequence numbers
        /// are fixed for each source position so Blazor's diff can match elements between renders,
        /// and inside loops the same numbers repeat for each item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Header with export button and search field
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex main-area-header-h");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex mb-2");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "btn btn-outline-primary d-flex justify-content-evenly align-items-center ms-1 br-4");
            builder.AddAttribute(6, "type", "submit");
            // Exports the rows currently shown.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCSV));
            builder.AddMarkupContent(8, "<img src=\"Images/export-white.png\" class=\"me-1\"> ");
            builder.AddContent(9, Term("issues.header-btn-export"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n    ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-2 ms-auto");
            builder.OpenElement(13, "form");
            builder.AddAttribute(14, "class", "d-flex gap-2");
            // Cancels the browser's form submit, so pressing Enter in the box does not reload the
            // page.
            builder.AddAttribute(15, "onsubmit", "return false");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "position-relative");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "class", "form-control me-2 search-input");
            builder.AddAttribute(20, "type", "search");
            builder.AddAttribute(21, "placeholder", "Search");
            builder.AddAttribute(22, "aria-label", "Search");
            builder.AddAttribute(23, "value", BindConverter.FormatValue(SearchInput));
            // Binds on change, so SearchInput updates when the box loses focus or Enter is
            // pressed, not on each keystroke.
            builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => SearchInput = value, SearchInput));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n                ");
            // Opens the dialog through Bootstrap data attributes whose target matches the dialog's
            // id below; no C# runs on this click.
            builder.AddMarkupContent(26, "<button type=\"button\" title=\"Advance table search\" class=\"tn mt-1 settingDesign advance-search-setting p-0\" data-bs-toggle=\"modal\" data-bs-target=\"#advancetablesearch\"><img src=\"images/Setting.png\" class=\"img-fluid searchicon\"></button>");
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n            ");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "btn btn-outline-primary custom-btn d-flex justify-content-evenly align-items-center");
            // Searches with group 1, the group the main box writes into.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MainSearch(1)));
            builder.AddMarkupContent(31, "<img src=\"Images/search-white.png\" class=\"me-1\"> ");
            builder.AddContent(32, Term("issues.header-btn-search"));
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n        ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n");

            // Table of errors
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "card overflow-hidden");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "table-responsive text-nowrap");
            builder.AddAttribute(39, "id", "both-scrollbars-example");
            builder.OpenElement(40, "table");
            // Keyboard navigation listens on the table; rows get tabindex 0 below so they can take
            // focus.
            builder.AddAttribute(41, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(42, "class", "table table-striped table-bordered sidebarTable");
            // The id that OnAfterRenderAsync passes to the resize script.
            builder.AddAttribute(43, "id", "issuesSection");
            builder.AddAttribute(44, "style", "width: 1000px !important;");
            builder.AddElementReferenceCapture(45, value => internalTableRef = value);
            builder.OpenElement(46, "thead");
            builder.OpenElement(47, "tr");
            builder.AddAttribute(48, "draggable", "true");
            builder.AddMarkupContent(49, "<th style=\"width: 50px;\">#</th>\n                    ");
            builder.OpenElement(50, "th");
            builder.AddContent(51, Term("issues.table-head-message"));
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n                    ");
            builder.OpenElement(53, "th");
            builder.AddContent(54, Term("issues.table-head-information"));
            builder.CloseElement();
            builder.AddMarkupContent(55, "\n                    ");
            builder.OpenElement(56, "th");
            builder.AddContent(57, Term("issues.table-head-stack"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n            ");
            builder.OpenElement(59, "tbody");
            builder.AddAttribute(60, "class", "table-border-bottom-0");
            if (Errors != null)
            {
                // Virtualize renders only the rows in view and reads Errors on each render, so a
                // replaced list appears on the next refresh.
                builder.OpenComponent<Virtualize<TarantulaDb.ErrorManager.Error>>(61);
                builder.AddAttribute(62, "Items", Errors);
                builder.AddAttribute(63, "ChildContent", (RenderFragment<TarantulaDb.ErrorManager.Error>)(error => rowBuilder =>
                {
                    rowBuilder.OpenElement(64, "tr");
                    rowBuilder.AddAttribute(65, "tabindex", "0");
                    // A click selects the row through the same method the arrow keys use.
                    rowBuilder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowResultOnAllTabs(error.Id)));
                    // Highlighting follows SelectedLinkId, so each row with that Id is marked.
                    rowBuilder.AddAttribute(67, "class", error.Id == SelectedLinkId ? "selected" : "");
                    rowBuilder.OpenElement(68, "td");
                    // The number is the error's position in Errors, so it follows the filtered
                    // order.
                    rowBuilder.AddContent(69, GetRowNumber(error));
                    rowBuilder.CloseElement();
                    rowBuilder.AddMarkupContent(70, "\n                            ");
                    rowBuilder.OpenElement(71, "td");
                    rowBuilder.AddContent(72, error.Message);
                    rowBuilder.CloseElement();
                    rowBuilder.AddMarkupContent(73, "\n                            ");
                    rowBuilder.OpenElement(74, "td");
                    rowBuilder.AddContent(75, error.Information);
                    rowBuilder.CloseElement();
                    rowBuilder.AddMarkupContent(76, "\n                            ");
                    rowBuilder.OpenElement(77, "td");
                    rowBuilder.AddContent(78, error.Stack);
                    rowBuilder.CloseElement();
                    rowBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(79, "\n\n\n");

            // Advanced table search dialog
            builder.OpenElement(80, "div");
            // Bootstrap shows and hides the dialog; C# only renders its contents.
            builder.AddAttribute(81, "class", "modal fade");
            builder.AddAttribute(82, "id", "advancetablesearch");
            builder.AddAttribute(83, "tabindex", "-1");
            builder.AddAttribute(84, "aria-hidden", "true");
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "modal-dialog modal-dialog-centered modal-lg");
            builder.AddAttribute(87, "role", "document");
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "modal-content");
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "modal-header p-2 pt-2");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "d-flex");
            builder.AddMarkupContent(94, "<img src=\"/images/logo.png\" class=\"img-fluid w-px-30 me-1 mt-1\">\n                    ");
            builder.OpenElement(95, "h5");
            builder.AddAttribute(96, "class", "modal-title py-1");
            builder.AddAttribute(97, "id", "exampleModalLabel1");
            builder.AddContent(98, Term("issues.ats-heading"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(99, "\n                <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"></button>");
            builder.CloseElement();
            builder.AddMarkupContent(100, "\n            ");
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "modal-body pt-2");
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "orSection");
            // One block per OR group with a row per AND condition. The lambdas below capture the
            // foreach variables, which are new for each iteration, so each button acts on its own
            // group and condition.
            foreach (var orSection in KeyValuePairOfAts)
            {
                foreach (var andSection in orSection.Value)
                {
                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "row mb-2");

                    // Column selection
                    builder.OpenElement(107, "div");
                    builder.AddAttribute(108, "class", "col-md-2");
                    builder.OpenElement(109, "select");
                    builder.AddAttribute(110, "class", "form-select");
                    builder.AddAttribute(111, "id", "exampleFormControlSelect1");
                    builder.AddAttribute(112, "aria-label", "Default select example");
                    builder.AddAttribute(113, "value", BindConverter.FormatValue(andSection.SearchColumn));
                    // Bound straight to the condition object, so a change takes effect at the next
                    // search without OK and is not undone by Cancel.
                    builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, value => andSection.SearchColumn = value, andSection.SearchColumn));
                    builder.SetUpdatesAttributeName("value");
                    builder.OpenElement(115, "option");
                    builder.AddAttribute(116, "value", "Message");
                    builder.AddAttribute(117, "selected");
                    builder.AddContent(118, Term("issues.table-head-message"));
                    builder.CloseElement();
                    builder.AddMarkupContent(119, "\n                                        ");
                    builder.OpenElement(120, "option");
                    builder.AddAttribute(121, "value", "Information");
                    builder.AddContent(122, Term("issues.table-head-information"));
                    builder.CloseElement();
                    builder.AddMarkupContent(123, "\n                                        ");
                    builder.OpenElement(124, "option");
                    builder.AddAttribute(125, "value", "Stack");
                    builder.AddContent(126, Term("issues.table-head-stack"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(127, "\n                                ");

                    // Condition selection
                    builder.OpenElement(128, "div");
                    builder.AddAttribute(129, "class", "col-md-2");
                    builder.OpenElement(130, "select");
                    builder.AddAttribute(131, "class", "form-select");
                    builder.AddAttribute(132, "id", "exampleFormControlSelect1");
                    builder.AddAttribute(133, "aria-label", "Default select example");
                    builder.AddAttribute(134, "value", BindConverter.FormatValue(andSection.SearchType));
                    // Option values below must match the case labels of the type switch in
                    // MatchesSearchCriteria; any other value falls to its Contains-like default.
                    builder.AddAttribute(135, "onchange", EventCallback.Factory.CreateBinder(this, value => andSection.SearchType = value, andSection.SearchType));
                    builder.SetUpdatesAttributeName("value");
                    builder.OpenElement(136, "option");
                    builder.AddAttribute(137, "value", "Contains");
                    builder.AddAttribute(138, "selected");
                    builder.AddContent(139, Term("issues.ats-condition-dropdown-contains"));
                    builder.CloseElement();
                    builder.AddMarkupContent(140, "\n                                        ");
                    builder.OpenElement(141, "option");
                    builder.AddAttribute(142, "value", "DoNotContain");
                    builder.AddContent(143, Term("issues.ats-condition-dropdown-do-not-contain"));
                    builder.CloseElement();
                    builder.AddMarkupContent(144, "\n                                        ");
                    builder.OpenElement(145, "option");
                    builder.AddAttribute(146, "value", "Equal");
                    builder.AddContent(147, Term("issues.ats-condition-dropdown-equal"));
                    builder.CloseElement();
                    builder.AddMarkupContent(148, "\n                                        ");
                    builder.OpenElement(149, "option");
                    builder.AddAttribute(150, "value", "DoNotEqual");
                    builder.AddContent(151, Term("issues.ats-condition-dropdown-do-not-equal"));
                    builder.CloseElement();
                    builder.AddMarkupContent(152, "\n                                        ");
                    builder.OpenElement(153, "option");
                    builder.AddAttribute(154, "value", "MatchesRegex");
                    builder.AddContent(155, Term("issues.ats-condition-dropdown-matches-regex"));
                    builder.CloseElement();
                    builder.AddMarkupContent(156, "\n                                        ");
                    builder.OpenElement(157, "option");
                    builder.AddAttribute(158, "value", "DoesNotMatchesRegex");
                    builder.AddContent(159, Term("issues.ats-condition-dropdown-does-not-match-regex"));
                    builder.CloseElement();
                    builder.AddMarkupContent(160, "\n                                        ");
                    builder.OpenElement(161, "option");
                    builder.AddAttribute(162, "value", "StartsWith");
                    builder.AddContent(163, Term("issues.ats-condition-dropdown-starts-with"));
                    builder.CloseElement();
                    builder.AddMarkupContent(164, "\n                                        ");
                    builder.OpenElement(165, "option");
                    builder.AddAttribute(166, "value", "DoesNotStartWith");
                    builder.AddContent(167, Term("issues.ats-condition-dropdown-does-not-start-with"));
                    builder.CloseElement();
                    builder.AddMarkupContent(168, "\n                                        ");
                    builder.OpenElement(169, "option");
                    builder.AddAttribute(170, "value", "EndsWith");
                    builder.AddContent(171, Term("issues.ats-condition-dropdown-ends-with"));
                    builder.CloseElement();
                    builder.AddMarkupContent(172, "\n                                        ");
                    builder.OpenElement(173, "option");
                    builder.AddAttribute(174, "value", "DoesNotEndWith");
                    builder.AddContent(175, Term("issues.ats-condition-dropdown-does-not-end-with"));
                    builder.CloseElement();
                    builder.AddMarkupContent(176, "\n                                        ");
                    builder.OpenElement(177, "option");
                    builder.AddAttribute(178, "value", "LessThan");
                    builder.AddContent(179, Term("issues.ats-condition-dropdown-less-than"));
                    builder.CloseElement();
                    builder.AddMarkupContent(180, "\n                                        ");
                    builder.OpenElement(181, "option");
                    builder.AddAttribute(182, "value", "GreaterThan");
                    builder.AddContent(183, Term("issues.ats-condition-dropdown-greater-than"));
                    builder.CloseElement();
                    builder.AddMarkupContent(184, "\n                                        ");
                    builder.OpenElement(185, "option");
                    builder.AddAttribute(186, "value", "IsEmpty");
                    builder.AddContent(187, Term("issues.ats-condition-dropdown-is-empty"));
                    builder.CloseElement();
                    builder.AddMarkupContent(188, "\n                                        ");
                    builder.OpenElement(189, "option");
                    builder.AddAttribute(190, "value", "IsNotEmpty");
                    builder.AddContent(191, Term("issues.ats-condition-dropdown-is-not-empty"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(192, "\n                                ");

                    // Search input
                    builder.OpenElement(193, "div");
                    builder.AddAttribute(194, "class", "col-md-5 pe-0");
                    builder.OpenElement(195, "form");
                    builder.AddAttribute(196, "class", "d-flex");
                    builder.AddAttribute(197, "onsubmit", "return false");
                    builder.OpenElement(198, "input");
                    builder.AddAttribute(199, "class", "form-control");
                    builder.AddAttribute(200, "type", "search");
                    builder.AddAttribute(201, "placeholder", "Search");
                    builder.AddAttribute(202, "aria-label", "Search");
                    builder.AddAttribute(203, "value", BindConverter.FormatValue(andSection.SearchInputATS));
                    // Bound on change like the main box; group 1's first row also receives the
                    // main box text when Search is pressed.
                    builder.AddAttribute(204, "onchange", EventCallback.Factory.CreateBinder(this, value => andSection.SearchInputATS = value, andSection.SearchInputATS));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(205, "\n                                ");

                    // Input state icon
                    builder.OpenElement(206, "div");
                    builder.AddAttribute(207, "class", "col-md-1 d-flex justify-content-center");
                    // IsInputEmpty also treats spaces-only input as empty and shows the warning,
                    // although the search still uses those spaces.
                    if (andSection.IsInputEmpty)
                    {
                        builder.AddMarkupContent(208, "<img src=\"Images/exclamation.png\" alt=\"Exclamation Image\" title=\"No search input provided.\">");
                    }
                    else
                    {
                        builder.AddMarkupContent(209, "<img src=\"Images/checkmark.png\" alt=\"Checkmark Image\">");
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(210, "\n\n                                ");

                    // Add AND section
                    builder.OpenElement(211, "div");
                    builder.AddAttribute(212, "class", "col-md-1 d-flex justify-content-center");
                    builder.OpenElement(213, "button");
                    builder.AddAttribute(214, "type", "button");
                    builder.AddAttribute(215, "class", "btn btn-secondary text-white justify-content-center");
                    // Appends a blank condition to this row's group.
                    builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAndSearchSection(orSection.Key)));
                    builder.AddMarkupContent(217, "<img src=\"images/copy.png\">");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(218, "\n\n                                ");

                    // Delete AND section
                    builder.OpenElement(219, "div");
                    builder.AddAttribute(220, "class", "col-md-1 d-flex justify-content-center");
                    builder.OpenElement(221, "button");
                    builder.AddAttribute(222, "type", "button");
                    builder.AddAttribute(223, "class", "btn btn-secondary text-white justify-content-center");
                    // Does nothing when this is the group's last condition.
                    builder.AddAttribute(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAndSearchSection(orSection, andSection)));
                    builder.AddMarkupContent(225, "<img src=\"images/delete.png\">");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.AddMarkupContent(226, "<hr style=\"margin-top: 0.5rem; margin-bottom: 0.5rem\">\n                        ");
                builder.OpenElement(227, "div");
                builder.AddAttribute(228, "class", "d-flex row my-2");
                builder.OpenElement(229, "div");
                builder.AddAttribute(230, "class", "col-md-1");
                builder.OpenElement(231, "button");
                builder.AddAttribute(232, "type", "button");
                builder.AddAttribute(233, "class", "btn btn-secondary text-white me-1");
                // Both this button and the OR button below add a new group at the next key;
                // neither copies this group.
                builder.AddAttribute(234, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddOrSearchSection));
                builder.AddMarkupContent(235, "<img src=\"images/copy.png\" class=\"me-1\" style=\"width: 15px\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(236, "\n                            ");
                builder.OpenElement(237, "div");
                builder.AddAttribute(238, "class", "col-md-1");
                builder.OpenElement(239, "button");
                builder.AddAttribute(240, "type", "button");
                builder.AddAttribute(241, "class", "btn btn-secondary text-white me-1");
                // Has no effect on group 1.
                builder.AddAttribute(242, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteOrSearchSection(orSection.Key)));
                builder.AddMarkupContent(243, "<img src=\"images/delete.png\" class=\"me-1\" style=\"width: 15px\">");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(244, "\n                            ");
                builder.OpenElement(245, "div");
                builder.AddAttribute(246, "class", "col-md-10 d-flex justify-content-end");
                builder.OpenElement(247, "button");
                builder.AddAttribute(248, "type", "button");
                builder.AddAttribute(249, "class", "btn btn-primary text-white me-1");
                // Adds a blank AND condition to this group.
                builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAndSearchSection(orSection.Key)));
                builder.AddMarkupContent(251, "<img src=\"images/plus.png\" class=\"me-1\" style=\"width: 15px\"> ");
                builder.AddContent(252, Term("issues.ats-btn-add"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(253, "\n                        <hr style=\"margin-top: 0.5rem; margin-bottom: 0.5rem\">\n                        ");
                builder.OpenElement(254, "div");
                builder.AddAttribute(255, "class", "d-flex justify-content-center mb-xxl-5");
                builder.OpenElement(256, "button");
                builder.AddAttribute(257, "type", "button");
                builder.AddAttribute(258, "class", "btn btn-primary text-white");
                // Adds a new OR group with one default condition.
                builder.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddOrSearchSection));
                builder.AddMarkupContent(260, "<img src=\"images/plus.png\" class=\"me-1\" style=\"width: 15px\"> ");
                builder.AddContent(261, Term("issues.ats-btn-or"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(262, "\n                <hr style=\"margin-top: 0.5rem; margin-bottom: 0.5rem\">\n                ");
            builder.OpenElement(263, "div");
            builder.AddAttribute(264, "class", "d-flex");
            builder.OpenElement(265, "button");
            builder.AddAttribute(266, "type", "button");
            builder.AddAttribute(267, "class", "btn btn-danger text-white");
            // Each press removes only the highest-keyed group.
            builder.AddAttribute(268, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
            builder.AddMarkupContent(269, "<img src=\"images/reset.png\" class=\"me-1\" style=\"width: 15px\"> ");
            builder.AddContent(270, Term("issues.ats-btn-reset"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(271, "\n                <hr style=\"margin-top: 0.5rem; margin-bottom: 0rem\">");
            builder.CloseElement();
            builder.AddMarkupContent(272, "\n            ");

            // Dialog footer
            builder.OpenElement(273, "div");
            builder.AddAttribute(274, "class", "d-flex modal-footer");
            builder.OpenElement(275, "button");
            builder.AddAttribute(276, "type", "button");
            builder.AddAttribute(277, "class", "btn btn-primary text-white");
            // OK applies the search and writes the summary into the main box, while
            // data-bs-dismiss closes the dialog in the same click.
            builder.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSearchButtonClick));
            builder.AddAttribute(279, "data-bs-dismiss", "modal");
            builder.AddAttribute(280, "aria-label", "Close");
            builder.AddContent(281, Term("issues.ats-btn-ok"));
            builder.CloseElement();
            builder.AddMarkupContent(282, "\n                ");
            builder.OpenElement(283, "button");
            builder.AddAttribute(284, "type", "button");
            builder.AddAttribute(285, "class", "btn btn-secondary text-white");
            // Cancel only closes the dialog; edits are already stored by the binders and stay in
            // effect for the next search.
            builder.AddAttribute(286, "data-bs-dismiss", "modal");
            builder.AddAttribute(287, "aria-label", "Close");
            builder.AddContent(288, Term("issues.ats-btn-cancel"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One condition of the advanced search. Its fields hold the raw strings the dialog's
        /// selects and input bind to, and MatchesSearchCriteria switches on SearchColumn and
        /// SearchType.
        /// </summary>
        public class SearchSection
        {
            public string SearchColumn = "Information";
            /// <summary>
            /// Contains with empty text is the starting state that MatchesSearchCriteria's shortcut
            /// treats as match-all when it is the only condition.
            /// </summary>
            public string SearchType = "Contains";
            public string SearchInputATS = "";
            /// <summary>
            /// Drives the warning icon in the dialog; the search itself does not read it.
            /// </summary>
            public bool IsInputEmpty => string.IsNullOrWhiteSpace(SearchInputATS);
        }
    }
}
