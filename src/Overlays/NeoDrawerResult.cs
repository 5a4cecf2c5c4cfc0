/*
 * Holds a drawer's id, whether it was canceled, and any returned value.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed class NeoDrawerResult
{
    public string? DrawerId { get; set; }
    public bool IsCanceled { get; set; }
    public object? Value { get; set; }
}
