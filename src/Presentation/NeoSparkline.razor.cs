/*
 * Draws a small inline SVG trend chart from a list of numbers, as a line, as a translucent area
 * under a line, or as a row of bars, chosen by Type. BuildRenderTree always emits a wrapper span,
 * and adds the SVG and the optional last-value label only when Data holds at least one value.
 * GetPoints scales each value into the Width by Height box. GetPolylinePoints and GetAreaPath turn
 * those points into SVG strings, and GetBars does its own matching scaling for bars. Numbers pass
 * through Fmt with invariant culture, so SVG attributes use a dot as the decimal separator
 * whatever the current culture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SolleVo.UiKit.Blazor.Components.Presentation
{
    public class NeoSparkline : ComponentBase
    {
        #region PARAMETROS

        /// <summary>
        /// Values are plotted in list order from left to right. A null or empty list renders only
        /// the empty wrapper span.
        /// </summary>
        [Parameter, EditorRequired] public List<double> Data { get; set; } = new();
        [Parameter] public int Width { get; set; } = 120;
        [Parameter] public int Height { get; set; } = 30;
        [Parameter] public string Color { get; set; } = "var(--neo-primary)";
        [Parameter] public NeoSparklineType Type { get; set; } = NeoSparklineType.Line;
        [Parameter] public bool ShowLastValue { get; set; } = false;

        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public string? Description { get; set; }

        /// <summary>
        /// Splatted onto the outer span after class and style. Under Blazor's rule that a later
        /// attribute wins, a captured class or style replaces the computed one.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

        #endregion

        #region RENDER

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", GetClasses());
            builder.AddAttribute(2, "style", Style);
            builder.AddMultipleAttributes(3, AdditionalAttributes);

            // Keeps an empty series from producing an SVG with no shapes, and keeps Data[^1] below
            // from throwing.
            if (Data != null && Data.Count > 0)
            {
                builder.OpenElement(4, "svg");
                builder.AddAttribute(5, "class", "neo-sparkline-svg");
                builder.AddAttribute(6, "viewBox", $"0 0 {Width} {Height}");
                builder.AddAttribute(7, "width", Width);
                builder.AddAttribute(8, "height", Height);
                // Lets CSS stretch the chart to any box without keeping its proportions, because
                // the viewBox always equals the nominal Width and Height.
                builder.AddAttribute(9, "preserveAspectRatio", "none");
                builder.AddAttribute(10, "role", "img");
                builder.AddAttribute(11, "aria-label", GetAriaLabel());

                // Bar and Area have their own branches. Line and any other Type value fall through
                // to the plain polyline.
                if (Type == NeoSparklineType.Bar)
                {
                    foreach (var bar in GetBars())
                    {
                        builder.OpenElement(12, "rect");
                        builder.AddAttribute(13, "x", Fmt(bar.x));
                        builder.AddAttribute(14, "y", Fmt(bar.y));
                        builder.AddAttribute(15, "width", Fmt(bar.width));
                        builder.AddAttribute(16, "height", Fmt(bar.height));
                        builder.AddAttribute(17, "fill", Color);
                        builder.AddAttribute(18, "rx", "1");
                        builder.CloseElement();
                    }
                }
                else if (Type == NeoSparklineType.Area)
                {
                    // The filled path is emitted first so that the 1.5-wide outline polyline
                    // paints on top of the 25% opacity fill.
                    builder.OpenElement(19, "path");
                    builder.AddAttribute(20, "d", GetAreaPath());
                    builder.AddAttribute(21, "fill", Color);
                    builder.AddAttribute(22, "fill-opacity", "0.25");
                    builder.AddAttribute(23, "stroke", "none");
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\n                ");
                    builder.OpenElement(25, "polyline");
                    builder.AddAttribute(26, "points", GetPolylinePoints());
                    builder.AddAttribute(27, "fill", "none");
                    builder.AddAttribute(28, "stroke", Color);
                    builder.AddAttribute(29, "stroke-width", "1.5");
                    builder.AddAttribute(30, "stroke-linejoin", "round");
                    builder.AddAttribute(31, "stroke-linecap", "round");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(32, "polyline");
                    builder.AddAttribute(33, "points", GetPolylinePoints());
                    builder.AddAttribute(34, "fill", "none");
                    builder.AddAttribute(35, "stroke", Color);
                    builder.AddAttribute(36, "stroke-width", "1.5");
                    builder.AddAttribute(37, "stroke-linejoin", "round");
                    builder.AddAttribute(38, "stroke-linecap", "round");
                    builder.CloseElement();
                }

                builder.CloseElement();

                // Shows only the final element, rounded to at most two decimals, so 3.14159
                // renders as 3.14 and 7.0 as 7.
                if (ShowLastValue)
                {
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "neo-sparkline-last-value");
                    builder.AddAttribute(41, "style", "color:" + Color);
                    builder.AddContent(42, Data[^1].ToString("0.##", CultureInfo.InvariantCulture));
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        #endregion

        #region HELPERS PRIVADOS

        /// <summary>Formatea un double a 2 decimales con punto decimal.</summary>
        private static string Fmt(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Vertical inset kept above and below the plot so the extreme values sit off the very
        /// edge. It is 15% of Height capped at 2: Height 30 gives min(2, 4.5) = 2, and Height 10
        /// gives 1.5.
        /// </summary>
        private double GetPadding() => Math.Min(2.0, Height * 0.15);

        /// <summary>
        /// Spreads x evenly from 0 to Width and inverts y so that larger values sit higher inside
        /// the padded band. Example with Width 120, Height 30 and Data [2, 5, 8]: min is 2, range
        /// 6, padding 2, usable height 26. The xs are 0, 60 and 120, and the ys are 28, 15 and 2.
        /// </summary>
        private (double x, double y)[] GetPoints()
        {
            if (Data == null || Data.Count == 0)
                return Array.Empty<(double, double)>();

            var min = Data.Min();
            var max = Data.Max();
            var range = max - min;
            var n = Data.Count;

            var padding = GetPadding();
            var usableHeight = Height - padding * 2;

            var points = new (double x, double y)[n];
            for (var i = 0; i < n; i++)
            {
                // A single value is centred horizontally, which avoids dividing by zero in Width /
                // (n - 1).
                var x = n == 1 ? Width / 2.0 : i * ((double)Width / (n - 1));
                // A flat series, where every value is equal and the range is 0, is drawn at
                // mid-height instead of dividing by zero.
                var normalized = range <= 0 ? 0.5 : (Data[i] - min) / range;
                var y = padding + usableHeight - normalized * usableHeight;
                points[i] = (x, y);
            }

            return points;
        }

        /// <summary>
        /// Yields the space-separated "x,y" pairs for the points attribute, for example "0,28 60,15
        /// 120,2" for the series above.
        /// </summary>
        private string GetPolylinePoints() =>
            string.Join(" ", GetPoints().Select(p => $"{Fmt(p.x)},{Fmt(p.y)}"));

        /// <summary>
        /// Moves to the first point and draws lines through the rest. It then drops to the bottom
        /// edge (y = Height, below the padding) under the last point, runs back under the first
        /// point and closes the shape. For the example series this gives "M0,28 L60,15 L120,2
        /// L120,30 L0,30 Z".
        /// </summary>
        private string GetAreaPath()
        {
            var points = GetPoints();
            if (points.Length == 0) return "";

            var path = $"M{Fmt(points[0].x)},{Fmt(points[0].y)}";
            for (var i = 1; i < points.Length; i++)
                path += $" L{Fmt(points[i].x)},{Fmt(points[i].y)}";

            path += $" L{Fmt(points[^1].x)},{Fmt(Height)} L{Fmt(points[0].x)},{Fmt(Height)} Z";
            return path;
        }

        /// <summary>
        /// Splits Width into n equal slots and centres in each a bar 60% of the slot wide, resting
        /// on the padded baseline. Heights use the same normalisation as GetPoints, but the minimum
        /// value still gets a height of 1. For [2, 5, 8] at 120 by 30, the slots are 40 wide and
        /// the bars 24 wide, at x 8, 48 and 88 with heights 1, 13 and 26. A flat series gives
        /// half-height bars.
        /// </summary>
        private (double x, double y, double width, double height)[] GetBars()
        {
            if (Data == null || Data.Count == 0)
                return Array.Empty<(double, double, double, double)>();

            var min = Data.Min();
            var max = Data.Max();
            var range = max - min;
            var n = Data.Count;

            var padding = GetPadding();
            var usableHeight = Height - padding * 2;

            var singleWidth = (double)Width / n;
            var barWidth = singleWidth * 0.6;

            var bars = new (double x, double y, double width, double height)[n];
            for (var i = 0; i < n; i++)
            {
                var normalized = range <= 0 ? 0.5 : (Data[i] - min) / range;
                var barHeight = Math.Max(1.0, normalized * usableHeight);
                var x = i * singleWidth + (singleWidth - barWidth) / 2.0;
                var y = padding + usableHeight - barHeight;
                bars[i] = (x, y, barWidth, barHeight);
            }

            return bars;
        }

        /// <summary>
        /// Screen readers receive every value in order, rounded the same way as Fmt.
        /// </summary>
        private string GetAriaLabel()
        {
            if (Data == null || Data.Count == 0)
                return "Sin datos de tendencia";

            var valores = string.Join(", ", Data.Select(d => d.ToString("0.##", CultureInfo.InvariantCulture)));
            return $"Tendencia: {valores}";
        }

        private string GetClasses()
        {
            var classes = new List<string> { "neo-sparkline" };
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class!);
            return string.Join(" ", classes);
        }

        #endregion
    }
}
