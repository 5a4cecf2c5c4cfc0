using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Tab item for NeoFormTab (horizontal tabs with panels).
/// </summary>
/// <param name="Id">Unique tab identifier.</param>
/// <param name="Label">Tab label.</param>
/// <param name="Icon">Optional Fluent UI icon name (e.g., "Person", "Home").</param>
/// <param name="HasError">Error indicator.</param>
/// <param name="Disabled">Whether the tab is disabled.</param>
/// <param name="Content">Content to render when tab is active.</param>
public sealed record NeoFormTabItem(
    string Id,
    string Label,
    string? Icon = null,
    bool HasError = false,
    bool Disabled = false,
    RenderFragment? Content = null);
