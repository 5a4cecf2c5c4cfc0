using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Divisor horizontal u vertical con contenido opcional (texto, icono o plantilla) sobre la línea.
/// </summary>
public class NeoDivider : ComponentBase {
    /// <summary>
    /// Texto que aparece en el centro del divisor (ej: "O", "Continuar con")
    /// </summary>
    [Parameter]
    public string? Content { get; set; }

    /// <summary>
    /// Contenido personalizado (alternativa a Content para posicionamiento complejo)
    /// </summary>
    [Parameter]
    public RenderFragment? ContentTemplate { get; set; }

    /// <summary>
    /// Icono opcional
    /// </summary>
    [Parameter]
    public string? Icon { get; set; }

    /// <summary>
    /// Apariencia del divisor
    /// </summary>
    [Parameter]
    public DividerAppearance Appearance { get; set; }

    /// <summary>
    /// Alineación horizontal del contenido
    /// </summary>
    [Parameter]
    public DividerAlignContent AlignContent { get; set; } = DividerAlignContent.Center;

    /// <summary>
    /// Agrega padding visual para evitar que el contenido pegue a los bordes
    /// </summary>
    [Parameter]
    public bool Inset { get; set; } = false;

    /// <summary>
    /// Renderiza el divisor de forma vertical en lugar de horizontal
    /// </summary>
    [Parameter]
    public bool Vertical { get; set; } = false;

    /// <summary>
    /// Clases CSS adicionales
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos CSS inline adicionales
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Atributos HTML adicionales
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// hasContent decides both aria-hidden and whether the content wrapper exists. GetClasses
    /// repeats the same test, so the two must change together.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        var hasContent = !string.IsNullOrWhiteSpace(Content) || ContentTemplate != null || Icon != null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "role", "separator");
        builder.AddAttribute(3, "aria-orientation", GetAriaOrientation());
        // A bare line is hidden from assistive technology. Once it carries content it is exposed
        // so that content can be read.
        builder.AddAttribute(4, "aria-hidden", hasContent ? "false" : "true");
        builder.AddAttribute(5, "style", Style);
        builder.AddMultipleAttributes(6, AdditionalAttributes);

        if (hasContent) {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "neo-divider-content");

            // Icon renders whenever it is non-null, even if empty. Content, by contrast, must
            // contain non-whitespace text.
            if (Icon != null) {
                builder.OpenComponent<NeoIcon>(9);
                builder.AddComponentParameter(10, "Name", Icon);
                builder.AddComponentParameter(11, "Class", "neo-divider-icon");
                builder.CloseComponent();
            }

            // ContentTemplate takes precedence, so Content is ignored when both are set. Icon
            // still renders before either of them.
            if (ContentTemplate != null) {
                builder.AddContent(12, ContentTemplate);
            } else if (!string.IsNullOrWhiteSpace(Content)) {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "neo-divider-text");
                builder.AddContent(15, Content);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Enum member names are lowercased into class names, so renaming an enum member changes the
    /// CSS class. For example, AlignContent Center gives "neo-divider-align-center".
    /// </summary>
    private string GetClasses() {
        var classes = new List<string> { "neo-divider" };

        // Apariencia
        classes.Add($"neo-divider-{Appearance.ToString().ToLowerInvariant()}");

        // Alineación de contenido
        classes.Add($"neo-divider-align-{AlignContent.ToString().ToLowerInvariant()}");

        // Inset
        if (Inset) {
            classes.Add("neo-divider-inset");
        }

        // Vertical
        if (Vertical) {
            classes.Add("neo-divider-vertical");
        }

        // Tiene contenido
        if (!string.IsNullOrWhiteSpace(Content) || ContentTemplate != null || Icon != null) {
            classes.Add("neo-divider-with-content");
        }

        // Clase personalizada
        if (!string.IsNullOrWhiteSpace(Class)) {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Vertical only changes this value and a class. The actual line direction comes from CSS.
    /// </summary>
    private string GetAriaOrientation() {
        return Vertical ? "vertical" : "horizontal";
    }
}
