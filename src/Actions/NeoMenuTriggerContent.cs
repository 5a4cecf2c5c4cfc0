namespace SolleVo.UiKit.Blazor.Components.Actions;

/// <summary>
/// Cross-axis alignment of the menu trigger content.
/// </summary>
public enum NeoMenuTriggerContentAlign
{
    Start,
    Center,
    End
}

/// <summary>
/// Flow direction of the menu trigger content.
/// </summary>
public enum NeoMenuTriggerContentDirection
{
    Row,
    Column
}

/// <summary>
/// Main-axis distribution of the menu trigger content.
/// </summary>
public enum NeoMenuTriggerContentJustify
{
    Start,
    Center,
    End,
    SpaceBetween
}

/// <summary>
/// Wrapping behavior of the menu trigger content.
/// </summary>
public enum NeoMenuTriggerContentWrap
{
    NoWrap,
    Wrap
}
