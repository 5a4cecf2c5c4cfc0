using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Represents a single tree item (branch node or leaf). Renders recursively for nested children.
/// </summary>
public partial class NeoTreeViewItem
{
    /// <summary>
    /// Data node this component renders; its Parent and Children links drive the level, set
    /// position and recursion.
    /// </summary>
    [Parameter]
    public NeoTreeViewItemData Item { get; set; } = new NeoTreeViewItemData();

    /// <summary>Tree view size variant.</summary>
    [Parameter]
    public TreeViewSize TreeSize { get; set; }

    /// <summary>
    /// None suppresses selection callbacks and aria-selected; Multiple adds a checkbox and changes
    /// how Space behaves.
    /// </summary>
    [Parameter]
    public TreeViewSelectionMode SelectionMode { get; set; } = TreeViewSelectionMode.Single;

    /// <summary>Current single-selected item (for highlighting).</summary>
    [Parameter]
    public NeoTreeViewItemData? SelectedItem { get; set; }

    [Parameter]
    public EventCallback<NeoTreeViewItemData> SelectedItemChanged { get; set; }

    /// <summary>Current multi-selected items (for highlighting).</summary>
    [Parameter]
    public List<NeoTreeViewItemData>? MultiselectedItems { get; set; }

    [Parameter]
    public EventCallback<List<NeoTreeViewItemData>> MultiselectedItemsChanged { get; set; }

    [Parameter]
    public TreeViewExpandMode ExpandMode { get; set; } = TreeViewExpandMode.Multiple;

    /// <summary>Currently focused flat-index (roving tabindex).</summary>
    [Parameter]
    public int FocusedFlatIndex { get; set; }

    /// <summary>Lookup: item Id → flat-index.</summary>
    [Parameter]
    public Dictionary<string, int> ItemIndexMap { get; set; } = new Dictionary<string, int>();

    /// <summary>Callback when this item is expanded/collapsed by keyboard or click.</summary>
    [Parameter]
    public EventCallback<NeoTreeViewItemData> OnExpandToggle { get; set; }

    /// <summary>Callback when focus should move by index or direction (ArrowUp/Down/Home/End).</summary>
    [Parameter]
    public EventCallback<(int FocusedIndex, string Direction)> OnFocusMove { get; set; }

    /// <summary>Item action area, rendered as trailing content.</summary>
    [Parameter]
    public RenderFragment<NeoTreeViewItemData>? ItemActions { get; set; }

    /// <summary>
    /// Compares by Value, not reference, so any item sharing the selected Value also highlights.
    /// Without a selection nothing highlights; items without a Value match only themselves.
    /// </summary>
    private bool IsSelected => SelectedItem is not null
        && (ReferenceEquals(SelectedItem, Item) || (SelectedItem.Value is not null && SelectedItem.Value == Item.Value));

    /// <summary>
    /// Uses list Contains, so highlighting follows the equality of NeoTreeViewItemData instances.
    /// </summary>
    private bool IsMultiselected => MultiselectedItems?.Contains(Item) ?? false;

    /// <summary>
    /// Roving tabindex: only the item whose mapped index equals FocusedFlatIndex gets tabindex 0;
    /// unmapped items never do.
    /// </summary>
    private bool IsFocused => ItemIndexMap.TryGetValue(Item.Id, out var idx) && idx == FocusedFlatIndex;

    /// <summary>
    /// Minus one marks an item missing from the map, which blocks the arrow, Home and End focus
    /// moves.
    /// </summary>
    private int FlatIndex => ItemIndexMap.GetValueOrDefault(Item.Id, -1);

    private string GetClasses()
    {
        var classes = new List<string> { "neo-treeview-item" };

        if (IsSelected && SelectionMode != TreeViewSelectionMode.None)
            classes.Add("is-selected");

        if (IsMultiselected)
            classes.Add("is-multiselected");

        if (Item.HasChildren)
            classes.Add("has-children");

        if (Item.IsExpanded)
            classes.Add("is-expanded");

        if (Item.IsDisabled)
            classes.Add("is-disabled");

        if (TreeSize == TreeViewSize.Small)
            classes.Add("neo-treeview-item-sm");

        if (!string.IsNullOrWhiteSpace(Item.Class))
            classes.Add(Item.Class);

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Top-level items are level 1; each ancestor adds one, e.g. a grandchild of a root is level 3.
    /// </summary>
    private int ComputeLevel()
    {
        var level = 1;
        var current = Item.Parent;
        while (current != null)
        {
            level++;
            current = current.Parent;
        }

        return level;
    }

    private (int SetSize, int PosInSet) ComputeSetPosition()
    {
        var parent = Item.Parent;
        // Items without a parent report a set of one, so root siblings all get setsize 1 and
        // posinset 1.
        if (parent?.Children == null)
            return (1, 1);

        var siblings = parent.Children;
        // IndexOf is zero-based and aria-posinset is one-based, hence the plus one below.
        var posInSet = siblings.IndexOf(Item);
        return (siblings.Count, posInSet + 1);
    }
}

// Event handlers: focus/click/keyboard.
public partial class NeoTreeViewItem
{
    /// <summary>
    /// The click moves the keyboard position to this item; branches then toggle expansion before
    /// selection is reported, so both happen on a single click.
    /// </summary>
    private async Task OnClick()
    {
        if (Item.IsDisabled) return;

        await OnFocusMove.InvokeAsync((FlatIndex, "focus"));
        if (Item.HasChildren)
            await OnExpandToggle.InvokeAsync(Item);

        if (SelectionMode != TreeViewSelectionMode.None)
            await SelectedItemChanged.InvokeAsync(Item);
    }

    /// <summary>
    /// Not bound: key presses bubble to NeoTreeView, whose handler follows the tracked focus, so
    /// binding this too would handle each key twice.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs args)
    {
        if (Item.IsDisabled) return;

        switch (args.Key)
        {
            case "Enter":
                await OnClick();
                break;

            case " ":
                // In Multiple mode Space acts only on leaves; in every other mode it acts like
                // Enter.
                if (SelectionMode == TreeViewSelectionMode.Multiple && !Item.HasChildren)
                    await OnClick();
                else if (SelectionMode != TreeViewSelectionMode.Multiple)
                    await OnClick();
                break;

            case "ArrowDown":
                if (FlatIndex >= 0)
                    await OnFocusMove.InvokeAsync((FlatIndex, "down"));
                break;

            case "ArrowUp":
                if (FlatIndex >= 0)
                    await OnFocusMove.InvokeAsync((FlatIndex, "up"));
                break;

            case "Home":
                if (FlatIndex >= 0)
                    await OnFocusMove.InvokeAsync((FlatIndex, "home"));
                break;

            case "End":
                if (FlatIndex >= 0)
                    await OnFocusMove.InvokeAsync((FlatIndex, "end"));
                break;

            case "ArrowRight":
                if (Item.HasChildren && !Item.IsExpanded)
                    await OnExpandToggle.InvokeAsync(Item);
                break;

            case "ArrowLeft":
                // Left collapses an expanded node first; only a collapsed node or leaf moves focus
                // to its parent.
                if (Item.IsExpanded)
                    await OnExpandToggle.InvokeAsync(Item);
                else if (Item.Parent != null && ItemIndexMap.TryGetValue(Item.Parent.Id, out var parentIndex))
                    await OnFocusMove.InvokeAsync((parentIndex, "focus"));
                break;
        }
    }
}
