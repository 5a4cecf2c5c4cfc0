/*
 * Approval chain orientation and step status; Vertical and Pending are the zero defaults.
 */
namespace SolleVo.UiKit.Blazor.Components.Presentation;

public enum NeoApprovalChainOrientation
{
    Vertical,
    Horizontal
}

public enum NeoApprovalStepStatus
{
    Pending,
    Approved,
    Rejected,
    Observed
}
