/*
 * Tests the VM console Blazor components with bUnit: the noVNC host and its direct adapter, the
 * frame and its adapter, the iframe host, the header, footer and more menu, the card, and the
 * action bar. A loose JS module mock set up once per test records every script call, so tests can
 * check which module functions ran and with what positional arguments. RenderHost supplies a valid
 * assignment, a ticket callback and a proxy URI builder, and tests add their own parameters on
 * top. Tests move the host between states by re-rendering parameters or by calling its Notify
 * methods through InvokeAsync, which stand in for callbacks from the script. The last test swaps
 * in a fake runtime whose calls fail once the circuit is gone, and counts those failures during
 * disposal.
 */
using System.Windows.Input;
using Bunit.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Domain;
using SolleVo.UiKit.Blazor.Components.Overlays;

namespace SolleVo.UiKit.Blazor.Tests;

public class VmConsoleTests : TestBase
{
    /// <summary>
    /// Shared by every component rendered in a test. Invocations are keyed by function name and
    /// accumulate across renders, so a count such as two mounts includes the first one.
    /// </summary>
    private readonly BunitJSModuleInterop _module;

    public VmConsoleTests()
    {
        // The module mock is set up without a module name; a test that also needs return values
        // adds per-function setups on top of it.
        _module = JSInterop.SetupModule();
        // In loose mode, calls that have no setup return default values instead of failing the
        // test. Only sendCommand, sendCommandAndWait and inspectFocus need explicit results.
        _module.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// Defaults form a valid assignment: VmId 7, UserId u1 and CourseId c2. The ticket callback
    /// ignores its inputs and returns the ticket argument. The builder appends vm and t query
    /// values to the proxy, so the default ticket t1 gives the proxy with "?vm=7&amp;t=t1".
    /// </summary>
    private IRenderedComponent<NeoNoVncConsoleHost> RenderHost(
        Action<ComponentParameterCollectionBuilder<NeoNoVncConsoleHost>>? more = null,
        string ticket = "t1", string proxy = "ws://127.0.0.1:5988/")
        => Render<NeoNoVncConsoleHost>(p =>
        {
            p.Add(x => x.VmId, 7).Add(x => x.UserId, "u1").Add(x => x.CourseId, "c2")
                .Add(x => x.RequestTicketAsync, (_, _) => Task.FromResult(ticket))
                .Add(x => x.BuildProxyWebSocketUri, (a, t) => new Uri($"{proxy}?vm={a.VmId}&t={t}"));
            // Runs after the defaults, so a test's builder can add callbacks or set a parameter
            // again with its own value.
            more?.Invoke(p);
        });

    private async Task<IRenderedComponent<NeoNoVncConsoleHost>> RenderConnectedHostAsync(
        Action<ComponentParameterCollectionBuilder<NeoNoVncConsoleHost>>? more = null)
    {
        // Rendering alone leaves the host in Connecting after calling mount. NotifyConnected plays
        // the script's connected callback, which moves the host to Connected.
        var cut = RenderHost(more);
        await cut.InvokeAsync(cut.Instance.NotifyConnected);
        return cut;
    }

    [Fact]
    public async Task Host_connects_with_the_ticket_as_password_and_reports_connected()
    {
        var states = new List<NeoConsoleState>();
        NeoNoVncConsoleOpenedEventArgs? opened = null;
        var cut = RenderHost(p => p.Add(x => x.StateChanged, s => states.Add(s)).Add(x => x.ConsoleOpened, e => opened = e));

        // mount takes positional arguments. Index 1 is the URI from BuildProxyWebSocketUri, and
        // index 7 is the ticket, which the test name calls the password.
        var mount = _module.VerifyInvoke("mount");
        Assert.Equal("ws://127.0.0.1:5988/?vm=7&t=t1", mount.Arguments[1]);
        Assert.Equal("t1", mount.Arguments[7]);
        Assert.Contains("Conectando a la consola", cut.Find(".neo-vmhost-overlay").TextContent);

        await cut.InvokeAsync(cut.Instance.NotifyConnected);
        // StateChanged fires twice in order: Connecting during the first render, then Connected
        // after the notification.
        Assert.Equal([NeoConsoleState.Connecting, NeoConsoleState.Connected], states);
        Assert.Equal(new NeoNoVncAssignment(7, "u1", "c2"), opened!.Assignment);
        Assert.Empty(cut.FindAll(".neo-vmhost-overlay"));
        Assert.Single(cut.FindAll(".neo-novnc-screen"));
    }

    /// <summary>
    /// A ticket of one space counts as empty, and an http proxy is rejected. Only the wss case
    /// passes, and it reports no error.
    /// </summary>
    [Theory]
    [InlineData(" ", "ws://h/", "El servicio de consola no devolvió un ticket.")]
    [InlineData("t1", "http://h/", "El proxy de consola debe usar ws:// o wss://.")]
    [InlineData("t1", "wss://h/", null)]
    public void Host_rejects_an_empty_ticket_and_a_proxy_that_is_not_a_websocket(string ticket, string proxy, string? error)
    {
        string? reported = null;
        var cut = RenderHost(p => p.Add(x => x.ConsoleError, m => reported = m), ticket, proxy);

        Assert.Equal(error, reported);
        // Each failure is raised before the script is touched, so mount runs only in the passing
        // case. That case stays Connecting because nothing notifies a connection.
        Assert.Equal(error is null ? NeoConsoleState.Connecting : NeoConsoleState.Error, cut.Instance.State);
        Assert.Equal(error is null ? 1 : 0, _module.Invocations["mount"].Count);
        if (error is not null)
        {
            Assert.Contains(error, cut.Find(".neo-vmhost-overlay").TextContent);
        }
    }

    [Fact]
    public void Host_without_assignment_or_ticket_service_shows_the_validation_error_and_asks_no_ticket()
    {
        var asked = 0;
        // The empty UserId fails validation before any ticket is asked for, so the counting
        // callback never runs.
        var cut = Render<NeoNoVncConsoleHost>(p => p.Add(x => x.VmId, 7).Add(x => x.UserId, "").Add(x => x.CourseId, "c2")
            .Add(x => x.RequestTicketAsync, (_, _) => { asked++; return Task.FromResult("t1"); })
            .Add(x => x.BuildProxyWebSocketUri, (_, _) => new Uri("ws://h/")));
        Assert.Contains("VmId, UserId y CourseId son obligatorios", cut.Find(".neo-vmhost-validation").TextContent);

        // This second render leaves out both the ticket callback and the URI builder.
        var noService = Render<NeoNoVncConsoleHost>(p => p.Add(x => x.VmId, 7).Add(x => x.UserId, "u1").Add(x => x.CourseId, "c2"));
        Assert.Contains("falta configurar el ticket", noService.Find(".neo-vmhost-validation").TextContent);
        Assert.Equal(0, asked);
        // The mount count covers both renders; neither validation failure reaches the script.
        Assert.Empty(_module.Invocations["mount"]);
    }

    [Fact]
    public async Task Host_opens_again_after_offline_and_after_a_lost_connection()
    {
        var reconnects = 0;
        var cut = await RenderConnectedHostAsync(p => p.Add(x => x.ReconnectRequested, () => reconnects++));

        // Setting State to Offline from outside disposes the script session and shows the
        // powered-off overlay. Setting it to Disconnected afterwards mounts again, which is the
        // second mount.
        cut.Render(p => p.Add(x => x.State, NeoConsoleState.Offline));
        _module.VerifyInvoke("dispose");
        Assert.Contains("La máquina está apagada.", cut.Find(".neo-vmhost-overlay").TextContent);
        cut.Render(p => p.Add(x => x.State, NeoConsoleState.Disconnected));
        _module.VerifyInvoke("mount", 2);

        // The script's disconnect callback shows the lost-connection overlay with a button.
        // Clicking it mounts a third time and raises ReconnectRequested. The count of one shows
        // that the parameter-driven remount above did not raise it.
        await cut.InvokeAsync(cut.Instance.NotifyDisconnected);
        Assert.Contains("Se perdió la conexión", cut.Find(".neo-vmhost-overlay").TextContent);
        cut.Find(".neo-vmhost-overlay button").Click();
        _module.VerifyInvoke("mount", 3);
        Assert.Equal(1, reconnects);
    }

    [Fact]
    public async Task More_menu_sends_ctrl_alt_del_and_the_direct_adapter_speaks_the_transport_contract()
    {
        // The predicate matches any arguments, so every sendCommand call resolves to handled and
        // ok.
        _module.Setup<NeoNoVncConsoleCommandResult>("sendCommand", _ => true).SetResult(new(true, true, null));
        var cut = await RenderConnectedHostAsync();

        cut.Find(".neo-vmconsole-more-trigger").Click();
        cut.FindAll(".neo-vmconsole-more-popover button").Single(b => b.TextContent.Contains("Ctrl+Alt+Del")).Click();
        // Argument 1 carries the command name. Focus is called after the command goes out.
        Assert.Equal("ctrl-alt-del", _module.VerifyInvoke("sendCommand").Arguments[1]);
        _module.VerifyInvoke("focus");

        // The direct adapter wraps the live host instance, so its calls go through the same
        // connected session.
        INeoNoVncConsoleDirectAdapter adapter = new NeoNoVncConsoleDirectAdapter(cut.Instance);
        // "focus" goes through the mocked sendCommand and returns its result unchanged.
        Assert.Equal(new NeoNoVncConsoleCommandResult(true, true, null), await cut.InvokeAsync(() => adapter.SendAsync("focus")));
        // The reconnect command comes back handled but not ok.
        var reconnect = await cut.InvokeAsync(adapter.ReconnectCommandAsync);
        Assert.Equal((true, false), (reconnect.Handled, reconnect.Ok));
        // After the reconnect request, the same command is neither handled nor ok.
        var notConnected = await cut.InvokeAsync(() => adapter.SendAsync("ctrl-alt-del"));
        Assert.Equal((false, false), (notConnected.Handled, notConnected.Ok));
    }

    [Fact]
    public async Task Host_clipboard_fullscreen_and_focus_calls_reach_the_script_or_report_why_not()
    {
        string? clipboardError = null;
        bool? fullscreen = null;
        var cut = RenderHost(p => p.Add(x => x.ClipboardError, m => clipboardError = m).Add(x => x.IsFullscreenChanged, v => fullscreen = v));
        // Before NotifyConnected the copy command does not reach the script; it returns the
        // not-connected error code.
        Assert.Equal("not-connected", (await cut.InvokeAsync(cut.Instance.CopyRemoteClipboardCommandAsync)).ErrorCode);

        await cut.InvokeAsync(cut.Instance.NotifyConnected);
        // The copy-from-VM button appears only after the script reports that the remote clipboard
        // has content.
        Assert.Empty(cut.FindAll("button[title='Copiar desde la máquina virtual']"));
        await cut.InvokeAsync(() => cut.Instance.NotifyRemoteClipboardAvailable(true));
        Assert.Single(cut.FindAll("button[title='Copiar desde la máquina virtual']"));

        // The button only asks the script to enter fullscreen. The callback and the is-fullscreen
        // class follow only when NotifyFullscreenChanged reports the change back.
        cut.Find("button[title='Pantalla completa']").Click();
        _module.VerifyInvoke("enterFullscreen");
        await cut.InvokeAsync(() => cut.Instance.NotifyFullscreenChanged(true));
        Assert.True(fullscreen);
        Assert.Contains("is-fullscreen", cut.Find(".neo-novnc-host").ClassName);

        // The focus info reported by the script is returned as a record; this test checks only
        // CanvasFocused.
        _module.Setup<NeoNoVncConsoleFocusInfo>("inspectFocus", _ => true).SetResult(new(true, true, true, "canvas", ""));
        Assert.True((await cut.InvokeAsync(cut.Instance.InspectFocusAsync))!.CanvasFocused);

        // After disposal a paste goes to ClipboardError with a not-ready message instead of to the
        // script. Disposal also calls unwatchFullscreen.
        await cut.InvokeAsync(cut.Instance.DisposeAsync().AsTask);
        await cut.InvokeAsync(cut.Instance.PasteClipboardAsync);
        Assert.Contains("todavía no está lista", clipboardError);
        _module.VerifyInvoke("unwatchFullscreen");

        // This host starts without ticket services, and they are supplied on a later render. The
        // watchFullscreen count of two covers the first host plus one call from this host.
        var late = Render<NeoNoVncConsoleHost>(p => p.Add(x => x.VmId, 7).Add(x => x.UserId, "u1").Add(x => x.CourseId, "c2"));
        late.Render(p => p.Add(x => x.RequestTicketAsync, (_, _) => Task.FromResult("t1")).Add(x => x.BuildProxyWebSocketUri, (_, t) => new Uri("ws://127.0.0.1:5988/?t=" + t)));
        _module.VerifyInvoke("watchFullscreen", 2);
    }

    [Fact]
    public void Host_toolbar_status_bar_and_file_input_follow_their_flags()
    {
        var settings = 0;
        // View-only hides the reconnect and paste buttons, and ShowRefreshAction is off. Settings,
        // file selection, the status bar and a latency value are turned on, and the action bar is
        // hidden.
        var cut = RenderHost(p => p.Add(x => x.IsViewOnly, true).Add(x => x.ShowRefreshAction, false)
            .Add(x => x.SettingsRequested, () => settings++).Add(x => x.FilesSelected, _ => { })
            .Add(x => x.ShowStatusBar, true).Add(x => x.VmLabel, "VM 7").Add(x => x.LatencyMs, 12)
            .Add(x => x.ShowActionBar, false));

        Assert.Empty(cut.FindAll("button[title='Reconectar'], button[title='Pegar portapapeles']"));
        cut.Find("button[title='Configuración']").Click();
        Assert.Equal(1, settings);
        // With these flags the more menu holds a single entry, the file upload, which appears
        // because FilesSelected is set.
        var menu = cut.FindAll(".neo-vmconsole-more-popover button").Select(b => b.TextContent.Trim()).ToList();
        Assert.Equal(["Subir archivo"], menu);
        // The upload entry opens the browser file picker through the script.
        cut.Find(".neo-vmconsole-more-popover button").Click();
        _module.VerifyInvoke("openFilePicker");
        Assert.Equal("Arrastrar archivos", cut.Find(".neo-vmhost-filedrop span").TextContent);
        Assert.Contains("VM 7", cut.Find(".neo-vmhost-statusbar").TextContent);
        Assert.Contains("12 ms", cut.Find(".neo-vmhost-statusbar").TextContent);
        Assert.Empty(cut.FindAll(".neo-vm-actionbar"));
    }

    /// <summary>
    /// Each state maps to one label, and both components use it: the header as an aria-label, the
    /// iframe host as visible text.
    /// </summary>
    [Theory]
    [InlineData(NeoConsoleState.Connecting, "Conectando")]
    [InlineData(NeoConsoleState.Reconnecting, "Reconectando")]
    [InlineData(NeoConsoleState.Connected, "Conectado")]
    [InlineData(NeoConsoleState.Disconnected, "Desconectado")]
    [InlineData(NeoConsoleState.Offline, "Apagado")]
    [InlineData(NeoConsoleState.Error, "Error")]
    public void State_labels_are_the_same_in_the_header_and_the_iframe_host(NeoConsoleState state, string label)
    {
        var header = Render<NeoVmConsoleHeader>(p => p.Add(x => x.State, state));
        Assert.Equal(label, header.Find(".neo-vmhost-status-icon").GetAttribute("aria-label"));
        var host = Render<NeoVmConsoleHost>(p => p.Add(x => x.State, state));
        Assert.Equal(label, host.Find(".neo-vmhost-state").TextContent);
    }

    [Fact]
    public void Iframe_host_shows_the_console_when_connected_and_retries_on_error()
    {
        var retries = 0;
        // The iframe's allow attribute grants clipboard read and write and fullscreen to the
        // embedded console.
        var cut = Render<NeoVmConsoleHost>(p => p.Add(x => x.State, NeoConsoleState.Connected)
            .Add(x => x.ConsoleUrl, "http://127.0.0.1:5988/novnc-frame.html").Add(x => x.ReconnectRequested, () => retries++));
        Assert.Equal("clipboard-read; clipboard-write; fullscreen", cut.Find("iframe").GetAttribute("allow"));

        // In the Error state the iframe is removed and an error panel with ErrorMessage and a
        // retry button appears. The retry raises ReconnectRequested once.
        cut.Render(p => p.Add(x => x.State, NeoConsoleState.Error).Add(x => x.ErrorMessage, "Sin ticket"));
        Assert.Contains("Sin ticket", cut.Find(".neo-vmhost-error").TextContent);
        cut.Find(".neo-vmhost-error button").Click();
        Assert.Equal(1, retries);
        Assert.Empty(cut.FindAll("iframe"));
    }

    [Fact]
    public void Header_footer_and_more_menu_render_their_parts_and_report_the_chosen_action()
    {
        // Title and Subtitle render next to each other with no separator text, so their text joins
        // as "LabDebian". Actions render inside the header actions area.
        var header = Render<NeoVmConsoleHeader>(p => p.Add(x => x.Title, "Lab").Add(x => x.Subtitle, "Debian")
            .Add(x => x.Actions, b => b.AddMarkupContent(0, "<button id='a'>A</button>")));
        Assert.Equal("LabDebian", header.Find(".neo-vmhost-title-block").TextContent);
        Assert.Single(header.FindAll(".neo-vmconsole-header-actions #a"));

        // With no StartContent the footer renders no start slot at all, only the end slot.
        var footer = Render<NeoVmConsoleFooter>(p => p.Add(x => x.EndContent, b => b.AddContent(0, "12 ms")));
        Assert.Empty(footer.FindAll(".neo-vmconsole-footer-start"));
        Assert.Equal("12 ms", footer.Find(".neo-vmconsole-footer-end").TextContent);

        NeoVmConsoleMoreMenu.NeoVmConsoleAuxiliaryAction? chosen = null;
        // With ShowScreenshot on, the screenshot entry is the last button. Choosing it reports the
        // action and closes the details element again.
        var menu = Render<NeoVmConsoleMoreMenu>(p => p.Add(x => x.ShowScreenshot, true).Add(x => x.ActionRequested, a => chosen = a));
        menu.Find("summary").Click();
        Assert.True(menu.Find("details").HasAttribute("open"));
        menu.FindAll("button").Last().Click();
        Assert.Equal(NeoVmConsoleMoreMenu.NeoVmConsoleAuxiliaryAction.Screenshot, chosen);
        Assert.False(menu.Find("details").HasAttribute("open"));
    }

    [Fact]
    public async Task Frame_sends_commands_to_the_console_origin_through_its_adapter()
    {
        // The frame adapter talks through sendCommandAndWait, not the host's sendCommand.
        _module.Setup<NeoNoVncConsoleCommandResult>("sendCommandAndWait", _ => true).SetResult(new(true, true, null));
        var frame = Render<NeoNoVncConsoleFrame>(p => p.Add(x => x.ConsoleUrl, "http://127.0.0.1:5988/novnc-frame.html"));
        var adapter = new NeoNoVncConsoleFrameAdapter(frame.Instance);

        Assert.True((await frame.InvokeAsync(() => adapter.SendAsync(NeoVmConsoleCommands.CtrlAltDel))).Ok);
        var sent = _module.VerifyInvoke("sendCommandAndWait");
        // Argument 3 is the origin of ConsoleUrl: scheme, host and port with the path dropped.
        // Commands are sent only to that origin.
        Assert.Equal(("ctrl-alt-del", "http://127.0.0.1:5988"), (sent.Arguments[1], sent.Arguments[3]));
        // The frame adapter does not handle reconnect.
        Assert.False((await frame.InvokeAsync(adapter.ReconnectCommandAsync)).Handled);

        // A relative URL has no origin. SendAsync reports this as an error in its result, while
        // FocusAsync throws InvalidOperationException.
        frame.Render(p => p.Add(x => x.ConsoleUrl, "consola/relativa"));
        Assert.Equal("La URL de consola no es válida.", (await frame.InvokeAsync(() => adapter.SendAsync("focus"))).Error);
        await Assert.ThrowsAsync<InvalidOperationException>(() => frame.InvokeAsync(adapter.FocusAsync));
        // An empty URL shows a status placeholder instead of the frame.
        frame.Render(p => p.Add(x => x.ConsoleUrl, ""));
        Assert.Equal("Preparando la consola…", frame.Find("[role=status]").TextContent);
    }

    [Fact]
    public void Card_selects_through_its_command_and_callback_unless_read_only()
    {
        // A Suspended card shows its status badge and a CPU chip. Both a click and the Enter key
        // run SelectCommand and Selected with VmId, so each records 7 twice.
        var command = new RecordingCommand();
        var selected = new List<int>();
        var cut = Render<NeoVmCard>(p => p.Add(x => x.VmId, 7).Add(x => x.Title, "Lab").Add(x => x.Status, NeoVmRuntimeState.Suspended)
            .Add(x => x.CpuCores, 2).Add(x => x.SelectCommand, command).Add(x => x.Selected, id => selected.Add(id)));
        Assert.Equal("Suspendida", cut.Find(".neo-vm-status-badge").TextContent);
        Assert.Equal("2 vCPU", cut.Find(".neo-vm-resource-chip").TextContent);

        cut.Find("article").Click();
        cut.Find("article").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });
        Assert.Equal([7, 7], command.Executed);
        Assert.Equal([7, 7], selected);

