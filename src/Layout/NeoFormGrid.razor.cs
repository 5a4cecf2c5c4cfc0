/*
 * Lays out child fields in a grid by writing the column count and the gaps as inline style on a
 * single div. The column count is exposed as the --neo-form-grid-columns custom property for
 * stylesheets to use, and Style is appended after the generated declarations.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Grid para organizar campos de formulario en columnas
/// </summary>
public class NeoFormGrid : ComponentBase {
    [Parameter]
    public int Columns { get; set; } = 2;

    /// <summary>
    /// Both spacings are numbers in pixels; GetInlineStyle appends the px unit.
    /// </summary>
    [Parameter]
    public double ColumnSpacing { get; set; } = 16;

    [Parameter]
    public double RowSpacing { get; set; } = 12;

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

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", GetInlineStyle());
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }

    private string GetClasses() {
        var classes = new List<string> { "neo-form-grid" };

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Columns is clamped to at least 1, so 0 or -3 become 1. Example: Columns 3 with the default
    /// spacings and Style "max-width:600px" give "--neo-form-grid-columns: 3;column-gap:
    /// 16px;row-gap: 12px;max-width:600px".
    /// </summary>
    private string GetInlineStyle() {
        var styles = new List<string> {
            $"--neo-form-grid-columns: {Math.Max(1, Columns)}",
            $"column-gap: {ColumnSpacing}px",
            $"row-gap: {RowSpacing}px"
        };

        if (!string.IsNullOrWhiteSpace(Style))
            styles.Add(Style);

        return string.Join(";", styles);
    }
}
