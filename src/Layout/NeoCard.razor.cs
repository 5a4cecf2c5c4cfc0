/*
 * Renders a card as a root div with an optional header, a body div and an optional footer. The
 * header holds a title, a subtitle and an action slot, and the body div is rendered on every pass,
 * even when ChildContent is null. BuildRenderTree decides which regions exist from the parameters,
 * and GetClasses turns the same parameters into modifier classes so styles can react to them. The
 * click handler is attached on every render, but HandleClick forwards to Click only when
 * IsClickable is set; the role and tabindex attributes follow the same flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoCard : ComponentBase {
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public string? Variant { get; set; } = "Elevated";

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? Footer { get; set; }

    [Parameter]
    public bool IsClickable { get; set; } = false;

    [Parameter]
    public EventCallback Click { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        // Each sequence number is a fixed literal tied to its source position, so the renderer can
        // match frames between renders; each conditional branch keeps its own numbers.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        // Blazor omits an attribute whose value is null, so a card that is not clickable carries
        // no role or tabindex. The 0 is boxed so both branches of the conditional share the object
        // type.
        builder.AddAttribute(5, "role", IsClickable ? "button" : null);
        builder.AddAttribute(6, "tabindex", IsClickable ? (object)0 : null);

        // The header exists if any of its three inputs is present. Title and Subtitle are tested
        // with IsNullOrEmpty here, so a whitespace-only Title still renders the header and its h4,
        // while GetClasses, which uses IsNullOrWhiteSpace, adds no has-title for it.
        if (HeaderActions != null || !string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(Subtitle)) {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "neo-card-header");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "neo-card-header-content");
            if (!string.IsNullOrEmpty(Title)) {
                builder.OpenElement(11, "h4");
                builder.AddAttribute(12, "class", "neo-card-title");
                builder.AddContent(13, Title);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(Subtitle)) {
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "neo-card-subtitle");
                builder.AddContent(16, Subtitle);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (HeaderActions != null) {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "neo-card-header-actions");
                builder.AddContent(19, HeaderActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "neo-card-body");
        builder.AddContent(22, ChildContent);
        builder.CloseElement();

        if (Footer != null) {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "neo-card-footer");
            builder.AddContent(25, Footer);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task HandleClick() {
        if (IsClickable) {
            await Click.InvokeAsync();
        }
    }

    /// <summary>
    /// Example: Variant "Outlined", Title "Orders", IsClickable true and Class "wide" give
    /// "neo-card variant-outlined has-title is-clickable wide". A null Variant falls back to
    /// variant-elevated.
    /// </summary>
    private string GetClasses() {
        var classes = new List<string> { "neo-card", $"variant-{(Variant ?? "Elevated").ToLowerInvariant()}" };

        if (!string.IsNullOrWhiteSpace(Title))
            classes.Add("has-title");
        if (!string.IsNullOrWhiteSpace(Subtitle))
            classes.Add("has-subtitle");
        if (Footer != null)
            classes.Add("has-footer");
        if (HeaderActions != null)
            classes.Add("has-header-actions");
        if (IsClickable)
            classes.Add("is-clickable");
        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }
}
