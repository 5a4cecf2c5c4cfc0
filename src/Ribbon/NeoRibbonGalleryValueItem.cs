/*
 * Adds a typed value to a gallery item.
 */
namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public sealed class NeoRibbonGalleryValueItem<TValue>(
    TValue value,
    string label,
    string? iconName = null,
    string? categoryId = null,
    bool isSelected = false)
    : NeoRibbonGalleryItem(label, iconName, categoryId, isSelected)
{
    public TValue Value { get; } = value;
}
