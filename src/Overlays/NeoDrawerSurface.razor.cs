/*
 * Renders a drawer's header, body and optional footer by building the Blazor render tree directly
 * rather than through markup. The header holds navigation content, an optional icon and a text
 * block whose title, description and subtitle each appear only when non-blank. An actions area
 * appears when actions content is supplied or the dismiss button is enabled, and clicking that
 * button forwards to OnDismiss. Each region's CSS class is a parameter with a default.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoDrawerSurface : ComponentBase
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public string? Icon { get; set; }

    /// <summary>
    /// TitleId and DescriptionId are written only when the matching text is non-blank, so anything
    /// pointing at these ids finds no element when that text is empty.
    /// </summary>
    [Parameter]
    public string? TitleId { get; set; }

    [Parameter]
    public string? DescriptionId { get; set; }

    [Parameter]
    public bool ShowDismiss { get; set; }

    [Parameter]
    public EventCallback OnDismiss { get; set; }

    [Parameter]
    public RenderFragment? HeaderNavigationContent { get; set; }

    [Parameter]
    public RenderFragment? HeaderActionsContent { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? FooterContent { get; set; }

    /// <summary>
    /// When no OnDismiss handler is bound, the default EventCallback completes without doing
    /// anything, so the dismiss button still works harmlessly.
    /// </summary>
    private Task DismissAsync()
        => OnDismiss.InvokeAsync();

    /// <summary>
    /// The dismiss button shows only an icon, so this text is its sole accessible name through
    /// aria-label.
    /// </summary>
    [Parameter]
    public string DismissLabel { get; set; } = "Cerrar";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to source position, so Blazor's diff matches
        // nodes across renders even when conditional branches are skipped; they must stay unique
        // and increase in code order.
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", HeaderClass);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", HeaderCopyClass);
        // A null fragment adds nothing here, so navigation content is optional.
        builder.AddContent(4, HeaderNavigationContent);

        if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenComponent<NeoIcon>(5);
            builder.AddComponentParameter(6, "Name", Icon);
            builder.AddComponentParameter(7, "Class", IconClass);
            builder.CloseComponent();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", HeaderTextsClass);

        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", TitleId);
            builder.AddAttribute(12, "class", TitleClass);
            builder.AddContent(13, Title);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "id", DescriptionId);
            builder.AddAttribute(16, "class", DescriptionClass);
            builder.AddContent(17, Description);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", SubtitleClass);
            builder.AddContent(20, Subtitle);
            builder.CloseElement();
        }

        // Closes the texts div first, then the header copy div; reversing or dropping one would
        // misnest the header.
        builder.CloseElement();
        builder.CloseElement();

        // With no actions content and ShowDismiss false, no empty actions wrapper is emitted.
        if (HeaderActionsContent != null || ShowDismiss)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", HeaderActionsClass);
            builder.AddContent(23, HeaderActionsContent);

            if (ShowDismiss)
            {
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", DismissClass);
                // Passing this as the receiver makes Blazor re-render this component after the
                // dismiss handler finishes.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissAsync));
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "aria-label", DismissLabel);
                builder.OpenComponent<NeoIcon>(29);
                builder.AddComponentParameter(30, "Name", "dismiss");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        // Inserts a literal newline text node between the header and the body.
        builder.AddMarkupContent(31, "\n");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", BodyClass);
        // The body div is always emitted, even when ChildContent is null, unlike the footer below.
        builder.AddContent(34, ChildContent);
        builder.CloseElement();

        if (FooterContent != null)
        {
            builder.OpenElement(35, "footer");
            builder.AddAttribute(36, "class", FooterClass);
            builder.AddContent(37, FooterContent);
            builder.CloseElement();
        }
    }

    #region Styles

    /// <summary>
    /// Setting any class parameter replaces its default outright rather than appending to it.
    /// </summary>
    [Parameter]
    public string HeaderClass { get; set; } = "neo-drawer-header";

    [Parameter]
    public string HeaderCopyClass { get; set; } = "neo-drawer-header-copy";

    [Parameter]
    public string HeaderTextsClass { get; set; } = "neo-drawer-header-texts";

    [Parameter]
    public string HeaderActionsClass { get; set; } = "neo-drawer-header-actions";

    /// <summary>
    /// The default is an empty string, which is what gets passed to the icon's Class parameter when
    /// the caller sets none.
    /// </summary>
    [Parameter]
    public string IconClass { get; set; } = "";

    [Parameter]
    public string TitleClass { get; set; } = "neo-drawer-title";

    [Parameter]
    public string DescriptionClass { get; set; } = "neo-drawer-description";

    [Parameter]
    public string SubtitleClass { get; set; } = "neo-drawer-subtitle";

    [Parameter]
    public string DismissClass { get; set; } = "neo-drawer-dismiss";


    [Parameter]
    public string BodyClass { get; set; } = "neo-drawer-body";

    [Parameter]
    public string FooterClass { get; set; } = "neo-drawer-footer";

    #endregion
}
