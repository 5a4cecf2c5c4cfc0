namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Physical map provider loaded by <see cref="NeoLocationPicker"/>.
/// </summary>
public enum NeoLocationProvider
{
    /// <summary>
    /// OpenStreetMap rendered with MapLibre GL. Public OSM tiles are for evaluation only.
    /// </summary>
    OpenStreetMap,

    /// <summary>
    /// Google Maps rendered as an inline-embed <c>iframe</c> (no API key required). Production
    /// deployments should provide their own <c>MapBaseUrl</c>.
    /// </summary>
    GoogleMaps
}
