/*
 * Picks the ordered list of control sizes for a ribbon group. When no rule covers the group, it
 * falls back to a fixed largest-to-smallest sequence.
 */
namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public sealed class NeoRibbonScalingPolicy
{
    public NeoRibbonScalingPolicy(params NeoRibbonGroupScalingRule[] rules)
    {
        Rules = rules;
    }

    public IReadOnlyList<NeoRibbonGroupScalingRule> Rules { get; }

    public IReadOnlyList<NeoRibbonControlSize> GetSizes(string groupId)
    {
        // The group id match is case-sensitive and ordinal. If several rules share a group id, the
        // first one wins, and a rule with null IdealSizes also falls back to the default sequence.
        var rule = Rules.FirstOrDefault(candidate =>
            string.Equals(candidate.GroupId, groupId, StringComparison.Ordinal));
        return rule?.IdealSizes ??
        [
            NeoRibbonControlSize.Large,
            NeoRibbonControlSize.Medium,
            NeoRibbonControlSize.Small,
            NeoRibbonControlSize.Popup
        ];
    }
}
