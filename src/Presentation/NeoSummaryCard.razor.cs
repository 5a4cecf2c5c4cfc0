/*
 * Renders a summary card as an article with an optional header, a body and an optional footer. The
 * header appears when Title, Subtitle or HeaderContent is set, and holds a heading block beside an
 * actions area for HeaderContent. The body shows label, value, a delta badge, description and
 * child content, each only when present. Tone and Class become CSS classes on the article.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace SolleVo.UiKit.Blazor.Components.Presentation
{
    public class NeoSummaryCard : ComponentBase
    {
        [Parameter] public string? Title { get; set; }
        [Parameter] public string? Subtitle { get; set; }
        [Parameter] public string? Label { get; set; }
        [Parameter] public string? Value { get; set; }
        [Parameter] public string? DeltaText { get; set; }
        [Parameter] public string? Description { get; set; }
        /// <summary>
        /// Forwarded to the NeoStatusBadge that shows DeltaText. That badge receives no Status, so
        /// its color is whatever NeoStatusBadge maps from Status's default value.
        /// </summary>
        [Parameter] public NeoBadgeAppearance DeltaAppearance { get; set; } = NeoBadgeAppearance.Tint;
        [Parameter] public RenderFragment? HeaderContent { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public RenderFragment? FooterContent { get; set; }
        [Parameter] public NeoSummaryCardTone Tone { get; set; } = NeoSummaryCardTone.Neutral;
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }

        /// <summary>
        /// Any one of the three is enough to render the header. When only HeaderContent is set, the
        /// empty heading div is still emitted.
        /// </summary>
        private bool HasHeader => !string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Subtitle) || HeaderContent is not null;

        /// <summary>
        /// With Tone Neutral and Class "wide" the result is "neo-summary-card tone-neutral wide". A
        /// blank Class is left out entirely rather than adding a trailing space.
        /// </summary>
        private string SummaryCardClass
        {
            get
            {
                var toneClass = $"tone-{Tone.ToString().ToLowerInvariant()}";
                return string.IsNullOrWhiteSpace(Class)
                    ? $"neo-summary-card {toneClass}"
                    : $"neo-summary-card {toneClass} {Class}";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", SummaryCardClass);
            builder.AddAttribute(2, "style", Style);

            if (HasHeader)
            {
                builder.OpenElement(3, "header");
                builder.AddAttribute(4, "class", "neo-summary-card-header");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "neo-summary-card-heading");
                if (!string.IsNullOrWhiteSpace(Title))
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "neo-summary-card-title");
                    builder.AddContent(9, Title);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(Subtitle))
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "neo-summary-card-subtitle");
                    builder.AddContent(12, Subtitle);
                    builder.CloseElement();
                }
                builder.CloseElement();
                // HeaderContent is placed beside the heading block in its own actions wrapper,
                // still inside the header element.
                if (HeaderContent != null)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "neo-summary-card-actions");
                    builder.AddContent(15, HeaderContent);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "neo-summary-card-body");
            if (!string.IsNullOrWhiteSpace(Label))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "neo-summary-card-label");
                builder.AddContent(20, Label);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Value))
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "neo-summary-card-value");
                builder.AddContent(23, Value);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(DeltaText))
            {
                // The delta uses NeoStatusBadge with Text set, so the caller's text replaces the
                // badge's status label. Appearance is the only other parameter passed.
                builder.OpenComponent<NeoStatusBadge>(24);
                builder.AddComponentParameter(25, "Appearance", DeltaAppearance);
                builder.AddComponentParameter(26, "Text", DeltaText);
                builder.CloseComponent();
            }
            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "neo-summary-card-description");
                builder.AddContent(30, Description);
                builder.CloseElement();
            }
            // Child content is wrapped in its own div only when supplied, after the description
            // and still inside the body.
            if (ChildContent != null)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "neo-summary-card-content");
                builder.AddContent(33, ChildContent);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The footer sits outside the body and appears only when FooterContent is supplied.
            if (FooterContent != null)
            {
                builder.OpenElement(34, "footer");
                builder.AddAttribute(35, "class", "neo-summary-card-footer");
                builder.AddContent(36, FooterContent);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
