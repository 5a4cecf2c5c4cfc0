/*
 * Builds a gallery item from a ribbon command, taking its label from the command's Label or Id and
 * its icon from IconName, while enablement follows the command.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// A Command Gallery item bound to a registered ribbon command.
/// </summary>
public sealed class NeoRibbonGalleryItem<TCommand>(
    TCommand command,
    string? categoryId = null,
    bool isSelected = false)
    : NeoRibbonGalleryItem(
        ResolveLabel(command),
        ResolveIcon(command),
        categoryId,
        isSelected)
{
    /// <summary>
    /// A null argument also fails the NeoRibbonCommand type test, so it throws the
    /// ArgumentException too.
    /// </summary>
    public TCommand Command { get; } = (command is NeoRibbonCommand
            ? command
            : throw new ArgumentException(
                "A Command Gallery item must reference a NeoRibbonCommand.",
                nameof(command)))
        ?? throw new ArgumentNullException(nameof(command));

    /// <summary>
    /// Read on each access, so the item follows the command's Enabled state.
    /// </summary>
    public override bool IsEnabled =>
        Command is NeoRibbonCommand registeredCommand && registeredCommand.Enabled;

    private static string ResolveLabel(TCommand command)
        => command is NeoRibbonCommand registeredCommand
            ? registeredCommand.Label ?? registeredCommand.Id
            : command?.ToString() ?? string.Empty;

    private static string? ResolveIcon(TCommand command)
        => (command as NeoRibbonCommand)?.IconName;
}
