/*
 * Holds a gallery item's display data; selection is mutable, and derived items may override
 * IsEnabled, which is always true here.
 */
namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public class NeoRibbonGalleryItem(
    string label,
    string? iconName = null,
    string? categoryId = null,
    bool isSelected = false)
{
    public string Label { get; } = label;
    public string? IconName { get; } = iconName;
    public string? CategoryId { get; } = categoryId;
    public string? Description { get; init; }
    public bool IsSelected { get; set; } = isSelected;
    public virtual bool IsEnabled => true;
}
