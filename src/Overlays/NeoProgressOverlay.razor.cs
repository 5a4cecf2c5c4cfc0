using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Wraps children with a translucent loading overlay.
/// </summary>
public class NeoProgressOverlay : ComponentBase
{
    /// <summary>Content to obscure.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional message rendered inside the overlay.</summary>
    [Parameter] public string? Message { get; set; } = "Cargando...";

    /// <summary>When <c>false</c>, the children stay clickable.</summary>
    [Parameter] public bool IsBlocking { get; set; } = true;

    /// <summary>Inline CSS for the wrapper.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>CSS class applied to the wrapper.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Additional DOM attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>DOM <c>aria-label</c>.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// The children and the backdrop are always rendered; there is no switch that hides the
    /// overlay, so callers add or remove this component to show or stop loading.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        // The aria-label is Description, else Message, else the default text; a whitespace
        // Message is kept as the label even though no message span is shown.
        builder.AddAttribute(4, "role", "progressbar");
        builder.AddAttribute(5, "aria-label", Description ?? Message ?? "Cargando...");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "neo-progress-overlay-content");
        builder.AddContent(8, ChildContent);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "neo-progress-overlay-backdrop");
        builder.AddAttribute(12, "aria-live", "polite");
        builder.AddAttribute(13, "aria-busy", "true");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "neo-progress-overlay-panel");
        builder.AddMarkupContent(16, "<span class=\"neo-progress-overlay-spinner\" aria-hidden=\"true\"></span>");
        // Null, empty or whitespace messages show only the spinner and leave off the has-message
        // class.
        if (!string.IsNullOrWhiteSpace(Message))
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "neo-progress-overlay-message");
            builder.AddContent(19, Message);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private string GetClasses()
    {
        var classes = new List<string> { "neo-progress-overlay" };
        // IsBlocking only adds a CSS class; whether the children stay clickable depends on the
        // stylesheet for is-blocking.
        if (IsBlocking) { classes.Add("is-blocking"); }
        if (!string.IsNullOrWhiteSpace(Message)) { classes.Add("has-message"); }
        if (!string.IsNullOrWhiteSpace(Class)) { classes.Add(Class!); }
        return string.Join(" ", classes);
    }
}
