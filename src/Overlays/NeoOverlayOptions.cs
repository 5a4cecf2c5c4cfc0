using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Dialog opened through <see cref="NeoDialogService.ShowDialog"/>; NeoOverlayHost hands each
/// member to the NeoDialog parameter of the same name.
/// </summary>
public sealed class NeoOverlayOptions
{
    public string? Title { get; set; }
    public string? Description { get; set; }
    public bool CloseOnEscape { get; set; } = true;
    public bool CloseOnClickOutside { get; set; } = true;
    public RenderFragment? Content { get; set; }
}

/// <summary>
/// Drawer opened through <see cref="NeoDialogService.ShowDrawer"/>; Width is in pixels.
/// </summary>
public sealed class NeoDrawerOptions
{
    public string? Title { get; set; }
    public double Width { get; set; } = 440;
    public string Placement { get; set; } = "Right";
    public bool CloseOnEscape { get; set; } = true;
    public bool CloseOnClickOutside { get; set; } = true;
    public RenderFragment? Content { get; set; }
}

/// <summary>
/// Confirmation asked through <see cref="NeoDialogService.ConfirmAsync"/>. ConfirmAction, when
/// set, runs on confirm and its result becomes the answer.
/// </summary>
public sealed class NeoConfirmOptions
{
    public string? Title { get; set; }
    public string? Message { get; set; }
    public string Intent { get; set; } = "Neutral";
    public string? ConfirmText { get; set; } = "Confirmar";
    public string? CancelText { get; set; } = "Cancelar";
    public bool CloseOnEscape { get; set; } = true;
    public bool CloseOnClickOutside { get; set; } = true;
    public Func<CancellationToken, Task<bool>>? ConfirmAction { get; set; }
}
