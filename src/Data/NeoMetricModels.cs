namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>One bar of <see cref="NeoMetricChart"/>.</summary>
public class NeoMetricPoint
{
    public string Label { get; set; } = "";
    public double Value { get; set; }
    /// <summary>Null shows "Label: value" as the bar title.</summary>
    public string? Tooltip { get; set; }
}
