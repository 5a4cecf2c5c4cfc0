/*
 * A line drawn on a map between two latitude/longitude points. Id starts empty rather than null,
 * thickness defaults to 1, and Data carries any caller object.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoMapConnectionLine
{
    public string Id { get; set; } = string.Empty;

    public double FromLatitude { get; set; }

    public double FromLongitude { get; set; }

    public double ToLatitude { get; set; }

    public double ToLongitude { get; set; }

    public string Stroke { get; set; }

    public double StrokeThickness { get; set; } = 1;

    public object Data { get; set; }
}
