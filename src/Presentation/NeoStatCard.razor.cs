/*
 * Renders a dashboard statistic card: a header with an optional icon and title, then either a
 * loading text or the value, caption and delta text, followed by any child content. Each optional
 * part is emitted only when its text is non-blank or its fragment is set. GetClasses adds matching
 * has-* and state classes so styling can react to what is present. Click and key handlers are
 * always attached, but Click is invoked only while IsClickable is true, which also gives the card
 * a button role and keyboard focus.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Presentation
{
    public class NeoStatCard : ComponentBase
    {
        [Parameter] public string? Title { get; set; }
        [Parameter] public string? Value { get; set; }
        [Parameter] public string? Caption { get; set; }
        [Parameter] public NeoTone Tone { get; set; } = NeoTone.Primary;
        [Parameter] public string? DeltaText { get; set; }
        /// <summary>
        /// Affects styling only: a delta-* class is added unless the value is None, and the delta
        /// text itself renders exactly as given.
        /// </summary>
        [Parameter] public NeoDeltaDirection DeltaDirection { get; set; }
        [Parameter] public RenderFragment? Icon { get; set; }
        /// <summary>
        /// While true, value, caption and delta are replaced by a fixed Loading text. The header
        /// and ChildContent still render.
        /// </summary>
        [Parameter] public bool IsLoading { get; set; }
        [Parameter] public bool IsClickable { get; set; }
        [Parameter] public EventCallback Click { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }
        [Parameter] public string? Description { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", GetClasses());
            builder.AddAttribute(2, "style", Style);
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            // Bound on every render. HandleClick checks IsClickable at event time, so a card that
            // is not clickable ignores clicks without any change to the markup.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            // Null values drop the attribute. Cards that are not clickable therefore have neither
            // role nor tabindex and stay out of the tab order.
            builder.AddAttribute(5, "role", IsClickable ? "button" : null);
            builder.AddAttribute(6, "tabindex", IsClickable ? "0" : null);
            builder.AddAttribute(26, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "neo-stat-card-header");
            if (Icon != null)
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "neo-stat-card-icon");
                builder.AddContent(11, Icon);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "neo-stat-card-title");
                builder.AddContent(14, Title);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The loading and content branches exclude each other, so a card never shows a stale
            // value next to the loading text.
            if (IsLoading)
            {
                builder.AddMarkupContent(15, "<span class=\"neo-stat-card-loading\">Loading...</span>");
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Value))
                {
                    builder.OpenElement(16, "span");
                    builder.AddAttribute(17, "class", "neo-stat-card-value");
                    builder.AddContent(18, Value);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(Caption))
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "neo-stat-card-caption");
                    builder.AddContent(21, Caption);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(DeltaText))
                {
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "neo-stat-card-delta");
                    builder.AddContent(24, DeltaText);
                    builder.CloseElement();
                }
            }

            // ChildContent renders after either branch, inside the card, whether loading or not.
            builder.AddContent(25, ChildContent);
            builder.CloseElement();
        }

        private async Task HandleClick()
        {
            if (IsClickable)
                await Click.InvokeAsync();
        }

        /// <summary>
        /// Enter and the space bar (reported as a single space in e.Key) activate the card as a
        /// native button would. They go through HandleClick, so the IsClickable check still
        /// applies, and other keys are ignored.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" || e.Key == " ")
                await HandleClick();
        }

        /// <summary>
        /// With the default Tone, IsClickable set and Value "42", the result is "neo-stat-card
        /// tone-primary is-clickable has-value". The caller's Class is appended last.
        /// </summary>
        private string GetClasses()
        {
            var classes = new List<string>
            {
                "neo-stat-card",
                $"tone-{Tone.ToString().ToLowerInvariant()}"
            };

            if (IsClickable) classes.Add("is-clickable");
            if (IsLoading) classes.Add("is-loading");
            if (!string.IsNullOrWhiteSpace(Title)) classes.Add("has-title");
            if (!string.IsNullOrWhiteSpace(Value)) classes.Add("has-value");
            if (!string.IsNullOrWhiteSpace(Caption)) classes.Add("has-caption");
            if (!string.IsNullOrWhiteSpace(DeltaText)) classes.Add("has-delta");
            if (DeltaDirection != NeoDeltaDirection.None) classes.Add($"delta-{DeltaDirection.ToString().ToLowerInvariant()}");
            if (Icon != null) classes.Add("has-icon");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);

            return string.Join(" ", classes);
        }
    }
}
