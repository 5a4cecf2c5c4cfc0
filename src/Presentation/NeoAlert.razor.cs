using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Displays contextual notification for users. Rendered inside content — not a floating overlay.
/// Supports info, success, warning, and error intents with optional dismiss and action slot.
/// </summary>
public class NeoAlert : ComponentBase
{
    /// <summary>
    /// Set by the close button and reset while the parent hides the alert, so setting Visible back
    /// to true shows a dismissed alert again.
    /// </summary>
    private bool _dismissed;

    /// <summary>
    /// Controls alert color intent: info (blue), success (green), warning (amber), or error (red).
    /// </summary>
    [Parameter] public NeoAlertIntent Intent { get; set; }

    /// <summary>
    /// Optional title displayed prominently above the message body.
    /// </summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>
    /// Message body text. Alternative to ChildContent for simple cases.
    /// </summary>
    [Parameter] public string? Message { get; set; }

    /// <summary>
    /// Whether the alert is visible. Default: true.
    /// When false, the alert is completely hidden.
    /// </summary>
    [Parameter] public bool Visible { get; set; } = true;

    /// <summary>
    /// Whether to show a dismiss (X) button. Default: true.
    /// </summary>
    [Parameter]
    public bool AllowDismiss
    {
        // AllowDismiss is an alias that reads and writes Closable, so both parameters share one
        // value; if a parent passes both, whichever the framework assigns last wins.
        get => Closable;
        set => Closable = value;
    }

    /// <summary>
    /// Whether the user can dismiss the alert by clicking the dismiss button.
    /// Default: true.
    /// </summary>
    [Parameter] public bool Closable { get; set; } = true;

    /// <summary>
    /// Whether to display an icon matching the intent. Default: true.
    /// </summary>
    [Parameter] public bool ShowIcon { get; set; } = true;

    /// <summary>
    /// Semantic icon key rendered by NeoIcon. If not set, one is derived from Intent.
    /// </summary>
    [Parameter] public string? IconKey { get; set; }

    /// <summary>
    /// Additional CSS classes applied to the alert root.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Inline CSS styles applied to the alert root.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Body content of the alert. Can contain HTML, components, or formatted text.
    /// Takes precedence over Message parameter if both are provided.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Optional action buttons rendered to the right of the message content.
    /// Typically contains a single button for the alert's primary action.
    /// </summary>
    [Parameter] public RenderFragment? ActionContent { get; set; }

    /// <summary>
    /// Descriptive text surfaced in help tooltips.
    /// </summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Additional HTML attributes applied to the alert root.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Null entries are filtered out before joining, so unset flags leave no double spaces. For
    /// example, Intent Warning with a title and Closable gives "neo-alert intent-warning has-title
    /// closable".
    /// </summary>
    private string AlertClass => string.Join(" ", new[]
    {
        "neo-alert",
        $"intent-{Intent.ToString().ToLowerInvariant()}",
        // Add flags for CSS-driven adjustments
        !string.IsNullOrWhiteSpace(Title) ? "has-title" : null,
        !string.IsNullOrWhiteSpace(Message) || ChildContent != null ? "has-message" : null,
        Closable ? "closable" : null,
        ActionContent != null ? "has-action" : null,
        !ShowIcon ? "no-icon" : null,
        !string.IsNullOrWhiteSpace(Class) ? Class : null
    }.Where(c => c is not null)!);

    private string ResolvedIcon
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(IconKey))
            {
                // Normalises a caller key into the dashed lower-case form, so " Shield_Check "
                // becomes "shield-check".
                return IconKey.Trim().ToLowerInvariant().Replace('_', '-').Replace(' ', '-');
            }

            // Any intent not listed, including Info and the enum default, falls back to the info
            // icon.
            return Intent switch
            {
                NeoAlertIntent.Success => "checkmark",
                NeoAlertIntent.Warning => "warning",
                NeoAlertIntent.Error => "error",
                _ => "info"
            };
        }
    }

    private void Dismiss()
    {
        _dismissed = true;
    }

    protected override void OnParametersSet()
    {
        if (!Visible)
            _dismissed = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Returning without output once dismissed keeps the alert out of the DOM rather than
        // hiding it with CSS.
        if (Visible && !_dismissed)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", AlertClass);
            __builder.AddAttribute(2, "style", Style);
            __builder.AddAttribute(3, "role", "alert");
            // Added after class, style and role, so a matching key in AdditionalAttributes
            // replaces those values.
            __builder.AddMultipleAttributes(4, AdditionalAttributes);
            if (ShowIcon)
            {
                __builder.OpenElement(5, "span");
                __builder.AddAttribute(6, "class", "neo-alert-icon");
                __builder.AddAttribute(7, "aria-hidden", "true");
                __builder.OpenComponent<NeoIcon>(8);
                __builder.AddComponentParameter(9, "Name", ResolvedIcon);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "neo-alert-content");
            if (!string.IsNullOrWhiteSpace(Title))
            {
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "neo-alert-title");
                __builder.AddContent(14, Title);
                __builder.CloseElement();
            }
            // ChildContent takes precedence; Message renders only when there is no ChildContent,
            // even if both are set.
            if (ChildContent != null)
            {
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "neo-alert-message");
                __builder.AddContent(17, ChildContent);
                __builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(Message))
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "neo-alert-message");
                __builder.AddContent(20, Message);
                __builder.CloseElement();
            }
            if (ActionContent != null)
            {
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "neo-alert-actions");
                __builder.AddContent(23, ActionContent);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            if (Closable)
            {
                __builder.OpenElement(24, "button");
                __builder.AddAttribute(25, "class", "neo-alert-close");
                __builder.AddAttribute(26, "type", "button");
                __builder.AddAttribute(27, "aria-label", "Cerrar alerta");
                // Dismissing only changes local state. The parent is not notified, and the event
                // callback re-renders this component.
                __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
                __builder.OpenComponent<NeoIcon>(29);
                __builder.AddComponentParameter(30, "Name", "dismiss");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
