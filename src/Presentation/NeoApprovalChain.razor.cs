/*
 * Renders a list of approval steps as marker-and-body rows, or a single empty-state message when
 * Steps is null or has no entries. BuildRenderTree walks Steps by index. For each step it asks
 * GetStepClasses for the row classes, which carry the status and whether the row matches
 * CurrentStep, and asks GetStatusIcon and GetStatusLabel for the marker icon and the badge text. A
 * connector is drawn after each marker except the last. The component keeps no state of its own,
 * so every render is derived from the current parameters alone.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Displays approval steps with their status, user, and timestamp in a sequential timeline.
/// Designed for ITIL/ITSM request lifecycle visualization and workflow tracking.
/// </summary>
public class NeoApprovalChain : ComponentBase
{
    /// <summary>
    /// Approval steps to display in sequence. Each step represents a decision or status transition.
    /// </summary>
    [Parameter, EditorRequired] public List<NeoApprovalStep> Steps { get; set; } = new();

    /// <summary>
    /// Orientation of the approval chain: horizontal (left-to-right) or vertical (top-to-bottom).
    /// Default: Horizontal.
    /// </summary>
    [Parameter] public NeoApprovalChainOrientation Orientation { get; set; }

    /// <summary>
    /// Index of the current/active step for visual highlighting. Default: -1 (no highlight).
    /// </summary>
    [Parameter] public int CurrentStep { get; set; } = -1;

    /// <summary>
    /// Whether to display timestamps for each step completion. Default: true.
    /// </summary>
    [Parameter] public bool ShowTimestamps { get; set; } = true;

    /// <summary>
    /// Additional CSS classes applied to the approval chain root.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Inline CSS styles applied to the approval chain root.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Descriptive text surfaced in help tooltips.
    /// </summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Additional HTML attributes applied to the approval chain root.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Builds the root class list from a fixed base class plus an orientation modifier from the
    /// enum name; for example, Vertical yields "orientation-vertical". The caller's Class is
    /// appended only when it has visible text.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-approval-chain", $"orientation-{Orientation.ToString().ToLowerInvariant()}" };

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    /// <summary>
    /// The status modifier comes from the enum name in lower case, so Rejected yields
    /// "status-rejected". "is-current" is added only when index equals CurrentStep. The default of
    /// -1, or any value at or past Steps.Count, matches no loop index, so then no row is
    /// highlighted.
    /// </summary>
    private string GetStepClasses(NeoApprovalStep step, int index)
    {
        var classes = new List<string> { "neo-approval-chain-step", $"status-{step.Status.ToString().ToLowerInvariant()}" };

        if (index == CurrentStep)
            classes.Add("is-current");

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Maps a status to a NeoIcon name. Any status other than the three listed falls back to
    /// "clock".
    /// </summary>
    private static string GetStatusIcon(NeoApprovalStepStatus status) => status switch
    {
        NeoApprovalStepStatus.Approved => "checkmark",
        NeoApprovalStepStatus.Rejected => "dismiss",
        NeoApprovalStepStatus.Observed => "warning",
        _ => "clock"
    };

    /// <summary>
    /// Uses the same fallback pattern as GetStatusIcon: any status other than the three listed
    /// shows "Pendiente".
    /// </summary>
    private static string GetStatusLabel(NeoApprovalStepStatus status) => status switch
    {
        NeoApprovalStepStatus.Approved => "Aprobado",
        NeoApprovalStepStatus.Rejected => "Rechazado",
        NeoApprovalStepStatus.Observed => "Observado",
        _ => "Pendiente"
    };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "style", Style);
        __builder.AddMultipleAttributes(3, AdditionalAttributes);
        // The null test is needed even though Steps has an initializer, because a parent that
        // passes null explicitly replaces the default list.
        if (Steps == null || Steps.Count <= 0)
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "neo-approval-chain-empty");
            __builder.OpenComponent<NeoIcon>(6);
            __builder.AddComponentParameter(7, "Name", "shield-checkmark");
            __builder.CloseComponent();
            __builder.AddMarkupContent(8, "\n            ");
            __builder.AddMarkupContent(9, "<span>Sin pasos de aprobación configurados.</span>");
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "neo-approval-chain-list");
            __builder.AddAttribute(12, "role", "list");
            // Uses an index loop instead of foreach because the index is needed both for the
            // CurrentStep match and for the last-step connector test. The rows carry no key, so
            // Blazor's diff matches them to earlier renders by position.
            for (int index = 0; index < Steps.Count; index++)
            {
                var step = Steps[index];
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", GetStepClasses(step, index));
                __builder.AddAttribute(15, "role", "listitem");
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "neo-approval-chain-marker");
                __builder.OpenElement(18, "span");
                __builder.AddAttribute(19, "class", "neo-approval-chain-marker-dot");
                __builder.OpenComponent<NeoIcon>(20);
                __builder.AddComponentParameter(21, "Name", GetStatusIcon(step.Status));
                __builder.CloseComponent();
                __builder.CloseElement();
                // Draws a connector only between steps. With three steps, indexes 0 and 1 get a
                // connector and index 2 does not.
                if (index < Steps.Count - 1)
                {
                    __builder.AddMarkupContent(22, "<span class=\"neo-approval-chain-connector\"></span>");
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(23, "\n                    ");
                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "class", "neo-approval-chain-body");
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "neo-approval-chain-header");
                __builder.OpenElement(28, "strong");
                __builder.AddAttribute(29, "class", "neo-approval-chain-role");
                __builder.AddContent(30, step.Role);
                __builder.CloseElement();
                __builder.AddMarkupContent(31, "\n                            ");
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "neo-approval-chain-status-badge");
                __builder.AddContent(34, GetStatusLabel(step.Status));
                __builder.CloseElement();
                __builder.CloseElement();
                // Emits the meta paragraph only when Action or User has text, so no empty
                // paragraph is left behind. Each inner span is tested again on its own, so "por"
                // plus the user can appear without an action, and the reverse also holds.
                if (!string.IsNullOrWhiteSpace(step.Action) || !string.IsNullOrWhiteSpace(step.User))
                {
                    __builder.OpenElement(35, "p");
                    __builder.AddAttribute(36, "class", "neo-approval-chain-meta");
                    if (!string.IsNullOrWhiteSpace(step.Action))
                    {
                        __builder.OpenElement(37, "span");
                        __builder.AddContent(38, step.Action);
                        __builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(step.User))
                    {
                        __builder.OpenElement(39, "span");
                        __builder.AddContent(40, "por ");
                        __builder.AddContent(41, step.User);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                // A timestamp needs both the ShowTimestamps switch and a value. In the custom
                // format, "/" and ":" are replaced by the current culture's date and time
                // separators, and HH gives a 24-hour clock.
                if (ShowTimestamps && step.Timestamp.HasValue)
                {
                    __builder.OpenElement(42, "span");
                    __builder.AddAttribute(43, "class", "neo-approval-chain-timestamp");
                    __builder.AddContent(44, step.Timestamp.Value.ToString("dd/MM/yyyy HH:mm"));
                    __builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(step.Comment))
                {
                    __builder.OpenElement(45, "p");
                    __builder.AddAttribute(46, "class", "neo-approval-chain-comment");
                    // The quote marks are added as separate text around the comment, so the
                    // comment itself is still written as encoded text and never as markup.
                    __builder.AddContent(47, "\"");
                    __builder.AddContent(48, step.Comment);
                    __builder.AddContent(49, "\"");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
