/*
 * Plain data holders for an app launcher: an item carries text, an optional description, icon or
 * image, a link and a click callback, and a group pairs a title with its items.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Actions;

public sealed class NeoAppLauncherItem
{
    public string Id { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Icon { get; set; }
    public string? ImageUrl { get; set; }
    public string? IconBackground { get; set; }
    public string? Url { get; set; }
    public string? Target { get; set; }
    public bool Disabled { get; set; }
    public EventCallback<MouseEventArgs> OnClick { get; set; }
}

public sealed class NeoAppLauncherGroup
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty array, so a group whose Items is never set enumerates as empty rather
    /// than being null.
    /// </summary>
    public IReadOnlyList<NeoAppLauncherItem> Items { get; set; } = Array.Empty<NeoAppLauncherItem>();
}
