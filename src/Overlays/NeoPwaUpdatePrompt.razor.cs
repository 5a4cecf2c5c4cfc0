/*
 * Shows an update prompt as a NeoDialog when IsOpen is true, and renders nothing otherwise. The
 * body shows the message, an optional version line and a warning while unsafe work runs. The
 * footer offers reload, postpone or close actions, chosen from IsMandatory, HasUnsafeWork,
 * Reloading and whether OnReload has a handler. Every close request, from the dialog or a footer
 * button, goes through DismissAsync. DismissAsync may raise OnPostpone and then reports through
 * IsOpenChanged, leaving the parent to update IsOpen.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Presentation;
using FluentMessageIntent = Microsoft.FluentUI.AspNetCore.Components.MessageIntent;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Prompt shown when a new PWA service worker has a ready version. It does not
/// force a reload; the host app decides whether a mandatory update can apply
/// immediately or must wait for safe-state work to finish.
/// </summary>
public class NeoPwaUpdatePrompt : ComponentBase
{
    /// <summary>Whether the prompt is visible.</summary>
    [Parameter] public bool IsOpen { get; set; }

    /// <summary>Fired when visibility changes.</summary>
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    /// <summary>Optional version string.</summary>
    [Parameter] public string? Version { get; set; }

    /// <summary>Whether deferring the update is forbidden.</summary>
    [Parameter] public bool IsMandatory { get; set; }

    /// <summary>Whether safe-state reload work is still running.</summary>
    [Parameter] public bool HasUnsafeWork { get; set; }

    /// <summary>Optional override for body copy.</summary>
    [Parameter] public string? Message { get; set; }

    /// <summary>Whether a reload is in flight.</summary>
    [Parameter] public bool Reloading { get; set; }

    /// <summary>Invoked when the user chooses to reload now.</summary>
    [Parameter] public EventCallback OnReload { get; set; }

    /// <summary>Invoked when the user defers the update.</summary>
    [Parameter] public EventCallback OnPostpone { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any component is opened means a closed prompt leaves no dialog in the
        // tree. The parent must re-render with IsOpen true to show it again.
        if (!IsOpen)
        {
            return;
        }

        builder.OpenComponent<NeoDialog>(0);
        builder.AddComponentParameter(1, "Title", "Actualización disponible");
        // This is always true here because the closed case has already returned. Close requests
        // from the dialog go to DismissAsync instead of changing local state.
        builder.AddComponentParameter(2, "IsOpen", true);
        builder.AddComponentParameter(3, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, DismissAsync));
        // The dismiss button and Escape both follow CanDismiss. Clicks outside never close the
        // dialog, so a mandatory update cannot be dismissed by accident.
        builder.AddComponentParameter(4, "ShowDismiss", CanDismiss);
        builder.AddComponentParameter(5, "CloseOnClickOutside", false);
        builder.AddComponentParameter(6, "CloseOnEscape", CanDismiss);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(8, "p");
            body.AddContent(9, Message ?? "Hay una nueva versión disponible.");
            body.CloseElement();
            if (!string.IsNullOrWhiteSpace(Version))
            {
                body.OpenElement(10, "p");
                body.AddMarkupContent(11, "Versión: ");
                body.AddContent(12, Version);
                body.CloseElement();
            }
            if (HasUnsafeWork)
            {
                body.OpenComponent<NeoInlineMessage>(13);
                body.AddComponentParameter(14, "Intent", FluentMessageIntent.Warning);
                body.AddComponentParameter(15, "Message", "Hay trabajo activo. Recarga solo cuando sea seguro.");
                body.CloseComponent();
            }
        }));
        builder.AddAttribute(16, "FooterContent", (RenderFragment)(footer =>
        {
            // The reload button appears only when the host handles OnReload. It stays disabled
            // while unsafe work or a reload is running, so reloading waits for a safe state.
            if (OnReload.HasDelegate)
            {
                footer.OpenComponent<NeoButton>(17);
                footer.AddComponentParameter(18, "Variant", "Accent");
                footer.AddComponentParameter(19, "Loading", Reloading);
                footer.AddComponentParameter(20, "Disabled", HasUnsafeWork || Reloading);
                footer.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OnReload.InvokeAsync()));
                footer.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, "Recargar ahora")));
                footer.CloseComponent();
            }
            if (CanPostpone)
            {
                footer.OpenComponent<NeoButton>(24);
                footer.AddComponentParameter(25, "Variant", "Text");
                footer.AddComponentParameter(26, "Disabled", Reloading);
                footer.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => PostponeAsync()));
                // With unsafe work pending, the postpone label tells the user the update will
                // apply once it is safe.
                footer.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, HasUnsafeWork ? "Actualizar cuando sea seguro" : "Posponer")));
                footer.CloseComponent();
            }
            else if (!OnReload.HasDelegate)
            {
                footer.OpenComponent<NeoButton>(30);
                footer.AddComponentParameter(31, "Variant", "Secondary");
                footer.AddComponentParameter(32, "Disabled", Reloading);
                footer.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => DismissAsync(false)));
                footer.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(35, "Cerrar")));
                footer.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private async Task DismissAsync(bool value)
    {
        // Only a close request (false) counts as postponing, and only when postponing is allowed
        // and no reload is in flight. IsOpenChanged fires in every case afterwards.
        if (!value && CanPostpone && !Reloading)
        {
            await OnPostpone.InvokeAsync();
        }

        await IsOpenChanged.InvokeAsync(value);
    }

    /// <summary>
    /// Example: IsMandatory true with HasUnsafeWork false gives false, so the user must reload.
    /// With HasUnsafeWork true it gives true, so even a mandatory update can wait.
    /// </summary>
    private bool CanPostpone => !IsMandatory || HasUnsafeWork;

    /// <summary>
    /// Example: a mandatory update with no unsafe work and an OnReload handler gives false, leaving
    /// only the reload button. Without an OnReload handler it gives true, so the prompt can still
    /// be closed.
    /// </summary>
    private bool CanDismiss => !Reloading && (CanPostpone || !OnReload.HasDelegate);

    private async Task PostponeAsync() => await DismissAsync(false);
}
