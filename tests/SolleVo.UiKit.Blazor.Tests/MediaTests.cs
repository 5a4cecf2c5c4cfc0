/*
 * Checks the media, call and connectivity components by faking their JavaScript modules with
 * bUnit's JSInterop setups and asserting which module functions were invoked, and with what
 * arguments. Component callbacks that the JS side would call, such as progress, completion and
 * speech end, are invoked directly through cut.InvokeAsync, so they run on the renderer's
 * dispatcher. The phone host is driven through FakeAdapter, which records each adapter call as a
 * short string and raises adapter events on demand. This lets host methods, adapter calls and host
 * callbacks be checked in order.
 */
using AngleSharp.Dom;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Overlays;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Tests;

public class MediaTests : TestBase
{
    /// <summary>
    /// Path prefix of the library's own JS files; the PDF viewer module is set up under it.
    /// </summary>
    private const string Content = "./_content/SolleVo.UiKit.Blazor/js/";

    /// <summary>The module these components import first (app-relative; the library's copy is the fallback).</summary>
    private BunitJSModuleInterop AppModule(string file) => JSInterop.SetupModule("./js/" + file);

    /// <summary>
    /// Each row maps a zoom mode to the PDF fragment: FitWidth gives view=FitH, FitHeight gives
    /// view=FitV, FitBoth gives view=Fit, and Custom turns 1.25 into zoom=125. Page 0 is shown as
    /// page=1, and a source that already has a fragment gets the parameters appended with &amp;
    /// instead of a second #.
    /// </summary>
    [Theory]
    [InlineData("doc.pdf", NeoPdfZoomMode.FitWidth, 1, 1.0, "doc.pdf#toolbar=0&navpanes=0&statusbar=0&page=1&view=FitH")]
    [InlineData("doc.pdf", NeoPdfZoomMode.FitHeight, 2, 1.0, "doc.pdf#toolbar=0&navpanes=0&statusbar=0&page=2&view=FitV")]
    [InlineData("doc.pdf", NeoPdfZoomMode.FitBoth, 0, 1.0, "doc.pdf#toolbar=0&navpanes=0&statusbar=0&page=1&view=Fit")]
    [InlineData("doc.pdf#a=1", NeoPdfZoomMode.Custom, 3, 1.25, "doc.pdf#a=1&toolbar=0&navpanes=0&statusbar=0&page=3&zoom=125")]
    public void Pdf_frame_fragment_follows_zoom_mode_and_page(string source, NeoPdfZoomMode mode, int page, double zoom, string expected)
    {
        // TotalPages is fixed at 3, so page 3 in the last row stays within range.
        var cut = Render<NeoPdfViewer>(p => p.Add(x => x.Source, source).Add(x => x.ZoomMode, mode)
            .Add(x => x.CurrentPage, page).Add(x => x.TotalPages, 3).Add(x => x.Zoom, zoom));

        Assert.Equal(expected, cut.Find("iframe.neo-pdf-iframe").GetAttribute("src"));
    }

    [Fact]
    public void Pdf_viewer_pages_prints_and_downloads_through_the_library_module()
    {
        // This module is set up under the library path, not the app path used elsewhere, and
        // initViewer must be invoked on render.
        var module = JSInterop.SetupModule(Content + "neo-pdf-interop.js");
        var pages = new List<int>();
        var cut = Render<NeoPdfViewer>(p => p.Add(x => x.Source, "doc.pdf").Add(x => x.TotalPages, 2)
            .Add(x => x.CurrentPageChanged, page => pages.Add(page)));

        module.VerifyInvoke("NeoPdfViewer.initViewer");
        // Next moves from page 1 to page 2, reports 2 once and updates the iframe fragment.
        // Because 2 equals TotalPages, Next then becomes disabled.
        cut.Find("[aria-label='Página siguiente']").Click();
        Assert.Equal([2], pages);
        Assert.Contains("page=2", cut.Find("iframe").GetAttribute("src"));
        Assert.True(cut.Find("[aria-label='Página siguiente']").HasAttribute("disabled"));

        cut.Find("[aria-label='Imprimir']").Click();
        cut.Find("[aria-label='Descargar']").Click();
        // Print and download each receive the source URL as their first argument.
        Assert.Equal("doc.pdf", module.VerifyInvoke("NeoPdfViewer.print").Arguments[0]);
        Assert.Equal("doc.pdf", module.VerifyInvoke("NeoPdfViewer.download").Arguments[0]);
        Assert.Empty(cut.FindAll(".neo-pdf-error"));
    }

