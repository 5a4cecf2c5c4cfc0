using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoConfirmDialog : ComponentBase
{
    /// <summary>
    /// Represents the title displayed in the header of the dialog.
    /// </summary>
    /// <remarks>This property is typically bound to a UI element that shows the dialog's title. Setting this
    /// property allows you to customize the dialog's header text dynamically.</remarks>
    [Parameter]
    public string? Title { get; set; }
    /// <summary>
    /// Gets or sets the text to display on the confirmation button.
    /// </summary>
    /// <remarks>Use this property to customize the text of the confirmation button in a dialog, allowing for
    /// localization or specific context messages. If not set, the default text  will be used.</remarks>
    [Parameter]
    public string? ConfirmText { get; set; } = "Confirmar";
    /// <summary>
    /// Gets or sets the text to display on the button that cancels the current operation or dialog.
    /// </summary>
    /// <remarks>Use this property to customize the label of the cancel button in user interfaces, allowing for
    /// localization or specific context messages. If not set, the default text `"Cancelar"` will be used.</remarks>
    [Parameter]
    public string? CancelText { get; set; } = "Cancelar";
    /// <summary>
    /// Gets or sets the message displayed by the component.
    /// </summary>
    /// <remarks>This property is typically used to provide a simple text message that is rendered by the
    /// component. It can be customized to convey various types of information, depending on the context in which the
    /// component is used. Setting this property triggers an update to the component's rendering.</remarks>
    [Parameter]
    public string? Message { get; set; }
    /// <summary>
    /// Gets or sets the icon key used to identify the icon associated with the current item.
    /// </summary>
    /// <remarks>The value of this property determines which icon is displayed by the component. The interpretation
    /// of the key may depend on the icon set provider being used.</remarks>
    [Parameter]
    public string? IconKey { get; set; }
    /// <summary>
    /// Gets or sets the intent associated with the user interface element.
    /// </summary>
    /// <remarks>The value of this property can influence the styling and behavior of the UI element, depending
    /// on the intent specified. For example, setting the intent to "danger" may apply specific visual styles to
    /// indicate a critical action.</remarks>
    [Parameter]
    public string Intent { get; set; } = "Neutral";
    /// <summary>
    /// Gets or sets a value indicating whether the dialog is open.
    /// </summary>
    /// <remarks>Setting this property to <see langword="true"/> opens the dialog, while setting it to <see
    /// langword="false"/> closes it. This property is typically used in scenarios where the dialog's visibility
    /// needs to be controlled programmatically or through user interactions.</remarks>
    [Parameter]
    public bool IsOpen { get; set; }
    /// <summary>
    /// Gets or sets a callback that is invoked when the value of the IsOpen property changes.
    /// </summary>
    /// <remarks>Use this callback to respond to changes in the open state of a component, such as when a dialog
    /// or popup is opened or closed. The callback is typically used in two-way data binding scenarios, allowing parent
    /// components to keep track of the open state.</remarks>
    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }
    /// <summary>
    /// Gets or sets the callback invoked when the dialog is confirmed.
    /// </summary>
    /// <remarks>Assign an event handler to this callback to specify actions that should occur when the user
    /// confirms the dialog. This is typically used to trigger operations such as saving changes or proceeding with an
    /// action.</remarks>
    [Parameter]
    public EventCallback Confirm { get; set; }
    /// <summary>
    /// Gets or sets the callback that is invoked when the operation is cancelled.
    /// </summary>
    /// <remarks>Assign an event handler to this property to respond when the user cancels an operation performed
    /// by the component. The specific meaning of cancellation depends on the context in which the component is
    /// used.</remarks>
    [Parameter]
    public EventCallback Cancel { get; set; }
    /// <summary>
    /// Gets or sets the content that is rendered inside the component.
    /// </summary>
    /// <remarks>This property allows you to define the inner HTML or Razor markup displayed by the component.
    /// Typically, you assign this property using Razor syntax when using the component in a Razor page or another
    /// component. If set to <see langword="null"/>, the component renders with no child content.</remarks>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    /// <summary>
    /// Gets or sets the inline CSS style to be applied to the component.
    /// </summary>
    /// <remarks>This property allows for customization of the component's appearance by specifying one or more
    /// CSS styles inline. Only valid CSS declarations should be provided; invalid syntax may result in styles not being
    /// applied as expected.</remarks>
    [Parameter]
    public string? Style { get; set; }
    /// <summary>
    /// Gets or sets the CSS class name to be applied to the component.
    /// </summary>
    /// <remarks>Use this property to specify one or more CSS class names that will be applied to the component's
    /// root element. The class names should be separated by spaces to apply multiple classes. If set to <see
    /// langword="null"/>, no additional CSS classes are applied.</remarks>
    [Parameter]
    public string? Class { get; set; }
    /// <summary>
    /// Gets or sets a collection of additional attributes to be applied to the component.
    /// </summary>
    /// <remarks>Use this property to specify custom HTML attributes that are not explicitly defined as parameters
    /// on the component. These attributes will be rendered on the component's root element. This is useful for passing custom
    /// data, ARIA labels, or event handlers that are not part of the component's API.</remarks>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the dialog can be closed by clicking outside of its bounds.
    /// </summary>
    /// <remarks>Set this property to <see langword="true"/> to allow users to dismiss the dialog by clicking
    /// anywhere outside the dialog's area. If set to <see langword="false"/>, the dialog will only close through
    /// explicit user actions, such as clicking a close button or pressing the Escape key. This property is typically
    /// used to enhance user experience by providing flexible dialog dismissal options.</remarks>
    [Parameter]
    public bool CloseOnClickOutside { get; set; } = true;
    /// <summary>
    /// Gets or sets a value indicating whether the user can close the dialog box by pressing the Escape key.
    /// </summary>
    /// <remarks>Set this property to <see langword="true"/> to enable closing the dialog with the Escape key,
    /// which is a common user experience for modal dialogs.</remarks>
    [Parameter]
    public bool CloseOnEscape { get; set; } = true;
    /// <summary>
    /// Gets or sets a value indicating whether the dismiss control of the dialog is shown.
    /// </summary>
    [Parameter]
    public bool ShowDismiss { get; set; } = true;
    /// <summary>
    /// Gets or sets the description text associated with an item.
    /// </summary>
    /// <remarks>This property is typically used to provide a human-readable summary or additional information
    /// about an item. The content may be displayed in user interfaces, tooltips, or other contexts where descriptive
    /// text is needed.</remarks>
    [Parameter]
    public string? Description { get; set; }
    /// <summary>
    /// Gets or sets the accessible name for the control, used by assistive technologies to describe its purpose.
    /// </summary>
    /// <remarks>This property maps to the "aria-label" HTML attribute and should be set to provide a description
    /// for controls that do not have visible text, such as icon-only buttons. If the control has visible text content,
    /// consider using the "aria-labelledby" attribute instead for better accessibility.</remarks>
    [Parameter]
    public string? AriaLabel { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether a task or operation is currently in progress.
    /// </summary>
    /// <remarks>Set this property to <see langword="true"/> to indicate that a long-running operation is underway,
    /// which can be used to disable user interface elements or display progress indicators until the operation
    /// completes. When the task finishes, set this property back to <see langword="false"/>.</remarks>
    [Parameter]
    public bool IsBusy { get; set; }

    /// <summary>
    /// Only the intent "Danger", in any casing, gives the confirm button the Danger variant. Every
    /// other value, including "Warning" and null, gives Accent.
    /// </summary>
    private string ConfirmVariant =>
        string.Equals(Intent, "Danger", StringComparison.OrdinalIgnoreCase)
            ? "Danger"
            : "Accent";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals that rise through the nested fragments. Keep
        // each number tied to its source position, because the renderer diffs by them and reusing
        // or reordering them breaks incremental updates.
        builder.OpenComponent<NeoOverlayBase>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "IsOpen", IsOpen);
        // This passes a new callback bound to this component instead of forwarding IsOpenChanged
        // directly, so the overlay's close events run through HandleIsOpenChanged.
        builder.AddComponentParameter(3, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, HandleIsOpenChanged));
        builder.AddComponentParameter(4, "ShowDismiss", ShowDismiss);
        builder.AddComponentParameter(5, "CloseOnClickOutside", CloseOnClickOutside);
        builder.AddComponentParameter(6, "CloseOnEscape", CloseOnEscape);
        // The overlay receives the fixed prefix "neo-confirm-dialog", which keeps its generated
        // classes consistent with the body and footer classes used below.
        builder.AddComponentParameter(7, "ClassPrefix", "neo-confirm-dialog");
        builder.AddComponentParameter(8, "Style", Style);
        builder.AddComponentParameter(9, "Description", Description);
        builder.AddComponentParameter(10, "AriaLabel", AriaLabel);
        builder.AddComponentParameter(11, "Class", Class);
        builder.AddComponentParameter(12, "AdditionalAttributes", AdditionalAttributes);
        // The overlay's ChildContent is the dialog body. The caller's own ChildContent is rendered
        // inside it, under the message.
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(14, "div");
            // The intent class is built from the lowercased Intent, so "Danger" becomes
            // "intent-danger". A null Intent falls back to "intent-neutral", which matches the
            // default "Neutral". Whitespace or other characters are passed through unchanged.
            body.AddAttribute(15, "class", "neo-confirm-dialog-body intent-" + (Intent?.ToLowerInvariant() ?? "neutral"));
            // The icon is left out when IconKey is null, empty or only whitespace, so no empty
            // icon element is rendered.
            if (!string.IsNullOrWhiteSpace(IconKey))
            {
                body.OpenComponent<NeoIcon>(16);
                body.AddComponentParameter(17, "Name", IconKey);
                body.AddComponentParameter(18, "Class", "neo-confirm-dialog-icon");
                body.CloseComponent();
            }
            body.OpenElement(19, "div");
            body.AddAttribute(20, "class", "neo-confirm-dialog-texts");
            body.OpenElement(21, "p");
            body.AddAttribute(22, "class", "neo-confirm-dialog-message");
            // A null Message still renders an empty paragraph, which keeps the layout steady.
            body.AddContent(23, Message);
            body.CloseElement();
            // This whitespace separates the message from the extra content in the rendered markup
            // and has no other effect.
            body.AddMarkupContent(24, "\n                ");
            // The caller's extra content goes after the message inside the texts container. A null
            // ChildContent adds nothing.
            body.AddContent(25, ChildContent);
            body.CloseElement();
            body.CloseElement();
        }));
        builder.AddComponentParameter(26, "FooterContent", (RenderFragment)(footer =>
        {
            footer.OpenElement(27, "div");
            footer.AddAttribute(28, "class", "neo-confirm-dialog-actions");

            footer.OpenComponent<NeoButton>(29);
            footer.AddComponentParameter(30, "Variant", "Secondary");
            // The cancel button is disabled while busy, so it cannot fire Cancel during a running
            // confirm. It does not show a loading state.
            footer.AddComponentParameter(31, "Disabled", IsBusy);
            // The mouse event arguments are discarded. Because the callback is created with this
            // component as its receiver, this component re-renders after the handler runs.
            footer.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OnCancel()));
            footer.AddComponentParameter(33, "ChildContent", (RenderFragment)(label => label.AddContent(34, CancelText)));
            footer.CloseComponent();

            footer.AddMarkupContent(35, "\n            ");

            // The confirm button is rendered after the cancel button, which puts it last in the
            // actions row.
            footer.OpenComponent<NeoButton>(36);
            footer.AddComponentParameter(37, "Variant", ConfirmVariant);
            // While busy the confirm button shows its loading state and is disabled, which
            // prevents a second Confirm from a repeated click.
            footer.AddComponentParameter(38, "Loading", IsBusy);
            footer.AddComponentParameter(39, "Disabled", IsBusy);
            footer.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OnConfirm()));
            footer.AddComponentParameter(41, "ChildContent", (RenderFragment)(label => label.AddContent(42, ConfirmText)));
            footer.CloseComponent();

            footer.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Confirm always ends by requesting a close with false, whether or not the parent handles
    /// Confirm.
    /// </summary>
    private async Task OnConfirm()
    {
        // Confirm is awaited before the close is reported, so the parent can finish its work, or
        // set IsBusy, while the dialog is still shown. If Confirm throws, IsOpenChanged(false) is
        // never raised and the dialog stays open.
        await Confirm.InvokeAsync();
        await IsOpenChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Cancel is awaited before the close is reported. If it throws, the dialog stays open.
    /// </summary>
    private async Task OnCancel()
    {
        await Cancel.InvokeAsync();
        await IsOpenChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Closing through the overlay's dismiss control, Escape or an outside click only forwards the
    /// new state. It does not raise Cancel, so Cancel fires only from the cancel button.
    /// </summary>
    private async Task HandleIsOpenChanged(bool open)
    {
        await IsOpenChanged.InvokeAsync(open);
    }
}
