/*
 * Draws a bar chart in plain HTML and CSS: an optional title, then either a status message when
 * there are no points, or one bar per point followed by a visually hidden table that repeats the
 * labels and values for assistive technology. Each bar's fill height is its absolute value as a
 * percentage of the largest absolute value among the points. Negative values are flagged with a
 * CSS class instead of being drawn downward. Bar text, tooltips, table cells and the generated
 * aria-label all go through FormatValue, so one ValueFormatter changes every place a value is
 * shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Gráfico compacto en CSS/HTML para métricas resumidas.
/// Evita una dependencia JS tipo Chart.js para vistas administrativas ligeras.
/// </summary>
public class NeoMetricChart : ComponentBase
{
    /// <summary>
    /// Datos numéricos a mostrar.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoMetricPoint>? Points { get; set; }

    /// <summary>
    /// Título visual y semántico del gráfico.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Descripción accesible. Si no se define, se genera desde Title y Points.
    /// </summary>
    [Parameter]
    public string? AriaLabel { get; set; }

    /// <summary>
    /// Unidad mostrada cuando no existe ValueFormatter.
    /// </summary>
    [Parameter]
    public string? Unit { get; set; }

    /// <summary>
    /// Formatea cada valor y permite mostrar monedas, porcentajes o divisas.
    /// </summary>
    [Parameter]
    public Func<double, string>? ValueFormatter { get; set; }

    /// <summary>
    /// Muestra los valores sobre las barras.
    /// </summary>
    [Parameter]
    public bool ShowValues { get; set; } = true;

    /// <summary>
    /// Texto mostrado cuando no hay datos.
    /// </summary>
    [Parameter]
    public string EmptyText { get; set; } = "No hay métricas disponibles.";

    /// <summary>
    /// Clases CSS adicionales aplicadas al contenedor raíz.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// A null Points is treated as an empty list, so every other member can enumerate without null
    /// checks.
    /// </summary>
    private IReadOnlyList<NeoMetricPoint> SafePoints => Points ?? Array.Empty<NeoMetricPoint>();

    /// <summary>
    /// A non-blank AriaLabel is used verbatim. Otherwise a summary is built, e.g. Title "Ventas",
    /// Unit "%" and points A=3, B=4.5 give "Ventas: A 3%, B 4.5%".
    /// </summary>
    private string AccessibleSummary => string.IsNullOrWhiteSpace(AriaLabel)
        ? (Title ?? "Métricas") + ": " + string.Join(", ", SafePoints.Select(point => point.Label + " " + FormatValue(point.Value)))
        : AriaLabel!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-metric-chart " + Class);

        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "neo-metric-chart-title");
            builder.AddContent(4, Title);
            builder.CloseElement();
        }

        if (SafePoints.Count == 0)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "neo-metric-chart-empty");
            builder.AddAttribute(7, "role", "status");
            builder.AddContent(8, EmptyText);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "neo-metric-chart-plot");
            // role img with one aria-label lets the plot be read as a single summarized image; the
            // bar tracks inside are marked aria-hidden.
            builder.AddAttribute(11, "role", "img");
            builder.AddAttribute(12, "aria-label", AccessibleSummary);
            foreach (var point in SafePoints)
            {
                builder.OpenElement(13, "div");
                // Only the class marks a negative value; the height uses the absolute value, so -5
                // and 5 draw bars of the same height.
                builder.AddAttribute(14, "class", "neo-metric-chart-bar " + (point.Value < 0 ? "is-negative" : string.Empty));
                builder.AddAttribute(15, "title", point.Tooltip ?? point.Label + ": " + FormatValue(point.Value));
                if (ShowValues)
                {
                    builder.OpenElement(16, "strong");
                    builder.AddContent(17, FormatValue(point.Value));
                    builder.CloseElement();
                }
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "neo-metric-chart-track");
                builder.AddAttribute(20, "aria-hidden", "true");
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "neo-metric-chart-fill");
                // Invariant formatting keeps a dot decimal separator in the CSS, e.g.
                // "height:62.5%", which a comma-decimal culture would break.
                builder.AddAttribute(23, "style", "height:" + GetHeight(point.Value).ToString(CultureInfo.InvariantCulture) + "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(24, "\n                    ");
                builder.OpenElement(25, "small");
                builder.AddContent(26, point.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(27, "\n        ");
            // The same points are rendered again as a table with the neo-visually-hidden class, so
            // each value can also be reached as a table cell and not only through the plot's
            // label.
            builder.OpenElement(28, "table");
            builder.AddAttribute(29, "class", "neo-visually-hidden");
            builder.OpenElement(30, "caption");
            builder.AddContent(31, Title ?? "Métricas");
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n            ");
            builder.AddMarkupContent(33, "<thead><tr><th>Categoria</th><th>Valor</th></tr></thead>\n            ");
            builder.OpenElement(34, "tbody");
            foreach (var point in SafePoints)
            {
                builder.OpenElement(35, "tr");
                builder.OpenElement(36, "td");
                builder.AddContent(37, point.Label);
                builder.CloseElement();
                builder.OpenElement(38, "td");
                builder.AddContent(39, FormatValue(point.Value));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A formatter that returns null also falls back to the default. The default prints up to two
    /// decimals in the current culture and appends Unit with no space: 3.456 with "%" gives
    /// "3.46%", and 2 gives "2%".
    /// </summary>
    private string FormatValue(double value) => ValueFormatter?.Invoke(value) ?? $"{value:0.##}{Unit}";

    private double GetHeight(double value)
    {
        // The maximum is rescanned for every bar, so the cost grows with the square of the point
        // count. Example: points 4, -8 and 2 give a maximum of 8, so the heights are 50, 100 and
        // 25. When all values are zero the maximum is 0, and every bar gets height 0 instead of
        // dividing by zero.
        var maxValue = SafePoints.Count == 0 ? 0 : SafePoints.Max(point => Math.Abs(point.Value));
        return maxValue <= 0 ? 0 : Math.Clamp(Math.Abs(value) / maxValue * 100, 0, 100);
    }
}
