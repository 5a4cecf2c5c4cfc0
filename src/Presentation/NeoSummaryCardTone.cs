namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Semantic tone applied to the card (border accent and value color).
/// </summary>
public enum NeoSummaryCardTone
{
    /// <summary>
    /// Accent is the default tone because it is declared first.
    /// </summary>
    Accent,
    Neutral,
    Success,
    Warning,
    Danger
}
