using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Defines where a Ribbon-owned quick access toolbar is rendered. TitleBar is the default position
/// because it is declared first.
/// </summary>
public enum NeoRibbonQuickAccessPosition
{
    /// <summary>
    /// The quick access toolbar belongs to the global title bar region.
    /// </summary>
    TitleBar,

    /// <summary>
    /// The quick access toolbar sits in its own row below the ribbon.
    /// </summary>
    BelowRibbon
}

/// <summary>
/// NotAvailable is the default, so contextual tabs are hidden unless set.
/// </summary>
public enum NeoRibbonContextAvailability
{
    NotAvailable,
    Available,
    Active,

    /// <summary>
    /// The same value as <see cref="NotAvailable"/>, under the name the ribbon reads.
    /// </summary>
    Hidden = NotAvailable
}

public enum NeoRibbonLayoutControlFamily
{
    Button,
    Input,
    CheckBox,
    FontControl,
    InRibbonGallery,
    ControlGroup
}

/// <summary>
/// Declared largest to smallest; Popup is the most collapsed size. Large is 0, so it stays the
/// default size.
/// </summary>
public enum NeoRibbonControlSize
{
    ExtraLarge = -1,
    Large,
    Medium,
    Small,
    Popup
}

public enum NeoRibbonGalleryType
{
    Items,
    Commands,

    /// <summary>
    /// The same value as <see cref="Items"/>: a gallery of values.
    /// </summary>
    Values = Items
}

public enum NeoRibbonGalleryLayout
{
    Flow,
    Vertical
}

/// <summary>
/// Large is not relevant here; OneButton is the default definition because it is declared first.
/// </summary>
public enum NeoRibbonSizeDefinition
{
    OneButton,
    TwoButtons,
    ThreeButtons,
    ThreeButtonsOneBigAndTwoSmall,
    ThreeButtonsAndOneCheckBox,
    FourButtons,
    FiveButtons,
    FiveOrSixButtons,
    SixButtons,
    SixButtonsTwoColumns,
    SevenButtons,
    EightButtonsLastThreeSmall,
    NineButtons,
    TenButtons,
    ElevenButtons,
    OneFontControl,
    OneInRibbonGallery,
    InRibbonGalleryAndBigButton,
    InRibbonGalleryAndButtonsGalleryScalesFirst,
    ButtonGroups,
    ButtonGroupsAndInputs,
    BigButtonsAndSmallButtonsOrInputs
}
