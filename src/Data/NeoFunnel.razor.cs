using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Pure SVG funnel chart from ordered stages (first = top, widest). Geometry is computed from
/// stage values: width/area encodes value. Supports vertical (default) and horizontal
/// orientation. Optional conversion-percentage labels between stages; an SR-only
/// table mirrors all stages and conversions.
/// </summary>
public class NeoFunnel : ComponentBase
{
    /// <summary>
    /// This gap, in user units, is cut from the end of every band's main-axis slot. It leaves
    /// visible space between bands and room for the conversion label.
    /// </summary>
    private const double Gap = 6d;

    private static readonly string[] CategoricalPalette =
    {
        "#0078D4", "#107C10", "#D83B01", "#5C2D91",
        "#008272", "#B4009E", "#D13438", "#498205",
    };

    /// <summary>Ordered funnel stages: first = top (widest), last = bottom (narrowest).</summary>
    [Parameter, EditorRequired] public List<NeoFunnelStage> Stages { get; set; } = new();

    /// <summary>Shows conversion percentages between bands.</summary>
    [Parameter] public bool ShowPercentages { get; set; } = true;

    /// <summary>Funnel orientation. Defaults to <see cref="NeoFunnelOrientation.Vertical"/>.</summary>
    [Parameter] public NeoFunnelOrientation Orientation { get; set; }

    /// <summary>Color scheme for stage bands. Defaults to <see cref="NeoFunnelColorScheme.Sequential"/>.</summary>
    [Parameter] public NeoFunnelColorScheme ColorScheme { get; set; }

    /// <summary>SVG viewBox width (user units). Defaults to 360.</summary>
    [Parameter] public int Width { get; set; } = 360;

    /// <summary>SVG viewBox height (user units). Defaults to 320.</summary>
    [Parameter] public int Height { get; set; } = 320;

    /// <summary>Additional CSS classes appended after the layout class.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Inline style applied to the outermost div.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Accessible name for the chart.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>Any other HTML attributes forwarded to the outermost div.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private bool IsVertical => Orientation == NeoFunnelOrientation.Vertical;

    // Main axis grows from start→end (height for vertical, width for horizontal).
    // Cross axis is the filled dimension, scaled by value/max.
    private double MainSize => IsVertical ? Height : Width;
    private double CrossSize => IsVertical ? Width : Height;

    /// <summary>
    /// If every value is zero or negative, CrossPxFor returns 0 and every band collapses to a line.
    /// </summary>
    private double MaxValue =>
        Stages.Count > 0 ? Stages.Max(s => s.Value) : 0;

    /// <summary>
    /// Each stage gets an equal share of the main axis. Example: vertical, Height 320 and 4 stages
    /// give 80 per slot, or 74 drawn after the gap.
    /// </summary>
    private double SegMain => Stages.Count > 0 ? MainSize / Stages.Count : 0;

    // Cap the widest band at 85% of the cross dimension for margin.
    // MaxCrossPx = CrossSize * 0.85 — the top/widest band fill extent.
    private double MaxCrossPx => CrossSize * 0.85;

