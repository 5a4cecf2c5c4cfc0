namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Provides information about a contextual tab group availability change.
/// </summary>
public sealed class NeoRibbonContextAvailabilityChangedEventArgs(
    string tabGroupId,
    NeoRibbonContextAvailability availability) : EventArgs
{
    /// <summary>
    /// The group whose availability changed, with the value it changed to.
    /// </summary>
    public string TabGroupId { get; } = tabGroupId;
    public NeoRibbonContextAvailability Availability { get; } = availability;
}
