/*
 * Renders a panel of compliance checks: an optional header with title, description and action
 * content, an optional summary of counts per status, and either an empty state or a list with one
 * article per check. The four public counts are recomputed from Items on each access by filtering
 * on status. The summary reads all four during every render. Each check is drawn by a
 * RenderFragment that uses the check's own display properties, such as status text, icon, tone and
 * colours. The panel itself only chooses the layout and CSS classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoCompliancePanel : ComponentBase
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public bool ShowHeader { get; set; } = true;

    [Parameter]
    public bool ShowSummary { get; set; } = true;

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public IReadOnlyList<NeoComplianceCheck>? Items { get; set; }

    [Parameter]
    public string EmptyText { get; set; } = "No hay verificaciones de cumplimiento.";

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Any attribute that matches no parameter is captured here and spread onto the root section
    /// element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    public int PassedCount => Count(NeoComplianceStatus.Passed);

    public int FailedCount => Count(NeoComplianceStatus.Failed);

    public int WarningCount => Count(NeoComplianceStatus.Warning);

    public int PendingCount => Count(NeoComplianceStatus.Pending);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // These come after class and style, so a captured class or style entry replaces the
        // computed one; Blazor keeps the last duplicate attribute.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (ShowHeader)
        {
            builder.OpenElement(4, "header");
            builder.AddAttribute(5, "class", "neo-compliance-panel-header");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-compliance-panel-heading");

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
                builder.AddAttribute(13, "class", "neo-compliance-panel-actions");
                builder.AddContent(14, HeaderActions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (ShowSummary)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "neo-compliance-summary");
            builder.AddAttribute(17, "aria-label", "Resumen de cumplimiento");
            // Each summary entry is its own fragment with its own sequence numbering. The tone
            // only picks a CSS class; "Incumple" uses "danger", giving tone-danger.
            builder.AddContent(18, RenderSummaryItem("Cumple", PassedCount, "success"));
            builder.AddMarkupContent(19, "\n            ");
            builder.AddContent(20, RenderSummaryItem("Incumple", FailedCount, "danger"));
            builder.AddMarkupContent(21, "\n            ");
            builder.AddContent(22, RenderSummaryItem("Advertencia", WarningCount, "warning"));
            builder.AddMarkupContent(23, "\n            ");
            builder.AddContent(24, RenderSummaryItem("Pendiente", PendingCount, "info"));
            builder.CloseElement();
        }

        // A null list and an empty list both show the shield icon with EmptyText. Rows are
        // rendered only when at least one check is present.
        if (Items is null || Items.Count <= 0)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "neo-compliance-empty");
            builder.OpenComponent<NeoIcon>(27);
            builder.AddComponentParameter(28, "Name", "shield");
            builder.CloseComponent();
            builder.AddMarkupContent(29, "\n            ");
            builder.OpenElement(30, "span");
            builder.AddContent(31, EmptyText);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "neo-compliance-list");
            builder.AddAttribute(34, "role", "list");

            foreach (var check in Items)
            {
                // Every check's fragment shares sequence 35 and no key is set, so on re-render
                // each check's output is matched to the previous one by its position in Items.
                builder.AddContent(35, RenderCheck(check));
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A null Items gives zero for every status; otherwise the whole list is scanned on each call,
    /// so a render with the summary shown walks it four times.
    /// </summary>
    private int Count(NeoComplianceStatus status)
    {
        if (Items is null)
        {
            return 0;
        }

        return Items.Count(item => item.Status == status);
    }

    /// <summary>
    /// Static and closed over its arguments, so the fragment renders the count taken when it was
    /// created. ("Incumple", 2, "danger") produces a div with classes "neo-compliance-summary-item
    /// tone-danger" holding "2" and then "Incumple".
    /// </summary>
    private static RenderFragment RenderSummaryItem(string label, int count, string tone)
    {
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "neo-compliance-summary-item tone-" + tone);

            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "neo-compliance-summary-count");
            builder.AddContent(5, count);
            builder.CloseElement();

            builder.AddMarkupContent(6, "\n        ");

            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "neo-compliance-summary-label");
            builder.AddContent(9, label);
            builder.CloseElement();

            builder.CloseElement();
        };
    }

    private RenderFragment RenderCheck(NeoComplianceCheck item)
    {
        return builder =>
        {
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", GetCheckClasses(item));
            builder.AddAttribute(2, "role", "listitem");
            // Passes the check's colours to CSS as custom properties. StatusColor "#c00" and
            // StatusBackground "#fee" give "--neo-compliance-tone:#c00;--neo-compliance-bg:#fee;".
            builder.AddAttribute(3, "style", "--neo-compliance-tone:" + item.StatusColor + ";--neo-compliance-bg:" + item.StatusBackground + ";");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "neo-compliance-status-icon");
            builder.OpenComponent<NeoIcon>(7);
            builder.AddComponentParameter(8, "Name", item.StatusIcon);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(9, "\n        ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "neo-compliance-check-main");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "neo-compliance-check-title-row");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "neo-compliance-check-title");

            builder.OpenElement(19, "strong");
            // CheckName is always shown, while the category span is added only when Category is
            // not blank.
            builder.AddContent(20, item.CheckName);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(item.Category))
            {
                builder.OpenElement(23, "span");
                builder.AddContent(24, item.Category);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.AddMarkupContent(26, "\n                ");

            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "neo-compliance-status-pill");
            builder.AddContent(29, item.StatusText);
            builder.CloseElement();

            builder.CloseElement();

            // The description and comment blocks depend on the item's HasDescription and
            // HasComment flags, not on checking the text here.
            if (item.HasDescription)
            {
                builder.OpenElement(33, "p");
                builder.AddAttribute(34, "class", "neo-compliance-check-description");
                builder.AddContent(35, item.Description);
                builder.CloseElement();
            }

            if (item.HasComment)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "neo-compliance-comment");

                builder.OpenComponent<NeoIcon>(41);
                builder.AddComponentParameter(42, "Name", "comment");
                builder.CloseComponent();

                builder.AddMarkupContent(43, "\n                    ");

                builder.OpenElement(44, "span");
                builder.AddContent(45, item.Comment);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseElement();
        };
    }

    /// <summary>
    /// A hidden summary adds "no-summary". With Class "compact", the result is
    /// "neo-compliance-panel no-summary compact".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-compliance-panel" };

        if (!ShowSummary)
        {
            classes.Add("no-summary");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    private static string GetCheckClasses(NeoComplianceCheck item)
    {
        // The check's tone becomes a class suffix; a StatusTone of "danger" gives
        // "neo-compliance-check tone-danger".
        return "neo-compliance-check tone-" + item.StatusTone;
    }
}
