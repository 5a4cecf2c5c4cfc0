using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Avatar group.
/// </summary>
public class NeoAvatarGroup : ComponentBase
{
    /// <summary>
    /// Gets or sets the avatar items.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoAvatarGroupItem> Items { get; set; } = Array.Empty<NeoAvatarGroupItem>();

    /// <summary>
    /// Gets or sets the shared avatar size.
    /// </summary>
    [Parameter]
    public PersonaSize Size { get; set; } = PersonaSize.Medium;

    /// <summary>
    /// Gets or sets the group layout.
    /// </summary>
    [Parameter]
    public AvatarGroupLayout Layout { get; set; } = AvatarGroupLayout.Stack;

    /// <summary>
    /// Gets or sets the maximum number of visible avatars.
    /// </summary>
    [Parameter]
    public int MaxAvatars { get; set; } = 5;

    /// <summary>
    /// Gets or sets how overflow is represented.
    /// </summary>
    [Parameter]
    public AvatarGroupOverflowIndicator OverflowIndicator { get; set; } = AvatarGroupOverflowIndicator.Plus;

    /// <summary>
    /// Gets or sets the accessible group label.
    /// </summary>
    [Parameter]
    public string AriaLabel { get; set; } = "Avatar group";

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets inline styles.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Negative MaxAvatars is clamped to zero, so the group then shows no avatars and counts every
    /// item as overflow. With 7 items and MaxAvatars 5, the first five are shown.
    /// </summary>
    private IReadOnlyList<NeoAvatarGroupItem> VisibleItems => Items.Take(Math.Max(0, MaxAvatars)).ToList();

    /// <summary>
    /// Uses the same clamp as VisibleItems so both agree. Example: 7 items and MaxAvatars 5 give 2,
    /// while 3 items give 0 rather than a negative count.
    /// </summary>
    private int OverflowCount => Math.Max(0, Items.Count - Math.Max(0, MaxAvatars));

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", "group");
        builder.AddAttribute(4, "aria-label", AriaLabel);
        builder.AddMultipleAttributes(5, AdditionalAttributes);

        // VisibleItems builds a new list on each read, so it is read once here instead of inside
        // the loop.
        foreach (var item in VisibleItems)
        {
            builder.OpenComponent<NeoAvatar>(6);
            builder.AddComponentParameter(7, "Name", item.Name);
            builder.AddComponentParameter(8, "ImageUrl", item.ImageUrl);
            builder.AddComponentParameter(9, "ImageAlt", item.ImageAlt);
            builder.AddComponentParameter(10, "Presence", item.Presence);
            builder.AddComponentParameter(11, "Size", Size);
            // The pie layout always forces circular avatars and ignores each item's own Shape.
            builder.AddComponentParameter(12, "Shape", Layout == AvatarGroupLayout.Pie ? AvatarShape.Circular : item.Shape);
            builder.AddComponentParameter(13, "Color", item.Color);
            builder.CloseComponent();
        }

        // The marker is rendered only when items were cut off, so a group that fits shows nothing
        // extra.
        if (OverflowCount > 0)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "neo-avatar-group-overflow");
            builder.AddAttribute(16, "title", $"{OverflowCount} more");
            // Count mode shows the bare number, for example "2", while badge mode prefixes a plus
            // sign, for example "+2". The title text is the same in both modes.
            builder.AddContent(17, OverflowIndicator == AvatarGroupOverflowIndicator.Count ? OverflowCount.ToString() : $"+{OverflowCount}");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Blank entries are dropped so a null or whitespace Class leaves no stray separator. The
    /// layout enum name is lowercased, so Pie gives "layout-pie".
    /// </summary>
    private string GetClasses()
        => string.Join(" ", new[]
        {
            "neo-avatar-group",
            $"layout-{Layout.ToString().ToLowerInvariant()}",
            Class
        }.Where(x => !string.IsNullOrWhiteSpace(x)));
}
