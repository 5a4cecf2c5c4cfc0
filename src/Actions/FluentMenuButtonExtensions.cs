using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Actions;

internal static class FluentMenuButtonExtensions
{
    /// <summary>
    /// FluentMenuButton 4.x has no Disabled parameter: called after each render, this disables its
    /// inner button, so a disabled menu, split button, combo box or gallery cannot be opened.
    /// </summary>
    internal static void ApplyDisabled(this FluentMenuButton? menuButton, bool disabled)
    {
        if (menuButton?.Button is { } button && button.Disabled != disabled) button.SetDisabled(disabled);
    }
}
