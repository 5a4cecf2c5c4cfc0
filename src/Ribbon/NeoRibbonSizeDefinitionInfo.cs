namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// What a <see cref="NeoRibbonSizeDefinition"/> holds: the fewest and most controls, the rows it
/// lays them out in, whether one of them must be a check box, and the structural control family
/// it is built around (null for plain buttons and inputs).
/// </summary>
public sealed record NeoRibbonSizeDefinitionInfo(
    int MinimumControls,
    int MaximumControls,
    int Rows,
    bool ContainsCheckBox = false,
    NeoRibbonLayoutControlFamily? LayoutControlFamily = null);
