/*
 * Hosts a browser VNC console inside a Blazor component. After each render it checks the
 * VM/user/course assignment, asks the caller-supplied delegate for a ticket, builds a ws/wss proxy
 * URI from it and mounts a JavaScript module on the host element, passing the ticket as the
 * password. The JavaScript side reports back through the JSInvokable methods, which update State
 * or the related flag, raise the matching EventCallback and re-render. A second import of the same
 * module watches fullscreen on the root element, separately from the connection, so it is kept
 * across reconnects. Clipboard, focus and command calls go through the connection module and are
 * refused while it is not loaded; most of them also require the Connected state.
 * DisposeConnectionAsync tears down one session and runs before every new connect, while
 * DisposeAsync also releases the fullscreen watcher.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public partial class NeoNoVncConsoleHost : IAsyncDisposable, INeoVmConsoleTransport
{
    /// <summary>
    /// The assembly version goes into the query string, so a new build changes the URL and the
    /// browser loads the module again instead of reusing a cached copy.
    /// </summary>
    private static readonly string ModuleUrl =
        $"./_content/SolleVo.UiKit.Blazor/js/neo-novnc-console.js?v={typeof(NeoNoVncConsoleHost).Assembly.GetName().Version}";

    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Parameter, EditorRequired] public int VmId { get; set; }
    [Parameter, EditorRequired] public string UserId { get; set; } = null!;
    [Parameter, EditorRequired] public string CourseId { get; set; } = null!;
    /// <summary>
    /// Called once per connect attempt with that attempt's cancellation token. A null, empty or
    /// whitespace result fails the attempt and puts the component into Error.
    /// </summary>
    [Parameter, EditorRequired] public Func<NeoNoVncAssignment, CancellationToken, Task<string>> RequestTicketAsync { get; set; } = null!;
    /// <summary>
    /// Receives the assignment and the issued ticket. The returned URI must use the ws or wss
    /// scheme, or the attempt fails before any JavaScript is loaded.
    /// </summary>
    [Parameter, EditorRequired] public Func<NeoNoVncAssignment, string, Uri> BuildProxyWebSocketUri { get; set; } = null!;
    [Parameter] public bool IsViewOnly { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public EventCallback<NeoConsoleState> StateChanged { get; set; }
    [Parameter] public EventCallback<NeoNoVncConsoleOpenedEventArgs> ConsoleOpened { get; set; }
    [Parameter] public EventCallback<string> ConsoleError { get; set; }
    [Parameter] public RenderFragment? OfflineContent { get; set; }
    [Parameter] public RenderFragment? LoadingContent { get; set; }
    [Parameter] public RenderFragment? ErrorContent { get; set; }
    [Parameter] public RenderFragment? DisconnectedContent { get; set; }
    /// <summary>
    /// Also written by ReportErrorAsync, so after a failure it holds the latest reported message
    /// rather than the value the parent passed.
    /// </summary>
    [Parameter] public string? ErrorMessage { get; set; }
    [Parameter] public EventCallback ReconnectRequested { get; set; }
    [Parameter] public bool FocusOnConnect { get; set; } = true;
    [Parameter] public bool AllowClipboard { get; set; } = true;
    [Parameter] public bool AllowFullscreen { get; set; } = true;

    [Parameter] public bool ShowToolbar { get; set; } = true;
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
    /// <summary>
    /// The component writes this itself through SetStateAsync and reports each write through
    /// StateChanged. Offline suppresses any connection.
    /// </summary>
    [Parameter] public NeoConsoleState State { get; set; } = NeoConsoleState.Disconnected;
    [Parameter] public RenderFragment? TitleIcon { get; set; }
    /// <summary>
    /// Toggled locally by ToggleMaximized and echoed through IsMaximizedChanged, so a parent can
    /// two-way bind it.
    /// </summary>
    [Parameter] public bool IsMaximized { get; set; }
    [Parameter] public EventCallback<bool> IsMaximizedChanged { get; set; }
    [Parameter] public bool ShowMaximizeToggle { get; set; } = true;
    /// <summary>
    /// Changed only by NotifyFullscreenChanged, from the browser's own report. A fullscreen request
    /// that the browser rejects leaves it untouched.
    /// </summary>
    [Parameter] public bool IsFullscreen { get; set; }
    [Parameter] public EventCallback<bool> IsFullscreenChanged { get; set; }
    [Parameter] public bool ShowRefreshAction { get; set; } = true;
    [Parameter] public bool ShowFullscreenToggle { get; set; } = true;
    [Parameter] public bool ShowStatusBar { get; set; }
    [Parameter] public bool ShowActionBar { get; set; } = true;
    [Parameter] public string? SecureConnectionLabel { get; set; }
    [Parameter] public string? VmLabel { get; set; }
    [Parameter] public string? NodeLabel { get; set; }
    [Parameter] public int? LatencyMs { get; set; }
    [Parameter] public EventCallback VirtualKeyboardRequested { get; set; }
    [Parameter] public EventCallback SettingsRequested { get; set; }
    [Parameter] public EventCallback<InputFileChangeEventArgs> FilesSelected { get; set; }
    [Parameter] public string FileDropLabel { get; set; } = "Arrastrar archivos";
    /// <summary>Error al pegar desde el portapapeles del navegador.</summary>
    [Parameter] public EventCallback<string> ClipboardError { get; set; }
    /// <summary>El host VNC notificó si copiar desde el guest es posible ahora mismo.</summary>
    [Parameter] public EventCallback<bool> RemoteClipboardAvailableChanged { get; set; }

    [Parameter] public NeoVmActionPermissions ActionPermissions { get; set; }
    /// <summary>Si la máquina está en ejecución.</summary>
    [Parameter] public bool IsRunning { get; set; }
    /// <summary>Acción VM en curso.</summary>
    [Parameter] public NeoVmAction? PendingAction { get; set; }
    [Parameter] public EventCallback<int> StartRequested { get; set; }
    [Parameter] public EventCallback<int> StopRequested { get; set; }
    [Parameter] public EventCallback<int> RestartRequested { get; set; }

    /// <summary>
    /// Outer element; it is both the fullscreen target and the element the watcher observes.
    /// </summary>
    private ElementReference _root;
    /// <summary>
    /// Element the VNC session mounts into; every per-session JavaScript call passes it to identify
    /// the session.
    /// </summary>
    private ElementReference _host;
    /// <summary>
    /// Connection module and its .NET callback handle; both are created in ConnectAsync and
    /// released in DisposeConnectionAsync.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Watcher module and handle; they live for the whole component lifetime, independent of
    /// connects and disconnects.
    /// </summary>
    private IJSObjectReference? _fullscreenModule;
    private DotNetObjectReference<NeoNoVncConsoleHost>? _self;
    private DotNetObjectReference<NeoNoVncConsoleHost>? _fullscreenSelf;
    private CancellationTokenSource? _connectionCancellation;
    private bool _hasRemoteClipboard;
    private string? _validationError;
    private Uri? _proxyUri;
    private string? _password;
    /// <summary>
    /// Assignment key of the session last opened; OnAfterRenderAsync compares it with the current
    /// key to detect a change.
    /// </summary>
    private string? _lastAssignmentKey;
    /// <summary>
    /// Set when ConnectAsync starts and cleared only by DisposeConnectionAsync. It stays true after
    /// a failed attempt, so renders do not keep retrying for the same assignment.
    /// </summary>
    private bool _connectionStarted;
    private bool _fullscreenWatcherReady;
    /// <summary>
    /// Tried marks that an attach was attempted; Ready marks that it succeeded.
    /// </summary>
    private bool _fullscreenWatcherTried;

    /// <summary>
    /// Portapapeles del guest disponible para copiar.
    /// </summary>
    [JSInvokable]
    public async Task NotifyRemoteClipboardAvailable(bool available)
    {
        // Repeated reports with the same value are ignored, so consumers are not notified again
        // and no extra render happens.
        if (_hasRemoteClipboard == available)
        {
            return;
        }

        _hasRemoteClipboard = available;
        await RemoteClipboardAvailableChanged.InvokeAsync(available);
        // The call arrives from JavaScript, so the re-render is marshalled through InvokeAsync
        // onto the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Shape of the object returned by the JavaScript clipboard functions; copyRemoteClipboard
    /// reuses it too. Reason is a short code that the mapping helpers below translate.
    /// </summary>
    private sealed class ClipboardPasteResult
    {
        public bool Ok { get; set; }
        public string? Reason { get; set; }
    }

    /// <summary>
    /// Null when VmId is not positive or either identifier is blank; otherwise a new instance is
    /// built on each read.
    /// </summary>
    private NeoNoVncAssignment? Assignment =>
        VmId <= 0 || string.IsNullOrWhiteSpace(UserId) || string.IsNullOrWhiteSpace(CourseId)
            ? null
            : new NeoNoVncAssignment(VmId, UserId, CourseId);
    /// <summary>
    /// Joins the three parts with '|' so one ordinal comparison catches a change in any of them.
    /// For example, VmId 7, user "u1" and course "c2" give "7|u1|c2".
    /// </summary>
    private string? AssignmentKey => Assignment is { } assignment
        ? $"{assignment.VmId}|{assignment.UserId}|{assignment.CourseId}"
        : null;

    /// <summary>
    /// Example: Connected, ShowToolbar false, IsViewOnly true, not maximized or fullscreen, Class
    /// "x" gives "neo-vmhost neo-novnc-host state-connected neo-vmhost-canvas-only is-viewonly x".
    /// With Class null the string ends in a space.
    /// </summary>
    private string CssClass =>
        $"neo-vmhost neo-novnc-host state-{State.ToString().ToLowerInvariant()}" +
        $"{(!ShowToolbar ? " neo-vmhost-canvas-only" : string.Empty)}" +
        $"{(IsViewOnly ? " is-viewonly" : string.Empty)}{(IsMaximized ? " is-maximized" : string.Empty)}" +
        $"{(IsFullscreen ? " is-fullscreen" : string.Empty)} {Class}";

    /// <summary>
    /// Disconnected and any value not listed map to "Desconectado".
    /// </summary>
    private string StateLabel => State switch
    {
        NeoConsoleState.Connecting => "Conectando",
        NeoConsoleState.Reconnecting => "Reconectando",
        NeoConsoleState.Connected => "Conectado",
        NeoConsoleState.Offline => "Apagado",
        NeoConsoleState.Error => "Error",
        _ => "Desconectado"
    };

    private RenderFragment DefaultOfflineContent => builder =>
        builder.AddContent(0, "La máquina está apagada.");

    /// <summary>
    /// The sequence numbers are fixed literals, so Blazor's diffing can match these frames by
    /// position between renders.
    /// </summary>
    private RenderFragment DefaultLoadingContent => builder =>
    {
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", "neo-vmhost-connecting-icon");
        builder.OpenComponent<NeoIcon>(3);
        builder.AddComponentParameter(4, nameof(NeoIcon.Name), "desktop");
        builder.AddComponentParameter(5, nameof(NeoIcon.Size), 32);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(6,
            "<span class=\"neo-vmhost-connecting-text\">Conectando a la consola…</span>");
        builder.AddMarkupContent(7,
            "<span class=\"neo-vmhost-dots\" aria-hidden=\"true\"><span></span><span></span><span></span></span>");
    };

    /// <summary>
    /// ErrorMessage is read when the fragment renders, so it shows the most recent reported error.
    /// The button calls ReconnectAsync.
    /// </summary>
    private RenderFragment DefaultErrorContent => builder =>
    {
        builder.OpenElement(8, "span");
        builder.AddContent(9, ErrorMessage ?? "No se pudo abrir la consola.");
        builder.CloseElement();
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "neo-vmhost-btn neo-vmhost-btn-labeled");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReconnectAsync));
        builder.OpenComponent<NeoIcon>(14);
        builder.AddComponentParameter(15, nameof(NeoIcon.Name), "arrow-sync");
        builder.AddComponentParameter(16, nameof(NeoIcon.Size), 16);
        builder.CloseComponent();
        builder.AddMarkupContent(17, " Reconectar");
        builder.CloseElement();
    };

    /// <summary>
    /// Same reconnect button as the error content. Reconnecting from Disconnected is started only
    /// here or through ReconnectAsync.
    /// </summary>
    private RenderFragment DefaultDisconnectedContent => builder =>
    {
        builder.AddMarkupContent(18,
            "<span>Se perdió la conexión con la consola (puede pasar tras un rato sin actividad).</span>");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "neo-vmhost-btn neo-vmhost-btn-labeled");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReconnectAsync));
        builder.OpenComponent<NeoIcon>(23);
        builder.AddComponentParameter(24, nameof(NeoIcon.Name), "arrow-sync");
        builder.AddComponentParameter(25, nameof(NeoIcon.Size), 16);
        builder.CloseComponent();
        builder.AddMarkupContent(26, " Reconectar");
        builder.CloseElement();
    };

    /// <summary>
    /// Validation reruns on every parameter update; the stored result gates all connection work in
    /// OnAfterRenderAsync.
    /// </summary>
    protected override void OnParametersSet()
    {
        _validationError = ValidateConfiguration();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The fullscreen watcher is attached on the first render with a valid configuration. If it
        // fails then, no later render tries again.
        if (!_fullscreenWatcherTried && ShowFullscreenToggle && _validationError is null)
        {
            _fullscreenWatcherTried = true;
            await EnsureFullscreenWatcherAsync();
        }

        // With an invalid configuration the method returns before any connect or teardown.
        if (_validationError is not null)
        {
            return;
        }

        // Estado solo informativo: la consola no corre nada por debajo, así
        // que no hay conexión que mantener ni clave que cachear.
        if (State == NeoConsoleState.Offline)
        {
            if (_connectionStarted)
            {
                await DisposeConnectionAsync();
            }

            // Forgetting the key makes leaving Offline count as a change, so the session opens again.
            _lastAssignmentKey = null;
            return;
        }

        // On the first render _lastAssignmentKey is null, so a valid key such as "7|u1|c2" counts
        // as a change.
        var assignmentChanged = !string.Equals(_lastAssignmentKey, AssignmentKey, StringComparison.Ordinal);
        // A different VM, user or course closes the old session first, so two sessions never share
        // the host element.
        if (assignmentChanged && _connectionStarted)
        {
            await DisposeConnectionAsync();
        }

        // A session already started for the same key, even a failed one, is left alone.
        if (_connectionStarted)
        {
            return;
        }

        if (firstRender || assignmentChanged)
        {
            // The key is stored before connecting, so a failing attempt is not retried on the next
            // render for the same assignment.
            _lastAssignmentKey = AssignmentKey;
            await ConnectAsync();
        }
    }

    /// <summary>
    /// Returns a user-facing message or null. Offline skips the delegate check, so an offline
    /// console can render without ticket or proxy delegates.
    /// </summary>
    private string? ValidateConfiguration()
    {
        if (VmId <= 0 || string.IsNullOrWhiteSpace(UserId) || string.IsNullOrWhiteSpace(CourseId))
        {
            return "No se puede abrir la consola: VmId, UserId y CourseId son obligatorios.";
        }

        // Offline es un estado informativo (la consola no reconecta nada, el
        // visor luce apagado hasta que el consumidor cambie a otro estado).
        if (State == NeoConsoleState.Offline)
        {
            return null;
        }

        return RequestTicketAsync is null || BuildProxyWebSocketUri is null
            ? "No se puede abrir la consola: falta configurar el ticket o el proxy WebSocket."
            : null;
    }

    private async Task ConnectAsync()
    {
        var assignment = Assignment;
        // Repeats the validation guard and returns silently, because ReconnectAsync can reach here
        // without going through OnAfterRenderAsync.
        if (assignment is null || RequestTicketAsync is null || BuildProxyWebSocketUri is null)
        {
            return;
        }

        // Tears down any previous session; it also resets _connectionStarted, which is why the
        // flag is set afterwards.
        await DisposeConnectionAsync();
        _connectionStarted = true;
        // DisposeConnectionAsync cancels this token, so a newer connect or disposal stops a ticket
        // request still in flight.
        _connectionCancellation = new CancellationTokenSource();
        await SetStateAsync(NeoConsoleState.Connecting);

        try
        {
            var ticket = await RequestTicketAsync(assignment, _connectionCancellation.Token);
            if (string.IsNullOrWhiteSpace(ticket))
            {
                throw new InvalidOperationException("El servicio de consola no devolvió un ticket.");
            }

            _proxyUri = BuildProxyWebSocketUri(assignment, ticket);
            if (_proxyUri.Scheme is not ("ws" or "wss"))
            {
                throw new InvalidOperationException("El proxy de consola debe usar ws:// o wss://.");
            }

            // The module is imported once per connection and released with it.
            _module = await JS.InvokeAsync<IJSObjectReference>("import", ModuleUrl);
            // The JavaScript side uses this handle to call NotifyConnected, NotifyDisconnected,
            // NotifyError and the clipboard notification.
            _self = DotNetObjectReference.Create(this);
            _password = ticket;
            // The arguments are positional and must match the order of the JavaScript mount
            // parameters.
            await _module.InvokeVoidAsync(
                "mount",
                _host,
                _proxyUri.AbsoluteUri,
                IsViewOnly,
                AllowClipboard,
                AllowFullscreen,
                FocusOnConnect,
                _self,
                _password);
            // Once mount returns, the proxy URI and ticket are no longer needed on the .NET side,
            // so the fields are cleared.
            _proxyUri = null;
            _password = null;
        }
        catch (OperationCanceledException)
        {
            // Navegación o cambio de asignación durante la emisión del ticket.
        }
        catch (Exception ex)
        {
            // Any other failure, including a JavaScript error during mount, becomes an Error state
            // carrying the exception message.
            await ReportErrorAsync(ex.Message);
        }
    }

    /// <summary>
    /// Reconnects first, then raises ReconnectRequested, even if ConnectAsync returned early or
    /// ended in Error. _lastAssignmentKey is unchanged.
    /// </summary>
    public async Task ReconnectAsync()
    {
        await ConnectAsync();
        await ReconnectRequested.InvokeAsync();
    }

    [JSInvokable]
    public async Task NotifyConnected()
    {
        // Ignored when the assignment has become incomplete, so ConsoleOpened never carries a null
        // assignment.
        if (Assignment is null)
        {
            return;
        }

        await SetStateAsync(NeoConsoleState.Connected);
        await ConsoleOpened.InvokeAsync(new NeoNoVncConsoleOpenedEventArgs(Assignment));
    }

    [JSInvokable]
    public Task NotifyDisconnected()
    {
        // _connectionStarted stays true, so renders do not reconnect on their own; a new session
        // needs ReconnectAsync or an assignment change.
        return SetStateAsync(NeoConsoleState.Disconnected);
    }

    [JSInvokable]
    public Task NotifyError(string message)
    {
        return ReportErrorAsync(message);
    }

    [JSInvokable]
    public async Task NotifyFullscreenChanged(bool isFullscreen)
    {
        // Reports that match the current value are dropped, so parents are not notified twice for
        // the same state.
        if (IsFullscreen == isFullscreen)
        {
            return;
        }

        IsFullscreen = isFullscreen;
        await IsFullscreenChanged.InvokeAsync(isFullscreen);
        await InvokeAsync(StateHasChanged);

        // Returns keyboard focus to the canvas after the layout change.
        await FocusConsoleAsync();
    }

    private async Task ReportErrorAsync(string message)
    {
        // The message is set before the state changes, so the render triggered by SetStateAsync
        // already shows it.
        ErrorMessage = message;
        await SetStateAsync(NeoConsoleState.Error);
        await ConsoleError.InvokeAsync(message);
    }

    /// <summary>
    /// There is no equality check: setting the same state again still raises StateChanged and
    /// re-renders.
    /// </summary>
    private async Task SetStateAsync(NeoConsoleState state)
    {
        State = state;
        await StateChanged.InvokeAsync(state);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Only a local CSS class and a callback change; no JavaScript is involved.
    /// </summary>
    private async Task ToggleMaximized()
    {
        IsMaximized = !IsMaximized;
        await IsMaximizedChanged.InvokeAsync(IsMaximized);
        await InvokeAsync(StateHasChanged);

        await FocusConsoleAsync();
    }

    /// <summary>
    /// Uses its own module reference, so DisposeConnectionAsync can release the connection module
    /// without stopping the fullscreen watch.
    /// </summary>
    private async Task EnsureFullscreenWatcherAsync()
    {
        if (_fullscreenWatcherReady)
        {
            return;
        }

        try
        {
            var module = await JS.InvokeAsync<IJSObjectReference>("import", ModuleUrl);
            if (module is null)
            {
                return;
            }

            _fullscreenModule = module;
            _fullscreenSelf = DotNetObjectReference.Create(this);
            await _fullscreenModule.InvokeVoidAsync("watchFullscreen", _root, _fullscreenSelf);
            // Set only after watchFullscreen succeeds; on failure _fullscreenModule is still
            // assigned, so the toggle button can still send requests.
            _fullscreenWatcherReady = true;
        }
        catch (Exception)
        {
            // Si el módulo no puede cargarse, el botón no hará nada al hacer
            // clic; no queremos romper la consola por esto.
        }
    }

    /// <summary>
    /// Only asks the browser to switch. IsFullscreen is updated later, when the watcher calls
    /// NotifyFullscreenChanged.
    /// </summary>
    private async Task ToggleFullscreenInternalAsync()
    {
        if (_fullscreenModule is null)
        {
            return;
        }

        try
        {
            if (IsFullscreen)
            {
                await _fullscreenModule.InvokeVoidAsync("exitFullscreen");
            }
            else
            {
                await _fullscreenModule.InvokeVoidAsync("enterFullscreen", _root);
            }
        }
        catch (JSException)
        {
            // El navegador o la política de permisos rechazaron el cambio (p. ej.
            // fuera de un gesto del usuario o con AllowFullscreen deshabilitado):
            // dejamos el estado como estaba y seguimos.
        }
        catch (InvalidOperationException)
        {
            // El módulo se liberó entre el clic y la respuesta: nada más que hacer.
        }
        finally
        {
            // Runs whether the request succeeded or not, so focus goes back to the console after
            // the click.
            await FocusConsoleAsync();
        }
    }

    /// <summary>Alterna pantalla completa.</summary>
    public Task ToggleFullscreenAsync() => ToggleFullscreenInternalAsync();

    /// <summary>
    /// Failures are reported through the ClipboardError event, not a return value. It checks only
    /// that the module is loaded, not State or view-only.
    /// </summary>
    public async Task PasteClipboardAsync()
    {
        if (_module is null)
        {
            await ClipboardError.InvokeAsync(
                "La consola todavía no está lista para pegar. Esperá a que termine de conectar e intentá de nuevo.");
            return;
        }

        try
        {
            var result = await _module.InvokeAsync<ClipboardPasteResult>("pasteClipboard", _host);
            if (!result.Ok)
            {
                await ClipboardError.InvokeAsync(GetClipboardErrorMessage(result.Reason));
            }
        }
        catch (Exception ex)
        {
            await ClipboardError.InvokeAsync("No se pudo pegar el portapapeles: " + ex.Message);
        }
        finally
        {
            await FocusConsoleAsync();
        }
    }

    /// <summary>
    /// Does nothing unless the console is connected and interactive. Interop errors are swallowed,
    /// so the toggles and paste methods that call it in their finally blocks cannot fail here.
    /// </summary>
    public async Task FocusConsoleAsync()
    {
        if (_module is null || IsViewOnly || State != NeoConsoleState.Connected)
        {
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("focus", _host);
        }
        catch (JSException)
        {
            // Un click/interacción puede ocurrir mientras el módulo perdió el RFB.
        }
        catch (InvalidOperationException)
        {
            // El host cambió/desconectó entre el render y la operación pendiente.
        }
    }

    /// <summary>
    /// Returns null both when no module is loaded and when the call fails, so callers cannot tell
    /// these cases apart.
    /// </summary>
    public async Task<NeoNoVncConsoleFocusInfo?> InspectFocusAsync()
    {
        if (_module is null)
        {
            return null;
        }

        try
        {
            return await _module.InvokeAsync<NeoNoVncConsoleFocusInfo>("inspectFocus", _host);
        }
        catch (JSException)
        {
            return null;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// The JavaScript result is returned unchanged. Only the focus, ctrl-alt-del and paste-text
    /// commands, matched case-insensitively, refocus the canvas afterwards.
    /// </summary>
    public async Task<NeoNoVncConsoleCommandResult> SendCommandAsync(string command, object? payload = null)
    {
        if (_module is null || IsViewOnly || State != NeoConsoleState.Connected)
        {
            return new NeoNoVncConsoleCommandResult(false, false,
                "La consola no está conectada o es de solo lectura.");
        }

        try
        {
            var result = await _module.InvokeAsync<NeoNoVncConsoleCommandResult>("sendCommand", _host, command, payload);
            if (string.Equals(command, "focus", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "ctrl-alt-del", StringComparison.OrdinalIgnoreCase)
                || string.Equals(command, "paste-text", StringComparison.OrdinalIgnoreCase))
            {
                await FocusConsoleAsync();
            }

            return result;
        }
        catch (JSException ex)
        {
            return new NeoNoVncConsoleCommandResult(false, false,
                "No se pudo ejecutar el comando directo: " + ex.Message);
        }
        catch (InvalidOperationException ex)
        {
            return new NeoNoVncConsoleCommandResult(false, false,
                "La sesión directa ya no está disponible: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns a result instead of raising events. For example, reason "denied" gives code
    /// "permission-denied" with the browser-permission message; only a success refocuses the
    /// canvas.
    /// </summary>
    public async Task<NeoConsoleClipboardResult> PasteClipboardCommandAsync()
    {
        if (_module is null || IsViewOnly || State != NeoConsoleState.Connected)
        {
            return NeoConsoleClipboardResult.Failure(
                IsViewOnly ? "view-only" : "not-connected",
                IsViewOnly ? "La consola es de solo lectura." : "La consola no está conectada.");
        }

        try
        {
            var result = await _module.InvokeAsync<ClipboardPasteResult>("pasteClipboard", _host);
            if (!result.Ok)
            {
                return NeoConsoleClipboardResult.Failure(MapClipboardErrorCode(result.Reason), GetClipboardErrorMessage(result.Reason));
            }

            await FocusConsoleAsync();
            return NeoConsoleClipboardResult.Success("Texto enviado a la máquina virtual.");
        }
        catch (JSException)
        {
            return NeoConsoleClipboardResult.Failure("unsupported",
                "No se pudo acceder al portapapeles del navegador.");
        }
    }

    /// <summary>
    /// View-only is not checked here, so a read-only console can still copy text out of the guest.
    /// </summary>
    public async Task<NeoConsoleClipboardResult> CopyRemoteClipboardCommandAsync()
    {
        if (_module is null || State != NeoConsoleState.Connected)
        {
            return NeoConsoleClipboardResult.Failure("not-connected", "La consola no está conectada.");
        }

        try
        {
            var result = await _module.InvokeAsync<ClipboardPasteResult>("copyRemoteClipboard", _host);
            return result.Ok
                ? NeoConsoleClipboardResult.Success("Texto copiado desde la máquina virtual.")
                : NeoConsoleClipboardResult.Failure(MapRemoteClipboardErrorCode(result.Reason), GetRemoteClipboardErrorMessage(result.Reason));
        }
        catch (JSException)
        {
            return NeoConsoleClipboardResult.Failure("write-failed", "No se pudo copiar el texto de la máquina virtual.");
        }
    }

    Task INeoVmConsoleTransport.FocusAsync() => FocusConsoleAsync();

    Task<NeoNoVncConsoleCommandResult> INeoVmConsoleTransport.SendAsync(string command, object? payload)
        => SendCommandAsync(command, payload);

    /// <summary>
    /// The first flag is always true. The second reflects State read right after ReconnectAsync
    /// returns; if JavaScript reports Connected only later, the result carries the message.
    /// </summary>
    async Task<NeoNoVncConsoleCommandResult> INeoVmConsoleTransport.ReconnectCommandAsync()
    {
        await ReconnectAsync();
        return State == NeoConsoleState.Connected
            ? new NeoNoVncConsoleCommandResult(true, true, null)
            : new NeoNoVncConsoleCommandResult(true, false, "La reconexión no terminó en estado conectado.");
    }

    /// <summary>
    /// Any reason not listed, including null, gets the generic read-failure message.
    /// </summary>
    private static string GetClipboardErrorMessage(string? reason) => reason switch
    {
        "denied" => "El navegador bloqueó el acceso al portapapeles para este sitio. El navegador no vuelve a preguntar solo: habilitalo desde el ícono de candado/información en la barra de direcciones (Permisos del sitio → Portapapeles) y volvé a intentar.",
        "unsupported" => "Este navegador no puede leer el portapapeles automáticamente acá (revisá que el sitio esté abierto por https, o que el navegador soporte la API de portapapeles).",
        "empty" => "El portapapeles del navegador está vacío.",
        "too-large" => "El texto supera el límite de 64 KiB de la consola.",
        "no-session" => "La consola todavía no está conectada.",
        _ => "No se pudo leer el portapapeles del navegador."
    };

    /// <summary>
    /// Turns a JavaScript reason into a stable code; unknown reasons become "send-failed".
    /// </summary>
    private static string MapClipboardErrorCode(string? reason) => reason switch
    {
        "no-session" or "not-connected" => "not-connected",
        "denied" => "permission-denied",
        "empty" => "empty",
        "too-large" => "too-large",
        "unsupported" => "unsupported",
        _ => "send-failed"
    };

    /// <summary>
    /// Same mapping for copying out of the guest; unknown reasons become "write-failed".
    /// </summary>
    private static string MapRemoteClipboardErrorCode(string? reason) => reason switch
    {
        "no-session" or "not-connected" => "not-connected",
        "denied" => "permission-denied",
        "empty" => "empty",
        "too-large" => "too-large",
        "unsupported" => "unsupported",
        _ => "write-failed"
    };

    private static string GetRemoteClipboardErrorMessage(string? reason) => reason switch
    {
        "denied" => "El navegador bloqueó la escritura en el portapapeles. Permítela para este sitio e inténtalo otra vez.",
        "unsupported" => "Este navegador no puede escribir en el portapapeles en este contexto.",
        "empty" => "Todavía no se recibió texto desde la máquina virtual.",
        "too-large" => "El texto recibido supera el límite de 64 KiB de la consola.",
        "not-connected" or "no-session" => "La consola todavía no está conectada.",
        _ => "No se pudo copiar el texto de la máquina virtual al portapapeles."
    };

    /// <summary>
    /// Can be called repeatedly, because each resource is null-checked and nulled. The fullscreen
    /// watcher is left untouched.
    /// </summary>
    private async ValueTask DisposeConnectionAsync()
    {
        // Cancelling first stops a pending ticket request before the module is torn down.
        _connectionCancellation?.Cancel();
        _connectionCancellation?.Dispose();
        _connectionCancellation = null;

        if (_module is not null)
        {
            try
            {
                // The session on the host element is disposed in JavaScript while the module
                // reference is still usable, and only then is the reference released.
                await _module.InvokeVoidAsync("dispose", _host);
            }
            catch (JSException)
            {
                // La conexión ya no existe o el circuito terminó; Dispose es idempotente.
            }
            catch (JSDisconnectedException)
            {
                // El circuito ya no existe.
            }

            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // El circuito ya no existe.
            }
            _module = null;
        }

        _self?.Dispose();
        _self = null;
        _proxyUri = null;
        // Clearing the flag lets the next ConnectAsync or assignment change start a fresh session.
        _connectionStarted = false;
    }

    public async ValueTask DisposeAsync()
    {
        // The connection is closed before the watcher is released, so no session outlives the
        // component.
        await DisposeConnectionAsync();

        if (_fullscreenModule is not null)
        {
            try
            {
                // The root element is unwatched before its module is released, and the .NET handle
                // is disposed last, after JavaScript no longer uses it.
                await _fullscreenModule.InvokeVoidAsync("unwatchFullscreen", _root);
            }
            catch (JSException)
            {
                // El circuito ya no existe o el módulo se liberó.
            }
            catch (JSDisconnectedException)
            {
                // El circuito ya no existe.
            }
            catch (InvalidOperationException)
            {
                // El módulo se liberó entre la comprobación y la llamada.
            }

            try
            {
                await _fullscreenModule.DisposeAsync();
            }
            catch (JSException)
            {
                // El circuito ya no existe.
            }
            catch (JSDisconnectedException)
            {
                // El circuito ya no existe.
            }

            _fullscreenModule = null;
        }

        _fullscreenSelf?.Dispose();
        _fullscreenSelf = null;
    }
}
