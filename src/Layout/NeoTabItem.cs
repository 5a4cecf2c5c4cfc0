/*
 * Describes one tab; Id is never null, because assigning null stores a freshly generated
 * 32-character hex GUID instead.
 */
namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoTabItem
{
    private string _id = Guid.NewGuid().ToString("N");

    public string Id
    {
        get => _id;
        set => _id = value ?? Guid.NewGuid().ToString("N");
    }

    public string Label { get; set; } = string.Empty;
    public string? Subtitle { get; set; }
    public string? BadgeText { get; set; }
    public bool Disabled { get; set; }
}
