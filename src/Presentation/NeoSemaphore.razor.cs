/*
 * Renders a list of indicators as traffic-light items, each classed good, warning or bad by
 * comparing its actual value with its target. Normal indicators aim at or above the target;
 * inverted ones aim at or below it. Unless Compact is set, each item also shows its label, an
 * optional trend arrow against the previous value, and the formatted value and target. Compact
 * mode keeps only the coloured dot, with the label as a tooltip.
 */
namespace SolleVo.UiKit.Blazor.Components.Presentation;

using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

public class NeoSemaphore : ComponentBase
{
    private enum SemaphoreStatus
    {
        Good,
        Warning,
        Bad
    }

    [Parameter, EditorRequired] public List<NeoSemaphoreIndicator> Indicators { get; set; } = new();
    [Parameter] public bool ShowTrend { get; set; }
    [Parameter] public bool Compact { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // The property pattern is false for null as well as for an empty list, so both show the
        // empty notice.
        if (Indicators is not { Count: > 0 })
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-semaphore-empty");
            builder.OpenComponent<NeoIcon>(6);
            builder.AddComponentParameter(7, "Name", "info");
            builder.CloseComponent();
            builder.AddMarkupContent(8, " ");
            builder.AddMarkupContent(9, "<span>Sin indicadores configurados.</span>");
            builder.CloseElement();
        }
        else
        {
            foreach (var indicator in Indicators)
            {
                var status = GetStatus(indicator);
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", GetItemClasses(status));
                builder.AddAttribute(12, "title", indicator.Label);
                builder.AddMarkupContent(13, "<span class=\"neo-semaphore-dot\"></span>");

                if (!Compact)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "neo-semaphore-body");
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "neo-semaphore-row");
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "neo-semaphore-label");
                    builder.AddContent(20, indicator.Label);
                    builder.CloseElement();

                    // The trend needs both the ShowTrend switch and a previous value; without
                    // either, no trend element is rendered.
                    if (ShowTrend && indicator.PreviousValue.HasValue)
                    {
                        builder.OpenElement(21, "span");
                        builder.AddAttribute(22, "class", GetTrendClasses(indicator));
                        builder.AddContent(23, GetTrendSymbol(indicator));
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(24, " ");
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "class", "neo-semaphore-value");
                    builder.AddContent(27, FormatValue(indicator.ActualValue, indicator.Format));
                    builder.AddMarkupContent(28, " ");
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "neo-semaphore-target");
                    builder.AddContent(31, "(meta ");
                    builder.AddContent(32, GetComparator(indicator));
                    builder.AddContent(33, FormatValue(indicator.TargetValue, indicator.Format));
                    builder.AddContent(34, ")");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses a 15% tolerance band around the target. With target 100, a normal indicator is good at
    /// 100 or more, warning from 85, and bad below 85. An inverted one is good at 100 or less,
    /// warning up to 115, and bad above 115.
    /// </summary>
    private static SemaphoreStatus GetStatus(NeoSemaphoreIndicator indicator)
    {
        var actual = indicator.ActualValue;
        var target = indicator.TargetValue;

        if (indicator.IsInverted)
        {
            if (actual <= target) return SemaphoreStatus.Good;
            if (actual <= target * 1.15) return SemaphoreStatus.Warning;
            return SemaphoreStatus.Bad;
        }
        else
        {
            if (actual >= target) return SemaphoreStatus.Good;
            if (actual >= target * 0.85) return SemaphoreStatus.Warning;
            return SemaphoreStatus.Bad;
        }
    }

    /// <summary>
    /// The comparator only labels the target text and follows IsInverted; the status itself is
    /// decided in GetStatus.
    /// </summary>
    private static string GetComparator(NeoSemaphoreIndicator indicator)
    {
        return indicator.IsInverted ? "<" : ">";
    }

    /// <summary>
    /// Format codes are case-insensitive and default to "N", and all output uses the invariant
    /// culture. "P" appends a percent sign without scaling, so 12.34 shows as 12.3%. "C" prefixes
    /// "S/ " with no decimals, and any other code gives two decimals with grouping, e.g. 1234.5 as
    /// 1,234.50.
    /// </summary>
    private static string FormatValue(double value, string? format)
    {
        return (format ?? "N").ToUpperInvariant() switch
        {
            "P" => value.ToString("0.0", CultureInfo.InvariantCulture) + "%",
            "C" => "S/ " + value.ToString("N0", CultureInfo.InvariantCulture),
            _ => value.ToString("N2", CultureInfo.InvariantCulture)
        };
    }

    private static string GetTrendSymbol(NeoSemaphoreIndicator indicator)
    {
        if (indicator.PreviousValue == null) return "";
        
        // The comparison is against a nullable value and would be false for null; equal values
        // fall through to the dash.
        if (indicator.ActualValue > indicator.PreviousValue)
            return "▲";
        
        if (indicator.ActualValue < indicator.PreviousValue)
            return "▼";
        
        return "—";
    }

    /// <summary>
    /// The arrow's colour class depends on direction and goal. A rise is good for normal indicators
    /// and bad for inverted ones, while equal values are stable. Example: inverted, previous 10,
    /// actual 12 gives trend-bad.
    /// </summary>
    private static string GetTrendClasses(NeoSemaphoreIndicator indicator)
    {
        var classes = new List<string> { "neo-semaphore-trend" };

        if (indicator.PreviousValue == null || indicator.ActualValue == indicator.PreviousValue)
        {
            classes.Add("trend-stable");
            return string.Join(" ", classes);
        }

        var isUp = indicator.ActualValue > indicator.PreviousValue;
        var isGood = indicator.IsInverted ? !isUp : isUp;

        classes.Add(isGood ? "trend-good" : "trend-bad");
        return string.Join(" ", classes);
    }

    private string GetItemClasses(SemaphoreStatus status)
    {
        var classes = new List<string> { "neo-semaphore-item", $"status-{status.ToString().ToLowerInvariant()}" };
        if (Compact) classes.Add("is-compact");
        return string.Join(" ", classes);
    }

    private string GetClasses()
    {
        var classes = new List<string> { "neo-semaphore" };
        if (Compact) classes.Add("is-compact");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }
}
