/*
 * Renders a favorites panel: an optional header with a title, a description and an action slot,
 * then a content area. The content area is filled from ItemsSource through ItemTemplate, from
 * ChildContent, or with an empty-state message. HasItems decides between content and the empty
 * state, and GetClasses reads the same flags to set modifier classes on the root div. Nothing is
 * kept between renders, so the output follows from the current parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

public class NeoNavigationFavorites : ComponentBase
{
    [Parameter]
    public string? Title { get; set; } = "Favoritos";

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public string? EmptyText { get; set; } = "No hay favoritos configurados.";

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public bool ShowHeader { get; set; } = true;

    [Parameter]
    public bool ShowEmptyState { get; set; } = true;

    /// <summary>
    /// An empty ItemsSource counts as no items, so the empty state is shown for it.
    /// </summary>
    public bool HasItems => ItemsSource?.Any() == true || ChildContent is not null;

    [Parameter]
    public IEnumerable<object>? ItemsSource { get; set; }

    [Parameter]
    public RenderFragment<object>? ItemTemplate { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Unmatched attributes are spread onto the root div after class and style.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "style", Style);
        __builder.AddMultipleAttributes(3, AdditionalAttributes);

        // With ShowHeader false, HeaderActions, Title and Description are not rendered, though
        // Title and Description still add their classes in GetClasses.
        if (ShowHeader)
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "neo-navigation-favorites-header");

            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "neo-navigation-favorites-header-content");

            if (!string.IsNullOrWhiteSpace(Title))
            {
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "neo-navigation-favorites-title");
                __builder.AddContent(10, Title);
                __builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "neo-navigation-favorites-description");
                __builder.AddContent(13, Description);
                __builder.CloseElement();
            }

            __builder.CloseElement();

            if (HeaderActions is not null)
            {
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "neo-navigation-favorites-header-actions");
                __builder.AddContent(16, HeaderActions);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "neo-navigation-favorites-content");

        if (HasItems)
        {
            // The template path is taken whenever both ItemsSource and ItemTemplate are set, and
            // ChildContent is then not rendered. With a non-empty ItemsSource but no ItemTemplate,
            // the else branch renders ChildContent, which adds nothing when it is null.
            if (ItemsSource is not null && ItemTemplate is not null)
            {
                foreach (var item in ItemsSource)
                {
                    __builder.AddContent(19, ItemTemplate(item));
                }
            }
            else
            {
                __builder.AddContent(20, ChildContent);
            }
        }
        else if (ShowEmptyState)
        {
            // The empty state needs HasItems false and ShowEmptyState true; otherwise the content
            // div stays empty.
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "neo-navigation-favorites-empty");

            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "neo-navigation-favorites-empty-text");
            __builder.AddContent(25, EmptyText);
            __builder.CloseElement();

            __builder.CloseElement();
        }

        __builder.CloseElement();

        __builder.CloseElement();
    }

    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-navigation-favorites"
        };

        if (!string.IsNullOrWhiteSpace(Title))
        {
            classes.Add("has-title");
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            classes.Add("has-description");
        }

        if (ShowHeader)
        {
            classes.Add("show-header");
        }

        if (ShowEmptyState)
        {
            classes.Add("show-empty-state");
        }

        // HasItems calls Any on ItemsSource, so a lazily produced sequence is read here and read
        // again when the render path checks HasItems and loops over it.
        if (HasItems)
        {
            classes.Add("has-items");
        }

        // The caller's Class is appended last, after the built-in modifiers.
        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }
}
