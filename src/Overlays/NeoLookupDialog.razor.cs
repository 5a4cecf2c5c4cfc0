/*
 * Shows a searchable lookup inside a NeoDialog: a search box on top, then a loading, error or
 * empty state, a NeoGrid when Columns is supplied, or otherwise a keyboard-navigable listbox of
 * options. OnParametersSet trims Items to at most MaxItems and decides which option is
 * highlighted. OnAfterRenderAsync then loads a JS module that stops the browser's default handling
 * of navigation keys on the listbox and scrolls the highlighted option into view, and DisposeAsync
 * undoes that. Search, selection, cancel and close all leave through EventCallbacks, and the
 * component also updates its own copies of the bound parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Data;
using SolleVo.UiKit.Blazor.Components.Layout;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoLookupDialog<TItem> : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Position in _visibleItems of the option highlighted for keyboard use. It can briefly fall
    /// outside the list, which is why ActiveItemId and the Enter handler clamp it before use.
    /// </summary>
    private int _activeIndex;
    /// <summary>
    /// Each instance gets its own GUID so option ids stay distinct when several lookups are on one
    /// page, which aria-activedescendant relies on.
    /// </summary>
    private readonly string _optionIdPrefix = $"neo-lookup-option-{Guid.NewGuid():N}";
    /// <summary>
    /// Holds at most Math.Max(MaxItems, 1) items from Items and is rebuilt in OnParametersSet.
    /// </summary>
    private List<TItem> _visibleItems = [];
    /// <summary>
    /// Captured only when BuildResultsList renders, so it is meaningful only while the listbox is
    /// on screen.
    /// </summary>
    private ElementReference _resultsList;
    /// <summary>
    /// Imported on the first eligible render, reused for later calls and disposed in DisposeAsync.
    /// </summary>
    private IJSObjectReference? _keyboardModule;
    /// <summary>
    /// IsOpen as seen by the previous OnParametersSet, used to detect a closed-to-open change.
    /// </summary>
    private bool _wasOpen;
    /// <summary>
    /// Set whenever the active option moves and cleared once OnAfterRenderAsync has scrolled it
    /// into view.
    /// </summary>
    private bool _scrollActiveOption;
    /// <summary>
    /// True when Items holds more than the cap, which drives the limit message.
    /// </summary>
    private bool _hasMoreItems;
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public string Title { get; set; } = "Buscar registro";
    [Parameter] public string? Description { get; set; }
    [Parameter] public IEnumerable<TItem>? Items { get; set; }
    [Parameter] public TItem? SelectedItem { get; set; }
    [Parameter] public EventCallback<TItem> SelectedItemChanged { get; set; }
    [Parameter] public EventCallback<TItem> ItemSelected { get; set; }
    [Parameter] public string? SearchText { get; set; }
    [Parameter] public EventCallback<string> SearchTextChanged { get; set; }
    [Parameter] public EventCallback<string> SearchRequested { get; set; }
    [Parameter] public EventCallback Canceled { get; set; }
    [Parameter] public Func<TItem, string>? ItemTextSelector { get; set; }
    [Parameter] public Func<TItem, string>? ItemDescriptionSelector { get; set; }
    [Parameter] public Func<TItem, string>? ItemKeySelector { get; set; }
    [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }
    [Parameter] public RenderFragment? LoadingContent { get; set; }
    [Parameter] public RenderFragment? EmptyContent { get; set; }
    [Parameter] public RenderFragment? ErrorContent { get; set; }
    [Parameter] public RenderFragment? FooterContent { get; set; }
    [Parameter] public bool IsSearching { get; set; }
    [Parameter] public string? ErrorMessage { get; set; }
    [Parameter] public string PlaceholderText { get; set; } = "Buscar por código o nombre";
    [Parameter] public string EmptyTitle { get; set; } = "Sin resultados";
    [Parameter] public string EmptyDescription { get; set; } = "Ajusta la búsqueda para encontrar registros.";
    [Parameter] public string ResultsAriaLabel { get; set; } = "Resultados de búsqueda";
    [Parameter] public string CancelText { get; set; } = "Cancelar";
    [Parameter] public bool ShowCancelButton { get; set; } = true;
    [Parameter] public bool ShowDismiss { get; set; } = true;
    [Parameter] public bool CloseOnClickOutside { get; set; } = true;
    [Parameter] public bool CloseOnEscape { get; set; } = true;
    [Parameter] public bool AutoCloseOnSelect { get; set; } = true;
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public string? Id { get; set; }
    /// <summary>
    /// Values below 1 are treated as 1 wherever the limit is used.
    /// </summary>
    [Parameter] public int MaxItems { get; set; } = 50;
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }
    [Inject] private IJSRuntime JS { get; set; } = null!;
    private IEnumerable<TItem> VisibleItems => _visibleItems;
    /// <summary>
    /// Null for an empty list, so the listbox gets no active descendant.
    /// </summary>
    private string? ActiveItemId => _visibleItems.Count == 0
        ? null
        : GetItemId(Math.Clamp(_activeIndex, 0, _visibleItems.Count - 1));
    private string DialogClass =>
        string.IsNullOrWhiteSpace(Class) ? "neo-lookup-dialog-overlay" : $"neo-lookup-dialog-overlay {Class}";
    private bool HasMoreItems => _hasMoreItems;
    /// <summary>
    /// The dialog's InitialFocusSelector targets the input inside the search box, which gets the
    /// neo-lookup-search class in BuildDialogContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NeoDialog>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "DialogId", Id);
        builder.AddComponentParameter(3, "IsOpen", IsOpen);
        builder.AddComponentParameter(4, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, IsOpenChanged));
        builder.AddComponentParameter(5, "ShowDismiss", ShowDismiss);
        builder.AddComponentParameter(6, "CloseOnClickOutside", CloseOnClickOutside);
        builder.AddComponentParameter(7, "CloseOnEscape", CloseOnEscape);
        builder.AddComponentParameter(8, "Class", DialogClass);
        builder.AddComponentParameter(9, "Style", Style);
        builder.AddComponentParameter(10, "InitialFocusSelector", ".neo-lookup-search input");
        builder.AddComponentParameter(11, "Description", Description);
        builder.AddComponentParameter(12, "AriaLabel", AriaLabel);
        builder.AddComponentParameter(13, "AdditionalAttributes", AdditionalAttributes);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();
    }
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "neo-lookup-dialog");

        builder.OpenComponent<NeoSearchBox>(17);
        builder.AddComponentParameter(18, "Text", SearchText);
        builder.AddComponentParameter(19, "TextChanged", EventCallback.Factory.Create<string>(this, OnSearchTextChanged));
        builder.AddComponentParameter(20, "SearchClicked", EventCallback.Factory.Create(this, OnSearchClicked));
        builder.AddComponentParameter(21, "ClearClicked", EventCallback.Factory.Create(this, OnClearClicked));
        builder.AddComponentParameter(22, "PlaceholderText", PlaceholderText);
        builder.AddComponentParameter(23, "ShowSearchButton", true);
        builder.AddComponentParameter(24, "IsSearching", IsSearching);
        builder.AddComponentParameter(25, "KeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
        builder.AddComponentParameter(26, "Class", "neo-lookup-search");
        builder.CloseComponent();

        // Only one body is shown, in this order of precedence: searching, error, no items, grid
        // when Columns is set, and otherwise the listbox.
        if (IsSearching)
        {
            if (LoadingContent != null)
            {
                builder.AddContent(27, LoadingContent);
            }
            else
            {
                builder.OpenComponent<NeoSkeleton>(28);
                builder.AddComponentParameter(29, "Lines", 3);
                builder.CloseComponent();
            }
        }
        else if (!string.IsNullOrWhiteSpace(ErrorMessage))
        {
            if (ErrorContent != null)
            {
                builder.AddContent(30, ErrorContent);
            }
            else
            {
                builder.OpenComponent<NeoInlineMessage>(31);
                builder.AddComponentParameter(32, "Intent", MessageIntent.Error);
                builder.AddComponentParameter(33, "Message", ErrorMessage);
                builder.CloseComponent();
            }
        }
        else if (!VisibleItems.Any())
        {
            if (EmptyContent != null)
            {
                builder.AddContent(34, EmptyContent);
            }
            else
            {
                builder.OpenComponent<NeoEmptyState>(35);
                builder.AddComponentParameter(36, "Title", EmptyTitle);
                builder.AddComponentParameter(37, "Description", EmptyDescription);
                builder.AddComponentParameter(38, "Size", "Small");
                builder.CloseComponent();
            }
        }
        else if (Columns != null)
        {
            builder.OpenComponent<NeoGrid<TItem>>(39);
            // The grid uses the same capped list as the listbox, so MaxItems applies to both.
            builder.AddComponentParameter(40, "Items", _visibleItems.AsQueryable());
            builder.AddComponentParameter(41, "SelectionMode", NeoGridSelectionMode.Single);
            builder.AddComponentParameter(42, "SelectedItem", SelectedItem);
            // Grid selections go through OnGridItemSelectedAsync, which ignores a null item.
            builder.AddComponentParameter(43, "SelectedItemChanged", EventCallback.Factory.Create<TItem>(this, OnGridItemSelectedAsync));
            builder.AddComponentParameter(44, "Height", "min(60vh, 20rem)");
            builder.AddComponentParameter(45, "EmptyText", EmptyDescription);
            builder.AddComponentParameter(46, "Description", ResultsAriaLabel);
            builder.AddAttribute(47, "ChildContent", (RenderFragment)(gridBuilder => gridBuilder.AddContent(48, Columns)));
            builder.CloseComponent();
        }
        else
        {
            BuildResultsList(builder);
        }

        // The count shown is the effective limit, so MaxItems = 0 reads "the first 1 results".
        if (HasMoreItems && !IsSearching && string.IsNullOrWhiteSpace(ErrorMessage))
        {
            builder.OpenElement(70, "p");
            builder.AddAttribute(71, "class", "neo-lookup-limit-message");
            builder.AddAttribute(72, "role", "status");
            builder.AddContent(73, "Se muestran los primeros ");
            builder.AddContent(74, Math.Max(MaxItems, 1));
            builder.AddMarkupContent(75, " resultados. Refina la búsqueda para ver más.");
            builder.CloseElement();
        }

        if (FooterContent != null)
        {
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "neo-lookup-footer");
            builder.AddContent(78, FooterContent);
            builder.CloseElement();
        }
        else if (ShowCancelButton)
        {
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "neo-lookup-footer");
            builder.OpenComponent<NeoButton>(81);
            builder.AddComponentParameter(82, "Variant", "Secondary");
            builder.AddComponentParameter(83, "Size", "Small");
            // Closes the dialog and raises Canceled through CancelAsync.
            builder.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => CancelAsync()));
            builder.AddAttribute(85, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(86, CancelText)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
    private void BuildResultsList(RenderTreeBuilder builder)
    {
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "neo-lookup-results");
        builder.AddAttribute(51, "role", "listbox");
        builder.AddAttribute(52, "aria-label", ResultsAriaLabel);
        // Focus stays on this container while the active descendant id tells assistive technology
        // which option is current.
        builder.AddAttribute(53, "aria-activedescendant", ActiveItemId);
        builder.AddAttribute(54, "tabindex", "0");
        builder.AddAttribute(55, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnResultsKeyDown));
        builder.AddElementReferenceCapture(56, element => _resultsList = element);
        for (var index = 0; index < _visibleItems.Count; index++)
        {
            var item = _visibleItems[index];
            // A for-loop variable is shared across iterations, so the lambda needs its own copy or
            // every click would see the final index.
            var itemIndex = index;
            var selected = IsSelected(item);
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "id", GetItemId(index));
            // Compares the unclamped _activeIndex, so no row is marked active while the index is
            // out of range.
            builder.AddAttribute(59, "class", GetItemClass(selected, index == _activeIndex));
            builder.AddAttribute(60, "role", "option");
            // ARIA expects lowercase "true"/"false", but bool.ToString gives "True"/"False".
            builder.AddAttribute(61, "aria-selected", selected.ToString().ToLowerInvariant());
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItemAsync(item, itemIndex)));
            if (ItemTemplate != null)
            {
                builder.AddContent(63, ItemTemplate(item));
            }
            else
            {
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "neo-lookup-item-main");
                builder.AddContent(66, GetItemText(item));
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(GetItemDescription(item)))
                {
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "class", "neo-lookup-item-description");
                    builder.AddContent(69, GetItemDescription(item));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    /// <summary>
    /// Takes one item beyond the limit to learn whether more exist without enumerating all of
    /// Items. For example, with MaxItems 50 and 120 items, Take(51) yields 51 items, _hasMoreItems
    /// becomes true and 50 are kept.
    /// </summary>
    protected override void OnParametersSet()
    {
        var limit = Math.Max(MaxItems, 1);
        var candidates = Items?.Take(limit + 1).ToList() ?? [];
        _hasMoreItems = candidates.Count > limit;
        var nextVisibleItems = candidates.Take(limit).ToList();
        // Default element equality is used here, so the same items in the same order keep the
        // current highlight.
        var visibleItemsChanged = !_visibleItems.SequenceEqual(nextVisibleItems);
        var openedAfterInit = IsOpen && !_wasOpen;
        _visibleItems = nextVisibleItems;
        if (visibleItemsChanged || openedAfterInit)
        {
            // When the list changes or the dialog opens, the highlight jumps to the selected item
            // if it is visible, otherwise to the first item. Scrolling is requested only when
            // there is something to scroll to.
            var selectedIndex = _visibleItems.FindIndex(IsSelected);
            _activeIndex = selectedIndex >= 0 ? selectedIndex : 0;
            _scrollActiveOption = _visibleItems.Count > 0;
        }
        else
        {
            // Keeps an unchanged list's highlight in range, and an empty list clamps it to 0.
            _activeIndex = Math.Clamp(_activeIndex, 0, Math.Max(0, _visibleItems.Count - 1));
        }
        _wasOpen = IsOpen;
    }
    /// <summary>
    /// The guard mirrors the conditions under which BuildDialogContent renders the listbox. Without
    /// it, JS would receive an uncaptured _resultsList.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!IsOpen || IsSearching || !string.IsNullOrWhiteSpace(ErrorMessage) || _visibleItems.Count == 0 || Columns != null)
        {
            return;
        }
        try
        {
            // The module is imported once and kept for later renders and for disposal.
            _keyboardModule ??= await JS.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            // Runs after every qualifying render and passes the keys OnResultsKeyDown handles, so
            // the browser does not also scroll or activate on them.
            await _keyboardModule.InvokeVoidAsync(
                "setHandledKeyboardDefaults",
                _resultsList,
                new[] { "ArrowDown", "ArrowUp", "Home", "End", "Enter", " " });
            // The scroll flag is cleared only after a successful call, so a JSException leaves it
            // set for the next render.
            if (_scrollActiveOption && ActiveItemId is { } activeId)
            {
                await _keyboardModule.InvokeVoidAsync("scrollActiveOptionIntoView", _resultsList, activeId);
                _scrollActiveOption = false;
            }
        }
        catch (JSException)
        {
            // Lookup interactions remain functional without this keyboard enhancement.
        }
    }
    /// <summary>
    /// Storing the value locally keeps the box showing what was typed even when the parent does not
    /// bind SearchText back.
    /// </summary>
    private async Task OnSearchTextChanged(string value)
    {
        SearchText = value;
        await SearchTextChanged.InvokeAsync(value);
    }
    /// <summary>
    /// Sends the current local SearchText, which includes edits the parent may not have echoed back
    /// yet.
    /// </summary>
    private Task OnSearchClicked()
    {
        return SearchRequested.InvokeAsync(SearchText);
    }
    /// <summary>
    /// ArrowDown in the search box moves focus into the listbox, starting on the selected item or
    /// the first one. The guards match the cases where the listbox is rendered.
    /// </summary>
    private async Task OnSearchKeyDown(KeyboardEventArgs args)
    {
        if (args.Key != "ArrowDown" || Columns != null || IsSearching || !string.IsNullOrWhiteSpace(ErrorMessage) || _visibleItems.Count == 0)
        {
            return;
        }
        var selectedIndex = _visibleItems.FindIndex(IsSelected);
        _activeIndex = selectedIndex >= 0 ? selectedIndex : 0;
        _scrollActiveOption = true;
        await _resultsList.FocusAsync();
    }
    /// <summary>
    /// Clearing reports null both as the new text and as a search request, so the parent can reload
    /// its unfiltered results.
    /// </summary>
    private async Task OnClearClicked()
    {
        SearchText = null;
        await SearchTextChanged.InvokeAsync(null);
        await SearchRequested.InvokeAsync(null);
    }
    /// <summary>
    /// Only clicks pass itemIndex. Keyboard selection already sits on the active index, and grid
    /// selection has no list position.
    /// </summary>
    private async Task SelectItemAsync(TItem item, int? itemIndex = null)
    {
        if (itemIndex is { } index)
        {
            _activeIndex = index;
            _scrollActiveOption = true;
        }
        // The order is: update the local copy, raise SelectedItemChanged, raise ItemSelected, then
        // close if AutoCloseOnSelect is set.
        SelectedItem = item;
        await SelectedItemChanged.InvokeAsync(item);
        await ItemSelected.InvokeAsync(item);
        if (AutoCloseOnSelect)
        {
            IsOpen = false;
            await IsOpenChanged.InvokeAsync(false);
        }
    }
    /// <summary>
    /// A null from the grid, such as a deselection, is ignored and is not passed on as a selection.
    /// </summary>
    private Task OnGridItemSelectedAsync(TItem? item)
    {
        return item == null ? Task.CompletedTask : SelectItemAsync(item);
    }
    /// <summary>
    /// Navigation wraps around at both ends. Space and Enter select the active option, and other
    /// keys are ignored.
    /// </summary>
    private async Task OnResultsKeyDown(KeyboardEventArgs args)
    {
        if (_visibleItems.Count == 0)
        {
            return;
        }
        switch (args.Key)
        {
            case "ArrowDown":
                // With 5 items, ArrowDown from index 4 gives (4 + 1) % 5 = 0.
                _activeIndex = (_activeIndex + 1) % _visibleItems.Count;
                _scrollActiveOption = true;
                break;
            case "ArrowUp":
                // Adding Count keeps the operand non-negative, so ArrowUp from 0 with 5 items
                // gives (0 - 1 + 5) % 5 = 4.
                _activeIndex = (_activeIndex - 1 + _visibleItems.Count) % _visibleItems.Count;
                _scrollActiveOption = true;
                break;
            case "Home":
                _activeIndex = 0;
                _scrollActiveOption = true;
                break;
            case "End":
                _activeIndex = _visibleItems.Count - 1;
                _scrollActiveOption = true;
                break;
            case "Enter":
            case " ":
                // The clamp guards against a stale index left from a longer list.
                await SelectItemAsync(_visibleItems[Math.Clamp(_activeIndex, 0, _visibleItems.Count - 1)]);
                break;
        }
    }
    private string GetItemId(int index)
    {
        return $"{_optionIdPrefix}-{index}";
    }
    /// <summary>
    /// The dialog is closed and IsOpenChanged raised before Canceled fires.
    /// </summary>
    private async Task CancelAsync()
    {
        IsOpen = false;
        await IsOpenChanged.InvokeAsync(false);
        await Canceled.InvokeAsync();
    }
    private string GetItemText(TItem item)
    {
        // The text comes from the selector if set, otherwise ToString, otherwise an empty string
        // for a null item or a null ToString result.
        return ItemTextSelector?.Invoke(item) ?? item?.ToString() ?? string.Empty;
    }
    private string? GetItemDescription(TItem item)
    {
        return ItemDescriptionSelector?.Invoke(item);
    }
    /// <summary>
    /// With ItemKeySelector, matching compares keys ordinally and a null key never matches. Without
    /// it, default equality for TItem is used.
    /// </summary>
    private bool IsSelected(TItem item)
    {
        if (SelectedItem == null)
        {
            return false;
        }
        if (ItemKeySelector == null)
        {
            return EqualityComparer<TItem>.Default.Equals(SelectedItem, item);
        }
        var selectedKey = ItemKeySelector(SelectedItem);
        var itemKey = ItemKeySelector(item);
        return selectedKey != null && itemKey != null && string.Equals(selectedKey, itemKey, StringComparison.Ordinal);
    }
    private static string GetItemClass(bool selected, bool active)
    {
        return "neo-lookup-item"
            + (selected ? " is-selected" : string.Empty)
            + (active ? " is-active" : string.Empty);
    }
    /// <summary>
    /// Does nothing if the module was never imported. JS errors and a lost circuit are swallowed
    /// because there is nothing left to clean up on the browser side.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_keyboardModule == null)
        {
            return;
        }
        try
        {
            await _keyboardModule.InvokeVoidAsync("removeHandledKeyboardDefaults", _resultsList);
            await _keyboardModule.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
