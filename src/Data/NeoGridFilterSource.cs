namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Indicates whether a filter descriptor originates from the external filter bar or a column editor.
/// </summary>
public enum NeoGridFilterSource
{
    FilterBar,
    Column
}
