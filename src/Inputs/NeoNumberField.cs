/*
 * Renders a numeric input in a wrapper div, with optional icon spans before and after it, a label
 * and an inline error message. Value is shown formatted with the invariant culture, and
 * OnInputAsync parses each input event back with the same culture. A good parse updates Value and
 * raises ValueChanged and then OnInput; a failed one only sets _hasParsingError, which the next
 * render uses to show ParsingErrorMessage.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public class NeoNumberField<TValue> : ComponentBase
{
    /// <summary>
    /// Set when typed text cannot be converted to TValue and cleared by the next successful
    /// conversion; nothing else resets it, so it persists across parameter updates from the parent.
    /// </summary>
    private bool _hasParsingError;

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public TValue? Value { get; set; }

    [Parameter]
    public EventCallback<TValue?> ValueChanged { get; set; }

    [Parameter]
    public EventCallback<TValue?> OnInput { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Cascaded from an ancestor under the name NeoLocked; when true it disables the field whatever
    /// Disabled says.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public string? Step { get; set; }

    [Parameter]
    public string? Min { get; set; }

    [Parameter]
    public string? Max { get; set; }

    [Parameter]
    public bool HideStep { get; set; }

    [Parameter]
    public string? ParsingErrorMessage { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public RenderFragment? IconStart { get; set; }

    [Parameter]
    public RenderFragment? IconEnd { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public FluentInputAppearance Appearance { get; set; } = FluentInputAppearance.Filled;

    [Parameter]
    public string? AriaInvalid { get; set; }

    [Parameter]
    public string? AriaDescribedBy { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames; the optional
    /// blocks keep their own numbers, so showing or hiding the icons, label or error span does not
    /// shift the input's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);

        if (IconStart != null)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "neo-number-field-icon");
            builder.AddContent(5, IconStart);
            builder.CloseElement();
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "neo-number-field-control");

        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "for", Id);
            builder.AddContent(10, Label);
            builder.CloseElement();
        }

        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "id", Id);
        builder.AddAttribute(13, "type", "number");
        // Invariant formatting gives a dot decimal separator, e.g. 12.5, which is the form a
        // type=number input accepts.
        builder.AddAttribute(14, "value", BindConverter.FormatValue(Value, System.Globalization.CultureInfo.InvariantCulture));
        builder.AddAttribute(15, "placeholder", Placeholder);
        // Blazor omits boolean attributes whose value is false, so disabled, readonly and required
        // appear only when set.
        builder.AddAttribute(16, "disabled", IsEffectivelyDisabled);
        builder.AddAttribute(17, "readonly", ReadOnly);
        builder.AddAttribute(18, "required", Required);
        builder.AddAttribute(19, "step", Step);
        builder.AddAttribute(20, "min", Min);
        builder.AddAttribute(21, "max", Max);
        builder.AddAttribute(22, "aria-label", Label ?? Placeholder ?? "Campo numérico");
        builder.AddAttribute(23, "aria-invalid", AriaInvalid);
        builder.AddAttribute(24, "aria-describedby", AriaDescribedBy);
        // Bound to oninput, so conversion and callbacks run on every keystroke; with this
        // component as receiver it re-renders after the handler, which is when the error span
        // appears or disappears.
        builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        builder.CloseElement();

        // Needs both a failed parse and a non-blank message; without a message the error is
        // tracked but not shown.
        if (_hasParsingError && !string.IsNullOrWhiteSpace(ParsingErrorMessage))
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "neo-number-field-error");
            builder.AddContent(28, ParsingErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (IconEnd != null)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "neo-number-field-icon");
            builder.AddContent(31, IconEnd);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Value is assigned before the callbacks so the next render shows the parsed number;
    /// ValueChanged completes before OnInput starts.
    /// </summary>
    private async Task OnInputAsync(ChangeEventArgs args)
    {
        // The text is converted to TValue with the invariant culture. The same converter formats
        // Value for display, so both directions use one set of rules.
        if (BindConverter.TryConvertTo<TValue>(args.Value, System.Globalization.CultureInfo.InvariantCulture, out var result))
        {
            _hasParsingError = false;
            Value = result;
            await ValueChanged.InvokeAsync(result);
            await OnInput.InvokeAsync(result);
        }
        else
        {
            // Value and the callbacks are left untouched, so the parent keeps the last value that
            // parsed.
            _hasParsingError = true;
        }
    }

    /// <summary>
    /// Example: Appearance Filled, NeoLocked true, HideStep true and Class "wide" give
    /// "neo-number-field appearance-filled is-disabled hide-step wide".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-number-field",
            $"appearance-{Appearance.ToString().ToLowerInvariant()}"
        };

        if (IsEffectivelyDisabled)
            classes.Add("is-disabled");
        if (ReadOnly)
            classes.Add("is-readonly");
        if (HideStep)
            classes.Add("hide-step");
        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }
}
