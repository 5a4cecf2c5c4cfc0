using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Badge component for labels, statuses and compact indicators.
/// </summary>
public class NeoBadge : ComponentBase
{
    /// <summary>
    /// Gets or sets the visual appearance of the badge.
    /// </summary>
    [Parameter]
    public NeoBadgeAppearance Appearance { get; set; } = NeoBadgeAppearance.Tint;

    /// <summary>
    /// Gets or sets the semantic color of the badge.
    /// </summary>
    [Parameter]
    public NeoBadgeColor Color { get; set; } = NeoBadgeColor.Neutral;

    /// <summary>
    /// Gets or sets the size of the badge.
    /// </summary>
    [Parameter]
    public NeoBadgeSize BadgeSize { get; set; } = NeoBadgeSize.Medium;

    /// <summary>
    /// Gets or sets the badge shape.
    /// </summary>
    [Parameter]
    public NeoBadgeShape Shape { get; set; } = NeoBadgeShape.Circular;

    /// <summary>
    /// Gets or sets an optional icon.
    /// </summary>
    [Parameter]
    public RenderFragment? Icon { get; set; }

    /// <summary>
    /// Gets or sets the icon position.
    /// </summary>
    [Parameter]
    public IconPosition IconPosition { get; set; } = IconPosition.Before;

    /// <summary>
    /// Gets or sets a value indicating whether the badge can be clicked.
    /// </summary>
    [Parameter]
    public bool IsInteractive { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the badge uses inverted contrast.
    /// </summary>
    [Parameter]
    public bool IsInverted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the badge has emphasized visual contrast.
    /// </summary>
    [Parameter]
    public bool IsEmphasized { get; set; }

    /// <summary>
    /// Gets or sets the badge content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Occurs when the badge is clicked.
    /// </summary>
    [Parameter]
    public EventCallback Click { get; set; }

    /// <summary>
    /// Gets or sets inline styles.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets a description of the badge.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        // The click handler is always attached, even when the badge is not interactive. OnClick is
        // what ignores clicks in that case.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // A null value makes Blazor omit the attribute, so role and tabindex appear only on
        // interactive badges. That keeps static badges out of the tab order.
        builder.AddAttribute(5, "role", IsInteractive ? "button" : null);
        // The cast to object is needed because the two branches of the conditional are otherwise
        // an int and a null.
        builder.AddAttribute(6, "tabindex", IsInteractive ? (object)0 : null);

        // The icon is rendered before or after ChildContent depending on IconPosition.
        if (Icon is not null && IconPosition == IconPosition.Before)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "neo-badge-icon");
            builder.AddContent(9, Icon);
            builder.CloseElement();
        }

        builder.AddContent(10, ChildContent);

        if (Icon is not null && IconPosition == IconPosition.After)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "neo-badge-icon");
            builder.AddContent(13, Icon);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Click fires only while IsInteractive is true. A handler set on a non-interactive badge is
    /// never invoked.
    /// </summary>
    private async Task OnClick()
    {
        if (IsInteractive)
            await Click.InvokeAsync();
    }

    /// <summary>
    /// Sizes and shapes that no case names fall back to medium and circular. Color and appearance
    /// use their lowercased enum names, so Neutral gives "color-neutral".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-badge",
            $"color-{Color.ToString().ToLowerInvariant()}",
            $"appearance-{ResolveAppearance().ToString().ToLowerInvariant()}",
            BadgeSize switch
            {
                NeoBadgeSize.Tiny => "size-tiny",
                NeoBadgeSize.ExtraSmall => "size-extra-small",
                NeoBadgeSize.Small => "size-small",
                NeoBadgeSize.Large => "size-large",
                NeoBadgeSize.ExtraLarge => "size-extra-large",
                _ => "size-medium"
            },
            Shape switch
            {
                NeoBadgeShape.Rounded => "shape-rounded",
                NeoBadgeShape.Square => "shape-square",
                _ => "shape-circular"
            }
        };

        // Any IconPosition other than Before is treated as after.
        if (Icon is not null)
            classes.Add(IconPosition == IconPosition.Before ? "has-icon-before" : "has-icon-after");

        if (IsInteractive)
            classes.Add("is-interactive");

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    /// <summary>
    /// IsEmphasized takes precedence over IsInverted, and both override Appearance. When both flags
    /// are set, the result is Filled.
    /// </summary>
    private NeoBadgeAppearance ResolveAppearance()
    {
        if (IsEmphasized)
            return NeoBadgeAppearance.Filled;

        if (IsInverted)
            return NeoBadgeAppearance.Outline;

        return Appearance;
    }
}
