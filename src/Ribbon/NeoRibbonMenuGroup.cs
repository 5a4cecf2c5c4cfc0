/*
 * Wraps its child content in a div with role group, named by Label through aria-label, with Class
 * appended after the fixed menu-group class.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public class NeoRibbonMenuGroup : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "neo-ribbon-menu-group " + Class);
        __builder.AddAttribute(2, "role", "group");
        __builder.AddAttribute(3, "aria-label", Label);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Description { get; set; }
}
