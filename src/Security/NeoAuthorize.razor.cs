/*
 * Four authorize behaviors with the approval guard's names; Hidden is the zero default.
 */
namespace SolleVo.UiKit.Blazor.Components.Security;

public enum NeoAuthorizeBehavior
{
    Hidden,
    Disabled,
    ReadOnly,
    Placeholder
}
