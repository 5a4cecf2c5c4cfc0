/*
 * Renders a section listing audit entries, with an optional header holding a title, a description
 * and an action slot. With no items it shows an icon and the empty text. Otherwise the List
 * variant renders each entry through RenderListItem and every other variant through
 * RenderTimelineItem, where the Compact variant hides descriptions, IP addresses and field
 * changes. Each entry is emitted as its own RenderFragment, and timeline entries with changes nest
 * one fragment per change from RenderChange. CSS classes on the section and on the entries are
 * built from the variant, each entry's action and tone, and the caller's Class.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Renders an audit timeline or compact audit list.
/// </summary>
public class NeoAuditPanel : ComponentBase
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public NeoAuditPanelVariant Variant { get; set; }

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public IReadOnlyList<NeoAuditEntry>? Items { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool ShowHeader { get; set; } = true;

    [Parameter]
    public string EmptyText { get; set; } = "No se registran cambios de auditoría.";

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // Captured attributes are added after class and style, so a class or style passed this way
        // takes precedence over the computed one.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // With ShowHeader true, the header and its heading div are emitted even when Title and
        // Description are both blank, which leaves an empty heading.
        if (ShowHeader)
        {
            builder.OpenElement(4, "header");
            builder.AddAttribute(5, "class", "neo-audit-panel-header");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-audit-panel-heading");

            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(8, "h3");
                builder.AddContent(9, Title);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(10, "p");
                builder.AddContent(11, Description);
                builder.CloseElement();
            }

            builder.CloseElement();

            if (HeaderActions is not null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "neo-audit-panel-actions");
                builder.AddContent(14, HeaderActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // A null list and an empty list both lead to the empty state.
        if (Items is null || Items.Count == 0)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "neo-audit-empty");
            builder.OpenComponent<NeoIcon>(17);
            builder.AddComponentParameter(18, "Name", "history");
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n            ");
            builder.OpenElement(20, "span");
            builder.AddContent(21, EmptyText);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Variant == NeoAuditPanelVariant.List)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "neo-audit-list");
            builder.AddAttribute(24, "role", "list");

            foreach (var item in Items)
            {
                // Each entry is a separate fragment, so the sequence numbers inside it are scoped
                // to that fragment, and the same number here repeats across iterations.
                builder.AddContent(25, RenderListItem(item));
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "neo-audit-timeline");
            builder.AddAttribute(28, "role", "list");

            foreach (var item in Items)
            {
                builder.AddContent(29, RenderTimelineItem(item));
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the timeline layout for one entry: a tone-coloured marker with the action icon, then
    /// a body with the title, optional user, description, timestamp, IP and field changes. Variant
    /// is read when the fragment runs, so Compact strips the description, the IP address and the
    /// change rows.
    /// </summary>
    private RenderFragment RenderTimelineItem(NeoAuditEntry item) => builder =>
    {
        builder.OpenElement(30, "article");
        builder.AddAttribute(31, "class", GetItemClasses(item));
        builder.AddAttribute(32, "role", "listitem");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "neo-audit-marker");
        // The action colour is passed as a CSS custom property, so the stylesheet decides where
        // the tone is applied.
        builder.AddAttribute(35, "style", $"--neo-audit-tone:{item.ActionColor}");
        builder.OpenComponent<NeoIcon>(36);
        builder.AddComponentParameter(37, "Name", item.ActionIcon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(38, "\n        ");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "neo-audit-entry-body");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "neo-audit-entry-main");
        builder.OpenElement(43, "div");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "neo-audit-entry-title");
        builder.OpenElement(46, "strong");
        builder.AddContent(47, item.ActionText);
        builder.CloseElement();

        // The "por " prefix is written only together with a non-blank user name, so the prefix
        // never appears on its own.
        if (!string.IsNullOrWhiteSpace(item.UserName))
        {
            builder.OpenElement(48, "span");
            builder.AddContent(49, "por ");
            builder.AddContent(50, item.UserName);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(item.Description) && Variant != NeoAuditPanelVariant.Compact)
        {
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "neo-audit-entry-description");
            builder.AddContent(53, item.Description);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(54, "\n                ");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "neo-audit-entry-meta");

        // Timestamp and IP each appear only when non-blank, but the meta div itself is always
        // emitted.
        if (!string.IsNullOrWhiteSpace(item.TimestampText))
        {
            builder.OpenElement(57, "span");
            builder.AddContent(58, item.TimestampText);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(item.IpAddress) && Variant != NeoAuditPanelVariant.Compact)
        {
            builder.OpenElement(59, "span");
            builder.AddContent(60, item.IpAddress);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Change rows need both HasChanges and a non-Compact variant; each change is rendered by
        // RenderChange.
        if (item.HasChanges && Variant != NeoAuditPanelVariant.Compact)
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "neo-audit-changes");

            foreach (var change in item.Changes)
            {
                builder.AddContent(63, RenderChange(change));
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Builds the flat layout for one entry: action icon and text, then user and description, then
    /// timestamp and an optional IP. Unlike the timeline, the user, description and timestamp spans
    /// are written even when blank, the IP is the only optional part, and field changes are never
    /// shown.
    /// </summary>
    private RenderFragment RenderListItem(NeoAuditEntry item) => builder =>
    {
        builder.OpenElement(64, "article");
        builder.AddAttribute(65, "class", GetItemClasses(item));
        builder.AddAttribute(66, "role", "listitem");
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "neo-audit-list-action");
        builder.AddAttribute(69, "style", $"--neo-audit-tone:{item.ActionColor}");
        builder.OpenComponent<NeoIcon>(70);
        builder.AddComponentParameter(71, "Name", item.ActionIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(72, "\n            ");
        builder.OpenElement(73, "strong");
        builder.AddContent(74, item.ActionText);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(75, "\n        ");
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "neo-audit-list-detail");
        builder.OpenElement(78, "span");
        builder.AddContent(79, item.UserName);
        builder.CloseElement();
        builder.AddMarkupContent(80, "\n            ");
        builder.OpenElement(81, "span");
        builder.AddContent(82, item.Description);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(83, "\n        ");
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "neo-audit-entry-meta");
        builder.OpenElement(86, "span");
        builder.AddContent(87, item.TimestampText);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(item.IpAddress))
        {
            builder.OpenElement(88, "span");
            builder.AddContent(89, item.IpAddress);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Static because it needs only the change itself: it writes the field name, the old value, an
    /// arrow icon and the new value, in that order.
    /// </summary>
    private static RenderFragment RenderChange(NeoAuditChange change) => builder =>
    {
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "neo-audit-change");
        builder.OpenElement(92, "span");
        builder.AddAttribute(93, "class", "neo-audit-change-field");
        builder.AddContent(94, change.FieldName);
        builder.CloseElement();
        builder.AddMarkupContent(95, "\n        ");
        builder.OpenElement(96, "span");
        builder.AddAttribute(97, "class", "neo-audit-change-old");
        builder.AddContent(98, change.OldValue);
        builder.CloseElement();
        builder.AddMarkupContent(99, "\n        ");
        builder.OpenComponent<NeoIcon>(100);
        builder.AddComponentParameter(101, "Name", "arrow-right");
        builder.CloseComponent();
        builder.AddMarkupContent(102, "\n        ");
        builder.OpenElement(103, "span");
        builder.AddAttribute(104, "class", "neo-audit-change-new");
        builder.AddContent(105, change.NewValue);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Combines the base class, the lowercased variant name with a "variant-" prefix, and Class
    /// when it is not blank; for example Variant List with Class "wide" gives "neo-audit-panel
    /// variant-list wide".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-audit-panel",
            $"variant-{Variant.ToString().ToLowerInvariant()}"
        };

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// The action enum name is lowercased, while ActionTone is interpolated as it is, so the tone
    /// class keeps whatever casing that value's string form has.
    /// </summary>
    private string GetItemClasses(NeoAuditEntry item)
        => $"neo-audit-entry action-{item.Action.ToString().ToLowerInvariant()} tone-{item.ActionTone}";
}
