using Microsoft.AspNetCore.Components.Routing;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Navigation item data for NeoFluentMenuNav.
/// Supports both route-based and command-based navigation.
/// </summary>
public class NeoNavItemData
{
    /// <summary>
    /// Unique identifier for the navigation item.
    /// </summary>
    public string Id
    {
        // The default id comes from the field initializer, so an item that never has Id or Key set
        // still carries a unique value.
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// Alias of <see cref="Id"/>.
    /// </summary>
    public string Key
    {
        // Key shares the backing field with Id, so setting either changes the other; don't give
        // Key its own storage.
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// Display text for the navigation item.
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Icon name (Fluent icon name).
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Whether the item is visible.
    /// </summary>
    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// Whether the item is enabled/clickable.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Navigation route (for route-based navigation).
    /// </summary>
    public string? Route { get; set; }

    /// <summary>
    /// Navigation match strategy for highlighting.
    /// </summary>
    public NavLinkMatch Match { get; set; } = NavLinkMatch.Prefix;

    /// <summary>
    /// Optional URL (alternative to Route for external URLs).
    /// </summary>
    public string? Url
    {
        // Url stores into Route, so assigning Url overwrites any Route set earlier, and the last
        // write wins.
        get => Route;
        set => Route = value;
    }

    /// <summary>
    /// Command name (for command-based navigation).
    /// </summary>
    public string? Command { get; set; }

    /// <summary>
    /// Whether the item is disabled.
    /// Inverse of IsEnabled.
    /// </summary>
    public bool IsDisabled
    {
        // IsDisabled holds no state of its own; it always mirrors IsEnabled, so setting IsDisabled
        // = true sets IsEnabled to false.
        get => !IsEnabled;
        set => IsEnabled = !value;
    }

    /// <summary>
    /// Whether the item is currently selected.
    /// </summary>
    public bool IsSelected { get; set; }

    /// <summary>
    /// Whether the group is expanded (for expanding items).
    /// </summary>
    public bool IsExpanded { get; set; }

    /// <summary>
    /// Optional tooltip text.
    /// </summary>
    public string? Tooltip { get; set; }

    /// <summary>
    /// Optional badge text (e.g., notification count).
    /// </summary>
    public string? Badge { get; set; }

    /// <summary>
    /// Type of navigation item.
    /// </summary>
    public NeoNavItemType ItemType { get; set; }

    /// <summary>
    /// Child navigation items (for expanding items).
    /// </summary>
    public List<NeoNavItemData>? Children { get; set; }

    /// <summary>
    /// Whether the item has children (for expanding items).
    /// </summary>
    public bool HasChildren => Children?.Count > 0;

    /// <summary>
    /// Optional user data associated with this item.
    /// </summary>
    public object? Data { get; set; }

    /// <summary>
    /// Alias of <see cref="Data"/> kept for backwards compatibility.
    /// </summary>
    [Obsolete("Use Data instead.")]
    public object? Tag { get => this.Data; set => this.Data = value; }

    /// <summary>
    /// Each instance gets its own 32-character hex id with no dashes ("N" format); Id and Key both
    /// read and write this one field.
    /// </summary>
    private string _id = Guid.NewGuid().ToString("N");
}
