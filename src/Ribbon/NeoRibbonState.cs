namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// The ribbon's persisted UI state: active tab, quick access position and commands, checked
/// commands and collapsed groups. <see cref="INeoRibbonStateStore"/> loads and saves it.
/// </summary>
public sealed record NeoRibbonState
{
    public int SchemaVersion { get; init; } = 1;
    public string? ActiveTabId { get; init; }
    public NeoRibbonQuickAccessPosition QuickAccessPosition { get; init; }

    /// <summary>
    /// Null means the user never customised the toolbar, so it shows its defaults; an empty list
    /// means every command was removed.
    /// </summary>
    public IReadOnlyList<string>? QuickAccessCommandIds { get; init; }

    public IReadOnlyDictionary<string, bool> CheckedCommands { get; init; } = new Dictionary<string, bool>(StringComparer.Ordinal);
    public IReadOnlyList<string> CollapsedGroupIds { get; init; } = [];

    /// <summary>
    /// Repairs a state read from storage: missing lists become empty (the quick access list stays
    /// null when absent), blank and repeated ids are dropped keeping the first, a blank active tab
    /// becomes null and an unknown position falls back to TitleBar.
    /// </summary>
    public NeoRibbonState Normalize() => this with
    {
        ActiveTabId = string.IsNullOrWhiteSpace(ActiveTabId) ? null : ActiveTabId,
        QuickAccessPosition = Enum.IsDefined(QuickAccessPosition) ? QuickAccessPosition : NeoRibbonQuickAccessPosition.TitleBar,
        QuickAccessCommandIds = QuickAccessCommandIds is null ? null : CleanIds(QuickAccessCommandIds),
        CheckedCommands = (CheckedCommands ?? new Dictionary<string, bool>())
            .Where(pair => !string.IsNullOrWhiteSpace(pair.Key))
            .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal),
        CollapsedGroupIds = CleanIds(CollapsedGroupIds ?? [])
    };

    private static string[] CleanIds(IEnumerable<string?> ids) =>
        ids.Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id!).Distinct(StringComparer.Ordinal).ToArray();
}

/// <summary>
/// The quick access toolbar's visible command ids, in display order.
/// </summary>
public sealed record NeoRibbonQuickAccessState(IReadOnlyList<string> CommandIds);
