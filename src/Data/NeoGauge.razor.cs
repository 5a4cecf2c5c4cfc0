/*
 * Renders a single value as a half-circle gauge built entirely from SVG elements, with no script.
 * Each render picks the zones (the caller's zones, or a default three-way split), draws each zone
 * as a stroked arc, then draws the needle, hub, min/max scale labels and an optional centre value.
 * All geometry comes from Size. ValueToTheta maps a value to an angle, and PointAt turns that
 * angle into coordinates, so the arcs and the needle share one mapping. Values outside
 * MinValue..MaxValue are clamped to the ends of the arc.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Pure SVG semicircular gauge (speedometer style) for a single metric with thresholds.
/// Semicircle (Left -&gt; Top -&gt; Right) with colored zones, a needle from the center,
/// and a scale with min/max labels.
/// </summary>
public class NeoGauge : ComponentBase
{
    /// <summary>
    /// Splits the range at 70% and 90%. For example, min 0 and max 100 gives the zones 0–70, 70–90
    /// and 90–100. The colours are CSS variables, so the theme decides how they look.
    /// </summary>
    private static readonly Func<double, double, List<NeoGaugeZone>> BuildDefaultZones =
        (min, max) => new List<NeoGaugeZone>
        {
            new() { From = min, To = min + (max - min) * 0.7, Color = "var(--neo-success)", Label = "Normal" },
            new() { From = min + (max - min) * 0.7, To = min + (max - min) * 0.9, Color = "var(--neo-warning)", Label = "Alerta" },
            new() { From = min + (max - min) * 0.9, To = max, Color = "var(--neo-error)", Label = "Crítico" },
        };

    /// <summary>Current metric value.</summary>
    [Parameter, EditorRequired] public double Value { get; set; }

    /// <summary>Lower bound of the gauge range.</summary>
    [Parameter, EditorRequired] public double MinValue { get; set; }

    /// <summary>Upper bound of the gauge range.</summary>
    [Parameter, EditorRequired] public double MaxValue { get; set; }

    /// <summary>Optional gauge title rendered above the arc.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Zone segments. When null or empty, a default normal/alert/critical split is applied.</summary>
    [Parameter] public List<NeoGaugeZone>? Zones { get; set; }

    /// <summary>Number format for the center value.</summary>
    [Parameter] public string Format { get; set; } = "N";

    /// <summary>SVG viewBox width (user units). Defaults to 200.</summary>
    [Parameter] public int Size { get; set; } = 200;

    /// <summary>Shows the center value number.</summary>
    [Parameter] public bool ShowValue { get; set; } = true;

    /// <summary>Additional CSS classes appended after the layout class.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Inline style applied to the outermost div.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Accessible name for the gauge.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>Any other HTML attributes forwarded to the outermost div.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// When Zones is null or empty, a new default list is built on every access. Each render reads
    /// it once, in the zone loop.
    /// </summary>
    private List<NeoGaugeZone> EffectiveZones => Zones is { Count: > 0 } ? Zones : BuildDefaultZones(MinValue, MaxValue);

    private static string Fmt(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// SVG paints in document order, so the zone arcs come first and the needle, hub and labels are
    /// drawn over them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "neo-gauge-title");
            builder.AddContent(6, Title);
            builder.CloseElement();
        }

        builder.OpenElement(7, "svg");
        builder.AddAttribute(8, "class", "neo-gauge-svg");
        // The height is half the width plus 42. This leaves room below the centre for the scale
        // labels (centre + 16) and the value text (centre + 32).
        builder.AddAttribute(9, "viewBox", "0 0 " + Size.ToString() + " " + GetSvgHeight().ToString());
        builder.AddAttribute(10, "width", Size);
        builder.AddAttribute(11, "height", GetSvgHeight());
        builder.AddAttribute(12, "role", "img");
        builder.AddAttribute(13, "aria-label", GetAriaLabel());

        // Each zone becomes one arc. A zone that lies wholly outside the range is clamped to an
        // end, so both of its points match and it draws as nothing.
        foreach (var zone in EffectiveZones)
        {
            builder.OpenElement(14, "path");
            builder.AddAttribute(15, "d", GetArcPath(zone.From, zone.To));
            builder.AddAttribute(16, "fill", "none");
            builder.AddAttribute(17, "stroke", zone.Color);
            builder.AddAttribute(18, "stroke-width", Fmt(GetStrokeWidth()));
            builder.AddAttribute(19, "stroke-linecap", "butt");
            builder.CloseElement();
        }

        builder.OpenElement(20, "line");
        builder.AddAttribute(21, "x1", Fmt(GetCenter().X));
        builder.AddAttribute(22, "y1", Fmt(GetCenter().Y));
        builder.AddAttribute(23, "x2", Fmt(GetNeedleTip().X));
        builder.AddAttribute(24, "y2", Fmt(GetNeedleTip().Y));
        builder.AddAttribute(25, "stroke", "var(--neo-text-primary)");
        builder.AddAttribute(26, "stroke-width", "2");
        builder.AddAttribute(27, "stroke-linecap", "round");
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n        ");

        builder.OpenElement(29, "circle");
        builder.AddAttribute(30, "cx", Fmt(GetCenter().X));
        builder.AddAttribute(31, "cy", Fmt(GetCenter().Y));
        builder.AddAttribute(32, "r", Fmt(GetHubRadius()));
        builder.AddAttribute(33, "fill", "var(--neo-text-primary)");
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n        ");

        builder.OpenElement(35, "text");
        builder.AddAttribute(36, "x", Fmt(GetMinLabelPoint().X));
        builder.AddAttribute(37, "y", Fmt(GetMinLabelPoint().Y));
        builder.AddAttribute(38, "class", "neo-gauge-scale-label");
        builder.AddAttribute(39, "text-anchor", "start");
        builder.AddContent(40, FormatValue(MinValue));
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n        ");

        builder.OpenElement(42, "text");
        builder.AddAttribute(43, "x", Fmt(GetMaxLabelPoint().X));
        builder.AddAttribute(44, "y", Fmt(GetMaxLabelPoint().Y));
        builder.AddAttribute(45, "class", "neo-gauge-scale-label");
        builder.AddAttribute(46, "text-anchor", "end");
        builder.AddContent(47, FormatValue(MaxValue));
        builder.CloseElement();

        if (ShowValue)
        {
            builder.OpenElement(48, "g");
            builder.OpenElement(49, "text");
            builder.AddAttribute(50, "x", Fmt(GetCenter().X));
            builder.AddAttribute(51, "y", Fmt(GetValueTextY()));
            builder.AddAttribute(52, "class", "neo-gauge-value-text");
            builder.AddAttribute(53, "text-anchor", "middle");
            builder.AddContent(54, FormatValue(Value));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// With Size 200, the height is 100 + 42 = 142.
    /// </summary>
    private double GetSvgHeight() => Size / 2d + 42d;

    /// <summary>
    /// The stroke is 12% of Size, but never thinner than 8. With Size 200 it is 24.
    /// </summary>
    private double GetStrokeWidth() => Math.Max(8d, Size * 0.12);

    /// <summary>
    /// Pulls the radius in by half the stroke plus 2, so the band stays inside the viewBox. With
    /// Size 200, the radius is 100 − 12 − 2 = 86.
    /// </summary>
    private double GetRadius() => Size / 2d - GetStrokeWidth() / 2d - 2d;

    private double GetHubRadius() => Math.Max(4d, Size * 0.035);

    private (double X, double Y) GetCenter() => (Size / 2d, Size / 2d);

    /// <summary>
    /// Maps MinValue to 180° (left) and MaxValue to 0° (right). For example, with range 0–100 and
    /// value 25, the ratio is 0.25 and the angle is 135°. A zero-width range puts every value at
    /// 180°.
    /// </summary>
    private double ValueToTheta(double value)
    {
        var range = MaxValue - MinValue;
        var ratio = range != 0 ? Math.Clamp((value - MinValue) / range, 0d, 1d) : 0d;
        return 180d - ratio * 180d;
    }

    /// <summary>
    /// The sine is subtracted because SVG's y axis points down, so angles between 0° and 180° land
    /// above the centre.
    /// </summary>
    private (double X, double Y) PointAt(double thetaDeg, double radius)
    {
        var t = thetaDeg * Math.PI / 180d;
        var (cx, cy) = GetCenter();
        return (cx + radius * Math.Cos(t), cy - radius * Math.Sin(t));
    }

    /// <summary>
    /// When from ≤ to, t1 ≥ t2. Sweep flag 1 then runs clockwise on screen, from left over the top
    /// to the right. Clamped angles are never more than 180° apart, so the large-arc flag comes out
    /// 0.
    /// </summary>
    private string GetArcPath(double fromValue, double toValue)
    {
        var t1 = ValueToTheta(fromValue);
        var t2 = ValueToTheta(toValue);
        var r = GetRadius();
        var p1 = PointAt(t1, r);
        var p2 = PointAt(t2, r);

        var largeArc = Math.Abs(t1 - t2) > 180d ? 1 : 0;

        return $"M{Fmt(p1.X)},{Fmt(p1.Y)} A{Fmt(r)},{Fmt(r)} 0 {largeArc},1 {Fmt(p2.X)},{Fmt(p2.Y)}";
    }

    private (double X, double Y) GetNeedleTip()
    {
        // The needle reaches 82% of the radius, so its tip stays inside the band. With Size 200 it
        // is 86 × 0.82 = 70.52 long.
        return PointAt(ValueToTheta(Value), GetRadius() * 0.82);
    }

    /// <summary>
    /// Sets the label at the outer edge of the band's left end, and text-anchor start makes the
    /// text run inward from there. With Size 200, x = 100 − 86 − 12 = 2.
    /// </summary>
    private (double X, double Y) GetMinLabelPoint()
    {
        var (cx, cy) = GetCenter();
        return (cx - GetRadius() - GetStrokeWidth() / 2d, cy + 16d);
    }

    private (double X, double Y) GetMaxLabelPoint()
    {
        var (cx, cy) = GetCenter();
        return (cx + GetRadius() + GetStrokeWidth() / 2d, cy + 16d);
    }

    private double GetValueTextY() => GetCenter().Y + 32d;

    /// <summary>
    /// The format letter is case-insensitive, and null counts as "N". "P" adds a percent sign
    /// without scaling: 75 gives "75.0%". "C" gives "S/ 1,234" for 1234.4. Any other value,
    /// including the default "N", uses "0.#": 7.26 gives "7.3".
    /// </summary>
    private string FormatValue(double value) =>
        (Format ?? "N").ToUpperInvariant() switch
        {
            "P" => $"{value.ToString("0.0", CultureInfo.InvariantCulture)}%",
            "C" => $"S/ {value.ToString("N0", CultureInfo.InvariantCulture)}",
            _ => value.ToString("0.#", CultureInfo.InvariantCulture),
        };

    /// <summary>
    /// A blank Title falls back to "Medidor". The label joins the formatted value and the range, as
    /// in "Medidor: 50 (rango 0 a 100)".
    /// </summary>
    private string GetAriaLabel() => $"{(string.IsNullOrWhiteSpace(Title) ? "Medidor" : Title)}: {FormatValue(Value)} (rango {FormatValue(MinValue)} a {FormatValue(MaxValue)})";

    /// <summary>
    /// A blank Class is skipped, so the attribute never ends with a trailing space.
    /// </summary>
    private string GetClasses()
    {
        var parts = new List<string> { "neo-gauge" };
        if (!string.IsNullOrWhiteSpace(Class))
        {
            parts.Add(Class);
        }

        return string.Join(" ", parts);
    }
}
