/*
 * Renders a KPI card that can optionally be clicked. It shows a header with the title and an
 * optional icon before or after it, then the formatted main value. Depending on which optional
 * inputs are set, it adds a variation badge against PreviousValue, a sparkline and a progress line
 * against TargetValue. Most helpers derive from two shared computations, GetVariationPercent and
 * GetTargetRatio. TrendColor decides through IsHigherBetter whether rising numbers count as good,
 * which drives the trend classes, the sparkline colour and the target status. All number
 * formatting uses the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoKpiCard : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "style", Style);
        // Role and tabindex are null without an OnClick handler, so Blazor omits them and the card
        // is not focusable.
        __builder.AddAttribute(3, "role", HasClick ? "button" : null);
        __builder.AddAttribute(4, "tabindex", HasClick ? 0 : null);
        // The handler is attached even without a delegate; HandleClick then does nothing.
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        __builder.AddMultipleAttributes(6, AdditionalAttributes);
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "neo-kpi-card-header");
        // The icon chip markup is duplicated for the two positions, and IconPosition selects which
        // copy renders.
        if (!string.IsNullOrWhiteSpace(IconKey) && IconPosition == IconPosition.Before)
        {
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "neo-kpi-card-icon");
            __builder.AddAttribute(11, "style", GetIconChipStyle());
            __builder.OpenComponent<NeoIcon>(12);
            __builder.AddComponentParameter(13, "Name", IconKey);
            __builder.AddComponentParameter(14, "Color", IconColor);
            __builder.AddComponentParameter(15, "Size", 16);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "neo-kpi-card-title");
        __builder.AddContent(18, Title);
        __builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(IconKey) && IconPosition == IconPosition.After)
        {
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "neo-kpi-card-icon");
            __builder.AddAttribute(21, "style", GetIconChipStyle());
            __builder.OpenComponent<NeoIcon>(22);
            __builder.AddComponentParameter(23, "Name", IconKey);
            __builder.AddComponentParameter(24, "Color", IconColor);
            __builder.AddComponentParameter(25, "Size", 16);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\n    ");
        __builder.OpenElement(27, "span");
        __builder.AddAttribute(28, "class", "neo-kpi-card-value");
        __builder.AddContent(29, FormatValue(Value));
        __builder.CloseElement();
        // Shown whenever PreviousValue is set, including zero. In that case the icon is omitted
        // and the text reports no previous-period data.
        if (PreviousValue.HasValue)
        {
            __builder.OpenElement(30, "span");
            __builder.AddAttribute(31, "class", GetVariationClasses());
            {
                string variationIcon = GetVariationIcon();
                if (variationIcon != null)
                {
                    __builder.OpenComponent<NeoIcon>(32);
                    __builder.AddComponentParameter(33, "Name", variationIcon);
                    __builder.CloseComponent();
                }
            }
            __builder.AddContent(34, GetVariationText());
            __builder.CloseElement();
        }
        // A sparkline needs at least two points, so a single value or an empty list renders
        // nothing.
        if (SparklineData != null && SparklineData.Count > 1)
        {
            __builder.OpenComponent<NeoSparkline>(35);
            __builder.AddComponentParameter(36, "Data", SparklineData);
            __builder.AddComponentParameter(37, "Type", NeoSparklineType.Area);
            __builder.AddComponentParameter(38, "Width", 160);
            __builder.AddComponentParameter(39, "Height", 28);
            __builder.AddComponentParameter(40, "Color", GetSparklineColor());
            __builder.AddComponentParameter(41, "Class", "neo-kpi-card-sparkline");
            __builder.CloseComponent();
        }
        if (TargetValue.HasValue)
        {
            __builder.OpenElement(42, "span");
            __builder.AddAttribute(43, "class", GetTargetClasses());
            __builder.AddMarkupContent(44, "<span class=\"neo-kpi-card-target-dot\"></span>\n            ");
            __builder.AddContent(45, GetTargetPercentText());
            __builder.AddMarkupContent(46, " de meta\n        ");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    [Parameter]
    [EditorRequired]
    public double Value { get; set; }

    [Parameter]
    public double? PreviousValue { get; set; }

    [Parameter]
    public double? TargetValue { get; set; }

    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = "";

    [Parameter]
    public string Format { get; set; } = "N";

    [Parameter]
    public List<double> SparklineData { get; set; }

    [Parameter]
    public string IconKey { get; set; }

    [Parameter]
    public IconPosition IconPosition { get; set; }

    [Parameter]
    public string IconColor { get; set; }

    [Parameter]
    public string IconBackground { get; set; }

    [Parameter]
    public string TrendColor { get; set; } = "GreenUp";

    [Parameter]
    public NeoKpiCardSize Size { get; set; } = NeoKpiCardSize.Medium;

    [Parameter]
    public EventCallback OnClick { get; set; }

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter]
    public string Description { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    private bool HasClick => OnClick.HasDelegate;

    /// <summary>
    /// Any TrendColor other than RedDown, compared case-insensitively and including null, treats
    /// increases as good.
    /// </summary>
    private bool IsHigherBetter => !string.Equals(TrendColor, "RedDown", StringComparison.OrdinalIgnoreCase);

    private async Task HandleClick()
    {
        if (HasClick)
        {
            await OnClick.InvokeAsync();
        }
    }

    /// <summary>
    /// Format is case-insensitive and null means N. C prefixes "S/ " to a whole number with comma
    /// grouping. P prints one decimal plus a percent sign without scaling, so 12.34 becomes
    /// "12.3%". Anything else prints a grouped whole number, so 1234.4 becomes "1,234".
    /// </summary>
    private string FormatValue(double value)
    {
        string format = (Format ?? "N").ToUpperInvariant();
        if (!(format == "C"))
        {
            if (format == "P")
            {
                return value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "%";
            }
            return value.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
        }
        return "S/ " + value.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Measures change relative to the magnitude of the previous value, so the sign follows the
    /// direction of change: 100 to 120 gives 20, and -50 to -25 gives 50. A missing or zero
    /// previous value yields null to avoid dividing by zero.
    /// </summary>
    private double? GetVariationPercent()
    {
        if (PreviousValue.HasValue)
        {
            if (PreviousValue.Value != 0.0)
            {
                return (Value - PreviousValue.Value) / Math.Abs(PreviousValue.Value) * 100.0;
            }
        }
        return null;
    }

    /// <summary>
    /// Null means no verdict: there is no usable variation or exactly no change. Otherwise an
    /// increase counts as an improvement when higher is better, and a decrease counts as one when
    /// TrendColor is RedDown.
    /// </summary>
    private bool? IsVariationImprovement()
    {
        double? variationPercent = GetVariationPercent();
        if (!variationPercent.HasValue || variationPercent.Value == 0.0)
        {
            return null;
        }
        bool isIncrease = variationPercent.Value > 0.0;
        return IsHigherBetter ? isIncrease : !isIncrease;
    }

    /// <summary>
    /// Same null cases as IsVariationImprovement. The chevron reflects the raw direction, not
    /// whether the change is good.
    /// </summary>
    private string GetVariationIcon()
    {
        double? variationPercent = GetVariationPercent();
        if (variationPercent.HasValue && variationPercent.Value != 0.0)
        {
            if (!(variationPercent > 0.0))
            {
                return "chevron-down";
            }
            return "chevron-up";
        }
        return null;
    }

    /// <summary>
    /// The section format forces an explicit sign, so 20 renders "+20.0% vs periodo anterior". A
    /// zero previous value lands in the no-data text because the percent is null.
    /// </summary>
    private string GetVariationText()
    {
        double? variationPercent = GetVariationPercent();
        if (!variationPercent.HasValue)
        {
            return "Sin dato del periodo anterior";
        }
        return variationPercent.Value.ToString("+0.0;-0.0;0.0", System.Globalization.CultureInfo.InvariantCulture) + "% vs periodo anterior";
    }

    /// <summary>
    /// Exactly one trend class is added: trend-good or trend-bad from the improvement verdict, or
    /// trend-stable when there is none.
    /// </summary>
    private string GetVariationClasses()
    {
        List<string> classes = new List<string> { "neo-kpi-card-variation" };
        bool? improvement = IsVariationImprovement();
        string trendClass;
        if (improvement.HasValue)
        {
            trendClass = improvement.GetValueOrDefault() ? "trend-good" : "trend-bad";
        }
        else
        {
            trendClass = "trend-stable";
        }
        classes.Add(trendClass);
        return string.Join(" ", classes);
    }

    /// <summary>
    /// Red only for a confirmed worsening; stable or unknown variation keeps the success colour.
    /// </summary>
    private string GetSparklineColor()
    {
        if (IsVariationImprovement() == false)
        {
            return "var(--neo-error)";
        }
        return "var(--neo-success)";
    }

    /// <summary>
    /// Returns 0 for a missing or zero target. The status logic reads that as far below target when
    /// higher is better, and as on target otherwise.
    /// </summary>
    private double GetTargetRatio()
    {
        if (TargetValue.HasValue)
        {
            if (TargetValue.Value != 0.0)
            {
                return Value / TargetValue.Value;
            }
        }
        return 0.0;
    }

    /// <summary>
    /// Shows the ratio as a percent with one decimal: Value 90 against a target of 120 gives
    /// "75.0%".
    /// </summary>
    private string GetTargetPercentText()
    {
        return (GetTargetRatio() * 100.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "%";
    }

    /// <summary>
    /// When higher is better, a ratio of at least 1 is good and at least 0.85 is warning.
    /// Otherwise, at most 1 is good and at most 1.15 is warning. For example, Value 90 against a
    /// target of 100 gives 0.9: warning when higher is better, good when lower is better.
    /// </summary>
    private string GetTargetStatus()
    {
        if (!TargetValue.HasValue)
        {
            return "neutral";
        }
        double targetRatio = GetTargetRatio();
        if (IsHigherBetter)
        {
            if (targetRatio >= 1.0)
            {
                return "good";
            }
            if (targetRatio >= 0.85)
            {
                return "warning";
            }
            return "bad";
        }
        if (targetRatio <= 1.0)
        {
            return "good";
        }
        if (targetRatio <= 1.15)
        {
            return "warning";
        }
        return "bad";
    }

    private string GetTargetClasses()
    {
        return "neo-kpi-card-target status-" + GetTargetStatus();
    }

    /// <summary>
    /// Puts the lowercased Size name into a size class, then adds is-clickable, an icon-position
    /// class when IconKey is not blank, and Class. The default Medium with a handler gives
    /// "neo-kpi-card size-medium is-clickable".
    /// </summary>
    private string GetClasses()
    {
        List<string> classes = new List<string>
        {
            "neo-kpi-card",
            "size-" + Size.ToString().ToLowerInvariant()
        };
        if (HasClick)
        {
            classes.Add("is-clickable");
        }
        if (!string.IsNullOrWhiteSpace(IconKey))
        {
            classes.Add((IconPosition == IconPosition.Before) ? "has-icon-before" : "has-icon-after");
        }
        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }
        return string.Join(" ", classes);
    }

    /// <summary>
    /// Returning null makes Blazor omit the style attribute on the chip.
    /// </summary>
    private string GetIconChipStyle()
    {
        if (!string.IsNullOrWhiteSpace(IconBackground))
        {
            return "background: " + IconBackground + ";";
        }
        return null;
    }
}
