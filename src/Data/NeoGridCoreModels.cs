namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Selection behavior used by grid implementations.
/// </summary>
public enum NeoGridSelectionMode
{
    None,
    Single,
    SingleSticky,
    Multiple
}

/// <summary>
/// Aggregate functions shared by footer and group summaries.
/// </summary>
public enum NeoGridAggregateFunction
{
    Sum,
    Average,
    Median,
    Min,
    Max,
    Count
}

/// <summary>
/// Layout used by grid filter editors.
/// </summary>
public enum NeoGridFilterEditorLayout
{
    Inline,
    Stacked
}
