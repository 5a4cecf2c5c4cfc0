/*
 * Plain data holders for cohort tables: labeled rows of values with a credit total, color
 * thresholds keyed by a maximum value, and single cells.
 */
using System.ComponentModel.DataAnnotations;

namespace SolleVo.UiKit.Blazor.Components.Data;

public class NeoCohortRow
{
    public string Label { get; set; } = "";
    /// <summary>
    /// Entries are nullable, so any position in a row may hold no value.
    /// </summary>
    public List<double?> Values { get; set; } = new();
    public int TotalCredits { get; set; }
}

public class NeoCohortThreshold
{
    public double MaxValue { get; set; }
    public string Color { get; set; } = "#4CAF50";
}

public class NeoCohortCell
{
    public double? Value { get; set; }
    public string CohortLabel { get; set; } = "";
    public string ColumnLabel { get; set; } = "";
}
