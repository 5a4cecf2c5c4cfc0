/*
 * Renders a side pane (an aside) and a main content area, keeping the rendered open state in
 * _effectiveIsPaneOpen in step with the two-way bindable IsPaneOpen parameter. Requests to open or
 * close can come from parameter changes, the public methods, the light-dismiss button or the
 * Escape key, and all of them pass through TransitionPaneAsync. That method raises the opening or
 * closing callback, lets a PaneClosing handler cancel a close, then updates state and raises the
 * completed callback. DisplayMode decides whether a closed pane is still rendered (compact modes)
 * and whether Escape and automatic light dismiss apply (overlay modes).
 */
using System.Globalization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoSplitView : ComponentBase
{
    [Parameter]
    public RenderFragment? Pane { get; set; }

    [Parameter]
    public RenderFragment? Content { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool IsPaneOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsPaneOpenChanged { get; set; }

    [Parameter]
    public NeoSplitViewDisplayMode DisplayMode { get; set; }

    [Parameter]
    public NeoSplitViewPanePlacement PanePlacement { get; set; }

    [Parameter]
    public double OpenPaneLength { get; set; } = 320;

    [Parameter]
    public double CompactPaneLength { get; set; } = 48;

    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    [Parameter]
    public string? PaneBackground { get; set; }

    [Parameter]
    public string PaneTitle { get; set; } = "panel lateral";

    [Parameter]
    public NeoSplitViewLightDismissOverlayMode LightDismissOverlayMode { get; set; }

    [Parameter]
    public EventCallback PaneOpening { get; set; }

    [Parameter]
    public EventCallback PaneOpened { get; set; }

    [Parameter]
    public EventCallback<NeoSplitViewPaneClosingEventArgs> PaneClosing { get; set; }

    [Parameter]
    public EventCallback PaneClosed { get; set; }

    [Parameter]
    public string? PaneId { get; set; }

    [Parameter]
    public string? PaneClass { get; set; }

    [Parameter]
    public string? ContentClass { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Set after the first OnParametersSetAsync; until then IsPaneOpen is copied as it is, so a
    /// pane that starts open raises no opening or opened callbacks.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// The state actually rendered; IsPaneOpen can differ from it while a parent-driven change is
    /// in progress.
    /// </summary>
    private bool _effectiveIsPaneOpen;

    private bool IsCompact =>
        DisplayMode is NeoSplitViewDisplayMode.CompactInline or NeoSplitViewDisplayMode.CompactOverlay;

    private bool IsOverlay =>
        DisplayMode is NeoSplitViewDisplayMode.Overlay or NeoSplitViewDisplayMode.CompactOverlay;

    /// <summary>
    /// Compact modes keep the aside rendered while closed; only the root's is-pane-closed class
    /// then marks the state.
    /// </summary>
    private bool IsPaneVisible =>
        _effectiveIsPaneOpen || IsCompact;

    /// <summary>
    /// The dismiss button exists only for an open pane: On always gives one, Off never does, and
    /// Auto gives one to overlay modes only.
    /// </summary>
    private bool ShowsLightDismiss =>
        _effectiveIsPaneOpen && LightDismissOverlayMode switch
        {
            NeoSplitViewLightDismissOverlayMode.On => true,
            NeoSplitViewLightDismissOverlayMode.Off => false,
            _ => IsOverlay
        };

    /// <summary>
    /// Enum names are lowercased into modifier classes, for example DisplayMode CompactOverlay
    /// gives mode-compactoverlay; a caller's Class is appended last.
    /// </summary>
    private string CssClass =>
        $"neo-splitview mode-{DisplayMode.ToString().ToLowerInvariant()} " +
        $"placement-{PanePlacement.ToString().ToLowerInvariant()} " +
        $"overlay-{LightDismissOverlayMode.ToString().ToLowerInvariant()} " +
        $"{(_effectiveIsPaneOpen ? "is-pane-open" : "is-pane-closed")} {Class}";

    /// <summary>
    /// Invariant culture keeps decimal points in the custom properties, so 320.5 becomes 320.5px
    /// under any current culture; a non-blank Style follows after a semicolon.
    /// </summary>
    private string RootStyle =>
        string.Create(
            CultureInfo.InvariantCulture,
            $"--neo-splitview-open-length:{OpenPaneLength}px;--neo-splitview-compact-length:{CompactPaneLength}px" +
            $"{(string.IsNullOrWhiteSpace(Style) ? string.Empty : ";" + Style)}");

    private string? PaneStyle =>
        string.IsNullOrWhiteSpace(PaneBackground)
            ? null
            : $"background:{PaneBackground}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", RootStyle);
        // The key handler sits on the root, so an Escape pressed while focus is on any element
        // inside the split view reaches OnKeyDownAsync.
        builder.AddAttribute(
            3,
            "onkeydown",
            EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDownAsync));
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        if (ShowsLightDismiss)
        {
            // tabindex -1 keeps the dismiss button out of the tab order; its click goes through
            // ClosePaneAsync, so a PaneClosing handler can still cancel it.
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "neo-splitview-light-dismiss");
            builder.AddAttribute(8, "tabindex", "-1");
            builder.AddAttribute(9, "aria-label", "Cerrar " + PaneTitle);
            builder.AddAttribute(
                10,
                "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, ClosePaneAsync));
            builder.CloseElement();
        }

        if (IsPaneVisible)
        {
            builder.OpenElement(11, "aside");
            builder.AddAttribute(12, "id", PaneId);
            builder.AddAttribute(13, "class", "neo-splitview-pane " + PaneClass);
            builder.AddAttribute(14, "style", PaneStyle);
            builder.AddAttribute(15, "aria-label", PaneTitle);
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "neo-splitview-pane-content");
            builder.AddContent(18, Pane);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "neo-splitview-content " + ContentClass);
        // Content takes priority when both Content and ChildContent are given.
        builder.AddContent(21, Content ?? ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter update, including the first, so invalid lengths throw before any
        // state is set.
        ValidateLengths();

        if (!_initialized)
        {
            _effectiveIsPaneOpen = IsPaneOpen;
            _initialized = true;
            return;
        }

        // A parent-driven change does not notify the binding again, since the parent already holds
        // the new value.
        if (IsPaneOpen != _effectiveIsPaneOpen)
        {
            var transitioned = await TransitionPaneAsync(IsPaneOpen, notifyBinding: false);

            // A cancelled close leaves the pane open, so the parameter is reverted and the parent
            // is told: the parent binds false, a PaneClosing handler sets Cancel, and
            // IsPaneOpenChanged receives true.
            if (!transitioned && IsPaneOpen != _effectiveIsPaneOpen)
            {
                IsPaneOpen = _effectiveIsPaneOpen;
                await IsPaneOpenChanged.InvokeAsync(_effectiveIsPaneOpen);
            }
        }
    }

    /// <summary>
    /// The public methods notify the binding because the change starts inside the component and the
    /// parent's bound value must follow.
    /// </summary>
    public async Task OpenPaneAsync() =>
        await TransitionPaneAsync(value: true, notifyBinding: true);

    public async Task ClosePaneAsync() =>
        await TransitionPaneAsync(value: false, notifyBinding: true);

    public async Task TogglePaneAsync() =>
        await TransitionPaneAsync(!_effectiveIsPaneOpen, notifyBinding: true);

    /// <summary>
    /// Returns false when the pane is already in the requested state or a close is cancelled, and
    /// true after a completed change; an open cannot be cancelled.
    /// </summary>
    private async Task<bool> TransitionPaneAsync(bool value, bool notifyBinding)
    {
        if (_effectiveIsPaneOpen == value)
        {
            return false;
        }

        if (value)
        {
            await PaneOpening.InvokeAsync();
        }
        else
        {
            var args = new NeoSplitViewPaneClosingEventArgs();
            await PaneClosing.InvokeAsync(args);

            if (args.Cancel)
            {
                return false;
            }
        }

        // State changes only after the opening or closing callback has run, and the opened or
        // closed callback runs only after the binding is notified.
        _effectiveIsPaneOpen = value;
        IsPaneOpen = value;

        if (notifyBinding)
        {
            await IsPaneOpenChanged.InvokeAsync(value);
        }

        if (value)
        {
            await PaneOpened.InvokeAsync();
        }
        else
        {
            await PaneClosed.InvokeAsync();
        }

        return true;
    }

    /// <summary>
    /// For example OpenPaneLength 320 accepts CompactPaneLength 0 through 320; 400 or -1 throws, as
    /// does OpenPaneLength 0.
    /// </summary>
    private void ValidateLengths()
    {
        if (OpenPaneLength <= 0)
        {
            throw new InvalidOperationException("OpenPaneLength debe ser mayor que cero.");
        }

        if (CompactPaneLength < 0 || CompactPaneLength > OpenPaneLength)
        {
            throw new InvalidOperationException(
                "CompactPaneLength debe estar entre cero y OpenPaneLength.");
        }
    }

    /// <summary>
    /// Escape closes only an open pane in an overlay mode with CloseOnEscape set; inline modes
    /// ignore it.
    /// </summary>
    private Task OnKeyDownAsync(KeyboardEventArgs args) =>
        args.Key == "Escape" && CloseOnEscape && _effectiveIsPaneOpen && IsOverlay
            ? ClosePaneAsync()
            : Task.CompletedTask;
}
