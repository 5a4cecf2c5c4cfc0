/*
 * Time input component bound to a nullable DateTime that copies each changed value, null included,
 * into the current value, with a placeholder parameter and a combined class string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;


#nullable enable

namespace SolleVo.UiKit.Blazor.Components.Inputs;



public partial class NeoInputTime : NeoInputBase<DateTime?> {

private Task OnValueChangedAsync(DateTime? value) {
    CurrentValue = value;
    return Task.CompletedTask;
}

private string InputClass => string.Join(" ", new[] {
    Class,
    ValidationCssClass
}.Where(x => !string.IsNullOrWhiteSpace(x)));

[Parameter]
public string? Placeholder { get; set; }

}
