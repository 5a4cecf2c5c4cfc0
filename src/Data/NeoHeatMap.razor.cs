/*
 * Renders a heat-map panel: a header with the metric name, a map-type label and a gradient legend
 * running from the lower to the upper bound, followed by one button tile per region, sorted from
 * highest to lowest value. OnParametersSet fixes the two bounds before each render, either from
 * MinValue/MaxValue or from the data. BuildRenderTree reads those cached bounds for the legend
 * text and for each tile's color. A tile's color comes from GetColorForValue, which places the
 * value between the bounds and blends the RGB channels of the two nearest stops in the effective
 * color scale. Clicking a tile passes that region to OnRegionClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Mapa de calor que colorea regiones según un valor numérico.
/// Muestra las regiones como mosaicos ordenados de mayor a menor valor.
/// </summary>
public class NeoHeatMap : ComponentBase
{
    /// <summary>
    /// Tipo de mapa que se renderiza.
    /// </summary>
    [Parameter]
    public NeoHeatMapType MapType { get; set; } = NeoHeatMapType.PeruDepartamental;

    /// <summary>
    /// Datos a mostrar en el mapa de calor.
    /// </summary>
    [Parameter, EditorRequired]
    public List<NeoHeatMapRegion> Data { get; set; } = new();

    /// <summary>
    /// Métrica principal representada en el mapa (ej. "casos", "temperaturas").
    /// </summary>
    [Parameter, EditorRequired]
    public string Metric { get; set; } = "";

    /// <summary>
    /// Escala de colores de la métrica (de mínimo a máximo).
    /// </summary>
    [Parameter]
    public List<string>? ColorScale { get; set; }

    /// <summary>
    /// Valor mínimo de la escala. Si es null, se calcula del dataset.
    /// </summary>
    [Parameter]
    public double? MinValue { get; set; }

    /// <summary>
    /// Valor máximo de la escala. Si es null, se calcula del dataset.
    /// </summary>
    [Parameter]
    public double? MaxValue { get; set; }

    /// <summary>
    /// Evento que se dispara al hacer clic en una región.
    /// </summary>
    [Parameter]
    public EventCallback<NeoHeatMapRegion> OnRegionClick { get; set; }

    /// <summary>
    /// Clases CSS adicionales.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Estilos inline adicionales.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Descripción accesible del mapa para lectores de pantalla.
    /// </summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Atributos adicionales no capturados.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Fallback stops, spaced evenly from the lower bound to the upper bound; every entry must be a
    /// hex color that ParseHexColor can read.
    /// </summary>
    private static readonly List<string> DefaultColorScale =
        new() { "#107C10", "#D97706", "#D13438" };

    /// <summary>
    /// A null or empty ColorScale falls back to the defaults. A non-empty list is used as given, so
    /// a list with one entry paints every tile that single color.
    /// </summary>
    private List<string> EffectiveColorScale => ColorScale is { Count: > 0 } ? ColorScale : DefaultColorScale;

    /// <summary>
    /// Bounds are recomputed in OnParametersSet, which Blazor runs before every render caused by
    /// new parameters, so rendering never scans Data for min or max.
    /// </summary>
    private double _cachedMin;
    private double _cachedMax;

    private double EffectiveMin => _cachedMin;
    private double EffectiveMax => _cachedMax;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AdditionalAttributes are added after class and style. A caller-supplied class or style
        // attribute therefore replaces the computed one, because the later attribute of the same
        // name wins.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-heatmap-header");

        builder.OpenElement(6, "div");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "neo-heatmap-metric");
        builder.AddContent(9, Metric);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n            ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "neo-heatmap-maptype");
        builder.AddContent(13, GetMapTypeLabel());
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(14, "\n        ");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "neo-heatmap-legend");
        builder.OpenElement(17, "span");
        // The legend ends show the cached bounds, so with empty data and no explicit bounds both
        // read "0.0".
        builder.AddContent(18, FormatValue(EffectiveMin));
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n            ");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "neo-heatmap-legend-bar");
        builder.AddAttribute(22, "style", GetLegendGradientStyle());
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n            ");
        builder.OpenElement(24, "span");
        builder.AddContent(25, FormatValue(EffectiveMax));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // A null or empty Data list shows the empty state in place of the grid. The header and
        // legend above it are still rendered.
        if (Data is not { Count: > 0 })
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "neo-heatmap-empty");
            builder.OpenComponent<NeoIcon>(28);
            builder.AddComponentParameter(29, "Name", "grid");
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\n            ");
            builder.AddMarkupContent(31, "<span>Sin datos de regiones para mostrar.</span>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "neo-heatmap-grid");
            // OrderByDescending sorts a lazily built sequence and leaves Data itself unchanged;
            // regions with equal values keep their input order because the sort is stable. Tiles
            // carry no key, so Blazor matches them to the previous render by position.
            foreach (var region in Data.OrderByDescending(r => r.Value))
            {
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "type", "button");
                builder.AddAttribute(36, "class", "neo-heatmap-tile");
                builder.AddAttribute(37, "style", GetTileStyle(region.Value));
                // A non-null Tooltip is used as is; otherwise the title is built from name and
                // formatted value, e.g. "Lima: 12.5".
                builder.AddAttribute(38, "title", region.Tooltip ?? region.Name + ": " + FormatValue(region.Value));
                // The lambda captures this iteration's region, so each tile reports its own
                // region. If no handler was bound, invoking the unset callback does nothing.
                builder.AddAttribute(39, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRegionClick.InvokeAsync(region)));

                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "neo-heatmap-tile-name");
                builder.AddContent(42, region.Name);
                builder.CloseElement();
                builder.AddMarkupContent(43, "\n                    ");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "neo-heatmap-tile-value");
                builder.AddContent(46, FormatValue(region.Value));
                builder.CloseElement();
                builder.AddMarkupContent(47, "\n                    ");
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "neo-heatmap-tile-code");
                builder.AddContent(50, region.Code);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // An explicit bound always wins over the data. Example: values 3, 8 and 5 with no MinValue
        // or MaxValue give bounds 3 and 8; MinValue 0 with the same data gives 0 and 8. Empty data
        // with no explicit bounds gives 0 and 0.
        _cachedMin = MinValue ?? (Data is { Count: > 0 } ? Data.Min(r => r.Value) : 0);
        _cachedMax = MaxValue ?? (Data is { Count: > 0 } ? Data.Max(r => r.Value) : 0);
    }

    /// <summary>
    /// Only this label depends on MapType; tiles are laid out the same way for every map type.
    /// </summary>
    private string GetMapTypeLabel() => MapType switch
    {
        NeoHeatMapType.PeruProvincial => "Perú provincial",
        NeoHeatMapType.Mundo => "Mundo",
        _ => "Perú departamental"
    };

    /// <summary>
    /// Invariant culture with one decimal always prints a dot separator, e.g. 12.345 becomes "12.3"
    /// whatever the user's locale.
    /// </summary>
    private static string FormatValue(double value) => value.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The color is emitted as a CSS custom property, not as a background, so the stylesheet
    /// decides which property of the tile uses it.
    /// </summary>
    private string GetTileStyle(double value)
        => $"--neo-heatmap-tile-color:{GetColorForValue(value)}";

    /// <summary>
    /// Stops are joined in order with no positions, so CSS spaces them evenly, which matches the
    /// even spacing GetColorForValue assumes.
    /// </summary>
    private string GetLegendGradientStyle()
    {
        var gradient = string.Join(",", EffectiveColorScale);
        return $"background:linear-gradient(90deg,{gradient})";
    }

    private string GetColorForValue(double value)
    {
        var scale = EffectiveColorScale;
        // A single stop is returned without parsing, so it may be any CSS color, not only hex.
        if (scale.Count == 1) return scale[0];

        var min = EffectiveMin;
        var max = EffectiveMax;
        // The value is normalized to 0–1 and clamped, so values outside the bounds take the end
        // colors. When max is not above min (for example, all regions share one value), t is 0 and
        // every tile gets the first stop.
        var t = max > min ? Math.Clamp((value - min) / (max - min), 0.0, 1.0) : 0.0;
        // Example: three stops, bounds 0 and 10, value 7.5 gives t 0.75, scaled 1.5, lower 1, frac
        // 0.5, so the result is halfway between stop 1 and stop 2.
        var scaled = t * (scale.Count - 1);
        var lower = (int)Math.Floor(scaled);
        // When t is 1, scaled equals the last index and there is no upper neighbour to blend with,
        // so the last stop is returned directly.
        if (lower >= scale.Count - 1) return scale[^1];

        var frac = scaled - lower;
        var (r1, g1, b1) = ParseHexColor(scale[lower]);
        var (r2, g2, b2) = ParseHexColor(scale[lower + 1]);

        // Each channel is interpolated and rounded separately, then written as an uppercase
        // six-digit hex color.
        var r = (int)Math.Round(r1 + (r2 - r1) * frac);
        var g = (int)Math.Round(g1 + (g2 - g1) * frac);
        var b = (int)Math.Round(b1 + (b2 - b1) * frac);
        return $"#{r:X2}{g:X2}{b:X2}";
    }

    /// <summary>
    /// The '#' is optional. A three-digit shorthand is expanded by doubling each digit ("abc"
    /// becomes "aabbcc"). Anything shorter than six digits after that yields (0, 0, 0), and
    /// characters after the sixth are ignored. Non-hex characters make Convert.ToInt32 throw a
    /// FormatException.
    /// </summary>
    private static (int r, int g, int b) ParseHexColor(string hex)
    {
        hex = hex.TrimStart('#');
        if (hex.Length == 3)
            hex = string.Concat(hex.Select(c => new string(c, 2)));

        if (hex.Length < 6) return (0, 0, 0);

        var r = Convert.ToInt32(hex.Substring(0, 2), 16);
        var g = Convert.ToInt32(hex.Substring(2, 2), 16);
        var b = Convert.ToInt32(hex.Substring(4, 2), 16);
        return (r, g, b);
    }

    /// <summary>
    /// Always includes the base "neo-heatmap" class, and appends Class only when it is not blank.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-heatmap" };
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }
}
