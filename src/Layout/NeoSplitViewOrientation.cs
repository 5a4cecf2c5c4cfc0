/*
 * Declares an enum with two orientation values, Vertical and Horizontal.
 */
namespace SolleVo.UiKit.Blazor.Components.Layout;

public enum NeoSplitViewOrientation
{
    Vertical,
    Horizontal
}
