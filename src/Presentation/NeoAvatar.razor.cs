/*
 * Renders an avatar span whose content is chosen in priority order: an image when ImageUrl is set,
 * else the Icon fragment, else initials derived from Name. A badge span follows when there is a
 * presence or a Badge fragment. The class list is built from size, colour, shape, presence and
 * active settings, and the inline style merges an optional custom size with Style.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Display an avatar representing a user or object.
/// </summary>
public class NeoAvatar : ComponentBase
{
    [Parameter]
    public string? Name { get; set; }

    [Parameter]
    public string? ImageUrl { get; set; }

    [Parameter]
    public string? ImageAlt { get; set; }

    [Parameter]
    public AvatarColor Color { get; set; } = AvatarColor.Colorful;

    [Parameter]
    public PersonaSize Size { get; set; } = PersonaSize.Medium;

    [Parameter]
    public RenderFragment? Badge { get; set; }

    [Parameter]
    public PersonaPresence Presence { get; set; }

    [Parameter]
    public AvatarShape Shape { get; set; }

    [Parameter]
    public int? CustomSize { get; set; }

    [Parameter]
    public AvatarActive Active { get; set; }

    [Parameter]
    public AvatarActiveAppearance ActiveAppearance { get; set; }

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Takes the uppercased first letter of at most the first two space-separated words: "ada
    /// lovelace king" gives "AL" and "  x " gives "X", while a null or blank name gives "?". Only
    /// the space character separates words.
    /// </summary>
    private string Initials
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                return new string(Name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(x => char.ToUpperInvariant(x[0])).ToArray());
            }

            return "?";
        }
    }

    /// <summary>
    /// Joins the non-blank parts with semicolons: CustomSize 48 with Style "color:red" gives
    /// "--neo-avatar-size:48px;color:red", and with neither set the result is an empty string.
    /// </summary>
    private string RootStyle
        => string.Join(";", new[] { CustomSize.HasValue ? $"--neo-avatar-size:{CustomSize}px" : null, Style }
            .Where(x => !string.IsNullOrWhiteSpace(x)));

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", RootStyle);
        builder.AddAttribute(3, "title", Name);
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        if (!string.IsNullOrWhiteSpace(ImageUrl))
        {
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "class", "neo-avatar-image");
            builder.AddAttribute(7, "src", ImageUrl);
            builder.AddAttribute(8, "alt", ImageAlt);
            builder.CloseElement();
        }
        else if (Icon is not null)
        {
            builder.AddContent(9, Icon);
        }
        else
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "neo-avatar-initials");
            builder.AddContent(12, Initials);
            builder.CloseElement();
        }

        // The badge span appears for a presence, a Badge fragment, or both. The aria-label always
        // names the presence, even when it is Unknown.
        if (Presence != PersonaPresence.Unknown || Badge is not null)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "neo-avatar-badge");
            builder.AddAttribute(15, "aria-label", $"Presence: {Presence}");
            if (Badge is not null)
            {
                builder.AddContent(16, Badge);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetClasses()
    {
        // Size and Color go through Normalize, Shape is only lowercased, and Presence uses
        // NormalizePresence; with the default Size and Color this yields "neo-avatar-size-medium"
        // and "neo-avatar-color-colorful".
        var classes = new List<string>
        {
            "neo-avatar", $"neo-avatar-size-{Normalize(Size.ToString())}", $"neo-avatar-color-{Normalize(Color.ToString())}",
            $"neo-avatar-shape-{Shape.ToString().ToLowerInvariant()}", $"presence-{NormalizePresence(Presence)}"
        };

        if (CustomSize is not null) classes.Add("neo-avatar-size-custom");
        // Unset adds no active class, and RingShadow is the only appearance that adds one.
        if (Active != AvatarActive.Unset) classes.Add($"active-{Active.ToString().ToLowerInvariant()}");
        if (ActiveAppearance == AvatarActiveAppearance.RingShadow) classes.Add("active-ring-shadow");

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// The two multi-word presences need explicit names because Normalize only turns spaces into
    /// hyphens and enum names contain none, so DoNotDisturb would otherwise become "donotdisturb".
    /// </summary>
    private static string NormalizePresence(PersonaPresence presence) => presence switch
    {
        PersonaPresence.DoNotDisturb => "do-not-disturb",
        PersonaPresence.OutOfOffice => "out-of-office",
        _ => Normalize(presence.ToString()),
    };

    private static string Normalize(string value) => value.Trim().ToLowerInvariant().Replace(" ", "-");
}
