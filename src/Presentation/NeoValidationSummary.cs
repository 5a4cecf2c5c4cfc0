/*
 * Shows form error messages inside an alert container, or renders nothing when there are no errors
 * or the current errors were closed. In the default mode a header shows the error count and, when
 * IsDismissible is set, a close button that snapshots the current errors. In single mode only the
 * first message appears, with no header and no close button. Visibility is recomputed from Errors
 * and the snapshot on each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoValidationSummary : ComponentBase
{
    [Parameter] public bool IsDismissible { get; set; } = false;
    [Parameter] public bool IsCompact { get; set; } = false;
    [Parameter] public bool IsSingleMode { get; set; } = false;
    [Parameter] public List<string> Errors { get; set; } = [];
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// The errors shown when the summary was closed. It stays hidden while Errors holds the same
    /// messages, and shows again when new Errors arrive or after Errors has been empty.
    /// </summary>
    private List<string>? _dismissed;

    protected override void OnParametersSet()
    {
        // Clearing the snapshot when Errors arrives empty means the same messages, raised again
        // later, are shown even though they match what was closed.
        if (Errors.Count == 0) _dismissed = null;
    }

    /// <summary>
    /// SequenceEqual is order-sensitive: after closing ["A","B"], receiving ["B","A"] or
    /// ["A","B","C"] shows the summary again.
    /// </summary>
    private bool HasErrors => Errors.Count > 0 && !(_dismissed?.SequenceEqual(Errors) ?? false);
    private int ErrorsCount => Errors.Count;
    private string? FirstErrorMessage => Errors.FirstOrDefault();

    /// <summary>
    /// The spread builds a new list, so a caller that later adds to the same Errors instance still
    /// makes the comparison fail and the summary reappears.
    /// </summary>
    private void Dismiss() => _dismissed = [.. Errors];

    private string GetClasses()
    {
        List<string> classes = ["neo-validation-summary"];
        if (HasErrors) classes.Add("has-errors");
        if (IsDismissible) classes.Add("is-dismissible");
        if (IsCompact) classes.Add("is-compact");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Returning before any element is opened leaves no markup at all, not even an empty
        // container.
        if (!HasErrors) return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "style", Style);
        __builder.AddAttribute(3, "role", "alert");
        __builder.AddMultipleAttributes(4, AdditionalAttributes);

        if (!IsSingleMode)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "neo-validation-summary-header");

            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "neo-validation-summary-count");
            __builder.AddContent(9, ErrorsCount);
            __builder.CloseElement();

            __builder.AddMarkupContent(10, "\n                ");
            __builder.AddMarkupContent(11, "<span class=\"neo-validation-summary-header-text\">error(es) en el formulario</span>");

            if (IsDismissible)
            {
                __builder.OpenElement(12, "button");
                __builder.AddAttribute(13, "class", "neo-validation-summary-dismiss");
                __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
                __builder.AddAttribute(15, "type", "button");
                __builder.AddAttribute(16, "aria-label", "Cerrar");
                __builder.OpenComponent<NeoIcon>(17);
                __builder.AddComponentParameter(18, "Name", "dismiss");
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.OpenElement(19, "ul");
        __builder.AddAttribute(20, "class", "neo-validation-summary-list");

        if (IsSingleMode)
        {
            __builder.OpenElement(21, "li");
            __builder.AddAttribute(22, "class", "neo-validation-summary-item");
            __builder.AddContent(23, FirstErrorMessage);
            __builder.CloseElement();
        }
        else
        {
            foreach (var error in Errors)
            {
                __builder.OpenElement(24, "li");
                __builder.AddAttribute(25, "class", "neo-validation-summary-item");
                __builder.AddContent(26, error);
                __builder.CloseElement();
            }
        }

        // Closes the list first, then the alert container opened at the start.
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
