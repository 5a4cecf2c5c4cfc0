/*
 * Navigation pane display mode and side; Push and Left are the zero defaults.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

public enum NeoNavigationPaneDisplayMode
{
    Push,
    Overlay
}

public enum NeoNavigationPanePosition
{
    Left,
    Right
}
