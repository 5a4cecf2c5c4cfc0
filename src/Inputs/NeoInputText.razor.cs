/*
 * Single-line text component whose change handler copies the new string into the current value;
 * classes, placeholder and optional start and end icons come from caller parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;


#nullable enable

namespace SolleVo.UiKit.Blazor.Components.Inputs;



public partial class NeoInputText : NeoInputBase<string> {

    /// <summary>
    /// Returns an already completed task, so nothing is awaited.
    /// </summary>
    private Task OnValueChangedAsync(string value) {
        CurrentValue = value;
        return Task.CompletedTask;
    }

    private string InputClass => string.Join(" ", new[] {
        Class,
        ValidationCssClass
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public RenderFragment? IconStart { get; set; }

    [Parameter]
    public RenderFragment? IconEnd { get; set; }

}
