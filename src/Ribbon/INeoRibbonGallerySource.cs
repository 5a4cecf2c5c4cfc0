namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Provides typed access to the gallery source rendered by <see cref="NeoRibbonGallery"/>.
/// </summary>
public interface INeoRibbonGallerySource<out TItem>
{
    /// <summary>
    /// Out variance lets a source of a derived item type be used as a source of a base type.
    /// </summary>
    IReadOnlyList<TItem> Items { get; }
    IReadOnlyList<NeoRibbonGalleryCategory> Categories { get; }
}
