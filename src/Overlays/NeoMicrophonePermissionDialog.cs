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
    /// Closing is blocked while a request is in flight, and a required dialog can only be dismissed
    /// once permission is granted. Fallback and settings remain the only exits from a required,
    /// denied state.
    /// </summary>
    private bool CanDismiss => !Requesting && (!IsRequired || State is MediaPermissionState.Granted);

    private string DialogTitle => State switch
    {
        MediaPermissionState.Granted => "Micrófono disponible",
        MediaPermissionState.Denied => "Permiso de micrófono bloqueado",
        _ => "Permiso de micrófono"
    };

    private string DeniedMessage =>
        string.IsNullOrWhiteSpace(BrowserName)
            ? "El micrófono está bloqueado. Habilítalo desde los permisos del navegador."
            : $"El micrófono está bloqueado. Habilítalo desde los permisos de {BrowserName}.";

    private async Task HandleOpenChangedAsync(bool isOpen)
    {
        // Open requests from the inner dialog are ignored, and a close attempt while CanDismiss is
        // false is dropped. NeoDialog keeps receiving IsOpen = true, so the dialog stays visible.
        if (!isOpen && CanDismiss)
            await CloseAsync();
    }

    private async Task CloseAsync()
    {
        // The two-way binding is updated before OnDismiss runs, so a dismiss handler already sees
        // the parent's IsOpen as false.
        await IsOpenChanged.InvokeAsync(false);
        await OnDismiss.InvokeAsync();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // When closed, nothing is rendered at all, so NeoDialog is torn down rather than hidden
        // and its state does not survive reopening.
        if (IsOpen)
        {
        builder.OpenComponent<NeoDialog>(0);
        builder.AddComponentParameter(1, "Title", DialogTitle);
        // This is always true here because the open state is owned by this component's IsOpen.
        // Closing goes through HandleOpenChangedAsync instead of the inner dialog's own flag.
        builder.AddComponentParameter(2, "IsOpen", true);
        builder.AddComponentParameter(3, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, HandleOpenChangedAsync));
        // The close button, outside click and Escape all follow the same CanDismiss rule as the
        // footer "Cerrar" button.
        builder.AddComponentParameter(4, "ShowDismiss", CanDismiss);
        builder.AddComponentParameter(5, "CloseOnClickOutside", CanDismiss);
        builder.AddComponentParameter(6, "CloseOnEscape", CanDismiss);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(__builder2 => {
            __builder2.OpenElement(8, "div");
            __builder2.AddAttribute(9, "class", "neo-microphone-permission-content");
            __builder2.OpenElement(10, "p");
            // A null Reason falls back to the default sentence, but an empty string is shown as an
            // empty paragraph.
            __builder2.AddContent(11, Reason ?? "Se necesita el micrófono para realizar llamadas desde el navegador.");
            __builder2.CloseElement();
            switch (State)
            {
            case MediaPermissionState.Granted:
                __builder2.OpenComponent<NeoInlineMessage>(12);
                __builder2.AddComponentParameter(13, "Intent", MessageIntent.Success);
                __builder2.AddComponentParameter(14, "Message", "El micrófono está disponible para las llamadas.");
                __builder2.CloseComponent();
                break;
            case MediaPermissionState.Denied:
                __builder2.OpenComponent<NeoInlineMessage>(15);
                __builder2.AddComponentParameter(16, "Intent", MessageIntent.Error);
                __builder2.AddComponentParameter(17, "Message", DeniedMessage);
                __builder2.CloseComponent();
                break;
            default:
                __builder2.OpenComponent<NeoInlineMessage>(18);
                __builder2.AddComponentParameter(19, "Intent", MessageIntent.Info);
                __builder2.AddComponentParameter(20, "Message", "El navegador solicitará acceso al micrófono.");
                __builder2.CloseComponent();
                break;
            }
            __builder2.CloseElement();
        }));
        builder.AddAttribute(21, "FooterContent", (RenderFragment)(__builder2 => {
            // The primary action depends on the state. Unknown asks for permission, Denied points
            // to browser settings, and any other state, including Granted, gets "Continuar", which
            // closes the dialog.
            if (State == MediaPermissionState.Unknown)
            {
                __builder2.OpenComponent<NeoButton>(22);
                __builder2.AddComponentParameter(23, "Variant", "Accent");
                __builder2.AddComponentParameter(24, "Loading", Requesting);
                __builder2.AddComponentParameter(25, "Disabled", Requesting);
                __builder2.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => OnRequest.InvokeAsync()));
                __builder2.AddAttribute(27, "ChildContent", (RenderFragment)(__builder3 => {
                    __builder3.AddMarkupContent(28, "Permitir micrófono");
                }));
                __builder2.CloseComponent();
            }
            else if (State == MediaPermissionState.Denied)
            {
                __builder2.OpenComponent<NeoButton>(29);
                __builder2.AddComponentParameter(30, "Variant", "Accent");
                __builder2.AddComponentParameter(31, "Disabled", Requesting);
                __builder2.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => OnOpenBrowserSettings.InvokeAsync()));
                __builder2.AddAttribute(33, "ChildContent", (RenderFragment)(__builder3 => {
                    __builder3.AddMarkupContent(34, "Abrir configuración");
                }));
                __builder2.CloseComponent();
            }
            else
            {
                __builder2.OpenComponent<NeoButton>(35);
                __builder2.AddComponentParameter(36, "Variant", "Accent");
                // "Continuar" calls CloseAsync directly, bypassing CanDismiss. It also raises
                // OnDismiss, so granted users leave through the same path as dismissals.
                __builder2.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => CloseAsync()));
                __builder2.AddAttribute(38, "ChildContent", (RenderFragment)(__builder3 => {
                    __builder3.AddContent(39, "Continuar");
                }));
                __builder2.CloseComponent();
            }
            // The fallback is hidden once the microphone is granted, because a callback is no
            // longer needed.
            if (CanUseFallback && State != MediaPermissionState.Granted)
            {
                __builder2.OpenComponent<NeoButton>(40);
                __builder2.AddComponentParameter(41, "Variant", "Secondary");
                __builder2.AddComponentParameter(42, "Disabled", Requesting);
                __builder2.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => OnUseFallback.InvokeAsync()));
                __builder2.AddAttribute(44, "ChildContent", (RenderFragment)(__builder3 => {
                    __builder3.AddContent(45, "Usar llamada de retorno");
                }));
                __builder2.CloseComponent();
            }
            // "Cerrar" is only offered when dismissal is allowed and the state is not Granted,
            // since the granted state already has "Continuar" as its close button.
            if (CanDismiss && State != MediaPermissionState.Granted)
            {
                __builder2.OpenComponent<NeoButton>(46);
                __builder2.AddComponentParameter(47, "Variant", "Text");
                __builder2.AddComponentParameter(48, "Disabled", Requesting);
                __builder2.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs _) => CloseAsync()));
                __builder2.AddAttribute(50, "ChildContent", (RenderFragment)(__builder3 => {
                    __builder3.AddContent(51, "Cerrar");
                }));
                __builder2.CloseComponent();
            }
        }));
        builder.CloseComponent();
        }
    }
}
