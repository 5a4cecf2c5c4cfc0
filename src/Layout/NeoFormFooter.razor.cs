/*
 * Renders a form footer: an optional horizontal rule, then a content row with a left area and a
 * right area. The left area holds LeftContent; the right area holds an optional primary button
 * followed by ChildContent. IsSaving drives the button's disabled attribute, a clock icon inside
 * the button and the is-saving class. HandlePrimaryClick also refuses to invoke PrimaryButtonClick
 * while IsSaving is true. GetClasses mirrors ShowDivider and IsSticky as classes so styles can
 * place the footer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Layout {
    /// <summary>
    /// Footer de formulario con soporte para contenido izquierdo, derecho, botón primario y divider
    /// </summary>
    public class NeoFormFooter : ComponentBase {
        /// <summary>
        /// Contenido izquierdo del footer (checkboxes, links, etc.)
        /// </summary>
        [Parameter]
        public RenderFragment? LeftContent { get; set; }

        /// <summary>
        /// Mostrar el divider encima del footer
        /// </summary>
        [Parameter]
        public bool ShowDivider { get; set; } = true;

        /// <summary>
        /// Footer fijo en la parte inferior
        /// </summary>
        [Parameter]
        public bool IsSticky { get; set; }

        /// <summary>
        /// Documento guardándose
        /// </summary>
        [Parameter]
        public bool IsSaving { get; set; }

        /// <summary>
        /// Texto del botón primario
        /// </summary>
        [Parameter]
        public string? PrimaryButtonText { get; set; }

        /// <summary>
        /// Callback del botón primario
        /// </summary>
        [Parameter]
        public EventCallback PrimaryButtonClick { get; set; }

        /// <summary>
        /// Botones personalizados alternativos
        /// </summary>
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Clases CSS adicionales
        /// </summary>
        [Parameter]
        public string? Class { get; set; }

        /// <summary>
        /// Estilos inline
        /// </summary>
        [Parameter]
        public string? Style { get; set; }

        /// <summary>
        /// Spreads caller attributes that match no parameter onto the root div, after the class and
        /// style attributes.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Parameter]
        public string? Description { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", GetClasses());
            builder.AddAttribute(2, "style", Style);
            builder.AddMultipleAttributes(3, AdditionalAttributes);

            // ShowDivider defaults to true, so the rule appears unless the caller turns it off.
            if (ShowDivider) {
                builder.AddMarkupContent(4, "<hr class=\"neo-form-footer-divider\">");
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "neo-form-footer-content");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "neo-form-footer-left");
            builder.AddContent(9, LeftContent);
            builder.CloseElement();

            // Inserts literal whitespace text between the left and right areas.
            builder.AddMarkupContent(10, "\n\n        ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-form-footer-right");

            // The built-in button is rendered only when PrimaryButtonText has visible text;
            // otherwise the right area holds just ChildContent.
            if (!string.IsNullOrWhiteSpace(PrimaryButtonText)) {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "neo-form-footer-primary-btn");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandlePrimaryClick));
                // Blazor omits a boolean attribute whose value is false, so the button is enabled
                // unless IsSaving is true.
                builder.AddAttribute(16, "disabled", IsSaving);
                // The button type keeps a click from submitting an enclosing HTML form, so the
                // action runs only through the callback.
                builder.AddAttribute(17, "type", "button");

                if (IsSaving) {
                    builder.OpenElement(18, "span");
                    builder.OpenComponent<NeoIcon>(19);
                    builder.AddComponentParameter(20, "Name", "clock");
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.AddContent(21, PrimaryButtonText);
                builder.CloseElement();
            }

            builder.AddContent(22, ChildContent);
            // Closes the right area; the next two calls close the content row and then the root
            // div, in that order.
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private string GetClasses() {
            var classes = new List<string> { "neo-form-footer" };

            if (ShowDivider)
                classes.Add("show-divider");

            if (IsSticky)
                classes.Add("is-sticky");

            if (IsSaving)
                classes.Add("is-saving");

            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }

        /// <summary>
        /// Repeats the IsSaving check in the handler, so a click that reaches it while saving does
        /// nothing even though the button is also disabled.
        /// </summary>
        private async Task HandlePrimaryClick() {
            if (!IsSaving) {
                await PrimaryButtonClick.InvokeAsync();
            }
        }
    }
}
