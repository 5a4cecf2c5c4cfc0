/*
 * Renders a ribbon split control: a primary button that runs one command, and a chevron menu of
 * further actions, both inside one labelled group. A bound Command overrides the plain parameters
 * for label, icon, enabled state and visibility, and a hidden command removes the whole control.
 * The menu is built from MenuCommands, with each command turned into a menu item that runs it, or
 * else taken from MenuItems as given. A cascaded application-menu context, when present, is told
 * about the control on every parameter set and is marked as having an open flyout when the chevron
 * area is pressed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Split button con acción inmediata y opciones secundarias.
/// </summary>
public class NeoRibbonSplitButton : ComponentBase
{
    [Parameter] public NeoRibbonCommand? Command { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public NeoRibbonControlSize Size { get; set; } = NeoRibbonControlSize.Small;
    [Parameter] public string? IconName { get; set; }
    [Parameter] public IReadOnlyList<NeoRibbonCommand>? MenuCommands { get; set; }
    [Parameter] public IReadOnlyList<NeoMenuItem>? MenuItems { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Description { get; set; }
    [CascadingParameter] internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }
    [CascadingParameter] internal NeoRibbonControlPresentationContext? PresentationContext { get; set; }

    /// <summary>
    /// A bound Command's label wins; Label is used only when there is no Command or its label is
    /// null.
    /// </summary>
    private string? EffectiveLabel => Command?.Label ?? Label;
    /// <summary>
    /// A cascaded presentation context decides the size, so an enclosing group can resize its
    /// controls whatever the Size parameter says.
    /// </summary>
    private NeoRibbonControlSize EffectiveSize => PresentationContext?.Size ?? Size;
    /// <summary>
    /// With a Command, the icon comes from the command, with IconName passed to it; otherwise
    /// IconName is resolved by the shared static helper.
    /// </summary>
    private string EffectiveIconName => Command?.GetIconName(IconName) ?? NeoRibbonCommand.ResolveIconName(IconName);
    private string SplitMenuLabel => "Más acciones para " + EffectiveLabel;
    /// <summary>
    /// The control is disabled when the parameter says so or when a bound Command is disabled or
    /// hidden; &amp;&amp; binds before ||, so each Command check sits behind its own null test.
    /// </summary>
    private bool IsDisabled => Disabled || Command is not null && !Command.Enabled || Command is not null && !Command.Visible;
    /// <summary>
    /// A non-empty MenuCommands list wins over MenuItems. The primary Command is filtered out so it
    /// is not offered twice, each header falls back to the command Id, and each item runs its
    /// command with this component as the source. The array is rebuilt on every read, which means
    /// on every render.
    /// </summary>
    private IReadOnlyList<NeoMenuItem>? ResolvedMenuItems => MenuCommands is { Count: > 0 }
        ? MenuCommands.Where(command => command != Command).Select(command => new NeoMenuItem { Header = command.Label ?? command.Id, Icon = command.GetIconName(), Disabled = !command.Enabled || !command.Visible, OnClick = EventCallback.Factory.Create<MouseEventArgs>(this, _ => command.ExecuteAsync(this)) }).ToArray()
        : MenuItems;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden command removes the entire group, not just the primary button.
        if (Command is not null && !Command.Visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-ribbon-split-button");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", EffectiveLabel);

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        // The size class is the enum name in lower case; for example, Small gives "size-small".
        builder.AddAttribute(6, "class", "neo-ribbon-command-button size-" + EffectiveSize.ToString().ToLowerInvariant());
        builder.AddAttribute(7, "disabled", IsDisabled);
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecutePrimaryAsync));

        builder.OpenComponent<NeoIcon>(9);
        builder.AddComponentParameter(10, "Name", EffectiveIconName);
        builder.AddComponentParameter(11, "Size", NeoRibbonCommand.GetIconPixelSize(EffectiveSize));
        builder.AddComponentParameter(12, "Class", "neo-ribbon-command-icon");
        builder.AddComponentParameter(13, "aria-hidden", "true");
        builder.CloseComponent();

        // Popup size shows only the icon; the group's aria-label still names the control.
        if (EffectiveSize != NeoRibbonControlSize.Popup)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "neo-ribbon-command-label");
            builder.AddContent(16, EffectiveLabel);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(17, "\n        ");

        builder.OpenElement(18, "div");
        // Pointer-down on the wrapper tells the application menu that a flyout is open.
        builder.AddAttribute(19, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, NotifyFlyoutOpened));

        // Sequence numbers inside this fragment belong to its own builder, so they do not have to
        // follow on from the outer ones.
        RenderFragment buttonContent = chevronBuilder =>
        {
            chevronBuilder.OpenComponent<NeoIcon>(27);
            chevronBuilder.AddComponentParameter(28, "Name", "chevron-down");
            chevronBuilder.AddComponentParameter(29, "aria-hidden", "true");
            chevronBuilder.CloseComponent();
        };

        builder.OpenComponent<NeoMenu>(20);
        // The text is empty, so the chevron fragment is the only visible content of the menu
        // trigger.
        builder.AddComponentParameter(21, "Text", "");
        builder.AddComponentParameter(22, "MenuItems", ResolvedMenuItems);
        builder.AddComponentParameter(23, "Disabled", IsDisabled);
        builder.AddComponentParameter(24, "Class", "neo-ribbon-split-menu");
        builder.AddComponentParameter(25, "aria-label", SplitMenuLabel);
        builder.AddComponentParameter(26, "ButtonContent", buttonContent);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet() => ApplicationMenuContext?.ReportControl(nameof(NeoRibbonSplitButton), supportsViewSwitching: true);
    private void NotifyFlyoutOpened() => ApplicationMenuContext?.SetFlyoutOpen(true);
    /// <summary>
    /// Disabled state is checked again at click time because the handler is attached either way;
    /// with no Command, the primary button does nothing.
    /// </summary>
    private Task ExecutePrimaryAsync() => IsDisabled || Command is null ? Task.CompletedTask : Command.ExecuteAsync(this);
}
