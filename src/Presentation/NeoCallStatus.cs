/*
 * Renders a call's status as a labelled group holding an icon, a text label and, depending on the
 * flags, the channel name, a formatted duration, a muted marker and diagnostic text. The private
 * computed properties derive the CSS class, live-region role, label text and icon name from the
 * current parameters on every render. BuildRenderTree reads them in a single pass.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Accessible compact call status for page headers and forms.
/// </summary>
public class NeoCallStatus : ComponentBase
{
    /// <summary>
    /// Current call status.
    /// </summary>
    [Parameter]
    public CallDisplayStatus Status { get; set; }

    /// <summary>
    /// Active or requested call channel.
    /// </summary>
    [Parameter]
    public CallChannel Channel { get; set; }

    /// <summary>
    /// Optional elapsed duration.
    /// </summary>
    [Parameter]
    public TimeSpan? Duration { get; set; }

    /// <summary>
    /// Mute visibility flag.
    /// </summary>
    [Parameter]
    public bool IsMuted { get; set; }

    /// <summary>
    /// Announces the status label through a polite live region.
    /// </summary>
    [Parameter]
    public bool ShowLiveRegion { get; set; } = true;

    /// <summary>
    /// Compact variant for a page header.
    /// </summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>
    /// Optional custom status label.
    /// </summary>
    [Parameter]
    public string? StatusText { get; set; }

    /// <summary>
    /// Optional diagnostic text, shown in the non-compact variant.
    /// </summary>
    [Parameter]
    public string? DiagnosticText { get; set; }

    /// <summary>
    /// Additional classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// The status enum name is lowercased into a modifier class, so Connected gives
    /// "status-connected".
    /// </summary>
    private string CssClass => $"neo-call-status status-{Status.ToString().ToLowerInvariant()} {(Compact ? "is-compact" : string.Empty)} {Class}";
    private string Role => ShowLiveRegion ? "status" : "presentation";
    private string LiveMode => ShowLiveRegion ? "polite" : "off";

    /// <summary>
    /// Null is the only value that falls through to the built-in labels, so an empty StatusText
    /// still replaces them. Cancelled, like any status not listed, takes the default branch.
    /// </summary>
    private string EffectiveStatusText => StatusText ?? Status switch
    {
        CallDisplayStatus.Requested => "Llamada solicitada",
        CallDisplayStatus.Ringing => "Llamando",
        CallDisplayStatus.Connected => "En llamada",
        CallDisplayStatus.Ended => "Llamada finalizada",
        CallDisplayStatus.Failed => "Llamada fallida",
        _ => "Llamada cancelada"
    };

    /// <summary>
    /// Requested, Ringing and any unlisted status all show the "clock" icon.
    /// </summary>
    private string IconName => Status switch
    {
        CallDisplayStatus.Connected => "checkmark",
        CallDisplayStatus.Failed or CallDisplayStatus.Cancelled => "error",
        CallDisplayStatus.Ended => "stop",
        _ => "clock"
    };

    /// <summary>
    /// Any channel other than WebRtc is read as Callback. For example, Connected, WebRtc and muted
    /// gives "En llamada. Canal WebRTC. Silenciado".
    /// </summary>
    private string AccessibleLabel => EffectiveStatusText + ". Canal " + (Channel == CallChannel.WebRtc ? "WebRTC" : "Callback") + (IsMuted ? ". Silenciado" : string.Empty);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "role", "group");
        // The group's aria-label carries the full combined description, while the visible spans
        // show its parts separately.
        builder.AddAttribute(3, "aria-label", AccessibleLabel);

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "neo-call-status-icon");
        builder.AddAttribute(6, "aria-hidden", "true");
        builder.OpenComponent<NeoIcon>(7);
        builder.AddComponentParameter(8, "Name", IconName);
        builder.CloseComponent();
        builder.CloseElement();

        // Adds literal whitespace between the icon and the label.
        builder.AddMarkupContent(9, "\n    ");

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "neo-call-status-label");
        // With ShowLiveRegion false, the span gets role "presentation" and aria-live "off", so
        // label changes are not announced.
        builder.AddAttribute(12, "role", Role);
        builder.AddAttribute(13, "aria-live", LiveMode);
        builder.AddContent(14, EffectiveStatusText);
        builder.CloseElement();

        if (!Compact)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "neo-call-status-channel");
            builder.AddContent(17, Channel == CallChannel.WebRtc ? "WebRTC" : "Callback");
            builder.CloseElement();
        }

        if (Duration.HasValue)
        {
            var duration = Duration.Value;
            builder.OpenElement(18, "time");
            builder.AddAttribute(19, "class", "neo-call-status-duration");
            // The machine-readable value uses TimeSpan's default format, for example "00:02:05".
            builder.AddAttribute(20, "datetime", duration.ToString());
            // The visible text switches to an hour pattern from one hour upward: 2m 5s shows
            // "2:05", and 1h 2m 5s shows "1:02:05".
            builder.AddContent(21, duration.ToString(duration.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss"));
            builder.CloseElement();
        }

        if (IsMuted)
            builder.AddMarkupContent(22, "<span class=\"neo-call-status-muted\">Silenciado</span>");

        // Diagnostic text appears only in the full variant and only when it contains
        // non-whitespace characters.
        if (!Compact && !string.IsNullOrWhiteSpace(DiagnosticText))
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "neo-call-status-diagnostic");
            builder.AddContent(25, DiagnosticText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
