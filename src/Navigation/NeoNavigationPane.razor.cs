using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Panel lateral de navegación lógica del UiKit.
/// </summary>
public class NeoNavigationPane : ComponentBase
{
    private readonly string _contentId =
        $"neo-navigation-pane-content-{Guid.NewGuid():N}";
    private bool _isOpen;
    private bool _lastIsOpenParameter;

    /// <summary>
    /// Indica si el panel está abierto.
    /// </summary>
    [Parameter]
    public bool IsOpen { get; set; } = false;

    /// <summary>
    /// Callback para two-way binding del estado del panel.
    /// </summary>
    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    /// <summary>
    /// Título visible del panel.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Contenido principal del panel.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Contenido opcional en el encabezado del panel.
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderTemplate { get; set; }

    /// <summary>
    /// Contenido opcional para acciones en el encabezado del panel.
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderActionsTemplate { get; set; }

    /// <summary>
    /// Posición lógica del panel.
    /// </summary>
    [Parameter]
    public NeoNavigationPanePosition Position { get; set; } =
        NeoNavigationPanePosition.Left;

    /// <summary>
    /// Modo de despliegue del panel.
    /// </summary>
    [Parameter]
    public NeoNavigationPaneDisplayMode DisplayMode { get; set; } =
        NeoNavigationPaneDisplayMode.Push;

    /// <summary>
    /// Ancho visible cuando el panel está abierto.
    /// </summary>
    [Parameter]
    public string Width { get; set; } = "320px";

    /// <summary>
    /// Ancho visible cuando el panel está colapsado.
    /// Debe conservar el botón toggle visible.
    /// </summary>
    [Parameter]
    public string CollapsedWidth { get; set; } = "48px";

    /// <summary>
    /// Ancho mínimo permitido.
    /// </summary>
    [Parameter]
    public string MinWidth { get; set; } = "280px";

    /// <summary>
    /// Ancho máximo permitido.
    /// </summary>
    [Parameter]
    public string MaxWidth { get; set; } = "480px";

    /// <summary>
    /// Texto o descripción visible del botón toggle.
    /// También se usa como tooltip/aria-label.
    /// </summary>
    [Parameter]
    public string? ToggleTooltip { get; set; }

    /// <summary>
    /// Indica si el panel está deshabilitado.
    /// No permite interacción normal.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; } = false;

    /// <summary>
    /// Indica si se debe mostrar el botón toggle.
    /// </summary>
    [Parameter]
    public bool ShowToggle { get; set; } = true;

    /// <summary>
    /// Indica si se debe mostrar el botón de colapso.
    /// </summary>
    [Parameter]
    public bool ShowCollapseButton { get; set; } = true;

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
    /// An explicit ToggleTooltip is used for both states; otherwise the text flips between collapse
    /// and expand. A whitespace Title is still inserted as is.
    /// </summary>
    private string EffectiveToggleTooltip =>
        ToggleTooltip ??
        (_isOpen
            ? $"Contraer {Title ?? "panel"}"
            : $"Expandir {Title ?? "panel"}");

    /// <summary>
    /// Only Left is checked, so any other position value gets the right-hand icons.
    /// </summary>
    private string RailIcon =>
        Position == NeoNavigationPanePosition.Left
            ? "panel-left"
            : "panel-right";

    private string CollapseIcon =>
        Position == NeoNavigationPanePosition.Left
            ? "chevron-left"
            : "chevron-right";

