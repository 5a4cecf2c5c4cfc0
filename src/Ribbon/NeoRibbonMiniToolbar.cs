using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Floating toolbar whose children render at Popup size through the cascaded presentation context.
/// </summary>
public class NeoRibbonMiniToolbar : ComponentBase
{
    /// <summary>
    /// Contexts are created once per instance and cascaded with IsFixed, so children never get
    /// change notifications and the instances must stay the same.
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
        __builder.AddComponentParameter(7, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<CascadingValue<NeoRibbonControlPresentationContext>>(8);
            __builder2.AddComponentParameter(9, "Value", _presentationContext);
            __builder2.AddComponentParameter(10, "IsFixed", true);
            __builder2.AddComponentParameter(11, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddContent(12, ChildContent);
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
    [Parameter] public string AriaLabel { get; set; } = "Mini toolbar";
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
