using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Collections.Generic;

namespace SolleVo.UiKit.Blazor.Components.Actions
{
    /// <summary>
    /// Flexible button component with support for icons, loading state, various appearances, error states, and more.
    /// </summary>
    public class NeoButton : ComponentBase
    {
        /// <summary>
        /// Gets or sets the unique identifier for the button element.
        /// </summary>
        [Parameter]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the button type.
        /// </summary>
        [Parameter]
        public ButtonType Type { get; set; }

        /// <summary>
        /// Gets or sets the button appearance style from Fluent UI, used when no Variant is set.
        /// </summary>
        [Parameter]
        public Appearance Appearance { get; set; }

        /// <summary>
        /// Gets or sets whether the button is disabled.
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets whether the button is in a loading state.
        /// </summary>
        [Parameter]
        public bool Loading { get; set; }

        /// <summary>
        /// Gets or sets the callback invoked when the button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback<MouseEventArgs> OnClick { get; set; }

        /// <summary>
        /// Gets or sets the button tooltip text.
        /// </summary>
        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the accessibility label for screen readers.
        /// </summary>
        [Parameter]
        public string AriaLabel { get; set; }

        /// <summary>
        /// Gets or sets the ARIA current state for active menu or navigation items.
        /// Valid values: "true", "false", "page", "step", "location", "date", "time".
        /// </summary>
        [Parameter]
        public string AriaCurrent { get; set; }

        /// <summary>
        /// Gets or sets the icon displayed before the button text.
        /// </summary>
        [Parameter]
        public Icon IconStart { get; set; }

        /// <summary>
        /// Gets or sets the icon displayed after the button text.
        /// </summary>
        [Parameter]
        public Icon IconEnd { get; set; }

        /// <summary>
        /// Gets or sets the background color (CSS color value).
        /// </summary>
        [Parameter]
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the text color (CSS color value).
        /// </summary>
        [Parameter]
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets inline CSS styles.
        /// </summary>
        [Parameter]
        public string Style { get; set; }

        /// <summary>
        /// Gets or sets additional CSS classes to apply.
        /// </summary>
        [Parameter]
        public string Class { get; set; }

        /// <summary>
        /// Gets or sets the content rendered inside the button.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Gets or sets the description text.
        /// </summary>
        [Parameter]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the size of the button, applied as a CSS class. Default is "Medium".
        /// </summary>
        [Parameter]
        public string Size { get; set; } = "Medium";

        /// <summary>
        /// Gets or sets the button variant. Determines visual appearance and styling.
        /// Secondary, Outline, Text, Subtle and Transparent map to their own appearances; any other value uses Accent.
        /// When not set, Appearance is used.
        /// </summary>
        [Parameter]
        public string Variant { get; set; }

        /// <summary>
        /// Gets or sets whether the button expands to fill available width. Default is false.
        /// </summary>
        [Parameter]
        public bool FullWidth { get; set; }

        /// <summary>
        /// Gets or sets whether to display a border line. Default is true.
        /// </summary>
        [Parameter]
        public bool ShowBorderLine { get; set; } = true;

        /// <summary>
        /// Gets or sets whether the button is in an error state.
        /// </summary>
        [Parameter]
        public bool HasError { get; set; }

        /// <summary>
        /// Gets or sets error message text displayed below the button.
        /// </summary>
        [Parameter]
        public string ErrorText { get; set; }

        /// <summary>
        /// Gets or sets helper text displayed below the button.
        /// </summary>
        [Parameter]
        public string HelperText { get; set; }

        /// <summary>
        /// Renders a wrapper div holding the Fluent button and, beneath it, at most one message
        /// line. The error text wins over helper text, so both are never shown together.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", GetWrapperClasses());

