/*
 * Renders ChildContent inside a single element whose tag name comes from As. Its class list
 * encodes alignment, font, size, weight and the style flags taken from the parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoText : ComponentBase
{
    [Parameter] public TextAlign Align { get; set; }
    [Parameter] public bool Block { get; set; }
    [Parameter] public TextFont Font { get; set; }
    [Parameter] public bool Italic { get; set; }
    [Parameter] public bool Strike { get; set; }
    [Parameter] public TextSize Size { get; set; } = TextSize.Size400;
    [Parameter] public bool Trim { get; set; }
    [Parameter] public bool Underline { get; set; }
    [Parameter] public TextWeight Weight { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string As { get; set; } = "span";
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddContent(0, RenderText());
    }

    /// <summary>
    /// A blank As falls back to span, so the element is never opened with an empty tag name.
    /// </summary>
    private RenderFragment RenderText() => builder =>
    {
        builder.OpenElement(0, string.IsNullOrWhiteSpace(As) ? "span" : As);
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    };

    /// <summary>
    /// Enum names are lowercased into class suffixes, while Size uses its numeric value instead of
    /// its name. Unset flags become null entries that the Where filter drops along with a blank
    /// Class, so the joined string has no double spaces.
    /// </summary>
    private string GetClasses() => string.Join(" ", new[]
    {
        "neo-text",
        $"align-{Align.ToString().ToLowerInvariant()}",
        $"font-{Font.ToString().ToLowerInvariant()}",
        $"size-{(int)Size}",
        $"weight-{Weight.ToString().ToLowerInvariant()}",
        Block ? "is-block" : null,
        Italic ? "is-italic" : null,
        Strike ? "is-strike" : null,
        Trim ? "is-trim" : null,
        Underline ? "is-underline" : null,
        Class
    }.Where(x => !string.IsNullOrWhiteSpace(x)));
}
