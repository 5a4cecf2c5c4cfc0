/*
 * Renders a FluentRadioGroup<TValue> inside a wrapper div, with one FluentRadio<TValue> per entry
 * of Options. Group settings pass straight through, and the group's ValueChanged is wired to this
 * component's ValueChanged, so picking a radio reports that option's Value to the parent. Each
 * radio shows a label span and, when present, a description span.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public class NeoRadioGroup<TValue> : ComponentBase
{
    [Parameter]
    public TValue? Value { get; set; }

    [Parameter]
    public EventCallback<TValue?> ValueChanged { get; set; }

    /// <summary>
    /// Enumerated on every render; null renders an empty group.
    /// </summary>
    [Parameter]
    public IEnumerable<NeoRadioOption<TValue>>? Options { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Cascaded lock from an ancestor; with Disabled it disables the whole group, apart from each
    /// option's own Disabled flag.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public string? Name { get; set; }

    [Parameter]
    public Orientation Orientation { get; set; } = Orientation.Vertical;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Class is appended by plain concatenation, e.g. "compact" gives "neo-radio-group-shell
        // compact".
        builder.AddAttribute(1, "class", "neo-radio-group-shell " + Class);
        builder.AddAttribute(2, "style", Style);

        builder.OpenComponent<FluentRadioGroup<TValue>>(3);
        builder.AddComponentParameter(4, "Value", Value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, ValueChanged));
        builder.AddComponentParameter(6, "Orientation", Orientation);
        builder.AddComponentParameter(7, "Disabled", IsEffectivelyDisabled);
        builder.AddComponentParameter(8, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(9, "Name", Name);
        builder.AddComponentParameter(10, "Required", Required);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(groupBuilder =>
        {
            // Each pass of the loop reuses sequence numbers 12 to 21, as repeated content from one
            // source position should.
            foreach (var option in Options ?? Enumerable.Empty<NeoRadioOption<TValue>>())
            {
                groupBuilder.OpenComponent<FluentRadio<TValue>>(12);
                groupBuilder.AddComponentParameter(13, "Value", option.Value);
                // The per-option flag adds to the group-level Disabled passed above.
                groupBuilder.AddComponentParameter(14, "Disabled", option.Disabled);
                groupBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    optionBuilder.OpenElement(16, "span");
                    optionBuilder.AddAttribute(17, "class", "neo-radio-option-label");
                    optionBuilder.AddContent(18, option.Label);
                    optionBuilder.CloseElement();

                    // Emitted only for a non-blank Description, so such options render just the
                    // label.
                    if (!string.IsNullOrWhiteSpace(option.Description))
                    {
                        optionBuilder.OpenElement(19, "span");
                        optionBuilder.AddAttribute(20, "class", "neo-radio-option-description");
                        optionBuilder.AddContent(21, option.Description);
                        optionBuilder.CloseElement();
                    }
                }));
                groupBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
