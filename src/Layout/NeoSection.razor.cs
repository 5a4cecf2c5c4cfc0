/*
 * Renders a div carrying a neo-section class list, an optional header and a body that is always
 * present. The header appears only when there is a non-blank title, a non-blank description or an
 * actions fragment; inside it, the texts go in one div and the actions in a sibling div.
 * GetClasses repeats the same checks, so each has-* class matches a part that was actually
 * rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Semantic section wrapper with optional header and body.
/// </summary>
public class NeoSection : ComponentBase
{
    /// <summary>Optional title rendered in the header bar.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Optional descriptive subtitle rendered below the title.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>Optional content rendered on the right side of the header.</summary>
    [Parameter] public RenderFragment? HeaderActions { get; set; }

    /// <summary>Main body content of the section.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional inline CSS appended to the root element.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Optional CSS class appended to the root element.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Additional unmatched HTML attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var hasTitle = !string.IsNullOrWhiteSpace(Title);
        var hasDescription = !string.IsNullOrWhiteSpace(Description);
        // Actions count when the fragment is simply non-null, so an empty fragment still produces
        // the header and the actions div.
        var hasActions = HeaderActions != null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // Example: with Title set to "  " and no description or actions, no header is emitted at
        // all, only the body div.
        if (hasTitle || hasDescription || hasActions)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-section-header");

            // The texts div is emitted even when only actions are present, in which case it stays
            // empty.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-section-header-texts");
            if (hasTitle)
            {
                builder.OpenElement(8, "h3");
                builder.AddAttribute(9, "class", "neo-section-title");
                builder.AddContent(10, Title);
                builder.CloseElement();
            }
            if (hasDescription)
            {
                builder.OpenElement(11, "p");
                builder.AddAttribute(12, "class", "neo-section-description");
                builder.AddContent(13, Description);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (hasActions)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "neo-section-actions");
                builder.AddContent(16, HeaderActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The body is always rendered; a null ChildContent leaves an empty body div.
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "neo-section-body");
        builder.AddContent(19, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }

    private string GetClasses()
    {
        var list = new List<string> { "neo-section" };

        if (!string.IsNullOrWhiteSpace(Title)) list.Add("has-title");
        if (!string.IsNullOrWhiteSpace(Description)) list.Add("has-description");
        if (HeaderActions != null) list.Add("has-header-actions");
        // Class is added last, unchanged, so Class "wide" on a section with only a title gives
        // "neo-section has-title wide".
        if (!string.IsNullOrWhiteSpace(Class)) list.Add(Class);

        return string.Join(" ", list);
    }
}
