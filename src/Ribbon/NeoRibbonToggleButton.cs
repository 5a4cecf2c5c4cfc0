/*
 * Renders a ribbon toggle button. Its checked state comes from the Checked parameter or, when a
 * Command is given and the ribbon holds a persisted value for its Id, from that value. A click
 * flips the effective state, reports it through CheckedChanged, stores it on the ribbon, then
 * executes the command. Command metadata overrides the local label, icon and tooltips where
 * present, and a presentation context overrides the size. The component also reports itself to the
 * menu and group layout contexts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Layout;
using SolleVo.UiKit.Blazor.Components.Presentation;
using SolleVo.UiKit.Blazor.Components.Ribbon.Declarations;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public class NeoRibbonToggleButton : ComponentBase, IRibbonSizeable
{
    [Parameter] public NeoRibbonCommand? Command { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? IconName { get; set; }
    [Parameter] public bool Checked { get; set; }
    [Parameter] public EventCallback<bool> CheckedChanged { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public NeoRibbonControlSize Size { get; set; }
    [Parameter] public string? TooltipTitle { get; set; }
    [Parameter] public string? TooltipDescription { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Description { get; set; }

    [CascadingParameter] internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }
    [CascadingParameter] internal global::SolleVo.UiKit.Blazor.Components.Layout.NeoRibbon? Ribbon { get; set; }
    [CascadingParameter] internal NeoRibbonGroupLayoutContext? GroupLayoutContext { get; set; }
    [CascadingParameter] internal NeoRibbonControlPresentationContext? PresentationContext { get; set; }

    public NeoRibbonControlSize CurrentSize => EffectiveSize;

    private string? EffectiveLabel => Command?.Label ?? Label;
    private NeoRibbonControlSize EffectiveSize => PresentationContext?.Size ?? Size;
    /// <summary>
    /// With a command, icon resolution goes through it, with IconName passed as the fallback.
    /// Without one, the static resolver handles IconName alone.
    /// </summary>
    private string? EffectiveIconName => Command?.GetIconName(IconName) ?? NeoRibbonCommand.ResolveIconName(IconName);
    private int IconPixelSize => NeoRibbonCommand.GetIconPixelSize(EffectiveSize);
    /// <summary>
    /// Tooltip precedence is the explicit TooltipTitle, then the command's title, then its
    /// description, then the effective label.
    /// </summary>
    private string? TooltipText => TooltipTitle ?? Command?.TooltipTitle ?? Command?.Description ?? EffectiveLabel;
    private string? EffectiveTooltipDescription => TooltipDescription ?? Command?.TooltipDescription;
    /// <summary>
    /// A command that is not visible also counts as disabled, and disabled also blocks ToggleAsync.
    /// </summary>
    private bool IsDisabled => Disabled || Command?.Enabled == false || Command?.Visible == false;
    private bool IsHidden => Command?.Visible == false;
    /// <summary>
    /// The persisted value wins only when a Command exists and the ribbon returns a non-null bool
    /// for its Id, which the is { } pattern captures. Otherwise Checked is used, for example when
    /// no ribbon cascades.
    /// </summary>
    private bool EffectiveChecked => Command is not null && Ribbon?.GetPersistedCheckedCommandState(Command.Id) is { } value ? value : Checked;

    /// <summary>
    /// Example: Popup size, checked, enabled, Class "x" gives "neo-ribbon-command-button
    /// neo-ribbon-toggle-button size-popup is-checked x".
    /// </summary>
    private string CssClass =>
        $"neo-ribbon-command-button neo-ribbon-toggle-button size-{EffectiveSize.ToString().ToLowerInvariant()}{(EffectiveChecked ? " is-checked" : string.Empty)}{(IsDisabled ? " is-disabled" : string.Empty)}{(string.IsNullOrWhiteSpace(Class) ? string.Empty : " " + Class)}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The registration component comes before the IsHidden return, so it is rendered even when
        // the button is not.
        builder.OpenComponent<NeoRibbonCommandRegistration>(0);
        builder.AddComponentParameter(1, "Command", Command);
        builder.CloseComponent();

        if (IsHidden)
            return;

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", CssClass);
        builder.AddAttribute(5, "disabled", IsDisabled);
        builder.AddAttribute(6, "title", TooltipText);
        builder.AddAttribute(7, "aria-description", EffectiveTooltipDescription);
        builder.AddAttribute(8, "aria-pressed", EffectiveChecked ? "true" : "false");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));

        if (!string.IsNullOrWhiteSpace(EffectiveIconName))
        {
            builder.OpenComponent<NeoIcon>(10);
            builder.AddComponentParameter(11, "Name", EffectiveIconName);
            builder.AddComponentParameter(12, "Size", IconPixelSize);
            builder.AddComponentParameter(13, "Class", "neo-ribbon-command-icon");
            builder.AddComponentParameter(14, "aria-hidden", "true");
            builder.CloseComponent();
        }

        // At Popup size only the icon is shown and the label span is left out.
        if (EffectiveSize != NeoRibbonControlSize.Popup && !string.IsNullOrWhiteSpace(EffectiveLabel))
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "neo-ribbon-command-label");
            builder.AddContent(17, EffectiveLabel);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        ApplicationMenuContext?.ReportControl(nameof(NeoRibbonToggleButton), requiresLabel: false);
        GroupLayoutContext?.Register(this, NeoRibbonLayoutControlFamily.Button);
    }

    private async Task ToggleAsync()
    {
        if (IsDisabled)
            return;

        // Inverts the effective state, so a persisted command state, not the Checked parameter, is
        // what gets flipped.
        var newValue = !EffectiveChecked;
        // The order is: the parent is notified first, then the ribbon stores the new value under
        // the command Id, then the command runs with this component passed in.
        await CheckedChanged.InvokeAsync(newValue);
        if (Command is not null)
            Ribbon?.UpdateCheckedCommandState(Command.Id, newValue);
        if (Command is not null)
            await Command.ExecuteAsync(this);
    }
    
    /// <summary>
    /// The fragment renders a new toggle button with the same parameters except Size. EffectiveSize
    /// prefers PresentationContext, so the given size applies only where no presentation context
    /// cascades.
    /// </summary>
    public RenderFragment RenderForSize(NeoRibbonControlSize size)
    {
        return builder =>
        {
            builder.OpenComponent<NeoRibbonToggleButton>(0);
            builder.AddAttribute(1, nameof(Command), Command);
            builder.AddAttribute(2, nameof(Label), Label);
            builder.AddAttribute(3, nameof(IconName), IconName);
            builder.AddAttribute(4, nameof(Checked), Checked);
            builder.AddAttribute(5, nameof(CheckedChanged), CheckedChanged);
            builder.AddAttribute(6, nameof(Disabled), Disabled);
            builder.AddAttribute(7, nameof(Size), size);
            builder.AddAttribute(8, nameof(TooltipTitle), TooltipTitle);
            builder.AddAttribute(9, nameof(TooltipDescription), TooltipDescription);
            builder.AddAttribute(10, nameof(Class), Class);
            builder.AddAttribute(11, nameof(Description), Description);
            builder.CloseComponent();
        };
    }
}
