/*
 * Renders the recent-items section of the application menu as an aside with a heading and one row
 * per item. Each row has a button that reports selection and a second button that flips the item's
 * pinned state in place and then reports it. Both callbacks come from the parent, which here
 * forwards its own RecentItemSelected and RecentItemPinChanged. The parent sets Hidden while a
 * flyout is open, which marks the section aria-hidden.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Represents NeoRibbonApplicationMenuRecentItems.
/// </summary>
public class NeoRibbonApplicationMenuRecentItems : ComponentBase
{
    /// <summary>
    /// Gets or sets the items.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonApplicationMenuRecentItem> Items { get; set; } = [];

    /// <summary>
    /// Gets or sets the item selected.
    /// </summary>
    [Parameter]
    public EventCallback<NeoRibbonApplicationMenuRecentItem> ItemSelected { get; set; }

    /// <summary>
    /// Gets or sets the pin changed.
    /// </summary>
    [Parameter]
    public EventCallback<NeoRibbonApplicationMenuRecentItem> PinChanged { get; set; }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    [Parameter]
    public string Title { get; set; } = "Recientes";

    /// <summary>
    /// Gets or sets the hidden.
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; }

    /// <summary>
    /// Executes BuildRenderTree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "neo-ribbon-application-recent");
        builder.AddAttribute(2, "aria-label", "Elementos recientes");
        // The attribute is written as "true" when hidden and omitted otherwise.
        builder.AddAttribute(3, "aria-hidden", Hidden ? "true" : null);

        builder.OpenElement(4, "h3");
        builder.AddContent(5, Title);
        builder.CloseElement();

        // With an empty list only the heading is rendered.
        foreach (var item in Items)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-ribbon-application-recent-item");

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            // Each lambda captures that iteration's item, so every row's button reports its own
            // item rather than the last one.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ItemSelected.InvokeAsync(item)));
            builder.OpenElement(11, "span");
            builder.AddContent(12, item.Label);
            builder.CloseElement();
            builder.OpenElement(13, "small");
            builder.AddContent(14, item.Description);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            // The label names the action the click will take. For example, a pinned item labelled
            // "Informe" reads "Desanclar Informe", and an unpinned one reads "Anclar Informe".
            builder.AddAttribute(18, "aria-label", (item.IsPinned ? "Desanclar" : "Anclar") + " " + item.Label);
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePinAsync(item)));
            builder.OpenComponent<NeoIcon>(20);
            // The icon reflects the current state: "pin" while pinned and "pin-off" otherwise.
            builder.AddAttribute(21, "Name", item.IsPinned ? "pin" : "pin-off");
            builder.AddAttribute(22, "aria-hidden", "true");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Executes TogglePinAsync.
    /// </summary>
    private async Task TogglePinAsync(NeoRibbonApplicationMenuRecentItem item)
    {
        // The item object is mutated directly before PinChanged fires, so the handler already sees
        // the new state. Because the callback is bound to this component, it re-renders afterwards
        // and the icon and label flip.
        item.IsPinned = !item.IsPinned;
        await PinChanged.InvokeAsync(item);
    }
}
