/*
 * Shows a ribbon gallery's items inline in a row, with as many items as fit the width, plus an
 * expander that opens a grid with the rest. The width comes from the AvailableWidth parameter,
 * else from the ribbon context, else from a script resize observer that reports back through
 * SetMeasuredWidth. Medium, Small and Popup breakpoints show no inline items, only the expander.
 * Hover, focus and arrow keys preview an item through LivePreview and OnPreview. A click selects
 * the item, sets Value and raises ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Actions;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public partial class NeoRibbonInRibbonGallery<TValue> : ComponentBase, IAsyncDisposable
{
    [CascadingParameter] internal NeoRibbonContext? RibbonContext { get; set; }
    /// <summary>
    /// The group layout is told, on every parameter set, that this control belongs to the in-ribbon
    /// gallery family.
    /// </summary>
    [CascadingParameter] internal NeoRibbonGroupLayoutContext? GroupLayoutContext { get; set; }
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Parameter] public IReadOnlyList<NeoRibbonGalleryValueItem<TValue>> Items { get; set; } = Array.Empty<NeoRibbonGalleryValueItem<TValue>>();
    [Parameter] public IReadOnlyList<NeoRibbonGalleryCategory>? Categories { get; set; }
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public EventCallback<NeoRibbonGalleryValueItem<TValue>> OnPreview { get; set; }
    [Parameter] public EventCallback OnCancelPreview { get; set; }
    [Parameter] public NeoRibbonLivePreview<NeoRibbonGalleryValueItem<TValue>>? LivePreview { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public double AvailableWidth { get; set; }
    [Parameter] public NeoRibbonControlSize? Breakpoint { get; set; }
    [Parameter] public int MaxColumns { get; set; } = 6;
    [Parameter] public int MinColumnsLarge { get; set; } = 3;
    [Parameter] public int MinColumnsMedium { get; set; } = 2;
    [Parameter] public int MaxColumnsMedium { get; set; } = 4;
    [Parameter] public int ExpandedRows { get; set; } = 4;
    [Parameter] public double ItemWidth { get; set; } = 80;
    [Parameter] public bool HasLargeItems { get; set; }
    private bool _isExpanded;
    private string EffectiveLabel => Label ?? "Galería inline del Ribbon";
    /// <summary>
    /// The Breakpoint parameter wins, then the ribbon context, then Large when neither is present.
    /// </summary>
    private NeoRibbonControlSize EffectiveBreakpoint => Breakpoint ?? RibbonContext?.Breakpoint ?? NeoRibbonControlSize.Large;
    /// <summary>
    /// _measuredWidth is used only when neither the parameter nor the context gives a positive
    /// width, and it stays 0 until the script reports.
    /// </summary>
    private double EffectiveAvailableWidth => AvailableWidth > 0 ? AvailableWidth : RibbonContext?.AvailableWidth > 0 ? RibbonContext.AvailableWidth : _measuredWidth;
    private bool IsCollapsed => EffectiveBreakpoint is NeoRibbonControlSize.Medium or NeoRibbonControlSize.Small or NeoRibbonControlSize.Popup;
    /// <summary>
    /// For example, a width of 500 with ItemWidth 80 floors to 6 and clamps to 6, while a width of
    /// 150 floors to 1 and is raised to MinColumnsLarge (3). With no known width, MaxColumns is
    /// used.
    /// </summary>
    private int VisibleColumns => IsCollapsed ? 0 : ClampColumns(EffectiveAvailableWidth > 0 ? (int)Math.Floor(EffectiveAvailableWidth / ItemWidth) : MaxColumns, MinColumnsLarge, MaxColumns);
    /// <summary>
    /// The validation in OnParametersSet keeps MaxColumnsMedium at or above MinColumnsMedium, so
    /// the clamp yields MaxColumnsMedium.
    /// </summary>
    private int ExpandedColumns => IsCollapsed ? ClampColumns(MaxColumnsMedium, MinColumnsMedium, MaxColumnsMedium) : MaxColumns;
    /// <summary>
    /// This is recomputed on each access, so the inline set shrinks or grows as the width changes.
    /// </summary>
    private IEnumerable<NeoRibbonGalleryValueItem<TValue>> InlineItems => Items.Take(VisibleColumns);
    private string ExpandLabel => _isExpanded ? $"Cerrar {EffectiveLabel}" : $"Expandir {EffectiveLabel}";
    private double _measuredWidth;
    private ElementReference _root;
    private ElementReference _row;
    /// <summary>
    /// Keyboard navigation uses this to move DOM focus to an item's button; an item with no entry
    /// keeps its preview but gets no focus move.
    /// </summary>
    private readonly Dictionary<NeoRibbonGalleryValueItem<TValue>, ElementReference> _inlineButtons = [];
    private FluentMenuButton? _menuButton;
    /// <summary>
    /// Both the width observer and the focus-out check use this, and whichever runs first imports
    /// it.
    /// </summary>
    private IJSObjectReference? _resizeModule;
    private DotNetObjectReference<NeoRibbonInRibbonGallery<TValue>>? _resizeReference;
    /// <summary>
    /// The ItemWidth check prevents division by zero in VisibleColumns, and the bounds check keeps
    /// each Math.Clamp minimum at or below its maximum, since Math.Clamp throws otherwise.
    /// </summary>
    protected override void OnParametersSet()
    {
        GroupLayoutContext?.Register(this, NeoRibbonLayoutControlFamily.InRibbonGallery);
        if (ItemWidth <= 0) throw new InvalidOperationException("ItemWidth must be greater than zero.");
        if (MinColumnsLarge < 1 || MinColumnsMedium < 1 || MaxColumns < MinColumnsLarge || MaxColumnsMedium < MinColumnsMedium)
            throw new InvalidOperationException("The minimum gallery columns must be at least one and cannot exceed their maximum.");
    }
    private static int ClampColumns(int value, int minimum, int maximum) => Math.Clamp(value, minimum, maximum);
    private string InlineItemClass(NeoRibbonGalleryValueItem<TValue> item) => "neo-ribbon-in-ribbon-gallery-item" + (item.IsSelected ? " is-selected" : string.Empty);
    /// <summary>
    /// -1 means no item has been made active by hover or keys yet.
    /// </summary>
    private int _activeInlineIndex = -1;
    /// <summary>
    /// A stored index can fall out of range when the width shrinks, for example index 4 after the
    /// row drops to 3 items; the getter then falls back to the selected item, else the first item.
    /// It returns -1 only when the row is empty.
    /// </summary>
    private int ActiveInlineIndex
    {
        get
        {
            var items = InlineItems.ToArray();
            if (items.Length == 0) return -1;
            if (_activeInlineIndex >= 0 && _activeInlineIndex < items.Length) return _activeInlineIndex;
            var selectedIndex = Array.FindIndex(items, item => item.IsSelected);
            return selectedIndex < 0 ? 0 : selectedIndex;
        }
    }
    /// <summary>
    /// This is a roving tab stop: only the active item is reachable with Tab.
    /// </summary>
    private string GetInlineTabIndex(NeoRibbonGalleryValueItem<TValue> item) => Array.IndexOf(InlineItems.ToArray(), item) == ActiveInlineIndex ? "0" : "-1";
    private string IsInlineSelected(NeoRibbonGalleryValueItem<TValue> item) => item.IsSelected ? "true" : "false";
    /// <summary>
    /// Items are matched by reference, so only the passed item ends selected. The live preview is
    /// confirmed before ValueChanged fires.
    /// </summary>
    private async Task SelectAsync(NeoRibbonGalleryValueItem<TValue> item)
    {
        if (Disabled) return;
        foreach (var candidate in Items) candidate.IsSelected = ReferenceEquals(candidate, item);
        Value = item.Value;
        LivePreview?.Confirm();
        await ValueChanged.InvokeAsync(Value);
    }
    private async Task PreviewAsync(NeoRibbonGalleryValueItem<TValue> item)
    {
        if (Disabled) return;
        if (LivePreview is not null) await LivePreview.PreviewAsync(item);
        await OnPreview.InvokeAsync(item);
    }
    /// <summary>
    /// An item outside the inline row gives -1, which the ActiveInlineIndex getter ignores.
    /// </summary>
    private async Task SetActiveInlineItemAsync(NeoRibbonGalleryValueItem<TValue> item)
    {
        _activeInlineIndex = Array.IndexOf(InlineItems.ToArray(), item);
        await PreviewAsync(item);
    }
    private async Task HandleInlineKeyDownAsync(KeyboardEventArgs args)
    {
        var items = InlineItems.ToArray();
        if (Disabled || items.Length == 0) return;
        // The fallback index is stored in the field first, so the arrow arithmetic starts from the
        // item that currently holds the tab stop.
        _activeInlineIndex = ActiveInlineIndex;
        // Arrow keys wrap around the row: with 3 items at index 0, ArrowLeft gives (0 - 1 + 3) % 3
        // = 2. Any other key gives -1 and is ignored.
        var nextIndex = args.Key switch
        {
            "ArrowRight" or "ArrowDown" => (_activeInlineIndex + 1) % items.Length,
            "ArrowLeft" or "ArrowUp" => (_activeInlineIndex - 1 + items.Length) % items.Length,
            "Home" => 0,
            "End" => items.Length - 1,
            _ => -1
        };
        if (nextIndex < 0) return;
        _activeInlineIndex = nextIndex;
        await PreviewAsync(items[nextIndex]);
        // DOM focus moves with the tab stop, so Tab leaves the row from the previewed item.
        if (_inlineButtons.TryGetValue(items[nextIndex], out var button)) await button.FocusAsync();
    }
    private async Task SelectFromGridAsync(NeoRibbonGalleryItem item)
    {
        // Grid items arrive as the base type, so only items of this TValue are selected; the menu
        // still closes either way.
        if (item is NeoRibbonGalleryValueItem<TValue> value) await SelectAsync(value);
        // A pick closes the expanded grid, as the combo box closes its list.
        await _menuButton.CloseMenuAsync();
    }
    private Task PreviewFromGridAsync(NeoRibbonGalleryItem item) => item is NeoRibbonGalleryValueItem<TValue> value ? PreviewAsync(value) : Task.CompletedTask;
    private async Task CancelPreviewAsync() { if (LivePreview is not null) await LivePreview.CancelAsync(); await OnCancelPreview.InvokeAsync(); }
    /// <summary>
    /// Focus leaving the row cancels the preview, as the pointer leaving does; focus moving to
    /// another item of the row keeps it, since that item's focus previews it.
    /// </summary>
    private async Task HandleInlineFocusOutAsync()
    {
        // The module is imported here if the width observer never loaded it, as happens when a
        // width was supplied.
        _resizeModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-ribbon-gallery.js");
        if (!await _resizeModule.InvokeAsync<bool>("containsFocus", _row)) await CancelPreviewAsync();
    }
    private Task ToggleExpandedAsync() { _isExpanded = !_isExpanded; return Task.CompletedTask; }
    /// <summary>
    /// Unlike the toggle, this only ever closes.
    /// </summary>
    private Task DismissAsync() { _isExpanded = false; return Task.CompletedTask; }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs on every render so the menu button follows the Disabled parameter. The
        // observer is started only once, and only when no width is supplied; if the import fails,
        // the width stays 0 and VisibleColumns falls back to MaxColumns.
        _menuButton.ApplyDisabled(Disabled);
        if (!firstRender || AvailableWidth > 0 || RibbonContext?.AvailableWidth > 0) return;
        try
        {
            _resizeModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-ribbon-gallery.js");
            _resizeReference = DotNetObjectReference.Create(this);
            await _resizeModule.InvokeVoidAsync("observeWidth", _root, _resizeReference);
        }
        catch (JSException) { }
    }
    [JSInvokable]
    public Task SetMeasuredWidth(double width)
    {
        // Changes under half a pixel are ignored, so sub-pixel resize noise does not trigger
        // re-renders.
        if (Math.Abs(_measuredWidth - width) < 0.5) return Task.CompletedTask;
        _measuredWidth = width;
        // This is called from script, so StateHasChanged is passed through InvokeAsync to run on
        // the renderer's context.
        return InvokeAsync(StateHasChanged);
    }
    public async ValueTask DisposeAsync()
    {
        // Script errors and a disconnected circuit are swallowed during disposal; the .NET
        // reference is released afterwards in either case.
        if (_resizeModule is not null)
            try { await _resizeModule.InvokeVoidAsync("unobserveWidth", _root); await _resizeModule.DisposeAsync(); }
            catch (JSException) { }
            catch (JSDisconnectedException) { }
        _resizeReference?.Dispose();
    }
}
