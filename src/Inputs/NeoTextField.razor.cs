/*
 * Renders a single-line text input as a wrapper div around a FluentTextField, with optional start
 * and end slot content, an optional clear button and an error or helper message beneath. Text
 * alignment reaches the styles through a CSS custom property on the wrapper, and PasswordMode
 * overrides the requested field type. Keystrokes update the local Value and raise ValueChanged and
 * OnInput. Change events are compared with a baseline that is reset on each focus, so OnChange
 * reports only text that differs from it. Clearing empties the value and raises all three
 * callbacks together.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>
/// Wrapper de FluentTextField con estilos Neo y soporte para LoaderOverlay.
/// </summary>
public class NeoTextField : ComponentBase
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// Cascaded under the name NeoLocked; when true it disables the field like Disabled does and
    /// also hides the clear button.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool AutoFocus { get; set; }
    [Parameter] public FluentInputAppearance Appearance { get; set; } = FluentInputAppearance.Filled;
    [Parameter] public TextFieldType TextFieldType { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public RenderFragment? IconStart { get; set; }
    [Parameter] public RenderFragment? IconEnd { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public string? ErrorText { get; set; }
    [Parameter] public bool HasError { get; set; }
    [Parameter] public bool Clearable { get; set; }
    [Parameter] public bool PasswordMode { get; set; }
    [Parameter] public int? MaxLength { get; set; }
    [Parameter] public string? TextAlignment { get; set; }
    [Parameter] public bool ShowBorderLine { get; set; } = true;
    [Parameter] public bool ShowFocusIndicator { get; set; } = true;
    [Parameter] public EventCallback<string?> OnInput { get; set; }
    [Parameter] public EventCallback<string?> OnChange { get; set; }
    [Parameter] public EventCallback OnFocus { get; set; }
    [Parameter] public EventCallback OnBlur { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }
    [Parameter] public string? AriaInvalid { get; set; }
    [Parameter] public string? AriaDescribedBy { get; set; }

    /// <summary>
    /// PasswordMode takes precedence, forcing Password whatever TextFieldType was requested.
    /// </summary>
    private TextFieldType EffectiveTextFieldType => PasswordMode ? TextFieldType.Password : TextFieldType;
    /// <summary>
    /// The clear button appears only for a Clearable field that is enabled, not read-only and holds
    /// at least one character; whitespace alone counts as content here.
    /// </summary>
    private bool ShowClearButton => Clearable && !IsEffectivelyDisabled && !ReadOnly && !string.IsNullOrEmpty(Value);

    /// <summary>
    /// After the first set, Value changes from the parent leave the baseline alone; the focus,
    /// change and clear handlers move it instead.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Inicializar el valor comprometido solo si aún no se ha establecido
        if (_lastCommittedValue == null)
            _lastCommittedValue = Value;
    }

    /// <summary>
    /// Keeps the local Value in step before notifying the parent, so a re-render before the binding
    /// returns still shows the new text.
    /// </summary>
    private async Task OnValueChangedAsync(string? value)
    {
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }

    /// <summary>
    /// On each keystroke the local Value and the parent binding are updated before OnInput runs, so
    /// its handlers see the new text.
    /// </summary>
    private async Task OnInputAsync(ChangeEventArgs args)
    {
        var value = args.Value?.ToString();
        Value = value;
        await ValueChanged.InvokeAsync(value);
        await OnInput.InvokeAsync(value);
    }

    /// <summary>
    /// Baseline that change events are compared with; it is written at the first parameter set, on
    /// focus, on each reported change and on clear.
    /// </summary>
    private string? _lastCommittedValue;
    private async Task OnChangeAsync(ChangeEventArgs args)
    {
        var value = args.Value?.ToString();
        // Solo emitir si el valor cambió respecto al último valor comprometido
        if (value == _lastCommittedValue)
            return;
        
        _lastCommittedValue = value;
        await OnChange.InvokeAsync(value);
    }

    /// <summary>
    /// Because the baseline becomes the current Value here, text edited and then restored before
    /// the field loses focus raises no OnChange. For example, "abc" changed to "abx" and back to
    /// "abc" ends equal to the baseline.
    /// </summary>
    private async Task OnFocusAsync(FocusEventArgs args)
    {
        // Al hacer focus, guardamos el valor actual como base para OnChange
        _lastCommittedValue = Value;
        await OnFocus.InvokeAsync();
    }

    private async Task OnBlurAsync(FocusEventArgs args)
    {
        await OnBlur.InvokeAsync();
    }

    /// <summary>
    /// The baseline is emptied first, so a later change event that reports the empty text is
    /// suppressed instead of raising OnChange a second time; OnChange is raised directly here
    /// instead.
    /// </summary>
    private async Task ClearAsync()
    {
        Value = string.Empty;
        _lastCommittedValue = string.Empty;
        await ValueChanged.InvokeAsync(string.Empty);
        await OnInput.InvokeAsync(string.Empty);
        await OnChange.InvokeAsync(string.Empty);
    }

    /// <summary>
    /// Unlike the text area, Class is not added here and only reaches the inner component;
    /// "clearable" is added whenever Clearable is set, even while the button itself is hidden.
    /// </summary>
    private string GetWrapperClasses()
    {
        var classes = new List<string> { "neo-textfield-wrapper" };
        if (HasError) classes.Add("has-error");
        if (!ShowBorderLine) classes.Add("no-border");
        if (!ShowFocusIndicator) classes.Add("no-focus-indicator");
        if (IsEffectivelyDisabled) classes.Add("disabled");
        if (ReadOnly) classes.Add("readonly");
        if (Clearable) classes.Add("clearable");
        return string.Join(" ", classes);
    }

    /// <summary>
    /// TextAlignment "right" gives "--neo-textfield-align:right;". A blank value returns null,
    /// which leaves the style attribute out entirely.
    /// </summary>
    private string? GetWrapperStyle()
    {
        if (string.IsNullOrWhiteSpace(TextAlignment)) return null;
        return $"--neo-textfield-align:{TextAlignment};";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetWrapperClasses());
        builder.AddAttribute(2, "style", GetWrapperStyle());
        builder.AddAttribute(3, "aria-invalid", AriaInvalid);
        builder.AddAttribute(4, "aria-describedby", AriaDescribedBy);
        // Added last, so unmatched attributes such as class or style override the computed values.
        builder.AddMultipleAttributes(5, AdditionalAttributes!);

        builder.OpenComponent<FluentTextField>(6);
        builder.AddComponentParameter(7, nameof(FluentTextField.Id), Id);
        builder.AddComponentParameter(8, nameof(FluentTextField.Value), Value);
        builder.AddComponentParameter(9, nameof(FluentTextField.ValueChanged),
            EventCallback.Factory.Create<string?>(this, OnValueChangedAsync));
        builder.AddComponentParameter(10, nameof(FluentTextField.Label), Label);
        builder.AddComponentParameter(11, nameof(FluentTextField.Placeholder), Placeholder);
        builder.AddComponentParameter(12, nameof(FluentTextField.Disabled), IsEffectivelyDisabled);
        builder.AddComponentParameter(13, nameof(FluentTextField.ReadOnly), ReadOnly);
        builder.AddComponentParameter(14, nameof(FluentTextField.Required), Required);
        // The compiler does not check parameters named by string, so these must match the inner
        // component's names; MaxLength is forwarded as Maxlength.
        builder.AddComponentParameter(15, "Autofocus", AutoFocus);
        builder.AddComponentParameter(16, "TextFieldType", EffectiveTextFieldType);
        builder.AddComponentParameter(17, nameof(FluentTextField.Appearance), Appearance);
        builder.AddComponentParameter(18, "Maxlength", MaxLength);
        builder.AddComponentParameter(19, nameof(FluentTextField.Style), Style);
        builder.AddComponentParameter(20, nameof(FluentTextField.Class), Class);
        builder.AddComponentParameter(21, "aria-invalid", AriaInvalid);
        builder.AddComponentParameter(22, "aria-describedby", AriaDescribedBy);
        builder.AddComponentParameter(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        builder.AddComponentParameter(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeAsync));
        builder.AddComponentParameter(25, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusAsync));
        builder.AddComponentParameter(26, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlurAsync));
        // The fragment runs when the inner component renders its content, so it reads IconStart,
        // ShowClearButton and IconEnd at that moment.
        builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(content =>
        {
            if (IconStart != null)
            {
                content.OpenElement(28, "div");
                content.AddAttribute(29, "slot", "start");
                content.AddContent(30, IconStart);
                content.CloseElement();
            }

            // The clear button and IconEnd share the end slot, so IconEnd is not rendered while
            // the button is shown. The button's type is set to button so a click does not submit
            // an enclosing form.
            if (ShowClearButton)
            {
                content.OpenElement(31, "button");
                content.AddAttribute(32, "slot", "end");
                content.AddAttribute(33, "type", "button");
                content.AddAttribute(34, "class", "neo-textfield-clear");
                content.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                content.AddAttribute(36, "aria-label", "Limpiar texto");
                content.OpenComponent<NeoIcon>(37);
                content.AddComponentParameter(38, "Name", "dismiss");
                content.CloseComponent();
                content.CloseElement();
            }
            else if (IconEnd != null)
            {
                content.OpenElement(39, "div");
                content.AddAttribute(40, "slot", "end");
                content.AddContent(41, IconEnd);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();

        // An error message replaces the helper only when HasError is set and ErrorText is not
        // blank.
        if (HasError && !string.IsNullOrWhiteSpace(ErrorText))
        {
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "neo-textfield-error");
            builder.AddContent(44, ErrorText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(HelperText))
        {
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "neo-textfield-helper");
            builder.AddContent(47, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
