using SolleVo.UiKit.Blazor.Components.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Renders a bound numeric control in a Ribbon, optionally associated with a command or sharing its visual size.
/// </summary>
public partial class NeoRibbonSpinner : ComponentBase, IRibbonSizeable
{
    private readonly string InputId = $"neo-ribbon-spinner-{Guid.NewGuid():N}";

    /// <summary>
    /// Gets or sets the associated command, executed after the value changes.
    /// </summary>
    [Parameter]
    public NeoRibbonCommand? Command { get; set; }

    /// <summary>
    /// Gets or sets the accessible label and optional visible label.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Gets or sets the represented numeric value.
    /// </summary>
    [Parameter]
    public double Value { get; set; }

    /// <summary>
    /// Gets or sets the callback invoked with the value controlled by this component.
    /// </summary>
    [Parameter]
    public EventCallback<double> ValueChanged { get; set; }

    /// <summary>
    /// Gets or sets the optional minimum value applied by the current presentation.
    /// </summary>
    [Parameter]
    public double? Min { get; set; }

    /// <summary>
    /// Gets or sets the optional maximum value applied by the current presentation.
    /// </summary>
    [Parameter]
    public double? Max { get; set; }

    /// <summary>
    /// Gets or sets the optional increment used by step buttons and keyboard interaction.
    /// </summary>
    [Parameter]
    public double Step { get; set; } = 1;

    /// <summary>
    /// Gets or sets whether editing and step actions are unavailable.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets the explicitly requested visual size.
    /// </summary>
    [Parameter]
    public NeoRibbonControlSize Size { get; set; }

    /// <summary>
    /// Gets or sets an optional tooltip title that overrides the command or label tooltip.
    /// </summary>
    [Parameter]
    public string? TooltipTitle { get; set; }

    /// <summary>
    /// Gets or sets an optional tooltip description that overrides the command tooltip description.
    /// </summary>
    [Parameter]
    public string? TooltipDescription { get; set; }

    /// <summary>
    /// Gets or sets the optional tooltip description.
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
    /// Gets the non-null visual size used for rendering.
    /// </summary>
    public NeoRibbonControlSize CurrentSize => EffectiveSize;

    private NeoRibbonControlSize EffectiveSize => PresentationContext?.Size ?? Size;
    /// <summary>
    /// A zero or negative Step falls back to 1 so the step buttons and arrow keys always move the
    /// value.
    /// </summary>
    private double EffectiveStep => Step > 0 ? Step : 1;
    private string? TooltipText => TooltipTitle ?? Command?.TooltipTitle ?? Command?.Description ?? Label;
    private string? EffectiveTooltipDescription => TooltipDescription ?? Command?.TooltipDescription;

    /// <summary>
    /// A hidden command also disables the control, in addition to hiding it in the markup.
    /// </summary>
    private bool IsDisabled => Disabled || Command?.Enabled == false || Command?.Visible == false;
    private bool IsHidden => Command?.Visible == false;

    private async Task SetValueAsync(ChangeEventArgs args)
    {
        // Text parses with the current culture, matching how the input formats Value; unparsable
        // text or a disabled control leaves the value unchanged.
        if (IsDisabled || !double.TryParse(args.Value?.ToString(), NumberStyles.Number, CultureInfo.CurrentCulture, out var value))
        {
            return;
        }

        await SetClampedValueAsync(value);
    }

    /// <summary>
    /// For example, Value 4.5 with Step 0.5 gives 5.0 on increase before clamping.
    /// </summary>
    private Task ChangeAsync(double delta) => IsDisabled ? Task.CompletedTask : SetClampedValueAsync(Value + delta);

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        if (args.Key == "ArrowUp")
        {
            await ChangeAsync(EffectiveStep);
        }
        else if (args.Key == "ArrowDown")
        {
            await ChangeAsync(-EffectiveStep);
        }
    }

    /// <summary>
    /// Clamps to Min, then to Max; with Min 0 and Max 10, an entry of 12 becomes 10 and -3 becomes
    /// 0.
    /// </summary>
    private async Task SetClampedValueAsync(double value)
    {
        if (Min is { } min)
        {
            value = Math.Max(min, value);
        }
        if (Max is { } max)
        {
            value = Math.Min(max, value);
        }
        // An unchanged result raises neither ValueChanged nor the command, so pressing at a bound
        // does nothing.
        if (Math.Abs(value - Value) < double.Epsilon)
        {
            return;
        }

        await ValueChanged.InvokeAsync(value);
        if (Command is not null)
        {
            // The command runs only after ValueChanged has been awaited.
            await Command.ExecuteAsync(this);
        }
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // The application menu is told this control is not supported there.
        ApplicationMenuContext?.ReportControl(nameof(NeoRibbonSpinner), supported: false);
        GroupLayoutContext?.Register(this, NeoRibbonLayoutControlFamily.Input);
        // Min greater than Max throws, since clamping would then always yield Max.
        if (Min is { } min && Max is { } max && min > max)
        {
            throw new InvalidOperationException($"{nameof(NeoRibbonSpinner)}.{nameof(Min)} cannot be greater than {nameof(Max)}.");
        }
    }

    /// <summary>
    /// Renders this numeric control with a resolved visual size.
    /// </summary>
    public RenderFragment RenderForSize(NeoRibbonControlSize size) => builder =>
    {
        // The copy passes the resolved size explicitly, but a cascading presentation size still
        // takes precedence in EffectiveSize.
        builder.OpenComponent<NeoRibbonSpinner>(0);
        builder.AddAttribute(1, nameof(Command), Command);
        builder.AddAttribute(2, nameof(Label), Label);
        builder.AddAttribute(3, nameof(Value), Value);
        builder.AddAttribute(4, nameof(ValueChanged), ValueChanged);
        builder.AddAttribute(5, nameof(Min), Min);
        builder.AddAttribute(6, nameof(Max), Max);
        builder.AddAttribute(7, nameof(Step), Step);
        builder.AddAttribute(8, nameof(Size), size);
        builder.AddAttribute(9, nameof(Disabled), Disabled);
        builder.AddAttribute(10, nameof(TooltipTitle), TooltipTitle);
        builder.AddAttribute(11, nameof(TooltipDescription), TooltipDescription);
        builder.AddAttribute(12, nameof(Description), Description);
        builder.CloseComponent();
    };
}
