namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Represents the persisted dirty/error/conflict state for one grid row.
/// </summary>
public enum NeoEditableGridRowStatus
{
    Clean,
    Dirty,
    Saving,
    Conflict,
    OutcomeUnknown,
    Error
}
