/*
 * Renders one div carrying any unmatched attributes, a class list that starts with neo-panel, an
 * optional inline style and the child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Plain panel container: a div with the neo-panel class around its content.
/// </summary>
public class NeoPanel : ComponentBase
{
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        // With Class null or empty the interpolation yields "neo-panel " and TrimEnd drops the
        // trailing space, while "card" gives "neo-panel card".
        builder.AddAttribute(2, "class", $"neo-panel {Class}".TrimEnd());
        builder.AddAttribute(3, "style", Style);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
