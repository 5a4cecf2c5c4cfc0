/*
 * Wraps the Fluent UI time picker, passing the component's parameters straight through and
 * forwarding ValueChanged so the parent's binding receives each picked time. The one value it
 * derives is the disabled flag, which also turns on when an ancestor cascades a "NeoLocked" value
 * of true, so a surrounding container can lock all such fields at once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public class NeoTimeField : ComponentBase
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public DateTime? Value { get; set; }
    [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Matched by name, so only a cascading value registered as "NeoLocked" reaches it; with no
    /// such ancestor it stays false.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")] public bool InheritedLocked { get; set; }
    /// <summary>
    /// True if either the field's own Disabled or the inherited lock is set, so Disabled=false
    /// cannot override a lock from an ancestor.
    /// </summary>
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public Microsoft.FluentUI.AspNetCore.Components.FluentInputAppearance Appearance { get; set; } = Microsoft.FluentUI.AspNetCore.Components.FluentInputAppearance.Filled;
    [Parameter] public Microsoft.FluentUI.AspNetCore.Components.TimeDisplay TimeDisplay { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? AriaInvalid { get; set; }
    [Parameter] public string? AriaDescribedBy { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentTimePicker>(0);
        builder.AddComponentParameter(1, "Id", Id);
        builder.AddComponentParameter(2, "Value", Value);
        // The parent's callback is passed on, so this wrapper keeps no copy of the time and shows
        // whatever Value the parent sends back.
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, ValueChanged));
        builder.AddComponentParameter(4, "Label", Label);
        builder.AddComponentParameter(5, "Placeholder", Placeholder);
        builder.AddComponentParameter(6, "Disabled", IsEffectivelyDisabled);
        builder.AddComponentParameter(7, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(8, "Required", Required);
        builder.AddComponentParameter(9, "Appearance", Appearance);
        builder.AddComponentParameter(10, "TimeDisplay", TimeDisplay);
        builder.AddComponentParameter(11, "Style", Style);
        // The ARIA values are passed under their HTML attribute names rather than as typed picker
        // parameters.
        builder.AddComponentParameter(12, "aria-invalid", AriaInvalid);
        builder.AddComponentParameter(13, "aria-describedby", AriaDescribedBy);
        builder.AddComponentParameter(14, "Class", Class);
        builder.CloseComponent();
    }
}
