/*
 * Relays toast requests to whatever components subscribe to its events. Each Show variant builds a
 * NeoToastMessage and raises ShowRequested, while Dismiss and ClearAll raise their own events. The
 * service keeps no state, so a request raised with no subscriber is simply lost.
 */
using System;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed class NeoToastService
{
    public event Action<NeoToastMessage>? ShowRequested;
    public event Action<string>? DismissRequested;
    public event Action? ClearRequested;

    /// <summary>
    /// Null-conditional invocation makes each call a no-op until a handler is attached;
    /// deduplicationKey is only carried in the message for the subscriber to act on.
    /// </summary>
    public void Show(NeoToastIntent intent, string title, string? body = null, string? actionText = null, Func<Task>? action = null, int duration = 7000, bool isProgress = false, int progressPercent = 0, string? deduplicationKey = null) =>
        ShowRequested?.Invoke(new NeoToastMessage(intent, title, body, actionText, action, duration, isProgress, progressPercent, deduplicationKey));

    /// <summary>
    /// The intent helpers fix isProgress to false and progressPercent to 0, passing everything else
    /// through unchanged.
    /// </summary>
    public void ShowSuccess(string title, string? body = null, string? actionText = null, Func<Task>? action = null, int duration = 7000, string? deduplicationKey = null) =>
        Show(NeoToastIntent.Success, title, body, actionText, action, duration, deduplicationKey: deduplicationKey);

    public void ShowWarning(string title, string? body = null, string? actionText = null, Func<Task>? action = null, int duration = 7000, string? deduplicationKey = null) =>
        Show(NeoToastIntent.Warning, title, body, actionText, action, duration, deduplicationKey: deduplicationKey);

    public void ShowError(string title, string? body = null, string? actionText = null, Func<Task>? action = null, int duration = 7000, string? deduplicationKey = null) =>
        Show(NeoToastIntent.Error, title, body, actionText, action, duration, deduplicationKey: deduplicationKey);

    public void ShowInfo(string title, string? body = null, string? actionText = null, Func<Task>? action = null, int duration = 7000, string? deduplicationKey = null) =>
        Show(NeoToastIntent.Info, title, body, actionText, action, duration, deduplicationKey: deduplicationKey);

    /// <summary>
    /// Progress toasts bypass Show so they can set isProgress to true, a duration of 0 and no
    /// action or deduplication key.
    /// </summary>
    public void ShowProgress(string title, int percent = 0, string? body = null) =>
        ShowRequested?.Invoke(new NeoToastMessage(NeoToastIntent.Progress, title, body, null, null, 0, true, percent, null));

    public void Dismiss(string id) => DismissRequested?.Invoke(id);

    public void ClearAll() => ClearRequested?.Invoke();
}
