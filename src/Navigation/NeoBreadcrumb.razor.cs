/*
 * Four breadcrumb sizes; Small, declared first, is the zero default.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

public enum BreadcrumbSize
{
    Small,
    Medium,
    Large,
    ExtraLarge
}
