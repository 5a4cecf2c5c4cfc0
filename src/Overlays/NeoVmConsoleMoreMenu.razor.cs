/*
 * Blazor dropdown of extra virtual-machine console actions: parameters pick which entries appear,
 * a private flag tracks whether the menu is open, and choosing an entry closes the menu before
 * passing the chosen action to the parent through ActionRequested.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public partial class NeoVmConsoleMoreMenu : ComponentBase
{
    private bool _isOpen;

    [Parameter]
    public bool ShowCtrlAltDel { get; set; } = true;

    [Parameter]
    public bool ShowPasteText { get; set; } = true;

    [Parameter]
    public bool ShowVirtualKeyboard { get; set; } = true;

    /// <summary>
    /// Unlike the first three entries, upload and screenshot are hidden unless the parent enables
    /// them.
    /// </summary>
    [Parameter]
    public bool ShowUpload { get; set; }

    [Parameter]
    public bool ShowScreenshot { get; set; }

    [Parameter]
    public EventCallback<NeoVmConsoleAuxiliaryAction> ActionRequested { get; set; }

    [Parameter]
    public string? Class { get; set; }

    private Task ToggleAsync()
    {
        _isOpen = !_isOpen;
        return Task.CompletedTask;
    }

    private async Task RequestAsync(NeoVmConsoleAuxiliaryAction action)
    {
        // Closed before the callback is awaited, so the menu ends up closed even if the handler
        // throws.
        _isOpen = false;
        await ActionRequested.InvokeAsync(action);
    }

    public enum NeoVmConsoleAuxiliaryAction
    {
        CtrlAltDel,
        PasteText,
        VirtualKeyboard,
        UploadFile,
        Screenshot
    }
}
