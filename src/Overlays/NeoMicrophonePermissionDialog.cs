/*
 * Renders a microphone-permission dialog, only while IsOpen is true, by wrapping NeoDialog and
 * choosing its title, inline message and footer buttons from State. The parent owns all state:
 * this component never changes State, Requesting or IsOpen itself. It only raises OnRequest,
 * OnOpenBrowserSettings or OnUseFallback, and on close it reports false through IsOpenChanged and
 * then raises OnDismiss. One derived flag, CanDismiss, controls the dialog's dismiss button,
 * closing on outside click and Escape, and the footer's Cerrar button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoMicrophonePermissionDialog : ComponentBase
{

    /// <summary>Controls open state with <c>@bind-IsOpen</c>.</summary>
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public MediaPermissionState State { get; set; }
    [Parameter] public string? BrowserName { get; set; }
    [Parameter] public string? Reason { get; set; }
    [Parameter] public bool CanUseFallback { get; set; }
    [Parameter] public bool Requesting { get; set; }
    [Parameter] public bool IsRequired { get; set; } = true;
    [Parameter] public EventCallback OnRequest { get; set; }
    [Parameter] public EventCallback OnOpenBrowserSettings { get; set; }
    [Parameter] public EventCallback OnUseFallback { get; set; }
    [Parameter] public EventCallback OnDismiss { get; set; }

    /// <summary>
    /// False while a request is in progress; otherwise true when the permission is optional or
    /// already granted. Example: IsRequired true, State Denied, Requesting false gives false, so
    /// the dialog offers no way to close and only the settings and fallback buttons remain.
    /// </summary>
    private bool CanDismiss => !Requesting && (!IsRequired || State is MediaPermissionState.Granted);

    /// <summary>
    /// Only Granted and Denied get their own title; Unknown and any other state share the generic
    /// one.
    /// </summary>
    private string DialogTitle => State switch
    {
        MediaPermissionState.Granted => "Micrófono disponible",
        MediaPermissionState.Denied => "Permiso de micrófono bloqueado",
        _ => "Permiso de micrófono"
    };

    /// <summary>
    /// Names the browser only when BrowserName has non-whitespace text; null, empty or blank names
    /// fall back to the generic wording.
    /// </summary>
    private string DeniedMessage =>
        string.IsNullOrWhiteSpace(BrowserName)
            ? "El micrófono está bloqueado. Habilítalo desde los permisos del navegador."
            : $"El micrófono está bloqueado. Habilítalo desde los permisos de {BrowserName}.";

    /// <summary>
    /// NeoDialog routes every close attempt (dismiss button, outside click, Escape) here. Attempts
    /// are ignored while CanDismiss is false, so a required, unanswered dialog stays open. An open
    /// notification (true) is ignored because the parent controls IsOpen.
    /// </summary>
    private async Task HandleOpenChangedAsync(bool isOpen)
    {
        if (!isOpen && CanDismiss)
            await CloseAsync();
    }

    private async Task CloseAsync()
    {
        // The bound open flag is set to false first, and OnDismiss is raised after that.
        await IsOpenChanged.InvokeAsync(false);
        await OnDismiss.InvokeAsync();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Closing removes NeoDialog from the tree instead of passing it false, which is why IsOpen
        // is always sent to it as true.
        if (IsOpen)
        {
        builder.OpenComponent<NeoDialog>(0);
        builder.AddComponentParameter(1, "Title", DialogTitle);
        builder.AddComponentParameter(2, "IsOpen", true);
        builder.AddComponentParameter(3, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, HandleOpenChangedAsync));
        builder.AddComponentParameter(4, "ShowDismiss", CanDismiss);
        builder.AddComponentParameter(5, "CloseOnClickOutside", CanDismiss);
        builder.AddComponentParameter(6, "CloseOnEscape", CanDismiss);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => {
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "neo-microphone-permission-content");
            content.OpenElement(10, "p");
            // Only a null Reason falls back to the default text; an empty string renders an empty
            // paragraph.
            content.AddContent(11, Reason ?? "Se necesita el micrófono para realizar llamadas desde el navegador.");
            content.CloseElement();
            // Each state uses its own sequence numbers, so a state change replaces the
            // NeoInlineMessage instead of updating it in place.
            switch (State)
            {
            case MediaPermissionState.Granted:
                content.OpenComponent<NeoInlineMessage>(12);
                content.AddComponentParameter(13, "Intent", MessageIntent.Success);
                content.AddComponentParameter(14, "Message", "El micrófono está disponible para las llamadas.");
                content.CloseComponent();
                break;
            case MediaPermissionState.Denied:
                content.OpenComponent<NeoInlineMessage>(15);
                content.AddComponentParameter(16, "Intent", MessageIntent.Error);
                content.AddComponentParameter(17, "Message", DeniedMessage);
                content.CloseComponent();
                break;
            default:
                content.OpenComponent<NeoInlineMessage>(18);
                content.AddComponentParameter(19, "Intent", MessageIntent.Info);
                content.AddComponentParameter(20, "Message", "El navegador solicitará acceso al micrófono.");
                content.CloseComponent();
                break;
            }
            content.CloseElement();
        }));
        builder.AddAttribute(21, "FooterContent", (RenderFragment)(content => {
            // The primary footer action depends on State: Unknown asks the parent to request
            // permission, Denied asks it to open browser settings, and every other state gets a
            // button that simply closes the dialog.
            if (State == MediaPermissionState.Unknown)
            {
                content.OpenComponent<NeoButton>(22);
                content.AddComponentParameter(23, "Variant", "Accent");
                // While Requesting, the button shows a loading state and is disabled, so the
                // parent cannot be asked to request twice.
                content.AddComponentParameter(24, "Loading", Requesting);
                content.AddComponentParameter(25, "Disabled", Requesting);
                content.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => OnRequest.InvokeAsync()));
                content.AddAttribute(27, "ChildContent", (RenderFragment)(label => {
                    label.AddMarkupContent(28, "Permitir micrófono");
                }));
                content.CloseComponent();
            }
            else if (State == MediaPermissionState.Denied)
            {
                content.OpenComponent<NeoButton>(29);
                content.AddComponentParameter(30, "Variant", "Accent");
                content.AddComponentParameter(31, "Disabled", Requesting);
                content.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => OnOpenBrowserSettings.InvokeAsync()));
                content.AddAttribute(33, "ChildContent", (RenderFragment)(label => {
                    label.AddMarkupContent(34, "Abrir configuración");
                }));
                content.CloseComponent();
            }
            else
            {
                content.OpenComponent<NeoButton>(35);
                content.AddComponentParameter(36, "Variant", "Accent");
                // Continuar calls CloseAsync directly and skips the CanDismiss check that
                // HandleOpenChangedAsync applies.
                content.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => CloseAsync()));
                content.AddAttribute(38, "ChildContent", (RenderFragment)(label => {
                    label.AddContent(39, "Continuar");
                }));
                content.CloseComponent();
            }
            // The fallback is shown only when the parent enables it and the microphone has not
            // been granted.
            if (CanUseFallback && State != MediaPermissionState.Granted)
            {
                content.OpenComponent<NeoButton>(40);
                content.AddComponentParameter(41, "Variant", "Secondary");
                content.AddComponentParameter(42, "Disabled", Requesting);
                content.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => OnUseFallback.InvokeAsync()));
                content.AddAttribute(44, "ChildContent", (RenderFragment)(label => {
                    label.AddContent(45, "Usar llamada de retorno");
                }));
                content.CloseComponent();
            }
            // Hidden in Granted, where Continuar already closes the dialog. It also disappears
            // whenever closing is not allowed.
            if (CanDismiss && State != MediaPermissionState.Granted)
            {
                content.OpenComponent<NeoButton>(46);
                content.AddComponentParameter(47, "Variant", "Text");
                content.AddComponentParameter(48, "Disabled", Requesting);
                content.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => CloseAsync()));
                content.AddAttribute(50, "ChildContent", (RenderFragment)(label => {
                    label.AddContent(51, "Cerrar");
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
        }
    }
}
