/*
 * Renders cohort data as an HTML table. There is a header row of column labels, then one body row
 * per cohort whose cells are colored by threshold, and an optional footer with credit totals and
 * credit-weighted column averages. BuildRenderTree drives all output. Each value goes through
 * FormatValue for its text and through GetCellStyle and GetColorForValue for its color. Clicking a
 * body cell raises OnCellClick with the cohort label, column label and value of that cell. When
 * Rows or Columns is null or empty, a placeholder with an icon and a message is rendered instead
 * of the table.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Data;

public class NeoCohortTable : ComponentBase
{
    [Parameter, EditorRequired]
    public List<NeoCohortRow> Rows { get; set; } = new();

    [Parameter, EditorRequired]
    public List<string> Columns { get; set; } = new();

    [Parameter]
    public List<NeoCohortThreshold>? Thresholds { get; set; }

    [Parameter]
    public string ValueFormat { get; set; } = "P";

    [Parameter]
    public bool ShowTotals { get; set; } = true;

    [Parameter]
    public EventCallback<NeoCohortCell> OnCellClick { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Used when no custom thresholds are given: values up to 5 get the success color, above 5 up
    /// to 10 the warning color, and anything higher the error color, because the last limit is
    /// double.MaxValue.
    /// </summary>
    private static readonly List<NeoCohortThreshold> DefaultThresholds =
    [
        new() { MaxValue = 5.0, Color = "var(--neo-success)" },
        new() { MaxValue = 10.0, Color = "var(--neo-warning)" },
        new() { MaxValue = double.MaxValue, Color = "var(--neo-error)" }
    ];

    /// <summary>
    /// A non-empty Thresholds list replaces the defaults entirely rather than merging with them;
    /// null or empty falls back to DefaultThresholds.
    /// </summary>
    private List<NeoCohortThreshold> EffectiveThresholds =>
        Thresholds is { Count: > 0 } ? Thresholds : DefaultThresholds;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // Both collections must be non-null and non-empty, otherwise only the placeholder is
        // rendered inside the outer div.
        if (Rows is not { Count: > 0 } || Columns is not { Count: > 0 })
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-cohort-table-empty");
            builder.OpenComponent<NeoIcon>(6);
            builder.AddComponentParameter(7, "Name", "grid");
            builder.CloseComponent();
            builder.AddMarkupContent(8, "<span>Sin datos de cosechas para mostrar.</span>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "neo-cohort-table-scroll");
            builder.OpenElement(12, "table");
            builder.AddAttribute(13, "class", "neo-cohort-table-grid");

            builder.OpenElement(14, "thead");
            builder.OpenElement(15, "tr");
            builder.AddMarkupContent(16, "<th class=\"neo-cohort-table-corner\">Cosecha</th>");
            if (ShowTotals)
            {
                builder.AddMarkupContent(17, "<th class=\"neo-cohort-table-total-header\">N° Créditos</th>");
            }
            foreach (var column in Columns)
            {
                builder.OpenElement(18, "th");
                builder.AddContent(19, column);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "tbody");
            foreach (var row in Rows)
            {
                builder.OpenElement(22, "tr");
                builder.OpenElement(23, "th");
                builder.AddAttribute(24, "scope", "row");
                builder.AddAttribute(25, "class", "neo-cohort-table-row-label");
                builder.AddContent(26, row.Label);
                builder.CloseElement();

                if (ShowTotals)
                {
                    builder.OpenElement(27, "td");
                    builder.AddAttribute(28, "class", "neo-cohort-table-total-cell");
                    // Invariant "N0" gives comma grouping and no decimals whatever the user's
                    // culture, e.g. 12345 becomes "12,345".
                    builder.AddContent(29, row.TotalCredits.ToString("N0", CultureInfo.InvariantCulture));
                    builder.CloseElement();
                }

                for (var i = 0; i < Columns.Count; i++)
                {
                    // Copies the loop variable so each click lambda keeps its own column index; a
                    // C# for-loop variable is shared across iterations, so the lambdas would
                    // otherwise see its final value.
                    var columnIndex = i;
                    // A row with fewer values than there are columns yields null for the missing
                    // columns; such cells show "—", get the is-empty class and no color.
                    var value = columnIndex < row.Values.Count ? row.Values[columnIndex] : null;

                    builder.OpenElement(30, "td");
                    builder.AddAttribute(31, "class", GetCellClasses(value));
                    builder.AddAttribute(32, "style", GetCellStyle(value));
                    builder.AddAttribute(33, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleCellClick(row, columnIndex)));
                    builder.AddContent(34, value != null ? FormatValue(value.Value) : "—");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseElement();

            if (ShowTotals)
            {
                builder.OpenElement(35, "tfoot");
                builder.OpenElement(36, "tr");
                builder.AddAttribute(37, "class", "neo-cohort-table-totals-row");
                builder.AddMarkupContent(38, "<th scope=\"row\">Total</th>");
                builder.OpenElement(39, "td");
                builder.AddAttribute(40, "class", "neo-cohort-table-total-cell");
                // The footer total sums TotalCredits over every row, including rows with no
                // values.
                builder.AddContent(41, Rows.Sum(r => r.TotalCredits).ToString("N0", CultureInfo.InvariantCulture));
                builder.CloseElement();

                // Footer cells get the same classes and color as body cells but no click handler.
                for (var i = 0; i < Columns.Count; i++)
                {
                    var average = GetColumnAverage(i);

                    builder.OpenElement(42, "td");
                    builder.AddAttribute(43, "class", GetCellClasses(average));
                    builder.AddAttribute(44, "style", GetCellStyle(average));
                    builder.AddContent(45, average != null ? FormatValue(average.Value) : "—");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task HandleCellClick(NeoCohortRow row, int columnIndex)
    {
        // The value is read again from row.Values at click time, with the same bounds check as
        // during rendering.
        var value = columnIndex < row.Values.Count ? row.Values[columnIndex] : null;

        await OnCellClick.InvokeAsync(new NeoCohortCell
        {
            CohortLabel = row.Label,
            ColumnLabel = Columns[columnIndex],
            Value = value
        });
    }

    /// <summary>
    /// Returns the credit-weighted mean of one column over rows that have a non-null value there.
    /// Example: values 4 and 10 with 100 and 300 credits give (400 + 3000) / 400 = 8.5. It is null
    /// when no row contributes or all contributing credits sum to zero.
    /// </summary>
    private double? GetColumnAverage(int columnIndex)
    {
        var totalWeightedValue = 0.0;
        var totalCredits = 0.0;

        foreach (var row in Rows)
        {
            if (columnIndex < row.Values.Count && row.Values[columnIndex] is { } val)
            {
                totalWeightedValue += val * row.TotalCredits;
                totalCredits += row.TotalCredits;
            }
        }

        return totalCredits > 0 ? totalWeightedValue / totalCredits : null;
    }

    /// <summary>
    /// Sorts thresholds by MaxValue and takes the first one the value does not exceed. With the
    /// defaults, 7.3 skips 5 and matches 10, so it gets the warning color. A value above every
    /// limit falls back to the threshold with the largest MaxValue, and "transparent" is used only
    /// when no threshold exists.
    /// </summary>
    private string GetColorForValue(double value)
    {
        return EffectiveThresholds
            .OrderBy(t => t.MaxValue)
            .FirstOrDefault(t => value <= t.MaxValue)?.Color
            ?? EffectiveThresholds.OrderByDescending(t => t.MaxValue).FirstOrDefault()?.Color
            ?? "transparent";
    }

    /// <summary>
    /// Values are not multiplied by 100 before the "%" is added. Under the default "P", 7.34 shows
    /// as "7.3%". Under "N", 1234.5 shows as "1,234.50".
    /// </summary>
    private string FormatValue(double value)
    {
        // Append "%" unless the format is "N".
        return ValueFormat.Equals("N", StringComparison.OrdinalIgnoreCase)
            ? value.ToString("N2", CultureInfo.InvariantCulture)
            : value.ToString("0.0", CultureInfo.InvariantCulture) + "%";
    }

    private string GetCellClasses(double? value)
    {
        var classes = new List<string> { "neo-cohort-table-cell" };
        if (value == null) classes.Add("is-empty");
        return string.Join(" ", classes);
    }

    private string GetCellStyle(double? value)
    {
        // Sets a CSS custom property rather than a color property directly, so the stylesheet
        // decides how the color is applied; null values get an empty style.
        return value != null ? $"--neo-cohort-cell-color:{GetColorForValue(value.Value)}" : "";
    }

    private string GetClasses()
    {
        var classes = new List<string> { "neo-cohort-table" };
        // A null, empty or whitespace-only Class is ignored, so the base class is never followed
        // by stray spaces.
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }
}
