/*
 * Renders the body region of a form as a div whose classes and inline style are built from its
 * parameters. When Scrollable is set, ChildContent is wrapped in an extra inner div and the
 * is-scrollable class is added. Otherwise the content sits directly in the root div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Cuerpo de un formulario con padding y scroll interno opcionales
/// </summary>
public class NeoFormBody : ComponentBase {
    /// <summary>
    /// Padding del cuerpo (valor CSS)
    /// </summary>
    [Parameter]
    public string? BodyPadding { get; set; }

    /// <summary>
    /// Indica si el cuerpo debe tener scroll interno
    /// </summary>
    [Parameter]
    public bool Scrollable { get; set; } = false;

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

        // The two branches give ChildContent different sequence numbers because they place it at
        // different depths in the tree.
        if (Scrollable) {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-form-body-scrollable");
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        } else {
            builder.AddContent(7, ChildContent);
        }

        builder.CloseElement();
    }

    private string GetClasses() {
        var classes = new List<string> { "neo-form-body" };

        if (Scrollable)
            classes.Add("is-scrollable");

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    /// <summary>
    /// BodyPadding comes first, so a padding declared in Style comes later and wins under normal
    /// CSS ordering. Example: BodyPadding "8px 16px" and Style "color:red" give "padding:8px
    /// 16px;color:red". With neither set, the result is an empty string.
    /// </summary>
    private string GetInlineStyle() {
        var styles = new List<string>();

        if (!string.IsNullOrWhiteSpace(BodyPadding))
            styles.Add($"padding:{BodyPadding}");

        if (!string.IsNullOrWhiteSpace(Style))
            styles.Add(Style);

        return string.Join(";", styles);
    }
}
