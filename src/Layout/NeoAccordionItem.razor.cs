/*
 * Renders one collapsible section as a native details element. Its summary holds the title, an
 * optional subtitle and optional header actions, and a body div follows with the child content.
 * The Expanded parameter feeds the open attribute, and the component keeps no toggle state of its
 * own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoAccordionItem : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public bool Expanded { get; set; }

    [Parameter]
    public RenderFragment? HeaderContent { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    private string ItemClass => string.IsNullOrWhiteSpace(Class)
        ? "neo-accordion-item"
        : $"neo-accordion-item {Class}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "details");
        builder.AddAttribute(1, "class", ItemClass);
        builder.AddAttribute(2, "style", Style);
        // Blazor writes a boolean attribute only when its value is true, so open appears only when
        // Expanded is true and the section otherwise starts closed.
        builder.AddAttribute(3, "open", Expanded);

        builder.OpenElement(4, "summary");
        builder.AddAttribute(5, "class", "neo-accordion-item-header");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "neo-accordion-item-heading");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "neo-accordion-item-title");
        builder.AddContent(10, Title);
        builder.CloseElement();

        // The subtitle div is left out for null or whitespace text, so no empty row is rendered.
        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-accordion-item-subtitle");
            builder.AddContent(13, Subtitle);
            builder.CloseElement();
        }

        builder.CloseElement();

        // The actions container sits inside the summary beside the heading and appears only when a
        // header fragment is supplied.
        if (HeaderContent != null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "neo-accordion-item-actions");
            builder.AddContent(16, HeaderContent);
            builder.CloseElement();
        }

        builder.CloseElement();
        // Sequence numbers stay fixed per source position, even in the optional branches, so the
        // renderer can diff the subtitle and actions as they come and go.
        builder.AddMarkupContent(17, "\n    ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "neo-accordion-item-body");
        builder.AddContent(20, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
