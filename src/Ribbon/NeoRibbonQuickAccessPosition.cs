namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Defines where a Ribbon-owned quick access toolbar is rendered.
/// </summary>
public enum NeoRibbonQuickAccessPosition
{
    /// <summary>
    /// The quick access toolbar belongs to the global title bar region.
    /// </summary>
    Title,

    /// <summary>
    /// The quick access toolbar belongs to the local tab region.
    /// </summary>
    Tab
}