    [Fact]
    public void Audio_player_locks_seeking_sets_the_rate_and_raises_its_events()
    {
        var module = AppModule("neo-audio-player.js");
        var events = new List<string>();
        // AllowSeek false with a rates list of [1, 1.5] makes configure receive false and the
        // starting rate 1 after its first argument, and a restriction notice is shown.
        var cut = Render<NeoAudioPlayer>(p => p.Add(x => x.Source, new Uri("https://example.test/a.wav"))
            .Add(x => x.AllowSeek, false).Add(x => x.PlaybackRates, [1, 1.5])
            .Add(x => x.OnPlay, () => events.Add("play")).Add(x => x.OnPause, () => events.Add("pause"))
            .Add(x => x.OnEnded, () => events.Add("ended")).Add(x => x.OnError, e => events.Add(e.Message)));

        var configure = module.VerifyInvoke("configure");
        Assert.Equal([false, 1d], configure.Arguments.Skip(1));
        Assert.Contains("deshabilitado", cut.Find(".neo-audio-player-restriction").TextContent);

        // Choosing 1.5 in the rate select passes 1.5 as the second argument of setPlaybackRate.
        cut.Find("select").Change("1.5");
        Assert.Equal(1.5, module.VerifyInvoke("setPlaybackRate").Arguments[1]);

        var audio = cut.Find("audio");
        audio.TriggerEvent("onplay", EventArgs.Empty);
        audio.TriggerEvent("onpause", EventArgs.Empty);
        audio.TriggerEvent("onended", EventArgs.Empty);
        // The error event is reported through OnError as a fixed message text, and the events
        // arrive in the order they were triggered.
        audio.TriggerEvent("onerror", new Microsoft.AspNetCore.Components.Web.ErrorEventArgs());
        Assert.Equal(["play", "pause", "ended", "No se pudo reproducir el audio."], events);
    }

    [Fact]
    public async Task Audio_player_disposes_quietly_once_the_circuit_is_gone()
    {
        // dispose is set to throw JSDisconnectedException, and the test passes only if
        // DisposeAsync completes without letting that exception escape.
        AppModule("neo-audio-player.js").SetupVoid("dispose", _ => true).SetException(new JSDisconnectedException("gone"));
        await Render<NeoAudioPlayer>(p => p.Add(x => x.Source, new Uri("https://example.test/a.wav"))).Instance.DisposeAsync();
    }

    [Theory]
    [InlineData(new[] { 2, 0.1, 1, 2 }, new[] { "1", "2" })]
    [InlineData(new[] { 0.1, 9 }, new string[0])]
    [InlineData(new[] { 4, 0.25, 1.5 }, new[] { "0.25", "1.5", "4" })]
    public void Audio_rate_list_keeps_valid_rates_in_order_and_needs_two_to_show(double[] rates, string[] options)
    {
        var cut = Render<NeoAudioPlayer>(p => p.Add(x => x.Source, new Uri("https://example.test/a.wav"))
            .Add(x => x.PlaybackRates, rates));

        Assert.Equal(options, cut.FindAll("option").Select(o => o.GetAttribute("value")));
    }

