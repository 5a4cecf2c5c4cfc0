using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Contract for ribbon controls that can render at different sizes.
/// </summary>
public interface IRibbonSizeable
{
    /// <summary>
    /// RenderForSize may be called with a size other than CurrentSize to render an alternative
    /// layout.
    /// </summary>
    NeoRibbonControlSize CurrentSize { get; }
    RenderFragment RenderForSize(NeoRibbonControlSize size);
}
