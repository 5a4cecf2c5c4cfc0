using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>Declares a numeric column that contributes to the grid aggregate footer.</summary>
public sealed class NeoGridAggregateColumn<TGridItem>
{
    /// <summary>Grid-level aggregate key. Defaults to the column title.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>Numeric value selected from one grid item.</summary>
    public Func<TGridItem, decimal?>? Selector { get; set; }

    /// <summary>Subset of functions exposed for this column.</summary>
    public IReadOnlyList<NeoGridAggregateFunction>? Functions { get; set; }

    /// <summary>Function selected the first time this column materializes its aggregate footer.</summary>
    public NeoGridAggregateFunction DefaultFunction { get; set; }

    /// <summary>Number display format applied to the selected aggregate value unless <see cref="Content"/> is provided.</summary>
    public string ValueFormat { get; set; } = "N2";

    /// <summary>Explicit prefix displayed before a rendered aggregate value, e.g. "Total S/ ". Falls back to FluentUI PropertyColumn.Format prefix when omitted.</summary>
    public string? ValuePrefix { get; set; }

    /// <summary>Optional footer renderer for this column.</summary>
    public RenderFragment? Content { get; set; }
}
