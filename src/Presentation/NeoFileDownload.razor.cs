/*
 * Starts a file download through a JavaScript module and tracks progress and outcome to choose the
 * button's label, icon, variant and CSS classes. StartDownloadAsync lazily imports the module and
 * creates a .NET object reference, then passes the URL, file name and that reference to the
 * script's start function. OnProgress and OnComplete are JS-invokable and update _state and
 * _progress, then re-render. The module and reference are created once and reused across retries,
 * and DisposeAsync releases both.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public partial class NeoFileDownload : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Idle before the first click; Downloading blocks further starts; Success and Error come from
    /// OnComplete or a failed start.
    /// </summary>
    private enum DownloadState
    {
        Idle,
        Downloading,
        Success,
        Error
    }

    private DownloadState _state = DownloadState.Idle;
    /// <summary>
    /// Null means no progress has been reported yet; it is cleared at each start.
    /// </summary>
    private int? _progress;
    private string? _errorMessage;
    private IJSObjectReference? _module;
    private DotNetObjectReference<NeoFileDownload>? _dotNetRef;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public string FileUrl { get; set; } = "";

    [Parameter]
    [EditorRequired]
    public string FileName { get; set; } = "";

    [Parameter]
    public string Label { get; set; } = "Descargar";

    [Parameter]
    public NeoFileDownloadFormat Format { get; set; }

    [Parameter]
    public bool ShowHash { get; set; }

    [Parameter]
    public string? Hash { get; set; }

    [Parameter]
    public EventCallback OnDownloadComplete { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private async Task StartDownloadAsync()
    {
        // Clicks are ignored while a download runs or when FileUrl is blank; from Success or Error
        // a click starts a new download, which is how retry works.
        if (_state == DownloadState.Downloading || string.IsNullOrWhiteSpace(FileUrl))
            return;

        _state = DownloadState.Downloading;
        _progress = null;
        _errorMessage = null;

        try
        {
            // ??= imports the module and creates the reference only on the first attempt; later
            // attempts reuse them.
            _module ??= await ImportModuleAsync();
            _dotNetRef ??= DotNetObjectReference.Create(this);
            // _state stays Downloading after this call; only OnComplete or an exception moves it
            // on.
            await _module.InvokeVoidAsync("NeoFileDownload.start", FileUrl, FileName, _dotNetRef);
        }
        catch (Exception ex)
        {
            // Any import or start failure, including both module paths failing, becomes the Error
            // state showing the exception's message.
            _state = DownloadState.Error;
            _errorMessage = ex.Message;
            StateHasChanged();
        }
    }

    [JSInvokable]
    public async Task OnProgress(int percent)
    {
        // Out-of-range reports are clamped, e.g. 120 becomes 100 and -5 becomes 0.
        _progress = Math.Clamp(percent, 0, 100);
        StateHasChanged();
        // Nothing is awaited; this only satisfies the async signature.
        await Task.CompletedTask;
    }

    [JSInvokable]
    public async Task OnComplete(bool success, string? errorMessage)
    {
        if (success)
        {
            // The state is set and rendered before the parent's callback runs, so the button shows
            // its finished look even if the callback is slow.
            _state = DownloadState.Success;
            StateHasChanged();
            await OnDownloadComplete.InvokeAsync();
        }
        else
        {
            _state = DownloadState.Error;
            // A null message falls back to a fixed generic text.
            _errorMessage = errorMessage ?? "No se pudo completar la descarga.";
            StateHasChanged();
        }
    }

    /// <summary>
    /// Tries the app-relative path first; on JSException it loads the copy under the library's
    /// _content static-asset path, and a second failure propagates to StartDownloadAsync's catch.
    /// </summary>
    private async Task<IJSObjectReference> ImportModuleAsync()
    {
        try
        {
            return await JS.InvokeAsync<IJSObjectReference>(
                "import", "./js/neo-file-download.js");
        }
        catch (JSException)
        {
            return await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/SolleVo.UiKit.Blazor/js/neo-file-download.js");
        }
    }

    /// <summary>
    /// Unlisted formats fall back to a generic download icon, and GetFormatLabel to a generic file
    /// label.
    /// </summary>
    private string GetFormatIcon() => Format switch
    {
        NeoFileDownloadFormat.Pdf => "document",
        NeoFileDownloadFormat.Excel => "grid",
        NeoFileDownloadFormat.Csv => "text-description",
        _ => "download"
    };

    private string GetFormatLabel() => Format switch
    {
        NeoFileDownloadFormat.Pdf => "PDF",
        NeoFileDownloadFormat.Excel => "Excel",
        NeoFileDownloadFormat.Csv => "CSV",
        _ => "Archivo"
    };

    /// <summary>
    /// Error shows a sync icon because clicking again retries; Idle and Downloading both use the
    /// download icon.
    /// </summary>
    private string GetActionIcon() => _state switch
    {
        DownloadState.Success => "checkmark",
        DownloadState.Error => "arrow-sync",
        _ => "download"
    };

    /// <summary>
    /// Only Idle shows the caller's Label; the other states use fixed texts.
    /// </summary>
    private string GetButtonLabel() => _state switch
    {
        DownloadState.Downloading => "Descargando",
        DownloadState.Success => "Descargado",
        DownloadState.Error => "Reintentar",
        _ => Label
    };

    private string GetButtonVariant() => _state switch
    {
        DownloadState.Success => "Success",
        DownloadState.Error => "Danger",
        _ => "Accent"
    };

    /// <summary>
    /// E.g. Downloading, Pdf and Class "wide" give "neo-file-download state-downloading format-pdf
    /// wide".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-file-download",
            $"state-{_state.ToString().ToLowerInvariant()}",
            $"format-{Format.ToString().ToLowerInvariant()}"
        };

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    public async ValueTask DisposeAsync()
    {
        // _module is null if no download was ever started; JSDisconnectedException is ignored so
        // disposal does not throw once the JS connection is gone.
        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }

        // Null when no download was started; otherwise it is released after the module.
        _dotNetRef?.Dispose();
    }
}
