/*
 * Shows the toasts requested through an injected NeoToastService, keeping them oldest first and
 * rendering them newest first. The service's show, dismiss and clear events change the list under
 * a lock and then queue a render through InvokeAsync, so a handler raised off the renderer's
 * context still renders there. Each NeoToast reports its own close through DismissToast.
 * Subscriptions made in OnInitialized are removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoToastContainer : ComponentBase, IDisposable
{
    [Inject]
    private NeoToastService ToastService { get; set; } = null!;

    [Parameter]
    public string Position { get; set; } = "TopRight";

    /// <summary>
    /// Each show drops at most one toast, the oldest: with 4 shown, a fifth removes the first. At 0
    /// or below the new toast itself is dropped.
    /// </summary>
    [Parameter]
    public int MaxToasts { get; set; } = 4;

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    private readonly List<NeoToastMessage> _toasts = new();
    private readonly object _lock = new();

    /// <summary>
    /// Only BottomRight, in any letter case, moves the stack; any other value, null included, gives
    /// top-right.
    /// </summary>
    private string _positionClass => string.Equals(Position, "BottomRight", StringComparison.OrdinalIgnoreCase)
        ? "toaster-bottom-right"
        : "toaster-top-right";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-toaster " + _positionClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);

        foreach (var toast in _toasts.AsEnumerable().Reverse())
        {
            builder.OpenComponent<NeoToast>(3);
            // Keying by Id keeps each NeoToast instance and its timer with its message when others
            // are removed.
            builder.SetKey(toast.Id);
            builder.AddComponentParameter(4, "Toast", toast);
            builder.AddComponentParameter(5, "OnDismiss", EventCallback.Factory.Create<string>(this, DismissToast));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        ToastService.ShowRequested += OnShowRequested;
        ToastService.DismissRequested += DismissToast;
        ToastService.ClearRequested += OnClearRequested;
    }

    private void OnShowRequested(NeoToastMessage message)
    {
        lock (_lock)
        {
            // A message whose non-blank DeduplicationKey matches one already shown replaces it in
            // place, e.g. a progress toast by its success or error.
            var existingIndex = string.IsNullOrWhiteSpace(message.DeduplicationKey) ? -1 :
                _toasts.FindIndex(existing => existing.DeduplicationKey == message.DeduplicationKey);
            if (existingIndex >= 0)
                _toasts[existingIndex] = message;
            else
                _toasts.Add(message);

            // A replacement keeps its slot and never pushes the count over the limit.
            if (_toasts.Count > MaxToasts)
                _toasts.RemoveAt(0);
        }

        InvokeAsync(StateHasChanged);
    }

    private void OnClearRequested()
    {
        lock (_lock)
        {
            _toasts.Clear();
        }
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes every entry with that Id; an unknown Id changes nothing but still queues a render.
    /// </summary>
    private void DismissToast(string id)
    {
        lock (_lock)
        {
            _toasts.RemoveAll(t => t.Id == id);
        }
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        ToastService.ShowRequested -= OnShowRequested;
        ToastService.DismissRequested -= DismissToast;
        ToastService.ClearRequested -= OnClearRequested;
    }
}
