namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Represents the current state of a VNC console session.
/// </summary>
public enum NeoConsoleState
{
    /// <summary>Establishing the WebSocket and waiting for the RFB handshake.</summary>
    Connecting,
    /// <summary>Re-establishing a lost session (keeps the last frame visible).</summary>
    Reconnecting,
    /// <summary>The RFB handshake completed; live frames are flowing.</summary>
    Connected,
    /// <summary>The session was closed intentionally.</summary>
    Disconnected,
    /// <summary>The browser reported no network.</summary>
    Offline,
    /// <summary>The connection failed; a recovery action may be available.</summary>
    Error
}
