namespace SolleVo.UiKit.Blazor.Components.Navigation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Categoría colapsible del sistema de navegación avanzada.
/// Se encarga del estado expandido y del anillo visual de selección del grupo padre.
/// Incluye soporte de teclado para navegación por categoría y por subentradas.
/// </summary>
public class NeoNavCategory : ComponentBase
{
    /// <summary>
    /// Datos de la categoría a renderizar.
    /// </summary>
    [Parameter]
    public NeoNavItemData Item { get; set; } = new();

    /// <summary>
    /// Clave actualmente seleccionada. Se usa para resaltar la categoría padre si contiene la selección.
    /// </summary>
    [Parameter]
    public string? SelectedKey { get; set; }

    /// <summary>
    /// Indica si esta categoría forma parte del item de navegación activo padre.
    /// </summary>
    [Parameter]
    public bool IsActive { get; set; } = false;

    /// <summary>
    /// Índice de esta categoría en la lista de items navegables del nivel actual.
    /// </summary>
    [Parameter]
    public int NavIndex { get; set; } = 0;

    /// <summary>
    /// Indica si el Nav host está expandido o colapsado (rail mode).
    /// </summary>
    [Parameter]
    public bool NavExpanded { get; set; } = true;

    /// <summary>
    /// Callback para navegación entre focos. direction: "next", "prev", "home", "end".
    /// </summary>
    [Parameter]
    public Func<string, string, Task>? OnNavigate { get; set; }

    /// <summary>
    /// Callback para mover el foco a una clave específica (ej. navegar a un hijo).
    /// El host es responsable de localizarla en el DOM y llamar a FocusAsync.
    /// </summary>
    [Parameter]
    public Func<string, Task>? OnFocusKey { get; set; }

    /// <summary>
    /// Callback generado cuando el usuario solicita abrir o seleccionar esta categoría.
    /// </summary>
    [Parameter]
    public Func<string, Task>? OnSelect { get; set; }

    /// <summary>
    /// Callback para alternar expansión/colapso dentro del host.
    /// </summary>
    [Parameter]
    public Func<NeoNavItemData, Task>? OnToggleGroup { get; set; }

    /// <summary>
    /// Callback para seleccionar una subentrada hija.
    /// El padre puede usarlo para notificar al host que se seleccionó un item anidado.
    /// </summary>
    [Parameter]
    public Func<string, Task>? OnChildSelect { get; set; }

    /// <summary>
    /// Descripción visual opcional.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Clave del subitem actualmente enfocado con flechas.
    /// Solo se usa cuando el foco está dentro del submenú de esta categoría.
    /// </summary>
    private string? _childActiveKey;

    /// <summary>
    /// Renders a wrapper holding the header button and, while open, the group of subitems. Sequence
    /// numbers are fixed per region so the renderer's diff matches elements across renders, so keep
    /// them stable when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetCategoryClasses());
        __builder.AddAttribute(2, "role", "none");

