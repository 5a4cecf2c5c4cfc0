namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Disposed is terminal for a host; the adapter surface below has no call that returns to
/// Uninitialized.
/// </summary>
public enum WebRtcHostState
{
    Uninitialized,
    Initializing,
    Ready,
    Registering,
    Error,
    Disposed
}

/// <summary>
/// Events are raised by the event source; subscribers should unsubscribe to avoid keeping
/// components alive.
/// </summary>
public interface IWebRtcPhoneEventSource
{
    event Action<WebRtcHostStateChanged> StateChanged;
    event Action<WebRtcIncomingCall> IncomingCall;
    event Action<WebRtcHostError> Error;
}

/// <summary>
/// InitializeAsync takes a session and optional device ids; null device ids leave device choice to
/// the host.
/// </summary>
public interface IWebRtcPhoneAdapter
{
    ValueTask InitializeAsync(
        WebRtcClientSession session,
        string? inputDeviceId,
        string? outputDeviceId);
    ValueTask DialAsync(string destination);
    ValueTask AnswerAsync();
    ValueTask HangUpAsync();
    ValueTask SetMutedAsync(bool value);
    /// <summary>
    /// Either id may be null to keep that side unchanged or defaulted.
    /// </summary>
    ValueTask SetDevicesAsync(string? inputDeviceId, string? outputDeviceId);
}

/// <summary>Client session handed to the adapter; the host refuses it once ExpiresAt has passed.</summary>
public sealed record WebRtcClientSession(DateTimeOffset ExpiresAt);

/// <summary>Error reported by the host or its adapter, with a machine-readable code.</summary>
public sealed record WebRtcHostError(string Message, string Code);

/// <summary>A host state transition with an optional detail text.</summary>
public sealed record WebRtcHostStateChanged(WebRtcHostState State, string? Detail);

/// <summary>An incoming call raised by the adapter's event source.</summary>
public sealed record WebRtcIncomingCall;
