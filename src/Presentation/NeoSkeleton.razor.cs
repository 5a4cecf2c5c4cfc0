/*
 * Renders placeholder shapes while content loads, or nothing when Visible is false. The Line
 * variant draws Lines bars (at least one), the Rectangle variant one bar sized by Width and
 * Height, and the Circle variant one square box of CircleSize on both sides. When there are
 * several lines, the last one uses LastLineWidth so the block ends with a shorter line. Size
 * values are written into inline styles as given.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoSkeleton : ComponentBase
{
    [Parameter] public NeoSkeletonVariant Variant { get; set; } = NeoSkeletonVariant.Line;
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public int Lines { get; set; } = 1;
    [Parameter] public string Width { get; set; } = "100%";
    [Parameter] public string Height { get; set; } = "0.9rem";
    [Parameter] public string LastLineWidth { get; set; } = "68%";
    [Parameter] public string CircleSize { get; set; } = "1.8rem";
    [Parameter] public bool Animated { get; set; } = true;
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", SkeletonClass);
        builder.AddAttribute(2, "style", Style);
        for (var index = 0; index < RenderCount; index++)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", BuildItemClass());
            builder.AddAttribute(5, "style", BuildItemStyle(index));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Only the Line variant repeats; Lines of 0 or less still yields one line, and the other
    /// variants always yield a single item.
    /// </summary>
    private int RenderCount => Variant switch
    {
        NeoSkeletonVariant.Line => Math.Max(Lines, 1),
        _ => 1
    };

    private string SkeletonClass
    {
        get
        {
            // Each optional part carries its own leading space, so the pieces join without a
            // separator.
            var animatedClass = Animated ? " neo-skeleton-animated" : string.Empty;
            var variantClass = $" variant-{Variant.ToString().ToLowerInvariant()}";

            return string.IsNullOrWhiteSpace(Class)
                ? $"neo-skeleton{animatedClass}{variantClass}"
                : $"neo-skeleton{animatedClass}{variantClass} {Class}";
        }
    }

    private string BuildItemClass()
    {
        return Variant switch
        {
            NeoSkeletonVariant.Rectangle => "neo-skeleton-item neo-skeleton-item-rectangle",
            NeoSkeletonVariant.Circle => "neo-skeleton-item neo-skeleton-item-circle",
            _ => "neo-skeleton-item neo-skeleton-item-line"
        };
    }

    private string BuildItemStyle(int index)
    {
        return Variant switch
        {
            NeoSkeletonVariant.Rectangle => $"width: {Width}; height: {Height};",
            NeoSkeletonVariant.Circle => $"width: {CircleSize}; height: {CircleSize};",
            _ => $"width: {ResolveLineWidth(index)}; height: {Height};"
        };
    }

    /// <summary>
    /// With Lines = 3, the widths are 100%, 100% and 68%; a single line keeps the full Width rather
    /// than LastLineWidth.
    /// </summary>
    private string ResolveLineWidth(int index)
    {
        if (RenderCount <= 1) return Width;
        return index == RenderCount - 1 ? LastLineWidth : Width;
    }
}
