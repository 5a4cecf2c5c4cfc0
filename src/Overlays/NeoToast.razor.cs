/*
 * Renders one toast with an intent class and icon, title, optional body, optional progress bar,
 * optional action button and close button, and closes itself after Toast.Duration milliseconds.
 * The countdown is a cancellable Task.Delay. Hovering pauses it by cancelling the delay and
 * subtracting the elapsed time from the remaining budget, and leaving starts a new delay for what
 * is left. Closing by timer or by the close button goes through Dismiss, which reports Toast.Id to
 * OnDismiss at most once; removing the toast is left to whoever handles that callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoToast : ComponentBase, IDisposable
{
    [Parameter, EditorRequired]
    public NeoToastMessage Toast { get; set; } = null!;

    [Parameter]
    public EventCallback<string> OnDismiss { get; set; }

    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// _cts cancels the running countdown, _startTime marks when it began, _remainingMs is the time
    /// still owed, and _dismissing lets Dismiss act once.
    /// </summary>
    private System.Threading.CancellationTokenSource? _cts;
    private DateTime _startTime;
    private int _remainingMs;
    private bool _dismissing;

    private string _intentClass =>
        Toast.Intent switch
        {
            NeoToastIntent.Success => "intent-success",
            NeoToastIntent.Warning => "intent-warning",
            NeoToastIntent.Error => "intent-error",
            NeoToastIntent.Progress => "intent-progress",
            _ => "intent-info"
        };

    /// <summary>
    /// Every intent except Info, Progress included, is announced assertively.
    /// </summary>
    private string _ariaLive =>
        Toast.Intent != NeoToastIntent.Info ? "assertive" : "polite";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-toast " + _intentClass);
        builder.AddAttribute(2, "role", "alert");
        builder.AddAttribute(3, "aria-live", _ariaLive);
        builder.AddAttribute(4, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseEnter));
        builder.AddAttribute(5, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseLeave));
        builder.AddMarkupContent(6, "<div class=\"neo-toast-bar\"></div>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "neo-toast-body");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "neo-toast-row");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "neo-toast-icon");
        builder.AddContent(13, RenderIcon());
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "neo-toast-text");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "neo-toast-title");
        builder.AddContent(19, Toast.Title);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Toast.Body))
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "neo-toast-message");
            builder.AddContent(22, Toast.Body);
            builder.CloseElement();
        }

        // Needs both the Progress intent and IsProgress. With ProgressPercent 40 the fill gets
        // width:40% and the text reads 40%; at 0 the empty track shows without text.
        if (Toast.Intent == NeoToastIntent.Progress && Toast.IsProgress)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "neo-toast-progress");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "neo-toast-progress-track");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "neo-toast-progress-fill");
            builder.AddAttribute(29, "style", "width:" + Toast.ProgressPercent.ToString() + "%");
            builder.CloseElement();
            builder.CloseElement();

            if (Toast.ProgressPercent > 0)
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "neo-toast-progress-text");
                builder.AddContent(32, Toast.ProgressPercent);
                builder.AddContent(33, "%");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        // The action button only runs Toast.Action; it neither dismisses the toast nor touches the
        // countdown.
        if (!string.IsNullOrEmpty(Toast.ActionText))
        {
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "class", "neo-toast-action");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAction));
            builder.AddAttribute(37, "type", "button");
            builder.AddContent(38, Toast.ActionText);
            builder.CloseElement();
        }

        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "class", "neo-toast-close");
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        builder.AddAttribute(42, "type", "button");
        builder.AddAttribute(43, "aria-label", "Close");
        builder.AddMarkupContent(44, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 16 16\" aria-hidden=\"true\" focusable=\"false\"><path d=\"M3.397 3.397a.5.5 0 0 1 .707 0L7.75 7.043l3.646-3.646a.5.5 0 0 1 .708.708L8.457 7.75l3.647 3.646a.5.5 0 0 1-.708.708L7.75 8.457l-3.646 3.647a.5.5 0 0 1-.708-.708L7.043 7.75 3.397 4.104a.5.5 0 0 1 0-.707z\" fill=\"currentColor\"></path></svg>");
        builder.CloseElement();

        // These three closes end the row, the body and the root, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The fragment forms its own render-tree region, so its sequence numbers start again at 0.
    /// Progress adds neo-spinner to the svg. The Warning path is reused for Info and any unlisted
    /// intent.
    /// </summary>
    private RenderFragment RenderIcon()
    {
        return builder =>
        {
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "width", "18");
            builder.AddAttribute(2, "height", "18");
            builder.AddAttribute(3, "viewBox", "0 0 16 16");
            builder.AddAttribute(4, "aria-hidden", "true");
            builder.AddAttribute(5, "focusable", "false");
            if (Toast.Intent == NeoToastIntent.Progress)
                builder.AddAttribute(6, "class", "neo-spinner");

            var path = Toast.Intent switch
            {
                NeoToastIntent.Success => "M8 1a7 7 0 1 1 0 14A7 7 0 0 1 8 1zm3.36 4.65a.5.5 0 0 0-.64-.05l-.07.06L7.5 8.79 5.85 7.15l-.07-.06a.5.5 0 0 0-.64.76l2 2 .07.06a.5.5 0 0 0 .64-.06l3.5-3.5.06-.07a.5.5 0 0 0-.05-.63z",
                NeoToastIntent.Warning => "M8 1a7 7 0 1 1 0 14A7 7 0 0 1 8 1zm0 9.5a.75.75 0 1 0 0 1.5.75.75 0 0 0 0-1.5zM7.5 5v4a.5.5 0 0 0 1 0V5a.5.5 0 0 0-1 0z",
                NeoToastIntent.Error => "M8 1a7 7 0 1 1 0 14A7 7 0 0 1 8 1zM5.15 4.1a.5.5 0 0 0-.7.7L7.29 8l-2.85 3.15a.5.5 0 1 0 .71.7L8 8.71l3.14 2.85a.5.5 0 1 0 .71-.7L8.71 8l2.85-3.14a.5.5 0 0 0-.7-.71L8 7.29 4.85 4.15a.5.5 0 0 0-.7-.05z",
                NeoToastIntent.Progress => "M8 1a7 7 0 0 1 7 7h-1.5A5.5 5.5 0 0 0 8 2.5V1z",
                _ => "M8 1a7 7 0 1 1 0 14A7 7 0 0 1 8 1zm0 9.5a.75.75 0 1 0 0 1.5.75.75 0 0 0 0-1.5zM7.5 5v4a.5.5 0 0 0 1 0V5a.5.5 0 0 0-1 0z"
            };

            builder.OpenElement(7, "path");
            builder.AddAttribute(8, "d", path);
            builder.AddAttribute(9, "fill", "currentColor");
            builder.CloseElement();

            builder.CloseElement();
        };
    }

    /// <summary>
    /// Runs once per instance, so Duration is read into the countdown only here; a new Toast given
    /// to the same instance keeps the old countdown.
    /// </summary>
    protected override void OnInitialized()
    {
        // A Duration of zero or less means no timer: the toast stays until it is closed.
        _remainingMs = Toast.Duration;
        _startTime = DateTime.UtcNow;
        StartTimer();
    }

    /// <summary>
    /// Cancels any earlier countdown first, so a single delay at a time can reach Dismiss. It
    /// resets _startTime so the next hover measures from this start. The task is not awaited.
    /// </summary>
    private void StartTimer()
    {
        if (_remainingMs <= 0) return;
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        _startTime = DateTime.UtcNow;
        _ = RunTimer(_cts.Token);
    }

    /// <summary>
    /// A cancelled delay throws TaskCanceledException, which is swallowed, so only an uninterrupted
    /// countdown dismisses.
    /// </summary>
    private async Task RunTimer(CancellationToken ct)
    {
        try
        {
            await Task.Delay(_remainingMs, ct);
            if (!ct.IsCancellationRequested)
                await Dismiss();
        }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// With Duration 5000 and a hover after 2000 ms, the delay is cancelled and _remainingMs
    /// becomes 3000; leaving then starts a fresh 3000 ms delay. Math.Max keeps the remainder from
    /// going negative.
    /// </summary>
    private void OnMouseEnter()
    {
        if (Toast.Duration <= 0) return;
        _cts?.Cancel();
        var elapsed = (int)(DateTime.UtcNow - _startTime).TotalMilliseconds;
        _remainingMs = Math.Max(0, _remainingMs - elapsed);
    }

    private void OnMouseLeave()
    {
        if (Toast.Duration <= 0) return;
        StartTimer();
    }

    private async Task OnAction()
    {
        if (Toast.Action is not null)
            await Toast.Action();
    }

    /// <summary>
    /// The timer and the close button can both get here; the flag, never reset, lets only the first
    /// one cancel the countdown and raise OnDismiss.
    /// </summary>
    private async Task Dismiss()
    {
        if (_dismissing) return;
        _dismissing = true;
        _cts?.Cancel();
        await OnDismiss.InvokeAsync(Toast.Id);
    }

    /// <summary>
    /// Stops a pending countdown so it cannot call Dismiss after removal.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
