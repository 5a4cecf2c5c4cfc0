/*
 * Declares a contextual tab group and keeps it registered with the surrounding ribbon while it
 * exists. It registers with the cascaded NeoRibbon on initialization and with the cascaded
 * NeoRibbonContext on its first parameter set. After that, it mirrors changes of the
 * ContextAvailability parameter into the context, and Dispose undoes both registrations. Its
 * children receive this instance as a fixed cascading value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolleVo.UiKit.Blazor.Components.Layout;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Define un grupo contextual lógico dentro de <see cref="NeoRibbon"/>.
/// </summary>
public class NeoRibbonTabGroup : ComponentBase, IDisposable
{
    private int? _assignedAccentIndex;
    private bool _registered;
    private NeoRibbonContextAvailability _lastParameterAvailability;

    [CascadingParameter] internal NeoRibbonContext? RibbonContext { get; set; }
    [CascadingParameter] internal NeoRibbon? Ribbon { get; set; }
    [Parameter] public string Id { get; set; } = string.Empty;
    [Parameter] public string? Label { get; set; }
    [Parameter] public NeoRibbonContextAvailability ContextAvailability { get; set; }
    [Parameter] public int AccentIndex { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Description { get; set; }
    /// <summary>
    /// An index assigned by the ribbon overrides the parameter. Either way, the value is folded
    /// into 0–4 even when negative: -7 % 5 is -2, adding 5 gives 3, and % 5 keeps 3; 12 gives 2.
    /// </summary>
    private int EffectiveAccentIndex => _assignedAccentIndex ?? (AccentIndex % 5 + 5) % 5;
    /// <summary>
    /// The context's availability wins; the parameter applies only when no context is cascaded.
    /// </summary>
    internal NeoRibbonContextAvailability EffectiveAvailability => RibbonContext?.GetContextAvailability(Id) ?? ContextAvailability;
    internal int EffectiveContextualAccentIndex => EffectiveAccentIndex;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment content = contentBuilder => contentBuilder.AddContent(4, ChildContent);

        builder.OpenComponent<CascadingValue<NeoRibbonTabGroup>>(0);
        builder.AddComponentParameter(1, "Value", this);
        // IsFixed means descendants receive this instance once and are not notified of later
        // changes.
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        if (string.IsNullOrWhiteSpace(Id))
        {
            // A blank Id is replaced with a unique one because the Id is the key for registering
            // and unregistering with the context.
            Id = $"contextual-{Guid.NewGuid():N}";
        }

        _lastParameterAvailability = ContextAvailability;
        Ribbon?.RegisterContextualGroup(this);
    }

    protected override void OnParametersSet()
    {
        if (RibbonContext is null)
        {
            return;
        }

        if (!_registered)
        {
            RibbonContext.RegisterContextualGroup(Id, ContextAvailability);
            _registered = true;
        }
        else if (_lastParameterAvailability != ContextAvailability)
        {
            RibbonContext.SetContextAvailability(Id, ContextAvailability);
        }

        _lastParameterAvailability = ContextAvailability;
    }

    internal void AssignAccentIndex(int index) => _assignedAccentIndex = (index % 5 + 5) % 5;

    public void Dispose()
    {
        // Only a group that registered with the context is removed from it; unregistering from the
        // ribbon is always attempted.
        if (_registered)
        {
            RibbonContext?.UnregisterContextualGroup(Id);
        }

        Ribbon?.UnregisterContextualGroup(this);
    }
}
