/*
 * Renders a multi-line text input as a wrapper div around a FluentTextArea, followed by an error
 * or helper message. Wrapper classes, the disabled state and the resize mode are recomputed from
 * the parameters on every render. Typed text flows from the inner component into the local Value
 * and out through ValueChanged and OnInput. Change events are compared with a stored baseline, so
 * OnChange fires only when the text differs from it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>
/// Wrapper de FluentTextArea con estilos Neo y soporte para LoaderOverlay.
/// </summary>
public class NeoTextArea : ComponentBase
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// Cascaded under the name NeoLocked; when true it disables the field exactly as Disabled does,
    /// so an enclosing component can lock it.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public FluentInputAppearance Appearance { get; set; } = FluentInputAppearance.Filled;
    [Parameter] public int? Rows { get; set; } = 4;
    [Parameter] public int? Cols { get; set; }
    [Parameter] public int? Maxlength { get; set; }
    [Parameter] public int? Minlength { get; set; }
    [Parameter] public bool? Spellcheck { get; set; }
    [Parameter] public TextAreaResize? Resize { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? ResizeMode { get; set; }
    [Parameter] public bool ShowBorderLine { get; set; } = true;
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public string? ErrorText { get; set; }
    [Parameter] public bool HasError { get; set; }
    [Parameter] public EventCallback<string?> OnInput { get; set; }
    [Parameter] public EventCallback<string?> OnChange { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
    [Parameter] public string? AriaInvalid { get; set; }
    [Parameter] public string? AriaDescribedBy { get; set; }

    /// <summary>
    /// A blank ResizeMode defers to Resize, and "None" in any casing gives null. Other text is
    /// parsed case-insensitively as a TextAreaResize name, and text that does not parse falls back
    /// to Resize or, when that is null, Vertical. For example, "vertical" yields Vertical whatever
    /// Resize holds.
    /// </summary>
    private TextAreaResize? EffectiveResize
    {
        get
        {
            if (string.IsNullOrWhiteSpace(ResizeMode)) return Resize;
            if (ResizeMode!.Equals("None", StringComparison.OrdinalIgnoreCase)) return null;
            return Enum.TryParse(ResizeMode, true, out TextAreaResize mode) ? mode : Resize ?? TextAreaResize.Vertical;
        }
    }

    private string? _lastCommittedValue;

    /// <summary>
    /// The baseline is seeded only while it is null, so later Value updates from the parent do not
    /// move it. A null Value, or a change event that commits null, leaves it to be seeded again on
    /// the next parameter set.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_lastCommittedValue == null)
            _lastCommittedValue = Value;
    }

    /// <summary>
    /// Value is updated locally before the parent is notified, so this component's next render
    /// shows the new text even before the binding flows back.
    /// </summary>
    private async Task OnValueChangedAsync(string? value)
    {
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }

    /// <summary>
    /// Runs on each keystroke, and bound values are updated before OnInput handlers run.
    /// </summary>
    private async Task OnInputAsync(ChangeEventArgs args)
    {
        var value = args.Value?.ToString();
        Value = value;
        await ValueChanged.InvokeAsync(value);
        await OnInput.InvokeAsync(value);
    }

    private async Task OnChangeAsync(ChangeEventArgs args)
    {
        var value = args.Value?.ToString();
        // With baseline "abc", a change carrying "abc" stops here, while "abcd" becomes the new
        // baseline and reaches OnChange.
        if (value == _lastCommittedValue) return;
        _lastCommittedValue = value;
        await OnChange.InvokeAsync(value);
    }

    /// <summary>
    /// For HasError true, ShowBorderLine false and Class "wide" this yields "neo-textarea-wrapper
    /// has-error no-border wide"; Class also goes to the inner component.
    /// </summary>
    private string GetWrapperClasses()
    {
        var classes = new List<string> { "neo-textarea-wrapper" };
        if (HasError) classes.Add("has-error");
        if (!ShowBorderLine) classes.Add("no-border");
        if (IsEffectivelyDisabled) classes.Add("disabled");
        if (ReadOnly) classes.Add("readonly");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetWrapperClasses());
        // Added after class, so a class entry among the unmatched attributes overrides the
        // computed list, since the last value given for an attribute takes effect.
        builder.AddMultipleAttributes(2, AdditionalAttributes!);

        builder.OpenComponent<FluentTextArea>(3);
        builder.AddComponentParameter(4, nameof(FluentTextArea.Id), Id);
        builder.AddComponentParameter(5, nameof(FluentTextArea.Value), Value);
        builder.AddComponentParameter(6, nameof(FluentTextArea.ValueChanged),
            EventCallback.Factory.Create<string?>(this, OnValueChangedAsync));
        builder.AddComponentParameter(7, nameof(FluentTextArea.Label), Label);
        builder.AddComponentParameter(8, nameof(FluentTextArea.Placeholder), Placeholder);
        builder.AddComponentParameter(9, nameof(FluentTextArea.Disabled), IsEffectivelyDisabled);
        builder.AddComponentParameter(10, nameof(FluentTextArea.ReadOnly), ReadOnly);
        builder.AddComponentParameter(11, nameof(FluentTextArea.Required), Required);
        builder.AddComponentParameter(12, nameof(FluentTextArea.Appearance), Appearance);
        builder.AddComponentParameter(13, nameof(FluentTextArea.Rows), Rows);
        builder.AddComponentParameter(14, nameof(FluentTextArea.Cols), Cols);
        builder.AddComponentParameter(15, nameof(FluentTextArea.Maxlength), Maxlength);
        builder.AddComponentParameter(16, nameof(FluentTextArea.Minlength), Minlength);
        builder.AddComponentParameter(17, nameof(FluentTextArea.Spellcheck), Spellcheck);
        builder.AddComponentParameter(18, nameof(FluentTextArea.Resize), EffectiveResize);
        builder.AddComponentParameter(19, nameof(FluentTextArea.Style), Style);
        builder.AddComponentParameter(20, nameof(FluentTextArea.Class), Class);
        builder.AddComponentParameter(21, "aria-invalid", AriaInvalid);
        builder.AddComponentParameter(22, "aria-describedby", AriaDescribedBy);
        builder.AddComponentParameter(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        builder.AddComponentParameter(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeAsync));
        builder.CloseComponent();

        // HasError with a blank ErrorText falls through to HelperText. The two spans use separate
        // sequence numbers, so the renderer swaps them as distinct elements.
        if (HasError && !string.IsNullOrWhiteSpace(ErrorText))
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "neo-textarea-error");
            builder.AddContent(27, ErrorText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(HelperText))
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "neo-textarea-helper");
            builder.AddContent(30, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
