namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Controls whether the open navigation pane uses its default width or stretches to fill its container.
/// </summary>
public enum NeoNavigationPaneSizingMode
{
    /// <summary>
    /// Fixed is the first member, so it is the default value.
    /// </summary>
    Fixed,
    Stretch
}
