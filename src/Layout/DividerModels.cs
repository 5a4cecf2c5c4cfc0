/*
 * Divider look options: a line strength or brand color, and where the content aligns.
 */
namespace SolleVo.UiKit.Blazor.Components.Layout;

public enum DividerAppearance
{
    Subtle,
    Strong,
    Brand
}

public enum DividerAlignContent
{
    Start,
    Center,
    End
}
