using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>Option displayed by <see cref="NeoRadio{TValue}"/>.</summary>
/// <typeparam name="TValue">Option value type.</typeparam>
public class NeoRadioOption<TValue>
{
    /// <summary>Value selected in the parent Radio.</summary>
    public TValue? Value { get; set; }

    /// <summary>Label displayed to the user.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Optional secondary copy displayed below the label.</summary>
    public string? Description { get; set; }

    /// <summary>Indicates whether this option cannot be selected.</summary>
    public bool Disabled { get; set; }
}


/// <summary>
/// Neo UI Kit autocomplete.
/// Wraps Fluent UI FluentAutocomplete with Neo field conventions.
/// </summary>
public partial class NeoAutocomplete
{
    /// <summary>
    /// Raised as the user types; the handler fills the options list for the query.
    /// </summary>
    [Parameter]
    public EventCallback<OptionsSearchEventArgs<string>> OnSearch { get; set; }

    [Parameter]
    public IEnumerable<string>? SelectedOptions { get; set; }

    /// <summary>
    /// Raised after the bound selection changes, enabling two-way binding.
    /// </summary>
    [Parameter]
    public EventCallback<IEnumerable<string>?> SelectedOptionsChanged { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Same cascade name as NeoInputBase, so one locked container disables both kinds of input.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Runs after the bind setter, so the callback receives the already updated selection.
    /// </summary>
    private Task NotifySelectedOptionsChanged() => SelectedOptionsChanged.InvokeAsync(SelectedOptions);
}
