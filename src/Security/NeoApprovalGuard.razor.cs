/*
 * Four approval guard behaviors; Hidden, declared first, is the zero default.
 */
namespace SolleVo.UiKit.Blazor.Components.Security;

public enum NeoApprovalGuardBehavior
{
    Hidden,
    Disabled,
    ReadOnly,
    Placeholder
}
