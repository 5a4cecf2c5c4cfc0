/*
 * Presents a percentage input by rendering a NeoNumberField<decimal> and forwarding its
 * parameters, with percentage defaults: range 0 to 100, step 0.01, placeholder 0.00. Parsing, the
 * error flag and the markup all live in the inner field, whose edits return through ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public class NeoPercentageField : ComponentBase
{
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// Non-nullable, so the inner field is typed decimal and the value passed back is never null.
    /// </summary>
    [Parameter]
    public decimal Value { get; set; }

    [Parameter]
    public EventCallback<decimal> ValueChanged { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = "0.00";

    [Parameter]
    public bool Disabled { get; set; }

    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public FluentInputAppearance Appearance { get; set; } = FluentInputAppearance.Filled;

    [Parameter]
    public string Step { get; set; } = "0.01";

    /// <summary>
    /// Min, Max and Step are strings because they go straight into the input's HTML attributes; the
    /// inner OnInputAsync does not check the range.
    /// </summary>
    [Parameter]
    public string Min { get; set; } = "0";

    [Parameter]
    public string Max { get; set; } = "100";

    [Parameter]
    public bool HideStep { get; set; }

    /// <summary>
    /// Non-blank by default, so the inner field shows it whenever typed text fails to convert.
    /// </summary>
    [Parameter]
    public string ParsingErrorMessage { get; set; } = "Ingrese un porcentaje valido";

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public RenderFragment? IconEnd { get; set; }

    [Parameter]
    public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NeoNumberField<decimal>>(0);
        builder.AddComponentParameter(1, "Id", Id);
        builder.AddComponentParameter(2, "Value", Value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create(this, ValueChanged));
        builder.AddComponentParameter(4, "Label", Label);
        builder.AddComponentParameter(5, "Placeholder", Placeholder);
        // Passes the combined state, so a NeoLocked cascade seen here disables the inner field
        // through its Disabled parameter.
        builder.AddComponentParameter(6, "Disabled", IsEffectivelyDisabled);
        builder.AddComponentParameter(7, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(8, "Required", Required);
        builder.AddComponentParameter(9, "Appearance", Appearance);
        builder.AddComponentParameter(10, "Step", Step);
        builder.AddComponentParameter(11, "Min", Min);
        builder.AddComponentParameter(12, "Max", Max);
        builder.AddComponentParameter(13, "HideStep", HideStep);
        builder.AddComponentParameter(14, "ParsingErrorMessage", ParsingErrorMessage);
        builder.AddComponentParameter(15, "Style", Style);
        builder.AddComponentParameter(16, "Class", Class);
        // This fragment is always supplied, so the inner field always renders its trailing icon
        // span: the caller's IconEnd if given, else a literal percent sign.
        builder.AddAttribute(17, "IconEnd", (RenderFragment)(iconBuilder =>
        {
            if (IconEnd != null)
            {
                iconBuilder.AddContent(18, IconEnd);
                return;
            }

            iconBuilder.AddMarkupContent(19, "<span>%</span>");
        }));
        builder.CloseComponent();
    }
}
