using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Contenedor de campo de formulario que proporciona layout consistente con label,
/// contenido (inputs/checkboxes), y área para helper text o mensajes de validación.
/// </summary>
public class NeoField : ComponentBase {
    /// <summary>
    /// Label del campo
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Texto de ayuda que aparece debajo del campo
    /// </summary>
    [Parameter]
    public string? HelperText { get; set; }

    /// <summary>
    /// Mensaje de error de validación
    /// </summary>
    [Parameter]
    public string? ValidationMessage { get; set; }

    /// <summary>
    /// Campo requerido (muestra asterisco)
    /// </summary>
    [Parameter]
    public bool Required { get; set; } = false;

    /// <summary>
    /// Orientación del label respecto al contenido ("horizontal" o "vertical")
    /// </summary>
    [Parameter]
    public string Orientation { get; set; } = "Vertical";

    /// <summary>
    /// Ancho del label en píxeles
    /// </summary>
    [Parameter]
    public double LabelWidth { get; set; } = double.NaN;

    /// <summary>
    /// Define si las esquinas del campo deben estar redondeadas
    /// </summary>
    [Parameter]
    public bool RoundedBorders { get; set; } = false;

    /// <summary>
    /// Contenido del campo (inputs, checkboxes, etc.)
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Estilos CSS inline adicionales
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Children render in the order label, content, helper, validation. Helper text and the
    /// validation message can both appear at the same time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // A whitespace-only label is skipped entirely, so the Required asterisk can only appear
        // when there is a label.
        if (!string.IsNullOrWhiteSpace(Label)) {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "neo-field-label");
            builder.AddAttribute(17, "style", double.IsNaN(LabelWidth) ? null : FormattableString.Invariant($"display:inline-block;width:{LabelWidth}px"));
            builder.AddContent(6, Label);
            if (Required) {
                // The asterisk is fixed markup with a constant aria-label, so screen readers do
                // not simply read out "*".
                builder.AddMarkupContent(7, "<span class=\"neo-field-required\" aria-label=\"Requerido\">*</span>");
            }
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "neo-field-content");
        builder.AddContent(10, ChildContent);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(HelperText)) {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "neo-field-helper");
            builder.AddContent(13, HelperText);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(ValidationMessage)) {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "neo-field-validation");
            builder.AddContent(16, ValidationMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetClasses() {
        var classes = new List<string> { "neo-field" };

        if (!string.IsNullOrWhiteSpace(Label))
            classes.Add("has-label");
        if (!string.IsNullOrWhiteSpace(HelperText))
            classes.Add("has-helper");
        if (!string.IsNullOrWhiteSpace(ValidationMessage))
            classes.Add("has-validation");
        // The required class is added even when there is no label. CSS can still mark the field
        // although no asterisk is rendered.
        if (Required)
            classes.Add("required");
        if (RoundedBorders)
            classes.Add("rounded-borders");

        // Orientation is compared case-insensitively. Any value other than "horizontal", including
        // null and the default "Vertical", gives the vertical layout.
        var isHorizontal = Orientation?.ToLowerInvariant() == "horizontal";
        classes.Add(isHorizontal ? "orientation-horizontal" : "orientation-vertical");

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }
}