            // Sequence numbers must stay fixed literals per call site so the diff algorithm can
            // match frames across renders. Renumbering a branch shifts its identity and forces a
            // rebuild of that subtree.
            builder.OpenComponent<FluentButton>(2);
            builder.AddComponentParameter(3, "Id", Id);
            builder.AddComponentParameter(4, "Type", Type);
            builder.AddComponentParameter(5, "Appearance", GetAppearance());
            builder.AddComponentParameter(6, "Disabled", Disabled);
            builder.AddComponentParameter(7, "Loading", Loading);
            // Re-wrapping the callback with this component as receiver means a click re-renders
            // NeoButton after the handler runs, not only the inner button.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddComponentParameter(9, "Title", Title);
            builder.AddComponentParameter(10, "IconStart", IconStart);
            builder.AddComponentParameter(11, "IconEnd", IconEnd);
            builder.AddComponentParameter(12, "BackgroundColor", BackgroundColor);
            builder.AddComponentParameter(13, "Color", Color);
            builder.AddComponentParameter(14, "Style", Style);
            builder.AddComponentParameter(15, "Class", Class);
            // A null dictionary adds nothing, so aria attributes appear only when a non-blank
            // value exists.
            builder.AddMultipleAttributes(16, AccessibilityAttributes);
            // The fragment is invoked inside FluentButton's render, so ChildContent is read at
            // that time rather than captured when this tree is built.
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, ChildContent)));
            builder.CloseComponent();

            // An error state without text shows no message, and HelperText is still suppressed in
            // that case only if ErrorText is non-empty. HasError with empty ErrorText falls
            // through to the helper line.
            if (HasError && !string.IsNullOrEmpty(ErrorText))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "neo-button-error");
                builder.AddContent(21, ErrorText);
                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(HelperText))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "neo-button-helper");
                builder.AddContent(24, HelperText);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private Appearance GetAppearance()
        {
            // A Variant set to any unlisted string, including a casing variant such as "outline",
            // maps to Accent, because the match is exact and case-sensitive. Both "Subtle" and
            // "Transparent" yield Stealth.
            return Variant switch
            {
                null or "" => Appearance,
                "Secondary" => Appearance.Neutral,
                "Outline" => Appearance.Outline,
                "Text" => Appearance.Lightweight,
                "Subtle" => Appearance.Stealth,
                "Transparent" => Appearance.Stealth,
                _ => Appearance.Accent
            };
        }

        /// <summary>
        /// Returns null rather than an empty dictionary when neither value is usable, so the
        /// renderer skips the attribute step entirely. Whitespace-only values count as absent.
        /// </summary>
        private IReadOnlyDictionary<string, object> AccessibilityAttributes
        {
            get
            {
                if (string.IsNullOrWhiteSpace(AriaLabel) && string.IsNullOrWhiteSpace(AriaCurrent))
                {
                    return null;
                }

                var attributes = new Dictionary<string, object>();

                if (!string.IsNullOrWhiteSpace(AriaLabel))
                {
                    attributes["aria-label"] = AriaLabel;
                }

                if (!string.IsNullOrWhiteSpace(AriaCurrent))
                {
                    attributes["aria-current"] = AriaCurrent;
                }

                return attributes;
            }
        }

        /// <summary>
        /// Builds the class list for the wrapper div, not the button itself. For example, Variant
        /// "Outline", default Size, FullWidth and Loading give "neo-button-wrapper neo-btn-outline
        /// neo-btn-medium fullwidth loading".
        /// </summary>
        private string GetWrapperClasses()
        {
            var cssClasses = new List<string> { "neo-button-wrapper" };

            // Add variant class
            string variant = (Variant ?? "Secondary").Trim().ToLowerInvariant();
            // A null Variant gives "neo-btn-secondary" here, while GetAppearance then uses
            // Appearance instead of Neutral. An empty string gives the bare "neo-btn-".
            cssClasses.Add($"neo-btn-{variant}");

            // Add size class
            string size = Size?.Trim().ToLowerInvariant() ?? "medium";
            // Only null falls back to "medium". An empty or whitespace Size produces "neo-btn-".
            cssClasses.Add($"neo-btn-{size}");

            // Add custom classes
            if (FullWidth) cssClasses.Add("fullwidth");
            if (Disabled) cssClasses.Add("disabled");
            if (Loading) cssClasses.Add("loading");
            if (HasError) cssClasses.Add("has-error");
            if (!ShowBorderLine) cssClasses.Add("no-border");

            // Class goes on both this wrapper and the inner button, so rules written for it match
            // two elements.
            if (!string.IsNullOrWhiteSpace(Class)) cssClasses.Add(Class);

            return string.Join(" ", cssClasses);
        }
    }
}
