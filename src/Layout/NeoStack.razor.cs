/*
 * Renders a flex container that lays its children out in a row or column with a pixel gap,
 * optional wrapping, and caller-supplied classes, styles and attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoStack : ComponentBase
{
    /// <summary>
    /// Compared case-insensitively against horizontal; any other value, not only Vertical, gives a
    /// column.
    /// </summary>
    [Parameter]
    public string Orientation { get; set; } = "Vertical";

    [Parameter]
    public double Gap { get; set; } = 8;

    [Parameter]
    public bool Wrap { get; set; }

    /// <summary>
    /// Emitted only when greater than zero, and only as the custom property
    /// --neo-stack-min-item-width.
    /// </summary>
    [Parameter]
    public double MinItemWidth { get; set; }

    [Parameter]
    public bool UniformItemHeight { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", GetStyle());
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }

    private string GetClasses()
    {
        // The base class always comes first and a non-blank caller Class last, e.g. Orientation
        // horizontal with Wrap gives neo-stack orientation-horizontal wrap.
        var classes = new List<string>
        {
            "neo-stack"
        };

        classes.Add(
            Orientation.ToLowerInvariant() == "horizontal"
                ? "orientation-horizontal"
                : "orientation-vertical");

        if (Wrap)
            classes.Add("wrap");

        if (UniformItemHeight)
            classes.Add("uniform-item-height");

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    private string GetStyle()
    {
        var styles = new List<string>
        {
            "display:flex",
            $"flex-direction:{(Orientation.ToLowerInvariant() == "horizontal" ? "row" : "column")}",
            $"gap:{Gap}px"
        };

        if (Wrap)
            styles.Add("flex-wrap:wrap");

        if (MinItemWidth > 0)
            styles.Add($"--neo-stack-min-item-width:{MinItemWidth}px");

        // The caller's Style is joined last, so its declarations override the generated ones for
        // the same property, e.g. a Style of gap:0 wins over gap:8px.
        if (!string.IsNullOrWhiteSpace(Style))
            styles.Add(Style);

        return string.Join(";", styles);
    }
}
