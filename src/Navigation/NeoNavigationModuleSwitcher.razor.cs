using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Switcher de módulos para el panel de navegación.
/// Muestra el módulo actual y permite expandir para cambiar entre módulos.
/// </summary>
public class NeoNavigationModuleSwitcher : ComponentBase
{
    /// <summary>
    /// Holds the expanded state locally so the header can toggle even when the parent does not bind
    /// IsExpandedChanged.
    /// </summary>
    private bool _isExpanded;
    private bool _lastIsExpandedParameter;

    /// <summary>
    /// Texto del módulo actual.
    /// </summary>
    [Parameter]
    public string? CurrentModuleText { get; set; }

    /// <summary>
    /// Texto secundario o descripción del módulo actual.
    /// </summary>
    [Parameter]
    public string? CurrentModuleDescription { get; set; }

    /// <summary>
    /// Indica si el switcher está expandido.
    /// </summary>
    [Parameter]
    public bool IsExpanded { get; set; }

    /// <summary>
    /// Callback para two-way binding del estado expandido.
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsExpandedChanged { get; set; }

    /// <summary>
    /// Callback ejecutado al hacer click en el encabezado.
    /// </summary>
    [Parameter]
    public EventCallback HeaderClicked { get; set; }

    /// <summary>
    /// Indica si el switcher tiene items para mostrar.
    /// </summary>
    public bool HasItems => ItemsSource is not null || ChildContent is not null;

    /// <summary>
    /// Items disponibles en el switcher.
    /// </summary>
    [Parameter]
    public IEnumerable<object>? ItemsSource { get; set; }

    /// <summary>
    /// Template para cada item disponible.
    /// </summary>
    [Parameter]
    public RenderFragment<object>? ItemTemplate { get; set; }

    /// <summary>
    /// Texto cuando no hay items disponibles.
    /// </summary>
    [Parameter]
    public string EmptyText { get; set; } = "No hay módulos disponibles.";

    /// <summary>
    /// Contenido personalizado para items disponibles.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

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
    /// Descripción del switcher.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Indica si se debe mostrar el chevron de expansión.
    /// </summary>
    [Parameter]
    public bool ShowChevron { get; set; } = true;

    /// <summary>
    /// The parameter replaces the local state only when the parent changes it, so a parent re-render
    /// with the same stale value does not undo a toggle made here.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsExpanded != _lastIsExpandedParameter)
        {
            _isExpanded = _lastIsExpandedParameter = IsExpanded;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-navigation-module-switcher-header");
        builder.AddAttribute(6, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpandedAsync));
        builder.AddAttribute(7, "onkeydown",
            EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownAsync));
        builder.AddAttribute(8, "role", "button");
        // Unlike NeoNavigationItem, the header has no disabled state and is always focusable.
        builder.AddAttribute(9, "tabindex", "0");
        builder.AddAttribute(10, "aria-expanded", _isExpanded ? "true" : "false");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "neo-navigation-module-switcher-header-content");
        if (!string.IsNullOrWhiteSpace(CurrentModuleText))
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "neo-navigation-module-switcher-current-text");
            builder.AddContent(15, CurrentModuleText);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(CurrentModuleDescription))
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "neo-navigation-module-switcher-current-description");
            builder.AddContent(18, CurrentModuleDescription);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (ShowChevron)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "neo-navigation-module-switcher-chevron");
            builder.AddAttribute(21, "aria-hidden", "true");
            builder.OpenComponent<NeoIcon>(22);
            builder.AddComponentParameter(23, "Name",
                _isExpanded ? "chevron-down" : "chevron-right");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        if (_isExpanded)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "neo-navigation-module-switcher-dropdown");
            if (HasItems)
            {
                // ItemsSource without ItemTemplate falls back to ChildContent, which renders
                // nothing if that is null, leaving an empty dropdown.
                if (ItemsSource is not null && ItemTemplate is not null)
                {
                    foreach (var item in ItemsSource)
                    {
                        // Every item reuses sequence 26; without @key, the diff matches items by
                        // position, so reordering ItemsSource updates in place rather than moving
                        // them.
                        builder.AddContent(26, ItemTemplate(item));
                    }
                }
                else
                {
                    builder.AddContent(27, ChildContent);
                }
            }
            else
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "neo-navigation-module-switcher-empty");
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "neo-navigation-module-switcher-empty-text");
                builder.AddContent(32, EmptyText);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-navigation-module-switcher"
        };

        if (!string.IsNullOrWhiteSpace(CurrentModuleText))
        {
            classes.Add("has-title");
        }

        if (!string.IsNullOrWhiteSpace(CurrentModuleDescription))
        {
            classes.Add("has-description");
        }

        if (_isExpanded)
        {
            classes.Add("is-expanded");
        }
        else
        {
            classes.Add("is-collapsed");
        }

        if (ShowChevron)
        {
            classes.Add("show-chevron");
        }

        if (HasItems)
        {
            classes.Add("has-items");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// The local toggle happens first so the re-render after the callbacks reflects the new state.
    /// IsExpandedChanged fires before HeaderClicked.
    /// </summary>
    private async Task ToggleExpandedAsync()
    {
        _isExpanded = !_isExpanded;
        await IsExpandedChanged.InvokeAsync(_isExpanded);
        await HeaderClicked.InvokeAsync();
    }

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        if (args.Key == "Enter" || args.Key == " " || args.Key == "Spacebar")
        {
            await ToggleExpandedAsync();
        }
    }
}
