/*
 * A weighted map point whose weight defaults to 1.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoMapHeatPoint
{
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double Weight { get; set; } = 1;
}
