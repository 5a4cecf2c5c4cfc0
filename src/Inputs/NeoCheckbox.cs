/*
 * Wraps a FluentCheckbox in a wrapper div and binds it in one of two ways: a plain boolean
 * Value/ValueChanged pair, or a nullable CheckState/CheckStateChanged pair when ThreeState is set.
 * Both branches receive the same label content, effective disabled state, ARIA attributes, Class
 * and Style. The effective disabled state combines the local Disabled parameter with a lock
 * cascaded from an ancestor. After the checkbox, at most one message span is rendered: the error
 * text when HasError is set and text exists, otherwise the helper text.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>
/// Checkbox binario sobre <see cref="Microsoft.FluentUI.AspNetCore.Components.FluentCheckbox"/>
/// con soporte opcional <c>ThreeState</c>. Extiende la familia
/// <c>&lt;Neo*&gt;</c> con clases <c>neo-checkbox-wrapper</c>,
/// <c>neo-checkbox-helper</c> y <c>neo-checkbox-error</c> para llevar estado
/// pleno y descripción accesible.
/// </summary>
public class NeoCheckbox : ComponentBase
{
    /// <summary>
    /// Read only when ThreeState is false; in three-state mode CheckState carries the value
    /// instead.
    /// </summary>
    [Parameter] public bool Value { get; set; }
    [Parameter] public EventCallback<bool> ValueChanged { get; set; }

    /// <summary>
    /// Valor tri-state para el modo <c>ThreeState</c> (<c>true</c> = checked,
    /// <c>false</c> = unchecked, <c>null</c> = indeterminate).</summary>
    [Parameter] public bool? CheckState { get; set; }
    [Parameter] public EventCallback<bool?> CheckStateChanged { get; set; }

    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Cascaded by name from an ancestor; when true it disables the checkbox even if Disabled is
    /// false.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    /// <summary>
    /// Example: Disabled false with an ancestor cascading NeoLocked true yields true, so the inner
    /// checkbox is disabled and the wrapper gets the "disabled" class.
    /// </summary>
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Required { get; set; }

    /// <summary>Habilita el modo 3-estado.</summary>
    [Parameter] public bool ThreeState { get; set; }

    /// <summary>
    /// Orden del ciclo de estados en modo <c>ThreeState</c>.
    /// Default <c>false</c>.</summary>
    [Parameter] public bool ThreeStateOrderUncheckToIntermediate { get; set; }

    /// <summary>Se aplica solo en modo <c>ThreeState</c>.
    /// Default <c>true</c>.</summary>
    [Parameter] public bool ShowIndeterminate { get; set; } = true;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Dónde va el contenido respecto del indicador.
    /// <c>After</c> (default) o <c>Before</c>/<c>Start</c>/<c>Left</c>.</summary>
    [Parameter] public string LabelPosition { get; set; } = "After";
    /// <summary>
    /// Added to the wrapper's class list and also passed as Class to the inner FluentCheckbox, so
    /// it applies to both elements.
    /// </summary>
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Description { get; set; }

    /// <summary>Renderiza el estado de error visual.</summary>
    [Parameter] public bool HasError { get; set; }

    /// <summary>Mensaje de error a mostrar debajo del control cuando
    /// <see cref="HasError"/> es <c>true</c>.</summary>
    [Parameter] public string? ErrorText { get; set; }

    /// <summary>Texto auxiliar visible cuando no se muestra un error.</summary>
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public string? Tooltip { get; set; }

    /// <summary>Descripción accesible extra leída por lectores de
    /// pantalla (más allá del <see cref="Label"/>).</summary>
    [Parameter] public string? AriaDescription { get; set; }
    /// <summary>
    /// Unmatched attributes are splatted onto the wrapper div, not onto the inner checkbox.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter] public string? AriaInvalid { get; set; }
    [Parameter] public string? AriaDescribedBy { get; set; }

    /// <summary>
    /// ChildContent takes priority over Label, and the early return prevents both from rendering.
    /// When ChildContent is null and Label is empty or whitespace, nothing is emitted.
    /// </summary>
    private RenderFragment CheckboxContent => builder =>
    {
        if (ChildContent is not null)
        {
            builder.AddContent(0, ChildContent);
            return;
        }
        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.AddContent(1, Label);
        }
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetWrapperClasses());
        // aria-invalid and aria-describedby are written on the wrapper and are passed again to the
        // inner checkbox in both branches.
        builder.AddAttribute(2, "aria-invalid", AriaInvalid);
        builder.AddAttribute(3, "aria-describedby", AriaDescribedBy);
        // Splatted after the class attribute, so in Blazor a "class" entry in these attributes
        // replaces the computed wrapper classes (the last one wins).
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        // The two branches use disjoint sequence numbers (5–21 and 22–35), so switching ThreeState
        // makes the diff replace the inner component rather than reuse it.
        if (ThreeState)
        {
            builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCheckbox>(5);
            builder.AddComponentParameter(6, "ThreeState", true);
            builder.AddComponentParameter(7, "CheckState", CheckState);
            // The parent's callback is forwarded, and no local copy of CheckState is kept. The
            // parent has to bind CheckState for the new state to come back on the next render.
            builder.AddComponentParameter(8, "CheckStateChanged", EventCallback.Factory.Create<bool?>(this, CheckStateChanged));
            builder.AddComponentParameter(9, "ShowIndeterminate", ShowIndeterminate);
            builder.AddComponentParameter(10, "ThreeStateOrderUncheckToIntermediate", ThreeStateOrderUncheckToIntermediate);
            builder.AddComponentParameter(11, "Disabled", IsEffectivelyDisabled);
            builder.AddComponentParameter(12, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(13, "Required", Required);
            builder.AddComponentParameter(14, "title", Tooltip);
            builder.AddComponentParameter(15, "aria-description", AriaDescription);
            builder.AddComponentParameter(16, "aria-invalid", AriaInvalid);
            builder.AddComponentParameter(17, "aria-describedby", AriaDescribedBy);
            builder.AddComponentParameter(18, "Class", Class);
            builder.AddComponentParameter(19, "Style", Style);
            // The nested fragment places CheckboxContent inside the checkbox as its label content.
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(inner => inner.AddContent(21, CheckboxContent)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCheckbox>(22);
            builder.AddComponentParameter(23, "Value", Value);
            builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<bool>(this, ValueChanged));
            builder.AddComponentParameter(25, "Disabled", IsEffectivelyDisabled);
            builder.AddComponentParameter(26, "ReadOnly", ReadOnly);
            builder.AddComponentParameter(27, "Required", Required);
            builder.AddComponentParameter(28, "title", Tooltip);
            builder.AddComponentParameter(29, "aria-description", AriaDescription);
            builder.AddComponentParameter(30, "aria-invalid", AriaInvalid);
            builder.AddComponentParameter(31, "aria-describedby", AriaDescribedBy);
            builder.AddComponentParameter(32, "Class", Class);
            builder.AddComponentParameter(33, "Style", Style);
            builder.AddComponentParameter(34, "ChildContent", (RenderFragment)(inner => inner.AddContent(35, CheckboxContent)));
            builder.CloseComponent();
        }

        // The error takes precedence only when it has text. With HasError true but a blank
        // ErrorText, helper text is shown if present, while the wrapper still gets "has-error".
        if (HasError && !string.IsNullOrWhiteSpace(ErrorText))
        {
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "neo-checkbox-error");
            builder.AddContent(38, ErrorText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(HelperText))
        {
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "neo-checkbox-helper");
            builder.AddContent(41, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Example: HasError true, Disabled true, LabelPosition "left" and Class "x" give
    /// "neo-checkbox-wrapper has-error disabled label-before x".
    /// </summary>
    private string GetWrapperClasses()
    {
        var classes = new List<string> { "neo-checkbox-wrapper" };
        if (HasError) classes.Add("has-error");
        if (IsEffectivelyDisabled) classes.Add("disabled");
        if (ReadOnly) classes.Add("readonly");
        if (IsLabelBefore) classes.Add("label-before");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }

    /// <summary>
    /// The match is case-insensitive. Any other value, including the default "After", keeps the
    /// content after the indicator.
    /// </summary>
    private bool IsLabelBefore =>
        LabelPosition.Equals("Before", StringComparison.OrdinalIgnoreCase) ||
        LabelPosition.Equals("Start", StringComparison.OrdinalIgnoreCase) ||
        LabelPosition.Equals("Left", StringComparison.OrdinalIgnoreCase);

}
