/*
 * Wraps its child content in a span whose native title attribute carries Text, so the browser
 * shows Text as a hover hint. Styling comes from the neo-tooltip class, a has-text marker and the
 * caller's Class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoTooltip : ComponentBase
{
    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // Captured attributes come before title, so Text wins over a captured title, while a
        // captured class or style replaces the computed one.
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "title", Text);
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }

    private string GetClasses()
    {
        var classes = new List<string> { "neo-tooltip" };

        if (!string.IsNullOrWhiteSpace(Text))
            classes.Add("has-text");

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }
}
