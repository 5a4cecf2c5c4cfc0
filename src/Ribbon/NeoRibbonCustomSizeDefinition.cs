/*
 * Bundles a named set of Large, Medium and Small group size definitions and returns the one
 * matching a requested control size.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Defines host-supplied Large, Medium, and Small SizeDefinitions for one registered structural family.
/// </summary>
public sealed class NeoRibbonCustomSizeDefinition
{
    /// <summary>
    /// Only the name is validated; a null or whitespace name throws ArgumentException, while the
    /// three definitions are stored as given.
    /// </summary>
    public NeoRibbonCustomSizeDefinition(
        string name,
        NeoRibbonGroupSizeDefinition large,
        NeoRibbonGroupSizeDefinition medium,
        NeoRibbonGroupSizeDefinition small)
    {
        Name = string.IsNullOrWhiteSpace(name)
            ? throw new ArgumentException("A custom SizeDefinition requires a name.", nameof(name))
            : name;
        Large = large;
        Medium = medium;
        Small = small;
    }

    public string Name { get; }
    public NeoRibbonGroupSizeDefinition Large { get; }
    public NeoRibbonGroupSizeDefinition Medium { get; }
    public NeoRibbonGroupSizeDefinition Small { get; }

    /// <summary>
    /// Any value other than Large or Medium, including an undefined enum value, falls through to
    /// Small.
    /// </summary>
    public NeoRibbonGroupSizeDefinition For(NeoRibbonControlSize size) => size switch
    {
        NeoRibbonControlSize.Large => Large,
        NeoRibbonControlSize.Medium => Medium,
        _ => Small
    };
}
