using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Standalone header for section-like content blocks with support for title, description,
/// and right-aligned actions.
/// </summary>
public class NeoSectionHeader : ComponentBase
{
    /// <summary>Section title.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Optional supporting description text.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>Optional content rendered on the right side of the header.</summary>
    [Parameter] public RenderFragment? HeaderActions { get; set; }

    /// <summary>Optional CSS class appended to the root element.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Optional inline CSS appended to the root element.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Additional unmatched HTML attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Unlike NeoSection, this always renders its content div, even when title and description are
    /// blank. It uses h4 where NeoSection uses h3.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // These attributes are added last, so matching class or style keys override the computed
        // ones.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-section-header-content");
        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(6, "h4");
            builder.AddAttribute(7, "class", "neo-section-header-title");
            builder.AddContent(8, Title);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "neo-section-header-description");
            builder.AddContent(11, Description);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (HeaderActions != null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "neo-section-header-actions");
            builder.AddContent(14, HeaderActions);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Actions add no class here, unlike NeoSection's has-header-actions. Styling cannot tell from
    /// the class list whether actions are present.
    /// </summary>
    private string GetClasses()
    {
        var list = new List<string> { "neo-section-header" };

        if (!string.IsNullOrWhiteSpace(Title)) list.Add("has-title");
        if (!string.IsNullOrWhiteSpace(Description)) list.Add("has-description");
        if (!string.IsNullOrWhiteSpace(Class)) list.Add(Class);

        return string.Join(" ", list);
    }
}
