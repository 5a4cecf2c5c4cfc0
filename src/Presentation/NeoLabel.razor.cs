/*
 * Renders a label element tied by For to a form control, with content from ChildContent and a
 * required marker when Required is set. GetClasses turns Size, Weight, Disabled and Required into
 * class names. Disabled only changes the classes, not the rendered markup.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoLabel : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "label");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "for", For);
        __builder.AddAttribute(3, "style", Style);
        __builder.AddMultipleAttributes(4, AdditionalAttributes);
        __builder.AddContent(5, ChildContent);
        // The asterisk is aria-hidden so screen readers skip the visual marker.
        if (Required)
        {
            __builder.AddMarkupContent(6, "<span class=\"neo-label-required\" aria-hidden=\"true\">*</span>");
        }
        __builder.CloseElement();
    }

    [Parameter]
    public string For { get; set; }

    [Parameter]
    public LabelSize Size { get; set; } = LabelSize.Medium;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public LabelWeight Weight { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    /// <summary>
    /// Size and Weight always contribute a class from their lowercased enum names, such as
    /// size-medium for the default. The two flags and a blank Class drop out when absent.
    /// </summary>
    private string GetClasses()
    {
        return string.Join(" ",
            new[]
            {
                "neo-label",
                "size-" + Size.ToString().ToLowerInvariant(),
                "weight-" + Weight.ToString().ToLowerInvariant(),
                Disabled ? "is-disabled" : null,
                Required ? "is-required" : null,
                Class
            }.Where((string x) => !string.IsNullOrWhiteSpace(x)));
    }
}
