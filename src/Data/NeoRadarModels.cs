namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>Axis of <see cref="NeoRadarChart"/>; values are scaled from MinValue (centre) to MaxValue (rim).</summary>
public class NeoRadarAxis
{
    public string Label { get; set; } = "";
    public double MinValue { get; set; }
    public double MaxValue { get; set; } = 100;
    /// <summary>Puts MinValue on the rim, for axes where less is better.</summary>
    public bool Inverted { get; set; }
}

/// <summary>Series of <see cref="NeoRadarChart"/>, one value per axis in axis order.</summary>
public class NeoRadarSeries
{
    public string Name { get; set; } = "";
    public List<double> Values { get; set; } = new();
    public string Color { get; set; } = "#0078D4";
    /// <summary>Fills this series even in subtypes that draw lines only.</summary>
    public bool Fill { get; set; }
}

/// <summary>Coloured ring of <see cref="NeoRadarSubType.Ring"/>; Value is a percentage of the radius.</summary>
public class NeoRadarRingLevel
{
    public double Value { get; set; }
    public string Color { get; set; } = "#4CAF50";
}
