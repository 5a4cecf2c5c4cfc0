/*
 * Selection modes for lists and three item heights, from 28px to 40px.
 */
namespace SolleVo.UiKit.Blazor.Components.Layout;

public enum ListSelectionMode
{
    None,
    Single,
    Multiple
}

public enum ListItemSize
{
    Small,   // 28px
    Medium,  // 32px
    Large    // 40px
}
