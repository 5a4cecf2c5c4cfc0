/*
 * Maps each ribbon size definition to a fixed layout descriptor and to a CSS-style key built from
 * the enum name. Get is a pure lookup through a switch, and CssKey reshapes the value's name text.
 * Neither keeps any state, so they can be called in any order.
 */
namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public static class NeoRibbonSizeDefinitionCatalog
{
    /// <summary>
    /// Each call returns a new descriptor. In every row the second number is at least the first,
    /// and definitions with no upper bound use int.MaxValue there. Only the check-box and
    /// layout-family rows set the optional named values; the rest keep their defaults.
    /// </summary>
    public static NeoRibbonSizeDefinitionInfo Get(NeoRibbonSizeDefinition definition)
    {
        // A value outside the named members, such as an integer cast to the enum, reaches the
        // discard arm and throws ArgumentOutOfRangeException.
        return definition switch
        {
            NeoRibbonSizeDefinition.OneButton => new NeoRibbonSizeDefinitionInfo(1, 1, 1),
            NeoRibbonSizeDefinition.TwoButtons => new NeoRibbonSizeDefinitionInfo(2, 2, 1),
            NeoRibbonSizeDefinition.ThreeButtons => new NeoRibbonSizeDefinitionInfo(3, 3, 1),
            NeoRibbonSizeDefinition.ThreeButtonsOneBigAndTwoSmall => new NeoRibbonSizeDefinitionInfo(3, 3, 2),
            NeoRibbonSizeDefinition.ThreeButtonsAndOneCheckBox => new NeoRibbonSizeDefinitionInfo(4, 4, 2, ContainsCheckBox: true),
            NeoRibbonSizeDefinition.FourButtons => new NeoRibbonSizeDefinitionInfo(4, 4, 2),
            NeoRibbonSizeDefinition.FiveButtons => new NeoRibbonSizeDefinitionInfo(5, 5, 2),
            NeoRibbonSizeDefinition.FiveOrSixButtons => new NeoRibbonSizeDefinitionInfo(5, 6, 2),
            NeoRibbonSizeDefinition.SixButtons => new NeoRibbonSizeDefinitionInfo(6, 6, 2),
            NeoRibbonSizeDefinition.SixButtonsTwoColumns => new NeoRibbonSizeDefinitionInfo(6, 6, 2),
            NeoRibbonSizeDefinition.SevenButtons => new NeoRibbonSizeDefinitionInfo(7, 7, 2),
            NeoRibbonSizeDefinition.EightButtonsLastThreeSmall => new NeoRibbonSizeDefinitionInfo(8, 8, 3),
            NeoRibbonSizeDefinition.NineButtons => new NeoRibbonSizeDefinitionInfo(9, 9, 3),
            NeoRibbonSizeDefinition.TenButtons => new NeoRibbonSizeDefinitionInfo(10, 10, 3),
            NeoRibbonSizeDefinition.ElevenButtons => new NeoRibbonSizeDefinitionInfo(11, 11, 3),
            NeoRibbonSizeDefinition.OneFontControl => new NeoRibbonSizeDefinitionInfo(1, 1, 1, LayoutControlFamily: NeoRibbonLayoutControlFamily.FontControl),
            NeoRibbonSizeDefinition.OneInRibbonGallery => new NeoRibbonSizeDefinitionInfo(1, 1, 1, LayoutControlFamily: NeoRibbonLayoutControlFamily.InRibbonGallery),
            NeoRibbonSizeDefinition.InRibbonGalleryAndBigButton => new NeoRibbonSizeDefinitionInfo(2, 2, 2, LayoutControlFamily: NeoRibbonLayoutControlFamily.InRibbonGallery),
            NeoRibbonSizeDefinition.InRibbonGalleryAndButtonsGalleryScalesFirst => new NeoRibbonSizeDefinitionInfo(2, 4, 2, LayoutControlFamily: NeoRibbonLayoutControlFamily.InRibbonGallery),
            NeoRibbonSizeDefinition.ButtonGroups => new NeoRibbonSizeDefinitionInfo(1, int.MaxValue, 2, LayoutControlFamily: NeoRibbonLayoutControlFamily.ControlGroup),
            NeoRibbonSizeDefinition.ButtonGroupsAndInputs => new NeoRibbonSizeDefinitionInfo(2, int.MaxValue, 2),
            NeoRibbonSizeDefinition.BigButtonsAndSmallButtonsOrInputs => new NeoRibbonSizeDefinitionInfo(2, int.MaxValue, 2),
            _ => throw new ArgumentOutOfRangeException(nameof(definition), definition, "Unknown Ribbon size definition.")
        };
    }

    /// <summary>
    /// Builds a lowercase hyphenated key, so ThreeButtonsAndOneCheckBox becomes
    /// three-buttons-and-one-check-box.
    /// </summary>
    public static string CssKey(NeoRibbonSizeDefinition definition)
    {
        // The first character is only lowercased, so the key never starts with a hyphen, and each
        // later uppercase letter gets one in front. A value with no name formats as digits, which
        // pass through unchanged.
        return string.Concat(definition.ToString().Select((character, index) =>
            index > 0 && char.IsUpper(character)
                ? $"-{char.ToLowerInvariant(character)}"
                : char.ToLowerInvariant(character).ToString()));
    }
}
