/*
 * Renders one navigation entry. It uses a NavLink when the item has a route and a plain button
 * otherwise, with an indicator span, an optional icon, and text and badge only while the
 * navigation is expanded. Clicks and keys are reported to the parent through OnSelect and
 * OnNavigate with the item's Key, and the parent then sets IsSelected and IsActive. IsActive
 * decides whether the entry is a Tab stop (tabindex 0 versus -1). In collapsed mode the text gives
 * way to a tooltip.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

public class NeoNavItem : ComponentBase
{
    /// <summary>
    /// Defaults to a new empty data object, so the render code can read Item members without a null
    /// check when the parent does not set it.
    /// </summary>
    [Parameter]
    public NeoNavItemData Item { get; set; } = new();

    [Parameter]
    public bool IsSelected { get; set; }

    [Parameter]
    public bool IsActive { get; set; }

    /// <summary>
    /// Defaults to expanded; when false the text and badge are hidden, is-collapsed is added and a
    /// tooltip is shown.
    /// </summary>
    [Parameter]
    public bool NavExpanded { get; set; } = true;

    [Parameter]
    public int NavIndex { get; set; }

    [Parameter]
    public int TotalItems { get; set; }

    /// <summary>
    /// Called when the user presses Arrow keys to navigate between items.
    /// Parameter: the key of the current item, Direction: "next", "prev", "home", "end"
    /// </summary>
    [Parameter]
    public Func<string, string, Task>? OnNavigate { get; set; }

    /// <summary>
    /// Receives the item's Key on click or keyboard activation and is never called for a disabled
    /// item.
    /// </summary>
    [Parameter]
    public Func<string, Task>? OnSelect { get; set; }

    [Parameter]
    public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetItemClasses());
        builder.AddAttribute(2, "role", "none");

        // A non-blank Route picks the NavLink branch, which adds route matching through Match and
        // the is-route-active class; otherwise a button is rendered.
        if (!string.IsNullOrWhiteSpace(Item.Route))
        {
            builder.OpenComponent<NavLink>(3);
            // A disabled link is given a null href; links have no native disabled attribute, so
            // aria-disabled and tabindex carry that state instead.
            builder.AddComponentParameter(4, "href", Item.IsDisabled ? null : Item.Route);
            builder.AddComponentParameter(5, "Match", Item.Match);
            builder.AddComponentParameter(6, "ActiveClass", "is-route-active");
            builder.AddComponentParameter(7, "class", "neo-nav-item-btn");
            // NavLink takes these unmatched parameters as extra attributes and forwards them to
            // the anchor it renders.
            builder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddComponentParameter(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddComponentParameter(10, "aria-current", IsSelected ? "page" : null);
            builder.AddComponentParameter(11, "aria-disabled", Item.IsDisabled ? "true" : null);
            // Disabled takes precedence over active, so a disabled link is never reachable with
            // Tab even if IsActive is set.
            builder.AddComponentParameter(12, "tabindex", Item.IsDisabled ? -1 : IsActive ? 0 : -1);
            builder.AddComponentParameter(13, "title", GetTooltip());
            builder.AddComponentParameter(14, "data-tooltip", GetTooltip());
            builder.AddComponentParameter(15, "data-nav-key", Item.Key);
            // The link content mirrors the button branch below but uses its own sequence numbers
            // inside this fragment.
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(17, "<span class=\"neo-nav-item-indicator\" aria-hidden=\"true\"></span>");

                if (!string.IsNullOrWhiteSpace(Item.Icon))
                {
                    content.OpenComponent<NeoIcon>(18);
                    content.AddComponentParameter(19, "Name", Item.Icon);
                    content.AddComponentParameter(20, "Class", "neo-nav-item-icon");
                    content.CloseComponent();
                }

                if (NavExpanded)
                {
                    content.OpenElement(21, "span");
                    content.AddAttribute(22, "class", "neo-nav-item-text");
                    content.AddContent(23, Item.Text);
                    content.CloseElement();

                    if (!string.IsNullOrWhiteSpace(Item.Badge))
                    {
                        content.OpenElement(24, "span");
                        content.AddAttribute(25, "class", "neo-nav-item-badge");
                        content.AddContent(26, Item.Badge);
                        content.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", "neo-nav-item-btn");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddAttribute(30, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "aria-current", IsSelected ? "page" : null);
            builder.AddAttribute(34, "aria-disabled", Item.IsDisabled ? "true" : null);
            // The button uses the native disabled attribute, which removes it from the tab order
            // and stops clicks, so its tabindex depends only on IsActive.
            builder.AddAttribute(35, "disabled", Item.IsDisabled);
            builder.AddAttribute(36, "tabindex", IsActive ? 0 : -1);
            builder.AddAttribute(37, "title", GetTooltip());
            builder.AddAttribute(38, "data-tooltip", GetTooltip());
            builder.AddAttribute(39, "data-nav-key", Item.Key);
            builder.AddMarkupContent(40, "<span class=\"neo-nav-item-indicator\" aria-hidden=\"true\"></span>");

            if (!string.IsNullOrWhiteSpace(Item.Icon))
            {
                builder.OpenComponent<NeoIcon>(41);
                builder.AddComponentParameter(42, "Name", Item.Icon);
                builder.AddComponentParameter(43, "Class", "neo-nav-item-icon");
                builder.CloseComponent();
            }

            if (NavExpanded)
            {
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "neo-nav-item-text");
                builder.AddContent(46, Item.Text);
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(Item.Badge))
                {
                    builder.OpenElement(47, "span");
                    builder.AddAttribute(48, "class", "neo-nav-item-badge");
                    builder.AddContent(49, Item.Badge);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Disabled items ignore clicks; the check is needed here because a disabled link still
    /// receives click events.
    /// </summary>
    private async Task HandleClick()
    {
        if (Item.IsDisabled)
        {
            return;
        }

        if (OnSelect != null)
        {
            await OnSelect(Item.Key);
        }
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (Item.IsDisabled)
        {
            return;
        }

        // Only Enter, Space, the arrow keys, Home and End are handled; any other key does nothing.
        switch (args.Key)
        {
            case "Enter":
            case " ":
                // The browser already raises a click for these keys, except Space on a link.
                if (args.Key == " " && !string.IsNullOrWhiteSpace(Item.Route))
                {
                    // Goes through the same disabled check and OnSelect call as a mouse click.
                    await HandleClick();
                }
                break;

            // Each navigation key passes the item's Key and a direction word to OnNavigate and
            // does nothing when no handler is set; the component moves no focus itself.
            case "ArrowDown":
                if (OnNavigate != null)
                {
                    await OnNavigate(Item.Key, "next");
                }
                break;

            case "ArrowUp":
                if (OnNavigate != null)
                {
                    await OnNavigate(Item.Key, "prev");
                }
                break;

            case "Home":
                if (OnNavigate != null)
                {
                    await OnNavigate(Item.Key, "home");
                }
                break;

            case "End":
                if (OnNavigate != null)
                {
                    await OnNavigate(Item.Key, "end");
                }
                break;
        }
    }

    /// <summary>
    /// Returns null while expanded because the text is visible, so no title or data-tooltip
    /// attribute is written; when collapsed it prefers a non-blank Tooltip and falls back to Text.
    /// Example: collapsed, blank Tooltip and Text "Home" give "Home".
    /// </summary>
    private string? GetTooltip()
    {
        if (NavExpanded)
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(Item.Tooltip))
        {
            return Item.Tooltip;
        }

        return Item.Text;
    }

    /// <summary>
    /// Builds the wrapper class list in a fixed order; for example, a selected, collapsed and
    /// active item gets "neo-nav-item is-selected is-collapsed is-active".
    /// </summary>
    private string GetItemClasses()
    {
        List<string> classes =
        [
            "neo-nav-item"
        ];

        if (IsSelected)
        {
            classes.Add("is-selected");
        }

        if (Item.IsDisabled)
        {
            classes.Add("is-disabled");
        }

        if (!NavExpanded)
        {
            classes.Add("is-collapsed");
        }

        if (IsActive)
        {
            classes.Add("is-active");
        }

        return string.Join(" ", classes);
    }
}
