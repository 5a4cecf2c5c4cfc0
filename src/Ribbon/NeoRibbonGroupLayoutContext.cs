/*
 * Records one layout family per owner object and raises Changed when an owner's family is added or
 * replaced.
 */
namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Collects structural controls registered inside a ribbon group body.
/// </summary>
internal sealed class NeoRibbonGroupLayoutContext
{
    private readonly Dictionary<object, NeoRibbonLayoutControlFamily> _families = [];

    /// <summary>
    /// Returns a fresh copy on each read.
    /// </summary>
    internal IReadOnlyList<NeoRibbonLayoutControlFamily> Families => [.. _families.Values];

    internal event EventHandler? Changed;

    internal void Register(object owner, NeoRibbonLayoutControlFamily family)
    {
        // Re-registering the same family for an owner raises no Changed.
        if (_families.TryGetValue(owner, out var current) && current == family) return;
        _families[owner] = family;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
