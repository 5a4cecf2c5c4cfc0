/*
 * Plain data holders for funnel stages with optional colors and for gauge zones spanning a from-to
 * range.
 */
using System.ComponentModel.DataAnnotations;

namespace SolleVo.UiKit.Blazor.Components.Data;

public class NeoFunnelStage
{
    public string Label { get; set; } = "";
    public double Value { get; set; }
    public string? Color { get; set; }
}

public class NeoGaugeZone
{
    public double From { get; set; }
    public double To { get; set; }
    public string Color { get; set; } = "#4CAF50";
    public string? Label { get; set; }
}
