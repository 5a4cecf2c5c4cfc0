/*
 * Four popover placements; Bottom, declared first, is the zero default.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public enum NeoPopoverPlacement
{
    Bottom,
    Top,
    Left,
    Right
}
