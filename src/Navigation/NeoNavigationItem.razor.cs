/*
 * Renders one navigation entry inside an outer div that carries the wrapper classes, the style,
 * any extra attributes and a data-level value. The entry itself is an anchor when Href has
 * non-whitespace text, and a div acting as a button otherwise. GetItemClasses turns the boolean
 * parameters into CSS classes, and RenderItemContent fills the entry unless ChildContent replaces
 * it. Mouse clicks, and Enter or Space on the div form, all go through HandleClickAsync, which
 * ignores disabled items, raises OnClick and then reports selection. A FluentTooltip is linked to
 * the entry by element id when there is text and either compact mode or an explicit Tooltip.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Representa un item individual de navegación.
/// Puede mostrarse en modo expandido o compacto.
/// </summary>
public class NeoNavigationItem : ComponentBase
{
    /// <summary>
    /// Texto del item.
    /// También se usa como aria-label.
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// Texto secundario o descripción breve del item.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Texto adicional para tooltip o descripción más detallada.
    /// </summary>
    [Parameter]
    public string? Tooltip { get; set; }

    /// <summary>
    /// Nombre o clave del ícono.
    /// </summary>
    [Parameter]
    public string? IconKey { get; set; }

    /// <summary>
    /// Texto corto para indicadores laterales, por ejemplo "Nuevo", "3", "Beta".
    /// </summary>
    [Parameter]
    public string? BadgeText { get; set; }

    /// <summary>
    /// Texto secundario para modo expandido.
    /// </summary>
    [Parameter]
    public string? SecondaryText { get; set; }

    /// <summary>
    /// Nivel jerárquico del item.
    /// 1 = principal, 2 = secundario, 3 = favorito, etc.
    /// </summary>
    [Parameter]
    public int Level { get; set; }

    /// <summary>
    /// Indica si el item está seleccionado.
    /// </summary>
    [Parameter]
    public bool IsSelected { get; set; }

    /// <summary>
    /// Indica si el item debe verse en modo compacto.
    /// </summary>
    [Parameter]
    public bool IsCompact { get; set; }

    /// <summary>
    /// Indica si el item tiene hijos.
    /// </summary>
    [Parameter]
    public bool HasChildren { get; set; }

    /// <summary>
    /// Indica si el item está expandido.
    /// </summary>
    [Parameter]
    public bool IsExpanded { get; set; }

    /// <summary>
    /// Indica si debe mostrarse un indicador de expansión.
    /// </summary>
    [Parameter]
    public bool ShowChevron { get; set; }

    /// <summary>
    /// Indica si el item representa un favorito.
    /// </summary>
    [Parameter]
    public bool IsFavorite { get; set; }

    /// <summary>
    /// Indica si el item representa una entrada reciente.
    /// </summary>
    [Parameter]
    public bool IsRecent { get; set; }

    /// <summary>
    /// URL de navegación.
    /// Si está vacío, se maneja como botón.
    /// </summary>
    [Parameter]
    public string? Href { get; set; }

    /// <summary>
    /// Indica si el item está deshabilitado.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Callback ejecutado al hacer click.
    /// </summary>
    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    /// <summary>
    /// Callback para two-way binding del estado seleccionado.
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsSelectedChanged { get; set; }

    /// <summary>
    /// Clases CSS adicionales.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos CSS adicionales.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Atributos HTML adicionales.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Contenido personalizado.
    /// Si se usa, reemplaza el renderizado automático.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Blazor leaves out an attribute whose value is boolean false, so ARIA gets an explicit "true"
    /// or "false" string instead.
    /// </summary>
    private string AriaDisabledValue => Disabled ? "true" : "false";

    private string TooltipAnchorId => _generatedTooltipAnchorId;

    /// <summary>
    /// Created once per component instance, so the id stays the same across re-renders and the
    /// tooltip's Anchor keeps matching the element. The N format gives 32 hex digits without
    /// hyphens.
    /// </summary>
    private readonly string _generatedTooltipAnchorId =
        $"neo-navigation-item-{Guid.NewGuid():N}";

    /// <summary>
    /// Tooltip wins when it has non-whitespace text; otherwise Description is used, which may be
    /// null. Example: Tooltip " " and Description "Reports" gives "Reports".
    /// </summary>
    private string? TooltipDescription =>
        !string.IsNullOrWhiteSpace(Tooltip)
            ? Tooltip
            : Description;

    /// <summary>
    /// Text is required. In expanded mode only an explicit Tooltip turns the tooltip on;
    /// Description alone does not. Example: IsCompact false, Tooltip null and Description "x" give
    /// false.
    /// </summary>
    private bool ShouldShowTooltip =>
        !string.IsNullOrWhiteSpace(Text) &&
        (IsCompact || !string.IsNullOrWhiteSpace(Tooltip));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An Href made only of whitespace counts as no link, so the button-like div branch is
        // used.
        var isLink = !string.IsNullOrWhiteSpace(Href);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetWrapperClasses());
        builder.AddAttribute(2, "style", Style);
        // These attributes come after class and style, so a captured class or style replaces the
        // computed one. The data-level added next overrides any captured data-level.
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        // Level is written as-is; it defaults to 0 when not set.
        builder.AddAttribute(4, "data-level", Level);

        if (isLink)
        {
            builder.OpenElement(5, "a");
            builder.AddAttribute(6, "href", Href);
            builder.AddAttribute(7, "class", GetItemClasses());
            builder.AddAttribute(8, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickAsync));
            // The browser's navigation is prevented only while Disabled is set, so a disabled link
            // does not follow its href even though the click handler is still attached.
            builder.AddEventPreventDefaultAttribute(9, "onclick", Disabled);
            // A tabindex of -1 takes a disabled item out of the Tab order while keeping it
            // focusable from script.
            builder.AddAttribute(10, "tabindex", Disabled ? -1 : 0);
            builder.AddAttribute(11, "aria-disabled", AriaDisabledValue);
            builder.AddAttribute(12, "aria-label", Text);
            builder.AddAttribute(13, "aria-description", TooltipDescription);
            // The id is set only when a tooltip will be rendered; a null value makes Blazor leave
            // the attribute out.
            builder.AddAttribute(14, "id", ShouldShowTooltip ? TooltipAnchorId : null);
            builder.AddContent(15, RenderItemContent());
            builder.CloseElement();
        }
        else
        {
            // A div is not keyboard-activatable by itself, so this branch adds role="button" and
            // its own keydown handler, which the anchor branch does not have.
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", GetItemClasses());
            builder.AddAttribute(18, "role", "button");
            builder.AddAttribute(19, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickAsync));
            builder.AddAttribute(20, "onkeydown",
                EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownAsync));
            builder.AddAttribute(21, "tabindex", Disabled ? -1 : 0);
            builder.AddAttribute(22, "aria-disabled", AriaDisabledValue);
            builder.AddAttribute(23, "aria-label", Text);
            builder.AddAttribute(24, "aria-description", TooltipDescription);
            builder.AddAttribute(25, "id", ShouldShowTooltip ? TooltipAnchorId : null);
            builder.AddContent(26, RenderItemContent());
            builder.CloseElement();
        }

        // The tooltip is rendered as a sibling of the item inside the wrapper and finds its target
        // through the shared id.
        if (ShouldShowTooltip)
        {
            builder.OpenComponent<FluentTooltip>(27);
            builder.AddComponentParameter(28, "Anchor", TooltipAnchorId);
            builder.AddComponentParameter(29, "Position", TooltipPosition.Left);
            builder.AddComponentParameter(30, "AriaLabel", Text);
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenElement(32, "div");
                tooltip.AddAttribute(33, "class", "neo-navigation-item-tooltip");
                tooltip.OpenElement(34, "strong");
                tooltip.AddContent(35, Text);
                tooltip.CloseElement();
                // The description line appears only when TooltipDescription has text, so a tooltip
                // can show just the bold title.
                if (!string.IsNullOrWhiteSpace(TooltipDescription))
                {
                    tooltip.OpenElement(36, "span");
                    tooltip.AddContent(37, TooltipDescription);
                    tooltip.CloseElement();
                }
                tooltip.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Example: Disabled true and Class "x" give "neo-navigation-item-wrapper
    /// neo-navigation-item-wrapper--disabled x".
    /// </summary>
    private string GetWrapperClasses()
    {
        var classes = new List<string>
        {
            "neo-navigation-item-wrapper"
        };

        if (Disabled)
        {
            classes.Add("neo-navigation-item-wrapper--disabled");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Classes are added in a fixed order, and the level class is always added. Example:
    /// IsSelected, IsCompact and Level 2 give "neo-navigation-item selected compact level-2".
    /// </summary>
    private string GetItemClasses()
    {
        var classes = new List<string>
        {
            "neo-navigation-item"
        };

        if (IsSelected)
        {
            classes.Add("selected");
        }

        if (IsCompact)
        {
            classes.Add("compact");
        }

        if (Disabled)
        {
            classes.Add("disabled");
        }

        if (IsExpanded)
        {
            classes.Add("expanded");
        }

        if (HasChildren)
        {
            classes.Add("has-children");
        }

        if (IsFavorite)
        {
            classes.Add("favorite");
        }

        if (IsRecent)
        {
            classes.Add("recent");
        }

        classes.Add($"level-{Level}");

        return string.Join(" ", classes);
    }

    /// <summary>
    /// The fragment reads the parameters when it renders. When ChildContent is set, it replaces
    /// everything else here, including the icon, badge, chevron and favorite star.
    /// </summary>
    private RenderFragment RenderItemContent() => builder =>
    {
        if (ChildContent is not null)
        {
            builder.AddContent(0, ChildContent);
            return;
        }

        if (!string.IsNullOrWhiteSpace(IconKey))
        {
            builder.OpenComponent<NeoIcon>(1);
            builder.AddAttribute(2, nameof(NeoIcon.Name), IconKey);
            builder.AddAttribute(3, nameof(NeoIcon.Class), "neo-navigation-item-icon");
            builder.CloseComponent();
        }
        // The content span is emitted even when Text, Description and SecondaryText are all empty.
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "neo-navigation-item-content");
        if (!string.IsNullOrWhiteSpace(Text))
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "neo-navigation-item-text");
            builder.AddContent(14, Text);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "neo-navigation-item-description");
            builder.AddContent(17, Description);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(SecondaryText))
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "neo-navigation-item-secondary");
            builder.AddContent(20, SecondaryText);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(BadgeText))
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "neo-navigation-item-badge");
            builder.AddContent(23, BadgeText);
            builder.CloseElement();
        }

        // The chevron needs both ShowChevron and HasChildren. IsExpanded picks down or right; the
        // item does not toggle expansion itself.
        if (ShowChevron && HasChildren)
        {
            builder.OpenComponent<NeoIcon>(24);
            builder.AddAttribute(25, nameof(NeoIcon.Name), 
                IsExpanded ? "chevron-down" : "chevron-right");
            builder.AddAttribute(26, nameof(NeoIcon.Class), 
                "neo-navigation-item-chevron");
            builder.CloseComponent();
        }

        if (IsFavorite)
        {
            builder.OpenComponent<NeoIcon>(27);
            builder.AddAttribute(28, nameof(NeoIcon.Name), "star");
            builder.AddAttribute(29, nameof(NeoIcon.Alt), "Favorito");
            builder.AddAttribute(30, nameof(NeoIcon.Class), 
                "neo-navigation-item-favorite-star");
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// OnClick runs first. Then IsSelectedChanged is raised with true only if the item is not
    /// already selected. It never sends false, so deselecting is left to the parent. IsSelected
    /// changes only when the parent passes a new value back.
    /// </summary>
    private async Task HandleClickAsync(MouseEventArgs args)
    {
        if (Disabled)
        {
            return;
        }

        await OnClick.InvokeAsync(args);

        if (!IsSelected)
        {
            await IsSelectedChanged.InvokeAsync(true);
        }
    }

    /// <summary>
    /// Keyboard activation passes an empty MouseEventArgs, so OnClick handlers get default
    /// coordinates and buttons in that case. "Spacebar" is the key name some older browsers report
    /// for the space key.
    /// </summary>
    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        if (Disabled)
        {
            return;
        }

        if (args.Key == "Enter" || args.Key == " " || args.Key == "Spacebar")
        {
            await HandleClickAsync(new MouseEventArgs());
        }
    }
}
