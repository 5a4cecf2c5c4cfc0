/*
 * Renders one img element and derives its class list from layout and styling parameters.
 * BuildRenderTree copies Src, Alt and Style straight onto the element and adds a presentation role
 * for decorative images. It then splats any unmatched attributes. GetClasses turns the Fit and
 * Shape enum values and three boolean flags into class names.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoImage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "img");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "src", Src);
        __builder.AddAttribute(3, "alt", Alt);
        // A null value makes Blazor leave the role attribute out, so non-decorative images carry
        // no role.
        __builder.AddAttribute(4, "role", Decorative ? "presentation" : null);
        __builder.AddAttribute(5, "style", Style);
        // Splatted last, so an unmatched attribute such as class or src overrides the value set
        // above.
        __builder.AddMultipleAttributes(6, AdditionalAttributes);
        __builder.CloseElement();
    }
    [Parameter]
    public string Src { get; set; }

    [Parameter]
    public string Alt { get; set; }

    [Parameter]
    public bool Decorative { get; set; }

    [Parameter]
    public bool Block { get; set; }

    [Parameter]
    public bool Bordered { get; set; }

    [Parameter]
    public ImageFit Fit { get; set; }

    [Parameter]
    public bool Shadow { get; set; }

    [Parameter]
    public ImageShape Shape { get; set; }

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    private string GetClasses()
    {
        // Null flags and a blank Class are filtered out before joining. With only Block set the
        // result reads "neo-image fit-<fit> shape-<shape> is-block", with the enum names
        // lowercased.
        return string.Join(" ",
            new[]
            {
                "neo-image",
                $"fit-{Fit.ToString().ToLowerInvariant()}",
                $"shape-{Shape.ToString().ToLowerInvariant()}",
                Block ? "is-block" : null,
                Bordered ? "is-bordered" : null,
                Shadow ? "has-shadow" : null,
                Class
            }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }
}
