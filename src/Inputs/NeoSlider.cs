/*
 * Renders a native range input with an optional label, min and max captions, and a formatted value
 * readout. The value is kept between Min and EffectiveMax. The filled share of the track is
 * exposed to CSS as a percentage custom property. Input events parse the browser's string in the
 * invariant culture, clamp it, store it and raise ValueChanged, and they are ignored while the
 * slider is disabled directly or through the cascaded NeoLocked value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public class NeoSlider : ComponentBase
{
    /// <summary>
    /// Gives each instance its own id so the label's "for" points at this slider's input even when
    /// several sliders are on one page. The "N" format is 32 hex digits without hyphens.
    /// </summary>
    private readonly string _id = $"neo-slider-{Guid.NewGuid():N}";

    [Parameter] public double Value { get; set; }
    [Parameter] public EventCallback<double> ValueChanged { get; set; }
    [Parameter] public double Min { get; set; } = 0;
    [Parameter] public double Max { get; set; } = 10;
    [Parameter] public double Step { get; set; } = 1;
    [Parameter] public SliderOrientation Orientation { get; set; }
    [Parameter] public bool Disabled { get; set; }

    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;
    [Parameter] public string Label { get; set; } = default!;
    [Parameter] public bool HideLabel { get; set; }
    [Parameter] public string MinLabel { get; set; } = default!;
    [Parameter] public string MaxLabel { get; set; } = default!;
    [Parameter] public bool ShowValue { get; set; }
    [Parameter] public string ValueFormat { get; set; } = default!;
    [Parameter] public SliderSize Size { get; set; } = SliderSize.Medium;
    [Parameter] public string AriaLabel { get; set; } = default!;
    [Parameter] public string AriaValueText { get; set; } = default!;
    [Parameter] public string Class { get; set; } = default!;
    [Parameter] public string Style { get; set; } = default!;
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private string InputId => _id;
    /// <summary>
    /// The ?? operator falls back only on null, so an empty AriaLabel is used as-is.
    /// </summary>
    private string EffectiveAriaLabel => AriaLabel ?? Label ?? "Slider";
    /// <summary>
    /// Keeps the range positive: Min 5 and Max 5 give EffectiveMax 6, so Percent never divides by
    /// zero.
    /// </summary>
    private double EffectiveMax => Max > Min ? Max : Min + 1;
    private double ClampedValue => Math.Clamp(Value, Min, EffectiveMax);
    /// <summary>
    /// Example: Min 0, Max 10, Value 2.5 gives 25; Value 12 clamps to 10 and gives 100.
    /// </summary>
    private double Percent => (ClampedValue - Min) / (EffectiveMax - Min) * 100;
    /// <summary>
    /// The invariant culture keeps a dot as the decimal separator in CSS whatever the current
    /// culture is; a third of the track renders as 33.333%.
    /// </summary>
    private string TrackStyle => $"--neo-slider-percent:{Percent.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)}%;";

    private string FormattedValue
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(ValueFormat))
            {
                // ValueFormat is a composite format string using the current culture, e.g.
                // "{0:0.0} kg" shows 2.5 as "2.5 kg". Without it, 3.14159 shows as "3.14".
                return string.Format(ValueFormat, ClampedValue);
            }

            return ClampedValue.ToString("0.##");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "neo-slider-label");
            builder.AddAttribute(6, "for", InputId);
            builder.AddContent(7, Label);
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "neo-slider-control");

        if (!string.IsNullOrWhiteSpace(MinLabel))
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "neo-slider-bound-label");
            builder.AddContent(12, MinLabel);
            builder.CloseElement();
        }

        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "id", InputId);
        builder.AddAttribute(15, "class", "neo-slider-input");
        builder.AddAttribute(16, "type", "range");
        // Attribute numbers use the invariant culture so the browser can parse them.
        builder.AddAttribute(17, "value", Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.AddAttribute(18, "min", Min.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.AddAttribute(19, "max", Max.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.AddAttribute(20, "step", Step.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Blazor omits a boolean attribute when it is false, so the input is disabled only when
        // this is true.
        builder.AddAttribute(21, "disabled", IsEffectivelyDisabled);
        builder.AddAttribute(22, "aria-label", EffectiveAriaLabel);
        builder.AddAttribute(23, "aria-valuetext", AriaValueText);
        builder.AddAttribute(24, "style", TrackStyle);
        // oninput fires while the thumb is dragged, so ValueChanged is raised for each
        // intermediate value, not only on release.
        builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(MaxLabel))
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "neo-slider-bound-label");
            builder.AddContent(28, MaxLabel);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (ShowValue)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "neo-slider-value");
            builder.AddContent(31, FormattedValue);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task OnInputChanged(ChangeEventArgs args)
    {
        // Rejects events that still arrive while the slider is disabled or locked.
        if (IsEffectivelyDisabled)
        {
            return;
        }

        // Text that does not parse is ignored, and no callback is raised.
        if (double.TryParse(Convert.ToString(args.Value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsed))
        {
            // Example: a parsed 15 with Min 0 and Max 10 is stored and reported as 10.
            Value = Math.Clamp(parsed, Min, EffectiveMax);
            await ValueChanged.InvokeAsync(Value);
        }
    }

    private string GetClasses()
    {
        // Enum names are lower-cased into modifier classes, e.g. SliderSize.Medium becomes
        // neo-slider-size-medium.
        var classes = new List<string>
        {
            "neo-slider",
            $"neo-slider-{Orientation.ToString().ToLowerInvariant()}",
            $"neo-slider-size-{Size.ToString().ToLowerInvariant()}"
        };

        if (HideLabel)
        {
            classes.Add("neo-slider-hide-label");
        }

        if (IsEffectivelyDisabled)
        {
            classes.Add("is-disabled");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }
}
