namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Common contract of a VM console, whether the session runs in the page
/// (<see cref="NeoNoVncConsoleHost"/>) or in an iframe (<see cref="NeoNoVncConsoleFrameAdapter"/>).
/// </summary>
public interface INeoVmConsoleTransport
{
    /// <summary>Gives keyboard focus to the remote screen.</summary>
    Task FocusAsync();

    /// <summary>Sends a command such as <see cref="NeoVmConsoleCommands.CtrlAltDel"/>.</summary>
    Task<NeoNoVncConsoleCommandResult> SendAsync(string command, object? payload = null);

    /// <summary>Opens the session again and reports the outcome.</summary>
    Task<NeoNoVncConsoleCommandResult> ReconnectCommandAsync();
}

/// <summary>
/// Commands of a <see cref="NeoNoVncConsoleHost"/> in the same page, beyond the common contract.
/// </summary>
public interface INeoNoVncConsoleDirectAdapter : INeoVmConsoleTransport
{
    Task ReconnectAsync();

    Task<NeoConsoleClipboardResult> PasteClipboardCommandAsync();
}

/// <summary>
/// Outcome of a console command, also the JSON shape the script replies with.
/// <paramref name="Handled"/> tells whether the console took the command at all,
/// <paramref name="Ok"/> whether it succeeded and <paramref name="Error"/> why not.
/// </summary>
public sealed record NeoNoVncConsoleCommandResult(bool Handled, bool Ok, string? Error);

/// <summary>The machine, learner and course a console session belongs to.</summary>
public sealed record NeoNoVncAssignment(int VmId, string UserId, string CourseId);

/// <summary>Raised once the remote screen of an assignment is connected.</summary>
public sealed record NeoNoVncConsoleOpenedEventArgs(NeoNoVncAssignment Assignment);
