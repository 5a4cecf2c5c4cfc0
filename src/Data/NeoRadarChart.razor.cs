/*
 * Draws a radar chart as inline SVG. It has concentric grid rings, optional coloured ring levels
 * for the Ring subtype, one spoke per axis, a polygon per series with optional value dots, and
 * clickable axis labels. A legend and a visually hidden table of the values follow. Center,
 * GetRadius, AngleForAxis and PointAt turn an axis index and a fraction of the radius into
 * coordinates. Normalize maps each raw value into that fraction using the axis limits. With fewer
 * than three axes or no series, a placeholder message is rendered instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Componente de gráfica radar/spider en SVG puro.
/// Admite varios subtipos (<see cref="NeoRadarSubType"/>), entre ellos Basic, Filled y Ring.
/// Los ejes son fijos y se definen por el usuario mediante <see cref="Axes"/>.
/// </summary>
public class NeoRadarChart : ComponentBase
{
    /// <summary>
    /// Fractions of the radius at which the four background grid rings are drawn; 1 is the outer
    /// edge.
    /// </summary>
    private static readonly double[] GridLevels = [0.25, 0.5, 0.75, 1];

    /// <summary>
    /// Subtipo de la gráfica radar.
    /// Basic: solo líneas; Filled: rellena ejes + fondo; Ring: añade circunferencia con niveles de color.
    /// </summary>
    [Parameter]
    public NeoRadarSubType SubType { get; set; }

    /// <summary>
    /// Ejes del radar. Los ejes son fijos por gráfica y deben definirse por el usuario.
    /// </summary>
    [Parameter, EditorRequired]
    public List<NeoRadarAxis> Axes { get; set; } = [];

    /// <summary>
    /// Series de datos. Cada serie debe tener un valor por cada eje de <see cref="Axes"/>.
    /// </summary>
    [Parameter, EditorRequired]
    public List<NeoRadarSeries> Series { get; set; } = [];

    /// <summary>
    /// Niveles con color usados cuando <see cref="SubType"/> es <see cref="NeoRadarSubType.Ring"/>.
    /// </summary>
    [Parameter]
    public List<NeoRadarRingLevel>? RingLevels { get; set; }

    /// <summary>
    /// Ancho y alto en píxeles del SVG interno. Por defecto 400.
    /// </summary>
    [Parameter]
    public int Size { get; set; } = 400;

    /// <summary>
    /// Muestra la leyenda con las series y sus colores. Por defecto true.
    /// </summary>
    [Parameter]
    public bool ShowLegend { get; set; } = true;

    /// <summary>
    /// Muestra un punto en cada valor de las series. Por defecto true.
    /// </summary>
    [Parameter]
    public bool ShowValues { get; set; } = true;

    /// <summary>
    /// Callback invocado al hacer clic en el nombre de un eje. Emite la etiqueta del eje.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnAxisClick { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Atributos HTML adicionales que se aplican al contenedor.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // The property patterns also treat null Axes or Series as empty, so the chart body is only
        // built when there are at least 3 axes and 1 series.
        if (Axes is not { Count: > 2 } || Series is not { Count: > 0 })
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-radar-empty");
            builder.OpenComponent<NeoIcon>(6);
            builder.AddComponentParameter(7, "Name", "chart-multiple");
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n            ");
            builder.AddMarkupContent(9, "<span>Se requieren al menos 3 ejes y 1 serie para mostrar el radar.</span>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "neo-radar-body");

            builder.OpenElement(12, "svg");
            builder.AddAttribute(13, "class", "neo-radar-svg");
            // The viewBox matches width and height, so one SVG unit equals one pixel and every
            // coordinate below is in pixels.
            builder.AddAttribute(14, "viewBox", $"0 0 {Size} {Size}");
            builder.AddAttribute(15, "width", Size);
            builder.AddAttribute(16, "height", Size);
            builder.AddAttribute(17, "role", "img");
            builder.AddAttribute(18, "aria-label", GetAriaLabel());

            foreach (var level in GridLevels)
            {
                builder.OpenElement(19, "polygon");
                builder.AddAttribute(20, "points", GetGridPolygonPoints(level));
                builder.AddAttribute(21, "class", "neo-radar-grid-ring");
                builder.CloseElement();
            }

            // Ring level values are read as percentages of the radius: a level with Value 60 is
            // drawn at fraction 0.6.
            if (SubType == NeoRadarSubType.Ring && RingLevels is { Count: > 0 })
            {
                foreach (var ringLevel in RingLevels)
                {
                    builder.OpenElement(22, "polygon");
                    builder.AddAttribute(23, "points", GetGridPolygonPoints(ringLevel.Value / 100.0));
                    builder.AddAttribute(24, "class", "neo-radar-ring-level");
                    builder.AddAttribute(25, "stroke", ringLevel.Color);
                    builder.CloseElement();
                }
            }

            // Spokes run from the center to the full radius, one for each axis.
            var (centerX, centerY) = Center;
            for (var i = 0; i < Axes.Count; i++)
            {
                var (x, y) = PointAt(i, 1);
                builder.OpenElement(26, "line");
                builder.AddAttribute(27, "x1", Fmt(centerX));
                builder.AddAttribute(28, "y1", Fmt(centerY));
                builder.AddAttribute(29, "x2", Fmt(x));
                builder.AddAttribute(30, "y2", Fmt(y));
                builder.AddAttribute(31, "class", "neo-radar-spoke");
                builder.CloseElement();
            }

            foreach (var series in Series)
            {
                builder.OpenElement(32, "polygon");
                builder.AddAttribute(33, "points", GetSeriesPolygonPoints(series));
                builder.AddAttribute(34, "stroke", series.Color);
                // A filled series uses its own colour at 0.22 opacity. Otherwise fill is "none"
                // with zero opacity.
                builder.AddAttribute(35, "fill", ShouldFillSeries(series) ? series.Color : "none");
                builder.AddAttribute(36, "fill-opacity", ShouldFillSeries(series) ? "0.22" : "0");
                builder.AddAttribute(37, "class", "neo-radar-series-polygon");
                builder.CloseElement();

                if (ShowValues)
                {
                    // Dots are bounded by both the axis count and the value count, so missing
                    // values get no dot. The polygon, by contrast, substitutes MinValue for them.
                    for (var i = 0; i < Axes.Count && i < series.Values.Count; i++)
                    {
                        var (x, y) = PointAt(i, Normalize(Axes[i], series.Values[i]));
                        builder.OpenElement(38, "circle");
                        builder.AddAttribute(39, "cx", Fmt(x));
                        builder.AddAttribute(40, "cy", Fmt(y));
                        builder.AddAttribute(41, "r", "3");
                        builder.AddAttribute(42, "fill", series.Color);
                        builder.CloseElement();
                    }
                }
            }

            for (var i = 0; i < Axes.Count; i++)
            {
                var axis = Axes[i];
                // Labels sit at 1.16 times the radius, outside the outer ring. With Size 400 the
                // radius is 152, so labels land about 176 px from the center, inside the 200 px
                // half-width.
                var (x, y) = PointAt(i, 1.16);
                builder.OpenElement(43, "g");
                builder.OpenElement(44, "text");
                builder.AddAttribute(45, "x", Fmt(x));
                builder.AddAttribute(46, "y", Fmt(y));
                builder.AddAttribute(47, "text-anchor", GetLabelAnchor(i));
                builder.AddAttribute(48, "class", "neo-radar-axis-label");
                // The lambda captures the per-iteration local axis, so each label reports its own
                // text to OnAxisClick.
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAxisClick.InvokeAsync(axis.Label)));
                builder.AddContent(50, axis.Label);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            if (ShowLegend)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "neo-radar-legend");
                foreach (var series in Series)
                {
                    builder.OpenElement(53, "span");
                    builder.AddAttribute(54, "class", "neo-radar-legend-item");
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "neo-radar-legend-swatch");
                    builder.AddAttribute(57, "style", "background:" + series.Color);
                    builder.CloseElement();
                    builder.AddMarkupContent(58, "\n                            ");
                    builder.AddContent(59, series.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The hidden table gives screen readers the values as text. Each row holds one series,
            // and axes without a value get an empty cell.
            builder.OpenElement(60, "table");
            builder.AddAttribute(61, "class", "neo-visually-hidden");
            builder.AddMarkupContent(62, "<caption>Valores del radar por serie y eje</caption>\n                ");
            builder.OpenElement(63, "thead");
            builder.OpenElement(64, "tr");
            builder.AddMarkupContent(65, "<th>Serie</th>");
            foreach (var axis in Axes)
            {
                builder.OpenElement(66, "th");
                builder.AddContent(67, axis.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(68, "\n                ");
            builder.OpenElement(69, "tbody");
            foreach (var series in Series)
            {
                builder.OpenElement(70, "tr");
                builder.OpenElement(71, "td");
                builder.AddContent(72, series.Name);
                builder.CloseElement();
                for (var i = 0; i < Axes.Count; i++)
                {
                    builder.OpenElement(73, "td");
                    builder.AddContent(74, i < series.Values.Count ? Fmt(series.Values[i]) : "");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    //* ---------------------------------------------------------
    //*  Propiedades computadas
    //* ---------------------------------------------------------

    private bool IsCircularGrid =>
        SubType is NeoRadarSubType.Ring or NeoRadarSubType.Raw or NeoRadarSubType.Circular;

    /// <summary>
    /// A series with Fill set is always filled. Under Filled, Ring and Raw, every series is filled
    /// regardless of its own flag.
    /// </summary>
    private bool ShouldFillSeries(NeoRadarSeries series) =>
        series.Fill || SubType is NeoRadarSubType.Filled or NeoRadarSubType.Ring or NeoRadarSubType.Raw;

    /// <summary>
    /// Invariant culture keeps the decimal separator a period, which SVG attribute values require.
    /// At most two decimals are kept: 123.456 becomes "123.46" and 5.0 becomes "5".
    /// </summary>
    private static string Fmt(double value) =>
        value.ToString("0.##", CultureInfo.InvariantCulture);

    private (double X, double Y) Center => (Size / 2.0, Size / 2.0);

    /// <summary>
    /// A margin of at least 30 px, or 12% of Size, is left for the labels. Size 400 gives 200 − 48
    /// = 152; Size 200 gives 100 − 30 = 70.
    /// </summary>
    private double GetRadius() => (Size / 2.0) - Math.Max(30, Size * 0.12);

    /// <summary>
    /// Axis 0 points straight up (−90°, since SVG y grows downward), and the rest follow clockwise
    /// at equal spacing. Five axes sit at −90°, −18°, 54°, 126° and 198°.
    /// </summary>
    private double AngleForAxis(int index) =>
        -90 + index * (360.0 / Axes.Count);

    /// <summary>
    /// Devuelve las coordenadas (x, y) del punto en el eje indicado, a una fracción del radio.
    /// </summary>
    private (double X, double Y) PointAt(int axisIndex, double fraction)
    {
        // With Size 400, axis 0 at fraction 1 maps to (200, 200 − 152) = (200, 48).
        var (cx, cy) = Center;
        var r = GetRadius() * fraction;
        var angle = AngleForAxis(axisIndex) * Math.PI / 180.0;
        return (cx + r * Math.Cos(angle), cy + r * Math.Sin(angle));
    }

    /// <summary>
    /// Normaliza un valor al rango [0, 1] según los límites del eje.
    /// </summary>
    private double Normalize(NeoRadarAxis axis, double value)
    {
        // A zero range places the point at the center. Values are clamped to [0, 1] and then
        // flipped for inverted axes. For example, with Min 0 and Max 50, a value of 40 gives 0.8,
        // or 0.2 if inverted, and 70 is clamped to 1.
        var range = axis.MaxValue - axis.MinValue;
        if (range == 0)
        {
            return 0;
        }

        var normalized = Math.Clamp((value - axis.MinValue) / range, 0, 1);
        return axis.Inverted ? 1 - normalized : normalized;
    }

    private string GetGridPolygonPoints(double fraction)
    {
        // Circular grids ignore the axis angles and approximate a circle with 49 points every 7.5°
        // from 0° to 360°. The last point repeats the first, closing the outline.
        if (IsCircularGrid)
        {
            var (cx, cy) = Center;
            var radius = GetRadius() * fraction;
            var circlePoints = new List<(double X, double Y)>();
            for (var step = 0; step <= 48; step++)
            {
                var angle = step * 7.5 * Math.PI / 180.0;
                circlePoints.Add((cx + radius * Math.Cos(angle), cy + radius * Math.Sin(angle)));
            }
            return string.Join(" ", circlePoints.Select(p => $"{Fmt(p.X)},{Fmt(p.Y)}"));
        }

        // Polygonal grids put one vertex on each spoke at the given fraction.
        var points = Enumerable.Range(0, Axes.Count)
            .Select(i => PointAt(i, fraction));
        return string.Join(" ", points.Select(p => $"{Fmt(p.X)},{Fmt(p.Y)}"));
    }

    private string GetSeriesPolygonPoints(NeoRadarSeries series)
    {
        var points = new List<(double X, double Y)>();
        for (var i = 0; i < Axes.Count; i++)
        {
            // A missing value falls back to the axis MinValue, which normalizes to 0, or to 1 on
            // an inverted axis.
            var value = i < series.Values.Count ? series.Values[i] : Axes[i].MinValue;
            var normalized = Normalize(Axes[i], value);
            points.Add(PointAt(i, normalized));
        }
        return string.Join(" ", points.Select(p => $"{Fmt(p.X)},{Fmt(p.Y)}"));
    }

    private string GetLabelAnchor(int axisIndex)
    {
        var angle = AngleForAxis(axisIndex) * Math.PI / 180.0;
        var cos = Math.Cos(angle);
        // A label whose angle points nearly straight up or down (|cos| < 0.15) is centered. Labels
        // on the right side start at their point, and those on the left end at it. For example,
        // with four axes the anchors are middle, start, middle, end.
        if (Math.Abs(cos) < 0.15)
        {
            return "middle";
        }

        return cos > 0 ? "start" : "end";
    }

    private string GetAriaLabel()
    {
        return $"Radar con {Axes.Count} ejes y {Series.Count} series";
    }

    private string GetClasses()
    {
        var classes = new List<string> { "neo-radar-chart" };
        // A blank or whitespace Class is skipped, so no stray space is added to the class list.
        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }
        return string.Join(" ", classes);
    }
}
