using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Actions
{
    /// <summary>
    /// Link button component that is semantically a link while keeping button visual treatment.
    /// </summary>
    public class NeoLinkButton : ComponentBase
    {
        /// <summary>
        /// Gets or sets the target URL for the link.
        /// </summary>
        [Parameter]
        public string Href { get; set; }

        /// <summary>
        /// Gets or sets the target window for the link.
        /// </summary>
        [Parameter]
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets the rel attribute for the link.
        /// </summary>
        [Parameter]
        public string Rel { get; set; }

        /// <summary>
        /// Gets or sets the download instruction for the link.
        /// </summary>
        [Parameter]
        public string Download { get; set; }

        /// <summary>
        /// Gets or sets the hreflang attribute for the link.
        /// </summary>
        [Parameter]
        public string Hreflang { get; set; }

        /// <summary>
        /// Gets or sets the type hint for the link target.
        /// </summary>
        [Parameter]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Fluent UI appearance for the link button styling.
        /// </summary>
        [Parameter]
        public Appearance Appearance { get; set; }

        /// <summary>
        /// Gets or sets the icon displayed before the link button text.
        /// </summary>
        [Parameter]
        public Icon IconStart { get; set; }

        /// <summary>
        /// Gets or sets the icon displayed after the link button text.
        /// </summary>
        [Parameter]
        public Icon IconEnd { get; set; }

        /// <summary>
        /// Gets or sets the button text when ChildContent is not provided.
        /// </summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets additional CSS classes to apply.
        /// </summary>
        [Parameter]
        public string Class { get; set; }

        /// <summary>
        /// Gets or sets inline CSS styles.
        /// </summary>
        [Parameter]
        public string Style { get; set; }

        /// <summary>
        /// Gets or sets custom content rendered inside the link button.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Gets or sets the optional description for the link button.
        /// </summary>
        [Parameter]
        public string Description { get; set; }

        /// <summary>
        /// Renders a Fluent anchor, so the result navigates like a link, with no click callback or
        /// disabled state of its own.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentAnchor>(0);
            builder.AddComponentParameter(1, "Href", Href);
            builder.AddComponentParameter(2, "Target", Target);
            builder.AddComponentParameter(3, "Rel", Rel);
            builder.AddComponentParameter(4, "Download", Download);
            builder.AddComponentParameter(5, "Hreflang", Hreflang);
            // This Type is a string hint for the link target's media type, passed to the anchor,
            // not a button type.
            builder.AddComponentParameter(6, "Type", Type);
            builder.AddComponentParameter(7, "Appearance", Appearance);
            builder.AddComponentParameter(8, "IconStart", IconStart);
            builder.AddComponentParameter(9, "IconEnd", IconEnd);
            builder.AddComponentParameter(10, "Class", BuildClass());
            builder.AddComponentParameter(11, "Style", Style);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
            {
                // ChildContent takes precedence and Text is ignored whenever both are set. A null
                // Text with no ChildContent renders an empty link body.
                if (ChildContent != null)
                {
                    content.AddContent(13, ChildContent);
                    return;
                }

                content.AddContent(14, Text);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the CSS class string.
        /// </summary>
        private string BuildClass()
        {
            // The base class always comes first. A whitespace-only Class is dropped.
            return string.IsNullOrWhiteSpace(Class) ? "neo-link-button" : "neo-link-button " + Class;
        }
    }
}
