/*
 * Renders a plain div that wraps accordion items, builds its class from a fixed base, an optional
 * compact modifier and the caller's classes, and passes Style and child content through unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoAccordion : ComponentBase
{
    [Parameter]
    public bool Compact { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    private string AccordionClass
    {
        get
        {
            // Example: Compact true and Class "wide" give "neo-accordion neo-accordion-compact
            // wide"; a null or blank Class adds nothing.
            var classes = "neo-accordion" + (Compact ? " neo-accordion-compact" : string.Empty);
            return string.IsNullOrWhiteSpace(Class)
                ? classes
                : $"{classes} {Class}";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", AccordionClass);
        builder.AddAttribute(2, "style", Style);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
