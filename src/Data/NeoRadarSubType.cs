using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Radar chart rendering variants; the inline notes describe the line, fill and grid style of each.
/// </summary>
public enum NeoRadarSubType
{
    Simple,    // Solo líneas
    Filled,    // Líneas con relleno
    Polar,     // Estilo polar con grid circular
    Ring,      // Anillos concéntricos
    PolarCoords, // Estilo polar con líneas radiales
    Raw,       // Relleno sobre grid circular
    Circular   // Solo líneas sobre grid circular
}
