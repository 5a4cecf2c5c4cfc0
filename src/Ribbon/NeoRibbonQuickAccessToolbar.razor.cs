/*
 * Keeps an ordered list of visible command ids for one quick access toolbar, checks it against
 * ApplicationDefaults, and renders each entry as a popup-size Ribbon button next to a toggle that
 * opens a checkbox menu. OnParametersSet picks where the list comes from: the State parameter,
 * then the Ribbon's persisted ids, then the defaults checked by default. It rebuilds the list only
 * when the joined signature of that source changes. Menu toggles and AddRequested events from the
 * cascaded context change the list, then NotifyStateChangedAsync sends it to the Ribbon when State
 * is null and raises StateChanged.
 */
using SolleVo.UiKit.Blazor.Components.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Renders and owns the runtime visible quick access commands for one Ribbon position.
/// </summary>
public class NeoRibbonQuickAccessToolbar : ComponentBase, IDisposable
{
    /// <summary>
    /// Applied only when rendering, through Take in VisibleItems, so _visibleIds may hold more ids
    /// than this and the extras are simply not drawn.
    /// </summary>
    private const int MaximumVisibleCommands = 20;
    /// <summary>
    /// Ordered by first appearance, so the button order follows the source order and later
    /// additions go to the end.
    /// </summary>
    private readonly List<string> _visibleIds = [];
    /// <summary>
    /// One instance is shared by every rendered item and cascaded with IsFixed, so consumers get it
    /// once and never subscribe to changes.
    /// </summary>
    private readonly NeoRibbonQuickAccessItemContext _itemContext = new();
    /// <summary>
    /// A new Guid per instance lets several toolbars on one page point aria-controls at their own
    /// panel.
    /// </summary>
    private readonly string _customizePanelId = $"neo-ribbon-qat-customize-{Guid.NewGuid():N}";
    private bool _initialized;
    private bool _customizeOpen;
    /// <summary>
    /// Ids joined with "|", for example ["a","b"] becomes "a|b", compared ordinally to detect
    /// whether the external State really changed.
    /// </summary>
    private string? _lastStateSignature;
    /// <summary>
    /// Same as the State signature but taken from the Ribbon's persisted ids, and only recorded
    /// while State is null.
    /// </summary>
    private string? _lastPersistedStateSignature;

    [CascadingParameter]
    internal NeoRibbonQuickAccessContext? QuickAccessContext { get; set; }

    [CascadingParameter]
    internal Layout.NeoRibbon? Ribbon { get; set; }

    /// <summary>
    /// Gets or sets the toolbar position.
    /// </summary>
    [Parameter]
    public NeoRibbonQuickAccessPosition Position { get; set; }

    /// <summary>
    /// Gets or sets the visible identifiers owned outside the toolbar.
    /// </summary>
    [Parameter]
    public NeoRibbonQuickAccessState? State { get; set; }

    /// <summary>
    /// Gets or sets a callback raised when the toolbar changes its owned state.
    /// </summary>
    [Parameter]
    public EventCallback<NeoRibbonQuickAccessState> StateChanged { get; set; }

    /// <summary>
    /// Gets or sets a callback raised when the complete customization UI is requested.
    /// </summary>
    [Parameter]
    public EventCallback CustomizeRequested { get; set; }

    /// <summary>
    /// Gets or sets the Ribbon application defaults.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonQuickAccessItem> ApplicationDefaults { get; set; } = [];

