namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Placement of the panel relative to the current viewport.
/// </summary>
public enum NeoContextPanelPlacement
{
    /// <summary>
    /// Left is the default placement because it is declared first.
    /// </summary>
    Left,
    Right
}

/// <summary>
/// Behavior variant for <see cref="NeoContextPanel"/>.
/// </summary>
public enum NeoContextPanelVariant
{
    /// <summary>
    /// Renders the panel in the layout flow.
    /// </summary>
    Inline,

    /// <summary>
    /// Renders the panel as a responsive sidebar; collapses to overlay below the configured breakpoint.
    /// </summary>
    Sidebar,

    /// <summary>
    /// Always renders the panel as a floating overlay above the content.
    /// </summary>
    Overlay
}
