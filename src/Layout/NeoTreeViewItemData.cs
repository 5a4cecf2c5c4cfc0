namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Tree node whose Id defaults to a GUID without dashes. Children may be null or empty, and both
/// count as a leaf.
/// </summary>
public class NeoTreeViewItemData
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Text { get; set; } = string.Empty;
    public string? Icon { get; set; }

    /// <summary>
    /// Optional trailing icon shown at the very end of the node row.
    /// </summary>
    public string? TrailingIcon { get; set; }

    /// <summary>
    /// Optional trailing badge content (typically a dot or number).
    /// </summary>
    public string? Badge { get; set; }

    /// <summary>
    /// Optional tooltip for the badge element.
    /// </summary>
    public string? BadgeTooltip { get; set; }

    /// <summary>
    /// Optional value that identifies this node.
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// Indicates whether this node is expanded.
    /// </summary>
    public bool IsExpanded { get; set; }

    /// <summary>
    /// Indicates whether this node is disabled.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// Optional child nodes.
    /// </summary>
    public List<NeoTreeViewItemData>? Children { get; set; }

    /// <summary>
    /// False for both a null list and an empty list, so a node with an empty Children list draws no
    /// expander.
    /// </summary>
    public bool HasChildren => Children is { Count: > 0 };

    public object? Tag { get; set; }

    public string? Class { get; set; }

    public string? Tooltip { get; set; }

    public TreeViewSize Size { get; set; }

    /// <summary>
    /// Internal back-reference to the parent node; it is null for root nodes.
    /// </summary>
    internal NeoTreeViewItemData? Parent { get; set; }
}
