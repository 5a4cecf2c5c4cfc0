/*
 * Renders a collapsible navigation group: a header that toggles on click, Enter or Space, and a
 * content area. The content area holds ChildContent followed by one templated fragment per
 * ItemsSource entry. Expansion lives in _isExpanded, which the header toggles and reports through
 * IsExpandedChanged. OnParametersSet copies the IsExpanded parameter in only when the parent
 * changes it. The chevron, aria-expanded, the content and the is-expanded/is-collapsed classes all
 * read that same field, so they stay consistent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

public class NeoNavigationGroup : ComponentBase
{
    [Parameter] public string? Header { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public RenderFragment? HeaderActions { get; set; }
    [Parameter] public bool ShowHeader { get; set; } = true;
    [Parameter] public bool IsExpanded { get; set; } = true;

    [Parameter] public EventCallback<bool> IsExpandedChanged { get; set; }
    [Parameter] public bool ShowCount { get; set; }
    [Parameter] public string? ItemCountText { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public IEnumerable<object>? ItemsSource { get; set; }
    [Parameter] public RenderFragment<object>? ItemTemplate { get; set; }
    [Parameter] public int ItemCount { get; set; }

    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Counts ItemsSource by enumerating it fully; ItemCount is used only when ItemsSource is null.
    /// </summary>
    private int EffectiveItemCount => ItemsSource is not null ? ItemsSource.Count() : ItemCount;
    /// <summary>
    /// An ItemsSource counts as items even when it is empty, and so does any ChildContent;
    /// ItemCount counts only when it is positive.
    /// </summary>
    private bool HasItemsValue => ChildContent is not null || ItemsSource is not null || ItemCount > 0;
    /// <summary>
    /// Both fields start true to match the IsExpanded default. A first render with IsExpanded true
    /// keeps the local state, and a false value is copied in on the first OnParametersSet.
    /// </summary>
    private bool _isExpanded = true;
    /// <summary>
    /// Holds the last IsExpanded value seen from the parent. ToggleExpandedAsync leaves it alone,
    /// so a bound parent echoing the new value back still counts as a change. Example: both fields
    /// are true, a click sets _isExpanded false, the parent passes false, false differs from true,
    /// and both fields become false.
    /// </summary>
    private bool _lastIsExpandedParameter = true;

    /// <summary>
    /// The parameter replaces the local state only when the parent changes it, so a parent re-render
    /// with the same stale value does not undo a toggle made here.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsExpanded != _lastIsExpandedParameter)
        {
            _isExpanded = _lastIsExpandedParameter = IsExpanded;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetGroupClasses());
        __builder.AddAttribute(2, "style", Style);
        __builder.AddMultipleAttributes(3, AdditionalAttributes);

        // Without the header nothing inside the group can toggle it; only the IsExpanded parameter
        // then changes expansion.
        if (ShowHeader)
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "neo-navigation-group-header");
            // The header is a div, so role, tabindex and the keydown handler give it the keyboard
            // reach a real button would have.
            __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpandedAsync));
            __builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownAsync));
            __builder.AddAttribute(8, "role", "button");
            __builder.AddAttribute(9, "tabindex", "0");
            __builder.AddAttribute(10, "aria-expanded", _isExpanded ? "true" : "false");
            
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "neo-navigation-group-header-content");
            
            if (!string.IsNullOrWhiteSpace(Header))
            {
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "neo-navigation-group-title");
                __builder.AddContent(15, Header);
                __builder.CloseElement();
            }
            
            if (!string.IsNullOrWhiteSpace(Description))
            {
                __builder.OpenElement(16, "span");
                __builder.AddAttribute(17, "class", "neo-navigation-group-description");
                __builder.AddContent(18, Description);
                __builder.CloseElement();
            }
            
            __builder.CloseElement();

            // The count shows only with ShowCount and a non-blank ItemCountText;
            // EffectiveItemCount is never rendered as text.
            if (ShowCount && !string.IsNullOrWhiteSpace(ItemCountText))
            {
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "class", "neo-navigation-group-count");
                __builder.AddContent(21, ItemCountText);
                __builder.CloseElement();
            }

            if (HeaderActions is not null)
            {
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "class", "neo-navigation-group-header-actions");
                // Stops clicks and keys inside the actions from bubbling to the header and toggling
                // the group.
                __builder.AddEventStopPropagationAttribute(24, "onclick", true);
                __builder.AddEventStopPropagationAttribute(35, "onkeydown", true);
                __builder.AddContent(25, HeaderActions);
                __builder.CloseElement();
            }

            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "neo-navigation-group-expand-icon");
            __builder.AddAttribute(28, "aria-hidden", "true");
            
            __builder.OpenComponent<NeoIcon>(29);
            __builder.AddComponentParameter(30, "Name", _isExpanded ? "chevron-down" : "chevron-right");
            __builder.CloseComponent();
            
            __builder.CloseElement();

            __builder.CloseElement();
        }

        // Collapsed content is left out of the render tree rather than hidden, so components
        // inside it are removed and rebuilt on the next expand.
        if (_isExpanded)
        {
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "neo-navigation-group-content");
            
            // When both are given, ChildContent and the templated items both render, with
            // ChildContent first.
            __builder.AddContent(33, ChildContent);

            if (ItemsSource is not null && ItemTemplate is not null)
            {
                foreach (var item in ItemsSource)
                {
                    __builder.AddContent(34, ItemTemplate(item));
                }
            }

            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    private string GetGroupClasses()
    {
        var classes = new List<string>
        {
            "neo-navigation-group"
        };

        if (!string.IsNullOrWhiteSpace(Header))
        {
            classes.Add("has-header");
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            classes.Add("has-description");
        }

        if (_isExpanded)
        {
            classes.Add("is-expanded");
        }
        else
        {
            classes.Add("is-collapsed");
        }

        if (ShowHeader)
        {
            classes.Add("show-header");
        }

        if (ShowCount)
        {
            classes.Add("show-count");
        }

        if (!string.IsNullOrWhiteSpace(ItemCountText))
        {
            classes.Add("has-count");
        }

        // Example: an empty ItemsSource gives EffectiveItemCount 0 but HasItemsValue true, so
        // has-items is still added.
        if (EffectiveItemCount > 0 || HasItemsValue)
        {
            classes.Add("has-items");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    private async Task ToggleExpandedAsync()
    {
        // Local state changes before the callback, so the header flips even when no listener is
        // bound; a default IsExpandedChanged does nothing when invoked.
        var newValue = !_isExpanded;
        _isExpanded = newValue;
        await IsExpandedChanged.InvokeAsync(newValue);
    }

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        // Any of the three key values toggles the group; other keys, including the arrows, are
        // ignored.
        if (args.Key == "Enter" || args.Key == " " || args.Key == "Spacebar")
        {
            await ToggleExpandedAsync();
        }
    }
}
