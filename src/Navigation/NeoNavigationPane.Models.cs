/*
 * Five navigation entry kinds; Item is the zero value, so it is the default.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

// ===== Shared Enums =====

public enum NeoNavItemType
{
    Item,
    Group,
    Separator,
    Header,
    FooterItem
}
