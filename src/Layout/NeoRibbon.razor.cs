/*
 * Hosts a ribbon whose tabs, contextual tab groups and scaling groups register themselves, and
 * decides the active visible tab, whether the panel is minimized and which size each group of the
 * active tab uses. Active tab, minimized flag and quick-access position follow their parameters
 * when the parent changes them, but otherwise live in local fields. After the first render it
 * loads saved state from an injected store or browser local storage, and later changes are written
 * after a 300 ms debounce. Without a given width, a JavaScript module reports width and keys back
 * through SetMeasuredWidth and HandleGlobalRibbonKey, which drive scaling and key tips.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Presentation;
using SolleVo.UiKit.Blazor.Components.Ribbon;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public partial class NeoRibbon : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Tabs in registration order; VisibleTabs filters and reorders them, so an index here need not
    /// match the rendered order.
    /// </summary>
    private readonly List<NeoRibbonTab> _tabs = [];
    /// <summary>
    /// Contextual groups in registration order; a group's list index is its accent index,
    /// renumbered when one leaves.
    /// </summary>
    private readonly List<NeoRibbonTabGroup> _contextualGroups = [];
    /// <summary>
    /// Scaling groups of all tabs; ResolveScaling only sizes those whose TabId matches the active
    /// tab.
    /// </summary>
    private readonly List<NeoRibbonGroup> _scalingGroups = [];
    /// <summary>
    /// Shared with descendants through the public Context property; it carries active tab, width,
    /// breakpoint and theme plus the command list, and raises the events subscribed in
    /// OnInitialized.
    /// </summary>
    private readonly NeoRibbonContext _ribbonContext = new();
    private readonly NeoRibbonQuickAccessContext _quickAccessContext = new();
    /// <summary>
    /// Set when a tab is chosen while minimized so the panel shows for now; cleared on mouse leave
    /// or when minimize is toggled.
    /// </summary>
    private bool _tempExpanded;
    /// <summary>
    /// Active tab key used when the parent does not control selection; it may name a tab that is
    /// gone, in which case ResolveActiveTabKey falls back to the first visible tab.
    /// </summary>
    private string? _uncontrolledActiveTabKey;
    /// <summary>
    /// Local minimized state; it follows IsMinimized only when that parameter's value changes, so a
    /// local toggle survives re-renders with an unchanged parameter.
    /// </summary>
    private bool _effectiveIsMinimized;
    /// <summary>
    /// Last IsMinimized value seen, used to detect a real parameter change.
    /// </summary>
    private bool _lastIsMinimizedParameter;
    /// <summary>
    /// False until the first OnParametersSet, so the initial parameter value is adopted.
    /// </summary>
    private bool _hasReceivedMinimizedParameter;
    /// <summary>
    /// Makes the over-100-tabs warning appear once per instance.
    /// </summary>
    private bool _hasWarnedAboutTabLimit;
    /// <summary>
    /// Last requested id copied into the local key; a re-render with the same id does not undo a
    /// local tab switch.
    /// </summary>
    private string? _lastUncontrolledRequestedTabId;
    private ElementReference _root;
    /// <summary>
    /// Set only when the module import and observation calls succeed; DisposeAsync uses it to stop
    /// observing.
    /// </summary>
    private IJSObjectReference? _layoutModule;
    /// <summary>
    /// Lets the JS module call SetMeasuredWidth and HandleGlobalRibbonKey; disposed when the import
    /// fails and on disposal.
    /// </summary>
    private DotNetObjectReference<NeoRibbon>? _selfReference;
    /// <summary>
    /// Width reported by JS, used only when AvailableWidth is not positive.
    /// </summary>
    private double _measuredWidth;
    private bool _keyTipsVisible;
    /// <summary>
    /// Upper-cased letters and digits typed since key tips appeared, matched as a prefix of the
    /// resolved key tips.
    /// </summary>
    private string _keyTipBuffer = string.Empty;
    /// <summary>
    /// Announcement text describing the last contextual group that became available or hidden.
    /// </summary>
    private string? _contextAnnouncement;
    /// <summary>
    /// Loaded state filtered to known commands and groups, then updated in memory by the Update
    /// methods; null until something is loaded or updated.
    /// </summary>
    private NeoRibbonState? _persistedState;
    private INeoRibbonStateStore? _stateStore;
    /// <summary>
    /// Cancelled and replaced on each new save, so only the latest change inside the delay is
    /// written.
    /// </summary>
    private CancellationTokenSource? _stateSaveCancellation;
    /// <summary>
    /// Pending save, awaited in DisposeAsync.
    /// </summary>
    private Task? _stateSaveTask;
    /// <summary>
    /// Set at the start of loading and stays set even if loading fails; the Update methods and
    /// saves do nothing before it.
    /// </summary>
    private bool _stateLoaded;
    /// <summary>
    /// Quick-access position actually shown; it follows the parameter when that changes, and on
    /// load takes the stored position when no change callback is bound.
    /// </summary>
    private NeoRibbonQuickAccessPosition _effectiveQuickAccessPosition;
    private NeoRibbonQuickAccessPosition _lastQuickAccessPositionParameter;
    private bool _hasReceivedQuickAccessPositionParameter;

    [Parameter] public string DisplayMode { get; set; } = "Classic";
    [Parameter] public bool IsMinimized { get; set; }
    [Parameter] public EventCallback<bool> IsMinimizedChanged { get; set; }
    [Parameter] public bool IsMinimizable { get; set; } = true;
    [Parameter] public bool MinimizeButtonVisible { get; set; } = true;
    [Parameter] public NeoRibbonCommand? HelpCommand { get; set; }
    [Parameter] public string? ActiveTabId { get; set; }
    [Parameter] public EventCallback<string> ActiveTabIdChanged { get; set; }
    /// <summary>
    /// ActiveTabId takes precedence over ActiveTabKey when both are set.
    /// </summary>
    [Parameter] public string? ActiveTabKey { get; set; }
    [Parameter] public EventCallback<string> ActiveTabKeyChanged { get; set; }
    [Parameter] public string? AccentColor { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    /// <summary>
    /// When positive it replaces the JS-measured width, and the JS module is then not loaded.
    /// </summary>
    [Parameter] public double AvailableWidth { get; set; }
    [Parameter] public NeoRibbonControlSize Breakpoint { get; set; }
    [Parameter] public string? Theme { get; set; }
    [Parameter] public RenderFragment? TopBarContent { get; set; }
    [Parameter] public RenderFragment? TabRightContent { get; set; }
    [Parameter] public RenderFragment? ApplicationMenuContent { get; set; }
    [Parameter] public RenderFragment? QuickAccessContent { get; set; }
    [Parameter] public NeoRibbonQuickAccessPosition QuickAccessPosition { get; set; }
    [Parameter] public EventCallback<NeoRibbonQuickAccessPosition> QuickAccessPositionChanged { get; set; }
    /// <summary>
    /// Null colour values fall back to these same defaults in GetStyle.
    /// </summary>
    [Parameter] public string? TabBackgroundColor { get; set; } = "#f5f5f5";
    [Parameter] public string? PanelBackgroundColor { get; set; } = "#ffffff";
    [Parameter] public string? ActiveIndicatorColor { get; set; } = "var(--neo-primary)";
    [Parameter] public string? ButtonHoverBackgroundColor { get; set; } = "var(--neutral-fill-stealth-hover)";
    [Parameter] public bool PersistState { get; set; } = true;
    [Parameter] public string StateStorageKey { get; set; } = "sollevo.ribbon.state";
    /// <summary>
    /// When set, the storage key becomes StateStorageKey:StateId so several ribbons keep separate
    /// stored state.
    /// </summary>
    [Parameter] public string? StateId { get; set; }
    /// <summary>
    /// Looked up by exact, case-sensitive name; with duplicate names the first one wins.
    /// </summary>
    [Parameter] public IReadOnlyList<NeoRibbonCustomSizeDefinition> CustomSizeDefinitions { get; set; } = [];
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
    [Parameter] public string? Description { get; set; }
    public NeoRibbonContext Context => _ribbonContext;

    internal NeoRibbonCustomSizeDefinition? FindCustomSizeDefinition(string name) =>
        CustomSizeDefinitions.FirstOrDefault(definition => string.Equals(definition.Name, name, StringComparison.Ordinal));

    /// <summary>
    /// Null until state is loaded or updated, or when the store held no state.
    /// </summary>
    internal IReadOnlyList<string>? PersistedQuickAccessCommandIds => _persistedState?.QuickAccessCommandIds;

    /// <summary>
    /// Returns null rather than false when no entry exists, so the caller can keep its own default.
    /// </summary>
    internal bool? GetPersistedCheckedCommandState(string commandId)
    {
        return _persistedState?.CheckedCommands.TryGetValue(commandId, out var isChecked) == true ? isChecked : null;
    }

    internal bool IsGroupCollapsed(string groupId)
    {
        // Ordinal match; false when no state is loaded.
        return _persistedState?.CollapsedGroupIds.Contains(groupId, StringComparer.Ordinal) == true;
    }

    /// <summary>
    /// Controlled means a requested id is present and the parent listens for changes; otherwise
    /// selection is tracked locally even when an id is passed.
    /// </summary>
    private bool HasControlledSelection => !string.IsNullOrWhiteSpace(RequestedActiveTabId)
        && (ActiveTabIdChanged.HasDelegate || ActiveTabKeyChanged.HasDelegate);

    private bool EffectiveIsMinimized => _effectiveIsMinimized;

    /// <summary>
    /// Evaluating this also writes the result into the context's ActiveTabId.
    /// </summary>
    private string EffectiveActiveTab => ResolveActiveTabKey();

    /// <summary>
    /// Core tabs first, contextual tabs after; OrderBy is stable so registration order holds within
    /// each set. Rebuilt on every access.
    /// </summary>
    private IReadOnlyList<NeoRibbonTab> VisibleTabs => _tabs
        .Where(tab => tab.IsVisible)
        .OrderBy(tab => tab.IsContextualTab ? 1 : 0)
        .ToArray();

    private IReadOnlyList<NeoRibbonTab> CoreTabs => VisibleTabs.Where(tab => !tab.IsContextualTab).ToArray();

    /// <summary>
    /// Contextual tabs grouped by group id in first-seen order; label and accent come from the
    /// group's first tab, the label falling back to the id. Contextual tabs without a group id are
    /// left out.
    /// </summary>
    private IReadOnlyList<(string Id, string Label, int AccentIndex, IReadOnlyList<NeoRibbonTab> Tabs)> VisibleContextualGroups =>
        VisibleTabs
            .Where(tab => tab.IsContextualTab && !string.IsNullOrWhiteSpace(tab.ContextualGroupId))
            .GroupBy(tab => tab.ContextualGroupId!, StringComparer.Ordinal)
            .Select(group => (
                group.Key,
                Label: group.First().ContextualGroupLabel ?? group.Key,
                AccentIndex: group.First().ContextualAccentIndex,
                Tabs: (IReadOnlyList<NeoRibbonTab>)group.ToArray()))
            .ToArray();

    private string? RequestedActiveTabId => ActiveTabId ?? ActiveTabKey;

    /// <summary>
    /// Only dark or light in any case pass through, normalized to lower case; anything else,
    /// including null, gives null.
    /// </summary>
    private string? EffectiveTheme => string.Equals(Theme, "dark", StringComparison.OrdinalIgnoreCase)
        ? "dark"
        : string.Equals(Theme, "light", StringComparison.OrdinalIgnoreCase) ? "light" : null;

    /// <summary>
    /// Any value other than TabsOnly, compared case-insensitively, counts as Classic.
    /// </summary>
    private string EffectiveDisplayMode => string.Equals(DisplayMode, "TabsOnly", StringComparison.OrdinalIgnoreCase)
        ? "TabsOnly"
        : "Classic";

    private NeoRibbonQuickAccessPosition EffectiveQuickAccessPosition => _effectiveQuickAccessPosition;

    internal void RegisterTab(NeoRibbonTab tab)
    {
        // Re-registering the same instance is allowed and only re-renders; a different instance
        // with an existing Id throws.
        if (_tabs.Any(existing => existing.Id == tab.Id && !ReferenceEquals(existing, tab)))
        {
            throw new InvalidOperationException($"NeoRibbon contains more than one tab with Id '{tab.Id}'. Tab IDs must be unique.");
        }

        if (!_tabs.Contains(tab))
        {
            _tabs.Add(tab);
        }

        // Past 100 tabs a warning is logged once, but the tab is still registered.
        if (_tabs.Count > 100 && !_hasWarnedAboutTabLimit)
        {
            _hasWarnedAboutTabLimit = true;
            Console.WriteLine("[NeoRibbon] More than 100 tabs were declared. The Ribbon framework supports a maximum of 100 core and contextual tabs.");
        }

        StateHasChanged();
    }

    internal void RegisterContextualGroup(NeoRibbonTabGroup group)
    {
        // A different instance with an existing Id throws; the same instance registering again is
        // ignored.
        if (_contextualGroups.Any(existing => existing.Id == group.Id && !ReferenceEquals(existing, group)))
        {
            throw new InvalidOperationException($"NeoRibbon contains more than one contextual tab group with Id '{group.Id}'. Group IDs must be unique.");
        }

        if (_contextualGroups.Contains(group))
        {
            return;
        }

        _contextualGroups.Add(group);
        // Accent index is the position at registration: first group 0, second 1, and so on.
        group.AssignAccentIndex(_contextualGroups.Count - 1);
        StateHasChanged();
    }

    internal void UnregisterContextualGroup(NeoRibbonTabGroup group)
    {
        if (!_contextualGroups.Remove(group))
        {
            return;
        }

        // Renumbers the remaining groups so accent indexes stay 0 to n-1 without gaps: removing
        // the first of three gives the other two 0 and 1.
        for (var index = 0; index < _contextualGroups.Count; index++)
        {
            _contextualGroups[index].AssignAccentIndex(index);
        }

        StateHasChanged();
    }

    internal void RegisterScalingGroup(NeoRibbonGroup group)
    {
        if (!_scalingGroups.Contains(group))
        {
            _scalingGroups.Add(group);
        }
        // Recomputes sizes at once so the new group is counted.
        ResolveScaling();
    }

    internal void UnregisterScalingGroup(NeoRibbonGroup group)
    {
        // Remaining groups are not rescaled here; that happens on the next parameter set, tab
        // change or width report.
        _scalingGroups.Remove(group);
    }

    protected override void OnParametersSet()
    {
        _ribbonContext.ActiveTabId = EffectiveActiveTab;
        _ribbonContext.AvailableWidth = AvailableWidth;
        _ribbonContext.Breakpoint = Breakpoint;
        _ribbonContext.Theme = Theme;
        // Adopt IsMinimized on the first call or when the parent's value changes; otherwise a
        // local toggle would be overwritten by the unchanged parameter on every render.
        if (!_hasReceivedMinimizedParameter || IsMinimized != _lastIsMinimizedParameter)
        {
            _effectiveIsMinimized = IsMinimized;
            _lastIsMinimizedParameter = IsMinimized;
            _hasReceivedMinimizedParameter = true;
        }
        if (!_hasReceivedQuickAccessPositionParameter || QuickAccessPosition != _lastQuickAccessPositionParameter)
        {
            _effectiveQuickAccessPosition = QuickAccessPosition;
            _lastQuickAccessPositionParameter = QuickAccessPosition;
            _hasReceivedQuickAccessPositionParameter = true;
            // A changed position is written to the store only once persistence has started.
            if (_stateLoaded)
            {
                ScheduleStateSave();
            }
        }
        // In uncontrolled mode a newly requested id replaces the local choice, but the same id
        // passed again does not, so a tab the user picked stays active across renders.
        if (!HasControlledSelection && !string.Equals(_lastUncontrolledRequestedTabId, RequestedActiveTabId, StringComparison.Ordinal))
        {
            _uncontrolledActiveTabKey = RequestedActiveTabId;
            _lastUncontrolledRequestedTabId = RequestedActiveTabId;
        }
        // Active tab or AvailableWidth may have changed, so the active tab's groups are sized
        // again.
        ResolveScaling();
    }

    protected override void OnInitialized()
    {
        // Both handlers are removed in DisposeAsync.
        _ribbonContext.ContextAvailabilityChanged += HandleContextAvailabilityChanged;
        _ribbonContext.CommandsChanged += HandleCommandsChanged;
    }

    internal void UnregisterTab(NeoRibbonTab tab)
    {
        if (!_tabs.Remove(tab))
        {
            return;
        }

        // If the removed tab was the local active one, clear the key so ResolveActiveTabKey falls
        // back to the first visible tab.
        if (!HasControlledSelection && _uncontrolledActiveTabKey == tab.Id)
        {
            _uncontrolledActiveTabKey = null;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Preference order: the requested id when controlled and visible, the local key when
    /// uncontrolled and visible, otherwise the first visible tab, core tabs before contextual. With
    /// no visible tabs the requested id is returned as is, which may be null. Example: controlled
    /// with ActiveTabId "home" hidden and visible tabs [view, design] gives view.
    /// </summary>
    private string ResolveActiveTabKey()
    {
        var effectiveTabKey = RequestedActiveTabId;

        if (VisibleTabs.Count > 0)
        {
            if (HasControlledSelection && VisibleTabs.Any(tab => tab.Id == RequestedActiveTabId))
            {
                effectiveTabKey = RequestedActiveTabId;
            }
            else if (!HasControlledSelection && VisibleTabs.Any(tab => tab.Id == _uncontrolledActiveTabKey))
            {
                effectiveTabKey = _uncontrolledActiveTabKey;
            }
            else
            {
                effectiveTabKey = VisibleTabs[0].Id;
            }
        }

        // Keeps the shared context in step each time the active tab is read.
        _ribbonContext.ActiveTabId = effectiveTabKey;

        return effectiveTabKey!;
    }

    private async Task ActivateTabAsync(string key)
    {
        // Keys of hidden or unknown tabs are ignored.
        if (!VisibleTabs.Any(tab => tab.Id == key))
        {
            return;
        }

        // Choosing a tab while minimized shows the panel temporarily without changing the
        // minimized state.
        if (EffectiveIsMinimized)
        {
            _tempExpanded = true;
        }

        if (!HasControlledSelection)
        {
            _uncontrolledActiveTabKey = key;
        }

        // The id callback is preferred; otherwise the key callback is invoked, and invoking an
        // unbound EventCallback does nothing.
        if (ActiveTabIdChanged.HasDelegate)
        {
            await ActiveTabIdChanged.InvokeAsync(key);
        }
        else
        {
            await ActiveTabKeyChanged.InvokeAsync(key);
        }

        // Sizes the new tab's groups and saves the new active tab.
        ResolveScaling();
        ScheduleStateSave();
    }

    /// <summary>
    /// Greedy fit: each group of the active tab starts at its first size, and while the estimated
    /// total exceeds the width, the group with the lowest Priority that can still shrink steps to
    /// its next size. Example with default sizes, width 500 and two groups of MinClassicWidth 400
    /// at priorities 1 and 2: 800, then group one goes 700, 600, 528 (Popup is 128) and can shrink
    /// no further, then group two Medium gives 428, which fits.
    /// </summary>
    private void ResolveScaling()
    {
        var activeTab = EffectiveActiveTab;
        var groups = _scalingGroups.Where(group => string.Equals(group.TabId, activeTab, StringComparison.Ordinal)).ToArray();
        // With no groups on the active tab, or no width known below, the earlier calculated sizes
        // stay.
        if (groups.Length == 0)
        {
            return;
        }

        // AvailableWidth wins when positive; otherwise the JS-measured width is used.
        var availableWidth = AvailableWidth > 0 ? AvailableWidth : _measuredWidth;
        if (availableWidth <= 0)
        {
            return;
        }

        // Sizes come from the active tab's scaling policy for the group's ScalingId, else Large,
        // Medium, Small, Popup in that order.
        var levels = groups.Select(group => new
        {
            Group = group,
            Sizes = _tabs.FirstOrDefault(tab => tab.Id == activeTab)?.ScalingPolicy?.GetSizes(group.ScalingId)
                ?? [NeoRibbonControlSize.Large, NeoRibbonControlSize.Medium, NeoRibbonControlSize.Small, NeoRibbonControlSize.Popup],
            Level = 0
        }).ToArray();
        // indices[i] counts how many steps group i has shrunk and indexes its Sizes list.
        var indices = new int[levels.Length];

        while (GetWidth() > availableWidth)
        {
            // Lowest Priority first, ties kept in registration order because OrderBy is stable; -1
            // means no group can shrink, so the loop stops even if the total still overflows.
            var candidateIndex = Enumerable.Range(0, indices.Length)
                .OrderBy(index => levels[index].Group.Priority)
                .Where(index => indices[index] + 1 < levels[index].Sizes.Count)
                .DefaultIfEmpty(-1)
                .First();

            if (candidateIndex < 0)
            {
                break;
            }

            indices[candidateIndex]++;
        }

        // Each group receives the size it ended on; Math.Min keeps the index within its size list.
        for (var index = 0; index < levels.Length; index++)
        {
            levels[index].Group.SetCalculatedSize(levels[index].Sizes[Math.Min(indices[index], levels[index].Sizes.Count - 1)]);
        }

        // Sums each group's estimate at its current step through GetGroupWidth; recomputed on
        // every loop pass.
        double GetWidth()
        {
            var total = 0d;
            for (var index = 0; index < levels.Length; index++)
            {
                total += GetGroupWidth(levels[index].Group, levels[index].Sizes[Math.Min(indices[index], levels[index].Sizes.Count - 1)]);
            }

            return total;
        }
    }

    private void HandleContextAvailabilityChanged(object? sender, NeoRibbonContextAvailabilityChangedEventArgs args)
    {
        // Uses the registered group's label, or the raw group id when no group with that id is
        // registered.
        var groupLabel = _contextualGroups.FirstOrDefault(candidate => string.Equals(candidate.Id, args.TabGroupId, StringComparison.Ordinal))?.Label ?? args.TabGroupId;
        _contextAnnouncement = args.Availability == NeoRibbonContextAvailability.Hidden
            ? $"Las herramientas contextuales {groupLabel} ya no están disponibles."
            : $"Las herramientas contextuales {groupLabel} están disponibles.";
        // Only an Active change picks a tab to switch to: the first visible tab of that group.
        var activeContextualTab = args.Availability == NeoRibbonContextAvailability.Active
            ? _tabs.FirstOrDefault(tab => tab.IsVisible && string.Equals(tab.ContextualGroupId, args.TabGroupId, StringComparison.Ordinal))
            : null;
        // The switch runs on the renderer through InvokeAsync and is not awaited.
        _ = InvokeAsync(() => HandleContextAvailabilityChangedAsync(activeContextualTab));
    }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on the first render only; under the bUnit runtime loading happens only when a store
        // is injected.
        if (firstRender && PersistState && (Services.GetService<INeoRibbonStateStore>() is not null || !IsBunitJsRuntime))
        {
            await LoadPersistedStateAsync();
        }

        // Width and keyboard observation start once, and only when the parent supplies no width.
        if (!firstRender || AvailableWidth > 0 || IsBunitJsRuntime)
        {
            return;
        }

        try
        {
            _layoutModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-ribbon-gallery.js");
            _selfReference = DotNetObjectReference.Create(this);
            await _layoutModule.InvokeVoidAsync("observeWidth", _root, _selfReference);
            await _layoutModule.InvokeVoidAsync("observeKeyboard", _root, _selfReference);
        }
        catch (JSException)
        {
            // On a JS failure the ribbon runs without measurement; with no module stored, disposal
            // skips the unobserve calls.
            _selfReference?.Dispose();
            _selfReference = null;
            _layoutModule = null;
        }
    }

    private async Task LoadPersistedStateAsync()
    {
        // Set before the store is read, so saves and updates are enabled even when nothing is
        // stored.
        _stateLoaded = true;
        try
        {
            // An injected store wins; otherwise browser local storage under the key, suffixed with
            // StateId when given.
            _stateStore = Services.GetService<INeoRibbonStateStore>()
                ?? new LocalStorageNeoRibbonStateStore(JS, string.IsNullOrWhiteSpace(StateId) ? StateStorageKey : $"{StateStorageKey}:{StateId}");
            if (await _stateStore.LoadAsync() is not { } state)
            {
                return;
            }

            // Drops stored checked states for commands not registered and collapsed ids matching
            // no scaling group's ScalingId, so entries for removed items are not reapplied.
            var knownCommandIds = _ribbonContext.Commands.Select(command => command.Id).ToHashSet(StringComparer.Ordinal);
            state = state with
            {
                CheckedCommands = state.CheckedCommands
                    .Where(pair => knownCommandIds.Contains(pair.Key))
                    .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal),
                CollapsedGroupIds = state.CollapsedGroupIds
                    .Where(id => _scalingGroups.Any(group => string.Equals(group.ScalingId, id, StringComparison.Ordinal)))
                    .ToArray()
            };
            _persistedState = state;
            // The stored tab is used only in uncontrolled mode and only if it is visible now.
            if (!HasControlledSelection && VisibleTabs.Any(tab => tab.Id == state.ActiveTabId))
            {
                _uncontrolledActiveTabKey = state.ActiveTabId;
            }

            // A stored position applies only when the parent does not bind the position.
            if (!QuickAccessPositionChanged.HasDelegate)
            {
                _effectiveQuickAccessPosition = state.QuickAccessPosition;
            }

            await InvokeAsync(StateHasChanged);
        }
        catch (InvalidOperationException)
        {
            // Persistence is optional and must never block prerendering.
        }
        catch (JSException)
        {
            // Persistence is optional and must never block local rendering.
        }
    }

    /// <summary>
    /// Detected by the runtime type's namespace; under bUnit the JS module is never imported.
    /// </summary>
    private bool IsBunitJsRuntime => JS.GetType().FullName?.StartsWith("Bunit.", StringComparison.Ordinal) == true;

    internal void UpdateQuickAccessState(IReadOnlyList<string> commandIds)
    {
        // Ignored until state loading has started; ToArray copies the ids so later changes to the
        // caller's list do not reach the saved state.
        if (!_stateLoaded)
        {
            return;
        }

        _persistedState = (_persistedState ?? new NeoRibbonState()) with { QuickAccessCommandIds = commandIds.ToArray() };
        ScheduleStateSave();
    }

    internal void UpdateCheckedCommandState(string commandId, bool isChecked)
    {
        if (!_stateLoaded || string.IsNullOrWhiteSpace(commandId))
        {
            return;
        }

        // The dictionary is copied before the entry is set, so the previous state record is left
        // untouched; empty or whitespace ids are ignored.
        var checkedCommands = new Dictionary<string, bool>(_persistedState?.CheckedCommands ?? new Dictionary<string, bool>(), StringComparer.Ordinal)
        {
            [commandId] = isChecked
        };
        _persistedState = (_persistedState ?? new NeoRibbonState()) with { CheckedCommands = checkedCommands };
        ScheduleStateSave();
    }

    internal void UpdateGroupCollapsedState(string groupId, bool isCollapsed)
    {
        if (!_stateLoaded || string.IsNullOrWhiteSpace(groupId))
        {
            return;
        }

        // Set semantics make repeated collapse or expand calls for the same id have no further
        // effect.
        var collapsed = new HashSet<string>(_persistedState?.CollapsedGroupIds ?? [], StringComparer.Ordinal);
        if (isCollapsed)
        {
            collapsed.Add(groupId);
        }
        else
        {
            collapsed.Remove(groupId);
        }

        _persistedState = (_persistedState ?? new NeoRibbonState()) with { CollapsedGroupIds = collapsed.ToArray() };
        ScheduleStateSave();
    }

    /// <summary>
    /// Debounce: each call cancels the pending save and starts a new one, so a burst of changes
    /// within 300 ms is written once. Does nothing when persistence is off, before loading, or
    /// without a store.
    /// </summary>
    private void ScheduleStateSave()
    {
        if (!PersistState || !_stateLoaded || _stateStore is null)
        {
            return;
        }

        // Cancel comes before Dispose so the pending delay sees the cancellation.
        _stateSaveCancellation?.Cancel();
        _stateSaveCancellation?.Dispose();
        _stateSaveCancellation = new CancellationTokenSource();
        _stateSaveTask = PersistStateAsync(_stateSaveCancellation.Token);
    }

    private async Task PersistStateAsync(CancellationToken cancellation)
    {
        try
        {
            await Task.Delay(TimeSpan.FromMilliseconds(300), cancellation);
            // Active tab and quick-access position are read after the delay, so the write carries
            // their values at that moment.
            var state = (_persistedState ?? new NeoRibbonState()) with { ActiveTabId = EffectiveActiveTab, QuickAccessPosition = EffectiveQuickAccessPosition };
            await _stateStore!.SaveAsync(state, cancellation);
        }
        catch (OperationCanceledException)
        {
            // Superseded by a newer ribbon state change.
        }
        catch (JSException)
        {
            // Optional local persistence is unavailable; keep the component usable.
        }
        catch (Exception exception)
        {
            // Other failures are logged instead of thrown, since this task is only awaited by
            // DisposeAsync.
            Console.Error.WriteLine($"[NeoRibbon] State persistence failed: {exception.Message}");
        }
    }

    /// <summary>
    /// Changes under one pixel are ignored so sub-pixel jitter does not rescale or re-render;
    /// negative widths are stored as 0, which leaves scaling unchanged.
    /// </summary>
    [JSInvokable]
    public Task SetMeasuredWidth(double width)
    {
        if (Math.Abs(_measuredWidth - width) < 1d)
        {
            return Task.CompletedTask;
        }

        _measuredWidth = Math.Max(0, width);
        ResolveScaling();
        return InvokeAsync(StateHasChanged);
    }

    private async Task HandleContextAvailabilityChangedAsync(NeoRibbonTab? activeContextualTab)
    {
        // With no tab to activate, uncontrolled mode clears a local key whose tab is no longer
        // visible so the first visible tab becomes active; a render follows either way.
        if (activeContextualTab is not null)
        {
            await ActivateContextualTabAsync(activeContextualTab);
        }
        else if (!HasControlledSelection && !VisibleTabs.Any(tab => tab.Id == _uncontrolledActiveTabKey))
        {
            _uncontrolledActiveTabKey = null;
        }
        StateHasChanged();
    }

    internal void ActivateStandaloneContextualTab(NeoRibbonTab tab)
    {
        // Uses the same path as a group becoming Active, scheduled on the renderer and not
        // awaited.
        _ = InvokeAsync(() => HandleContextAvailabilityChangedAsync(tab));
    }

    private async Task ActivateContextualTabAsync(NeoRibbonTab tab)
    {
        if (!tab.IsVisible)
        {
            return;
        }

        // Uncontrolled: only the local key changes and the caller re-renders. Controlled: the id
        // is reported through a bound callback and the parent decides.
        if (!HasControlledSelection)
        {
            _uncontrolledActiveTabKey = tab.Id;
            return;
        }

        if (ActiveTabIdChanged.HasDelegate)
        {
            await ActiveTabIdChanged.InvokeAsync(tab.Id);
        }
        else if (ActiveTabKeyChanged.HasDelegate)
        {
            await ActiveTabKeyChanged.InvokeAsync(tab.Id);
        }
    }

    private async Task ToggleMinimizeAsync()
    {
        // Flips the local state before notifying, so the toggle holds even when the parent does
        // not bind IsMinimized.
        _tempExpanded = false;
        _effectiveIsMinimized = !EffectiveIsMinimized;
        await IsMinimizedChanged.InvokeAsync(EffectiveIsMinimized);
    }

    private async Task HandleRibbonKeyDownAsync(KeyboardEventArgs args)
    {
        // Key tips get the key first; Ctrl+F1 toggles minimize only when the ribbon is
        // minimizable.
        if (await HandleKeyTipKeyAsync(args.Key, args.AltKey))
        {
            return;
        }

        if (args.Key == "F1" && args.CtrlKey && IsMinimizable)
        {
            await ToggleMinimizeAsync();
        }
    }

    /// <summary>
    /// Entry point for the JS keyboard observer; only key-tip handling runs here, not Ctrl+F1.
    /// </summary>
    [JSInvokable]
    public Task HandleGlobalRibbonKey(string key, bool altKey)
    {
        return HandleKeyTipKeyAsync(key, altKey);
    }

    /// <summary>
    /// Visible tabs then visible commands, each given an id prefixed tab: or command: so a tab and
    /// a command sharing an id stay distinct. The resolver assigns final key tips, using labels as
    /// fallback and knowing whether an application menu exists. Rebuilt on every access.
    /// </summary>
    private IReadOnlyList<(string Id, string KeyTip, NeoRibbonTab? Tab, NeoRibbonCommand? Command)> KeyTipItems
    {
        get
        {
            var items = new List<(string Id, string KeyTip, string Fallback, NeoRibbonTab? Tab, NeoRibbonCommand? Command)>();
            items.AddRange(VisibleTabs.Select(tab => ($"tab:{tab.Id}", tab.KeyTip, tab.Label, tab, (NeoRibbonCommand?)null)));
            items.AddRange(_ribbonContext.Commands
                .Where(command => command.Visible)
                .Select(command => ($"command:{command.Id}", command.KeyTip, command.Label, (NeoRibbonTab?)null, (NeoRibbonCommand?)command)));
            var resolved = NeoRibbonKeyTipResolver.Resolve(items.Select(item => (item.Id, item.KeyTip, item.Fallback)), ApplicationMenuContent is not null);
            // resolved is indexed by every item id, so the resolver has to return an entry for
            // each one.
            return items.Select(item => (item.Id, resolved[item.Id], item.Tab, item.Command)).ToArray();
        }
    }

    /// <summary>
    /// Returns true when the key was consumed. Alt with the Alt flag toggles key tips and clears
    /// the buffer; Escape hides them; a single letter or digit extends the buffer. No match resets
    /// the buffer; a prefix match without an exact one waits for more keys; an exact match
    /// activates its tab or runs its command, then hides key tips. Example: with tips H and HO,
    /// typing H fires H at once, so HO is reachable only when no tip is exactly H.
    /// </summary>
    private async Task<bool> HandleKeyTipKeyAsync(string key, bool altKey)
    {
        if (altKey && string.Equals(key, "Alt", StringComparison.OrdinalIgnoreCase))
        {
            _keyTipsVisible = !_keyTipsVisible;
            _keyTipBuffer = string.Empty;
            await InvokeAsync(StateHasChanged);
            return true;
        }

        if (!_keyTipsVisible)
        {
            return false;
        }

        if (string.Equals(key, "Escape", StringComparison.OrdinalIgnoreCase))
        {
            _keyTipsVisible = false;
            _keyTipBuffer = string.Empty;
            await InvokeAsync(StateHasChanged);
            return true;
        }

        // Other keys such as arrows or named keys pass through unconsumed while key tips stay
        // shown.
        if (key.Length != 1 || !char.IsLetterOrDigit(key[0]))
        {
            return false;
        }

        _keyTipBuffer += char.ToUpperInvariant(key[0]);
        var matches = KeyTipItems.Where(item => item.KeyTip.StartsWith(_keyTipBuffer, StringComparison.OrdinalIgnoreCase)).ToArray();
        if (matches.Length == 0)
        {
            _keyTipBuffer = string.Empty;
            await InvokeAsync(StateHasChanged);
            return true;
        }

        var exact = matches.FirstOrDefault(item => string.Equals(item.KeyTip, _keyTipBuffer, StringComparison.OrdinalIgnoreCase));
        // When no tip equals the buffer, exact is the default tuple with both Tab and Command
        // null, so the last branch keeps key tips open.
        if (exact.Tab is not null)
        {
            await ActivateTabAsync(exact.Tab.Id);
        }
        else if (exact.Command is not null)
        {
            await exact.Command.ExecuteAsync(this);
        }
        else
        {
            await InvokeAsync(StateHasChanged);
            return true;
        }

        _keyTipsVisible = false;
        _keyTipBuffer = string.Empty;
        await InvokeAsync(StateHasChanged);
        return true;
    }

    /// <summary>
    /// The re-render goes through InvokeAsync and its task is not awaited.
    /// </summary>
    private void HandleCommandsChanged(object? sender, EventArgs args) => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Roving tab focus: arrows wrap around, Home and End jump to the ends, Enter or Space
    /// re-activate the current tab, and focus moves to the target's button. Example with three tabs
    /// at index 0: ArrowLeft gives (0 - 1 + 3) % 3 = 2. An active tab missing from the list counts
    /// as index 0.
    /// </summary>
    private async Task HandleTabListKeyDownAsync(KeyboardEventArgs args)
    {
        if (VisibleTabs.Count == 0)
        {
            return;
        }

        var currentIndex = Math.Max(0, VisibleTabs.ToList().FindIndex(tab => tab.Id == EffectiveActiveTab));
        var targetIndex = args.Key switch
        {
            "ArrowRight" => (currentIndex + 1) % VisibleTabs.Count,
            "ArrowLeft" => (currentIndex - 1 + VisibleTabs.Count) % VisibleTabs.Count,
            "Home" => 0,
            "End" => VisibleTabs.Count - 1,
            "Enter" or " " or "Spacebar" => currentIndex,
            _ => -1
        };

        if (targetIndex < 0)
        {
            return;
        }

        var target = VisibleTabs[targetIndex];
        await ActivateTabAsync(target.Id);
        // Focus is requested without awaiting it.
        _ = target.TabElement.FocusAsync();
    }

    private void HandleMouseLeaveCommands()
    {
        // Ends a temporary expansion of a minimized ribbon; nothing renders when there is none.
        if (EffectiveIsMinimized && _tempExpanded)
        {
            _tempExpanded = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Cancels and awaits any pending save before disposing its token source, then detaches the
    /// context handlers, stops JS observation and disposes the module, ignoring a disconnected JS
    /// runtime at each call, and finally unregisters every command from the context.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _stateSaveCancellation?.Cancel();
        if (_stateSaveTask is not null)
        {
            try
            {
                await _stateSaveTask;
            }
            catch (OperationCanceledException)
            {
                // Expected while disposing a superseded save operation.
            }
        }
        _stateSaveCancellation?.Dispose();
        _ribbonContext.ContextAvailabilityChanged -= HandleContextAvailabilityChanged;
        _ribbonContext.CommandsChanged -= HandleCommandsChanged;
        if (_layoutModule is not null)
        {
            try
            {
                await _layoutModule.InvokeVoidAsync("unobserveWidth", _root);
            }
            catch (JSDisconnectedException)
            {
                // The JavaScript runtime is already gone.
            }
            try
            {
                await _layoutModule.InvokeVoidAsync("unobserveKeyboard", _root);
            }
            catch (JSDisconnectedException)
            {
                // The JavaScript runtime is already gone.
            }
            try
            {
                await _layoutModule.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // The JavaScript runtime is already gone.
            }
        }

        _selfReference?.Dispose();
        // A snapshot is iterated so unregistering cannot alter the sequence being enumerated.
        foreach (var command in _ribbonContext.Commands.ToArray())
        {
            _ribbonContext.UnregisterCommand(command);
        }
    }

    /// <summary>
    /// Example: an active contextual tab with accent index 1 gives "neo-ribbon-tab active
    /// neo-ribbon-contextual-tab accent-1".
    /// </summary>
    private static string GetTabClasses(NeoRibbonTab tab, bool isActive)
    {
        var classes = new List<string> { "neo-ribbon-tab" };
        if (isActive)
        {
            classes.Add("active");
        }

        if (tab.IsContextualTab)
        {
            classes.Add($"neo-ribbon-contextual-tab accent-{tab.ContextualAccentIndex}");
        }

        return string.Join(" ", classes);
    }

    private static string? GetTabStyle(NeoRibbonTab tab)
    {
        // Points the tab's accent variable at its numbered palette variable; core tabs get null,
        // which leaves the style attribute out.
        return tab.IsContextualTab
            ? $"--neo-ribbon-contextual-accent: var(--neo-ribbon-contextual-accent-{tab.ContextualAccentIndex})"
            : null;
    }

    /// <summary>
    /// Only the active tab is in the tab order (tabindex 0) and marks the tab focus zone; the
    /// others get -1 and are reached with the arrow keys. The button reference is captured into the
    /// tab so HandleTabListKeyDownAsync can focus it later.
    /// </summary>
    private RenderFragment RenderTab(NeoRibbonTab tab) => builder =>
    {
        var isActive = tab.Id == EffectiveActiveTab;

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "id", tab.TabId);
        builder.AddAttribute(2, "class", GetTabClasses(tab, isActive));
        builder.AddAttribute(3, "style", GetTabStyle(tab));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => ActivateTabAsync(tab.Id)));
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "role", "tab");
        builder.AddAttribute(7, "aria-selected", isActive ? "true" : "false");
        builder.AddAttribute(8, "aria-controls", tab.PanelId);
        builder.AddAttribute(9, "tabindex", isActive ? "0" : "-1");
        // A null value leaves the attribute out on inactive tabs.
        builder.AddAttribute(10, "data-ribbon-focus-zone", isActive ? "tab" : null);
        builder.AddElementReferenceCapture(11, element => tab.TabElement = element);
        if (!string.IsNullOrWhiteSpace(tab.IconName))
        {
            builder.OpenComponent<NeoIcon>(11);
            builder.AddAttribute(12, "Name", tab.IconName!);
            builder.AddAttribute(13, "Class", "neo-ribbon-tab-icon");
            builder.AddAttribute(14, "aria-hidden", "true");
            builder.CloseComponent();
        }
        builder.OpenElement(15, "span");
        builder.AddContent(16, tab.Label);
        builder.CloseElement();
        builder.CloseElement();
    };

    private string GetClasses()
    {
        // Display mode in lower case, then state flags, then the caller's Class last.
        var classes = new List<string> { "neo-ribbon", $"display-{EffectiveDisplayMode.ToLowerInvariant()}" };
        if (EffectiveIsMinimized)
        {
            classes.Add("is-minimized");
        }

        if (_tempExpanded)
        {
            classes.Add("is-temp-expanded");
        }

        if (_keyTipsVisible)
        {
            classes.Add("neo-ribbon-keytips-active");
        }

        if (IsLoading)
        {
            classes.Add("is-loading");
        }

        if (TopBarContent != null)
        {
            classes.Add("has-topbar");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    private string GetStyle()
    {
        // AccentColor overrides ActiveIndicatorColor; example: AccentColor red gives
        // --neo-ribbon-active-color: red.
        var styles = new List<string>
        {
            $"--neo-ribbon-surface: {TabBackgroundColor ?? "#f5f5f5"}",
            $"--neo-ribbon-command-surface: {PanelBackgroundColor ?? "#ffffff"}",
            $"--neo-ribbon-active-color: {AccentColor ?? ActiveIndicatorColor ?? "var(--neo-primary)"}",
            $"--neo-ribbon-btn-hover-bg: {ButtonHoverBackgroundColor ?? "var(--neutral-fill-stealth-hover)"}"
        };

        if (!string.IsNullOrWhiteSpace(Style))
        {
            // The caller's Style is appended last, so its declarations of the same properties win.
            styles.Add(Style);
        }

        return string.Join(";", styles);
    }
}