    /// <summary>
    /// Gets the commands that fit within the runtime visibility limit.
    /// </summary>
    private IReadOnlyList<NeoRibbonQuickAccessItem> VisibleItems =>
        _visibleIds
            .Select(id => ApplicationDefaults.FirstOrDefault(item => item.Command.Id == id))
            .Where(item => item is not null)
            .Cast<NeoRibbonQuickAccessItem>()
            .Take(MaximumVisibleCommands)
            .ToArray();

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "neo-ribbon-quick-access-toolbar position-" + Position.ToString().ToLowerInvariant());
        __builder.AddAttribute(2, "role", "toolbar");
        __builder.AddAttribute(3, "aria-label", "Barra de acceso rápido");
        __builder.AddAttribute(4, "data-ribbon-focus-zone");
        __builder.AddAttribute(5, "tabindex", "0");
        // Recomputed on every render; ids without a matching default are skipped and at most
        // MaximumVisibleCommands buttons appear.
        foreach (var item in VisibleItems)
        {
            __builder.OpenComponent<CascadingValue<NeoRibbonQuickAccessItemContext>>(6);
            __builder.AddComponentParameter(7, "Value", _itemContext);
            __builder.AddComponentParameter(8, "IsFixed", true);
            __builder.AddComponentParameter(9, "ChildContent", (RenderFragment)((content) =>
            {
                // Registration is emitted before the button inside the same cascading scope, so
                // both see the shared item context.
                content.OpenComponent<NeoRibbonCommandRegistration>(10);
                content.AddComponentParameter(11, "Command", item.Command);
                content.CloseComponent();
                content.AddMarkupContent(12, "\n            ");
                content.AddContent(13, RenderCommand(item.Command));
            }
            ));
            __builder.CloseComponent();
        }
        __builder.OpenElement(14, "button");
        __builder.AddAttribute(15, "type", "button");
        __builder.AddAttribute(16, "class", "neo-ribbon-qat-customize");
        __builder.AddAttribute(17, "aria-label", "Personalizar barra de acceso rápido");
        __builder.AddAttribute(18, "aria-expanded", _customizeOpen ? "true" : "false");
        __builder.AddAttribute(19, "aria-controls", _customizePanelId);
        // Only flips the open flag; the event callback triggers the re-render that shows or hides
        // the panel.
        __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleCustomize));
        __builder.OpenComponent<NeoIcon>(21);
        __builder.AddComponentParameter(22, "Name", "chevron-down");
        __builder.AddComponentParameter(23, "aria-hidden", "true");
        __builder.CloseComponent();
        __builder.CloseElement();
        if (_customizeOpen)
        {
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "id", _customizePanelId);
            __builder.AddAttribute(26, "class", "neo-ribbon-qat-menu");
            __builder.AddAttribute(27, "role", "dialog");
            __builder.AddAttribute(28, "aria-label", "Personalizar barra de acceso rápido");
            // Lists every default, including commands hidden by the visibility limit, so they can
            // still be unchecked.
            foreach (var item in ApplicationDefaults)
            {
                __builder.OpenElement(29, "label");
                __builder.AddAttribute(30, "class", "neo-ribbon-qat-menu-item");
                __builder.OpenElement(31, "input");
                __builder.AddAttribute(32, "type", "checkbox");
                __builder.AddAttribute(33, "checked", this.IsVisible(item.Command.Id));
                // The lambda captures the loop's own item, so each checkbox toggles its own
                // command id.
                __builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => this.ToggleItem(item.Command.Id)));
                __builder.CloseElement();
                __builder.AddMarkupContent(35, "\n                    ");
                __builder.OpenElement(36, "span");
                __builder.AddContent(37, item.Command.Label);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(38, "button");
            __builder.AddAttribute(39, "type", "button");
            __builder.AddAttribute(40, "class", "neo-ribbon-qat-more");
            __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OpenCustomizeDialogAsync));
            __builder.AddContent(42, "More Commands...");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        var signature = State is null ? null : string.Join("|", State.CommandIds);
        // Stays null whenever State is set, so the persisted source is only compared in
        // uncontrolled mode.
        var persistedSignature = State is null && Ribbon?.PersistedQuickAccessCommandIds is { } persistedIds ? string.Join("|", persistedIds) : null;
        // Rebuilds on first run, or when the active source's signature differs from the recorded
        // one. A new State object with the same ids keeps the current list.
        if (!_initialized || State is not null && !string.Equals(signature, _lastStateSignature, StringComparison.Ordinal) || State is null && !string.Equals(persistedSignature, _lastPersistedStateSignature, StringComparison.Ordinal))
        {
            _visibleIds.Clear();
            // Source order is State, then persisted ids, then defaults with IsCheckedByDefault.
            // For example, with no State and no persisted ids, defaults a (checked) and b
            // (unchecked) give ["a"].
            foreach (var id in State?.CommandIds ?? Ribbon?.PersistedQuickAccessCommandIds ?? ApplicationDefaults.Where(item => item.IsCheckedByDefault).Select(item => item.Command.Id))
            {
                // Drops unknown ids and ordinal duplicates; ["x","a","a"] with only a defined
                // becomes ["a"].
                if (ApplicationDefaults.Any(item => item.Command.Id == id) && !_visibleIds.Contains(id, StringComparer.Ordinal))
                {
                    _visibleIds.Add(id);
                }
            }
            _initialized = true;
            _lastStateSignature = signature;
            _lastPersistedStateSignature = persistedSignature;
        }
        if (QuickAccessContext is not null)
        {
            // Removing before adding keeps a single subscription of this handler across repeated
            // parameter sets.
            QuickAccessContext.AddRequested -= AddCommandAsync;
        }
        if (QuickAccessContext is not null)
        {
            QuickAccessContext.AddRequested += AddCommandAsync;
        }
        WarnIfOverLimit();
    }

    private bool IsVisible(string id) => _visibleIds.Contains(id, StringComparer.Ordinal);

    /// <summary>
    /// Static, so the fragment depends only on the command; it always uses popup size and the label
    /// as tooltip title.
    /// </summary>
    private static RenderFragment RenderCommand(NeoRibbonCommand command) => builder =>
    {
        builder.OpenComponent<NeoRibbonButton>(0);
        builder.AddAttribute(1, nameof(NeoRibbonButton.Command), command);
        builder.AddAttribute(2, nameof(NeoRibbonButton.Size), NeoRibbonControlSize.Popup);
        builder.AddAttribute(3, nameof(NeoRibbonButton.TooltipTitle), command.Label);
        builder.CloseComponent();
    };

    /// <summary>
    /// A newly checked id is appended at the end, so it shows up last and may fall beyond the
    /// visible limit.
    /// </summary>
    private async Task ToggleItem(string id)
    {
        if (IsVisible(id))
        {
            _visibleIds.Remove(id);
        }
        else
        {
            _visibleIds.Add(id);
        }
        WarnIfOverLimit();
        await NotifyStateChangedAsync();
    }

    private async Task AddCommandAsync(NeoRibbonCommand command)
    {
        // Matches the command object itself rather than its Id, so an unknown command is ignored
        // and nothing is notified.
        if (!ApplicationDefaults.Any(item => item.Command == command))
        {
            return;
        }
        // An already visible command is not duplicated, but state is still reported below.
        if (!IsVisible(command.Id))
        {
            _visibleIds.Add(command.Id);
        }
        WarnIfOverLimit();
        await NotifyStateChangedAsync();
        // The request comes from a button's click, which re-renders that button, not the toolbar.
        StateHasChanged();
    }

    /// <summary>
    /// Only writes a console message; trimming the list is left to VisibleItems.
    /// </summary>
    private void WarnIfOverLimit()
    {
        if (_visibleIds.Count > MaximumVisibleCommands)
        {
            Console.WriteLine($"[{nameof(NeoRibbonQuickAccessToolbar)}] Only {MaximumVisibleCommands} commands can be visible; excess commands are hidden.");
        }
    }

    private void ToggleCustomize() => _customizeOpen = !_customizeOpen;

    private Task OpenCustomizeDialogAsync() => CustomizeRequested.InvokeAsync();

    private async Task NotifyStateChangedAsync()
    {
        // Copies the list into an array, so later edits to _visibleIds do not change the state
        // already sent.
        var state = new NeoRibbonQuickAccessState(_visibleIds.ToArray());
        // In uncontrolled mode the Ribbon receives the ids directly; StateChanged is raised in
        // both modes.
        if (State is null)
        {
            Ribbon?.UpdateQuickAccessState(state.CommandIds);
        }
        await StateChanged.InvokeAsync(state);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Unhooks the same handler that OnParametersSet attached, so the context no longer calls
        // into a disposed toolbar.
        if (QuickAccessContext is not null)
        {
            QuickAccessContext.AddRequested -= AddCommandAsync;
        }
    }
}
