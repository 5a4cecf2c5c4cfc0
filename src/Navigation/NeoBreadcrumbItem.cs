namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Represents an item in the Breadcrumb navigation
/// </summary>
public class NeoBreadcrumbItem
{
    /// <summary>
    /// Gets or sets the display text
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the navigation URL (optional)
    /// </summary>
    public string? Href { get; set; }

    /// <summary>
    /// Gets or sets whether this is the current page
    /// </summary>
    public bool Current { get; set; }

    /// <summary>
    /// Gets or sets whether this item is disabled (not clickable)
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets the aria-label for accessibility
    /// When empty, falls back to Text property
    /// </summary>
    public string? AriaLabel { get; set; }

    /// <summary>
    /// Gets or sets the tooltip text shown on hover
    /// </summary>
    public string? Tooltip { get; set; }

    /// <summary>
    /// Gets or sets an optional icon name for display before the text.
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Gets or sets an optional identifier/value for the item.
    /// </summary>
    public string? Value { get; set; }
}
