namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>Region coloured by <see cref="NeoHeatMap"/>.</summary>
public class NeoHeatMapRegion
{
    public string Name { get; set; } = "";
    /// <summary>Short code shown under the value (ej. "LIM").</summary>
    public string Code { get; set; } = "";
    public double Value { get; set; }
    /// <summary>Null shows "Name: value" as the tile title.</summary>
    public string? Tooltip { get; set; }
}
