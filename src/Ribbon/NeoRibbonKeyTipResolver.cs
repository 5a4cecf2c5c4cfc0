/*
 * Assigns each item a unique KeyTip from its valid hint, else its label's first letter or digit,
 * else "Y", adding numeric suffixes on collisions.
 */
namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Resolves Access-style KeyTips from supplied hints or visible labels.
/// </summary>
public static class NeoRibbonKeyTipResolver
{
    public static IReadOnlyDictionary<string, string> Resolve(
        IEnumerable<(string Id, string? KeyTip, string Label)> items,
        bool reserveApplicationMenu = false)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (reserveApplicationMenu)
        {
            // Reserving "F" makes a later "F" candidate become "F1".
            used.Add("F");
        }

        foreach (var item in items)
        {
            var preferred = Normalize(item.KeyTip)
                ?? FirstUsableCharacter(item.Label)
                ?? "Y";
            var candidate = preferred;
            var suffix = 1;

            // Collisions are checked case-insensitively: labels "Save" then "Send" resolve to "S"
            // and "S1".
            while (!used.Add(candidate))
            {
                candidate = $"{preferred}{suffix++}";
            }

            // A repeated Id overwrites its earlier KeyTip.
            result[item.Id] = candidate;
        }

        return result;
    }

    public static string? Normalize(string? keyTip)
    {
        var normalized = keyTip?.Trim().ToUpperInvariant();
        // Rejects empty values, values over three characters, and any non-alphanumeric character,
        // e.g. " ab " becomes "AB" but "A-B" becomes null.
        return string.IsNullOrWhiteSpace(normalized)
            || normalized.Length > 3
            || normalized.Any(character => !char.IsLetterOrDigit(character))
            ? null
            : normalized;
    }

    private static string? FirstUsableCharacter(string? label)
    {
        var character = label?.FirstOrDefault(char.IsLetterOrDigit);
        return character is null or '\0' ? null : char.ToUpperInvariant(character.Value).ToString();
    }
}
