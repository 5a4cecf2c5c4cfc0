/*
 * Map viewport modes, region detail levels and load states; each defaults to its first member.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public enum NeoMapViewportMode
{
    World,
    CountryRegions
}

public enum NeoMapRegionLevel
{
    Country,
    Admin1,
    Admin2
}

public enum NeoMapLoadState
{
    Idle,
    Loading,
    Loaded,
    Empty,
    Error
}
