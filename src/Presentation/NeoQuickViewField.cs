
namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Key-value entry to render within a NeoQuickView's info grid.
/// </summary>
/// <param name="Label">Field label.</param>
/// <param name="Value">Field value.</param>
/// <param name="Icon">Optional Neo icon name (kebab) for the field.</param>
/// <param name="Badge">Optional badge color for the value.</param>
/// <param name="Span">CSS grid column span: 1 (default, single column) or 2 (full-width row).</param>
public sealed record NeoQuickViewField(
    string Label,
    string Value,
    string? Icon = null,
    NeoBadgeColor? Badge = null,
    int Span = 1);
