/*
 * Estimates a group's width at a control size by scaling its classic minimum width by a fixed
 * per-size factor.
 */
using Microsoft.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Ribbon;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public partial class NeoRibbon
{
    internal static double GetGroupWidth(NeoRibbonGroup group, NeoRibbonControlSize size)
    {
        // Every other size, such as Popup, uses 0.32.
        var factor = size switch
        {
            NeoRibbonControlSize.Large => 1d,
            NeoRibbonControlSize.Medium => 0.75d,
            NeoRibbonControlSize.Small => 0.5d,
            _ => 0.32d
        };

        return group.MinClassicWidth * factor;
    }
}
