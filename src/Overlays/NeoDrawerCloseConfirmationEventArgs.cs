/*
 * Holds a drawer stack item, an optional message and a Cancel flag that starts as true.
 */
using System;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed class NeoDrawerCloseConfirmationEventArgs : EventArgs
{
    public NeoDrawerStackItem Item { get; init; } = new();
    public string? Message { get; init; }
    public bool Cancel { get; set; } = true;
}
