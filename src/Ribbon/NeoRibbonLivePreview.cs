/*
 * Tracks whether a hover preview is active, raising OnPreview on each preview and OnCancelPreview
 * only when cancelling an active preview.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Coordinates transient gallery hover without mutating the activated value before Rollout.
/// </summary>
public sealed class NeoRibbonLivePreview<TItem>
{
    public EventCallback<TItem> OnPreview { get; set; }
    public EventCallback OnCancelPreview { get; set; }
    public bool IsPreviewing { get; private set; }

    public async Task PreviewAsync(TItem item)
    {
        IsPreviewing = true;
        await OnPreview.InvokeAsync(item);
    }

    public async Task CancelAsync()
    {
        // Prevents a cancel callback when no preview is running.
        if (!IsPreviewing) return;
        IsPreviewing = false;
        await OnCancelPreview.InvokeAsync();
    }

    /// <summary>
    /// Ends the preview without invoking either callback.
    /// </summary>
    public void Confirm() => IsPreviewing = false;
}
