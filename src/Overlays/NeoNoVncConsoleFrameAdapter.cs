/*
 * Adapts a noVNC iframe wrapper to the shared console transport. Commands are forwarded to the
 * frame and awaited for a result, and focus failures become exceptions. Reconnection delegates to
 * an optional callback supplied by the consumer. Paste reads the frame's clipboard text first and
 * then sends it to the console as a paste-text command.
 */
using System;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Expone el protocolo del iframe noVNC como el contrato común de consola.
/// </summary>
public sealed class NeoNoVncConsoleFrameAdapter : INeoVmConsoleTransport
{
    private readonly NeoNoVncConsoleFrame _frame;
    /// <summary>
    /// Optional; when null, ReconnectAsync silently does nothing while ReconnectCommandAsync
    /// returns a failed result instead of throwing.
    /// </summary>
    private readonly Func<Task>? _reconnect;

    public NeoNoVncConsoleFrameAdapter(NeoNoVncConsoleFrame frame, Func<Task>? reconnect = null)
    {
        _frame = frame ?? throw new ArgumentNullException(nameof(frame));
        _reconnect = reconnect;
    }

    public Task<NeoNoVncConsoleCommandResult> SendAsync(string command, object? payload = null) =>
        _frame.SendCommandAndWaitAsync(command, payload);

    /// <summary>
    /// A failed focus command is turned into an InvalidOperationException, using the frame's error
    /// text when one is present.
    /// </summary>
    public async Task FocusAsync()
    {
        var result = await SendAsync("focus");
        if (!result.Ok)
            throw new InvalidOperationException(result.Error ?? "El iframe no pudo enfocar la consola.");
    }

    public async Task ReconnectAsync()
    {
        if (_reconnect is null)
            return;

        await _reconnect();
    }

    public async Task<NeoNoVncConsoleCommandResult> ReconnectCommandAsync()
    {
        if (_reconnect is null)
            return new NeoNoVncConsoleCommandResult(false, false, "El consumidor iframe no configuró una reconexión.");

        await _reconnect();
        return new NeoNoVncConsoleCommandResult(true, true, null);
    }

    public async Task<NeoConsoleClipboardResult> PasteClipboardCommandAsync()
    {
        var clipboard = await _frame.ReadClipboardTextAsync();
        // A failed read and a null or empty text both yield the "empty" failure code, so nothing
        // is sent to the VM in either case.
        if (!clipboard.Ok || string.IsNullOrEmpty(clipboard.Text))
            return NeoConsoleClipboardResult.Failure("empty", clipboard.Error ?? "El portapapeles no contiene texto.");

        var result = await SendAsync("paste-text", new { text = clipboard.Text });
        return result.Ok
            ? NeoConsoleClipboardResult.Success("Texto enviado a la máquina virtual.")
            : NeoConsoleClipboardResult.Failure("send-failed", result.Error ?? "No se pudo enviar el texto a la VM.");
    }
}
