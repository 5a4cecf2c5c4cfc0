using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Navigation;

namespace SolleVo.UiKit.Blazor.Components.Layout;
/// <summary>
/// Provides the SolleVo application frame.
/// </summary>
public class NeoApplicationShell : LayoutComponentBase, IDisposable
{
    private bool _isNavigationCollapsed;
    private bool _stateLoaded;
    private bool _lastParameterCollapsed;
    private bool _isMobileNavigationOpen;
    private bool _collapsedBeforeMobileNavigation;
    private string? _selectedFromRoute;
    /// <summary>
    /// Ids of the groups left open, kept across renders since the nav items are rebuilt each time.
    /// </summary>
    private readonly HashSet<string> _expandedGroupIds = new();
    private const string MobileNavigationId = "neo-application-shell-mobile-navigation";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", ShellClass);
        __builder.AddAttribute(2, "data-navigation-state", _isNavigationCollapsed ? "collapsed" : "expanded");
        __builder.AddAttribute(3, "data-mobile-navigation-open", _isMobileNavigationOpen ? "true" : "false");
        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "class", "neo-application-shell-mobile-nav-toggle");
        __builder.AddAttribute(6, "type", "button");
        __builder.AddAttribute(7, "aria-label", "Abrir navegación");
        __builder.AddAttribute(8, "aria-controls", MobileNavigationId);
        __builder.AddAttribute(9, "aria-expanded", _isMobileNavigationOpen ? "true" : "false");
        __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenMobileNavigationAsync));
        __builder.AddMarkupContent(11, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" aria-hidden=\"true\"><path d=\"M2 4.5a.5.5 0 0 1 .5-.5h15a.5.5 0 0 1 0 1h-15a.5.5 0 0 1-.5-.5Zm0 5a.5.5 0 0 1 .5-.5h15a.5.5 0 0 1 0 1h-15a.5.5 0 0 1-.5-.5Zm.5 4.5a.5.5 0 0 0 0 1h15a.5.5 0 0 0 0-1h-15Z\" fill=\"currentColor\"></path></svg>");
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n    ");
        __builder.OpenElement(13, "button");
        __builder.AddAttribute(14, "class", "neo-application-shell-mobile-nav-backdrop");
        __builder.AddAttribute(15, "type", "button");
        // The backdrop is excluded from tab order; the close button inside the panel and Escape
        // give keyboard users a way to close.
        __builder.AddAttribute(16, "tabindex", "-1");
        __builder.AddAttribute(17, "aria-label", "Cerrar navegación");
        __builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseMobileNavigationAsync));
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\n    ");
        __builder.OpenComponent<NeoMainShell>(20);
        __builder.AddComponentParameter(21, "ShowHeader", this.ShowHeader);
        __builder.AddComponentParameter(22, "AppTitle", this.AppTitle);
        __builder.AddComponentParameter(23, "UserText", this.UserText);
        __builder.AddComponentParameter(24, "BrandContent", this.BrandContent);
        __builder.AddComponentParameter(25, "HeaderStartContent", this.GlobalBarContent);
        __builder.AddComponentParameter(26, "HeaderEndContent", this.ProfileContent);
        __builder.AddComponentParameter(27, "RibbonContent", this.RibbonContent);
        // The sidebar width follows the internal state, not the parameter, so that mobile and
        // restored states take effect.
        __builder.AddComponentParameter(28, "SidebarWidth", this._isNavigationCollapsed ? this.CollapsedNavigationWidth : this.ExpandedNavigationWidth);
        __builder.AddAttribute(29, "SideContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder content) => {
            content.OpenElement(30, "div");
            // This id must match aria-controls on the toggle button.
            content.AddAttribute(31, "id", MobileNavigationId);
            content.AddAttribute(32, "class", "neo-application-shell-navigation-panel");
            content.AddAttribute(33, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, HandleNavigationPanelKeyDown));
            content.OpenElement(34, "button");
            content.AddAttribute(35, "class", "neo-application-shell-mobile-nav-close");
            content.AddAttribute(36, "type", "button");
            content.AddAttribute(37, "aria-label", "Cerrar navegación");
            content.AddAttribute(38, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseMobileNavigationAsync));
            content.AddMarkupContent(39, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 20 20\" fill=\"none\" aria-hidden=\"true\"><path d=\"m5.35 4.65 10 10m0-10-10 10\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\"></path></svg>");
            content.CloseElement();
            content.AddMarkupContent(40, "\n                ");
            content.OpenComponent<SolleVo.UiKit.Blazor.Components.Navigation.NeoNav>(41);
            content.AddComponentParameter(42, "Items", this.NavigationItems);
            content.AddComponentParameter(43, "Title", this.NavigationTitle);
            content.AddComponentParameter(44, "AriaLabel", this.NavigationAriaLabel);
            content.AddComponentParameter(45, "IsExpanded", !this._isNavigationCollapsed);
            content.AddComponentParameter(46, "IsExpandedChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, SetExpandedAsync));
            content.AddComponentParameter(47, "SelectedKey", this.EffectiveSelectedId);
            content.AddComponentParameter(48, "SelectedKeyChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String?>(this, SelectAsync));
            content.AddComponentParameter(49, "ExpandedWidth", this.ExpandedNavigationWidth);
            content.AddComponentParameter(50, "CollapsedWidth", this.CollapsedNavigationWidth);
            content.AddComponentParameter(51, "FooterTemplate", this.FooterTemplate);
            // The footer shows whenever actions exist or at least one secondary entry exists,
            // matching when FooterTemplate is non-null.
            content.AddComponentParameter(52, "ShowFooter", this.FooterActions != null || this.SecondaryNavigation?.Any() == true);
            content.AddComponentParameter(53, "ItemInvoked", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<SolleVo.UiKit.Blazor.Components.Navigation.NeoNavItemData?>(this, InvokeEntryAsync));
            content.AddComponentParameter(56, "GroupExpandedChanged", EventCallback.Factory.Create<NeoNavItemData>(this, RememberGroupExpansion));
            content.CloseComponent();
            content.CloseElement();
        }));
        __builder.AddAttribute(54, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder content) => {
            content.AddContent(55, this.Content);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// Gets or sets the current navigation state. Use two-way binding with <see cref="IsNavigationCollapsedChanged"/>.
    /// </summary>
    [Parameter] public bool IsNavigationCollapsed { get; set; }

    /// <summary>
    /// Gets or sets the callback invoked when the navigation collapse state changes.
    /// </summary>
    [Parameter] public EventCallback<bool> IsNavigationCollapsedChanged { get; set; }

    /// <summary>
    /// Gets or sets an optional key used to persist the navigation state in browser local storage.
    /// </summary>
    [Parameter] public string? PersistStateKey { get; set; }

    /// <summary>
    /// Gets or sets the primary application navigation entries.
    /// </summary>
    [Parameter] public IEnumerable<NeoNavigationEntry>? PrimaryNavigation { get; set; }

    /// <summary>
    /// Gets or sets secondary navigation entries.
    /// </summary>
    [Parameter] public IEnumerable<NeoNavigationEntry>? SecondaryNavigation { get; set; }

    /// <summary>
    /// Gets or sets entries for the current context.
    /// </summary>
    [Parameter] public IEnumerable<NeoNavigationEntry>? ContextualNavigation { get; set; }

    /// <summary>
    /// Gets or sets an explicitly selected navigation entry identifier.
    /// </summary>
    [Parameter] public string? SelectedNavigationId { get; set; }

    /// <summary>
    /// Gets or sets a callback invoked when the selected entry changes.
    /// </summary>
    [Parameter] public EventCallback<string?> SelectedNavigationIdChanged { get; set; }

    /// <summary>
    /// Gets or sets the top-left brand content.
    /// </summary>
    [Parameter] public RenderFragment? BrandContent { get; set; }

    /// <summary>
    /// Gets or sets the top-right profile content.
    /// </summary>
    [Parameter] public RenderFragment? ProfileContent { get; set; }

    /// <summary>
    /// Gets or sets secondary top-bar content.
    /// </summary>
    [Parameter] public RenderFragment? GlobalBarContent { get; set; }

    /// <summary>
    /// Gets or sets custom footer actions for the navigation panel.
    /// </summary>
    [Parameter] public RenderFragment? FooterActions { get; set; }

    /// <summary>
    /// Gets or sets the application ribbon content rendered below the global command bar.
    /// </summary>
    [Parameter] public RenderFragment? RibbonContent { get; set; }

    /// <summary>
    /// Gets or sets the application content.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets optional user text shown in the profile slot.
    /// </summary>
    [Parameter] public string? UserText { get; set; }

    /// <summary>
    /// Gets or sets the application title.
    /// </summary>
    [Parameter] public string? AppTitle { get; set; } = "SolleVo Business Suite";

    /// <summary>
    /// Gets or sets the navigation panel title.
    /// </summary>
    [Parameter] public string? NavigationTitle { get; set; } = "Navegación";

    /// <summary>
    /// Gets or sets the accessible label for primary navigation.
    /// </summary>
    [Parameter] public string? NavigationAriaLabel { get; set; } = "Navegación principal";

    /// <summary>
    /// Gets or sets the contextual section label.
    /// </summary>
    [Parameter] public string ContextualNavigationLabel { get; set; } = "Contexto";

    /// <summary>
    /// Gets or sets the secondary section label.
    /// </summary>
    [Parameter] public string SecondaryNavigationLabel { get; set; } = "Más opciones";

    /// <summary>
    /// Gets or sets whether the default header is rendered.
    /// </summary>
    [Parameter] public bool ShowHeader { get; set; } = true;

    /// <summary>
    /// Gets or sets the expanded navigation width in pixels.
    /// </summary>
    [Parameter] public int ExpandedNavigationWidth { get; set; } = 248;

    /// <summary>
    /// Gets or sets the collapsed navigation width in pixels.
    /// </summary>
    [Parameter] public int CollapsedNavigationWidth { get; set; } = 60;

    /// <summary>
    /// Gets or sets an additional CSS class.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// A null template hides the footer. It is built whenever footer actions or secondary entries
    /// exist, but only FooterActions is rendered into it.
    /// </summary>
    private RenderFragment<bool>? FooterTemplate =>
        FooterActions is null && SecondaryNavigation?.Any() != true
            ? null
            : _ => builder =>
            {
                if (FooterActions is not null) builder.AddContent(0, FooterActions);
            };

    /// <summary>
    /// When used as a layout, this falls back to Body; explicit ChildContent wins.
    /// </summary>
    private RenderFragment Content => ChildContent ?? Body!;
    private string ShellClass => string.IsNullOrWhiteSpace(Class)
        ? "neo-application-shell"
        : $"neo-application-shell {Class}";
    /// <summary>
    /// An explicit SelectedNavigationId always takes precedence over the selection derived from the
    /// route or from the last click.
    /// </summary>
    private string? EffectiveSelectedId => SelectedNavigationId ?? _selectedFromRoute;
    /// <summary>
    /// Rebuilt on every access, so each render reflects the current entry collections.
    /// </summary>
    private List<NeoNavItemData> NavigationItems => BuildItems();

    protected override void OnInitialized()
    {
        // Initial state comes from the parameter until a stored value, if any, is read after the
        // first render.
        _isNavigationCollapsed = IsNavigationCollapsed;
        _lastParameterCollapsed = IsNavigationCollapsed;
        // This subscription is removed in Dispose; without that, the navigation manager would keep
        // the component alive.
        Navigation.LocationChanged += HandleLocationChanged;
        ResolveSelectionFromRoute();
    }

    protected override void OnParametersSet()
    {
        // Copies the parameter only until the first render, or when the parent
        // actually changes it. Otherwise every parent re-render would overwrite a state restored
        // from local storage or toggled locally with a stale bound value.
        if (!_stateLoaded || IsNavigationCollapsed != _lastParameterCollapsed)
        {
            _isNavigationCollapsed = IsNavigationCollapsed;
            _lastParameterCollapsed = IsNavigationCollapsed;
        }

        ResolveSelectionFromRoute();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Local storage is read only after the first render, because JS interop is not available
        // during prerendering. Without a key, the state comes from the parameter alone.
        if (!firstRender)
            return;

        // From now on only a real parameter change overrides a state toggled locally or forced by
        // the mobile panel.
        _stateLoaded = true;
        if (string.IsNullOrWhiteSpace(PersistStateKey))
            return;

        try
        {
            var stored = await JS.InvokeAsync<string?>("localStorage.getItem", StorageKey);
            // Only "true" or "false", in any casing, are accepted. A missing item (null) or any
            // other text leaves the parameter-driven state untouched.
            if (bool.TryParse(stored, out var collapsed))
            {
                _isNavigationCollapsed = collapsed;
                await IsNavigationCollapsedChanged.InvokeAsync(collapsed);
                // A re-render is needed because this value is set after the first render has
                // already been produced.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (JSException)
        {
        }
        catch (InvalidOperationException)
        {
        }
    }

    private async Task SetExpandedAsync(bool expanded) =>
        await SetCollapsedAsync(!expanded);

    private async Task SetCollapsedAsync(bool collapsed)
    {
        _isNavigationCollapsed = collapsed;
        // _lastParameterCollapsed keeps the parent's value: an unbound parent passes it unchanged,
        // which leaves this state, and a bound one passes back the value raised here.
        await IsNavigationCollapsedChanged.InvokeAsync(collapsed);

        if (!string.IsNullOrWhiteSpace(PersistStateKey))
        {
            try
            {
                // Written in lowercase ("true"/"false"); bool.TryParse reads it back on the next
                // load.
                await JS.InvokeVoidAsync("localStorage.setItem", StorageKey, collapsed.ToString().ToLowerInvariant());
            }
            catch (JSException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    private async Task SelectAsync(string? id)
    {
        _selectedFromRoute = id;
        await SelectedNavigationIdChanged.InvokeAsync(id);
    }

    private async Task InvokeEntryAsync(NeoNavItemData? item)
    {
        // Selection is raised first, the mobile menu is closed next, and navigation happens last,
        // so the new location resolves against an already-closed panel.
        await SelectAsync(item!.Id);
        if (_isMobileNavigationOpen)
            await CloseMobileNavigationAsync();

        // Entries without a route, such as group headers, only change the selection.
        if (!string.IsNullOrWhiteSpace(item.Route))
            Navigation.NavigateTo(item.Route);
    }

    private Task OpenMobileNavigationAsync()
    {
        // Opening twice would overwrite the remembered state with the forced expanded value.
        if (_isMobileNavigationOpen)
            return Task.CompletedTask;

        // Remembers the desktop collapse state so closing the mobile menu restores it. The mobile
        // panel always opens expanded. These changes are not raised through
        // IsNavigationCollapsedChanged or persisted.
        _collapsedBeforeMobileNavigation = _isNavigationCollapsed;
        _isNavigationCollapsed = false;
        _isMobileNavigationOpen = true;
        return Task.CompletedTask;
    }

    private Task CloseMobileNavigationAsync()
    {
        // Closing when already closed would otherwise restore a stale remembered state.
        if (!_isMobileNavigationOpen)
            return Task.CompletedTask;

        _isNavigationCollapsed = _collapsedBeforeMobileNavigation;
        _isMobileNavigationOpen = false;
        return Task.CompletedTask;
    }

    private async Task HandleNavigationPanelKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
            await CloseMobileNavigationAsync();
    }

    private void HandleLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        // Route changes recompute the selection. StateHasChanged is marshalled onto the renderer's
        // dispatcher because this event can be raised outside it, and the task is not awaited.
        ResolveSelectionFromRoute();
        _ = InvokeAsync(StateHasChanged);
    }

    private void ResolveSelectionFromRoute()
    {
        var current = Navigation.ToBaseRelativePath(Navigation.Uri);
        // The entry with the longest matching Href wins, so a deeper child beats a prefix-matching
        // parent; among equally long ones, the first in primary, contextual, secondary order wins.
        var match = Flatten(AllEntries()).Where(entry => IsRouteMatch(entry, current)).MaxBy(entry => entry.Href!.Length);
        // A newly matched child opens the groups above it; an unchanged match leaves them as the
        // user set them.
        if (match is not null && match.Id != _selectedFromRoute)
            _expandedGroupIds.UnionWith(AllEntries().SelectMany(entry => AncestorIds(entry, match)));
        // Set to null when nothing matches, which clears the route-based selection.
        _selectedFromRoute = match?.Id;
    }

    private static IEnumerable<string> AncestorIds(NeoNavigationEntry entry, NeoNavigationEntry target)
    {
        var below = entry.Children.SelectMany(child => AncestorIds(child, target)).ToList();
        return below.Count > 0 || entry.Children.Contains(target) ? below.Prepend(entry.Id) : below;
    }

    private void RememberGroupExpansion(NeoNavItemData item)
    {
        if (item.IsExpanded)
            _expandedGroupIds.Add(item.Id);
        else
            _expandedGroupIds.Remove(item.Id);
    }

    private List<NeoNavItemData> BuildItems()
    {
        var items = new List<NeoNavItemData>();
        AddEntries(items, PrimaryNavigation);
        AddSection(items, ContextualNavigationLabel, ContextualNavigation);
        AddSection(items, SecondaryNavigationLabel, SecondaryNavigation);
        return items;
    }

    private void AddSection(
        List<NeoNavItemData> target,
        string label,
        IEnumerable<NeoNavigationEntry>? entries)
    {
        // Empty or null sections add neither a header nor a separator.
        if (entries?.Any() != true)
            return;

        // A separator is added only between sections, never before the first item. With no primary
        // entries, the contextual header is the first item.
        if (target.Count > 0)
            target.Add(new NeoNavItemData { ItemType = NeoNavItemType.Separator });

        target.Add(new NeoNavItemData { ItemType = NeoNavItemType.Header, Text = label });
        AddEntries(target, entries);
    }

    private void AddEntries(List<NeoNavItemData> target, IEnumerable<NeoNavigationEntry>? entries)
    {
        if (entries is null)
            return;

        target.AddRange(entries.Select(ToNavItem));
    }

    private NeoNavItemData ToNavItem(NeoNavigationEntry entry) => new()
    {
        Id = entry.Id,
        Text = entry.Label,
        Route = entry.Href,
        Match = entry.Match,
        Icon = entry.Icon,
        IsEnabled = entry.IsEnabled,
        Tooltip = entry.Tooltip,
        Badge = entry.Badge,
        ItemType = entry.Children.Count > 0 ? NeoNavItemType.Group : NeoNavItemType.Item,
        IsExpanded = _expandedGroupIds.Contains(entry.Id),
        Children = entry.Children.Select(ToNavItem).ToList()
    };

    private IEnumerable<NeoNavigationEntry> AllEntries() =>
        (PrimaryNavigation ?? [])
        .Concat(ContextualNavigation ?? [])
        .Concat(SecondaryNavigation ?? []);

    private static IEnumerable<NeoNavigationEntry> Flatten(IEnumerable<NeoNavigationEntry> entries) =>
        entries.SelectMany(entry => new[] { entry }.Concat(Flatten(entry.Children)));

    private static bool IsRouteMatch(NeoNavigationEntry entry, string current)
    {
        if (string.IsNullOrWhiteSpace(entry.Href))
            return false;

        var href = entry.Href.TrimStart('/');
        // With NavLinkMatch.All, the full path and query must be equal, ignoring case. Trailing
        // slashes and query order are significant here.
        if (entry.Match == NavLinkMatch.All)
            return string.Equals(current, href, StringComparison.OrdinalIgnoreCase);

        // Prefix matching compares paths without the query or a trailing slash. "orders" matches
        // "orders" and "orders/5", but not "orders-archive", because of the "/" boundary.
        var path = href.Split('?', 2)[0].TrimEnd('/');
        var currentPath = current.Split('?', 2)[0].TrimEnd('/');
        if (!(currentPath.Equals(path, StringComparison.OrdinalIgnoreCase)
              || currentPath.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)))
            return false;

        // If the declared route has query constraints, the current URL must also match them.
        if (href.IndexOf('?') < 0)
            return true;

        // Every expected query pair must be present with an identical value. Extra parameters in
        // the current URL are allowed. Example: "list?tab=a" matches "list?tab=a&page=2" but not
        // "list?tab=b".
        var expectedQuery = ParseQuery(href);
        var actualQuery = ParseQuery(current);
        // Keys are compared ignoring case, but values are compared with ordinal case-sensitive
        // equality.
        return expectedQuery.All(pair => actualQuery.TryGetValue(pair.Key, out var actual) && actual == pair.Value);
    }

    private static Dictionary<string, string> ParseQuery(string value)
    {
        // Everything after the first '?' is treated as the query. A value with no '?' yields an
        // empty dictionary.
        var query = value.Split('?', 2).Skip(1).FirstOrDefault();
        // Parts without '=' are dropped, and names and values are percent-decoded. For a repeated
        // key the first value wins.
        return query is null
            ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            : query.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split('=', 2))
                .Where(parts => parts.Length == 2)
                .DistinctBy(parts => Uri.UnescapeDataString(parts[0]), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(parts => Uri.UnescapeDataString(parts[0]), parts => Uri.UnescapeDataString(parts[1]), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The prefix namespaces the key within shared local storage. Example: key "main" gives
    /// "sollevo.application-shell:main".
    /// </summary>
    private string StorageKey => "sollevo.application-shell:" + PersistStateKey;

    /// <inheritdoc />
    public void Dispose() => Navigation.LocationChanged -= HandleLocationChanged;
}
