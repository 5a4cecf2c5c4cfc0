/*
 * Renders a titled block of recent navigation entries. It has an optional header with title,
 * description and an action slot, then a content area. The content is either ItemTemplate applied
 * to each element of ItemsSource or ChildContent, and an empty-state message replaces it when
 * neither supplies anything. HasItems decides both the content branch in BuildRenderTree and the
 * has-items class from GetClasses, so markup and classes agree within one render. All state comes
 * from parameters; the component keeps no fields of its own.
 */
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Contenedor de elementos recientes para navegación.
/// </summary>
public class NeoNavigationRecentItems : ComponentBase
{

    /// <summary>
    /// Título del bloque de recientes.
    /// </summary>
    [Parameter]
    public string? Title { get; set; } = "Recientes";

    /// <summary>
    /// Descripción del bloque de recientes.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Contenido de acciones del encabezado.
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    /// <summary>
    /// Fuente de elementos.
    /// </summary>
    [Parameter]
    public IEnumerable<object>? ItemsSource { get; set; }

    /// <summary>
    /// Plantilla de renderizado de elementos.
    /// </summary>
    [Parameter]
    public RenderFragment<object>? ItemTemplate { get; set; }

    /// <summary>
    /// Contenido directo.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Texto vacío.
    /// </summary>
    [Parameter]
    public string? EmptyText { get; set; } = "No hay elementos recientes.";

    /// <summary>
    /// Mostrar encabezado.
    /// </summary>
    [Parameter]
    public bool ShowHeader { get; set; } = true;

    /// <summary>
    /// Mostrar estado vacío.
    /// </summary>
    [Parameter]
    public bool ShowEmptyState { get; set; } = true;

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
    /// Indica si hay elementos.
    /// </summary>
    public bool HasItems => ItemsSource?.Any() == true || ChildContent != null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Root wrapper. Unmatched attributes captured from the caller are splatted onto it after
        // class and style.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // When ShowHeader is false the whole header is skipped, HeaderActions included. Title and
        // Description still add their has-title and has-description classes in GetClasses.
        if (ShowHeader)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-navigation-recent-items-header");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-navigation-recent-items-header-content");

            // Title defaults to "Recientes", so this span appears unless the caller passes null,
            // empty or whitespace.
            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "neo-navigation-recent-items-title");
                builder.AddContent(10, Title);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "neo-navigation-recent-items-description");
                builder.AddContent(13, Description);
                builder.CloseElement();
            }

            builder.CloseElement();

            // The actions container is a sibling of the header-content div, not nested in it, so
            // styling can place it apart from the text.
            if (HeaderActions != null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "neo-navigation-recent-items-header-actions");
                builder.AddContent(16, HeaderActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "neo-navigation-recent-items-content");

        // HasItems is true when ItemsSource has at least one element or ChildContent is set. Any()
        // enumerates the source, and the foreach below enumerates it again.
        if (HasItems)
        {
            // The template path needs both ItemsSource and ItemTemplate, and then ChildContent is
            // ignored. For example, three items plus a template render three template outputs in
            // source order.
            if (ItemsSource != null && ItemTemplate != null)
            {
                foreach (var item in ItemsSource)
                {
                    // Every item shares sequence 19. Items are emitted in enumeration order
                    // without keys.
                    builder.AddContent(19, ItemTemplate(item));
                }
            }
            else
            {
                builder.AddContent(20, ChildContent);
            }
        }
        else if (ShowEmptyState)
        {
            // Reached only when HasItems is false and ShowEmptyState is true. With ShowEmptyState
            // false the content div stays empty.
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "neo-navigation-recent-items-empty");
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "neo-navigation-recent-items-empty-text");
            // EmptyText defaults to "No hay elementos recientes.". A null value still produces the
            // span, just with no text.
            builder.AddContent(25, EmptyText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds a space-separated class list. For example, with default parameters, ChildContent set
    /// and Class "x", it returns "neo-navigation-recent-items has-title show-header
    /// show-empty-state has-items x".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-navigation-recent-items" };

        if (!string.IsNullOrWhiteSpace(Title))
        {
            classes.Add("has-title");
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            classes.Add("has-description");
        }

        if (ShowHeader)
        {
            classes.Add("show-header");
        }

        if (ShowEmptyState)
        {
            classes.Add("show-empty-state");
        }

        // Mirrors the branch taken in BuildRenderTree.
        if (HasItems)
        {
            classes.Add("has-items");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            // Class is appended verbatim, so it may carry several space-separated classes.
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }
}
