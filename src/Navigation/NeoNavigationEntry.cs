using Microsoft.AspNetCore.Components.Routing;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Represents a navigation entry for sidebar or nav menu.
/// </summary>
public sealed class NeoNavigationEntry
{
    /// <summary>
    /// Unique identifier for the navigation entry.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Display text for the navigation entry.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Optional icon name (Fluent icon name).
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Optional href for navigation. If null, the entry will be non-clickable (expand only).
    /// </summary>
    public string? Href { get; set; }

    /// <summary>
    /// Whether the navigation entry is enabled and clickable.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Child navigation entries for expandable items.
    /// </summary>
    public IReadOnlyList<NeoNavigationEntry> Children { get; set; } = Array.Empty<NeoNavigationEntry>();

    /// <summary>
    /// Navigation match strategy for highlighting.
    /// </summary>
    public NavLinkMatch Match { get; set; } = NavLinkMatch.Prefix;

    /// <summary>
    /// Optional tooltip text.
    /// </summary>
    public string? Tooltip { get; set; }

    /// <summary>
    /// Optional badge text (e.g., notification count).
    /// </summary>
    public string? Badge { get; set; }
}
