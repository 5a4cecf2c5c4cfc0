using System.Text.Json;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Persists <see cref="NeoRibbonState"/> in the browser's localStorage.
/// Register this implementation explicitly in Blazor WASM/Hybrid applications.
/// Do not use it for server-rendered pages that require state on the first render.
/// </summary>
public sealed class LocalStorageNeoRibbonStateStore : INeoRibbonStateStore
{
    /// <summary>
    /// Web defaults use camelCase names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly IJSRuntime _js;
    private readonly string _key;

    public LocalStorageNeoRibbonStateStore(IJSRuntime js, string key = "sollevo.ribbon.state")
    {
        _js = js;
        _key = key;
    }

    public async ValueTask<NeoRibbonState?> LoadAsync(CancellationToken cancellationToken = default)
    {
        // Runs through JS interop, so it fails during prerendering where no browser is connected.
        var json = await _js.InvokeAsync<string?>("localStorage.getItem", cancellationToken, _key);
        if (string.IsNullOrWhiteSpace(json)) return null;

        try
        {
            // Corrupt JSON yields null instead of an exception, so a bad stored value resets the
            // layout.
            return JsonSerializer.Deserialize<NeoRibbonState>(json, JsonOptions)?.Normalize();
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public ValueTask SaveAsync(NeoRibbonState state, CancellationToken cancellationToken = default)
    {
        // Every save is stamped with schema version 1, whatever version the caller's state
        // carried.
        var versioned = state with { SchemaVersion = 1 };
        var json = JsonSerializer.Serialize(versioned, JsonOptions);
        return _js.InvokeVoidAsync("localStorage.setItem", cancellationToken, _key, json);
    }
}
