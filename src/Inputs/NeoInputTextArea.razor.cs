/*
 * Multi-line text component that copies each changed string into the current value and shows four
 * rows unless the caller sets Rows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;


#nullable enable

namespace SolleVo.UiKit.Blazor.Components.Inputs;



public partial class NeoInputTextArea : NeoInputBase<string> {

private Task OnValueChangedAsync(string value) {
    CurrentValue = value;
    return Task.CompletedTask;
}

/// <summary>
/// Example: class "wide" plus validation class "invalid" gives "wide invalid".
/// </summary>
private string InputClass => string.Join(" ", new[] {
    Class,
    ValidationCssClass
}.Where(x => !string.IsNullOrWhiteSpace(x)));

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public int? Rows { get; set; } = 4;

}
