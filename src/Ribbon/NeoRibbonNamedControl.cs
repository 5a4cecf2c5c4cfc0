/*
 * Places its child content in a div positioned by the custom layout definition entry whose Name
 * matches, through grid row and column and two CSS custom properties.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public class NeoRibbonNamedControl : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "neo-ribbon-named-control");
        __builder.AddAttribute(2, "style", Style);
        __builder.AddContent(3, ChildContent);
        __builder.CloseElement();
    }
    [CascadingParameter] internal NeoRibbonCustomLayoutContext? CustomLayout { get; set; }
    [Parameter] public string Name { get; set; } = string.Empty;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>
    /// With no layout, no definition or no matching name, the result is null and the div gets no
    /// style attribute. The first entry with the name wins, and ImageSize is lowercased, so Large
    /// becomes large.
    /// </summary>
    private string? Style { get { var control = CustomLayout?.Definition?.Controls.FirstOrDefault(control => control.Name == Name); return control is null ? null : $"grid-row:{control.Row};grid-column:{control.Column};--neo-ribbon-custom-image-size:{control.ImageSize.ToString().ToLowerInvariant()};--neo-ribbon-custom-label-visible:{(control.IsLabelVisible ? "inline" : "none")};"; } }
}
