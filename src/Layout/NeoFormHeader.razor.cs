/*
 * Renders a form-style page header as a single div: an optional breadcrumb line, a main row
 * holding the text block (title, description, metadata) beside an optional actions slot, an
 * optional status line and a trailing horizontal rule. Text parts are emitted only when they
 * contain non-whitespace. GetClasses adds a matching has-* modifier for each part present, so
 * styles can react to which parts exist without inspecting children. Caller classes, inline style
 * and any unmatched attributes are applied to the root element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Cabecera reutilizable para pantallas tipo formulario, consulta o configuración.
/// 
/// Estructura:
/// - Breadcrumb opcional de señalético funcional.
/// - Título y descripción del registro/pantalla.
/// - Metadata secundaria.
/// - Área de acciones propias de la pantalla.
/// - Estado contextual y divisor opcional.
/// </summary>
public class NeoFormHeader : ComponentBase
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public string? BreadcrumbText { get; set; }

    [Parameter]
    public string? StatusText { get; set; }

    [Parameter]
    public string? MetadataText { get; set; }

    /// <summary>
    /// Defaults to true, so the divider and the show-divider class appear unless a caller passes
    /// false explicitly.
    /// </summary>
    [Parameter]
    public bool ShowDivider { get; set; } = true;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Collects any attribute not declared as a parameter, such as id or data-* values, for
    /// splatting onto the root div.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // Added after class and style, so a class or style entry in the captured attributes
        // replaces the values set just above, because Blazor keeps the last value for a repeated
        // attribute name. A null Style is left out of the markup.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (!string.IsNullOrWhiteSpace(BreadcrumbText))
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-form-header-breadcrumb");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "neo-form-header-breadcrumb-text");
            builder.AddContent(8, BreadcrumbText);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The main row is always rendered, even when title, description, metadata and actions are
        // all absent, which leaves an empty texts container.
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "neo-form-header-main");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "neo-form-header-texts");

        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(13, "h3");
            builder.AddAttribute(14, "class", "neo-form-header-title");
            builder.AddContent(15, Title);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "neo-form-header-description");
            builder.AddContent(18, Description);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(MetadataText))
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "neo-form-header-metadata");
            builder.AddContent(21, MetadataText);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Actions are checked only for null, not for content, so an empty fragment still produces
        // the actions wrapper.
        if (HeaderActions is not null)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "neo-form-header-actions");
            builder.AddContent(24, HeaderActions);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(StatusText))
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "neo-form-header-status");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "neo-form-header-status-text");
            builder.AddContent(29, StatusText);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ShowDivider)
        {
            // Written as raw markup because the divider is static; it sits inside the root div,
            // after the status line.
            builder.AddMarkupContent(30, "<hr class=\"neo-form-header-divider\">");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the root class list in a fixed order: the base class, then has-* flags using the same
    /// whitespace checks as the render tree, then show-divider, and the caller's Class last. For
    /// example, Title "Cliente", StatusText "Activo" and the default ShowDivider give
    /// "neo-form-header has-title has-status show-divider".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-form-header"
        };

        if (!string.IsNullOrWhiteSpace(Title))
        {
            classes.Add("has-title");
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            classes.Add("has-description");
        }

        if (!string.IsNullOrWhiteSpace(BreadcrumbText))
        {
            classes.Add("has-breadcrumb");
        }

        if (!string.IsNullOrWhiteSpace(StatusText))
        {
            classes.Add("has-status");
        }

        if (!string.IsNullOrWhiteSpace(MetadataText))
        {
            classes.Add("has-metadata");
        }

        if (ShowDivider)
        {
            classes.Add("show-divider");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }
}
