/*
 * Holds plain data for one list entry; Value starts as a fresh 32-character hex GUID unless the
 * caller assigns one.
 */
namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoListItem
{
    public string Value { get; set; } = Guid.NewGuid().ToString("N");
    public string Text { get; set; } = default!;
    public string? SecondaryText { get; set; }
    public string? Description { get; set; }
    public string? Icon { get; set; }
    public string? Badge { get; set; }
    public bool Disabled { get; set; }
    public string? Class { get; set; }
    public object? Tag { get; set; }
}
