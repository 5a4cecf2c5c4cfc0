/*
 * Defines per-row state and concurrency-conflict records, a cell-change payload, and a context
 * that editable cells use to report edits. The context keeps a read-only flag fixed at
 * construction and forwards each change to a callback supplied by its creator.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Data;

public sealed record NeoEditableGridRowState<TGridItem>(
    TGridItem Item,
    NeoEditableGridRowStatus Status,
    IReadOnlyList<string> Errors);

public sealed record NeoEditableGridConcurrencyConflict<TGridItem>(
    TGridItem Item,
    Exception Exception);

public sealed class NeoEditableGridCellChange<TGridItem>
{
    public required TGridItem Item { get; init; }
    public string? FieldName { get; init; }
    public object? OldValue { get; init; }
    public object? NewValue { get; init; }
}

public sealed class NeoEditableGridContext<TGridItem>(
    bool isReadOnly,
    Func<NeoEditableGridCellChange<TGridItem>, Task> notifyCellChanged)
{
    public bool IsReadOnly { get; } = isReadOnly;

    /// <summary>
    /// Packs the arguments into a change object and returns the callback's task without awaiting
    /// it.
    /// </summary>
    public Task NotifyCellChangedAsync(TGridItem item, string fieldName, object? oldValue, object? newValue) =>
        notifyCellChanged(new NeoEditableGridCellChange<TGridItem>
        {
            Item = item,
            FieldName = fieldName,
            OldValue = oldValue,
            NewValue = newValue
        });
}
