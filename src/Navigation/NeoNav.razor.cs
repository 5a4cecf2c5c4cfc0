/*
 * Renders a left navigation rail as a nav element with an optional header (a toggle button and
 * title, or a custom template), a body built from the Items list or from ChildContent, and an
 * optional footer. Selection and expansion each arrive in two parameter forms (SelectedKey or
 * SelectedId, IsExpanded or IsCollapsed), and OnParametersSet reconciles them before each render.
 * Child NeoNavItem and NeoNavCategory components receive callbacks into this class: HandleSelect
 * updates the selection and raises the change events, HandleNavigate moves keyboard focus through
 * the list built by GetFocusableItems, and FocusKeyAsync asks a JS module to move DOM focus.
 * _activeKey names the item marked active for keyboard focus. The JS module is imported on first
 * need, shared by the focus and key-default calls, and released in DisposeAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Neo navigation container component - Left navigation rail
/// Contains header, navigation items, and footer with collapse/expand functionality
/// </summary>
public class NeoNav : ComponentBase, IAsyncDisposable
{
    /// <summary>Inyectado para cargar el módulo JS compartido.</summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>Clave del elemento que tiene el foco de teclado.</summary>
    private string? _activeKey;

    /// <summary>Referencia al elemento nav para foco.</summary>
    private ElementReference _navElement;

    /// <summary>Último valor de SelectedId recibido del padre.</summary>
    private string? _lastSelectedId;

    /// <summary>Módulo JS (mismo que para overlays) para focus.</summary>
    private IJSObjectReference? _overlayModule;

    /// <summary>Indicates whether the navigation menu is expanded</summary>
    [Parameter] public bool IsExpanded { get; set; } = true;

    /// <summary>Title text displayed in the header</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Accessible label for the navigation region</summary>
    [Parameter] public string? AriaLabel { get; set; }

    /// <summary>List of navigation items (flat or hierarchical)</summary>
    [Parameter] public List<NeoNavItemData>? Items { get; set; }

    /// <summary>Currently selected item key</summary>
    [Parameter] public string? SelectedKey { get; set; }

    /// <summary>Event invoked when the selected item changes</summary>
    [Parameter] public EventCallback<string> SelectedKeyChanged { get; set; }

    /// <summary>Id-based alias for <see cref="SelectedKey"/>.</summary>
    [Parameter] public string? SelectedId { get; set; }

    /// <summary>Fires when the selected id changes.</summary>
    [Parameter] public EventCallback<string> SelectedIdChanged { get; set; }

    /// <summary>Event invoked when the navigation expands or collapses</summary>
    [Parameter] public EventCallback<bool> IsExpandedChanged { get; set; }

    /// <summary>Legacy alias: inverse of <see cref="IsExpanded"/> when set.</summary>
    [Parameter] public bool? IsCollapsed { get; set; }

    /// <summary>Fires with the inverse of expanded state for <see cref="IsCollapsed"/>.</summary>
    [Parameter] public EventCallback<bool> IsCollapsedChanged { get; set; }

    /// <summary>Whether to show the header section</summary>
    [Parameter] public bool ShowHeader { get; set; } = true;

    /// <summary>Whether to show the collapse/expand toggle button in header</summary>
    [Parameter] public bool ShowToggleButton { get; set; } = true;

    /// <summary>Whether to show the footer section</summary>
    [Parameter] public bool ShowFooter { get; set; } = false;

    /// <summary>Whether users can collapse and expand the component</summary>
    [Parameter] public bool AllowCollapse { get; set; } = true;

    /// <summary>Width of the navigation menu when expanded (in pixels)</summary>
    [Parameter] public int ExpandedWidth { get; set; } = 248;

    /// <summary>Width of the navigation menu when collapsed (in pixels)</summary>
    [Parameter] public int CollapsedWidth { get; set; } = 60;

    /// <summary>Custom template for the header section</summary>
    [Parameter] public RenderFragment<bool>? HeaderTemplate { get; set; }

    /// <summary>Custom template for the footer section with logo and version info</summary>
    [Parameter] public RenderFragment<bool>? FooterTemplate { get; set; }

    /// <summary>Content to be rendered inside the navigation (when not using Items)</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Additional inline CSS styles</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Additional CSS classes</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Additional HTML attributes</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>Event invoked when a navigation item is clicked</summary>
    [Parameter] public EventCallback<NeoNavItemData> ItemInvoked { get; set; }

    /// <summary>Event invoked when a group expansion state changes</summary>
    [Parameter] public EventCallback<NeoNavItemData> GroupExpandedChanged { get; set; }

    /// <summary>Description text for accessibility</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Sequence numbers are constant literals so the diff can match frames between renders; the
    /// same numbers repeat on each pass of the item loop, and new frames need their own fixed
    /// numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", GetNavClasses());
        builder.AddAttribute(2, "style", GetNavStyle());
        // Because the captured attributes sit after class and style but before role and
        // aria-label, a captured class or style replaces the computed one, while a captured role
        // or aria-label is overridden by the values below.
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "role", "navigation");
        // Falls back from AriaLabel to Title, then to a fixed label, so the region always has an
        // accessible name.
        builder.AddAttribute(5, "aria-label", AriaLabel ?? Title ?? "Navegación");
        // The reference is only filled in after the element has rendered; FocusKeyAsync and
        // OnAfterRenderAsync pass it to JS.
        builder.AddElementReferenceCapture(6, element => _navElement = element);

        if (ShowHeader)
        {
            builder.OpenElement(7, "header");
            builder.AddAttribute(8, "class", "neo-nav-header");
            if (HeaderTemplate != null)
            {
                // A HeaderTemplate replaces the whole default header, toggle button included, and
                // receives the current expanded state.
                builder.AddContent(9, HeaderTemplate(IsExpanded));
            }
            else
            {
                // The toggle appears only when both flags are true; HandleToggle also checks
                // AllowCollapse.
                if (ShowToggleButton && AllowCollapse)
                {
                    var toggleLabel = IsExpanded ? "Colapsar navegación" : "Expandir navegación";
                    builder.OpenElement(10, "button");
                    builder.AddAttribute(11, "class", "neo-nav-toggle");
                    builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleToggle));
                    // Stops the click from bubbling to ancestor elements once the toggle has
                    // handled it.
                    builder.AddEventStopPropagationAttribute(13, "onclick", true);
                    builder.AddAttribute(14, "type", "button");
                    builder.AddAttribute(15, "aria-label", toggleLabel);
                    builder.AddAttribute(16, "title", toggleLabel);
                    builder.AddMarkupContent(17,
                        "<svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" aria-hidden=\"true\">" +
                        "<path d=\"M2 4.5a.5.5 0 0 1 .5-.5h15a.5.5 0 0 1 0 1h-15a.5.5 0 0 1-.5-.5Zm0 5a.5.5 0 0 1 .5-.5h15a.5.5 0 0 1 0 1h-15a.5.5 0 0 1-.5-.5Zm.5 4.5a.5.5 0 0 0 0 1h15a.5.5 0 0 0 0-1h-15Z\" fill=\"currentColor\"></path>" +
                        "</svg>");
                    builder.CloseElement();
                }

                // The title is dropped in the collapsed rail, where only the toggle fits.
                if (IsExpanded && !string.IsNullOrWhiteSpace(Title))
                {
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "neo-nav-title");
                    builder.AddContent(20, Title);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "neo-nav-body");
        // Items takes precedence: an empty but non-null list renders an empty body, not
        // ChildContent.
        if (Items != null)
        {
            // navIndex counts only items and categories; separators and headers don't advance it,
            // so [item, separator, item] gives indexes 0 and 1.
            var navIndex = 0;
            foreach (var item in GetVisibleItems())
            {
                switch (item.ItemType)
                {
                    case NeoNavItemType.Separator:
                        builder.AddMarkupContent(23, "<hr class=\"neo-nav-separator\" role=\"separator\">");
                        break;

                    case NeoNavItemType.Header:
                        // Group headers are hidden while the rail is collapsed, but separators
                        // still render.
                        if (IsExpanded)
                        {
                            builder.OpenElement(24, "div");
                            builder.AddAttribute(25, "class", "neo-nav-group-header");
                            builder.AddContent(26, item.Text);
                            builder.CloseElement();
                        }
                        break;

                    default:
                        if (item.HasChildren)
                        {
                            // A category gets the whole SelectedKey instead of a bool, and routes
                            // both its own and its children's selection through HandleSelect.
                            builder.OpenComponent<NeoNavCategory>(27);
                            builder.AddComponentParameter(28, "Item", item);
                            builder.AddComponentParameter(29, "NavExpanded", IsExpanded);
                            builder.AddComponentParameter(30, "SelectedKey", SelectedKey);
                            // IsActive follows the keyboard focus target, which can differ from
                            // the selected item.
                            builder.AddComponentParameter(31, "IsActive", item.Key == _activeKey);
                            builder.AddComponentParameter(32, "NavIndex", navIndex);
                            builder.AddComponentParameter(33, "OnNavigate", new Func<string, string, Task>(HandleNavigate));
                            builder.AddComponentParameter(34, "OnFocusKey", new Func<string, Task>(FocusKeyAsync));
                            builder.AddComponentParameter(35, "OnSelect", new Func<string, Task>(HandleSelect));
                            builder.AddComponentParameter(36, "OnToggleGroup", new Func<NeoNavItemData, Task>(HandleToggleGroup));
                            builder.AddComponentParameter(37, "OnChildSelect", new Func<string, Task>(HandleSelect));
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.OpenComponent<NeoNavItem>(38);
                            builder.AddComponentParameter(39, "Item", item);
                            builder.AddComponentParameter(40, "NavExpanded", IsExpanded);
                            builder.AddComponentParameter(41, "IsSelected", item.Key == SelectedKey);
                            builder.AddComponentParameter(42, "IsActive", item.Key == _activeKey);
                            builder.AddComponentParameter(43, "NavIndex", navIndex);
                            builder.AddComponentParameter(44, "OnNavigate", new Func<string, string, Task>(HandleNavigate));
                            builder.AddComponentParameter(45, "OnSelect", new Func<string, Task>(HandleSelect));
                            builder.CloseComponent();
                        }
                        navIndex++;
                        break;
                }
            }
        }
        else
        {
            builder.AddContent(46, ChildContent);
        }
        builder.CloseElement();

        if (ShowFooter && FooterTemplate != null)
        {
            builder.OpenElement(47, "footer");
            builder.AddAttribute(48, "class", "neo-nav-footer");
            builder.AddContent(49, FooterTemplate(IsExpanded));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Syncs the SelectedId alias into SelectedKey only when SelectedId actually changed since the
    /// last pass, and only if SelectedKey is unset or still equals the previous id. For example,
    /// ids going from "a" to "b" move SelectedKey from "a" to "b", but a SelectedKey the parent set
    /// to "c" is kept. A null SelectedId never clears SelectedKey.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (SelectedId != _lastSelectedId)
        {
            if (SelectedId != null && (SelectedKey == null || SelectedKey == _lastSelectedId))
                SelectedKey = SelectedId;
            _lastSelectedId = SelectedId;
        }
        // When set, IsCollapsed overrides IsExpanded on every parameter pass.
        if (IsCollapsed.HasValue)
            IsExpanded = !IsCollapsed.Value;

        // _activeKey is re-chosen only when empty or no longer focusable: the selected item if it
        // is enabled (only IsEnabled is checked), otherwise the first focusable item. With nothing
        // focusable, the old value stays.
        if (string.IsNullOrEmpty(_activeKey) || !IsKeyInFocusableItems(_activeKey))
        {
            var target = FindItemByKey(SelectedKey);
            if (target?.IsEnabled == true)
            {
                _activeKey = target.Key;
                return;
            }

            var first = GetFocusableItems().FirstOrDefault();
            if (first != null)
                _activeKey = first.Key;
        }
    }

    /// <summary>
    /// Rebuilds the focusable list on each call.
    /// </summary>
    private bool IsKeyInFocusableItems(string key)
        => !string.IsNullOrEmpty(key) && GetFocusableItems().Any(i => i.Key == key);

    /// <summary>
    /// Yields visible top-level items lazily; children are filtered separately by the callers.
    /// </summary>
    private IEnumerable<NeoNavItemData> GetVisibleItems()
    {
        if (Items == null)
            yield break;
        foreach (var item in Items.Where(i => i.IsVisible))
            yield return item;
    }

    /// <summary>
    /// Builds the keyboard order: each enabled top-level item followed by its visible, enabled
    /// children, but only when the group and the rail are both expanded. For A, then expanded group
    /// G with disabled g1 and enabled g2, the result is [A, G, g2]. A disabled group skips its
    /// children too.
    /// </summary>
    private List<NeoNavItemData> GetFocusableItems()
    {
        var focusable = new List<NeoNavItemData>();
        foreach (var item in GetVisibleItems())
        {
            if (item.ItemType is NeoNavItemType.Separator or NeoNavItemType.Header)
                continue;
            if (!item.IsEnabled)
                continue;

            focusable.Add(item);

            if (item.HasChildren && item.IsExpanded && IsExpanded)
            {
                foreach (var child in item.Children)
                    if (child.IsVisible && child.IsEnabled)
                        focusable.Add(child);
            }
        }

        return focusable;
    }

    /// <summary>
    /// Flips the local state and raises both change events, the second with the inverse value. If a
    /// parent passes IsCollapsed without handling IsCollapsedChanged, the next OnParametersSet
    /// reapplies its old value.
    /// </summary>
    private async Task HandleToggle()
    {
        if (!AllowCollapse)
            return;
        var next = !IsExpanded;
        IsExpanded = next;
        await IsExpandedChanged.InvokeAsync(next);
        await IsCollapsedChanged.InvokeAsync(!next);
    }

    /// <summary>
    /// Updates the selection and the active key, then re-renders before the callbacks run so the
    /// highlight moves at once. Both key and id change events fire with the same key; ItemInvoked
    /// fires only if FindItemByKey finds the item.
    /// </summary>
    private async Task HandleSelect(string key)
    {
        SelectedKey = key;
        _activeKey = key;
        StateHasChanged();
        await SelectedKeyChanged.InvokeAsync(key);
        await SelectedIdChanged.InvokeAsync(key);
        var item = FindItemByKey(key);
        if (item != null)
            await ItemInvoked.InvokeAsync(item);
    }

    /// <summary>
    /// Mutates the item object itself, so the change is visible through the parent's Items list and
    /// the next GetFocusableItems call.
    /// </summary>
    private async Task HandleToggleGroup(NeoNavItemData item)
    {
        item.IsExpanded = !item.IsExpanded;
        await GroupExpandedChanged.InvokeAsync(item);
    }

    /// <summary>
    /// Moves focus within the current focusable list without wrapping. With three items and fromKey
    /// at index 2, "next" gives min(3, 2) = 2 and stays put. An unknown fromKey counts as index 0,
    /// so "next" then lands on index 1, and an unknown direction keeps the current index.
    /// </summary>
    private async Task HandleNavigate(string fromKey, string direction)
    {
        var focusable = GetFocusableItems();
        if (focusable.Count == 0) return;

        var currentIndex = focusable.FindIndex(i => i.Key == fromKey);
        if (currentIndex < 0) currentIndex = 0;

        var nextIndex = direction switch
        {
            "next" => Math.Min(currentIndex + 1, focusable.Count - 1),
            "prev" => Math.Max(currentIndex - 1, 0),
            "home" => 0,
            "end" => focusable.Count - 1,
            _ => currentIndex
        };

        if (nextIndex >= 0 && nextIndex < focusable.Count)
        {
            _activeKey = focusable[nextIndex].Key;
            await FocusKeyAsync(_activeKey);
        }
    }

    /// <summary>
    /// Re-renders first so the newly active item carries its active state before JS focuses it by
    /// key within the nav element.
    /// </summary>
    private async Task FocusKeyAsync(string key)
    {
        await InvokeAsync(StateHasChanged);
        try
        {
            // Imported on first use and cached in the same field OnAfterRenderAsync uses.
            _overlayModule ??= await JS.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            // Any failure of the import or the call is caught and ignored, so focus simply stays
            // where it was.
            await _overlayModule.InvokeVoidAsync("focusNavigationItem", _navElement, key);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Blocks the browser default (page scrolling) of the keys that move between items on the key
    /// press itself, as NeoFormNav does; Tab, Enter and Space keep theirs.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Without Items the body is ChildContent and nothing here handles its keys.
        if (Items == null)
            return;
        try
        {
            // Runs after every render, not only the first, so the key defaults are re-registered
            // each time on the current nav element.
            _overlayModule ??= await JS.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            // Only JSException is caught below, so other exceptions from the import or this call
            // propagate.
            await _overlayModule.InvokeVoidAsync("setHandledKeyboardDefaults", _navElement,
                new[] { "ArrowUp", "ArrowDown", "ArrowLeft", "ArrowRight", "Home", "End" });
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Disposes the shared module reference used by both the focus and key-default calls.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Nothing to release if the module was never loaded.
        if (_overlayModule == null)
            return;
        try
        {
            await _overlayModule.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // Circuit closed before module disposal
        }
    }

    /// <summary>
    /// Searches top-level items and one level of children, ignoring visibility and enabled state.
    /// On duplicate keys the first match wins, with a parent checked before its children.
    /// </summary>
    private NeoNavItemData? FindItemByKey(string? key)
    {
        if (string.IsNullOrEmpty(key) || Items == null)
            return null;

        foreach (var item in Items)
        {
            if (item.Key == key)
                return item;
            if (item.HasChildren)
            {
                var child = item.Children.FirstOrDefault(c => c.Key == key);
                if (child != null)
                    return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Exactly one of is-collapsed or is-expanded is added; has-footer mirrors the footer rendering
    /// condition, and the caller's Class comes last.
    /// </summary>
    private string GetNavClasses()
    {
        var classes = new List<string> { "neo-nav" };
        if (!IsExpanded)
            classes.Add("is-collapsed");
        if (IsExpanded)
            classes.Add("is-expanded");
        if (ShowHeader)
            classes.Add("has-header");
        if (ShowFooter && FooterTemplate != null)
            classes.Add("has-footer");
        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);
        return string.Join(" ", classes);
    }

    /// <summary>
    /// Exposes the current and both configured widths as CSS custom properties. With defaults and
    /// expanded:
    /// "--neo-nav-width:248px;--neo-nav-expanded-width:248px;--neo-nav-collapsed-width:60px".
    /// </summary>
    private string GetNavStyle()
    {
        var width = IsExpanded ? ExpandedWidth : CollapsedWidth;
        var styles = $"--neo-nav-width:{width}px;--neo-nav-expanded-width:{ExpandedWidth}px;--neo-nav-collapsed-width:{CollapsedWidth}px";
        // The caller's Style is appended after the generated declarations, so it can redefine the
        // same properties.
        if (!string.IsNullOrWhiteSpace(Style))
            return $"{styles};{Style}";
        return styles;
    }
}
