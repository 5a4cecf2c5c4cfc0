using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Contenedor de formulario que se propaga a sí mismo como valor en cascada
/// a los componentes interiores
/// </summary>
public class NeoForm : ComponentBase {
    /// <summary>
    /// Contenido interno del formulario
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Clases CSS
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos inline CSS
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Activa el modo de solo lectura.
    /// </summary>
    [Parameter]
    public bool ReadOnly { get; set; } = false;

    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Children are wrapped in a CascadingValue holding this instance. Descendants can then take
    /// NeoForm as a cascading parameter and read settings such as ReadOnly.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-form " + Class);
        builder.AddAttribute(2, "style", Style);

        builder.OpenComponent<CascadingValue<NeoForm>>(3);
        builder.AddComponentParameter(4, "Value", this);
        // ChildContent is forwarded unchanged inside the cascading scope. A null fragment renders
        // nothing.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(childBuilder => {
            childBuilder.AddContent(6, ChildContent);
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
