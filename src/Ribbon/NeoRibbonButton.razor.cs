/*
 * Renders a ribbon button whose label, icon, tooltip and enabled state come first from a bound
 * command and otherwise from its own parameters. A cascaded presentation context can override its
 * size. On each parameter set the button reports itself to the application menu and group layout
 * contexts when they cascade. A right-click can reveal an "add to quick access" button, which asks
 * the quick access context to add the command. RenderForSize lets a layout re-emit the same button
 * at another size.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Represents NeoRibbonButton.
/// </summary>
public class NeoRibbonButton : ComponentBase, IRibbonSizeable
{
    /// <summary>
    /// Gets or sets the command.
    /// </summary>
    [Parameter]
    public NeoRibbonCommand? Command { get; set; }

    [CascadingParameter]
    internal NeoRibbonQuickAccessContext? QuickAccessContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonQuickAccessItemContext? QuickAccessItemContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonGroupLayoutContext? GroupLayoutContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonContextPopupContext? ContextPopupContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonControlPresentationContext? PresentationContext { get; set; }

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Gets or sets the icon name.
    /// </summary>
    [Parameter]
    public string? IconName { get; set; }

    /// <summary>
    /// Gets or sets the disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets the on click.
    /// </summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// Gets or sets the size.
    /// </summary>
    [Parameter]
    public NeoRibbonControlSize Size { get; set; }

    /// <summary>
    /// Gets or sets the tooltip title.
    /// </summary>
    [Parameter]
    public string? TooltipTitle { get; set; }

    /// <summary>
    /// Gets or sets the tooltip description.
    /// </summary>
    [Parameter]
    public string? TooltipDescription { get; set; }

    /// <summary>
    /// Gets or sets the class.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Gets the current size.
    /// </summary>
    public NeoRibbonControlSize CurrentSize => EffectiveSize;
    private string? EffectiveLabel => Command?.Label ?? Label;
    /// <summary>
    /// A cascaded presentation size overrides the Size parameter, so a button rendered at Large
    /// inside a Popup presentation shows as Popup.
    /// </summary>
    private NeoRibbonControlSize EffectiveSize => PresentationContext?.Size ?? Size;
    private bool _quickAccessMenuOpen;

    /// <summary>
    /// When there is no command, or the command yields null, the icon falls back to resolving
    /// IconName directly.
    /// </summary>
    private string? EffectiveIconName
        => Command?.GetIconName(IconName) ?? NeoRibbonCommand.ResolveIconName(IconName);

    private int IconPixelSize => NeoRibbonCommand.GetIconPixelSize(EffectiveSize);

    /// <summary>
    /// The first non-null value wins. For example, with no TooltipTitle parameter, no command
    /// tooltip title and a command Description "Guardar archivo", the title becomes "Guardar
    /// archivo".
    /// </summary>
    private string? TooltipText
        => TooltipTitle ?? Command?.TooltipTitle ?? Command?.Description ?? EffectiveLabel;

    private string? EffectiveTooltipDescription => TooltipDescription ?? Command?.TooltipDescription;

    /// <summary>
    /// An invisible command also counts as disabled, which keeps ExecuteAsync inert for it.
    /// </summary>
    private bool IsDisabled => Disabled || Command?.Enabled == false || Command?.Visible == false;
    /// <summary>
    /// The button hides only when a command is present and explicitly invisible; a button without a
    /// command never hides.
    /// </summary>
    private bool IsHidden => Command?.Visible == false;
    /// <summary>
    /// For example, at Medium size, disabled, with Class "extra", this yields
    /// "neo-ribbon-command-button size-medium is-disabled extra".
    /// </summary>
    private string CssClass => "neo-ribbon-command-button size-" + EffectiveSize.ToString().ToLowerInvariant()
        + (IsDisabled ? " is-disabled" : string.Empty)
        + (string.IsNullOrWhiteSpace(Class) ? string.Empty : " " + Class);

    /// <summary>
    /// Executes BuildRenderTree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The registration renders before the visibility check, so the command stays registered
        // even while the button is hidden.
        builder.OpenComponent<NeoRibbonCommandRegistration>(0);
        builder.AddAttribute(1, "Command", Command);
        builder.CloseComponent();

        if (!IsHidden)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", CssClass);
            builder.AddAttribute(5, "disabled", IsDisabled);
            builder.AddAttribute(6, "title", TooltipText);
            builder.AddAttribute(7, "aria-description", EffectiveTooltipDescription);
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteAsync));
            // Suppresses the browser's own context menu so the right-click can open the
            // quick-access option instead.
            builder.AddEventPreventDefaultAttribute(9, "oncontextmenu", true);
            builder.AddAttribute(10, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, ShowQuickAccessMenu));

            if (!string.IsNullOrWhiteSpace(EffectiveIconName))
            {
                builder.OpenComponent<NeoIcon>(11);
                builder.AddAttribute(12, "Name", EffectiveIconName);
                builder.AddAttribute(13, "Size", IconPixelSize);
                builder.AddAttribute(14, "Class", "neo-ribbon-command-icon");
                builder.AddAttribute(15, "aria-hidden", "true");
                builder.CloseComponent();
            }

            // At Popup size only the icon shows; the label text is left out.
            if (EffectiveSize != NeoRibbonControlSize.Popup && !string.IsNullOrWhiteSpace(EffectiveLabel))
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "neo-ribbon-command-label");
                builder.AddContent(18, EffectiveLabel);
                builder.CloseElement();
            }

            builder.CloseElement();

            // The option renders as a sibling after the main button, and only while it is open and
            // a command exists.
            if (_quickAccessMenuOpen && Command is not null)
            {
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "neo-ribbon-quick-access-context-menu");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToQuickAccessAsync));
                builder.AddContent(23, "Agregar a la barra de acceso rápido");
                builder.CloseElement();
            }
        }
    }

    /// <summary>
    /// Executes OnParametersSet.
    /// </summary>
    protected override void OnParametersSet()
    {
        // This runs on every parameter update, so the report repeats on each parent render;
        // buttons report with large set to true.
        ApplicationMenuContext?.ReportControl(nameof(NeoRibbonButton), large: true);
        GroupLayoutContext?.Register(this, NeoRibbonLayoutControlFamily.Button);
    }

    private void ShowQuickAccessMenu()
    {
        // The option opens only for a command button under a quick access context, and never when
        // the button is itself a quick access item or sits in a context popup. Otherwise a
        // right-click leaves it closed.
        _quickAccessMenuOpen = Command is not null
            && QuickAccessContext is not null
            && QuickAccessItemContext is null
            && ContextPopupContext is null;
    }

    private async Task AddToQuickAccessAsync()
    {
        if (Command is not null && QuickAccessContext is not null)
        {
            await QuickAccessContext.RequestAddAsync(Command);
        }

        // The option closes whether or not a request was sent.
        _quickAccessMenuOpen = false;
    }

    private async Task ExecuteAsync()
    {
        if (IsDisabled)
        {
            return;
        }

        if (Command is not null)
        {
            // A bound command takes precedence, and OnClick is not invoked when a command is
            // present.
            await Command.ExecuteAsync(this);
            return;
        }

        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync();
        }
    }

    /// <summary>
    /// Executes RenderForSize.
    /// </summary>
    public RenderFragment RenderForSize(NeoRibbonControlSize size)
        => builder =>
        {
            builder.OpenComponent<NeoRibbonButton>(0);
            builder.AddAttribute(1, nameof(Command), Command);
            builder.AddAttribute(2, nameof(Label), Label);
            builder.AddAttribute(3, nameof(IconName), IconName);
            builder.AddAttribute(4, nameof(Disabled), Disabled);
            builder.AddAttribute(5, nameof(OnClick), OnClick);
            builder.AddAttribute(6, nameof(Size), size);
            builder.AddAttribute(7, nameof(TooltipTitle), TooltipTitle);
            builder.AddAttribute(8, nameof(TooltipDescription), TooltipDescription);
            builder.AddAttribute(9, nameof(Class), Class);
            builder.AddAttribute(10, nameof(Description), Description);
            builder.CloseComponent();
        };
}
