/*
 * Holds the data for one drawer in a stack: its id and optional parent id, header text and icon,
 * content and footer fragments, a width with defaults of 440, 320 minimum and 720 maximum, and its
 * close rules. IsActive can be set only inside this assembly.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed class NeoDrawerStackItem
{
    public string DrawerId { get; set; } = string.Empty;
    public string? ParentDrawerId { get; set; }
    public string? Title { get; set; }
    public string? Subtitle { get; set; }
    public string? Icon { get; set; }
    public RenderFragment? Content { get; set; }
    public RenderFragment? FooterContent { get; set; }
    public double Width { get; set; } = 440;
    public double MinWidth { get; set; } = 320;
    public double MaxWidth { get; set; } = 720;
    public string? Size { get; set; }
    public bool CanClose { get; set; } = true;
    public bool HasUnsavedChanges { get; set; }
    public string? CloseConfirmationMessage { get; set; }
    public bool IsActive { get; internal set; }
    public object? Result { get; set; }
    public object? ContextData { get; set; }
    public string? RestoreFocusTarget { get; set; }
}
