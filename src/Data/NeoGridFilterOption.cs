/*
 * Holds one choice for a Select filter: matching compares Value, and DisplayLabel shows Label, or
 * Value when Label is blank.
 */
namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Opcion seleccionable en un filtro <see cref="NeoGridFilterType.Select"/>.
/// </summary>
public sealed class NeoGridFilterOption
{
    public string Value { get; set; } = string.Empty;

    public string? Label { get; set; }

    public string DisplayLabel => string.IsNullOrWhiteSpace(Label) ? Value : Label;

    public static NeoGridFilterOption From(string value, string? label = null)
        => new() { Value = value, Label = label };
}
