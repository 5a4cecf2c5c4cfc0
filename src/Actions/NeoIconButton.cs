using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Collections.Generic;

namespace SolleVo.UiKit.Blazor.Components.Actions
{
    /// <summary>
    /// Icon-only button component for actions that don't require text labels.
    /// </summary>
    public class NeoIconButton : ComponentBase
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
        /// Gets or sets the icon to display in the button.
        /// </summary>
        [Parameter]
        public Icon Icon { get; set; }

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
        /// Gets or sets additional HTML attributes to apply to the button.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>
        /// Gets or sets the description text.
        /// </summary>
        [Parameter]
        public string Description { get; set; }

        /// <summary>
        /// Renders a Fluent button whose only visible content is the icon. Title, and any
        /// aria-label passed through the captured attributes, are the only text cues for the
        /// control.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentButton>(0);
            builder.AddComponentParameter(1, "Id", Id);
            builder.AddComponentParameter(2, "Type", Type);
            builder.AddComponentParameter(3, "Appearance", Appearance);
            builder.AddComponentParameter(4, "Disabled", Disabled);
            builder.AddComponentParameter(5, "Loading", Loading);
            builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            builder.AddComponentParameter(7, "Title", Title);
            // The single Icon is passed as IconStart, and no ChildContent is supplied. Any extra
            // markup nested in this component is not rendered.
            builder.AddComponentParameter(8, "IconStart", Icon);
            builder.AddComponentParameter(9, "BackgroundColor", BackgroundColor);
            builder.AddComponentParameter(10, "Color", Color);
            builder.AddComponentParameter(11, "Style", Style);
            builder.AddComponentParameter(12, "Class", BuildClass());
            // Attributes the component does not declare, such as aria-label, are captured here and
            // forwarded unchanged. When none are given the dictionary is null and null is passed.
            builder.AddComponentParameter(13, "AdditionalAttributes", AdditionalAttributes);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the CSS class string.
        /// </summary>
        private string BuildClass()
        {
            // The base class always comes first. A whitespace-only Class is dropped.
            return string.IsNullOrWhiteSpace(Class) ? "neo-icon-button" : "neo-icon-button " + Class;
        }
    }
}
