/*
 * Turns filter definitions, user descriptors and quick-search text into one row predicate, and
 * also supplies operator lists, labels and chip text for the UI. BuildPredicate pairs each valued
 * descriptor with the definition that has the same Key, then captures those pairs and the trimmed
 * search text in a closure. For each row, the closure ANDs the pairs through Matches, which
 * handles the empty checks first and then dispatches on the definition Type to a typed matcher.
 * Search is then an OR over the searchable selectors, or over public properties read by reflection
 * when no definition qualifies. The reflected property lists are cached per runtime type.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Motor generico de evaluacion de filtros del <c>NeoGrid</c>. Transforma un conjunto de
/// <see cref="NeoGridFilterDefinition{TGridItem}"/> + <see cref="NeoGridFilterDescriptor"/> +
/// texto de busqueda en un unico predicado <c>Func&lt;TGridItem, bool&gt;</c> listo para
/// aplicarse sobre <c>SetData</c>.
/// </summary>
public static class NeoGridFilterEngine
{
    /// <summary>
    /// Order matters: GetInitialOperator falls back to the first entry, so Text filters open on
    /// Contains.
    /// </summary>
    private static readonly NeoGridFilterOperator[] TextOperators =
    [
        NeoGridFilterOperator.Contains,
        NeoGridFilterOperator.NotContains,
        NeoGridFilterOperator.Equals,
        NeoGridFilterOperator.NotEquals,
        NeoGridFilterOperator.StartsWith,
        NeoGridFilterOperator.EndsWith,
        NeoGridFilterOperator.IsEmpty,
        NeoGridFilterOperator.IsNotEmpty,
    ];

    private static readonly NeoGridFilterOperator[] NumberOperators =
    [
        NeoGridFilterOperator.Equals,
        NeoGridFilterOperator.NotEquals,
        NeoGridFilterOperator.GreaterThan,
        NeoGridFilterOperator.GreaterThanOrEqual,
        NeoGridFilterOperator.LessThan,
        NeoGridFilterOperator.LessThanOrEqual,
        NeoGridFilterOperator.Between,
        NeoGridFilterOperator.IsEmpty,
        NeoGridFilterOperator.IsNotEmpty,
    ];

    /// <summary>
    /// MatchesDate still evaluates GreaterThan and LessThan when a definition lists them in its own
    /// Operators.
    /// </summary>
    private static readonly NeoGridFilterOperator[] DateOperators =
    [
        NeoGridFilterOperator.Equals,
        NeoGridFilterOperator.NotEquals,
        NeoGridFilterOperator.GreaterThanOrEqual,
        NeoGridFilterOperator.LessThanOrEqual,
        NeoGridFilterOperator.Between,
        NeoGridFilterOperator.IsEmpty,
        NeoGridFilterOperator.IsNotEmpty,
    ];

    /// <summary>
    /// MatchesBoolean ignores the operator and always tests equality, so a single entry is enough.
    /// </summary>
    private static readonly NeoGridFilterOperator[] BooleanOperators =
    [
        NeoGridFilterOperator.Equals,
    ];

    private static readonly NeoGridFilterOperator[] SelectOperators =
    [
        NeoGridFilterOperator.Equals,
        NeoGridFilterOperator.NotEquals,
        NeoGridFilterOperator.IsEmpty,
        NeoGridFilterOperator.IsNotEmpty,
    ];

    /// <summary>
    /// Text and any unlisted type fall to TextOperators, so every type gets a non-empty list.
    /// </summary>
    public static IReadOnlyList<NeoGridFilterOperator> GetDefaultOperators(NeoGridFilterType type)
        => type switch
        {
            NeoGridFilterType.Number => NumberOperators,
            NeoGridFilterType.Date => DateOperators,
            NeoGridFilterType.Boolean => BooleanOperators,
            NeoGridFilterType.Select => SelectOperators,
            _ => TextOperators,
        };

    /// <summary>
    /// A custom list wins only when it has at least one entry; a null or empty list uses the type
    /// defaults.
    /// </summary>
    public static IReadOnlyList<NeoGridFilterOperator> GetOperators<TGridItem>(NeoGridFilterDefinition<TGridItem> definition)
        => definition.Operators is { Count: > 0 }
            ? definition.Operators
            : GetDefaultOperators(definition.Type);

    public static NeoGridFilterOperator GetInitialOperator<TGridItem>(NeoGridFilterDefinition<TGridItem> definition)
    {
        var operators = GetOperators(definition);
        // DefaultOperator is honoured only if the effective list contains it; e.g. a Number filter
        // with DefaultOperator Contains opens on Equals.
        if (definition.DefaultOperator is { } preferred && operators.Contains(preferred))
        {
            return preferred;
        }

        return operators.Count > 0 ? operators[0] : NeoGridFilterOperator.Contains;
    }

    /// <summary>
    /// Any enum value without a label shows its member name.
    /// </summary>
    public static string GetOperatorLabel(NeoGridFilterOperator op)
        => op switch
        {
            NeoGridFilterOperator.Contains => "Contiene",
            NeoGridFilterOperator.NotContains => "No contiene",
            NeoGridFilterOperator.Equals => "Igual a",
            NeoGridFilterOperator.NotEquals => "Distinto de",
            NeoGridFilterOperator.StartsWith => "Empieza con",
            NeoGridFilterOperator.EndsWith => "Termina con",
            NeoGridFilterOperator.GreaterThan => "Mayor que",
            NeoGridFilterOperator.GreaterThanOrEqual => "Mayor o igual",
            NeoGridFilterOperator.LessThan => "Menor que",
            NeoGridFilterOperator.LessThanOrEqual => "Menor o igual",
            NeoGridFilterOperator.Between => "Entre",
            NeoGridFilterOperator.IsEmpty => "Esta vacio",
            NeoGridFilterOperator.IsNotEmpty => "No esta vacio",
            _ => op.ToString(),
        };

    /// <summary>
    /// IsEmpty and IsNotEmpty need no input; DescribeFilter uses this to print only the operator.
    /// </summary>
    public static bool RequiresValue(NeoGridFilterOperator op)
        => op is not NeoGridFilterOperator.IsEmpty and not NeoGridFilterOperator.IsNotEmpty;

    public static bool RequiresSecondValue(NeoGridFilterOperator op)
        => op is NeoGridFilterOperator.Between;

    /// <summary>
    /// Infere el tipo de filtro a partir del tipo CLR de una propiedad, para usarse como
    /// defaults inteligentes en los builders.
    /// </summary>
    public static NeoGridFilterType InferType(Type propertyType)
    {
        // Unwrapping Nullable makes int? infer Number, just like int.
        var underlying = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

        if (underlying == typeof(bool))
        {
            return NeoGridFilterType.Boolean;
        }

        // Enums become Select, so BuildEnumOptions can supply their options.
        if (underlying.IsEnum)
        {
            return NeoGridFilterType.Select;
        }

        if (underlying == typeof(DateTime) || underlying == typeof(DateTimeOffset) || underlying == typeof(DateOnly))
        {
            return NeoGridFilterType.Date;
        }

        // char, Guid, string and any other type fall through to Text.
        if (underlying == typeof(byte) || underlying == typeof(sbyte) ||
            underlying == typeof(short) || underlying == typeof(ushort) ||
            underlying == typeof(int) || underlying == typeof(uint) ||
            underlying == typeof(long) || underlying == typeof(ulong) ||
            underlying == typeof(float) || underlying == typeof(double) || underlying == typeof(decimal))
        {
            return NeoGridFilterType.Number;
        }

        return NeoGridFilterType.Text;
    }

    /// <summary>
    /// Opciones sugeridas para un enum: todos sus miembros, sin etiqueta elegante (el
    /// display usa el nombre tal cual).
    /// </summary>
    public static IReadOnlyList<NeoGridFilterOption>? BuildEnumOptions(Type propertyType)
    {
        var underlying = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        if (!underlying.IsEnum)
        {
            return null;
        }

        // Option values are member names, which match the invariant text MatchesSelect produces
        // for an enum value.
        return Enum.GetNames(underlying)
            .Select(name => NeoGridFilterOption.From(name))
            .ToList();
    }

    public static bool Matches<TGridItem>(
        NeoGridFilterDefinition<TGridItem> definition,
        NeoGridFilterDescriptor descriptor,
        TGridItem item)
    {
        // A filter with no selector or no value is neutral and lets every row pass.
        if (definition.Selector is null || !descriptor.HasValue)
        {
            return true;
        }

        var raw = definition.Selector(item);

        // The empty checks run before the type dispatch, so they behave the same for every type:
        // null, a whitespace string or an empty ICollection count as empty, but 0 and false do
        // not.
        if (descriptor.Operator == NeoGridFilterOperator.IsEmpty)
        {
            return IsEmptyValue(raw);
        }

        if (descriptor.Operator == NeoGridFilterOperator.IsNotEmpty)
        {
            return !IsEmptyValue(raw);
        }

        // The default arm covers Text and any other type.
        return definition.Type switch
        {
            NeoGridFilterType.Number => MatchesNumber(raw, descriptor),
            NeoGridFilterType.Date => MatchesDate(raw, descriptor),
            NeoGridFilterType.Boolean => MatchesBoolean(raw, descriptor),
            NeoGridFilterType.Select => MatchesSelect(raw, descriptor),
            _ => MatchesText(raw, descriptor),
        };
    }

    /// <summary>
    /// Construye un unico predicado combinando (AND) todos los filtros avanzados con valor
    /// aplicable, mas el filtrado de busqueda rapida cuando <paramref name="searchText"/> no
    /// viene en blanco.
    /// </summary>
    public static Func<TGridItem, bool>? BuildPredicate<TGridItem>(
        IEnumerable<NeoGridFilterDefinition<TGridItem>> definitions,
        IEnumerable<NeoGridFilterDescriptor> descriptors,
        string? searchText)
    {
        // Materialized once because it is searched once per descriptor and filtered again for
        // search columns.
        var definitionList = definitions as IReadOnlyList<NeoGridFilterDefinition<TGridItem>>
                              ?? definitions.ToList();

        var pairs = new List<(NeoGridFilterDefinition<TGridItem> Definition, NeoGridFilterDescriptor Descriptor)>();
        foreach (var descriptor in descriptors)
        {
            if (!descriptor.HasValue)
            {
                continue;
            }

            // Keys match ordinally and case-sensitively. With duplicate keys the first definition
            // wins, and a descriptor with no matching definition is dropped.
            var definition = definitionList.FirstOrDefault(d => string.Equals(d.Key, descriptor.Key, StringComparison.Ordinal));
            if (definition?.Selector is null)
            {
                continue;
            }

            pairs.Add((definition, descriptor));
        }

        // Search text is trimmed, so "  abc " searches for "abc"; whitespace-only input means no
        // search.
        var search = string.IsNullOrWhiteSpace(searchText) ? null : searchText!.Trim();
        // Search columns are chosen once here, not per row.
        var searchDefinitions = search is null
            ? new List<NeoGridFilterDefinition<TGridItem>>()
            : definitionList.Where(d => d.IncludeInSearch && d.Selector is not null).ToList();

        // Null means nothing to filter, so callers must treat a null predicate as showing all
        // rows.
        if (pairs.Count == 0 && search is null)
        {
            return null;
        }

        // The closure works on the pairs and search columns captured now, so descriptors added
        // later need a new BuildPredicate call.
        return item =>
        {
            // The advanced filters are ANDed and stop at the first one that fails.
            foreach (var (definition, descriptor) in pairs)
            {
                if (!Matches(definition, descriptor, item))
                {
                    return false;
                }
            }

            if (search is null)
            {
                return true;
            }

            // Search is an OR across columns: one case-insensitive substring hit in
            // current-culture text is enough.
            if (searchDefinitions.Count > 0)
            {
                foreach (var definition in searchDefinitions)
                {
                    var value = definition.Selector!(item);
                    if (ToText(value).Contains(search, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }

            // Reached only when no definition has both a Selector and IncludeInSearch, so turning
            // IncludeInSearch off everywhere widens search to all searchable public properties.
            return MatchesAnyProperty(item, search);
        };
    }

    /// <summary>
    /// Counts every valued descriptor, even one BuildPredicate would drop for lacking a definition,
    /// plus one for search; e.g. two valued descriptors and "abc" give 3.
    /// </summary>
    public static int CountActiveFilters(IEnumerable<NeoGridFilterDescriptor> descriptors, string? searchText)
    {
        var count = descriptors.Count(d => d.HasValue);
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            count += 1;
        }

        return count;
    }

    /// <summary>
    /// Texto humano de un filtro aplicado, para el listado de chips / resumen.
    /// Ej. <c>Fecha alta: 01/06 - 15/06</c>.
    /// </summary>
    public static string DescribeFilter<TGridItem>(NeoGridFilterDefinition<TGridItem> definition, NeoGridFilterDescriptor descriptor)
    {
        // The label is lowercased in the results, e.g. "Contiene" becomes "contiene".
        var opLabel = GetOperatorLabel(descriptor.Operator);

        if (!RequiresValue(descriptor.Operator))
        {
            return $"{definition.DisplayTitle}: {opLabel.ToLowerInvariant()}";
        }

        // Each selected value shows its option label, or the raw value when no option matches
        // exactly; e.g. values A and B, where only A is labelled "Activo", give "Activo, B".
        if (definition.Type == NeoGridFilterType.Select && descriptor.SelectedValues is { Count: > 0 })
        {
            var labels = descriptor.SelectedValues.Select(value =>
                definition.Options?.FirstOrDefault(option => option.Value == value)?.DisplayLabel ?? value);
            return $"{definition.DisplayTitle}: {string.Join(", ", labels)}";
        }

        if (definition.Type == NeoGridFilterType.Boolean)
        {
            // A missing or unparsable value prints "No".
            var booleanValue = descriptor.AsBoolean().GetValueOrDefault();
            return $"{definition.DisplayTitle}: {(booleanValue ? "Si" : "No")}";
        }

        var formattedValue = FormatValue(definition, descriptor.Value);

        // Between prints "from - to"; a blank bound leaves its side empty, e.g. "Importe: 10 - ".
        if (RequiresSecondValue(descriptor.Operator))
        {
            return $"{definition.DisplayTitle}: {formattedValue} - {FormatValue(definition, descriptor.SecondValue)}";
        }

        return $"{definition.DisplayTitle}: {opLabel.ToLowerInvariant()} {formattedValue}";
    }

    /// <summary>
    /// Values are stored as invariant text. Without ValueFormat, only dates are reformatted to the
    /// current culture's short date. With a format, numbers and dates are parsed and formatted,
    /// e.g. "1234.5" with "N2" under en-US gives "1,234.50".
    /// </summary>
    private static string FormatValue<TGridItem>(NeoGridFilterDefinition<TGridItem> definition, string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return string.Empty;
        }

        if (string.IsNullOrWhiteSpace(definition.ValueFormat))
        {
            if (definition.Type == NeoGridFilterType.Date && DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                return parsedDate.ToString("d", CultureInfo.CurrentCulture);
            }

            return raw;
        }

        // NumberStyles.Any accepts signs, currency symbols and thousands separators; text that
        // does not parse is returned unchanged.
        if (definition.Type == NeoGridFilterType.Number && decimal.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out var number))
        {
            return number.ToString(definition.ValueFormat, CultureInfo.CurrentCulture);
        }

        if (definition.Type == NeoGridFilterType.Date && DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return date.ToString(definition.ValueFormat, CultureInfo.CurrentCulture);
        }

        return raw;
    }

    /// <summary>
    /// Row values are rendered in the current culture and null becomes "". A null filter value
    /// becomes "" as well, so Contains then matches every row. Operators outside the text set pass.
    /// </summary>
    private static bool MatchesText(object? raw, NeoGridFilterDescriptor descriptor)
    {
        var text = ToText(raw);
        var needle = descriptor.Value ?? string.Empty;

        return descriptor.Operator switch
        {
            NeoGridFilterOperator.Contains => text.Contains(needle, StringComparison.OrdinalIgnoreCase),
            NeoGridFilterOperator.NotContains => !text.Contains(needle, StringComparison.OrdinalIgnoreCase),
            NeoGridFilterOperator.Equals => string.Equals(text, needle, StringComparison.OrdinalIgnoreCase),
            NeoGridFilterOperator.NotEquals => !string.Equals(text, needle, StringComparison.OrdinalIgnoreCase),
            NeoGridFilterOperator.StartsWith => text.StartsWith(needle, StringComparison.OrdinalIgnoreCase),
            NeoGridFilterOperator.EndsWith => text.EndsWith(needle, StringComparison.OrdinalIgnoreCase),
            _ => true,
        };
    }

    private static bool MatchesNumber(object? raw, NeoGridFilterDescriptor descriptor)
    {
        // A null or non-numeric row value fails every numeric operator, NotEquals included.
        var actual = ToDecimal(raw);
        if (actual is null)
        {
            return false;
        }

        var expected = descriptor.AsDecimal();
        // An unparsable filter value makes the filter neutral, except for Between, where IsBetween
        // treats missing bounds as open, so two missing bounds pass everything.
        if (expected is null && descriptor.Operator != NeoGridFilterOperator.Between)
        {
            return true;
        }

        return descriptor.Operator switch
        {
            NeoGridFilterOperator.Equals => actual.Value == expected!.Value,
            NeoGridFilterOperator.NotEquals => actual.Value != expected!.Value,
            NeoGridFilterOperator.GreaterThan => actual.Value > expected!.Value,
            NeoGridFilterOperator.GreaterThanOrEqual => actual.Value >= expected!.Value,
            NeoGridFilterOperator.LessThan => actual.Value < expected!.Value,
            NeoGridFilterOperator.LessThanOrEqual => actual.Value <= expected!.Value,
            NeoGridFilterOperator.Between => IsBetween(actual.Value, expected, descriptor.AsDecimal(descriptor.SecondValue)),
            _ => true,
        };
    }

    /// <summary>
    /// Both bounds are inclusive and a null bound is open; e.g. 10 to 20 lets 10 and 20 pass and
    /// rejects 21.
    /// </summary>
    private static bool IsBetween(decimal actual, decimal? from, decimal? to)
    {
        if (from is not null && actual < from)
        {
            return false;
        }

        if (to is not null && actual > to)
        {
            return false;
        }

        return true;
    }

    private static bool MatchesDate(object? raw, NeoGridFilterDescriptor descriptor)
    {
        var actual = ToDateTime(raw);
        if (actual is null)
        {
            return false;
        }

        // Time of day is dropped on both sides, so a row at 23:59 matches Equals for that same
        // day.
        var date = actual.Value.Date;
        var expected = descriptor.AsDateTime()?.Date;
        if (expected is null && descriptor.Operator != NeoGridFilterOperator.Between)
        {
            return true;
        }

        return descriptor.Operator switch
        {
            NeoGridFilterOperator.Equals => date == expected!.Value,
            NeoGridFilterOperator.NotEquals => date != expected!.Value,
            NeoGridFilterOperator.GreaterThan => date > expected!.Value,
            NeoGridFilterOperator.GreaterThanOrEqual => date >= expected!.Value,
            NeoGridFilterOperator.LessThan => date < expected!.Value,
            NeoGridFilterOperator.LessThanOrEqual => date <= expected!.Value,
            NeoGridFilterOperator.Between => IsBetween(date, expected, descriptor.AsDateTime(descriptor.SecondValue)?.Date),
            _ => true,
        };
    }

    private static bool IsBetween(DateTime actual, DateTime? from, DateTime? to)
    {
        if (from is not null && actual < from)
        {
            return false;
        }

        if (to is not null && actual > to)
        {
            return false;
        }

        return true;
    }

    private static bool MatchesBoolean(object? raw, NeoGridFilterDescriptor descriptor)
    {
        // An unparsable filter value is neutral. The operator is not consulted; the test is always
        // equality.
        var expected = descriptor.AsBoolean();
        if (expected is null)
        {
            return true;
        }

        // Non-bool values go through bool.TryParse, so "True" parses but "1" gives null, which
        // never equals the expected value.
        bool? actual = raw switch
        {
            bool b => b,
            null => null,
            _ => bool.TryParse(raw.ToString(), out var parsed) ? parsed : null,
        };

        return actual == expected;
    }

    private static bool MatchesSelect(object? raw, NeoGridFilterDescriptor descriptor)
    {
        // Invariant text keeps numbers and enum names in the same form as the option values; the
        // comparison below ignores case.
        var actualText = ToInvariantText(raw);

        // SelectedValues take precedence; otherwise a single non-blank Value becomes a one-element
        // list.
        var expected = descriptor.SelectedValues is { Count: > 0 }
            ? descriptor.SelectedValues
            : string.IsNullOrWhiteSpace(descriptor.Value)
                ? Array.Empty<string>()
                : [descriptor.Value!];

        if (expected.Count == 0)
        {
            return true;
        }

        var matches = expected.Any(value => string.Equals(value, actualText, StringComparison.OrdinalIgnoreCase));
        // Only NotEquals inverts the result; e.g. with A and B selected, a row with B fails
        // NotEquals and passes any other operator.
        return descriptor.Operator == NeoGridFilterOperator.NotEquals ? !matches : matches;
    }

    /// <summary>
    /// Zero, false and enumerables that are not ICollection are never empty.
    /// </summary>
    private static bool IsEmptyValue(object? raw)
        => raw switch
        {
            null => true,
            string s => string.IsNullOrWhiteSpace(s),
            ICollection c => c.Count == 0,
            _ => false,
        };

    /// <summary>
    /// Current culture, so search and text filters see what the user sees, such as localized
    /// decimal separators.
    /// </summary>
    private static string ToText(object? raw)
        => Convert.ToString(raw, CultureInfo.CurrentCulture) ?? string.Empty;

    /// <summary>
    /// Invariant culture keeps Select comparisons independent of the user's locale.
    /// </summary>
    private static string ToInvariantText(object? raw)
        => Convert.ToString(raw, CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// double and float go through TryConvertDecimal, so NaN, infinity or out-of-range values
    /// read as not a number.
    /// </summary>
    private static decimal? ToDecimal(object? raw)
        => raw switch
        {
            null => null,
            decimal d => d,
            double d => TryConvertDecimal(d),
            float f => TryConvertDecimal(f),
            int i => i,
            long l => l,
            short s => s,
            byte b => b,
            sbyte s => s,
            uint u => u,
            ulong u => u,
            ushort u => u,
            IConvertible convertible => TryConvertDecimal(convertible),
            _ => null,
        };

    /// <summary>
    /// Covers strings, bool and other IConvertible values. Strings are parsed with invariant
    /// culture, while types that cannot become decimal, such as DateTime, yield null instead of
    /// throwing.
    /// </summary>
    private static decimal? TryConvertDecimal(IConvertible convertible)
    {
        try
        {
            return convertible.ToDecimal(CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return null;
        }
        catch (InvalidCastException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }

    /// <summary>
    /// DateTimeOffset keeps its clock time and drops the offset. Row strings are parsed in the
    /// current culture, unlike filter values, which FormatValue parses invariantly.
    /// </summary>
    private static DateTime? ToDateTime(object? raw)
        => raw switch
        {
            null => null,
            DateTime dt => dt,
            DateTimeOffset dto => dto.DateTime,
            DateOnly d => d.ToDateTime(TimeOnly.MinValue),
            string s when DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed) => parsed,
            _ => null,
        };

    /// <summary>
    /// A null row never matches the reflection search.
    /// </summary>
    private static bool MatchesAnyProperty<TGridItem>(TGridItem item, string search)
    {
        if (item is null)
        {
            return false;
        }

        // Uses the runtime type, so properties declared on derived types are searched too.
        foreach (var property in GetSearchProperties(item.GetType()))
        {
            object? value;
            try
            {
                // Getters that throw are skipped; only exceptions wrapped in
                // TargetInvocationException are caught.
                value = property.GetValue(item);
            }
            catch (TargetInvocationException)
            {
                continue;
            }

            if (ToText(value).Contains(search, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shared across threads and never evicted, so each runtime type is reflected once per process.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> SearchPropertiesCache = new();

    private static PropertyInfo[] GetSearchProperties(Type type)
        => SearchPropertiesCache.GetOrAdd(type, key =>
            key.GetProperties(BindingFlags.Public | BindingFlags.Instance)
               .Where(property => property.CanRead
                                  && property.GetIndexParameters().Length == 0
                                  && IsSearchableType(property.PropertyType))
               .ToArray());

    /// <summary>
    /// Restricts search to scalar values; IsPrimitive also admits bool, char and IntPtr, while
    /// nested objects and collections are excluded.
    /// </summary>
    private static bool IsSearchableType(Type type)
    {
        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        return underlying == typeof(string)
               || underlying == typeof(Guid)
               || underlying.IsEnum
               || underlying.IsPrimitive
               || underlying == typeof(decimal)
               || underlying == typeof(DateTime)
               || underlying == typeof(DateTimeOffset)
               || underlying == typeof(DateOnly);
    }
}
