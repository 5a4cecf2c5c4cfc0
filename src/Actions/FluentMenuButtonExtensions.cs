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

    /// <summary>
    /// Closes the menu of a FluentMenuButton, when it has rendered one.
    /// </summary>
    internal static Task CloseMenuAsync(this FluentMenuButton? menuButton) => menuButton?.Menu?.CloseAsync() ?? Task.CompletedTask;
}
