/*
 * A ribbon drop-down button that takes its label, icon and disabled state from an optional
 * command, falling back to its own parameters. Its menu is built from MenuCommands when any are
 * given, and from MenuItems otherwise. It reports itself to an enclosing application menu on each
 * parameter update and tells that menu when its flyout opens.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Actions;
using System.Collections.Generic;
using System.Linq;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public partial class NeoRibbonDropDownButton : ComponentBase
{
    [Parameter]
    public NeoRibbonCommand? Command { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string? IconName { get; set; }

    [Parameter]
    public IReadOnlyList<NeoRibbonCommand>? MenuCommands { get; set; }

    [Parameter]
    public IReadOnlyList<NeoMenuItem>? MenuItems { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [CascadingParameter]
    internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }

    private string? EffectiveLabel => Command?.Label ?? Label;
    /// <summary>
    /// A command resolves its icon with IconName as the fallback; without a command, the static
    /// resolver handles IconName alone.
    /// </summary>
    private string? EffectiveIconName => Command?.GetIconName(IconName) ?? NeoRibbonCommand.ResolveIconName(IconName);

    /// <summary>
    /// Any one of the three conditions disables the button.
    /// </summary>
    private bool IsDisabled => Disabled || Command?.Enabled == false || Command?.Visible == false;

    private IReadOnlyList<NeoMenuItem>? ResolvedMenuItems
    {
        get
        {
            // An empty MenuCommands list falls back to MenuItems just as null does.
            if (MenuCommands is null || MenuCommands.Count == 0)
            {
                return MenuItems;
            }

            // Rebuilt on every read. Hidden commands appear as disabled items rather than being
            // removed, and the header falls back to the command Id.
            return MenuCommands
                .Select(command => new NeoMenuItem
                {
                    Header = command.Label ?? command.Id,
                    Icon = command.GetIconName(),
                    Disabled = !command.Enabled || !command.Visible,
                    OnClick = EventCallback.Factory.Create<MouseEventArgs>(
                        this,
                        (MouseEventArgs _) => command.ExecuteAsync(this))
                })
                .ToArray();
        }
    }

    protected override void OnParametersSet()
    {
        // Reported on every parameter update, not only the first.
        ApplicationMenuContext?.ReportControl(
            nameof(NeoRibbonDropDownButton),
            true);
    }

    private void NotifyFlyoutOpened()
    {
        ApplicationMenuContext?.SetFlyoutOpen(true);
    }
}
