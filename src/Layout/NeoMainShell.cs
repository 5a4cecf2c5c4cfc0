using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Frame drawn by <see cref="NeoApplicationShell"/>: an optional header (brand, start and end
/// slots), a ribbon row, a sidebar of <see cref="SidebarWidth"/> pixels holding the navigation, and
/// the main region with the page.
/// </summary>
public class NeoMainShell : ComponentBase
{
    /// <summary>Whether the header row is rendered.</summary>
    [Parameter] public bool ShowHeader { get; set; } = true;

    /// <summary>Title shown in the brand slot when <see cref="BrandContent"/> is null.</summary>
    [Parameter] public string? AppTitle { get; set; }

    /// <summary>Text shown in the end slot when <see cref="HeaderEndContent"/> is null.</summary>
    [Parameter] public string? UserText { get; set; }

    /// <summary>Brand slot at the start of the header.</summary>
    [Parameter] public RenderFragment? BrandContent { get; set; }

    /// <summary>Content after the brand in the header.</summary>
    [Parameter] public RenderFragment? HeaderStartContent { get; set; }

    /// <summary>Content at the end of the header.</summary>
    [Parameter] public RenderFragment? HeaderEndContent { get; set; }

    /// <summary>Row below the header, rendered only when set.</summary>
    [Parameter] public RenderFragment? RibbonContent { get; set; }

    /// <summary>Sidebar width in pixels.</summary>
    [Parameter] public int SidebarWidth { get; set; } = 248;

    /// <summary>Sidebar content (the navigation panel).</summary>
    [Parameter] public RenderFragment? SideContent { get; set; }

    /// <summary>Page content.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-main-shell");

        if (ShowHeader)
        {
            builder.OpenElement(2, "header");
            builder.AddAttribute(3, "class", "neo-main-shell-header");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-main-shell-brand");
            if (BrandContent is not null)
                builder.AddContent(6, BrandContent);
            else
                builder.AddContent(7, AppTitle);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "neo-main-shell-header-start");
            builder.AddContent(10, HeaderStartContent);
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-main-shell-header-end");
            if (HeaderEndContent is not null)
                builder.AddContent(13, HeaderEndContent);
            else
                builder.AddContent(14, UserText);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (RibbonContent is not null)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "neo-main-shell-ribbon");
            builder.AddContent(17, RibbonContent);
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "neo-main-shell-body");
        builder.OpenElement(20, "aside");
        builder.AddAttribute(21, "class", "neo-main-shell-sidebar");
        builder.AddAttribute(22, "style", $"width:{SidebarWidth}px");
        builder.AddContent(23, SideContent);
        builder.CloseElement();
        builder.OpenElement(24, "main");
        builder.AddAttribute(25, "class", "neo-main-shell-main");
        builder.AddContent(26, ChildContent);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
