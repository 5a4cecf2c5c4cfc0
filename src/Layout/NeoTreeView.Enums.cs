/*
 * Tree view choices for selection, how nodes expand, and size.
 */
namespace SolleVo.UiKit.Blazor.Components.Layout;

public enum TreeViewSelectionMode
{
    None,
    Single,
    Multiple
}

public enum TreeViewExpandMode
{
    Single,
    Multiple
}

public enum TreeViewSize
{
    Medium,
    Small
}