        __builder.OpenElement(3, "button");
        __builder.AddAttribute(4, "class", "neo-nav-category-btn");
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleToggle));
        __builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        __builder.AddAttribute(8, "type", "button");
        __builder.AddAttribute(9, "aria-expanded", Item.IsExpanded ? "true" : "false");
        __builder.AddAttribute(10, "aria-controls", SubitemsId);
        __builder.AddAttribute(11, "aria-disabled", Item.IsDisabled ? "true" : null);
        __builder.AddAttribute(12, "disabled", Item.IsDisabled);
        // Roving tabindex: only the active category is in the tab order, and the rest are reached
        // with arrow keys through the host.
        __builder.AddAttribute(13, "tabindex", IsActive ? 0 : -1);
        __builder.AddAttribute(14, "title", GetTooltip());
        __builder.AddAttribute(15, "data-tooltip", GetTooltip());
        __builder.AddAttribute(16, "data-nav-key", Item.Key);

        __builder.AddMarkupContent(17, """
            <span class="neo-nav-item-indicator" aria-hidden="true"></span>
            """);

        if (!string.IsNullOrWhiteSpace(Item.Icon))
        {
            __builder.OpenComponent<NeoIcon>(18);
            __builder.AddComponentParameter(19, "Name", Item.Icon);
            __builder.AddComponentParameter(20, "Class", "neo-nav-category-icon");
            __builder.CloseComponent();
        }

        // In rail mode only the icon is drawn. Text, badge and chevron are left out, and
        // GetTooltip supplies the label instead.
        if (NavExpanded)
        {
            __builder.OpenElement(21, "span");
            __builder.AddAttribute(22, "class", "neo-nav-category-text");
            __builder.AddContent(23, Item.Text);
            __builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(Item.Badge))
            {
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "neo-nav-item-badge");
                __builder.AddContent(26, Item.Badge);
                __builder.CloseElement();
            }

            __builder.AddMarkupContent(27, """<span class="neo-nav-category-chevron" aria-hidden="true"><svg width="12" height="12" viewBox="0 0 12 12" fill="none"><path d="M4.65 2.65a.5.5 0 0 0 0 .7L7.28 6 4.65 8.65a.5.5 0 1 0 .7.7l3-3a.5.5 0 0 0 0-.7l-3-3a.5.5 0 0 0-.7 0Z" fill="currentColor"></path></svg></span>""");
        }

        __builder.CloseElement();

        // Subentradas — solo cuando expandido y el nav host también lo está
        if (Item.IsExpanded && Item.HasChildren && NavExpanded)
        {
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "id", SubitemsId);
            __builder.AddAttribute(30, "class", "neo-nav-subitems");
            __builder.AddAttribute(31, "role", "group");
            __builder.AddAttribute(32, "aria-label", Item.Text);

            // The index counts visible children only, matching the list HandleChildKeyDown
            // rebuilds, so positions agree when some children are hidden.
            var childVisibleIdx = -1;
            foreach (var child in GetVisibleChildren())
            {
                childVisibleIdx++;
                // A child without a Key is identified by its Text. That value drives selection,
                // roving focus and data-nav-key.
                var childKey = ChildKey(child);
                var childSelected = childKey == SelectedKey;
                var childIsActive = childKey == _childActiveKey;

                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", GetChildClasses(child));

                __builder.OpenElement(35, "button");
                __builder.AddAttribute(36, "class", "neo-nav-subitem-btn");

                // Copied per iteration so each handler keeps its own child's position.
                var capturedChildIdx = childVisibleIdx;
                __builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleChildClick(childKey)));
                __builder.AddAttribute(38, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => HandleChildKeyDown(e, childKey, capturedChildIdx)));
                __builder.AddAttribute(40, "type", "button");
                __builder.AddAttribute(41, "aria-current", childSelected ? "page" : null);
                __builder.AddAttribute(42, "aria-disabled", child.IsDisabled ? "true" : null);
                __builder.AddAttribute(43, "disabled", child.IsDisabled);
                // Subitems stay out of the tab order until arrow navigation marks one of them
                // active.
                __builder.AddAttribute(44, "tabindex", childIsActive ? 0 : -1);
                __builder.AddAttribute(45, "data-nav-key", childKey);

                __builder.AddMarkupContent(46, """
            <span class="neo-nav-item-indicator" aria-hidden="true"></span>
            """);

                if (!string.IsNullOrWhiteSpace(child.Icon))
                {
                    __builder.OpenComponent<NeoIcon>(47);
                    __builder.AddComponentParameter(48, "Name", child.Icon);
                    __builder.AddComponentParameter(49, "Class", "neo-nav-subitem-icon");
                    __builder.CloseComponent();
                }

                __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "neo-nav-subitem-text");
                __builder.AddContent(52, child.Text);
                __builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(child.Badge))
                {
                    __builder.OpenElement(53, "span");
                    __builder.AddAttribute(54, "class", "neo-nav-item-badge");
                    __builder.AddContent(55, child.Badge);
                    __builder.CloseElement();
                }

                __builder.CloseElement(); // button
                __builder.CloseElement(); // neo-nav-subitem wrapper
            }

            __builder.CloseElement(); // neo-nav-subitems
        }

        __builder.CloseElement(); // neo-nav-category
    }

    /// <summary>
    /// This id links aria-controls to the group, so it resolves only while Item.Key is unique among
    /// the categories on the page.
    /// </summary>
    private string SubitemsId => $"neo-nav-subitems-{Item.Key}";

    /// <summary>
    /// Yields children with IsVisible in their original order. A null Children list gives an empty
    /// sequence.
    /// </summary>
    /// <summary>
    /// A subitem goes by its Key, or by its Text when it has no Key.
    /// </summary>
    private static string ChildKey(NeoNavItemData child) => child.Key ?? child.Text;

    private IEnumerable<NeoNavItemData> GetVisibleChildren()
    {
        if (Item.Children is null)
        {
            yield break;
        }

        foreach (var child in Item.Children)
        {
            if (child.IsVisible)
            {
                yield return child;
            }
        }
    }

    private async Task HandleToggle()
    {
        // Disabled categories ignore both clicks and the Enter and Space keys routed here.
        if (Item.IsDisabled)
        {
            return;
        }

        // En modo colapsado, un grupo con hijos se selecciona directamente
        if (!NavExpanded && Item.HasChildren)
        {
            if (OnSelect is not null)
            {
                await OnSelect(Item.Key);
            }
            return;
        }

        // The expanded state belongs to the host, and this component only asks for a toggle
        // through the callback.
        if (OnToggleGroup is not null)
        {
            await OnToggleGroup(Item);
        }
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (Item.IsDisabled)
        {
            return;
        }

        // Enter and Space reach HandleToggle through the button's own click; NeoNav blocks the
        // browser default of the arrow, Home and End keys.
        switch (args.Key)
        {
            case "ArrowRight":
                // Expandir si está colapsado
                if (!Item.IsExpanded && NavExpanded && OnToggleGroup is not null)
                {
                    await OnToggleGroup(Item);
                }
                break;

            case "ArrowLeft":
                // Colapsar si está expandido; si ya está colapsado, mover al anterior
                if (Item.IsExpanded && NavExpanded && OnToggleGroup is not null)
                {
                    await OnToggleGroup(Item);
                }
                else if (OnNavigate is not null)
                {
                    await OnNavigate(Item.Key, "prev");
                }
                break;

            case "ArrowDown":
                // Si está expandido y tiene hijos visibles, mover al primer hijo visible
                if (Item.IsExpanded && NavExpanded && Item.HasChildren)
                {
                    // Focus goes to the first child that is both visible and enabled. When there
                    // is none, execution falls through to the host's "next".
                    var visibleChildren = GetVisibleChildren().Where(c => c.IsEnabled).ToList();
                    if (visibleChildren.Count > 0)
                    {
                        _childActiveKey = ChildKey(visibleChildren[0]);
                        if (OnFocusKey is not null)
                        {
                            await OnFocusKey(_childActiveKey!);
                        }
                        break;
                    }
                }
                // Si está colapsado o sin hijos, mover al siguiente nivel principal
                if (OnNavigate is not null)
                {
                    await OnNavigate(Item.Key, "next");
                }
                break;

            case "ArrowUp":
                if (OnNavigate is not null)
                {
                    await OnNavigate(Item.Key, "prev");
                }
                break;

            case "Home":
                if (OnNavigate is not null)
                {
                    await OnNavigate(Item.Key, "home");
                }
                break;

            case "End":
                if (OnNavigate is not null)
                {
                    await OnNavigate(Item.Key, "end");
                }
                break;
        }
    }

    private async Task HandleChildClick(string childKey)
    {
        if (OnChildSelect is not null)
        {
            await OnChildSelect(childKey);
        }
    }

    /// <summary>
    /// Maneja la navegación por teclado dentro del submenú de esta categoría.
    /// ArrowDown/ArrowUp mueven el foco entre hijos visibles.
    /// En el último hijo visible, ArrowDown delega la navegación al host ("next").
    /// En el primer hijo, ArrowUp vuelve a la categoría padre.
    /// ArrowLeft limpia el estado del subitem activo.
    /// Home/End mueven al primero y último hijo visible respectivamente.
    /// </summary>
    private async Task HandleChildKeyDown(KeyboardEventArgs args, string childKey, int childIdx)
    {
        // Rebuilt on every keystroke so childIdx refers to the current visible order.
        var visibleChildren = GetVisibleChildren().ToList();

        // Enter and Space reach HandleChildClick through the child button's own click.
        switch (args.Key)
        {
            case "ArrowDown":
                if (childIdx < visibleChildren.Count - 1)
                {
                    _childActiveKey = ChildKey(visibleChildren[childIdx + 1]);
                    if (OnFocusKey is not null)
                    {
                        await OnFocusKey(_childActiveKey!);
                    }
                    break;
                }

                // On the last visible child the child's own key is handed to the host with "next".
                if (OnNavigate is not null)
                {
                    await OnNavigate(childKey, "next");
                }
                break;

            case "ArrowUp":
                if (childIdx > 0)
                {
                    _childActiveKey = ChildKey(visibleChildren[childIdx - 1]);
                    if (OnFocusKey is not null)
                    {
                        await OnFocusKey(_childActiveKey!);
                    }
                    break;
                }
                // Primer hijo: limpiar estado de subitem y volver al padre
                _childActiveKey = null;
                if (OnFocusKey is not null)
                {
                    await OnFocusKey(Item.Key);
                }
                break;

            case "ArrowLeft":
                // Volver al nivel principal: limpiar estado de subitem
                _childActiveKey = null;
                break;

            case "Home":
                if (visibleChildren.Count > 0)
                {
                    _childActiveKey = ChildKey(visibleChildren[0]);
                    if (OnFocusKey is not null)
                    {
                        await OnFocusKey(_childActiveKey!);
                    }
                }
                break;

            case "End":
                if (visibleChildren.Count > 0)
                {
                    _childActiveKey = ChildKey(visibleChildren[^1]);
                    if (OnFocusKey is not null)
                    {
                        await OnFocusKey(_childActiveKey!);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// A tooltip appears only in rail mode, where the text is hidden. It falls back to Text when
    /// Tooltip is blank.
    /// </summary>
    private string? GetTooltip()
    {
        if (NavExpanded)
        {
            return null;
        }

        return !string.IsNullOrWhiteSpace(Item.Tooltip)
            ? Item.Tooltip
            : Item.Text;
    }

    private string GetChildClasses(NeoNavItemData child)
    {
        var classes = new List<string> { "neo-nav-subitem" };
        
        var childKey = ChildKey(child);
        if (childKey == SelectedKey)
        {
            classes.Add("is-selected");
        }

        if (child.IsDisabled)
        {
            classes.Add("is-disabled");
        }

        if (childKey == _childActiveKey)
        {
            classes.Add("is-active");
        }

        return string.Join(" ", classes);
    }

    private string GetCategoryClasses()
    {
        var classes = new List<string>
        {
            "neo-nav-category"
        };

        if (Item.IsExpanded)
        {
            classes.Add("is-expanded");
        }

        // Only direct children matched by Key are checked, so a selection deeper in the tree does
        // not mark this category.
        var containsSelection = Item.Key == SelectedKey
            || (Item.Children?.Any(child => child.Key == SelectedKey) ?? false);

        if (containsSelection)
        {
            classes.Add("is-selected-parent");
        }

        if (!NavExpanded)
        {
            classes.Add("is-collapsed");
        }

        // Si el foco está en la cabecera y NO en un subitem, marcar como activo
        if (IsActive && _childActiveKey is null)
        {
            classes.Add("is-active");
        }

        return string.Join(" ", classes);
    }
}
