/*
 * Maps numeric values to colors. Each stop pairs a value with a CSS color, which defaults to the
 * theme's primary text variable.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoMapColorStop
{
    public double Value { get; set; }

    public string Color { get; set; } = "var(--neo-text-primary)";
}

public class NeoMapColorScale
{
    public double MinValue { get; set; }

    public double MaxValue { get; set; }

    public List<NeoMapColorStop> Stops { get; set; } = [];
}
