using SolleVo.UiKit.Blazor.Components.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Filter bar: horizontal container for inputs/selects/buttons with an active-count badge
/// and an optional "Clear filters" action. Does not own filter state or run queries.
/// </summary>
public class NeoFilterBar : ComponentBase
{
    /// <summary>Label shown in the bar header.</summary>
    [Parameter] public string Label { get; set; } = "Filtros";

    /// <summary>Filter inputs/selects rendered after the header.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Extra actions rendered before the clear button.</summary>
    [Parameter] public RenderFragment? ActionsContent { get; set; }

    /// <summary>Number of currently active filters shown next to the label.</summary>
    [Parameter] public int ActiveFilterCount { get; set; }

    /// <summary>Whether to show the built-in "Clear filters" button. Defaults to false.</summary>
    [Parameter] public bool ShowClear { get; set; }

    /// <summary>Disables the built-in clear button.</summary>
    [Parameter] public bool ClearDisabled { get; set; }

    /// <summary>Raised when the clear button is clicked.</summary>
    [Parameter] public EventCallback OnClear { get; set; }

    /// <summary>Text of the built-in clear button.</summary>
    [Parameter] public string ClearText { get; set; } = "Limpiar filtros";

    /// <summary>Additional CSS classes appended after the component's own classes.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Inline style applied to the outermost div.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Accessible name for the bar (role="search").</summary>
    [Parameter] public string AriaLabel { get; set; } = "Filtros de resultados";

    /// <summary>Any other HTML attributes forwarded to the outermost div.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per call site, so the diff can match frames across renders.
    /// Conditional blocks keep their own numbers whether or not they render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // When Class is null the value ends in a trailing space, which the class attribute
        // ignores.
        builder.AddAttribute(1, "class", "neo-filter-bar " + Class);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", "search");
        builder.AddAttribute(4, "aria-label", AriaLabel);
        // This comes after the component's own attributes, so a forwarded class, style, role or
        // aria-label replaces the built-in value.
        builder.AddMultipleAttributes(5, AdditionalAttributes);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "neo-filter-bar-heading");
        builder.OpenComponent<NeoIcon>(8);
        builder.AddComponentParameter(9, "Name", "filter");
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n        ");
        builder.OpenElement(11, "span");
        builder.AddContent(12, Label);
        builder.CloseElement();
        // A count of zero or less renders no badge at all.
        if (ActiveFilterCount > 0)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "neo-filter-bar-count");
            // The badge has its own accessible name, so screen readers hear "3 filtros activos"
            // rather than a bare number.
            builder.AddAttribute(15, "aria-label", $"{ActiveFilterCount} filtros activos");
            builder.AddContent(16, ActiveFilterCount);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (ChildContent != null)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "neo-filter-bar-filters");
            builder.AddContent(19, ChildContent);
            builder.CloseElement();
        }

        if (ActionsContent != null)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "neo-filter-bar-actions");
            builder.AddContent(22, ActionsContent);
            builder.CloseElement();
        }

        if (ShowClear)
        {
            builder.OpenComponent<NeoButton>(23);
            builder.AddComponentParameter(24, "Variant", "Text");
            builder.AddComponentParameter(25, "Size", "Small");
            builder.AddComponentParameter(26, "Disabled", ClearDisabled);
            // This wraps OnClear in a MouseEventArgs callback to match NeoButton's OnClick. The
            // click args are discarded and OnClear is invoked with no argument.
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OnClear.InvokeAsync()));
            // The button label is passed as a ChildContent RenderFragment. That fragment's
            // sequence numbers start fresh, so 29 does not clash with the outer builder.
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(29, ClearText)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
