/*
 * Describes one entry of a menu tree: header text, optional icon and shortcut text, disabled,
 * separator, danger and checked flags, a radio value, a click callback and optional child items
 * for a submenu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Actions;

public class NeoMenuItem
{
    public string Header { get; set; } = string.Empty;
    public string? Icon { get; set; }
    public string? ShortcutText { get; set; }

    // Estado
    public bool Disabled { get; set; } = false;
    public bool IsSeparator { get; set; } = false;
    public bool IsDanger { get; set; } = false;

    // Control de Cierre
    public bool CloseOnClick { get; set; } = true;

    // Checkbox state
    public bool IsChecked { get; set; } = false;

    // Valor para RadioGroup
    public string? Value { get; set; }

    // Acción
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    // Jerarquía (Submenús)
    public List<NeoMenuItem>? Items { get; set; }

    /// <summary>
    /// True only when Items is non-null and holds at least one entry; a null list and an empty list
    /// both mean no submenu.
    /// </summary>
    public bool HasChildren => Items != null && Items.Count > 0;
}
