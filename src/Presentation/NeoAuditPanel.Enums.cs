namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Display variant for the audit panel.
/// </summary>
public enum NeoAuditPanelVariant
{
    /// <summary>
    /// Timeline is the default variant because it is declared first.
    /// </summary>
    Timeline,
    List,
    Compact
}

/// <summary>
/// Type of audit action.
/// </summary>
public enum NeoAuditAction
{
    /// <summary>
    /// Created is the default action because it is declared first.
    /// </summary>
    Created,
    Updated,
    Deleted,
    Approved,
    Rejected,
    Viewed,
    Exported,
    Restored,
    Locked,
    Unlocked
}
