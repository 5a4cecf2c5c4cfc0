/*
 * Renders a busy indicator: an outer span with role status, a decorative circle hidden from
 * assistive technology, and an optional text label placed before or after the circle. The label's
 * id is derived from a per-instance GUID, and the outer span references it through
 * aria-labelledby, so the accessible name follows the visible text. Size, appearance and label
 * position are expressed only as CSS classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolleVo.UiKit.Blazor.Components.Presentation
{
    public class NeoSpinner : ComponentBase
    {
        [Parameter] public string? Label { get; set; }
        [Parameter] public SpinnerSize Size { get; set; } = SpinnerSize.Medium;
        [Parameter] public SpinnerLabelPosition LabelPosition { get; set; } = SpinnerLabelPosition.Below;
        [Parameter] public SpinnerAppearance Appearance { get; set; } = SpinnerAppearance.Neutral;
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

        /// <summary>
        /// Created once per component instance, so the label id stays stable across re-renders and
        /// differs between spinners on the same page.
        /// </summary>
        private readonly string _id = $"neo-spinner-{Guid.NewGuid():N}";

        private bool HasLabel => !string.IsNullOrWhiteSpace(Label);

        /// <summary>
        /// Null when there is no label. Blazor omits null-valued attributes, so aria-labelledby
        /// disappears instead of pointing at a missing element.
        /// </summary>
        private string? LabelId => HasLabel ? $"{_id}-label" : null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", GetClasses());
            builder.AddAttribute(2, "role", "status");
            builder.AddAttribute(3, "aria-labelledby", LabelId);
            builder.AddAttribute(4, "style", Style);
            builder.AddMultipleAttributes(5, AdditionalAttributes);

            if (HasLabel && LabelPosition == SpinnerLabelPosition.Before)
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "id", LabelId);
                builder.AddAttribute(8, "class", "neo-spinner-label");
                builder.AddContent(9, Label);
                builder.CloseElement();
            }

            builder.AddMarkupContent(10, "<span class=\"neo-spinner-circle\" aria-hidden=\"true\"></span>");

            // Below and After both place the label after the circle in markup, and only the
            // label-* class tells them apart. A LabelPosition other than Before, After or Below
            // renders no label.
            if (HasLabel && (LabelPosition == SpinnerLabelPosition.After || LabelPosition == SpinnerLabelPosition.Below))
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "id", LabelId);
                builder.AddAttribute(13, "class", "neo-spinner-label");
                builder.AddContent(14, Label);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Enum names are lowercased into classes, so the defaults give "neo-spinner size-medium
        /// appearance-neutral label-below". Blank entries, such as a null Class, are filtered out
        /// before joining.
        /// </summary>
        private string GetClasses()
        {
            var classes = new[]
            {
                "neo-spinner",
                $"size-{Normalize(Size.ToString())}",
                $"appearance-{Appearance.ToString().ToLowerInvariant()}",
                $"label-{LabelPosition.ToString().ToLowerInvariant()}",
                Class
            }.Where(x => !string.IsNullOrWhiteSpace(x));

            return string.Join(" ", classes);
        }

        private static string Normalize(string value)
        {
            return value.Trim().ToLowerInvariant().Replace(" ", "-");
        }
    }
}
