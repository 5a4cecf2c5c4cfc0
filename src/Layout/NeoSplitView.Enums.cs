using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Display mode of the pane.
/// </summary>
public enum NeoSplitViewDisplayMode
{
    /// <summary>Pane overlays the content (dark background).</summary>
    Overlay,

    /// <summary>Pane is inline, content is pushed.</summary>
    Inline,

    /// <summary>Compact overlay mode (narrow pane that expands on hover).</summary>
    CompactOverlay,

    /// <summary>Compact inline mode (narrow pane, content pushed).</summary>
    CompactInline
}

/// <summary>
/// What happens when clicking outside the pane (light dismiss).
/// </summary>
public enum NeoSplitViewLightDismissOverlayMode
{
    /// <summary>Decided automatically based on DisplayMode.</summary>
    Auto,

    /// <summary>Clicking outside closes the pane.</summary>
    On,

    /// <summary>Clicking outside does nothing.</summary>
    Off
}

/// <summary>
/// Pane placement.
/// </summary>
public enum NeoSplitViewPanePlacement
{
    /// <summary>Pane on the left.</summary>
    Left,

    /// <summary>Pane on the right.</summary>
    Right,

    /// <summary>Pane on top.</summary>
    Top,

    /// <summary>Pane on the bottom.</summary>
    Bottom
}
