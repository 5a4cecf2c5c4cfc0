using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// TitleBar is the default position because it is declared first.
/// </summary>
public enum NeoRibbonQuickAccessPosition
{
    TitleBar,
    BelowRibbon
}

/// <summary>
/// NotAvailable is the default, so contextual tabs are hidden unless set.
/// </summary>
public enum NeoRibbonContextAvailability
{
    NotAvailable,
    Available,
    Active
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
/// Declared largest to smallest; Popup is the most collapsed size.
/// </summary>
public enum NeoRibbonControlSize
{
    Large,
    Medium,
    Small,
    Popup
}

public enum NeoRibbonGalleryType
{
    Items,
    Commands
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
