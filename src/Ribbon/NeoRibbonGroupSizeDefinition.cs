namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// One size of a custom group layout: the grid cell, image size and label visibility of each
/// named control. <see cref="NeoRibbonNamedControl"/> places its content in the cell of its Name.
/// </summary>
public sealed class NeoRibbonGroupSizeDefinition
{
    /// <summary>
    /// A ribbon group holds at most three rows, the most any built-in SizeDefinition uses.
    /// </summary>
    public const int MaximumRows = 3;

    /// <summary>
    /// Throws for a blank or repeated control name, a row outside 1 to 3 or a column below 1.
    /// </summary>
    public NeoRibbonGroupSizeDefinition(params NeoRibbonGroupSizeDefinitionControl[] controls)
    {
        var names = new HashSet<string>(StringComparer.Ordinal);
        foreach (var control in controls)
        {
            if (string.IsNullOrWhiteSpace(control.Name) || !names.Add(control.Name))
                throw new ArgumentException($"Each control of a SizeDefinition needs a unique name; '{control.Name}' is blank or repeated.", nameof(controls));
            if (control.Row is < 1 or > MaximumRows || control.Column < 1)
                throw new ArgumentException($"Control '{control.Name}' is placed at row {control.Row}, column {control.Column}; rows run from 1 to {MaximumRows} and columns from 1.", nameof(controls));
        }

        Controls = controls;
    }

    public IReadOnlyList<NeoRibbonGroupSizeDefinitionControl> Controls { get; }
}

/// <summary>
/// Where a named control sits in a custom group layout, 1-based, and how it shows.
/// </summary>
public sealed record NeoRibbonGroupSizeDefinitionControl(
    string Name,
    int Row,
    int Column,
    NeoRibbonControlSize ImageSize = NeoRibbonControlSize.Large,
    bool IsLabelVisible = true);
