namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Describes a command added to Quick Access and whether it is checked by default.
/// </summary>
public sealed class NeoRibbonQuickAccessItem(
    NeoRibbonCommand command,
    bool isCheckedByDefault = false)
{
    /// <summary>
    /// A null command throws at construction.
    /// </summary>
    public NeoRibbonCommand Command { get; } = command
        ?? throw new ArgumentNullException(nameof(command));

    public bool IsCheckedByDefault { get; } = isCheckedByDefault;
}
