using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Prompt is first, so an unset permission state reads as not yet asked.
/// </summary>
public enum MediaPermissionState
{
    Prompt,
    Granted,
    Denied,

    /// <summary>Same as <see cref="Prompt"/>: not yet asked.</summary>
    Unknown = Prompt
}
