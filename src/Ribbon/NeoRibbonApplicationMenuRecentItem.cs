/*
 * Describes one recent-item entry with a fixed id, label and optional description. The pin flag
 * stays writable after construction.
 */
namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public sealed class NeoRibbonApplicationMenuRecentItem
{
    public NeoRibbonApplicationMenuRecentItem(string id, string label, string? description = null, bool isPinned = false)
    {
        Id = id;
        Label = label;
        Description = description;
        IsPinned = isPinned;
    }

    public string Id { get; }
    public string Label { get; }
    public string? Description { get; }
    public bool IsPinned { get; set; }
}