    [Fact]
    public async Task File_download_shows_progress_saves_under_file_name_and_offers_retry()
    {
        var module = AppModule("neo-file-download.js");
        var completed = 0;
        // FileName is the name the file is saved under; it is passed to start as the second
        // argument after the URL.
        var cut = Render<NeoFileDownload>(p => p.Add(x => x.FileUrl, "files/r.csv").Add(x => x.FileName, "informe.csv")
            .Add(x => x.OnDownloadComplete, () => completed++));

        cut.Find("fluent-button").Click();
        var start = module.VerifyInvoke("NeoFileDownload.start");
        Assert.Equal(["files/r.csv", "informe.csv"], start.Arguments.Take(2));

        // A failed completion shows an error and turns the button into a retry button.
        await cut.InvokeAsync(() => cut.Instance.OnComplete(false, null));
        Assert.Contains("No se pudo completar la descarga.", cut.Find(".neo-file-download-error").TextContent);
        Assert.Contains("Reintentar", cut.Find("fluent-button").TextContent);

        // Retrying invokes start a second time.
        cut.Find("fluent-button").Click();
        Assert.Equal(2, module.Invocations["NeoFileDownload.start"].Count);
        // Progress 130 is clamped to 100% in both the bar width and the status text.
        await cut.InvokeAsync(() => cut.Instance.OnProgress(130));
        Assert.Equal("width:100%", cut.Find(".neo-file-download-progress-fill").GetAttribute("style"));
        Assert.Contains("100%", cut.Find(".neo-file-download-status-text").TextContent);

        // A successful completion raises OnDownloadComplete once and labels the button as
        // downloaded.
        await cut.InvokeAsync(() => cut.Instance.OnComplete(true, null));
        Assert.Equal(1, completed);
        Assert.Contains("Descargado", cut.Find("fluent-button").TextContent);
    }

    [Fact]
    public void Insight_panel_reads_aloud_and_stops()
    {
        var module = AppModule("neo-ai-insight-panel.js");
        var cut = Render<NeoAIInsightPanel>(p => p.Add(x => x.QueryId, Guid.NewGuid())
            .Add(x => x.Insight, new NeoAIInsight { Analysis = "Sube", Summary = "Bien" }));
        // The first action button is looked up again on every call, so each check reads the latest
        // render.
        IElement Button() => cut.FindAll(".neo-ai-insight-action-btn")[0];

        Button().Click();
        var speak = module.VerifyInvoke("NeoAIInsightPanel.speak");
        // speak receives Analysis and Summary joined by ". " plus the es-PE language, and the
        // button label switches to stopping.
        Assert.Equal(["Sube. Bien", "es-PE"], speak.Arguments.Take(2));
        Assert.Contains("Detener lectura", Button().TextContent);

        Button().Click();
        module.VerifyInvoke("NeoAIInsightPanel.stop");
        Assert.Contains("Leer en voz alta", Button().TextContent);

        // Reading starts again, and calling OnSpeechEnded, as happens when speech finishes,
        // restores the read label without a stop click.
        Button().Click();
        cut.InvokeAsync(cut.Instance.OnSpeechEnded);
        Assert.Contains("Leer en voz alta", Button().TextContent);
    }

    /// <summary>
    /// Each adapter method appends a short text to Calls and completes at once. Raise, Ring and
    /// Fail fire the adapter's events so the host's subscriptions can be exercised.
    /// </summary>
    private sealed class FakeAdapter : IWebRtcPhoneAdapter, IWebRtcPhoneEventSource
    {
        public List<string> Calls { get; } = [];
        public event Action<WebRtcHostStateChanged>? StateChanged;
        public event Action<WebRtcIncomingCall>? IncomingCall;
        public event Action<WebRtcHostError>? Error;

        private ValueTask Log(string call) { Calls.Add(call); return ValueTask.CompletedTask; }
        /// <summary>
        /// Only the input device id is logged, so a null input logs "init " with a trailing space.
        /// </summary>
        public ValueTask InitializeAsync(WebRtcClientSession session, string? input, string? output) => Log($"init {input}");
        public ValueTask DialAsync(string destination) => Log($"dial {destination}");
        public ValueTask AnswerAsync() => Log("answer");
        public ValueTask HangUpAsync() => Log("hangup");
        public ValueTask SetMutedAsync(bool value) => Log($"mute {value}");
        public ValueTask SetDevicesAsync(string? input, string? output) => Log($"devices {input} {output}");
        public void Raise(WebRtcHostStateChanged change) => StateChanged?.Invoke(change);
        public void Ring() => IncomingCall?.Invoke(new WebRtcIncomingCall());
        public void Fail() => Error?.Invoke(new WebRtcHostError("Caída", "lost"));
    }

