/*
 * Renders a labelled on/off switch inside a wrapper div, delegating the toggle to the Fluent UI
 * switch and the value to the parent through ValueChanged. The wrapper's CSS classes reflect
 * error, disabled and read-only state, and an error line is added below the switch when both
 * HasError and ErrorText are set. Disabling combines the component's own Disabled parameter with a
 * cascaded "NeoLocked" flag, as in NeoTimeField.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public class NeoToggle : ComponentBase
{
    [Parameter] public bool Value { get; set; }
    [Parameter] public EventCallback<bool> ValueChanged { get; set; }

    [Parameter] public string? Label { get; set; }
    /// <summary>
    /// Texts the switch shows for its on and off positions; the defaults are Spanish.
    /// </summary>
    [Parameter] public string CheckedMessage { get; set; } = "Activo";
    [Parameter] public string UncheckedMessage { get; set; } = "Inactivo";
    [Parameter] public bool Disabled { get; set; }

    [CascadingParameter(Name = "NeoLocked")] public bool InheritedLocked { get; set; }
    /// <summary>
    /// True if either Disabled or the cascaded lock is set; it drives both the switch and the
    /// "disabled" wrapper class.
    /// </summary>
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool HasError { get; set; }
    [Parameter] public string? ErrorText { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Built on each render; for example HasError true, a lock from an ancestor and Class "w-50"
    /// give "neo-toggle-wrapper has-error disabled w-50", while a blank Class adds nothing.
    /// </summary>
    private string WrapperClass
    {
        get
        {
            var classes = new List<string> { "neo-toggle-wrapper" };
            if (HasError) classes.Add("has-error");
            if (IsEffectivelyDisabled) classes.Add("disabled");
            if (ReadOnly) classes.Add("readonly");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", WrapperClass);
        builder.AddAttribute(2, "style", Style);

        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentSwitch>(3);
        builder.AddComponentParameter(4, "Value", Value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, ValueChanged));
        builder.AddComponentParameter(6, "Disabled", IsEffectivelyDisabled);
        builder.AddComponentParameter(7, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(8, "Required", Required);
        builder.AddComponentParameter(9, "CheckedMessage", CheckedMessage);
        builder.AddComponentParameter(10, "UncheckedMessage", UncheckedMessage);
        // ChildContent wins over Label; if both are missing the switch gets an empty content
        // fragment.
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
        {
            if (ChildContent is not null)
            {
                content.AddContent(12, ChildContent);
            }
            else if (!string.IsNullOrWhiteSpace(Label))
            {
                content.AddContent(13, Label);
            }
        }));
        builder.CloseComponent();

        // An error flag without text, or text without the flag, shows nothing below the switch,
        // although the has-error class still follows HasError alone.
        if (HasError && !string.IsNullOrWhiteSpace(ErrorText))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "neo-toggle-error");
            builder.AddContent(16, ErrorText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
