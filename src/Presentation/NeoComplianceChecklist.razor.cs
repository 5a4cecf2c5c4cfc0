namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Compliance check status.
/// </summary>
public enum NeoComplianceStatus
{
    /// <summary>
    /// Passed is first, so an unset status reads as passed, not pending.
    /// </summary>
    Passed,
    Failed,
    Warning,
    Pending,
    Skipped
}
