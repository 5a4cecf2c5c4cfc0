using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Defines the display mode of the context pane
/// </summary>
public enum NeoContextPaneDisplayMode
{
    /// <summary>
    /// Pane is docked alongside the main content
    /// </summary>
    Docked,

    /// <summary>
    /// Pane is displayed as an overlay on top of the content
    /// </summary>
    Overlay
}

/// <summary>
/// Defines the mode/purpose of the context pane
/// </summary>
public enum NeoContextPaneMode
{
    /// <summary>
    /// Pane is used for filtering content
    /// </summary>
    Filter,

    /// <summary>
    /// Pane is used for navigation
    /// </summary>
    Navigation,

    /// <summary>
    /// Pane is used for search functionality
    /// </summary>
    Search,

    /// <summary>
    /// Pane is used for viewing/editing properties
    /// </summary>
    Properties,

    /// <summary>
    /// Pane contains custom content (default slot)
    /// </summary>
    Custom
}

/// <summary>
/// Defines which side the pane appears on
/// </summary>
public enum NeoContextPaneSide
{
    /// <summary>
    /// Pane appears on the left side
    /// </summary>
    Left,

    /// <summary>
    /// Pane appears on the right side
    /// </summary>
    Right
}
