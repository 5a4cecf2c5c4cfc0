/*
 * Shows a console URL in an iframe, or a status message when the URL is blank, and exposes methods
 * that reach the frame or the browser through a JavaScript module. Each public method imports the
 * module on first use and caches it in _module, and DisposeAsync releases it. The iframe's
 * ElementReference is captured during rendering, so the frame methods only reach a frame after it
 * has rendered. JSException failures come back as false or as failure results with a Spanish
 * message instead of being thrown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoNoVncConsoleFrame : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    private ElementReference _frame;
    private IJSObjectReference? _module;

    [Parameter] public string? ConsoleUrl { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public bool AllowFullscreen { get; set; } = true;
    [Parameter] public bool AllowClipboard { get; set; } = true;
    [Parameter] public string EmptyMessage { get; set; } = "Preparando la consola…";
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The assembly version in the query string gives each build a different module URL, so
    /// browsers do not keep an older cached copy.
    /// </summary>
    private static readonly string ModuleUrl = $"./_content/SolleVo.UiKit.Blazor/js/neo-novnc-console.js?v={typeof(NeoNoVncConsoleFrame).Assembly.GetName().Version}";

    private string CssClass => $"neo-novnc-console-frame {Class}";

    /// <summary>
    /// Fullscreen is always allowed; clipboard read and write are granted to the frame only when
    /// AllowClipboard is true.
    /// </summary>
    private string AllowPolicy => AllowClipboard
        ? "fullscreen; clipboard-read; clipboard-write"
        : "fullscreen";

    public async Task<bool> ToggleFullscreenAsync()
    {
        try
        {
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModuleUrl);
            return await _module.InvokeAsync<bool>("toggleFullscreen", _frame);
        }
        catch (JSException)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends a command to noVNC controller. Returns false if the frame could not receive it.
    /// </summary>
    public async Task<bool> SendCommandAsync(string command, object? payload = null)
    {
        if (!Uri.TryCreate(ConsoleUrl, UriKind.Absolute, out var consoleUri))
            return false;

        try
        {
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModuleUrl);
            return await _module.InvokeAsync<bool>(
                "postMessageToFrame",
                _frame,
                command,
                payload,
                consoleUri.GetLeftPart(UriPartial.Authority));
        }
        catch (JSException)
        {
            return false;
        }
    }

    public async Task<NeoNoVncConsoleCommandResult> SendCommandAndWaitAsync(string command, object? payload = null)
    {
        // Uses the same absolute-URL check as SendCommandAsync but returns a failure result with a
        // reason instead of a bare false.
        if (!Uri.TryCreate(ConsoleUrl, UriKind.Absolute, out var consoleUri))
            return new NeoNoVncConsoleCommandResult(false, false, "La URL de consola no es válida.");

        try
        {
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModuleUrl);
            return await _module.InvokeAsync<NeoNoVncConsoleCommandResult>(
                "sendCommandAndWait",
                _frame,
                command,
                payload,
                consoleUri.GetLeftPart(UriPartial.Authority));
        }
        catch (JSException)
        {
            return new NeoNoVncConsoleCommandResult(false, false, "No se pudo comunicar con el iframe de consola.");
        }
    }

    public async Task<NeoNoVncConsoleClipboardResult> ReadClipboardTextAsync()
    {
        try
        {
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModuleUrl);
            // No frame reference is passed, so this call does not depend on the iframe being
            // rendered.
            return await _module.InvokeAsync<NeoNoVncConsoleClipboardResult>("readClipboardText");
        }
        catch (JSException)
        {
            return new NeoNoVncConsoleClipboardResult(false, null, "El navegador no permitió leer el portapapeles.");
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        if (!string.IsNullOrWhiteSpace(ConsoleUrl))
        {
        builder.OpenElement(0, "iframe");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "src", ConsoleUrl);
        builder.AddAttribute(3, "title", Title ?? "Consola noVNC");
        // Blazor omits boolean attributes whose value is false, so the attribute disappears when
        // AllowFullscreen is false.
        builder.AddAttribute(4, "allowfullscreen", AllowFullscreen);
        builder.AddAttribute(5, "allow", AllowPolicy);
        // Extra attributes are added after the built-in ones, so a matching key here overrides
        // them.
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        // Refreshed on every render of the iframe; it is the handle the JavaScript calls use to
        // find the frame.
        builder.AddElementReferenceCapture(7, element => { _frame = element; });
        builder.CloseElement();
        }
        else
        {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", CssClass);
        builder.AddAttribute(10, "role", "status");
        builder.AddContent(11, EmptyMessage);
        builder.CloseElement();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing is released if no method ever imported the module.
        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // The circuit is already gone.
            }
        }
    }
}
