using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Carries the contextual popup currently being materialized.
/// </summary>
internal sealed class NeoRibbonContextPopupContext { }

/// <summary>
/// Carries the responsive presentation of a registered ribbon control.
/// </summary>
internal sealed class NeoRibbonControlPresentationContext(NeoRibbonControlSize size)
{
    /// <summary>
    /// The size the control should render at for the current responsive layout.
    /// </summary>
    internal NeoRibbonControlSize Size { get; } = size;
}

/// <summary>
/// Carries a group size definition for a custom layout.
/// </summary>
internal sealed class NeoRibbonCustomLayoutContext(NeoRibbonGroupSizeDefinition definition)
{
    /// <summary>
    /// The group size definition the custom layout renders for.
    /// </summary>
    internal NeoRibbonGroupSizeDefinition Definition { get; } = definition;
}
