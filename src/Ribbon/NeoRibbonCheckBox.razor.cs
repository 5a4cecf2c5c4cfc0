/*
 * Renders a ribbon checkbox that wraps NeoCheckbox and takes its label, tooltip and enabled state
 * from a bound command when one is set. It does not store its checked state. The Checked parameter
 * is passed in as the value, and a toggle raises CheckedChanged for the parent to feed back before
 * executing the command. Like the ribbon button, it registers its command, reports to the
 * application menu and group layout contexts on each parameter set, and can be re-emitted at
 * another size.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolleVo.UiKit.Blazor.Components.Inputs;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Represents NeoRibbonCheckBox.
/// </summary>
public class NeoRibbonCheckBox : ComponentBase, IRibbonSizeable
{
    /// <summary>
    /// Gets or sets the command.
    /// </summary>
    [Parameter]
    public NeoRibbonCommand? Command { get; set; }

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Gets or sets the checked.
    /// </summary>
    [Parameter]
    public bool Checked { get; set; }

    /// <summary>
    /// Gets or sets the checked changed.
    /// </summary>
    [Parameter]
    public EventCallback<bool> CheckedChanged { get; set; }

    /// <summary>
    /// Gets or sets the disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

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
    /// Gets or sets the description.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    [CascadingParameter]
    internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonGroupLayoutContext? GroupLayoutContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonControlPresentationContext? PresentationContext { get; set; }

    /// <summary>
    /// Gets the current size.
    /// </summary>
    public NeoRibbonControlSize CurrentSize => EffectiveSize;
    /// <summary>
    /// A cascaded presentation size overrides the Size parameter.
    /// </summary>
    private NeoRibbonControlSize EffectiveSize => PresentationContext?.Size ?? Size;

    private string? EffectiveLabel => Command?.Label ?? Label;

    /// <summary>
    /// Resolved in order: TooltipTitle, then the command's tooltip title, then the command's
    /// description, then the effective label.
    /// </summary>
    private string? TooltipText
        => TooltipTitle ?? Command?.TooltipTitle ?? Command?.Description ?? EffectiveLabel;

    private string? EffectiveTooltipDescription => TooltipDescription ?? Command?.TooltipDescription;

    /// <summary>
    /// An explicitly invisible command also disables the checkbox, and the same check makes
    /// SetCheckedAsync ignore changes.
    /// </summary>
    private bool IsDisabled => Disabled || Command?.Enabled == false || Command?.Visible == false;
    private bool IsHidden => Command?.Visible == false;

    /// <summary>
    /// Executes BuildRenderTree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendered even when the checkbox is hidden, so the command's registration does not depend
        // on visibility.
        builder.OpenComponent<NeoRibbonCommandRegistration>(0);
        builder.AddAttribute(1, "Command", Command);
        builder.CloseComponent();

        if (!IsHidden)
        {
            builder.OpenElement(2, "div");
            // For example, at Medium size the wrapper class is "neo-ribbon-checkbox size-medium".
            builder.AddAttribute(3, "class", "neo-ribbon-checkbox size-" + EffectiveSize.ToString().ToLowerInvariant());
            builder.AddAttribute(4, "title", TooltipText);
            builder.AddAttribute(5, "aria-description", EffectiveTooltipDescription);
            builder.OpenComponent<NeoCheckbox>(6);
            builder.AddAttribute(7, "Value", Checked);
            // Toggles are routed through SetCheckedAsync rather than updating Checked locally, so
            // the visible value changes only when the parent passes a new Checked.
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<bool>(this, SetCheckedAsync));
            builder.AddAttribute(9, "Label", EffectiveLabel);
            builder.AddAttribute(10, "Tooltip", TooltipText);
            builder.AddAttribute(11, "AriaDescription", EffectiveTooltipDescription);
            builder.AddAttribute(12, "Disabled", IsDisabled);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Executes OnParametersSet.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Unlike the ribbon button, the checkbox reports with large set to false.
        ApplicationMenuContext?.ReportControl(nameof(NeoRibbonCheckBox), large: false);
        GroupLayoutContext?.Register(this, NeoRibbonLayoutControlFamily.CheckBox);
    }

    private async Task SetCheckedAsync(bool value)
    {
        if (IsDisabled)
        {
            return;
        }

        // The parent is notified first, and then the bound command runs with this checkbox passed
        // to it.
        await CheckedChanged.InvokeAsync(value);

        if (Command is not null)
        {
            await Command.ExecuteAsync(this);
        }
    }

    /// <summary>
    /// Executes RenderForSize.
    /// </summary>
    public RenderFragment RenderForSize(NeoRibbonControlSize size)
        => builder =>
        {
            builder.OpenComponent<NeoRibbonCheckBox>(0);
            builder.AddAttribute(1, nameof(Command), Command);
            builder.AddAttribute(2, nameof(Label), Label);
            builder.AddAttribute(3, nameof(Checked), Checked);
            builder.AddAttribute(4, nameof(CheckedChanged), CheckedChanged);
            builder.AddAttribute(5, nameof(Disabled), Disabled);
            builder.AddAttribute(6, nameof(Size), size);
            builder.AddAttribute(7, nameof(TooltipTitle), TooltipTitle);
            builder.AddAttribute(8, nameof(TooltipDescription), TooltipDescription);
            builder.AddAttribute(9, nameof(Description), Description);
            builder.CloseComponent();
        };
}
