using System.Globalization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Estado aplicado de un filtro del <c>NeoGrid</c>: operador y valores como texto invariante.
/// Es inmutable; el editor emite una copia nueva en cada cambio.
/// </summary>
public sealed record NeoGridFilterDescriptor
{
    /// <summary>Clave del filtro; coincide con <see cref="NeoGridFilterDefinition{TGridItem}.Key"/>.</summary>
    public string Key { get; init; } = string.Empty;

    public NeoGridFilterOperator Operator { get; init; }

    /// <summary>Valor principal (o limite inferior en Between), en texto invariante.</summary>
    public string? Value { get; init; }

    /// <summary>Limite superior de Between, en texto invariante.</summary>
    public string? SecondValue { get; init; }

    /// <summary>Opciones marcadas de un filtro Select; se combinan en OR.</summary>
    public IReadOnlyList<string> SelectedValues { get; init; } = [];

    /// <summary>
    /// IsEmpty and IsNotEmpty need no value; Between counts with either bound; Select counts with
    /// any selected option.
    /// </summary>
    public bool HasValue =>
        Operator is NeoGridFilterOperator.IsEmpty or NeoGridFilterOperator.IsNotEmpty
        || SelectedValues is { Count: > 0 }
        || !string.IsNullOrWhiteSpace(Value)
        || (Operator == NeoGridFilterOperator.Between && !string.IsNullOrWhiteSpace(SecondValue));

    public decimal? AsDecimal() => AsDecimal(Value);

    public decimal? AsDecimal(string? text)
        => decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;

    public DateTime? AsDateTime() => AsDateTime(Value);

    public DateTime? AsDateTime(string? text)
        => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : null;

    public bool? AsBoolean() => bool.TryParse(Value, out var value) ? value : null;
}
