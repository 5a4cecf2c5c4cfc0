using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// QR error correction level: L = Low (~7%), M = Medium (~15%),
/// Q = Quartile (~25%), H = High (~30%).
/// </summary>
public enum NeoQrErrorCorrectionLevel
{
    /// <summary>
    /// L is the default, the lowest correction level.
    /// </summary>
    L,
    M,
    Q,
    H
}
