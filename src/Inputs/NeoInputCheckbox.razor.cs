/*
 * Binds a checkbox to a boolean value, storing each change in CurrentValue and merging caller
 * classes with the validation class.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public partial class NeoInputCheckbox : NeoInputBase<bool>
{
    /// <summary>
    /// Blank or null entries are dropped, so an empty Class or validation class leaves no stray
    /// spaces.
    /// </summary>
    private string InputClass => string.Join(" ", new[]
    {
        Class,
        ValidationCssClass
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    private Task OnValueChangedAsync(bool value)
    {
        CurrentValue = value;
        return Task.CompletedTask;
    }
}