    // Extent of a stage's band in the cross dimension.
    // 0 means degenerate band — callers guard to avoid /0.
    private double CrossPxFor(double value) =>
        MaxValue > 0 ? value / MaxValue * MaxCrossPx : 0;

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator, so coordinates still parse as SVG
    /// under comma-decimal cultures. "0.##" trims trailing zeros.
    /// </summary>
    private static string Fmt(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // This also covers a null Stages list, which would otherwise fail on Count below.
        if (Stages is not { Count: > 0 })
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-funnel-empty");
            builder.OpenComponent<NeoIcon>(6);
            builder.AddComponentParameter(7, "Name", "filter");
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n            ");
            builder.AddMarkupContent(9, "<span>Sin etapas para mostrar.</span>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(10, "svg");
            builder.AddAttribute(11, "class", "neo-funnel-svg");
            builder.AddAttribute(12, "viewBox", "0 0 " + Width.ToString() + " " + Height.ToString());
            builder.AddAttribute(13, "width", Width);
            builder.AddAttribute(14, "height", Height);
            builder.AddAttribute(15, "role", "img");
            builder.AddAttribute(16, "aria-label", GetAriaLabel());

            for (var index = 0; index < Stages.Count; index++)
            {
                var stage = Stages[index];
                var labelPoint = GetLabelPoint(index);

                // Each band is emitted before its text, so the labels paint on top of the fill.
                builder.OpenElement(17, "polygon");
                builder.AddAttribute(18, "points", GetSegmentPoints(index));
                builder.AddAttribute(19, "fill", GetStageColor(stage, index));
                builder.AddAttribute(20, "class", "neo-funnel-segment");
                builder.CloseElement();
                builder.AddMarkupContent(21, "\n                ");

                builder.OpenElement(22, "g");
                builder.OpenElement(23, "text");
                builder.AddAttribute(24, "x", Fmt(labelPoint.X));
                builder.AddAttribute(25, "y", Fmt(labelPoint.Y - 6d));
                builder.AddAttribute(26, "text-anchor", "middle");
                builder.AddAttribute(27, "class", "neo-funnel-label");
                builder.AddContent(28, stage.Label);
                builder.CloseElement();
                builder.AddMarkupContent(29, "\n                    ");
                builder.OpenElement(30, "text");
                builder.AddAttribute(31, "x", Fmt(labelPoint.X));
                builder.AddAttribute(32, "y", Fmt(labelPoint.Y + 10d));
                builder.AddAttribute(33, "text-anchor", "middle");
                builder.AddAttribute(34, "class", "neo-funnel-value");
                builder.AddContent(35, stage.Value.ToString("N0", CultureInfo.InvariantCulture));
                builder.CloseElement();
                builder.CloseElement();

                // The last stage has no following stage, so no conversion label is drawn after it.
                if (ShowPercentages && index < Stages.Count - 1)
                {
                    var conversionPoint = GetConversionPoint(index);
                    builder.OpenElement(36, "g");
                    builder.OpenElement(37, "text");
                    builder.AddAttribute(38, "x", Fmt(conversionPoint.X));
                    builder.AddAttribute(39, "y", Fmt(conversionPoint.Y));
                    builder.AddAttribute(40, "text-anchor", "middle");
                    builder.AddAttribute(41, "class", "neo-funnel-conversion");
                    builder.AddContent(42, GetConversionText(index));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            builder.OpenElement(43, "table");
            builder.AddAttribute(44, "class", "neo-visually-hidden");
            builder.AddMarkupContent(45, "<caption>Etapas del embudo</caption>\n            ");
            builder.AddMarkupContent(46, "<thead><tr><th>Etapa</th>\n                    <th>Valor</th>\n                    <th>Conversión desde etapa anterior</th></tr></thead>\n            ");
            builder.OpenElement(47, "tbody");
            for (var index = 0; index < Stages.Count; index++)
            {
                builder.OpenElement(48, "tr");
                builder.OpenElement(49, "td");
                builder.AddContent(50, Stages[index].Label);
                builder.CloseElement();
                builder.AddMarkupContent(51, "\n                        ");
                builder.OpenElement(52, "td");
                builder.AddContent(53, Stages[index].Value.ToString("N0", CultureInfo.InvariantCulture));
                builder.CloseElement();
                builder.AddMarkupContent(54, "\n                        ");
                builder.OpenElement(55, "td");
                // Row i shows the conversion from stage i-1 into stage i. The first row has no
                // previous stage.
                builder.AddContent(56, index == 0 ? "—" : GetConversionText(index - 1));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private (double Width, double NextWidth, double MainStart, double MainEnd) GetSegmentMetrics(int index)
    {
        var value = Stages[index].Value;
        // The last stage reuses its own value for the bottom edge, so it draws as a rectangle
        // rather than tapering.
        var nextValue = index < Stages.Count - 1 ? Stages[index + 1].Value : Stages[index].Value;

        // Cross-axis extents: current and next stage widths (in cross axis).
        var crossWidth = CrossPxFor(value);
        var nextCrossWidth = CrossPxFor(nextValue);

        // Main-axis slot boundaries: slot = [start, end), minus the gap.
        var mainStart = index * SegMain;
        // If SegMain is smaller than Gap (very many stages or a tiny size), mainEnd falls before
        // mainStart and the band draws inverted.
        var mainEnd = mainStart + SegMain - Gap; // Gap between bands along main axis.

        return (crossWidth, nextCrossWidth, mainStart, mainEnd);
    }

    private string GetSegmentPoints(int index)
    {
        var (w, next, a, b) = GetSegmentMetrics(index);
        var crossCenter = CrossSize / 2d;

        // Trapezoid: top edge at (a, w) uses width w; bottom edge at (b, next) uses width next.
        // Vertical: x = cross, y = main. Horizontal: x = main, y = cross.
        var p1 = IsVertical
            ? new { X = crossCenter - w / 2d, Y = a }             // top-left
            : new { X = a, Y = crossCenter - w / 2d };            // top-left
        var p2 = IsVertical
            ? new { X = crossCenter + w / 2d, Y = a }             // top-right
            : new { X = a, Y = crossCenter + w / 2d };            // top-right
        var p3 = IsVertical
            ? new { X = crossCenter + next / 2d, Y = b }          // bottom-right
            : new { X = b, Y = crossCenter + next / 2d };         // bottom-right
        var p4 = IsVertical
            ? new { X = crossCenter - next / 2d, Y = b }          // bottom-left
            : new { X = b, Y = crossCenter - next / 2d };         // bottom-left

        // Points run top-left, top-right, bottom-right, bottom-left, so the polygon outline never
        // crosses itself.
        return string.Join(" ", new[] { p1, p2, p3, p4 }.Select(p => $"{Fmt(p.X)},{Fmt(p.Y)}"));
    }

    private (double X, double Y) GetLabelPoint(int index)
    {
        var (_, _, a, b) = GetSegmentMetrics(index);
        var mainCenter = (a + b) / 2d;
        var crossCenter = CrossSize / 2d;
        return IsVertical ? (crossCenter, mainCenter) : (mainCenter, crossCenter);
    }

    private (double X, double Y) GetConversionPoint(int index)
    {
        var (_, _, _, b) = GetSegmentMetrics(index);
        // Between bands: past the end of this band.
        var mainPos = b + 3;
        var crossCenter = CrossSize / 2d;
        return IsVertical ? (crossCenter, mainPos) : (mainPos, crossCenter);
    }

    private string GetConversionText(int index)
    {
        var current = Stages[index].Value;
        var next = Stages[index + 1].Value;
        // A zero current value yields 0% instead of dividing by zero. The ratio can exceed 100
        // when a later stage is larger. Example: 1000 then 250 gives "↓ 25%".
        var ratio = current != 0 ? next / current * 100d : 0;
        // Direction: ↓ for vertical (drop downward), → for horizontal (drop forward).
        return $"{(IsVertical ? "↓" : "→")} {ratio.ToString("0", CultureInfo.InvariantCulture)}%";
    }

    private string GetStageColor(NeoFunnelStage stage, int index)
    {
        // A stage's own Color always wins over the scheme.
        if (!string.IsNullOrWhiteSpace(stage.Color))
        {
            return stage.Color!;
        }

        if (ColorScheme == NeoFunnelColorScheme.Categorical)
        {
            // Categorical colours repeat once there are more than eight stages.
            return CategoricalPalette[index % CategoricalPalette.Length];
        }

        return GetSequentialColor(index);
    }

    private string GetSequentialColor(int index)
    {
        // Interpolate from #DEECF9 (222,236,249) to #004578 (0,69,120) across stage index.
        var ratio = Stages.Count > 1 ? (double)index / (Stages.Count - 1) : 0;
        var r = (int)Math.Round(222 + (0 - 222) * ratio);
        var g = (int)Math.Round(236 + (69 - 236) * ratio);
        var b = (int)Math.Round(249 + (120 - 249) * ratio);
        return $"#{r:X2}{g:X2}{b:X2}";
    }

    private string GetAriaLabel() => $"Embudo con {Stages.Count} etapas";

    private string GetClasses()
    {
        // The orientation class is the enum name in lowercase, for example
        // "orientation-horizontal".
        var parts = new List<string> { "neo-funnel", $"orientation-{Orientation.ToString().ToLowerInvariant()}" };
        if (!string.IsNullOrWhiteSpace(Class))
        {
            parts.Add(Class);
        }

        return string.Join(" ", parts);
    }
}
