using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>Option displayed by <see cref="NeoAutocomplete"/>.</summary>
public class NeoAutocompleteOption
{
    /// <summary>Value handled internally by Neo UI Kit.</summary>
    public string Value { get; set; } = string.Empty;

    /// <summary>Label displayed to the user.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Optional description displayed below the label.</summary>
    public string? Description { get; set; }

    /// <summary>Optional icon key or URL displayed before the option content.</summary>
    public string? IconKey { get; set; }

    /// <summary>Indicates whether this option cannot be selected.</summary>
    public bool Disabled { get; set; }
}


/// <summary>
/// Base component for Neo UI Kit input controls. Provides consistent labeling,
/// helper text, and validation presentation state.
/// </summary>
/// <typeparam name="TValue">The type of the input value.</typeparam>
public abstract class NeoInputBase<TValue> : InputBase<TValue>
{
    /// <summary>Controlled input id. If omitted, Neo UI Kit generates one internally.</summary>
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// Visible field label.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Supporting copy shown with the field; counts toward aria-describedby.
    /// </summary>
    [Parameter]
    public string? HelperText { get; set; }

    /// <summary>Neutral supporting copy displayed between the label and the input.</summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>Manual error message that takes precedence over validation messages.</summary>
    [Parameter]
    public string? ErrorText { get; set; }

    /// <summary>
    /// Combined with the cascaded NeoLocked value; either one disables the input.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Cascaded by name, so a locked ancestor disables every Neo input below it.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    /// <summary>
    /// Blank or whitespace Id falls back to the generated id, which stays fixed for the component's
    /// lifetime.
    /// </summary>
    protected string EffectiveId => string.IsNullOrWhiteSpace(Id) ? _generatedId : Id!;

    protected bool EffectiveDisabled => Disabled || InheritedLocked;

    protected string ValidationId => $"{EffectiveId}-validation";

    /// <summary>
    /// Empty when there is no EditContext, so validation state reads as error-free.
    /// </summary>
    protected IEnumerable<string> ValidationMessages =>
        EditContext?.GetValidationMessages(FieldIdentifier) ?? Array.Empty<string>();

    protected bool HasValidationError => ValidationMessages.Any();

    /// <summary>
    /// ErrorText wins even when empty, which then hides validation messages from this text while
    /// HasError may still be true.
    /// </summary>
    protected string EffectiveErrorText => ErrorText ?? ValidationMessages.FirstOrDefault() ?? string.Empty;

    protected bool HasError => !string.IsNullOrWhiteSpace(ErrorText) || HasValidationError;

    protected string AriaInvalid => HasError ? "true" : "false";

    /// <summary>
    /// Points to the validation element only when it has description, helper or error content to
    /// announce.
    /// </summary>
    protected string AriaDescribedBy =>
        (!string.IsNullOrWhiteSpace(Description) || !string.IsNullOrWhiteSpace(HelperText) || HasError)
            ? ValidationId
            : string.Empty;

    /// <summary>
    /// Empty without an EditContext, so no validation classes are added.
    /// </summary>
    protected string ValidationCssClass => EditContext?.FieldCssClass(FieldIdentifier) ?? string.Empty;

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public FluentInputAppearance Appearance { get; set; } = FluentInputAppearance.Filled;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? ParsingErrorMessage { get; set; }

    /// <summary>
    /// Guid in N format gives 32 hex digits without hyphens, so the id contains only letters,
    /// digits and hyphens.
    /// </summary>
    private readonly string _generatedId = $"neo-input-{Guid.NewGuid():N}";

    /// <summary>
    /// The current culture, so decimal separators and dates follow the user's locale.
    /// </summary>
    protected virtual System.Globalization.CultureInfo ParsingCulture => System.Globalization.CultureInfo.CurrentCulture;

    protected override bool TryParseValueFromString(string? value, out TValue? result, out string validationErrorMessage)
    {
        if (BindConverter.TryConvertTo<TValue>(value, ParsingCulture, out var parsedValue))
        {
            result = parsedValue;
            validationErrorMessage = string.Empty;
            return true;
        }

        result = default;
        // Uses the display name when set, otherwise the bound field name.
        validationErrorMessage = ParsingErrorMessage ?? $"El campo {DisplayName ?? FieldIdentifier.FieldName} no tiene un formato válido.";
        return false;
    }
}