    /// <summary>
    /// The parameter replaces the local state only when the parent changes it, so a parent re-render
    /// with the same stale value does not undo a toggle made here.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen != _lastIsOpenParameter)
        {
            _isOpen = _lastIsOpenParameter = IsOpen;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", GetPaneClasses());
        builder.AddAttribute(2, "style", GetPaneStyle());
        builder.AddAttribute(3, "role", "complementary");
        builder.AddAttribute(4, "aria-label", Title ?? "Navegación");
        builder.AddMultipleAttributes(5, AdditionalAttributes);

        // The collapsed rail and the open header/content use disjoint sequence ranges, so toggling
        // swaps the subtrees wholesale. The content, with its ChildContent, is not rendered at all
        // while collapsed, so child component state is lost on collapse.
        if (!_isOpen)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-navigation-pane-rail");
            if (ShowToggle)
            {
                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "type", "button");
                builder.AddAttribute(10, "class", "neo-navigation-pane-rail-toggle");
                // Blazor omits the disabled attribute when false; ToggleAsync still checks
                // Disabled in case a click arrives anyway.
                builder.AddAttribute(11, "disabled", Disabled);
                builder.AddAttribute(12, "title", EffectiveToggleTooltip);
                builder.AddAttribute(13, "aria-label", EffectiveToggleTooltip);
                builder.AddAttribute(14, "aria-expanded", "false");
                // Points at the content id even though that element only exists while the pane is
                // open.
                builder.AddAttribute(15, "aria-controls", _contentId);
                builder.AddAttribute(16, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
                builder.OpenComponent<NeoIcon>(17);
                builder.AddComponentParameter(18, "Name", RailIcon);
                builder.AddComponentParameter(19, "Size", 18);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "neo-navigation-pane-header");
            if (ShowCollapseButton)
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "type", "button");
                builder.AddAttribute(24, "class", "neo-navigation-pane-collapse");
                builder.AddAttribute(25, "disabled", Disabled);
                builder.AddAttribute(26, "title", EffectiveToggleTooltip);
                builder.AddAttribute(27, "aria-label", EffectiveToggleTooltip);
                builder.AddAttribute(28, "aria-expanded", "true");
                builder.AddAttribute(29, "aria-controls", _contentId);
                builder.AddAttribute(30, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
                builder.OpenComponent<NeoIcon>(31);
                builder.AddComponentParameter(32, "Name", CollapseIcon);
                builder.AddComponentParameter(33, "Size", 16);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "neo-navigation-pane-title");
            if (HeaderTemplate is not null)
            {
                builder.AddContent(36, HeaderTemplate);
            }
            else if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.AddContent(37, Title);
            }
            builder.CloseElement();

            if (HeaderActionsTemplate is not null)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "neo-navigation-pane-header-actions");
                builder.AddContent(40, HeaderActionsTemplate);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Literal whitespace between header and content, kept so spacing matches
            // markup-authored output.
            builder.AddMarkupContent(41, "\n        ");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "id", _contentId);
            builder.AddAttribute(44, "class", "neo-navigation-pane-content");
            builder.AddContent(45, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Flips the local state so the pane toggles without two-way binding.
    /// </summary>
    private async Task ToggleAsync()
    {
        if (Disabled)
        {
            return;
        }

        _isOpen = !_isOpen;
        await IsOpenChanged.InvokeAsync(_isOpen);
    }

    private string GetPaneClasses()
    {
        var classes = new List<string>
        {
            "neo-navigation-pane",
            _isOpen
                ? "neo-navigation-pane--open"
                : "neo-navigation-pane--collapsed",
            Position == NeoNavigationPanePosition.Left
                ? "neo-navigation-pane--left"
                : "neo-navigation-pane--right"
        };

        if (Disabled)
        {
            classes.Add("neo-navigation-pane--disabled");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Sizes are passed as CSS custom properties for the stylesheet to use. They are not validated,
    /// so any CSS length works. The caller's Style is appended last, so it can redefine these
    /// variables.
    /// </summary>
    private string GetPaneStyle()
    {
        var styles = new List<string>
        {
            $"--neo-navigation-pane-width:{Width}",
            $"--neo-navigation-pane-collapsed-width:{CollapsedWidth}",
            $"--neo-navigation-pane-min-width:{MinWidth}",
            $"--neo-navigation-pane-max-width:{MaxWidth}"
        };

        if (!string.IsNullOrWhiteSpace(Style))
        {
            styles.Add(Style);
        }

        // Joined with ";" without a trailing one, so a Style ending in ";" yields a harmless empty
        // declaration.
        return string.Join(";", styles);
    }
}
