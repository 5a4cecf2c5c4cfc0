namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// App-launcher entry; Id and Text default to empty strings rather than null, so the caller should
/// set Id to keep items apart.
/// </summary>
public sealed class NeoRibbonPageAppLauncherItem
{
    /// <summary>
    /// Unique identifier for this item
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Display text
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Icon name (optional)
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// URL to navigate to (optional)
    /// </summary>
    public string? Url { get; set; }

    /// <summary>
    /// Whether this item is disabled
    /// </summary>
    public bool Disabled { get; set; }
}
