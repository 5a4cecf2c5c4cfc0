/*
 * A map pin at a latitude/longitude with optional title, subtitle, size and colors. Id starts
 * empty and Data carries any caller object.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoMapMarker
{
    public string Id { get; set; } = string.Empty;

    public string Title { get; set; }

    public string Subtitle { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double? Size { get; set; }

    public string Fill { get; set; }

    public string Stroke { get; set; }

    public object Data { get; set; }
}
