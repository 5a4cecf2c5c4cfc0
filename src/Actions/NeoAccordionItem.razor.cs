/*
 * Renders one collapsible section: a header button with a chevron, a title and an optional
 * subtitle, followed by a panel that holds the content only while open. Inside a NeoAccordion, the
 * section registers with the parent, reads its open state from the parent and toggles through the
 * parent; without a parent it falls back to IsExpanded. IsExpandedChanged reports clicks for
 * two-way binding, and OnParametersSet passes outside changes on to the parent. The Id also
 * derives the header and panel ids that link the two for ARIA.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Actions;

public class NeoAccordionItem : ComponentBase
{
    private const string ChevronMarkup =
        "<svg class=\"neo-accordion-chevron\" width=\"12\" height=\"12\" viewBox=\"0 0 16 16\" aria-hidden=\"true\" focusable=\"false\">" +
        "<path d=\"M5.646 3.146a.5.5 0 0 1 .708 0l4 4a.5.5 0 0 1 0 .708l-4 4a.5.5 0 0 1-.708-.708L9.293 7.5 5.646 3.854a.5.5 0 0 1 0-.708z\" fill=\"currentColor\"></path>" +
        "</svg>";

    /// <summary>
    /// Set once in OnInitialized, so a later change of Id neither renames these elements nor
    /// registers the item again.
    /// </summary>
    private string _panelId = string.Empty;
    private string _headerId = string.Empty;
    /// <summary>
    /// Records the IsExpanded value seen last time, so that OnParametersSet reacts only when the
    /// bound value really changes.
    /// </summary>
    private bool _lastIsExpanded;

    [Parameter]
    public string Id { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public bool IsExpanded { get; set; }

    [Parameter]
    public EventCallback<bool> IsExpandedChanged { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [CascadingParameter]
    private NeoAccordion? Parent { get; set; }

    protected override void OnInitialized()
    {
        if (string.IsNullOrEmpty(Id))
        {
            // Keeps the first 8 of the 32 hex digits of a new GUID, which gives a short generated
            // id.
            Id = $"neo-accordion-item-{Guid.NewGuid().ToString("N")[..8]}";
        }

        _headerId = $"{Id}-header";
        _panelId = $"{Id}-panel";

        // Registers the initial state; OnParametersSet passes later changes of IsExpanded on.
        Parent?.RegisterItem(Id, IsExpanded, this);
        _lastIsExpanded = IsExpanded;
    }

    protected override void OnParametersSet()
    {
        // The parent already holds the value when the change comes back from this item's own click.
        if (Parent is not null && IsExpanded != _lastIsExpanded && Parent.IsItemExpanded(Id) != IsExpanded)
        {
            // ToggleItem flips the state rather than setting it, so the check above makes sure
            // that a flip brings the parent into line with IsExpanded.
            Parent.ToggleItem(Id);
        }

        _lastIsExpanded = IsExpanded;
    }

    private async Task OnHeaderClick()
    {
        if (Disabled)
        {
            return;
        }

        // The state is read before toggling so the callback reports the new one: clicking an open
        // item sends false.
        var currentlyExpanded = Parent?.IsItemExpanded(Id) ?? IsExpanded;
        Parent?.ToggleItem(Id);
        // In Single mode, items closed by this click were already sent false by the parent; this
        // call reports only this item's state.
        await IsExpandedChanged.InvokeAsync(!currentlyExpanded);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When a parent exists, its set decides what is shown, so an unbound IsExpanded cannot
        // override a click.
        var expanded = Parent?.IsItemExpanded(Id) ?? IsExpanded;

        builder.OpenElement(0, "div");
        // Example: an expanded, enabled item gets "neo-accordion-item expanded " as its class.
        builder.AddAttribute(1, "class", $"neo-accordion-item {(expanded ? "expanded" : "")} {(Disabled ? "disabled" : "")}");
        // Because these attributes come after class, a captured class attribute replaces the
        // computed one.
        builder.AddMultipleAttributes(2, AdditionalAttributes);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "neo-accordion-header");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHeaderClick));
        builder.AddAttribute(6, "aria-expanded", expanded ? "true" : "false");
        builder.AddAttribute(7, "aria-controls", _panelId);
        // A null value leaves the attribute out, so an enabled button has no disabled attribute at
        // all.
        builder.AddAttribute(8, "disabled", Disabled ? true : (bool?)null);
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "id", _headerId);
        builder.AddMarkupContent(11, ChevronMarkup);

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "neo-accordion-title");
        builder.AddContent(14, Title);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "neo-accordion-subtitle");
            builder.AddContent(17, Subtitle);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "neo-accordion-panel");
        builder.AddAttribute(21, "id", _panelId);
        builder.AddAttribute(22, "role", "region");
        builder.AddAttribute(23, "aria-labelledby", _headerId);

        // The collapsed panel element stays in place, so aria-controls still points to it, but the
        // child content is left out and its components lose their state.
        if (expanded)
        {
            builder.AddContent(24, ChildContent);
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
