/*
 * Renders an empty-state block whose CSS classes combine a size class picked from free-text Size
 * with an optional caller class.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public partial class NeoEmptyState : ComponentBase
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? ActionsContent { get; set; }

    [Parameter]
    public string Size { get; set; } = "Medium";

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    private string EmptyStateClass
    {
        get
        {
            // Matching is case-insensitive: "Small" or "sm" gives size-sm, "LG" gives size-lg, and
            // null, "Medium" or any unknown text gives size-md.
            var sizeClass = Size?.ToLowerInvariant() switch
            {
                "small" or "sm" => "size-sm",
                "large" or "lg" => "size-lg",
                _ => "size-md"
            };

            var classes = $"neo-empty-state {sizeClass}";
            return string.IsNullOrWhiteSpace(Class) ? classes : $"{classes} {Class}";
        }
    }
}