    [Fact]
    public async Task Phone_host_drives_the_adapter_and_reports_its_events()
    {
        var adapter = new FakeAdapter();
        var states = new List<WebRtcHostState>();
        var errors = new List<string>();
        var (ready, incoming, muted) = (0, 0, false);
        // The session expires an hour out, well before the five-minute warning window, so no
        // expiry warning is involved here.
        var cut = Render<NeoWebRtcPhoneHost>(p => p.Add(x => x.Adapter, adapter).Add(x => x.InputDeviceId, "mic")
            .Add(x => x.Session, new WebRtcClientSession(DateTimeOffset.UtcNow.AddHours(1)))
            .Add(x => x.StateChanged, s => states.Add(s)).Add(x => x.OnReady, () => ready++)
            .Add(x => x.OnIncomingCall, _ => incoming++).Add(x => x.OnError, e => errors.Add(e.Code))
            .Add(x => x.IsMutedChanged, m => muted = m));
        var host = cut.Instance;

        // Dialing before InitializeAsync never reaches the adapter; the host reports
        // dial-unavailable and enters the Error state.
        await cut.InvokeAsync(() => host.DialAsync("100").AsTask());
        Assert.Equal(["dial-unavailable"], errors);

        // Once initialized, each host call is forwarded to the adapter in order, and init receives
        // InputDeviceId "mic".
        await cut.InvokeAsync(() => host.InitializeAsync().AsTask());
        await cut.InvokeAsync(() => host.DialAsync("100").AsTask());
        await cut.InvokeAsync(() => host.AnswerAsync().AsTask());
        await cut.InvokeAsync(() => host.SetMutedAsync(true).AsTask());
        await cut.InvokeAsync(() => host.SetDevicesAsync("a", "b").AsTask());
        await cut.InvokeAsync(() => host.HangUpAsync().AsTask());
        Assert.Equal(["init mic", "dial 100", "answer", "mute True", "devices a b", "hangup"], adapter.Calls);
        // States so far are Error from the early dial, then Initializing and Ready from
        // initialization, which also fires OnReady once. SetMutedAsync(true) comes back through
        // IsMutedChanged.
        Assert.Equal([WebRtcHostState.Error, WebRtcHostState.Initializing, WebRtcHostState.Ready], states);
        Assert.Equal(1, ready);
        Assert.True(muted);

        // These events are raised straight on the adapter, so the test waits until the last state
        // is Error before checking the rest. The reported code "lost" is the second argument of
        // WebRtcHostError.
        adapter.Ring();
        adapter.Raise(new WebRtcHostStateChanged(WebRtcHostState.Registering, null));
        adapter.Fail();
        cut.WaitForAssertion(() => Assert.Equal(WebRtcHostState.Error, states[^1]));
        Assert.Equal(1, incoming);
        Assert.Equal(["dial-unavailable", "lost"], errors);
        Assert.Contains(WebRtcHostState.Registering, states);
    }

    [Theory]
    [InlineData(3, true, "")]
    [InlineData(10, false, "")]
    [InlineData(-1, false, "session-expired")]
    public async Task Phone_host_warns_once_ready_when_five_minutes_or_less_remain(int minutes, bool warned, string error)
    {
        var adapter = new FakeAdapter();
        var warnings = 0;
        var errors = new List<string>();
        var cut = Render<NeoWebRtcPhoneHost>(p => p.Add(x => x.Adapter, adapter)
            .Add(x => x.Session, new WebRtcClientSession(DateTimeOffset.UtcNow.AddMinutes(minutes)))
            .Add(x => x.OnSessionExpiring, _ => warnings++).Add(x => x.OnError, e => errors.Add(e.Code)));

        await cut.InvokeAsync(() => cut.Instance.InitializeAsync().AsTask());

        Assert.Equal(warned ? 1 : 0, warnings);
        Assert.Equal(error, string.Concat(errors));
        Assert.Equal(error == "" ? 1 : 0, adapter.Calls.Count);
    }

