/*
 * Three size levels for the search box, from small to large.
 */
namespace SolleVo.UiKit.Blazor.Components.Layout;

public enum NeoSearchBoxDensity
{
    Small,
    Medium,
    Large
}
