namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Defines the size of the KPI card.
/// </summary>
public enum NeoKpiCardSize
{
    /// <summary>
    /// Small is the default size because it is declared first.
    /// </summary>
    Small,
    Medium,
    Large
}

/// <summary>
/// Direction of change of a value.
/// </summary>
public enum NeoDeltaDirection
{
    /// <summary>
    /// None is the default, meaning no change indicator.
    /// </summary>
    None,
    Up,
    Down,
    Stable
}
