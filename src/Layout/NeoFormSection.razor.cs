/*
 * Renders a titled form section whose body can be collapsed. In controlled mode the parent owns
 * IsExpanded through IsExpandedChanged; in uncontrolled mode the component keeps its own flag.
 * OnParametersSet keeps that internal flag in step with the IsExpanded value the parent sends,
 * EffectiveExpanded picks which source to read, and ToggleExpandedAsync either reports the
 * requested state to the parent or flips the flag. BuildRenderTree chooses one of four heading
 * shapes from IsCollapsible and the presence of a title. It links heading, toggle and body through
 * per-instance ids used in accessibility attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Neo-UiKit FormSection
/// 
/// Sección de agrupación para bloques funcionales dentro de NeoForm.
/// 
/// Uso correcto:
/// - Agrupar información relacionada (contacto, dirección, facturación, etc.).
/// - Organizar formularios complejos sin saturar visualmente.
/// - Reutilizar una estructura homogénea en toda la aplicación.
/// 
/// Convenciones:
/// - Heading: título y acciones.
/// - Descripción: texto opcional de ayuda.
/// - Body: contenido libre (campos, componentes, etc.).
/// - Soporta secciones colapsables con control de expansión.
/// </summary>
public class NeoFormSection : ComponentBase
{
    /// <summary>
    /// Unique per component instance, so heading and content ids stay distinct when several
    /// sections appear on the same page.
    /// </summary>
    private readonly string _id = $"neo-form-section-{Guid.NewGuid():N}";
    /// <summary>
    /// False until the first OnParametersSet, which forces the internal state to take the initial
    /// IsExpanded value.
    /// </summary>
    private bool _hasExpandedParameter;
    private bool _uncontrolledExpanded = true;
    /// <summary>
    /// Remembers the IsExpanded value from the previous parameter pass, so that only a real change
    /// from the parent overrides the internal state.
    /// </summary>
    private bool _lastExpandedParameter = true;

    /// <summary>
    /// The internal state is overwritten on the first pass and whenever the parent's IsExpanded
    /// differs from the last value seen. Example: the parent always passes true and the user
    /// collapses the section, setting _uncontrolledExpanded to false. A later parent re-render
    /// passes true again, which equals _lastExpandedParameter, so the section stays collapsed. If
    /// the parent then passes false, that is a change and is copied in.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!_hasExpandedParameter || IsExpanded != _lastExpandedParameter)
        {
            _uncontrolledExpanded = IsExpanded;
        }

        _lastExpandedParameter = IsExpanded;
        _hasExpandedParameter = true;
    }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    /// <summary>
    /// Indica si la sección admite colapsar/expandir su contenido.
    /// </summary>
    [Parameter]
    public bool IsCollapsible { get; set; }

    /// <summary>
    /// Controla la expansión del contenido cuando la sección es colapsable.
    /// Por diseño, las secciones colapsables abren desplegadas para exponer
    /// el formulario sin acciones secundarias ocultas por defecto.
    /// </summary>
    [Parameter]
    public bool IsExpanded { get; set; } = true;

    /// <summary>
    /// Se dispara cuando el usuario expande o colapsa la sección.
    /// Para controlar el estado desde la página, envuelve IsExpanded y
    /// actualiza ese valor dentro de este callback.
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsExpandedChanged { get; set; }

    [Parameter]
    public int? FieldCount { get; set; }

    [Parameter]
    public RenderFragment? Badge { get; set; }

    [Parameter]
    public bool ShowDivider { get; set; } = false;

    /// <summary>
    /// Densidad vertical interna de la sección.
    /// Default mantiene el ritmo editorial actual; Compact reduce huecos para
    /// bloques operativos con muchas filas consecutivas.
    /// </summary>
    [Parameter]
    public string Density { get; set; } = "Default";

    [Parameter]
    public string? Class { get; set; }

    private string _headingId => $"{_id}-heading";
    private string _contentId => $"{_id}-content";

    /// <summary>
    /// Reads the parameter when a change handler is bound (controlled mode) and the internal flag
    /// otherwise; rendering and toggling both go through this property.
    /// </summary>
    private bool EffectiveExpanded =>
        IsExpandedChanged.HasDelegate ? IsExpanded : _uncontrolledExpanded;

    /// <summary>
    /// True when any heading content is supplied; a FieldCount alone is enough, even though the
    /// count is rendered only next to a title.
    /// </summary>
    private bool _hasHeader =>
        !(
        string.IsNullOrWhiteSpace(Title) &&
        string.IsNullOrWhiteSpace(Description) &&
        HeaderActions is null &&
        Badge is null &&
        !FieldCount.HasValue
        );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var hasTitle = !string.IsNullOrWhiteSpace(Title);
        var expandedText = EffectiveExpanded.ToString().ToLowerInvariant();
        var chevronName = EffectiveExpanded ? "chevron-down" : "chevron-right";

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", GetClasses());
        // With a title, the section is labelled by the heading id. Without one, Description
        // becomes the aria-label, and a null value drops the attribute.
        builder.AddAttribute(2, "aria-labelledby", hasTitle ? _headingId : null);
        builder.AddAttribute(3, "aria-label", hasTitle ? null : Description);

        if (_hasHeader)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-form-section-heading");

            // Collapsible with a title: the toggle button sits inside the h3, so the heading keeps
            // its id for aria-labelledby while the whole heading text acts as the control.
            if (hasTitle && IsCollapsible)
            {
                builder.OpenElement(6, "h3");
                builder.AddAttribute(7, "id", _headingId);
                builder.AddAttribute(8, "class", "neo-form-section-semantic-heading");

                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "class", "neo-form-section-toggle");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "aria-expanded", expandedText);
                builder.AddAttribute(13, "aria-controls", _contentId);
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpandedAsync));
                builder.AddContent(15, RenderHeading());
                builder.AddMarkupContent(16, " ");
                builder.OpenComponent<NeoIcon>(17);
                builder.AddComponentParameter(18, "Name", chevronName);
                builder.AddComponentParameter(19, "Class", "neo-form-section-chevron");
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            else if (IsCollapsible)
            {
                // Collapsible without a title: no h3 is produced, so the button gets an aria-label
                // such as "Expandir Datos". The label is built from the action word and the first
                // non-null of Title and Description, or "sección" when both are null.
                var actionText = EffectiveExpanded ? "Contraer" : "Expandir";

                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "neo-form-section-toggle");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "aria-label", $"{actionText} {Title ?? Description ?? "sección"}");
                builder.AddAttribute(24, "aria-expanded", expandedText);
                builder.AddAttribute(25, "aria-controls", _contentId);
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpandedAsync));
                builder.AddContent(27, RenderHeading());
                builder.AddMarkupContent(28, " ");
                builder.OpenComponent<NeoIcon>(29);
                builder.AddComponentParameter(30, "Name", chevronName);
                builder.AddComponentParameter(31, "Class", "neo-form-section-chevron");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (hasTitle)
            {
                // Not collapsible: a plain h3 carries the id. With no title, the heading copy is
                // added bare in the branch below.
                builder.OpenElement(32, "h3");
                builder.AddAttribute(33, "id", _headingId);
                builder.AddAttribute(34, "class", "neo-form-section-semantic-heading");
                builder.AddContent(35, RenderHeading());
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(36, RenderHeading());
            }

            if (HeaderActions is not null)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "neo-form-section-actions");
                builder.AddContent(39, HeaderActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "id", _contentId);
        builder.AddAttribute(42, "class", "neo-form-section-content");
        // The body stays in the render tree while collapsed and is only hidden with the hidden
        // attribute, so child components and their state survive collapsing. For non-collapsible
        // sections the false value omits the attribute.
        builder.AddAttribute(43, "hidden", IsCollapsible && !EffectiveExpanded);
        builder.AddContent(44, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Produces the heading text shared by all four heading shapes, numbering its frames from a
    /// local counter that restarts at zero for each fragment. The count is appended inside the
    /// title span, so FieldCount 5 renders as " (5)" after the title. The badge is placed after the
    /// heading-copy span, not inside it.
    /// </summary>
    private RenderFragment RenderHeading() => builder =>
    {
        var sequence = 0;
        builder.OpenElement(sequence++, "span");
        builder.AddAttribute(sequence++, "class", "neo-form-section-heading-copy");

        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(sequence++, "span");
            builder.AddAttribute(sequence++, "class", "neo-form-section-title");
            builder.AddContent(sequence++, Title);
            if (FieldCount.HasValue)
            {
                builder.OpenElement(sequence++, "span");
                builder.AddAttribute(sequence++, "class", "neo-form-section-count");
                builder.AddContent(sequence++, $" ({FieldCount.Value})");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(sequence++, "span");
            builder.AddAttribute(sequence++, "class", "neo-form-section-description");
            builder.AddContent(sequence++, Description);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (Badge is not null)
        {
            builder.OpenElement(sequence++, "span");
            builder.AddAttribute(sequence++, "class", "neo-form-section-badge");
            builder.AddContent(sequence++, Badge);
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Density is compared case-insensitively against "Compact"; any other value, including null or
    /// "Default", yields density-default. For example, Density "compact" with IsCollapsible gives
    /// "neo-form-section density-compact is-collapsible".
    /// </summary>
    private string GetClasses()
    {
        var densityClass = string.Equals(Density, "Compact", StringComparison.OrdinalIgnoreCase)
            ? "compact"
            : "default";
        var classes = new List<string>
        {
            "neo-form-section",
            $"density-{densityClass}"
        };

        if (ShowDivider)
        {
            classes.Add("has-divider");
        }

        if (IsCollapsible)
        {
            classes.Add("is-collapsible");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// The next state is derived from EffectiveExpanded, so it flips whichever source is currently
    /// in charge.
    /// </summary>
    private async Task ToggleExpandedAsync()
    {
        var nextState = !EffectiveExpanded;

        if (IsExpandedChanged.HasDelegate)
        {
            // Controlled mode: el padre vuelve a aplicar IsExpanded y es la fuente
            // de verdad del estado, incluso si decide ignorar el cambio solicitado.
            await IsExpandedChanged.InvokeAsync(nextState);
            // Returning here leaves the internal flag untouched; the visible state changes only
            // when the parent passes the new IsExpanded back.
            return;
        }

        // Uncontrolled mode: el componente mantiene el estado interno.
        _uncontrolledExpanded = nextState;
    }
}
