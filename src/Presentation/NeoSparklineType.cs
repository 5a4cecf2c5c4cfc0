namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Chart type for micro visualizations.
/// </summary>
public enum NeoSparklineType
{
    /// <summary>
    /// Line is the default chart type because it is declared first.
    /// </summary>
    Line,
    Bar,
    Area
}
