/*
 * Draws a scatter chart as an SVG written directly into the render tree: axes, five ticks per
 * axis, axis titles, an optional fitted trendline, one clickable circle per point, a legend when
 * needed and a table of every point. All pixel positions come from ScaleX and ScaleY, which map
 * values through padded ranges that GetRange recomputes from Points on each call. Trendlines use
 * least squares: FitLinear for the straight line and, on ln y, for the exponential curve, and
 * FitQuadratic with SolveLinearSystem for the parabola. Radius follows Size relative to the other
 * points, and color follows the point, its category or a CSS variable.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;
using System.Globalization;

namespace SolleVo.UiKit.Blazor.Components.Data;

public class NeoScatterPlot : ComponentBase
{
    /// <summary>
    /// Fixed pixel gutters around the plot area: the left one holds Y tick labels right-aligned 8
    /// px from the axis and the rotated Y title at x=14, and the bottom one holds X tick labels 16
    /// px below the axis and the X title 4 px above the bottom edge.
    /// </summary>
    private const double MarginLeft = 56;
    private const double MarginRight = 20;
    private const double MarginTop = 16;
    private const double MarginBottom = 40;

    [Parameter, EditorRequired]
    public List<NeoScatterPoint> Points { get; set; } = new();

    [Parameter, EditorRequired]
    public string XAxisLabel { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string YAxisLabel { get; set; } = string.Empty;

    [Parameter]
    public string? SizeMetric { get; set; }

    [Parameter]
    public bool ShowTrendline { get; set; } = true;

    [Parameter]
    public NeoScatterTrendlineType TrendlineType { get; set; } = NeoScatterTrendlineType.Linear;

    [Parameter]
    public int Width { get; set; } = 480;

    [Parameter]
    public int Height { get; set; } = 320;

    [Parameter]
    public EventCallback<NeoScatterPoint> OnPointClick { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// With the default 480×320 size the plot area is 404 wide (480-56-20) and 264 high
    /// (320-16-40).
    /// </summary>
    private double PlotWidth => Width - MarginLeft - MarginRight;
    private double PlotHeight => Height - MarginTop - MarginBottom;

    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position, so every loop iteration
    /// reuses the same numbers, which is how Blazor's diffing expects repeated content to be
    /// written.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // Null or empty Points take this branch, which also keeps GetRange from calling Min and
        // Max on an empty list, where they would throw.
        if (Points is null || Points.Count <= 0)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-scatter-empty");
            builder.OpenComponent<NeoIcon>(6);
            builder.AddComponentParameter(7, "Name", "chart-multiple");
            builder.CloseComponent();
            builder.AddMarkupContent(8, " ");
            builder.AddMarkupContent(9, "<span>Sin puntos para mostrar.</span>");
            builder.CloseElement();
        }
        else
        {
            // axisBottom is the pixel Y of the X axis; axisMiddleY centers the Y title vertically
            // in the plot area, 148 for the default height ((16+280)/2).
            var axisBottom = Height - MarginBottom;
            var axisMiddleY = Fmt((MarginTop + Height - MarginBottom) / 2);

            builder.OpenElement(10, "svg");
            builder.AddAttribute(11, "class", "neo-scatter-svg");
            builder.AddAttribute(12, "viewBox", "0 0 " + Width + " " + Height);
            builder.AddAttribute(13, "width", Width);
            builder.AddAttribute(14, "height", Height);
            builder.AddAttribute(15, "role", "img");
            builder.AddAttribute(16, "aria-label", GetAriaLabel());

            // The X axis runs along the bottom of the plot area and the next line is the Y axis
            // along its left edge; both start at the (MarginLeft, axisBottom) corner.
            builder.OpenElement(17, "line");
            builder.AddAttribute(18, "x1", Fmt(MarginLeft));
            builder.AddAttribute(19, "y1", Fmt(axisBottom));
            builder.AddAttribute(20, "x2", Fmt(Width - MarginRight));
            builder.AddAttribute(21, "y2", Fmt(axisBottom));
            builder.AddAttribute(22, "class", "neo-scatter-axis-line");
            builder.CloseElement();
            builder.AddMarkupContent(23, " ");
            builder.OpenElement(24, "line");
            builder.AddAttribute(25, "x1", Fmt(MarginLeft));
            builder.AddAttribute(26, "y1", Fmt(MarginTop));
            builder.AddAttribute(27, "x2", Fmt(MarginLeft));
            builder.AddAttribute(28, "y2", Fmt(axisBottom));
            builder.AddAttribute(29, "class", "neo-scatter-axis-line");
            builder.CloseElement();

            // Each X tick is a 4 px mark below the axis plus a label centered 16 px below it; the
            // ticks span the padded range, so the first and last sit exactly at the plot edges.
            foreach (var tick in GetXTicks())
            {
                var x = ScaleX(tick);
                builder.OpenElement(30, "line");
                builder.AddAttribute(31, "x1", Fmt(x));
                builder.AddAttribute(32, "y1", Fmt(axisBottom));
                builder.AddAttribute(33, "x2", Fmt(x));
                builder.AddAttribute(34, "y2", Fmt(axisBottom + 4));
                builder.AddAttribute(35, "class", "neo-scatter-tick-line");
                builder.CloseElement();
                builder.AddMarkupContent(36, " ");
                builder.OpenElement(37, "g");
                builder.OpenElement(38, "text");
                builder.AddAttribute(39, "x", Fmt(x));
                builder.AddAttribute(40, "y", Fmt(axisBottom + 16));
                builder.AddAttribute(41, "text-anchor", "middle");
                builder.AddAttribute(42, "class", "neo-scatter-tick-label");
                builder.AddContent(43, FormatTick(tick));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Y ticks mirror the X ones on the left edge, with labels right-aligned 8 px from the
            // axis and moved 4 px down relative to their mark.
            foreach (var tick in GetYTicks())
            {
                var y = ScaleY(tick);
                builder.OpenElement(44, "line");
                builder.AddAttribute(45, "x1", Fmt(MarginLeft - 4));
                builder.AddAttribute(46, "y1", Fmt(y));
                builder.AddAttribute(47, "x2", Fmt(MarginLeft));
                builder.AddAttribute(48, "y2", Fmt(y));
                builder.AddAttribute(49, "class", "neo-scatter-tick-line");
                builder.CloseElement();
                builder.AddMarkupContent(50, " ");
                builder.OpenElement(51, "g");
                builder.OpenElement(52, "text");
                builder.AddAttribute(53, "x", Fmt(MarginLeft - 8));
                builder.AddAttribute(54, "y", Fmt(y + 4));
                builder.AddAttribute(55, "text-anchor", "end");
                builder.AddAttribute(56, "class", "neo-scatter-tick-label");
                builder.AddContent(57, FormatTick(tick));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(58, "text");
            builder.AddAttribute(59, "x", Fmt((MarginLeft + Width - MarginRight) / 2));
            builder.AddAttribute(60, "y", Fmt(Height - 4));
            builder.AddAttribute(61, "text-anchor", "middle");
            builder.AddAttribute(62, "class", "neo-scatter-axis-title");
            builder.AddContent(63, XAxisLabel);
            builder.CloseElement();
            builder.AddMarkupContent(64, " ");
            // The Y title is placed at (14, axisMiddleY) and rotated -90 degrees about that same
            // point, so it reads bottom to top along the left margin.
            builder.OpenElement(65, "text");
            builder.AddAttribute(66, "x", "14");
            builder.AddAttribute(67, "y", axisMiddleY);
            builder.AddAttribute(68, "text-anchor", "middle");
            builder.AddAttribute(69, "class", "neo-scatter-axis-title");
            builder.AddAttribute(70, "transform", "rotate(-90 14 " + axisMiddleY + ")");
            builder.AddContent(71, YAxisLabel);
            builder.CloseElement();

            // The path is emitted before the circles, so SVG painting order puts the points on top
            // of it; when no fit is possible the d attribute is an empty string and nothing is
            // drawn.
            if (ShowTrendline)
            {
                builder.OpenElement(72, "path");
                builder.AddAttribute(73, "d", GetTrendlinePath());
                builder.AddAttribute(74, "class", "neo-scatter-trendline");
                builder.AddAttribute(75, "fill", "none");
                builder.CloseElement();
            }

            foreach (var point in Points)
            {
                // Fill and stroke share one color, with the fill at 0.7 opacity; the click handler
                // captures this iteration's point and passes it to OnPointClick.
                var color = GetPointColor(point);
                builder.OpenElement(76, "circle");
                builder.AddAttribute(77, "cx", Fmt(ScaleX(point.X)));
                builder.AddAttribute(78, "cy", Fmt(ScaleY(point.Y)));
                builder.AddAttribute(79, "r", Fmt(GetPointRadius(point)));
                builder.AddAttribute(80, "fill", color);
                builder.AddAttribute(81, "fill-opacity", "0.7");
                builder.AddAttribute(82, "stroke", color);
                builder.AddAttribute(83, "class", "neo-scatter-point");
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPointClick.InvokeAsync(point)));
                // A title child gives the circle a native hover tooltip with the label and both
                // formatted coordinates.
                builder.OpenElement(85, "title");
                builder.AddContent(86, GetPointTooltip(point));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The legend appears only when a size metric is named or the points carry at least two
            // distinct categories, so a single category produces no legend.
            if (!string.IsNullOrWhiteSpace(SizeMetric) || GetCategories().Count > 1)
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "neo-scatter-legend");
                if (!string.IsNullOrWhiteSpace(SizeMetric))
                {
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "class", "neo-scatter-legend-note");
                    builder.AddMarkupContent(91, "Tamaño de burbuja: ");
                    builder.AddContent(92, SizeMetric);
                    builder.CloseElement();
                }
                foreach (var category in GetCategories())
                {
                    builder.OpenElement(93, "span");
                    builder.AddAttribute(94, "class", "neo-scatter-legend-item");
                    builder.OpenElement(95, "span");
                    builder.AddAttribute(96, "class", "neo-scatter-legend-swatch");
                    builder.AddAttribute(97, "style", "background:" + GetCategoryColor(category));
                    builder.CloseElement();
                    builder.AddMarkupContent(98, " ");
                    builder.AddContent(99, category);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The table lists each point's label, X, Y and category as text under a caption naming
            // both axes, with the neo-visually-hidden class applied; values use the same
            // formatting as the tick labels.
            builder.OpenElement(100, "table");
            builder.AddAttribute(101, "class", "neo-visually-hidden");
            builder.OpenElement(102, "caption");
            builder.AddMarkupContent(103, "Puntos de dispersión: ");
            builder.AddContent(104, XAxisLabel);
            builder.AddContent(105, " vs ");
            builder.AddContent(106, YAxisLabel);
            builder.CloseElement();
            builder.AddMarkupContent(107, " ");
            builder.OpenElement(108, "thead");
            builder.OpenElement(109, "tr");
            builder.AddMarkupContent(110, "<th>Etiqueta</th> ");
            builder.OpenElement(111, "th");
            builder.AddContent(112, XAxisLabel);
            builder.CloseElement();
            builder.AddMarkupContent(113, " ");
            builder.OpenElement(114, "th");
            builder.AddContent(115, YAxisLabel);
            builder.CloseElement();
            builder.AddMarkupContent(116, " ");
            builder.AddMarkupContent(117, "<th>Categoría</th>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(118, " ");
            builder.OpenElement(119, "tbody");
            foreach (var row in Points)
            {
                builder.OpenElement(120, "tr");
                builder.OpenElement(121, "td");
                builder.AddContent(122, row.Label);
                builder.CloseElement();
                builder.AddMarkupContent(123, " ");
                builder.OpenElement(124, "td");
                builder.AddContent(125, FormatTick(row.X));
                builder.CloseElement();
                builder.AddMarkupContent(126, " ");
                builder.OpenElement(127, "td");
                builder.AddContent(128, FormatTick(row.Y));
                builder.CloseElement();
                builder.AddMarkupContent(129, " ");
                builder.OpenElement(130, "td");
                builder.AddContent(131, row.Category);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Returns the min and max of the selected coordinate, each widened by 8% of the span, so no
    /// point lands on an axis line. Values 2 and 10 give span 8, padding 0.64 and the range (1.36,
    /// 10.64). When all values are equal, the span is first forced to 2: all 5 gives (4, 6) and
    /// then (3.84, 6.16).
    /// </summary>
    private (double Min, double Max) GetRange(Func<NeoScatterPoint, double> selector)
    {
        var values = Points.Select(selector).ToList();
        var min = values.Min();
        var max = values.Max();
        if (Math.Abs(max - min) < 1e-9)
        {
            min -= 1;
            max += 1;
        }
        var padding = (max - min) * 0.08;
        return (min - padding, max + padding);
    }

    /// <summary>
    /// Recomputed from Points on every access, so each ScaleX, ScaleY and tick call rescans all
    /// points.
    /// </summary>
    private (double Min, double Max) XRange => GetRange(p => p.X);
    private (double Min, double Max) YRange => GetRange(p => p.Y);

    /// <summary>
    /// Linear map from the padded X range onto the plot width: the range minimum lands at
    /// MarginLeft (56) and the maximum at Width minus MarginRight (460 by default).
    /// </summary>
    private double ScaleX(double x)
    {
        var (min, max) = XRange;
        return MarginLeft + (x - min) / (max - min) * PlotWidth;
    }

    /// <summary>
    /// Flipped because SVG Y grows downward: the range minimum maps to the bottom of the plot (280
    /// by default) and the maximum to MarginTop (16).
    /// </summary>
    private double ScaleY(double y)
    {
        var (min, max) = YRange;
        return MarginTop + PlotHeight - (y - min) / (max - min) * PlotHeight;
    }

    private List<double> GetXTicks()
    {
        var (min, max) = XRange;
        return BuildTicks(min, max);
    }

    private List<double> GetYTicks()
    {
        var (min, max) = YRange;
        return BuildTicks(min, max);
    }

    /// <summary>
    /// Splits [min, max] into count evenly spaced values including both ends; min 0, max 100 and
    /// the default count of 5 give 0, 25, 50, 75 and 100.
    /// </summary>
    private static List<double> BuildTicks(double min, double max, int count = 5)
    {
        var ticks = new List<double>();
        for (int i = 0; i < count; i++)
        {
            ticks.Add(min + (max - min) * i / (count - 1));
        }
        return ticks;
    }

    /// <summary>
    /// InvariantCulture keeps a dot as the decimal separator in SVG attributes whatever the server
    /// culture; "0.##" keeps at most two decimals and drops trailing zeros, so 56 stays "56" and
    /// 3.14159 becomes "3.14".
    /// </summary>
    private static string Fmt(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    private static string FormatTick(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Points without Size get radius 5. Sized points are scaled linearly between the smallest and
    /// largest Size among all sized points into radii from 4 to 20, so sizes 10, 20 and 30 give 4,
    /// 12 and 20. When every sized point shares one value, the radius is 8.
    /// </summary>
    private double GetPointRadius(NeoScatterPoint point)
    {
        if (!point.Size.HasValue)
        {
            return 5;
        }

        var sizes = Points.Where(p => p.Size.HasValue).Select(p => p.Size!.Value).ToList();
        if (sizes.Count == 0)
        {
            return 5;
        }

        var minSize = sizes.Min();
        var maxSize = sizes.Max();
        if (Math.Abs(maxSize - minSize) < 1e-9)
        {
            return 8;
        }

        var normalized = (point.Size.Value - minSize) / (maxSize - minSize);
        return 4 + normalized * 16;
    }

    /// <summary>
    /// Color precedence is the point's own Color, then its category's palette slot, then the
    /// --neo-primary CSS variable. Slots follow each category's first appearance in Points and wrap
    /// after six, so the seventh category shares the first one's color.
    /// </summary>
    private string GetPointColor(NeoScatterPoint point)
    {
        if (!string.IsNullOrWhiteSpace(point.Color))
        {
            return point.Color!;
        }

        if (!string.IsNullOrWhiteSpace(point.Category))
        {
            var idx = GetCategories().IndexOf(point.Category!);
            return idx < 0 ? "var(--neo-primary)" : CategoryPalette[idx % CategoryPalette.Length];
        }

        return "var(--neo-primary)";
    }

    /// <summary>
    /// Distinct non-blank categories in order of first appearance; this order fixes both the
    /// palette slots and the legend order. Default string equality is case-sensitive, so names
    /// differing only in case count as separate categories.
    /// </summary>
    private List<string> GetCategories() =>
        Points.Select(p => p.Category).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().Select(c => c!).ToList();

    /// <summary>
    /// Uses the same index rule as GetPointColor, so legend swatches match the circles of points
    /// that have no explicit Color.
    /// </summary>
    private string GetCategoryColor(string category)
    {
        var idx = GetCategories().IndexOf(category);
        return idx < 0 ? "var(--neo-primary)" : CategoryPalette[idx % CategoryPalette.Length];
    }

    private static readonly string[] CategoryPalette =
    [
        "#0078D4",
        "#107C10",
        "#D83B01",
        "#5C2D91",
        "#008272",
        "#B4009E"
    ];

    private string GetPointTooltip(NeoScatterPoint point)
    {
        return $"{point.Label}: {XAxisLabel}={FormatTick(point.X)}, {YAxisLabel}={FormatTick(point.Y)}";
    }

    private string GetAriaLabel()
    {
        return $"Dispersión {XAxisLabel} vs {YAxisLabel} con {Points.Count} puntos";
    }

    /// <summary>
    /// Fewer than two points yield an empty path. The curve is evaluated across the padded X range,
    /// so it spans the full plot width; any TrendlineType other than Polynomial or Exponential
    /// falls back to the linear fit.
    /// </summary>
    private string GetTrendlinePath()
    {
        if (Points.Count < 2)
        {
            return string.Empty;
        }

        var (xMin, xMax) = XRange;

        return TrendlineType switch
        {
            NeoScatterTrendlineType.Polynomial => BuildPolynomialPath(xMin, xMax),
            NeoScatterTrendlineType.Exponential => BuildExponentialPath(xMin, xMax),
            _ => BuildLinearPath(xMin, xMax)
        };
    }

    /// <summary>
    /// A straight line needs only its two ends: the fitted y at xMin and xMax are scaled and joined
    /// by a single M…L segment.
    /// </summary>
    private string BuildLinearPath(double xMin, double xMax)
    {
        var fit = FitLinear(Points.Select(p => (p.X, p.Y)));
        if (fit is null)
        {
            return string.Empty;
        }
        var (m, b) = fit.Value;
        var y1 = m * xMin + b;
        var y2 = m * xMax + b;
        return $"M{Fmt(ScaleX(xMin))},{Fmt(ScaleY(y1))} L{Fmt(ScaleX(xMax))},{Fmt(ScaleY(y2))}";
    }

    /// <summary>
    /// Samples the fitted parabola at 41 evenly spaced X values (i from 0 to 40 inclusive) and
    /// joins them with line segments, starting with M and continuing with L.
    /// </summary>
    private string BuildPolynomialPath(double xMin, double xMax)
    {
        var fit = FitQuadratic(Points);
        if (fit is null)
        {
            return string.Empty;
        }
        var (a, b, c) = fit.Value;
        var points = new List<string>();
        const int steps = 40;
        for (int i = 0; i <= steps; i++)
        {
            var x = xMin + (xMax - xMin) * i / steps;
            var y = a * x * x + b * x + c;
            points.Add((i == 0 ? "M" : "L") + Fmt(ScaleX(x)) + "," + Fmt(ScaleY(y)));
        }
        return string.Join(" ", points);
    }

    /// <summary>
    /// Fits y = a·e^(bx) through a straight-line fit of ln y against x: the intercept is ln a, so a
    /// = e^intercept, and the slope is b. Points with Y of zero or below are left out because their
    /// logarithm is undefined; fewer than two remaining points, or all at one X, give no path.
    /// </summary>
    private string BuildExponentialPath(double xMin, double xMax)
    {
        var fit = FitLinear(Points.Where(p => p.Y > 0).Select(p => (p.X, Math.Log(p.Y))));
        if (fit is null)
        {
            return string.Empty;
        }
        var (m, ln) = fit.Value;
        var a = Math.Exp(ln);
        var b = m;
        var points = new List<string>();
        const int steps = 40;
        for (int i = 0; i <= steps; i++)
        {
            var x = xMin + (xMax - xMin) * i / steps;
            var y = a * Math.Exp(b * x);
            points.Add((i == 0 ? "M" : "L") + Fmt(ScaleX(x)) + "," + Fmt(ScaleY(y)));
        }
        return string.Join(" ", points);
    }

    /// <summary>
    /// Ordinary least squares: m = (nΣxy − ΣxΣy)/(nΣx² − (Σx)²) and b = (Σy − mΣx)/n. Points (0,1),
    /// (1,3) and (2,5) give n=3, Σx=3, Σy=9, Σxy=13, Σx²=5, denominator 6, m=2 and b=1. The
    /// denominator is zero when every X is the same, and null is returned then, as it is for fewer
    /// than two points.
    /// </summary>
    private static (double M, double B)? FitLinear(IEnumerable<(double X, double Y)> points)
    {
        var list = points.ToList();
        var n = list.Count;
        if (n < 2)
        {
            return null;
        }
        double sx = 0, sy = 0, sxy = 0, sx2 = 0;
        foreach (var p in list)
        {
            sx += p.X;
            sy += p.Y;
            sxy += p.X * p.Y;
            sx2 += p.X * p.X;
        }
        var denom = n * sx2 - sx * sx;
        if (Math.Abs(denom) < 1e-9)
        {
            return null;
        }
        var m = (n * sxy - sx * sy) / denom;
        var b = (sy - m * sx) / n;
        return (m, b);
    }

    /// <summary>
    /// Least squares for y = ax² + bx + c through the 3×3 normal equations built from power sums of
    /// X up to x⁴ and the sums of y, xy and x²y. At least three points are required, and a
    /// near-zero pivot in SolveLinearSystem turns the whole fit into null, so no curve is drawn.
    /// </summary>
    private static (double A, double B, double C)? FitQuadratic(List<NeoScatterPoint> points)
    {
        if (points.Count < 3)
        {
            return null;
        }

        double sx = 0, sx2 = 0, sx3 = 0, sx4 = 0;
        double sy = 0, sxy = 0, sxxy = 0, count = points.Count;
        foreach (var p in points)
        {
            var x = p.X;
            var xx = x * x;
            sx += x;
            sx2 += xx;
            sx3 += xx * x;
            sx4 += xx * xx;
            sy += p.Y;
            sxy += x * p.Y;
            sxxy += xx * p.Y;
        }

        // Build normal equations for y = ax^2 + bx + c
        var matrix = new double[,]
        {
            { sx4, sx3, sx2 },
            { sx3, sx2, sx },
            { sx2, sx, count }
        };
        var rhs = new double[] { sxxy, sxy, sy };
        var solution = SolveLinearSystem(matrix, rhs, 3);
        if (solution is null)
        {
            return null;
        }
        return (solution[0], solution[1], solution[2]);
    }

    /// <summary>
    /// Gauss-Jordan elimination with partial pivoting, run on copies so the caller's arrays stay
    /// untouched. For each column it swaps up the row with the largest absolute entry, returns null
    /// when that entry is below 1e-9, and clears the column in every other row, above as well as
    /// below. The matrix ends up diagonal, so each unknown is its right-hand side divided by the
    /// diagonal entry, with no back-substitution.
    /// </summary>
    private static double[]? SolveLinearSystem(double[,] a, double[] b, int n)
    {
        var matrix = (double[,])a.Clone();
        var rhs = (double[])b.Clone();
        for (int i = 0; i < n; i++)
        {
            int pivot = i;
            for (int k = i + 1; k < n; k++)
            {
                if (Math.Abs(matrix[k, i]) > Math.Abs(matrix[pivot, i]))
                {
                    pivot = k;
                }
            }
            if (Math.Abs(matrix[pivot, i]) < 1e-9)
            {
                return null;
            }
            if (pivot != i)
            {
                for (int j = 0; j < n; j++)
                {
                    (matrix[i, j], matrix[pivot, j]) = (matrix[pivot, j], matrix[i, j]);
                }
                (rhs[i], rhs[pivot]) = (rhs[pivot], rhs[i]);
            }
            for (int k = 0; k < n; k++)
            {
                if (k == i)
                {
                    continue;
                }
                var factor = matrix[k, i] / matrix[i, i];
                for (int j = 0; j < n; j++)
                {
                    matrix[k, j] -= factor * matrix[i, j];
                }
                rhs[k] -= factor * rhs[i];
            }
        }
        var result = new double[n];
        for (int i = 0; i < n; i++)
        {
            result[i] = rhs[i] / matrix[i, i];
        }
        return result;
    }

    /// <summary>
    /// Always starts with neo-scatter-plot and appends Class only when it contains non-whitespace
    /// text.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-scatter-plot" };
        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class!);
        }
        return string.Join(" ", classes);
    }
}
