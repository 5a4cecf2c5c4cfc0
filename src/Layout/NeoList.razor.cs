/*
 * Renders a list from the Items collection or, when Items is null, from arbitrary ChildContent.
 * With Items, each entry becomes a div whose role, tab index, aria-selected state and classes
 * depend on SelectionMode and on whether ItemInvoked is bound. Clicks and Enter or Space key
 * presses go through HandleItemClick, which first updates the selection and then may raise
 * ItemInvoked. Selection holds either a single value or a toggled set of values, and each is
 * reported through its own change callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Lista primitiva para opciones textuales compactas.
///
/// NeoList queda intencionalmente fuera de NeoForm: sirve como bloque de lectura,
/// menú contextual o selector simple.
/// </summary>
public class NeoList : ComponentBase
{
    [Parameter]
    public IReadOnlyList<NeoListItem>? Items { get; set; }

    [Parameter]
    public RenderFragment<NeoListItem>? ItemTemplate { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public ListSelectionMode SelectionMode { get; set; } = ListSelectionMode.None;

    [Parameter]
    public string? SelectedValue { get; set; }

    [Parameter]
    public EventCallback<string?> SelectedValueChanged { get; set; }

    [Parameter]
    public List<string>? SelectedValues { get; set; }

    [Parameter]
    public EventCallback<List<string>?> SelectedValuesChanged { get; set; }

    [Parameter]
    public EventCallback<NeoListItem> ItemInvoked { get; set; }

    /// <summary>
    /// Permite disparar <see cref="ItemInvoked"/> tambien cuando la lista usa seleccion.
    /// En modo selector/menu, usar SelectedValueChanged suele ser mas semantico.
    /// </summary>
    [Parameter]
    public bool InvokeOnSelection { get; set; }

    [Parameter]
    public ListItemSize Size { get; set; } = ListItemSize.Medium;

    [Parameter]
    public bool ShowDividers { get; set; }

    [Parameter]
    public string? AriaLabel { get; set; } = "Lista";

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Selection semantics apply only to data-driven lists; ChildContent lists never get listbox
    /// roles or item handlers.
    /// </summary>
    private bool UsesSelectableItems => Items is not null && SelectionMode != ListSelectionMode.None;
    /// <summary>
    /// Interactive means that items react to activation, either by selecting or by raising
    /// ItemInvoked. This drives the interactive class, tab indices and keyboard handling.
    /// </summary>
    private bool UsesInteractiveItems => Items is not null &&
        (SelectionMode != ListSelectionMode.None || ItemInvoked.HasDelegate);

    /// <summary>
    /// With selection, the list is exposed as a listbox of options; otherwise it is a plain list of
    /// listitems.
    /// </summary>
    private string RootRole => UsesSelectableItems ? "listbox" : "list";
    private string ItemRole => UsesSelectableItems ? "option" : "listitem";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", RootRole);
        builder.AddAttribute(4, "aria-label", AriaLabel);
        // A null value omits the attribute, so it appears only for multiple selection.
        builder.AddAttribute(5, "aria-multiselectable",
            UsesSelectableItems && SelectionMode == ListSelectionMode.Multiple ? "true" : null);
        builder.AddMultipleAttributes(6, AdditionalAttributes);

        if (Items is not null)
        {
            // Items are emitted in collection order, with the same sequence numbers on each pass
            // through the loop; the click and key handlers capture the current item.
            foreach (var item in Items)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", GetItemClasses(item));
                builder.AddAttribute(9, "role", ItemRole);
                builder.AddAttribute(10, "tabindex", GetTabIndex(item));
                builder.AddAttribute(11, "aria-selected", GetAriaSelected(item));
                builder.AddAttribute(12, "aria-disabled", item.Disabled ? "true" : null);
                builder.AddAttribute(13, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleItemClick(item)));
                builder.AddAttribute(14, "onkeydown",
                    EventCallback.Factory.Create<KeyboardEventArgs>(this, args => HandleItemKeyDown(args, item)));

                // A template replaces the whole default layout of icon, text block and badge,
                // while the item div, role and handlers are still provided around it.
                if (ItemTemplate is not null)
                {
                    builder.AddContent(15, ItemTemplate(item));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(item.Icon))
                    {
                        builder.OpenElement(16, "span");
                        builder.AddAttribute(17, "class", "neo-list-item-icon");
                        builder.AddAttribute(18, "aria-hidden", "true");
                        builder.OpenComponent<NeoIcon>(19);
                        builder.AddComponentParameter(20, "Name", item.Icon);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.OpenElement(21, "span");
                    builder.AddAttribute(22, "class", "neo-list-item-content");

                    if (!string.IsNullOrWhiteSpace(item.Text))
                    {
                        builder.OpenElement(23, "span");
                        builder.AddAttribute(24, "class", "neo-list-item-text");
                        builder.AddContent(25, item.Text);
                        builder.CloseElement();
                    }

                    if (!string.IsNullOrWhiteSpace(item.SecondaryText))
                    {
                        builder.OpenElement(26, "span");
                        builder.AddAttribute(27, "class", "neo-list-item-secondary");
                        builder.AddContent(28, item.SecondaryText);
                        builder.CloseElement();
                    }

                    if (!string.IsNullOrWhiteSpace(item.Description))
                    {
                        builder.OpenElement(29, "span");
                        builder.AddAttribute(30, "class", "neo-list-item-description");
                        builder.AddContent(31, item.Description);
                        builder.CloseElement();
                    }

                    builder.CloseElement();

                    if (!string.IsNullOrWhiteSpace(item.Badge))
                    {
                        builder.OpenElement(32, "span");
                        builder.AddAttribute(33, "class", "neo-list-item-badge");
                        builder.AddContent(34, item.Badge);
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }
        }
        else
        {
            builder.AddContent(35, ChildContent);
        }

        builder.CloseElement();
    }

    private string GetClasses()
    {
        // Enum names are lowercased into modifier classes. For example, SelectionMode Multiple and
        // Size Medium give "neo-list-selection-multiple neo-list-size-medium".
        var classes = new List<string>
        {
            "neo-list",
            $"neo-list-selection-{SelectionMode.ToString().ToLowerInvariant()}",
            $"neo-list-size-{Size.ToString().ToLowerInvariant()}"
        };

        if (ShowDividers)
        {
            classes.Add("neo-list-with-dividers");
        }

        if (UsesInteractiveItems)
        {
            classes.Add("neo-list-interactive");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    private string GetItemClasses(NeoListItem item)
    {
        var classes = new List<string>
        {
            "neo-list-item"
        };

        if (IsSelected(item))
        {
            classes.Add("is-selected");
        }

        if (item.Disabled)
        {
            classes.Add("is-disabled");
        }

        if (!string.IsNullOrWhiteSpace(item.Icon))
        {
            classes.Add("has-icon");
        }

        if (!string.IsNullOrWhiteSpace(item.Badge))
        {
            classes.Add("has-badge");
        }

        if (!string.IsNullOrWhiteSpace(item.Class))
        {
            classes.Add(item.Class);
        }

        return string.Join(" ", classes);
    }

    private string? GetAriaSelected(NeoListItem item) =>
        UsesSelectableItems ? IsSelected(item).ToString().ToLowerInvariant() : null;

    /// <summary>
    /// Disabled items and lists without interaction get no tabindex at all. Otherwise a primary
    /// focusable item gets 0, which places it in the Tab order, and the rest get -1, so script can
    /// focus them but Tab skips them.
    /// </summary>
    private string? GetTabIndex(NeoListItem item)
    {
        if (item.Disabled || !UsesInteractiveItems)
        {
            return null;
        }

        return IsPrimaryFocusableItem(item) ? "0" : "-1";
    }

    /// <summary>
    /// Single mode compares the selected value with ordinal, case-sensitive equality. Multiple mode
    /// checks membership in SelectedValues and treats a null list as no selection. None never
    /// selects.
    /// </summary>
    private bool IsSelected(NeoListItem item) =>
        SelectionMode switch
        {
            ListSelectionMode.Single => string.Equals(SelectedValue, item.Value, StringComparison.Ordinal),
            ListSelectionMode.Multiple => SelectedValues?.Contains(item.Value) == true,
            _ => false
        };

    /// <summary>
    /// Clicks are ignored only for disabled items. Selection is updated and its change callback
    /// awaited before ItemInvoked is raised; SelectionMode None leaves the selection untouched.
    /// </summary>
    private async Task HandleItemClick(NeoListItem item)
    {
        if (item.Disabled)
        {
            return;
        }

        await UpdateSelection(item);

        if (ShouldInvokeOnActivate)
        {
            await ItemInvoked.InvokeAsync(item);
        }
    }

    private async Task HandleItemKeyDown(KeyboardEventArgs args, NeoListItem item)
    {
        if (item.Disabled || !UsesInteractiveItems)
        {
            return;
        }

        // Enter and Space reuse the click path, so keyboard and mouse activation behave the same.
        if (args.Key is "Enter" or " ")
        {
            await HandleItemClick(item);
        }
    }

    private async Task UpdateSelection(NeoListItem item)
    {
        switch (SelectionMode)
        {
            case ListSelectionMode.Single:
                // The parameter is also set locally, so the item shows as selected on the next
                // render even if the parent does not bind the value. Choosing an already selected
                // item keeps it selected.
                SelectedValue = item.Value;
                await SelectedValueChanged.InvokeAsync(SelectedValue);
                break;
            case ListSelectionMode.Multiple:
                // Works on a copy, so the list instance supplied by the parent is not modified in
                // place; a null list starts empty.
                var selectedValues = SelectedValues is null
                    ? new List<string>()
                    : SelectedValues.ToList();

                // Toggles membership: Remove returns false when the value is absent, which then
                // adds it. Starting from a and b, clicking b leaves a, while clicking c gives a, b
                // and c.
                if (!selectedValues.Remove(item.Value))
                {
                    selectedValues.Add(item.Value);
                }

                SelectedValues = selectedValues;
                await SelectedValuesChanged.InvokeAsync(selectedValues);
                break;
        }
    }

    /// <summary>
    /// With a selection mode active, ItemInvoked fires only when InvokeOnSelection is set; with no
    /// selection mode, it fires whenever a handler is bound.
    /// </summary>
    private bool ShouldInvokeOnActivate =>
        ItemInvoked.HasDelegate && (SelectionMode == ListSelectionMode.None || InvokeOnSelection);

    /// <summary>
    /// True for the selected item in Single mode, and also for the first item that is not disabled,
    /// found by comparing with ==. Returns false when Items is null.
    /// </summary>
    private bool IsPrimaryFocusableItem(NeoListItem item)
    {
        if (SelectionMode == ListSelectionMode.Single && IsSelected(item))
        {
            return true;
        }

        return Items?.FirstOrDefault(i => !i.Disabled) == item;
    }
}
