/*
 * Renders a list of gallery items as an ARIA grid, with items grouped into one row per category
 * under a label, and an optional command area at the end. Items, categories and layout all come
 * from parameters, and the component itself keeps only an active index and two flags. Focus,
 * hover, keyboard and click events flow through the preview and select methods, which raise
 * ItemPreview and ItemSelected. Escape or mouse leave raises PreviewCancelled once per preview.
 * The selected state is only read from item.IsSelected and never written here.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Reusable Ribbon gallery implemented as a logical grid with Fluent/Neo-friendly keyboard behavior.
/// </summary>
public class NeoRibbonGalleryGrid : ComponentBase
{
    /// <summary>
    /// True from a raised preview until a selection or cancellation, so PreviewCancelled fires only
    /// while a preview is still open.
    /// </summary>
    private bool _isPreviewing;
    /// <summary>
    /// Set when Enter or Space selects an item, and consumed by the very next click so the
    /// browser's synthesized click does not select a second time.
    /// </summary>
    private bool _keyActivated;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-ribbon-gallery-grid layout-" + Layout.ToString().ToLowerInvariant() + " " + (ShowDescriptions ? "show-descriptions" : string.Empty));
        // Feeds the CSS grid size. For example, 7 items in horizontal layout with Columns 3 and no
        // Rows give columns 3 and rows ceil(7/3) = 3.
        builder.AddAttribute(2, "style", "--neo-ribbon-gallery-columns:" + EffectiveColumns + ";--neo-ribbon-gallery-rows:" + EffectiveRows);
        builder.AddAttribute(3, "role", "grid");
        builder.AddAttribute(4, "aria-label", AriaLabel);
        builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownAsync));
        builder.AddAttribute(6, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, CancelPreviewAsync));
        // The null entry, when present, stands for uncategorised items: it renders no label but
        // still gets its own row.
        foreach (var category in VisibleCategories)
        {
            if (category is not null)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "neo-ribbon-gallery-category");
                builder.AddAttribute(9, "role", "presentation");
                builder.AddContent(10, category.Label);
                builder.CloseElement();
            }
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-ribbon-gallery-items");
            builder.AddAttribute(13, "role", "row");
            // A null category passes a null id, which matches every item whose CategoryId is
            // blank.
            foreach (var item in ItemsForCategory(category?.Id))
            {
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", ItemClass(item));
                builder.AddAttribute(17, "role", "gridcell");
                builder.AddAttribute(18, "aria-readonly", "true");
                // Disabled items stay in EffectiveItems, so indexes used by keyboard navigation
                // still count them.
                builder.AddAttribute(19, "disabled", !item.IsEnabled);
                builder.AddAttribute(20, "aria-selected", IsSelected(item));
                // Roving tabindex: only the item at ActiveIndex gets 0, so Tab enters the grid at
                // a single item and arrows move within it.
                builder.AddAttribute(21, "tabindex", GetTabIndex(item));
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => ClickAsync(args, item)));
                builder.AddAttribute(23, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => PreviewAsync(item)));
                // Focusing an item, by mouse or keyboard, makes it active and may start a preview.
                builder.AddAttribute(24, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => SetActiveItemAsync(item)));
                if (!string.IsNullOrWhiteSpace(item.IconName))
                {
                    builder.OpenComponent<NeoIcon>(25);
                    builder.AddComponentParameter(26, "Name", item.IconName);
                    builder.AddComponentParameter(27, "aria-hidden", "true");
                    builder.CloseComponent();
                }
                builder.OpenElement(28, "span");
                builder.AddContent(29, item.Label);
                builder.CloseElement();
                if (ShowDescriptions && !string.IsNullOrWhiteSpace(item.Description))
                {
                    builder.OpenElement(30, "small");
                    builder.AddContent(31, item.Description);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The command area sits inside the grid element, after every category row.
        if (CommandSpace is not null)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "neo-ribbon-gallery-command-space");
            builder.AddAttribute(34, "role", "group");
            builder.AddAttribute(35, "aria-label", "Comandos de galería");
            builder.AddContent(36, CommandSpace);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>Items displayed by the gallery.</summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonGalleryItem>? Items { get; set; }

    /// <summary>Optional category metadata. Items refer to categories by id.</summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonGalleryCategory>? Categories { get; set; }

    /// <summary>Gallery layout.</summary>
    [Parameter]
    public NeoRibbonGalleryLayout Layout { get; set; }

    /// <summary>Number of columns in the grid. Horizontal layout uses this value.</summary>
    [Parameter]
    public int Columns { get; set; } = 3;

    /// <summary>Number of rows. When omitted, vertical layout preserves one item per row.</summary>
    [Parameter]
    public int Rows { get; set; }

    /// <summary>Whether hovering/focusing items emits a temporary preview event.</summary>
    [Parameter]
    public bool EnablePreview { get; set; }

    /// <summary>Whether gallery items show descriptions when item text fits the layout.</summary>
    [Parameter]
    public bool ShowDescriptions { get; set; }

    /// <summary>Commands displayed adjacent to the items, similar to Word's gallery command space.</summary>
    [Parameter]
    public RenderFragment? CommandSpace { get; set; }

    /// <summary>Invoked when an enabled item is selected/applied.</summary>
    [Parameter]
    public EventCallback<NeoRibbonGalleryItem> ItemSelected { get; set; }

    /// <summary>Invoked while an enabled item has preview focus/hover.</summary>
    [Parameter]
    public EventCallback<NeoRibbonGalleryItem> ItemPreview { get; set; }

    /// <summary>Invoked when temporary preview should be cancelled.</summary>
    [Parameter]
    public EventCallback PreviewCancelled { get; set; }

    /// <summary>Invoked when a parent popup/flyout should close.</summary>
    [Parameter]
    public EventCallback DismissRequested { get; set; }

    /// <summary>Accessible label for the gallery.</summary>
    [Parameter]
    public string AriaLabel { get; set; } = "Galería del Ribbon";

    /// <summary>
    /// A null Items is treated as an empty list by every method below.
    /// </summary>
    private IReadOnlyList<NeoRibbonGalleryItem> EffectiveItems => Items ?? [];
    /// <summary>
    /// -1 means no explicit active item; ActiveIndex then falls back to a selected or first enabled
    /// item.
    /// </summary>
    private int _activeIndex = -1;
    /// <summary>
    /// Vertical layout forces one column, and a zero or negative Columns is raised to 1 so the
    /// index arithmetic never divides by zero.
    /// </summary>
    private int EffectiveColumns => Layout == NeoRibbonGalleryLayout.Vertical ? 1 : Math.Max(1, Columns);
    /// <summary>
    /// The computed row count uses all items, not the items of one category.
    /// </summary>
    private int EffectiveRows => Rows > 0 ? Rows : Math.Max(1, (int)Math.Ceiling((double)EffectiveItems.Count / EffectiveColumns));

    private IEnumerable<NeoRibbonGalleryCategory?> VisibleCategories
    {
        get
        {
            // Declared categories are kept in their given order, but only when at least one item
            // refers to them by an ordinal id match.
            var knownCategories = (Categories ?? [])
                .Where(category => EffectiveItems.Any(item => item.CategoryId == category.Id))
                .Cast<NeoRibbonGalleryCategory?>()
                .ToList();
            // Ids used by items but missing from Categories get a synthesized category whose label
            // is the id itself. These are appended in first-use order.
            foreach (var categoryId in EffectiveItems.Select(item => item.CategoryId).Where(id => !string.IsNullOrWhiteSpace(id)).Distinct(StringComparer.Ordinal))
            {
                if (knownCategories.All(category => category?.Id != categoryId))
                {
                    knownCategories.Add(new NeoRibbonGalleryCategory(categoryId!, categoryId!));
                }
            }
            // The uncategorised group is always rendered first.
            if (EffectiveItems.Any(item => string.IsNullOrWhiteSpace(item.CategoryId))) knownCategories.Insert(0, null);
            return knownCategories;
        }
    }

    /// <summary>
    /// A null, empty or whitespace category id all stand for the uncategorised group.
    /// </summary>
    private IEnumerable<NeoRibbonGalleryItem> ItemsForCategory(string? categoryId)
        => EffectiveItems.Where(item => (string.IsNullOrWhiteSpace(item.CategoryId) && string.IsNullOrWhiteSpace(categoryId))
            || string.Equals(item.CategoryId, categoryId, StringComparison.Ordinal));

    private string ItemClass(NeoRibbonGalleryItem item)
        => $"neo-ribbon-gallery-item{(item.IsSelected ? " is-selected" : string.Empty)}";

    private int ActiveIndex
    {
        get
        {
            if (EffectiveItems.Count == 0) return -1;
            // Resolution order: the stored index if it is in range and enabled, then the first
            // enabled selected item, then the first enabled item, and otherwise -1 when all items
            // are disabled.
            if (_activeIndex >= 0 && _activeIndex < EffectiveItems.Count && EffectiveItems[_activeIndex].IsEnabled) return _activeIndex;
            var selectedIndex = EffectiveItems.ToList().FindIndex(item => item.IsSelected && item.IsEnabled);
            return selectedIndex >= 0 ? selectedIndex : EffectiveItems.ToList().FindIndex(item => item.IsEnabled);
        }
    }

    private string GetTabIndex(NeoRibbonGalleryItem item)
        => EffectiveItems.ToList().IndexOf(item) == ActiveIndex ? "0" : "-1";

    private string IsSelected(NeoRibbonGalleryItem item)
        => item.IsSelected ? "true" : "false";

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        if (EffectiveItems.Count == 0) return;
        // Stores the resolved fallback, so the navigation that follows starts from the item that
        // currently holds tabindex 0.
        _activeIndex = ActiveIndex;
        if (_activeIndex < 0) return;

        var current = EffectiveItems[_activeIndex];
        // Arrow keys move only within the current item's category, while Home and End jump across
        // the whole list.
        var categoryItems = ItemsForCategory(current.CategoryId).ToArray();
        var categoryIndex = Array.IndexOf(categoryItems, current);
        // Example: a category of 5 items with 3 columns, current at index 2, gives column 2, row 0
        // and lastRow 1. ArrowDown then tries 1*3+2 = 5, which is clamped to 4, the last item.
        var column = categoryIndex % EffectiveColumns;
        var row = categoryIndex / EffectiveColumns;
        var lastRow = (categoryItems.Length - 1) / EffectiveColumns;

        var proposed = args.Key switch
        {
            "ArrowRight" => categoryItems[Math.Min(categoryIndex + 1, categoryItems.Length - 1)],
            "ArrowLeft" => categoryItems[Math.Max(categoryIndex - 1, 0)],
            "ArrowDown" => categoryItems[Math.Min(Math.Min(row + 1, lastRow) * EffectiveColumns + column, categoryItems.Length - 1)],
            "ArrowUp" => categoryItems[Math.Max(Math.Max(row - 1, 0) * EffectiveColumns + column, 0)],
            "Home" => EffectiveItems[0],
            "End" => EffectiveItems[^1],
            _ => current
        };

        // The proposed item is mapped back to its index in the full list. If that item is
        // disabled, a nearby enabled one is searched for.
        _activeIndex = FindEnabledIndex(Array.IndexOf(EffectiveItems.ToArray(), proposed), args.Key);

        if (args.Key is "Enter" or " ")
        {
            _keyActivated = true;
            await SelectAsync(EffectiveItems[_activeIndex]);
        }
        else if (args.Key == "Escape")
        {
            // The preview is cancelled before the parent is asked to close, so the host can revert
            // before dismissal.
            await CancelPreviewAsync();
            await DismissRequested.InvokeAsync();
        }
        else if (args.Key is "ArrowRight" or "ArrowLeft" or "ArrowDown" or "ArrowUp" or "Home" or "End")
        {
            await PreviewAsync(EffectiveItems[_activeIndex]);
        }
    }

    private int FindEnabledIndex(int proposedIndex, string key)
    {
        if (EffectiveItems[proposedIndex].IsEnabled) return proposedIndex;
        // Left, Up and End search backwards, and every other key searches forwards.
        var direction = key is "ArrowLeft" or "ArrowUp" or "End" ? -1 : 1;
        for (var offset = 1; offset < EffectiveItems.Count; offset++)
        {
            // The search wraps around the whole list, across categories. For example, with 4
            // items, a disabled proposed index 0 and ArrowLeft, it checks 3, then 2, then 1.
            var index = (proposedIndex + direction * offset + EffectiveItems.Count) % EffectiveItems.Count;
            if (EffectiveItems[index].IsEnabled) return index;
        }
        // Reached only when no other item is enabled, and it returns the proposed index unchanged.
        return proposedIndex;
    }

    private async Task SetActiveItemAsync(NeoRibbonGalleryItem item)
    {
        // IndexOf gives -1 for an item not in the list, which ActiveIndex then treats as no
        // explicit choice.
        _activeIndex = EffectiveItems.ToList().IndexOf(item);
        await PreviewAsync(item);
    }

    private async Task PreviewAsync(NeoRibbonGalleryItem item)
    {
        // With preview off, no event is raised and _isPreviewing stays false, so a cancellation
        // raises nothing either.
        if (!EnablePreview) return;
        _isPreviewing = true;
        await ItemPreview.InvokeAsync(item);
    }

    /// <summary>
    /// The browser turns Enter or Space on a focused item into a click (Detail 0) after the keydown
    /// that already applied the active item, so that click is skipped; mouse clicks always apply.
    /// </summary>
    private Task ClickAsync(MouseEventArgs args, NeoRibbonGalleryItem item)
    {
        var fromKey = _keyActivated && args.Detail == 0;
        // The flag is cleared on every click, so a stale flag can skip at most one
        // keyboard-generated click.
        _keyActivated = false;
        return fromKey ? Task.CompletedTask : SelectAsync(item);
    }

    private async Task SelectAsync(NeoRibbonGalleryItem item)
    {
        // The owning gallery marks the chosen item, after its own Disabled check.
        // Selecting ends the preview, so a later mouse leave raises no PreviewCancelled.
        _isPreviewing = false;
        await ItemSelected.InvokeAsync(item);
    }

    private async Task CancelPreviewAsync()
    {
        // Mouse leave or Escape without an open preview does nothing, so PreviewCancelled never
        // fires twice for one preview.
        if (!_isPreviewing) return;
        _isPreviewing = false;
        await PreviewCancelled.InvokeAsync();
    }
}
