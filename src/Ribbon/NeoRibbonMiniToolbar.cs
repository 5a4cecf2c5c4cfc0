/*
 * Renders a toolbar div and passes its child content two cascading values: a popup context and a
 * presentation context whose size is Popup. Controls inside therefore read Popup as their size.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public class NeoRibbonMiniToolbar : ComponentBase
{
    /// <summary>
    /// Both contexts are created once per instance. IsFixed tells Blazor that they never change, so
    /// descendants are not tracked for updates.
    /// </summary>
    private readonly NeoRibbonContextPopupContext _popupContext = new();
    private readonly NeoRibbonControlPresentationContext _presentationContext = new(NeoRibbonControlSize.Popup);
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "neo-ribbon-mini-toolbar");
        __builder.AddAttribute(2, "role", "toolbar");
        __builder.AddAttribute(3, "aria-label", AriaLabel);
        __builder.OpenComponent<CascadingValue<NeoRibbonContextPopupContext>>(4);
        __builder.AddComponentParameter(5, "Value", _popupContext);
        __builder.AddComponentParameter(6, "IsFixed", true);
        // The popup context is the outer value and the presentation context the inner one, so
        // child content sees both.
        __builder.AddComponentParameter(7, "ChildContent", (RenderFragment)((presentation) =>
        {
            presentation.OpenComponent<CascadingValue<NeoRibbonControlPresentationContext>>(8);
            presentation.AddComponentParameter(9, "Value", _presentationContext);
            presentation.AddComponentParameter(10, "IsFixed", true);
            presentation.AddComponentParameter(11, "ChildContent", (RenderFragment)((content) =>
            {
                content.AddContent(12, ChildContent);
            }));
            presentation.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
    [Parameter] public string AriaLabel { get; set; } = "Mini toolbar";
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
