/*
 * Defines one top-level ribbon tab that registers itself with the cascading NeoRibbon, which draws
 * the tab strip. A missing Id, label or icon is filled in from alias parameters once at
 * initialization. After that the Id stays fixed, and later parameter updates re-register the tab
 * only when something shown in the strip changes. Disposal unregisters the tab.
 */
using Microsoft.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Presentation;
using SolleVo.UiKit.Blazor.Components.Ribbon;
using System;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// A top-level ribbon tab.
/// </summary>
public class NeoRibbonTab : ComponentBase, IDisposable
{
    private string? _registeredId;
    private NeoRibbonContextAvailability _lastStandaloneContextAvailability;
    /// <summary>
    /// The strip-visible values from the previous parameter pass. The field is null until the first
    /// pass, and that first pass only records the values.
    /// </summary>
    private (bool, string?, string?, string?, bool, NeoRibbonContextAvailability)? _lastStripState;

    [CascadingParameter] public NeoRibbon? Ribbon { get; set; }
    [CascadingParameter] internal NeoRibbonTabGroup? ContextualGroup { get; set; }

    internal ElementReference TabElement { get; set; }

    [Parameter] public string Id { get; set; } = string.Empty;
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? IconName { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public string? KeyTip { get; set; }
    [Parameter] public bool IsContextual { get; set; }
    [Parameter] public NeoRibbonContextAvailability ContextAvailability { get; set; }
    [Parameter] public NeoRibbonScalingPolicy ScalingPolicy { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Key { get; set; }
    [Parameter] public string? Header { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Description { get; set; }

    internal bool IsContextualTab => IsContextual || ContextualGroup is not null;
    /// <summary>
    /// A contextual tab whose effective availability is Hidden is invisible even when Visible is
    /// true. A non-contextual tab depends on Visible alone.
    /// </summary>
    internal bool IsVisible => Visible && (!IsContextualTab || EffectiveContextAvailability != NeoRibbonContextAvailability.Hidden);
    /// <summary>
    /// A contextual group's availability overrides the tab's own ContextAvailability.
    /// </summary>
    internal NeoRibbonContextAvailability EffectiveContextAvailability => ContextualGroup?.EffectiveAvailability ?? ContextAvailability;
    internal string? ContextualGroupId => ContextualGroup?.Id;
    internal string? ContextualGroupLabel => ContextualGroup?.Label;

    internal int ContextualAccentIndex => ContextualGroup?.EffectiveContextualAccentIndex ?? 0;
    /// <summary>
    /// Element ids are generated once per instance. They stay stable across renders and differ
    /// between two tabs that share an Id.
    /// </summary>
    internal string TabId { get; } = $"neo-ribbon-tab-{Guid.NewGuid():N}";
    internal string PanelId { get; } = $"neo-ribbon-panel-{Guid.NewGuid():N}";

    protected override void OnInitialized()
    {
        // Id falls back to Key and then to a new GUID, so the registered Id is never empty. Label
        // falls back to Header, then Title, then Id.
        if (string.IsNullOrEmpty(Id))
        {
            Id = Key ?? string.Empty;
        }

        if (string.IsNullOrEmpty(Id))
        {
            Id = Guid.NewGuid().ToString("N");
        }

        if (string.IsNullOrEmpty(Label))
        {
            Label = Header ?? Title ?? Id;
        }

        if (string.IsNullOrWhiteSpace(IconName))
        {
            IconName = Icon;
        }

        // Seeds the last availability, so a tab that starts out Active is not treated as newly
        // activated in the first OnParametersSet.
        _lastStandaloneContextAvailability = ContextAvailability;
        Ribbon?.RegisterTab(this);
        _registeredId = Id;
    }

    protected override void OnParametersSet()
    {
        // If a later pass sets Id back to empty, the registered value is restored instead of
        // throwing.
        if (_registeredId is not null && string.IsNullOrEmpty(Id))
        {
            Id = _registeredId;
        }

        if (_registeredId is not null && !string.Equals(Id, _registeredId, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("NeoRibbonTab.Id cannot change after the tab has been registered. Remove and recreate the tab instead.");
        }

        // A standalone contextual tab that becomes Active is activated through the
        // ribbon, so the ribbon stays the single owner of the active tab.
        if (ContextualGroup is null
            && IsContextual
            && ContextAvailability == NeoRibbonContextAvailability.Active
            && _lastStandaloneContextAvailability != NeoRibbonContextAvailability.Active)
        {
            Ribbon?.ActivateStandaloneContextualTab(this);
        }

        _lastStandaloneContextAvailability = ContextAvailability;

        // The tab strip is drawn by the ribbon, so a change it shows makes the ribbon render again
        // now (re-registering the same tab only does that); unchanged values do not, or each
        // ribbon render would start another.
        var stripState = (Visible, Label, IconName, KeyTip, IsContextual, ContextAvailability);
        // The tuples compare element by element, with strings compared ordinally. Changing Label
        // from "Home" to "Start" re-registers the tab once; passing the same values again does
        // nothing.
        if (_lastStripState is { } last && last != stripState)
        {
            Ribbon?.RegisterTab(this);
        }

        _lastStripState = stripState;
    }

    public void Dispose()
    {
        // Without a cascading ribbon there was no registration, so nothing is undone.
        Ribbon?.UnregisterTab(this);
    }
}
