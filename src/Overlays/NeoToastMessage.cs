using System;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// One toast raised through <see cref="NeoToastService"/>. Duration is in milliseconds. Each
/// message gets its own Id, which <see cref="NeoToastService.Dismiss"/> and the container use.
/// </summary>
public sealed record NeoToastMessage(
    NeoToastIntent Intent,
    string Title,
    string? Body,
    string? ActionText,
    Func<Task>? Action,
    int Duration,
    bool IsProgress,
    int ProgressPercent,
    string? DeduplicationKey)
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
}
