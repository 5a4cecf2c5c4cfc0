namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>Point of <see cref="NeoScatterPlot"/>.</summary>
public class NeoScatterPoint
{
    public double X { get; set; }
    public double Y { get; set; }
    public string Label { get; set; } = "";
    /// <summary>Points of one category share a palette colour and a legend entry.</summary>
    public string? Category { get; set; }
    /// <summary>Bubble size; null draws the fixed default radius.</summary>
    public double? Size { get; set; }
    /// <summary>Explicit colour; wins over the category colour.</summary>
    public string? Color { get; set; }
}