    [Fact]
    public async Task Phone_host_warns_later_when_the_session_reaches_its_last_five_minutes()
    {
        var warnings = new List<DateTimeOffset>();
        // Five minutes and one second remain, so initializing does not warn yet. SpinUntil waits
        // up to three seconds for the later warning, which must carry the session's ExpiresAt
        // exactly once.
        var session = new WebRtcClientSession(DateTimeOffset.UtcNow.AddMinutes(5).AddSeconds(1));
        var cut = Render<NeoWebRtcPhoneHost>(p => p.Add(x => x.Adapter, new FakeAdapter()).Add(x => x.Session, session)
            .Add(x => x.OnSessionExpiring, e => warnings.Add(e)));

        await cut.InvokeAsync(() => cut.Instance.InitializeAsync().AsTask());

        Assert.Empty(warnings);
        SpinWait.SpinUntil(() => warnings.Count > 0, TimeSpan.FromSeconds(3));
        Assert.Equal([session.ExpiresAt], warnings);
    }

    [Theory]
    [InlineData(65, "1:05")]
    [InlineData(4505, "1:15:05")]
    public void Call_status_formats_its_duration(int seconds, string shown)
    {
        var cut = Render<NeoCallStatus>(p => p.Add(x => x.Status, CallDisplayStatus.Connected)
            .Add(x => x.Duration, TimeSpan.FromSeconds(seconds)).Add(x => x.IsMuted, true));

        Assert.Equal(shown, cut.Find("time").TextContent);
        // The aria-label joins the status, the channel and the mute state as sentences.
        Assert.Equal("En llamada. Canal WebRTC. Silenciado", cut.Find(".neo-call-status").GetAttribute("aria-label"));
    }

    [Fact]
    public void Connectivity_banner_shows_the_state_retries_and_dismisses_until_it_changes()
    {
        var retries = 0;
        // Offline renders an alert with a retry button, and dismissing hides the banner.
        var cut = Render<NeoConnectivityBanner>(p => p.Add(x => x.State, ConnectivityState.Offline)
            .Add(x => x.ShowDismiss, true).Add(x => x.OnRetry, () => retries++));

        Assert.Contains("Sin conexión", cut.Find("[role=alert]").TextContent);
        cut.Find("fluent-button").Click();
        Assert.Equal(1, retries);

        cut.Find(".neo-connectivity-banner-dismiss").Click();
        Assert.Empty(cut.Markup.Trim());
        // A new state brings the banner back, as a status region while Recovering, and Online
        // renders nothing.
        cut.Render(p => p.Add(x => x.State, ConnectivityState.Recovering));
        Assert.Contains("Reconectando", cut.Find("[role=status]").TextContent);
        cut.Render(p => p.Add(x => x.State, ConnectivityState.Online));
        Assert.Empty(cut.Markup.Trim());
    }

    [Fact]
    public async Task Phone_host_with_a_session_past_the_timer_limit_starts_and_dials()
    {
        var adapter = new FakeAdapter();
        var errors = new List<string>();
        var cut = Render<NeoWebRtcPhoneHost>(p => p.Add(x => x.Adapter, adapter)
            .Add(x => x.Session, new WebRtcClientSession(DateTimeOffset.MaxValue)).Add(x => x.OnError, e => errors.Add(e.Code)));

        await cut.InvokeAsync(() => cut.Instance.InitializeAsync().AsTask());
        await cut.InvokeAsync(() => cut.Instance.DialAsync("100").AsTask());

        Assert.Empty(errors);
        // No InputDeviceId is set, so init is logged with an empty device.
        Assert.Equal(["init ", "dial 100"], adapter.Calls);
    }
}
