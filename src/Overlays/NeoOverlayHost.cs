/*
 * Mounts every programmatic overlay held by NeoDialogService, plus a toast container, for the
 * whole app. Each dialog and drawer is rendered with IsOpen fixed to true, so an overlay
 * disappears only when the service drops it. Closing from the UI comes back as
 * IsOpenChanged(false) and becomes Dialogs.Close(id), and the service's Changed event triggers a
 * re-render. Confirm and Cancel of the single confirmation go through CompleteConfirmationAsync,
 * which runs an optional ConfirmAction while showing a busy state. Navigation closes all overlays,
 * and the event subscriptions made in OnInitialized are removed in Dispose.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Host global de overlays. Colocar una vez en el root de la app para que
/// los toasts/dialogs/drawers programáticos tengan dónde montarse.
/// </summary>
public class NeoOverlayHost : ComponentBase, IDisposable
{
    [Inject] private NeoToastService Toasts { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private NeoDialogService Dialogs { get; set; } = default!;
    /// <summary>
    /// True while a confirmation is completing; passed as IsBusy and used to ignore repeated
    /// Confirm or Cancel clicks.
    /// </summary>
    private bool _confirmBusy;

    [Parameter] public int MaxVisibleToasts { get; set; } = 4;
    [Parameter] public string ToastPosition { get; set; } = "TopRight";
    [Parameter] public bool ClearOnNavigation { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NeoToastContainer>(0);
        builder.AddComponentParameter(1, "MaxToasts", MaxVisibleToasts);
        builder.AddComponentParameter(2, "Position", ToastPosition);
        builder.CloseComponent();

        // Iterates a copied array of the service's collection.
        foreach (var dialog in Dialogs.Dialogs.ToArray())
        {
            builder.OpenComponent<NeoDialog>(3);
            // Keyed by handle id so each NeoDialog instance stays paired with its entry when other
            // entries are added or removed, instead of being reused by position.
            builder.SetKey(dialog.Handle.Id);
            builder.AddComponentParameter(4, "Title", dialog.Options.Title);
            builder.AddComponentParameter(5, "Description", dialog.Options.Description);
            // Always open: closing is expressed by the service removing the entry.
            builder.AddComponentParameter(6, "IsOpen", true);
            builder.AddComponentParameter(7, "CloseOnEscape", dialog.Options.CloseOnEscape);
            builder.AddComponentParameter(8, "CloseOnClickOutside", dialog.Options.CloseOnClickOutside);
            builder.AddComponentParameter(9, "IsOpenChanged",
                EventCallback.Factory.Create<bool>(this, open => OnOverlayChanged(dialog.Handle.Id, open)));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, dialog.Options.Content)));
            builder.CloseComponent();
        }

        foreach (var drawer in Dialogs.Drawers.ToArray())
        {
            builder.OpenComponent<NeoDrawer>(12);
            builder.SetKey(drawer.Handle.Id);
            builder.AddComponentParameter(13, "Title", drawer.Options.Title);
            builder.AddComponentParameter(14, "Width", drawer.Options.Width);
            // NeoDrawer applies Width only to a fixed size.
            builder.AddComponentParameter(35, "Size", "Fixed");
            builder.AddComponentParameter(15, "Placement", drawer.Options.Placement);
            builder.AddComponentParameter(16, "IsOpen", true);
            builder.AddComponentParameter(17, "CloseOnEscape", drawer.Options.CloseOnEscape);
            builder.AddComponentParameter(18, "CloseOnClickOutside", drawer.Options.CloseOnClickOutside);
            builder.AddComponentParameter(19, "IsOpenChanged",
                EventCallback.Factory.Create<bool>(this, open => OnOverlayChanged(drawer.Handle.Id, open)));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddContent(21, drawer.Options.Content)));
            builder.CloseComponent();
        }

        // At most one confirmation is shown, after all dialogs and drawers.
        if (Dialogs.Confirmation is { } confirmation)
        {
            builder.OpenComponent<NeoConfirmDialog>(22);
            builder.AddComponentParameter(23, "Title", confirmation.Options.Title);
            builder.AddComponentParameter(24, "Message", confirmation.Options.Message);
            builder.AddComponentParameter(25, "Intent", confirmation.Options.Intent);
            builder.AddComponentParameter(26, "ConfirmText", confirmation.Options.ConfirmText);
            builder.AddComponentParameter(27, "CancelText", confirmation.Options.CancelText);
            builder.AddComponentParameter(28, "IsOpen", true);
            builder.AddComponentParameter(29, "IsBusy", _confirmBusy);
            builder.AddComponentParameter(30, "CloseOnEscape", confirmation.Options.CloseOnEscape);
            builder.AddComponentParameter(31, "CloseOnClickOutside", confirmation.Options.CloseOnClickOutside);
            builder.AddComponentParameter(32, "Confirm",
                EventCallback.Factory.Create(this, () => CompleteConfirmationAsync(confirmation.Handle.Id, true)));
            builder.AddComponentParameter(33, "Cancel",
                EventCallback.Factory.Create(this, () => CompleteConfirmationAsync(confirmation.Handle.Id, false)));
            // Escape or a backdrop click closes through OnOverlayChanged, calling Close(id)
            // without a result, while Confirm and Cancel above pass true or false.
            builder.AddComponentParameter(34, "IsOpenChanged",
                EventCallback.Factory.Create<bool>(this, open => OnOverlayChanged(confirmation.Handle.Id, open)));
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        // Changed may be raised outside the renderer's context, so Refresh marshals
        // StateHasChanged through InvokeAsync and discards the returned task.
        Dialogs.Changed += Refresh;
        Navigation.LocationChanged += OnLocationChanged;
    }

    private void Refresh() => InvokeAsync(StateHasChanged);

    private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        // Overlays are closed on every navigation; ClearOnNavigation controls only the toasts.
        Dialogs.CloseAll();
        if (ClearOnNavigation) Toasts.ClearAll();
    }

    /// <summary>
    /// Only close requests matter here; an open value of true is ignored because the host always
    /// passes IsOpen as true.
    /// </summary>
    private Task OnOverlayChanged(string id, bool open)
    {
        if (!open)
            Dialogs.Close(id);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Cancel passes false, which short-circuits so ConfirmAction never runs; Confirm with a
    /// ConfirmAction returning false closes with false, and without one closes with true.
    /// </summary>
    private async Task CompleteConfirmationAsync(string id, bool result)
    {
        if (_confirmBusy) return;
        _confirmBusy = true;
        // Renders the busy state before ConfirmAction is awaited.
        await InvokeAsync(StateHasChanged);
        try
        {
            var confirmation = Dialogs.Confirmation;
            var finalResult = result &&
                (confirmation?.Options.ConfirmAction is null ||
                 await confirmation.Value.Options.ConfirmAction(CancellationToken.None));
            Dialogs.Close(id, finalResult);
        }
        finally
        {
            // Reset even when ConfirmAction throws; in that case Close is skipped and the
            // confirmation stays mounted.
            _confirmBusy = false;
        }
    }

    /// <summary>
    /// Unsubscribes both handlers so the service and NavigationManager stop calling into this host
    /// after disposal.
    /// </summary>
    public void Dispose()
    {
        Dialogs.Changed -= Refresh;
        Navigation.LocationChanged -= OnLocationChanged;
    }
}
