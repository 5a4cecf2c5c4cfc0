/*
 * Keeps the open or closed state of a group of accordion items as a set of ids, and renders a
 * wrapper div that passes itself down to those items. Items register with RegisterItem when they
 * initialize, ask IsItemExpanded while they render, and call ToggleItem when clicked. ToggleItem
 * keeps just one item open when ExpandMode is "Single" in any letter case, then re-renders. Under
 * the content, ErrorText is shown when HasError is set; otherwise HelperText is shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Actions;

public class NeoAccordion : ComponentBase
{
    /// <summary>
    /// Ids of the open items, which every item reads when it renders; RegisterItem and ToggleItem
    /// clear it before adding an id in Single mode.
    /// </summary>
    private readonly HashSet<string> _expandedIds = new();

    /// <summary>
    /// Lets ToggleItem reach the items it closes so it can call their callbacks; registering the
    /// same id again replaces the stored item.
    /// </summary>
    private readonly Dictionary<string, NeoAccordionItem> _items = new();

    [Parameter]
    public string ExpandMode { get; set; } = "Single";

    [Parameter]
    public string ItemIndicatorPlacement { get; set; } = "Left";

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public bool HasError { get; set; }

    [Parameter]
    public string? ErrorText { get; set; }

    [Parameter]
    public string? HelperText { get; set; }

    [Parameter]
    public string? Description { get; set; }

    internal bool IsItemExpanded(string id)
    {
        return _expandedIds.Contains(id);
    }

    internal void RegisterItem(string id, bool initiallyExpanded, NeoAccordionItem item)
    {
        _items[id] = item;
        if (initiallyExpanded)
        {
            // A later initially expanded item wins: if A and then B register with true, A is
            // cleared when B arrives and only B stays open, and A gets no IsExpandedChanged call.
            if (string.Equals(ExpandMode, "Single", StringComparison.OrdinalIgnoreCase))
            {
                _expandedIds.Clear();
                _expandedIds.Add(id);
            }
            else
            {
                _expandedIds.Add(id);
            }
        }
    }

    /// <summary>
    /// Single mode closes every other item when one opens, and each item it closes reports false
    /// through its own IsExpandedChanged; clicking the open item leaves none open. Other modes flip
    /// just this id.
    /// </summary>
    internal void ToggleItem(string id)
    {
        if (string.Equals(ExpandMode, "Single", StringComparison.OrdinalIgnoreCase))
        {
            if (_expandedIds.Contains(id))
            {
                _expandedIds.Remove(id);
            }
            else
            {
                // The set is copied first because it is cleared on the next line, and the closed
                // items still have to be notified afterwards.
                var closedIds = _expandedIds.ToList();
                _expandedIds.Clear();
                _expandedIds.Add(id);
                foreach (var closedId in closedIds)
                {
                    // The returned task is discarded, so ToggleItem does not wait for the closed
                    // items' handlers to finish.
                    _ = _items[closedId].IsExpandedChanged.InvokeAsync(false);
                }
            }
        }
        else
        {
            // Remove returns false when the id was not open, so one call decides whether to close
            // it or open it.
            if (!_expandedIds.Remove(id))
            {
                _expandedIds.Add(id);
            }
        }

        StateHasChanged();
    }

    private string GetWrapperClass()
    {
        var classes = new List<string>();

        if (HasError)
        {
            classes.Add("has-error");
        }

        // Example: HasError true, placement "right" and Class "x" give "has-error indicator-right
        // x"; with none of them set, the result is empty and the wrapper class becomes
        // "neo-accordion " with a trailing space.
        if (string.Equals(ItemIndicatorPlacement, "Right", StringComparison.OrdinalIgnoreCase))
        {
            classes.Add("indicator-right");
        }

        if (!string.IsNullOrEmpty(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-accordion " + GetWrapperClass());
        builder.AddAttribute(2, "style", Style);

        builder.OpenComponent<CascadingValue<NeoAccordion>>(3);
        // Passing this instance is what fills the Parent cascading parameter of descendant
        // NeoAccordionItem components.
        builder.AddAttribute(4, "Value", this);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, ChildContent)));
        builder.CloseComponent();

        // Error text takes precedence, but if HasError is set and ErrorText is empty, the helper
        // text is shown instead.
        if (HasError && !string.IsNullOrEmpty(ErrorText))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "neo-accordion-error");
            builder.AddContent(9, ErrorText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(HelperText))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "neo-accordion-helper");
            builder.AddContent(12, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
