/*
 * Renders one carousel slide as a labelled section, with an optional image followed by either
 * caller-supplied content or a body built from eyebrow, title and description. The slide gets its
 * NeoCarousel through a cascading parameter. It registers with that carousel on initialization and
 * again on every parameter update, and unregisters when disposed. The carousel supplies the
 * slide's index for the accessible label and reports whether the slide is active.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoCarouselItem : ComponentBase, IDisposable
{
    /// <summary>
    /// Fallback identity created once per instance as 32 hex digits without hyphens, so an item
    /// with no Value keeps the same key for its whole lifetime.
    /// </summary>
    private readonly string _generatedValue = Guid.NewGuid().ToString("N");

    [CascadingParameter]
    internal NeoCarousel? Parent { get; set; }

    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public string? Eyebrow { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public string? ImageUrl { get; set; }

    [Parameter]
    public string? ImageAlt { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Blank counts as missing: a Value of null, empty or "  " yields the generated identifier,
    /// while "intro" is returned unchanged.
    /// </summary>
    internal string ResolvedValue => string.IsNullOrWhiteSpace(Value)
        ? _generatedValue
        : Value;

    private string ResolvedAriaLabel
    {
        get
        {
            // Applies only when a parent exists and reports a non-negative index. Index 2 with
            // Title "Ofertas" gives "Diapositiva 3: Ofertas". No parent or index -1 gives just
            // "Diapositiva".
            var slideLabel = Parent?.GetItemIndex(this) is { } index and >= 0
                ? $"Diapositiva {index + 1}"
                : "Diapositiva";

            return string.IsNullOrWhiteSpace(Title)
                ? slideLabel
                : $"{slideLabel}: {Title}";
        }
    }

    private string ItemClass
    {
        get
        {
            // Classes are added in a fixed order: an active slide with an image and Class "wide"
            // yields "neo-carousel-item is-active has-image wide".
            var classes = new List<string> { "neo-carousel-item" };

            if (Parent?.IsActive(this) == true)
            {
                classes.Add("is-active");
            }

            if (!string.IsNullOrWhiteSpace(ImageUrl))
            {
                classes.Add("has-image");
            }

            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }

            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", ItemClass);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", "group");
        builder.AddAttribute(4, "aria-roledescription", "slide");
        builder.AddAttribute(5, "aria-label", ResolvedAriaLabel);

        if (!string.IsNullOrWhiteSpace(ImageUrl))
        {
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "class", "neo-carousel-item-image");
            builder.AddAttribute(8, "src", ImageUrl);
            // A null ImageAlt still emits an alt attribute, set to the empty string.
            builder.AddAttribute(9, "alt", ImageAlt ?? string.Empty);
            builder.CloseElement();
        }

        // Supplied ChildContent replaces the whole generated body, but the image above is still
        // rendered whenever ImageUrl is set.
        if (ChildContent is not null)
        {
            builder.AddContent(10, ChildContent);
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-carousel-item-body");

            if (!string.IsNullOrWhiteSpace(Eyebrow))
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "neo-carousel-item-eyebrow");
                builder.AddContent(15, Eyebrow);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(16, "h3");
                builder.AddAttribute(17, "class", "neo-carousel-item-title");
                builder.AddContent(18, Title);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(19, "p");
                builder.AddAttribute(20, "class", "neo-carousel-item-description");
                builder.AddContent(21, Description);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Parent?.Register(this);
    }

    protected override void OnParametersSet()
    {
        // Registration runs on every parameter update, not only the first, so the carousel sees
        // the slide again after Value or Title change.
        Parent?.Register(this);
    }

    public void Dispose()
    {
        Parent?.Unregister(this);
    }
}
