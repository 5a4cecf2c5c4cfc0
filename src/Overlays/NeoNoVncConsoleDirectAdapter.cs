/*
 * Forwards console commands, focus, reconnect and clipboard paste to one NeoNoVncConsoleHost.
 * Callers using either the direct-adapter interface or the console transport interface therefore
 * drive the same host. Most methods return the host's task as is.
 */
using System;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Puente C#/Blazor hacia los comandos internos del host noVNC.
/// </summary>
public sealed class NeoNoVncConsoleDirectAdapter(NeoNoVncConsoleHost host)
    : INeoNoVncConsoleDirectAdapter, INeoVmConsoleTransport
{
    /// <summary>
    /// Failing fast here means every later call can use the host without a null check.
    /// </summary>
    private readonly NeoNoVncConsoleHost _host = host ?? throw new ArgumentNullException(nameof(host));

    public Task<NeoNoVncConsoleCommandResult> SendAsync(string command, object payload = null)
    {
        return _host.SendCommandAsync(command, payload);
    }

    public Task FocusAsync()
    {
        return _host.FocusConsoleAsync();
    }

    public Task ReconnectAsync()
    {
        return _host.ReconnectAsync();
    }

    /// <summary>
    /// Waits for the host to reconnect, then checks its State. The second flag is true only when
    /// the state reached Connected; otherwise it is false and an error message is attached.
    /// </summary>
    public async Task<NeoNoVncConsoleCommandResult> ReconnectCommandAsync()
    {
        await _host.ReconnectAsync();
        return _host.State == NeoConsoleState.Connected
            ? new NeoNoVncConsoleCommandResult(true, true, null)
            : new NeoNoVncConsoleCommandResult(true, false, "La reconexión no terminó en estado conectado.");
    }

    public Task<NeoConsoleClipboardResult> PasteClipboardCommandAsync()
    {
        return _host.PasteClipboardCommandAsync();
    }
}

/// <summary>
/// Result shape holding a success flag, the clipboard text and an error message.
/// </summary>
public sealed record NeoNoVncConsoleClipboardResult(
    bool Ok,
    string Text,
    string Error);
