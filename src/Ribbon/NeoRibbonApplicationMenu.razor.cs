/*
 * Renders a ribbon application menu: a trigger button that toggles a panel, a backdrop, and an
 * optional recent-items list. The panel holds major commands as medium ribbon buttons, followed by
 * any child content, inside a cascaded menu context. The component subscribes to that context's
 * Changed event so the panel class and recent-items visibility follow its flyout state. Event
 * handlers only flip state flags. After the next render, OnAfterRenderAsync moves focus to the
 * panel when it opens, or back to the trigger after Escape or a backdrop click.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Represents NeoRibbonApplicationMenu.
/// </summary>
public class NeoRibbonApplicationMenu : ComponentBase, IDisposable
{
    /// <summary>
    /// The js.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// The menu context.
    /// </summary>
    private readonly NeoRibbonApplicationMenuContext _menuContext = new();

    /// <summary>
    /// The panel id.
    /// </summary>
    private readonly string _panelId = $"neo-ribbon-application-menu-{Guid.NewGuid():N}";

    /// <summary>
    /// The trigger.
    /// </summary>
    private ElementReference _trigger;

    /// <summary>
    /// The panel.
    /// </summary>
    private ElementReference _panel;

    /// <summary>
    /// The is open.
    /// </summary>
    private bool _isOpen;

    /// <summary>
    /// The focus panel after render.
    /// </summary>
    private bool _focusPanelAfterRender;

    /// <summary>
    /// The focus trigger after render.
    /// </summary>
    private bool _focusTriggerAfterRender;

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    [Parameter]
    public string Label { get; set; } = "Archivo";

    /// <summary>
    /// Gets or sets the major commands.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonCommand> MajorCommands { get; set; } = [];

    /// <summary>
    /// Gets or sets the recent items.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonApplicationMenuRecentItem>? RecentItems { get; set; }

    /// <summary>
    /// Gets or sets the recent item selected.
    /// </summary>
    [Parameter]
    public EventCallback<NeoRibbonApplicationMenuRecentItem> RecentItemSelected { get; set; }

    /// <summary>
    /// Gets or sets the recent item pin changed.
    /// </summary>
    [Parameter]
    public EventCallback<NeoRibbonApplicationMenuRecentItem> RecentItemPinChanged { get; set; }

    /// <summary>
    /// Gets or sets the child content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets the panel class.
    /// </summary>
    private string PanelClass => _menuContext.IsFlyoutOpen
        ? "neo-ribbon-application-menu-panel is-flyout-open"
        : "neo-ribbon-application-menu-panel";

    /// <summary>
    /// Executes BuildRenderTree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-ribbon-application-menu");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "neo-ribbon-application-menu-trigger");
        builder.AddAttribute(5, "aria-expanded", _isOpen ? "true" : "false");
        builder.AddAttribute(6, "aria-controls", _panelId);
        builder.AddAttribute(7, "aria-haspopup", "dialog");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
        // Captured so FocusAsync can return focus here after Escape or a backdrop click.
        builder.AddElementReferenceCapture(9, value => _trigger = value);
        builder.AddContent(10, Label);
        builder.CloseElement();

        if (_isOpen)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-ribbon-application-menu-backdrop");
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFromOutsideAsync));
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "id", _panelId);
            builder.AddAttribute(18, "class", PanelClass);
            builder.AddAttribute(19, "role", "dialog");
            builder.AddAttribute(20, "aria-label", Label);
            builder.AddAttribute(21, "aria-modal", "false");
            builder.AddAttribute(22, "tabindex", "-1");
            builder.AddAttribute(23, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownAsync));
            builder.AddElementReferenceCapture(24, value => _panel = value);

            builder.OpenComponent<CascadingValue<NeoRibbonApplicationMenuContext>>(25);
            builder.AddAttribute(26, "Value", _menuContext);
            builder.AddAttribute(27, "IsFixed", true);
            // IsFixed tells the cascade the context instance never changes, so children do not
            // track it as a changing value; updates instead flow through the Changed event and a
            // re-render of this component.
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(contextBuilder =>
            {
                contextBuilder.OpenComponent<NeoRibbonMenuGroup>(29);
                contextBuilder.AddAttribute(30, "Label", "MajorItems");
                contextBuilder.AddAttribute(31, "Class", "MajorItems");
                contextBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(groupBuilder =>
                {
                    // Commands with Visible false are dropped here, and ChildContent is appended
                    // after the commands in the same group.
                    foreach (var command in MajorCommands.Where(command => command.Visible))
                    {
                        groupBuilder.AddContent(33, RenderCommand(command));
                    }

                    groupBuilder.AddContent(34, ChildContent);
                }));
                contextBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // A null list omits the recent section entirely, while an empty list still renders it
            // with just its heading.
            if (RecentItems is not null)
            {
                builder.OpenComponent<NeoRibbonApplicationMenuRecentItems>(35);
                builder.AddAttribute(36, nameof(NeoRibbonApplicationMenuRecentItems.Items), RecentItems);
                builder.AddAttribute(37, nameof(NeoRibbonApplicationMenuRecentItems.ItemSelected), RecentItemSelected);
                builder.AddAttribute(38, nameof(NeoRibbonApplicationMenuRecentItems.PinChanged), RecentItemPinChanged);
                builder.AddAttribute(39, nameof(NeoRibbonApplicationMenuRecentItems.Hidden), _menuContext.IsFlyoutOpen);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Executes OnInitialized.
    /// </summary>
    protected override void OnInitialized()
    {
        // Subscribed once per instance and removed in Dispose.
        _menuContext.Changed += OnMenuContextChanged;
    }

    private async Task ToggleAsync()
    {
        _isOpen = !_isOpen;
        // The flyout is reset on both opening and closing, so the panel always reopens without a
        // flyout showing.
        _menuContext.SetFlyoutOpen(false);

        if (_isOpen)
        {
            _focusPanelAfterRender = true;
        }
    }

    /// <summary>
    /// Executes HandleKeyDownAsync.
    /// </summary>
    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        if (args.Key != "Escape")
        {
            return;
        }

        // Any key other than Escape is ignored; Escape closes the panel and queues focus for the
        // trigger.
        await CloseAsync();
    }

    private Task CloseFromOutsideAsync()
    {
        return CloseAsync();
    }

    /// <summary>
    /// Executes CloseAsync.
    /// </summary>
    private async Task CloseAsync()
    {
        _isOpen = false;
        _menuContext.SetFlyoutOpen(false);
        _focusTriggerAfterRender = true;
    }

    /// <summary>
    /// Executes OnAfterRenderAsync.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Each flag is cleared before awaiting so a render that happens during the await does not
        // focus again. If both flags were ever set, the panel wins.
        if (_focusPanelAfterRender)
        {
            _focusPanelAfterRender = false;
            await FocusAsync(_panel);
        }
        else if (_focusTriggerAfterRender)
        {
            _focusTriggerAfterRender = false;
            await FocusAsync(_trigger);
        }
    }

    /// <summary>
    /// Executes OnMenuContextChanged.
    /// </summary>
    private void OnMenuContextChanged(object? sender, EventArgs args)
    {
        // InvokeAsync marshals the re-render onto the renderer's dispatcher, since the event may
        // be raised from outside a render or event callback; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task FocusAsync(ElementReference element)
    {
        // Focusing is skipped when the injected JS runtime's type name starts with "Bunit.", the
        // bUnit test library's namespace.
        if (JS.GetType().FullName?.StartsWith("Bunit.", StringComparison.Ordinal) == true)
        {
            return;
        }

        try
        {
            // An InvalidOperationException from the focus call is swallowed, so a failed focus
            // never breaks the render cycle.
            await element.FocusAsync();
        }
        catch (InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Executes Dispose.
    /// </summary>
    public void Dispose()
    {
        // Detaches the handler so the context no longer schedules renders on a disposed component.
        _menuContext.Changed -= OnMenuContextChanged;
    }

    /// <summary>
    /// Executes RenderCommand.
    /// </summary>
    private static RenderFragment RenderCommand(NeoRibbonCommand command)
    {
        // Every major command renders at Medium size regardless of the Size it would have
        // elsewhere.
        return builder =>
        {
            builder.OpenComponent<NeoRibbonButton>(0);
            builder.AddAttribute(1, nameof(NeoRibbonButton.Command), command);
            builder.AddAttribute(2, nameof(NeoRibbonButton.Size), NeoRibbonControlSize.Medium);
            builder.CloseComponent();
        };
    }
}
