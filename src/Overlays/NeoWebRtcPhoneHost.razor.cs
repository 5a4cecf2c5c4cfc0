/*
 * Wraps a WebRTC phone adapter in a Blazor component and reports its lifecycle through a bindable
 * State and several event callbacks. InitializeAsync must run first. It checks the session and
 * adapter, subscribes to adapter events, moves to Initializing and then Ready, and arranges a
 * session-expiry warning. Dial, answer, mute and device commands run only while Ready. Every
 * rejection or adapter failure goes through RejectAsync, which sets Error and raises OnError with
 * a short code. Adapter events are dispatched onto the renderer with InvokeAsync, and DisposeAsync
 * detaches everything.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoWebRtcPhoneHost : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Set only when the adapter also implements the event-source interface, and kept so
    /// Unsubscribe detaches from the same object even if the Adapter parameter is later replaced.
    /// </summary>
    private IWebRtcPhoneEventSource? _eventSource;
    /// <summary>
    /// One-shot timer for the expiry warning; replaced on each successful initialization and
    /// disposed in DisposeAsync.
    /// </summary>
    private Timer? _expiryTimer;

    [Parameter]
    public WebRtcClientSession? Session { get; set; }

    [Parameter]
    public IWebRtcPhoneAdapter? Adapter { get; set; }

    /// <summary>
    /// Written by PublishAsync and echoed through StateChanged, so a parent binding this parameter
    /// receives every transition the host makes.
    /// </summary>
    [Parameter]
    public WebRtcHostState State { get; set; }

    [Parameter]
    public EventCallback<WebRtcHostState> StateChanged { get; set; }

    [Parameter]
    public string? InputDeviceId { get; set; }

    [Parameter]
    public EventCallback<string?> InputDeviceIdChanged { get; set; }

    [Parameter]
    public string? OutputDeviceId { get; set; }

    [Parameter]
    public EventCallback<string?> OutputDeviceIdChanged { get; set; }

    [Parameter]
    public bool IsMuted { get; set; }

    [Parameter]
    public EventCallback<bool> IsMutedChanged { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public EventCallback OnReady { get; set; }

    [Parameter]
    public EventCallback<WebRtcHostStateChanged> OnStateChanged { get; set; }

    [Parameter]
    public EventCallback<WebRtcIncomingCall> OnIncomingCall { get; set; }

    [Parameter]
    public EventCallback<WebRtcHostError> OnError { get; set; }

    [Parameter]
    public EventCallback<DateTimeOffset> OnSessionExpiring { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // The state is lowered into a CSS class, so Ready renders "neo-webrtc-phone-host
        // state-ready".
        __builder.AddAttribute(1, "class", "neo-webrtc-phone-host state-" + State.ToString().ToLowerInvariant());
        __builder.AddAttribute(2, "role", "status");
        __builder.AddAttribute(3, "aria-live", "polite");
        __builder.AddAttribute(4, "aria-label", $"Host WebRTC: {State}");
        __builder.AddContent(5, ChildContent);
        __builder.CloseElement();
    }

    public async ValueTask InitializeAsync()
    {
        // The first failing check wins; each ends initialization with State set to Error and a
        // distinct code.
        if (Disabled)
        {
            await RejectAsync("El host WebRTC está deshabilitado.", "host-disabled");
            return;
        }

        if (Session is null)
        {
            await RejectAsync("No hay una sesión WebRTC vigente.", "session-unavailable");
            return;
        }

        if (Session.ExpiresAt <= DateTimeOffset.UtcNow)
        {
            await RejectAsync("La sesión WebRTC expiró.", "session-expired");
            return;
        }

        if (Adapter is null)
        {
            await RejectAsync("No hay adaptador WebRTC autorizado configurado.", "adapter-unavailable");
            return;
        }

        // Subscribing before the adapter starts lets state, call or error events raised during its
        // initialization reach the host.
        Subscribe(Adapter);
        await PublishAsync(WebRtcHostState.Initializing, "Inicializando adaptador");

        try
        {
            await Adapter.InitializeAsync(Session, InputDeviceId, OutputDeviceId);
            await PublishAsync(WebRtcHostState.Ready, "Adaptador listo");

            // The expiry warning fires once when five minutes remain: right after Ready if that point
            // has passed, otherwise from a timer (a session ending in 10 minutes warns 5 minutes on).
            // A warning past the timer's limit (about 49.7 days) is not scheduled.
            _expiryTimer?.Dispose();
            var expiresAt = Session.ExpiresAt;
            var warnIn = expiresAt - DateTimeOffset.UtcNow - TimeSpan.FromMinutes(5);
            if (warnIn <= TimeSpan.Zero)
            {
                await OnSessionExpiring.InvokeAsync(expiresAt);
            }
            else if (warnIn.TotalMilliseconds <= 0xFFFFFFFE)
            {
                // The timer callback runs off the renderer, so InvokeAsync moves the warning back
                // onto the component's dispatcher.
                _expiryTimer = new Timer(_ => _ = InvokeAsync(() => OnSessionExpiring.InvokeAsync(expiresAt)), null, warnIn, Timeout.InfiniteTimeSpan);
            }
        }
        catch (Exception)
        {
            // Any exception after Ready was published, including one from an OnSessionExpiring
            // handler, also lands here, so State ends as Error; the adapter subscription is left
            // in place.
            await RejectAsync("No se pudo inicializar el adaptador WebRTC.", "initialization-failed");
        }
    }

    public async ValueTask DialAsync(string destination)
    {
        // Readiness is checked before the destination, so an empty destination while not Ready is
        // reported as dial-unavailable.
        if (!await CanExecuteAsync("dial-unavailable"))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(destination))
        {
            await RejectAsync("El destino de llamada es obligatorio.", "destination-required");
            return;
        }

        // CanExecuteAsync has already confirmed that Adapter is non-null.
        await ExecuteAsync(() => Adapter!.DialAsync(destination), "dial-failed");
    }

    public async ValueTask AnswerAsync()
    {
        if (!await CanExecuteAsync("answer-unavailable"))
        {
            return;
        }

        await ExecuteAsync(() => Adapter!.AnswerAsync(), "answer-failed");
    }

    public async ValueTask HangUpAsync()
    {
        // Hang-up skips CanExecuteAsync, so it still reaches the adapter when the host is
        // Disabled, in Error or not yet Ready.
        if (Adapter is null)
        {
            await RejectAsync("El adaptador WebRTC no está disponible.", "hangup-unavailable");
            return;
        }

        await ExecuteAsync(() => Adapter.HangUpAsync(), "hangup-failed");
    }

    public async ValueTask SetMutedAsync(bool value)
    {
        // Because of short-circuiting, IsMuted changes and is announced only after the adapter
        // succeeds; on failure it keeps its old value.
        if (await CanExecuteAsync("mute-unavailable") && await ExecuteAsync(() => Adapter!.SetMutedAsync(value), "mute-failed"))
        {
            IsMuted = value;
            await IsMutedChanged.InvokeAsync(value);
        }
    }

    public async ValueTask SetDevicesAsync(string? inputDeviceId, string? outputDeviceId)
    {
        // Both device ids are stored and announced together, even if only one of them changed.
        if (await CanExecuteAsync("devices-unavailable") && await ExecuteAsync(() => Adapter!.SetDevicesAsync(inputDeviceId, outputDeviceId), "devices-failed"))
        {
            InputDeviceId = inputDeviceId;
            OutputDeviceId = outputDeviceId;
            await InputDeviceIdChanged.InvokeAsync(inputDeviceId);
            await OutputDeviceIdChanged.InvokeAsync(outputDeviceId);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Handlers are detached first so adapter events arriving during or after disposal cannot
        // publish new states.
        Unsubscribe();
        _expiryTimer?.Dispose();
        // Guards against publishing Disposed a second time when DisposeAsync is called more than
        // once.
        if (State != WebRtcHostState.Disposed)
        {
            await PublishAsync(WebRtcHostState.Disposed, "Host liberado");
        }
    }

    /// <summary>
    /// Example: while State is Initializing this returns false, and the rejection itself moves
    /// State to Error. Commands then stay blocked until something publishes Ready again.
    /// </summary>
    private async ValueTask<bool> CanExecuteAsync(string code)
    {
        if (!Disabled && Adapter is not null && State == WebRtcHostState.Ready)
        {
            return true;
        }

        await RejectAsync("El host WebRTC no está listo para ejecutar el comando.", code);
        return false;
    }

    /// <summary>
    /// Turns any exception from the adapter into an Error state and the given code, returning false
    /// so callers skip their follow-up updates.
    /// </summary>
    private async ValueTask<bool> ExecuteAsync(Func<ValueTask> command, string code)
    {
        try
        {
            await command();
            return true;
        }
        catch (Exception)
        {
            await RejectAsync("El adaptador WebRTC no pudo completar el comando.", code);
            return false;
        }
    }

    private async ValueTask RejectAsync(string message, string code)
    {
        // State is set before OnError runs, so OnError handlers already see Error.
        await PublishAsync(WebRtcHostState.Error, message);
        await OnError.InvokeAsync(new WebRtcHostError(message, code));
    }

    /// <summary>
    /// Runs even when the state is unchanged. Both StateChanged and OnStateChanged fire on every
    /// call, and OnReady fires last, only for Ready.
    /// </summary>
    private async ValueTask PublishAsync(WebRtcHostState state, string? detail = null)
    {
        State = state;
        await StateChanged.InvokeAsync(state);
        await OnStateChanged.InvokeAsync(new WebRtcHostStateChanged(state, detail));
        if (state == WebRtcHostState.Ready)
        {
            await OnReady.InvokeAsync();
        }
    }

    private void Subscribe(IWebRtcPhoneAdapter adapter)
    {
        // Clearing any earlier subscription first keeps handlers from being attached twice when
        // InitializeAsync runs again.
        Unsubscribe();
        if (adapter is not IWebRtcPhoneEventSource eventSource)
        {
            return;
        }

        _eventSource = eventSource;
        eventSource.StateChanged += HandleAdapterState;
        eventSource.IncomingCall += HandleIncomingCall;
        eventSource.Error += HandleAdapterError;
    }

    private void Unsubscribe()
    {
        if (_eventSource is null)
        {
            return;
        }

        _eventSource.StateChanged -= HandleAdapterState;
        _eventSource.IncomingCall -= HandleIncomingCall;
        _eventSource.Error -= HandleAdapterError;
        _eventSource = null;
    }

    /// <summary>
    /// The adapter may raise this from any thread. An adapter-reported Ready also raises OnReady
    /// and re-enables commands.
    /// </summary>
    private void HandleAdapterState(WebRtcHostStateChanged change)
    {
        _ = InvokeAsync(async () =>
        {
            await PublishAsync(change.State, change.Detail);
        });
    }

    private void HandleIncomingCall(WebRtcIncomingCall call)
    {
        _ = InvokeAsync(() => OnIncomingCall.InvokeAsync(call));
    }

    private void HandleAdapterError(WebRtcHostError error)
    {
        // The adapter's message becomes the state detail, and its error object is forwarded
        // unchanged, keeping the adapter's own code.
        _ = InvokeAsync(async () =>
        {
            await PublishAsync(WebRtcHostState.Error, error.Message);
            await OnError.InvokeAsync(error);
        });
    }
}
