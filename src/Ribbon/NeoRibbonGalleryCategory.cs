namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// A heading that groups gallery items; items name it through their CategoryId.
/// </summary>
public sealed record NeoRibbonGalleryCategory(string Id, string Label);