        // Once read-only, a click reaches neither the command nor the callback.
        cut.Render(p => p.Add(x => x.IsReadOnly, true));
        cut.Find("article").Click();
        Assert.Equal(2, selected.Count);
    }

    [Fact]
    public async Task Action_bar_filters_by_permissions_keeps_the_order_and_puts_the_rest_in_a_more_menu()
    {
        // Collects the aria-label of each matched button in document order, so the assertions
        // check order as well as membership.
        string[] Buttons(IRenderedComponent<NeoVmActionBar> bar, string selector = "button") =>
            bar.FindAll(selector).Select(b => b.GetAttribute("aria-label")!).ToArray();
        // Four permissions are granted; actions without a permission are not rendered.
        var permissions = NeoVmActionPermissions.Delete | NeoVmActionPermissions.Console | NeoVmActionPermissions.Stop | NeoVmActionPermissions.Start;
        var deleted = new List<int>();
        // The overlay services back the delete confirmation dialog shown further down.
        Services.AddNeoOverlays();

        // The flags are combined in a different order, but buttons follow a fixed order of Start,
        // Stop, Console, Delete. With a limit of 2, Start and Stop stay in the toolbar and the
        // rest move into the overflow details.
        var cut = Render<NeoVmActionBar>(p => p.Add(x => x.VmId, 7).Add(x => x.Permissions, permissions)
            .Add(x => x.PrimaryActionsLimit, 2).Add(x => x.DeleteRequested, id => deleted.Add(id)));
        Assert.Equal(["Encender", "Apagar"], Buttons(cut, "[role=toolbar] > button"));
        cut.Find("summary").Click();
        Assert.True(cut.Find("details").HasAttribute("open"));
        Assert.Equal(["Consola", "Eliminar"], Buttons(cut, "details button"));
        cut.Find("details .action-delete").Click();
        Assert.Equal([7], deleted);
        Assert.False(cut.Find("details").HasAttribute("open"));
        // Turning off UseOverflow puts all four actions back in the toolbar in the same order.
        cut.Render(p => p.Add(x => x.UseOverflow, false));
        Assert.Equal(["Encender", "Apagar", "Consola", "Eliminar"], Buttons(cut, "[role=toolbar] > button"));
        // The overlay host renders the confirmation dialog that the action bar requests.
        var host = Render<NeoOverlayHost>();
        cut.Render(p => p.Add(x => x.ConfirmDelete, true));
        // Cancel comes first and then confirm. Deletions stay at one while the dialog is open and
        // after Cancel; only the confirm adds the second.
        foreach (var answer in (string[])["Cancelar", "Eliminar"])
        {
            cut.Find(".action-delete").Click();
            host.WaitForAssertion(() => Assert.Equal("¿Eliminar la máquina virtual?", host.Find(".neo-confirm-dialog-message").TextContent));
            Assert.Equal([7], deleted);
            await host.InvokeAsync(() => host.FindAll("fluent-button").First(b => b.TextContent.Trim() == answer).Click());
            host.WaitForAssertion(() => Assert.Empty(host.FindAll(".neo-confirm-dialog")));
        }
        // Confirmation finishes asynchronously after the dialog closes, so the assertion waits.
        cut.WaitForAssertion(() => Assert.Equal([7, 7], deleted));
        // Read-only leaves only the Console action and adds a read-only label.
        cut.Render(p => p.Add(x => x.IsReadOnly, true));
        Assert.Equal(["Consola"], Buttons(cut));
        Assert.Equal("Solo lectura", cut.Find(".neo-vm-action-readonly").TextContent);
    }

    [Fact]
    public void Action_bar_runs_the_command_then_the_callbacks_and_ignores_disabled_actions()
    {
        var order = new List<string>();
        var command = new RecordingCommand(() => order.Add("command"));
        // Both StartCommand and StopCommand are the same recorder, and IsRunning is true. The
        // start click adds nothing to the order, so start is treated as unavailable while running.
        var cut = Render<NeoVmActionBar>(p => p.Add(x => x.VmId, 7).Add(x => x.IsRunning, true)
            .Add(x => x.Permissions, NeoVmActionPermissions.Start | NeoVmActionPermissions.Stop)
            .Add(x => x.ActionDisplayMode, NeoVmActionDisplayMode.IconsAndLabels)
            .Add(x => x.StopCommand, command).Add(x => x.StartCommand, command)
            .Add(x => x.ActionRequested, a => order.Add(a.ToString())).Add(x => x.StopRequested, id => order.Add($"stop {id}")));

        Assert.Equal("Apagar", cut.Find(".action-stop .neo-vm-action-label").TextContent);
        cut.Find(".action-start").Click();
        cut.Find(".action-stop").Click();
        // One stop click runs the command first, then ActionRequested with the enum name, then
        // StopRequested with VmId.
        Assert.Equal(["command", "Stop", "stop 7"], order);

        // A pending Stop disables its button and marks it with is-pending.
        cut.Render(p => p.Add(x => x.PendingAction, NeoVmAction.Stop));
        Assert.True(cut.Find(".action-stop").HasAttribute("disabled"));
        Assert.Contains("is-pending", cut.Find(".action-stop").ClassName);
    }

    /// <summary>
    /// CanExecute is always true and CanExecuteChanged never fires. Execute casts its parameter to
    /// int, so it expects the VmId that the components pass.
    /// </summary>
    private sealed class RecordingCommand(Action? onExecute = null) : ICommand
    {
        public List<int> Executed { get; } = [];

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            Executed.Add((int)parameter!);
            onExecute?.Invoke();
        }
    }

    [Fact]
    public async Task Host_frame_and_locked_state_dispose_quietly_once_the_circuit_is_gone()
    {
        var circuit = new GoneCircuit();
        // Registered as the IJSRuntime, so every component in this test imports its modules from
        // the fake.
        Services.AddSingleton<IJSRuntime>(circuit);
        var host = await RenderConnectedHostAsync();
        var frame = Render<NeoNoVncConsoleFrame>(p => p.Add(x => x.ConsoleUrl, "/vnc.html"));
        // Toggling fullscreen makes the frame import its module, so disposing the frame has a
        // module call that can fail.
        await frame.InvokeAsync(frame.Instance.ToggleFullscreenAsync);
        var locked = Render<NeoLockedState>(p => p.Add(x => x.IsLocked, true));

        // From here every call except import throws JSDisconnectedException. The disposals below
        // must complete without rethrowing.
        circuit.Gone = true;
        await host.Instance.DisposeAsync();
        await frame.Instance.DisposeAsync();
        await locked.Instance.DisposeAsync();
        // dispose, module, unwatchFullscreen, fullscreen module; the frame's module; the guard, its module.
        Assert.Equal(7, circuit.Failures);
    }

    /// <summary>The JS runtime and every module it imports; once Gone, each call fails as on a closed tab.</summary>
    private sealed class GoneCircuit : IJSRuntime, IJSObjectReference
    {
        /// <summary>
        /// While false, every call succeeds with a default value.
        /// </summary>
        public bool Gone { get; set; }
        /// <summary>
        /// Counts each call that failed after Gone was set.
        /// </summary>
        public int Failures { get; private set; }

        /// <summary>
        /// Import returns this same instance as the module, so module calls are counted too. Once
        /// Gone is set, the pre-increment makes the condition always true, so the counter rises on
        /// every failing call.
        /// </summary>
        public ValueTask<T> InvokeAsync<T>(string identifier, object?[]? args) =>
            identifier == "import" ? ValueTask.FromResult((T)(object)this)
            : Gone && ++Failures > 0 ? ValueTask.FromException<T>(new JSDisconnectedException("gone")) : ValueTask.FromResult(default(T)!);

        /// <summary>
        /// The cancellation token is ignored and the call goes to the overload without a token.
        /// </summary>
        public ValueTask<T> InvokeAsync<T>(string identifier, CancellationToken cancellationToken, object?[]? args) => InvokeAsync<T>(identifier, args);
        /// <summary>
        /// Disposing a module goes through InvokeAsync under the name "DisposeAsync", so after Gone
        /// each module disposal counts as one failure.
        /// </summary>
        public ValueTask DisposeAsync() => new(InvokeAsync<object>("DisposeAsync", null).AsTask());
    }
}
