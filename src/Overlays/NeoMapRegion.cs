/*
 * A map region identified by Code, which starts empty, optionally linked to a parent region
 * through ParentCode.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoMapRegion
{
    public string Code { get; set; } = string.Empty;

    public string Name { get; set; }

    public string ParentCode { get; set; }

    public double[] Bounds { get; set; }

    public double[] Centroid { get; set; }
}
