/*
 * Select component that writes the chosen item straight into the current value, with optional
 * delegates or a template controlling how each supplied item is shown and keyed.
 */
using Microsoft.AspNetCore.Components;


#nullable enable

namespace SolleVo.UiKit.Blazor.Components.Inputs;



public partial class NeoInputSelect<TValue> : NeoInputBase<TValue> {

    private Task OnValueChangedAsync(TValue value) {
        CurrentValue = value;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Blank entries are dropped, so with no class and no validation class the result is an empty
    /// string.
    /// </summary>
    private string InputClass => string.Join(" ", new[] {
        Class,
        ValidationCssClass
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    [Parameter]
    public IEnumerable<TValue>? Items { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public Func<TValue, string>? OptionText { get; set; }

    [Parameter]
    public Func<TValue, string>? OptionValue { get; set; }

    [Parameter]
    public RenderFragment<TValue>? OptionTemplate { get; set; }

}
