using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Navigation item for NeoFormNav (vertical with panels).
/// </summary>
/// <param name="Key">Unique navigation key.</param>
/// <param name="Text">Display text.</param>
/// <param name="Icon">Optional Fluent UI icon name (e.g., "Person", "Home").</param>
/// <param name="HasError">Error indicator.</param>
/// <param name="IsComplete">Completion indicator.</param>
/// <param name="SecondaryText">Optional secondary text shown below the primary text.</param>
/// <param name="IconUrl">Optional URL for a custom icon image.</param>
/// <param name="PanelId">ID of the panel to show when this item is selected.</param>
public sealed record NeoFormNavItem(
    string Key,
    string Text,
    string? Icon = null,
    bool HasError = false,
    bool IsComplete = false,
    string? SecondaryText = null,
    string? IconUrl = null,
    string? PanelId = null);
