/*
 * Keeps the open dialogs, open drawers and at most one pending confirmation in memory, and raises
 * Changed after each change so a listener can re-render. Each show call creates a handle whose
 * Closed task completes when Close finds its id or when CloseAll runs. Close searches dialogs
 * first, then drawers, then the confirmation. ConfirmAsync turns a null result into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed class NeoOverlayHandle
{
    /// <summary>
    /// Awaiting code resumes asynchronously rather than inline inside Complete. Without this,
    /// callers could run before Close has raised Changed.
    /// </summary>
    private readonly TaskCompletionSource<bool?> _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// The "N" format is 32 hex digits with no hyphens, and Close matches handles on this string.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString("N");

    public Task<bool?> Closed => _completion.Task;

    internal void Complete(bool? result)
    {
        // TrySetResult ignores any later completion instead of throwing.
        _completion.TrySetResult(result);
    }
}

public sealed class NeoDialogService
{
    internal readonly List<(NeoOverlayHandle Handle, NeoOverlayOptions Options)> Dialogs = [];
    internal readonly List<(NeoOverlayHandle Handle, NeoDrawerOptions Options)> Drawers = [];
    /// <summary>
    /// Null means no confirmation is open.
    /// </summary>
    internal (NeoOverlayHandle Handle, NeoConfirmOptions Options)? Confirmation;

    public event Action? Changed;

    public NeoOverlayHandle ShowDialog(NeoOverlayOptions options)
    {
        var handle = new NeoOverlayHandle();
        Dialogs.Add((handle, options));
        Changed?.Invoke();
        return handle;
    }

    public NeoOverlayHandle ShowDrawer(NeoDrawerOptions options)
    {
        var handle = new NeoOverlayHandle();
        Drawers.Add((handle, options));
        Changed?.Invoke();
        return handle;
    }

    public Task<bool> ConfirmAsync(NeoConfirmOptions options)
    {
        // A request made while another confirmation is open resolves to false at once and shows
        // nothing.
        if (Confirmation is not null)
        {
            return Task.FromResult(false);
        }

        var handle = new NeoOverlayHandle();
        Confirmation = (handle, options);
        Changed?.Invoke();
        return AwaitConfirmationAsync(handle.Closed);
    }

    private static async Task<bool> AwaitConfirmationAsync(Task<bool?> completion)
    {
        // A null result, as from CloseAll or from Close with no result, becomes false.
        return await completion ?? false;
    }

    public void Close(string id, bool? result = null)
    {
        var dialog = Dialogs.FirstOrDefault(item => item.Handle.Id == id);
        // When no id matches, FirstOrDefault returns a default tuple whose Handle is null, and
        // that null marks the miss.
        if (dialog.Handle is not null)
        {
            Dialogs.Remove(dialog);
            dialog.Handle.Complete(result);
            Changed?.Invoke();
            return;
        }

        var drawer = Drawers.FirstOrDefault(item => item.Handle.Id == id);
        if (drawer.Handle is not null)
        {
            Drawers.Remove(drawer);
            drawer.Handle.Complete(result);
            Changed?.Invoke();
            return;
        }

        // This is reached only when no dialog or drawer has the id. An unknown id changes nothing
        // and raises no Changed.
        if (Confirmation?.Handle.Id == id)
        {
            var current = Confirmation.Value;
            Confirmation = null;
            current.Handle.Complete(result);
            Changed?.Invoke();
        }
    }

    public void CloseAll()
    {
        // Every handle completes with null before the lists are cleared.
        foreach (var item in Dialogs)
        {
            item.Handle.Complete(null);
        }

        foreach (var item in Drawers)
        {
            item.Handle.Complete(null);
        }

        Dialogs.Clear();
        Drawers.Clear();

        if (Confirmation is not null)
        {
            Confirmation.Value.Handle.Complete(null);
        }

        Confirmation = null;
        Changed?.Invoke();
    }

}
