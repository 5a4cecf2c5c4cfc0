/*
 * The two appearance choices for breadcrumbs: transparent or subtle.
 */
namespace SolleVo.UiKit.Blazor.Components.Navigation;

public enum BreadcrumbAppearance
{
    Transparent,
    Subtle
}
