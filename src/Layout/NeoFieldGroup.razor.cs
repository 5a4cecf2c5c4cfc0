/*
 * Wraps a group of related form fields in a div with an optional header, followed by a content div
 * for ChildContent. The header holds a title and a description. BuildRenderTree and GetClasses
 * test Title and Description with the same IsNullOrWhiteSpace rule, so the header markup and the
 * has-title and has-description classes appear together. Attributes given to the component that
 * match no parameter are spread onto the root div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Agrupador de campos que permite aplicar un título o descripción para un grupo de NeoFields relacionados.
/// </summary>
public class NeoFieldGroup : ComponentBase {
    /// <summary>
    /// Título del grupo de campos
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Descripción opcional debajo del título
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Campos del grupo
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Clases CSS adicionales
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos inline adicionales
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Captures any attribute the caller sets that matches no parameter, such as an id or a data-
    /// attribute, so it can be placed on the root div.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // The header div is skipped entirely when both texts are null, empty or whitespace, so no
        // empty header takes up space.
        if (!string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Description)) {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-field-group-header");
            if (!string.IsNullOrWhiteSpace(Title)) {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "neo-field-group-title");
                builder.AddContent(8, Title);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Description)) {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "neo-field-group-description");
                builder.AddContent(11, Description);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The content div is rendered even when ChildContent is null, so the group keeps the same
        // structure either way.
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "neo-field-group-content");
        builder.AddContent(14, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Example: Title "Address", no Description and Class "compact" give "neo-field-group has-title
    /// compact".
    /// </summary>
    private string GetClasses() {
        var classes = new List<string> { "neo-field-group" };

        if (!string.IsNullOrWhiteSpace(Title))
            classes.Add("has-title");
        if (!string.IsNullOrWhiteSpace(Description))
            classes.Add("has-description");
        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }
}
