using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Actions
{
    /// <summary>
    /// Command button component for actionable items with optional description text.
    /// </summary>
    public class NeoCommandButton : ComponentBase
    {
        /// <summary>
        /// Gets or sets the unique identifier for the button element.
        /// </summary>
        [Parameter]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the primary action text.
        /// </summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the secondary supporting text.
        /// </summary>
        [Parameter]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the button type.
        /// </summary>
        [Parameter]
        public ButtonType Type { get; set; }

        /// <summary>
        /// Gets or sets the button appearance style from Fluent UI.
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
        /// Renders a single Fluent button whose content is a title span, plus a description span
        /// only when there is text for it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentButton>(0);
            builder.AddComponentParameter(1, "Id", Id);
            builder.AddComponentParameter(2, "Type", Type);
            builder.AddComponentParameter(3, "Appearance", Appearance);
            builder.AddComponentParameter(4, "Disabled", Disabled);
            builder.AddComponentParameter(5, "Loading", Loading);
            // Wrapping with this as receiver re-renders this component after the click handler
            // completes.
            builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddComponentParameter(7, "Title", Title);
            builder.AddComponentParameter(8, "IconStart", IconStart);
            builder.AddComponentParameter(9, "IconEnd", IconEnd);
            builder.AddComponentParameter(10, "BackgroundColor", BackgroundColor);
            builder.AddComponentParameter(11, "Color", Color);
            builder.AddComponentParameter(12, "Style", Style);
            builder.AddComponentParameter(13, "Class", BuildClass());
            // The copy span always exists, so the title span is emitted even when Text is null or
            // empty, giving a stable structure for styling.
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(15, "span");
                content.AddAttribute(16, "class", "neo-command-button-copy");

                content.OpenElement(17, "span");
                content.AddAttribute(18, "class", "neo-command-button-title");
                content.AddContent(19, Text);
                content.CloseElement();

                // Whitespace-only descriptions are treated as absent, so no empty description line
                // reserves space.
                if (!string.IsNullOrWhiteSpace(Description))
                {
                    content.OpenElement(20, "span");
                    content.AddAttribute(21, "class", "neo-command-button-description");
                    content.AddContent(22, Description);
                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the CSS class string.
        /// </summary>
        private string BuildClass()
        {
            // The base class always comes first. A whitespace-only Class is dropped instead of
            // leaving a trailing space.
            return string.IsNullOrWhiteSpace(Class) ? "neo-command-button" : "neo-command-button " + Class;
        }
    }
}
