/*
 * Renders an audio player. Its markup depends on the parameters: an optional heading with title
 * and formatted duration, an optional error message, and then either a notice (when disabled or
 * without a source) or an audio element with an optional playback-rate selector and a seek
 * restriction note. After each render, a JavaScript module is imported once and asked to configure
 * the captured audio element with the seek flag and the selected rate, but only when the source or
 * seek flag differs from what was last configured. OnParametersSet keeps the selected rate inside
 * the filtered rate list, and when it has to move it, it clears the configured source so the next
 * render reconfigures. Media events on the element go to the component's callbacks, and disposal
 * asks the module to release the element before releasing the module itself.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoAudioPlayer : ComponentBase, IAsyncDisposable
{
    private ElementReference _audio;
    private IJSObjectReference? _module;
    /// <summary>
    /// Source last passed to the module's configure call, paired with the seek flag below; null
    /// forces the next render that has a source to call configure again.
    /// </summary>
    private Uri? _configuredSource;
    private bool _configuredAllowSeek;
    /// <summary>
    /// Starts at 1 and is moved into the available rates by OnParametersSet; it is also the rate
    /// sent with every configure call.
    /// </summary>
    private double _selectedRate = 1;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Parameter]
    public Uri? Source { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public TimeSpan? Duration { get; set; }

    [Parameter]
    public bool AutoPlay { get; set; }

    [Parameter]
    public bool AllowSeek { get; set; } = true;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public IReadOnlyList<double>? PlaybackRates { get; set; }

    [Parameter]
    public string? ErrorMessage { get; set; }

    [Parameter]
    public EventCallback OnPlay { get; set; }

    [Parameter]
    public EventCallback OnPause { get; set; }

    [Parameter]
    public EventCallback OnEnded { get; set; }

    [Parameter]
    public EventCallback<AudioPlaybackError> OnError { get; set; }

    [Parameter]
    public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"neo-audio-player {Class}");
        // Lowercased so the attribute reads "true" or "false" instead of the "True" or "False"
        // that bool.ToString gives.
        builder.AddAttribute(2, "aria-disabled", Disabled.ToString().ToLowerInvariant());

        if (!string.IsNullOrWhiteSpace(Title) || Duration is not null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "neo-audio-player-heading");

            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "neo-audio-player-title");
                builder.AddContent(7, Title);
                builder.CloseElement();
            }

            if (Duration is not null)
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "neo-audio-player-duration");
                builder.AddAttribute(10, "aria-label", $"Duración {FormatDuration(Duration.Value)}");
                builder.AddContent(11, FormatDuration(Duration.Value));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(ErrorMessage))
        {
            builder.OpenComponent<NeoInlineMessage>(12);
            builder.AddComponentParameter(13, nameof(NeoInlineMessage.Intent), MessageIntent.Error);
            builder.AddComponentParameter(14, nameof(NeoInlineMessage.Message), ErrorMessage);
            builder.CloseComponent();
        }

        if (Disabled || Source is null)
        {
            builder.OpenComponent<NeoInlineMessage>(15);
            builder.AddComponentParameter(16, nameof(NeoInlineMessage.Intent), MessageIntent.Success);
            builder.AddComponentParameter(17, nameof(NeoInlineMessage.Message), Disabled ? "La reproducción no está disponible." : "No hay audio disponible para reproducir.");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(18, "audio");
            builder.AddAttribute(19, "src", Source);
            builder.AddAttribute(20, "controls");
            builder.AddAttribute(21, "autoplay", AutoPlay);
            builder.AddAttribute(22, "preload", "metadata");
            builder.AddAttribute(23, "aria-label", Title ?? "Reproductor de audio");
            builder.AddAttribute(24, "controlslist", "nodownload");
            // Each media event is forwarded to the matching callback; details from the event
            // arguments are not passed on.
            builder.AddAttribute(25, "onplay", EventCallback.Factory.Create<EventArgs>(this, PlayAsync));
            builder.AddAttribute(26, "onpause", EventCallback.Factory.Create<EventArgs>(this, PauseAsync));
            builder.AddAttribute(27, "onended", EventCallback.Factory.Create<EventArgs>(this, EndedAsync));
            builder.AddAttribute(28, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, ErrorAsync));
            // The captured reference is what configure, setPlaybackRate and dispose receive; it is
            // only captured while the audio element is rendered.
            builder.AddElementReferenceCapture(29, value => _audio = value);
            builder.CloseElement();

            // With the default list [1] there is no choice to offer, so the selector is left out.
            if (AvailablePlaybackRates.Count > 1)
            {
                builder.OpenElement(30, "label");
                builder.AddAttribute(31, "class", "neo-audio-player-rate");
                builder.AddMarkupContent(32, "<span>Velocidad</span>\n                ");
                builder.OpenElement(33, "select");
                // Formatted with the invariant culture, like the option values, so the string
                // matches one option; for example 1.5 renders as "1.5" rather than "1,5".
                builder.AddAttribute(34, "value", _selectedRate.ToString(CultureInfo.InvariantCulture));
                builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeRateAsync));

                foreach (var rate in AvailablePlaybackRates)
                {
                    builder.OpenElement(36, "option");
                    builder.AddAttribute(37, "value", rate.ToString(CultureInfo.InvariantCulture));
                    // The visible label drops trailing zeros and keeps at most two decimals, so
                    // 1.25 shows as "1.25x" and 2 as "2x".
                    builder.AddContent(38, rate.ToString("0.##", CultureInfo.InvariantCulture));
                    builder.AddContent(39, "x");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            if (!AllowSeek)
            {
                builder.AddMarkupContent(40, "<span class=\"neo-audio-player-restriction\">El desplazamiento por el audio está deshabilitado.</span>");
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Recomputed on every access: keeps rates from 0.25 to 4 inclusive, removes duplicates and
    /// sorts them ascending, and if nothing survives the result is [1]. For example [2, 0.5, 2, 8]
    /// becomes [0.5, 2], and [8] becomes [1].
    /// </summary>
    private IReadOnlyList<double> AvailablePlaybackRates => (PlaybackRates ?? [1])
        .Where(rate => rate is >= 0.25 and <= 4)
        .Distinct()
        .Order()
        .ToArray() is { Length: > 0 } rates
            ? rates
            : [1];

    protected override void OnParametersSet()
    {
        // Example: with PlaybackRates [0.5, 2] the initial rate 1 is not listed, so 0.5 is chosen.
        // Clearing the configured source makes the next after-render call send 0.5 through
        // configure even if the source is unchanged.
        if (!AvailablePlaybackRates.Contains(_selectedRate))
        {
            _selectedRate = AvailablePlaybackRates[0];
            _configuredSource = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Without the audio element there is nothing to set up. The configured state is cleared so
        // that the next render with a source sets up the new audio element.
        if (Disabled || Source is null)
        {
            _configuredSource = null;
            return;
        }

        // Imported on the first render that has an audio element, then reused, including after the
        // element disappears and comes back.
        _module ??= await ImportModuleAsync();

        // Configure runs only when the source or seek flag changed or the configured source was
        // cleared, so ordinary re-renders, such as the one after a rate change, do not reconfigure
        // the element.
        if (_configuredSource != Source || _configuredAllowSeek != AllowSeek)
        {
            await _module.InvokeVoidAsync("configure", _audio, AllowSeek, _selectedRate);
            _configuredSource = Source;
            _configuredAllowSeek = AllowSeek;
        }
    }

    /// <summary>
    /// Tries the app-relative script path first; if that import throws JSException, it loads the
    /// copy served from the library's _content path. An exception from the second import propagates
    /// to the caller.
    /// </summary>
    private async Task<IJSObjectReference> ImportModuleAsync()
    {
        try
        {
            return await JS.InvokeAsync<IJSObjectReference>("import", "./js/neo-audio-player.js");
        }
        catch (JSException)
        {
            return await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-audio-player.js");
        }
    }

    private async Task ChangeRateAsync(ChangeEventArgs args)
    {
        // The select's value is parsed with the invariant culture, matching how the options were
        // written; a missing or unparsable value leaves the rate unchanged.
        if (!double.TryParse(args.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var rate))
        {
            return;
        }

        // Stored so the select keeps showing this rate on re-render and so later configure calls
        // use it.
        _selectedRate = rate;

        // Before the module is loaded there is no configured element to update; the stored rate is
        // applied by the first configure call.
        if (_module is not null)
        {
            await _module.InvokeVoidAsync("setPlaybackRate", _audio, rate);
        }
    }

    private Task PlayAsync() => OnPlay.InvokeAsync();

    private Task PauseAsync() => OnPause.InvokeAsync();

    private Task EndedAsync() => OnEnded.InvokeAsync();

    /// <summary>
    /// The reported message is the ErrorMessage parameter when set, otherwise a fixed default text.
    /// </summary>
    private Task ErrorAsync()
        => OnError.InvokeAsync(new AudioPlaybackError(ErrorMessage ?? "No se pudo reproducir el audio."));

    /// <summary>
    /// Adds an hour field only from one hour up: 3909 seconds gives "1:05:09", and 125 seconds
    /// gives "2:05".
    /// </summary>
    private static string FormatDuration(TimeSpan duration)
        => duration.TotalHours >= 1
            ? duration.ToString(@"h\:mm\:ss", CultureInfo.InvariantCulture)
            : duration.ToString(@"m\:ss", CultureInfo.InvariantCulture);

    public async ValueTask DisposeAsync()
    {
        // No module means configure was never called, so nothing needs releasing on the JS side.
        if (_module is null)
        {
            return;
        }

        // JSException and JSDisconnectedException are swallowed so that disposal does not fail
        // when the JS side can no longer take the calls.
        try
        {
            // The element is released through the module first, because the module cannot be
            // called once it is disposed.
            await _module.InvokeVoidAsync("dispose", _audio);
            await _module.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }
}

/// <summary>Error raised by NeoAudioPlayer when the source cannot be played.</summary>
public sealed record AudioPlaybackError(string Message);
