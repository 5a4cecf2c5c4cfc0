namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// The sizes one group takes as the ribbon narrows, widest first; see <see cref="NeoRibbonScalingPolicy"/>.
/// </summary>
public sealed class NeoRibbonGroupScalingRule
{
    public NeoRibbonGroupScalingRule(string groupId, params NeoRibbonControlSize[] idealSizes)
    {
        GroupId = string.IsNullOrWhiteSpace(groupId)
            ? throw new ArgumentException("A scaling rule requires a group id.", nameof(groupId))
            : groupId;
        IdealSizes = idealSizes is { Length: > 0 }
            ? idealSizes
            : throw new ArgumentException("A scaling rule requires at least one size.", nameof(idealSizes));
    }

    public string GroupId { get; }
    public IReadOnlyList<NeoRibbonControlSize> IdealSizes { get; }
}
