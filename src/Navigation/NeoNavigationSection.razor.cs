using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Sección de navegación agrupada.
/// </summary>
public class NeoNavigationSection : ComponentBase
{
    /// <summary>
    /// Local collapsed state; toggling writes it directly.
    /// </summary>
    private bool _isCollapsed;
    private bool _lastIsCollapsedParameter;

    /// <summary>
    /// Título de la sección.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Descripción auxiliar.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Mostrar encabezado.
    /// </summary>
    [Parameter]
    public bool ShowHeader { get; set; } = true;

    /// <summary>
    /// Contenido de acciones del encabezado.
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    /// <summary>
    /// Contenido de footer.
    /// </summary>
    [Parameter]
    public RenderFragment? FooterContent { get; set; }

    /// <summary>
    /// Mostrar footer.
    /// </summary>
    [Parameter]
    public bool ShowFooter { get; set; }

    /// <summary>
    /// Sección colapsada.
    /// </summary>
    [Parameter]
    public bool IsCollapsed { get; set; }

    /// <summary>
    /// Evento cuando cambia el estado colapsado.
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsCollapsedChanged { get; set; }

    /// <summary>
    /// Contenido de la sección.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Clase CSS adicional.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos CSS adicionales.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Atributos adicionales.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The parameter replaces the local state only when the parent changes it, so a parent re-render
    /// with the same stale value does not undo a toggle made here.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsCollapsed != _lastIsCollapsedParameter)
        {
            _isCollapsed = _lastIsCollapsedParameter = IsCollapsed;
        }
    }

    /// <summary>
    /// The root carries is-collapsed or is-expanded; the content div is removed from the DOM when
    /// collapsed, not just hidden.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetSectionClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (ShowHeader)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-navigation-section-header");
            // The whole header is the toggle target; role, tabindex and the key handler make it
            // reachable and operable by keyboard like a button.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapsedAsync));
            builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownAsync));
            builder.AddAttribute(8, "role", "button");
            builder.AddAttribute(9, "tabindex", "0");
            // A string: Blazor renders a bool attribute empty when true and drops it when false.
            builder.AddAttribute(10, "aria-expanded", _isCollapsed ? "false" : "true");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-navigation-section-header-content");

            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "neo-navigation-section-title");
                builder.AddContent(15, Title);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "neo-navigation-section-description");
                builder.AddContent(18, Description);
                builder.CloseElement();
            }

            builder.CloseElement();

            if (HeaderActions != null)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "neo-navigation-section-header-actions");
                // Stops clicks and keys in the header actions from bubbling to the header, so using
                // an action does not also collapse or expand the section.
                builder.AddEventStopPropagationAttribute(21, "onclick", true);
                builder.AddEventStopPropagationAttribute(34, "onkeydown", true);
                builder.AddContent(22, HeaderActions);
                builder.CloseElement();
            }

            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "neo-navigation-section-expand-icon");
            builder.AddAttribute(25, "aria-hidden", "true");
            builder.OpenComponent<NeoIcon>(26);
            // Icon follows the local state, so it changes at once on toggle without waiting for
            // the parent.
            builder.AddComponentParameter(27, "Name", _isCollapsed ? "chevron-right" : "chevron-down");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        // Collapsed content is not rendered at all, so any state in child components is lost when
        // the section collapses.
        if (!_isCollapsed)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "neo-navigation-section-content");
            builder.AddContent(30, ChildContent);
            builder.CloseElement();
        }

        // The footer needs both the flag and content, and it stays visible while the section is
        // collapsed.
        if (ShowFooter && FooterContent != null)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "neo-navigation-section-footer");
            builder.AddContent(33, FooterContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Exactly one of is-collapsed or is-expanded is always present; show-footer follows the flag
    /// even when FooterContent is null.
    /// </summary>
    private string GetSectionClasses()
    {
        var classes = new List<string> { "neo-navigation-section" };

        if (!string.IsNullOrWhiteSpace(Title))
        {
            classes.Add("has-title");
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            classes.Add("has-description");
        }

        if (_isCollapsed)
        {
            classes.Add("is-collapsed");
        }
        else
        {
            classes.Add("is-expanded");
        }

        if (ShowHeader)
        {
            classes.Add("show-header");
        }

        if (ShowFooter)
        {
            classes.Add("show-footer");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    private async Task ToggleCollapsedAsync()
    {
        // Flipped locally first so the section toggles even without a bound IsCollapsedChanged;
        // the parent then gets the new value.
        _isCollapsed = !_isCollapsed;
        await IsCollapsedChanged.InvokeAsync(_isCollapsed);
    }

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        // Enter and Space match native button activation; "Spacebar" covers older browsers that
        // report the space key under that name.
        if (args.Key == "Enter" || args.Key == " " || args.Key == "Spacebar")
        {
            await ToggleCollapsedAsync();
        }
    }
}
