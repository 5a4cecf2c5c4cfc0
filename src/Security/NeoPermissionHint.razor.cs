/*
 * Permission hint display modes and intents; Badge and Neutral are the zero defaults.
 */
namespace SolleVo.UiKit.Blazor.Components.Security;

public enum NeoPermissionHintDisplayMode
{
    Badge,
    Inline,
    IconOnly
}

public enum NeoPermissionHintIntent
{
    Neutral,
    Info,
    Warning,
    Error
}
