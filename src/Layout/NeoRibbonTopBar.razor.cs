/*
 * Renders a header bar with up to six regions in a fixed order: leading, identity (title and
 * subtitle), context, center, actions and trailing status. Several parameters are aliases that
 * resolve through fallback chains, and each optional region is written only when its resolved
 * content is non-null. GetClasses mirrors those same checks as has-* classes. GetStyle turns the
 * height limits into CSS custom properties and merges them with the caller's Style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Globalization;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoRibbonTopBar : ComponentBase
{
    [Parameter] public RenderFragment? LeadingContent { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public RenderFragment? TitleTemplate { get; set; }
    [Parameter] public RenderFragment? SubtitleTemplate { get; set; }
    [Parameter] public RenderFragment? CenterContent { get; set; }
    [Parameter] public RenderFragment? ContextContent { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }
    /// <summary>
    /// ActionsTemplate has no storage of its own and reads and writes Actions, so setting either
    /// parameter sets both.
    /// </summary>
    [Parameter]
    public RenderFragment? ActionsTemplate
    {
        get => Actions;
        set => Actions = value;
    }
    [Parameter] public RenderFragment? TrailingContent { get; set; }
    [Parameter] public RenderFragment? StatusContent { get; set; }
    [Parameter] public bool ShowSubtitle { get; set; } = true;
    [Parameter] public bool IsCompact { get; set; }
    [Parameter] public double? MinHeight { get; set; }
    [Parameter] public double? MaxHeight { get; set; }

    [Parameter] public string OverflowBehavior { get; set; } = "Clip";
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public string? Role { get; set; }

    [Parameter] public RenderFragment? LeftContent { get; set; }
    [Parameter] public RenderFragment? RightContent { get; set; }
    [Parameter] public RenderFragment? QuickAccessContent { get; set; }

    /// <summary>
    /// Leading content resolves to LeadingContent, then LeftContent, then QuickAccessContent.
    /// Trailing content resolves to StatusContent, then TrailingContent, then RightContent. The
    /// first non-null value wins and the rest are ignored.
    /// </summary>
    private RenderFragment? EffectiveLeadingContent => LeadingContent ?? LeftContent ?? QuickAccessContent;
    private RenderFragment? EffectiveActions => Actions;
    private RenderFragment? EffectiveContextContent => ContextContent;
    private RenderFragment? EffectiveTrailingContent => StatusContent ?? TrailingContent ?? RightContent;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", GetStyle());
        // A null Role or AriaLabel leaves that attribute out of the markup.
        builder.AddAttribute(3, "role", Role);
        builder.AddAttribute(4, "aria-label", AriaLabel);
        // Captured attributes come after aria-label, so a captured aria-label replaces the
        // AriaLabel value.
        builder.AddMultipleAttributes(5, AdditionalAttributes);

        if (EffectiveLeadingContent is not null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-ribbon-topbar-leading");
            builder.AddContent(8, EffectiveLeadingContent);
            builder.CloseElement();
        }

        // The identity container is always rendered, even when it holds no title or subtitle.
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "neo-ribbon-topbar-identity");

        // A TitleTemplate takes precedence over Title and is wrapped in a div rather than a span.
        // A blank Title with no template renders nothing.
        if (TitleTemplate is not null)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "neo-ribbon-topbar-title");
            builder.AddContent(13, TitleTemplate);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "neo-ribbon-topbar-title");
            builder.AddContent(16, Title);
            builder.CloseElement();
        }

        if (ShowSubtitle)
        {
            if (SubtitleTemplate is not null)
            {
                // A SubtitleTemplate is added without a wrapper or subtitle class, so it supplies
                // its own markup. With ShowSubtitle false, neither form renders.
                builder.AddContent(17, SubtitleTemplate);
            }
            else if (!string.IsNullOrWhiteSpace(Subtitle))
            {
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "neo-ribbon-topbar-subtitle");
                builder.AddContent(20, Subtitle);
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        if (EffectiveContextContent is not null)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "neo-ribbon-topbar-context");
            builder.AddContent(23, EffectiveContextContent);
            builder.CloseElement();
        }

        if (CenterContent is not null)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "neo-ribbon-topbar-center");
            builder.AddContent(26, CenterContent);
            builder.CloseElement();
        }

        if (EffectiveActions is not null)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "neo-ribbon-topbar-actions");
            builder.AddContent(29, EffectiveActions);
            builder.CloseElement();
        }

        if (EffectiveTrailingContent is not null)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "neo-ribbon-topbar-status");
            builder.AddContent(32, EffectiveTrailingContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-ribbon-topbar"
        };

        if (IsCompact)
        {
            classes.Add("is-compact");
        }

        if (!ShowSubtitle)
        {
            classes.Add("hide-subtitle");
        }

        // has-title counts a template even when Title is blank. has-subtitle also requires
        // ShowSubtitle, so the class never appears for a hidden subtitle.
        if (!string.IsNullOrWhiteSpace(Title) || TitleTemplate is not null)
        {
            classes.Add("has-title");
        }

        if (ShowSubtitle && (!string.IsNullOrWhiteSpace(Subtitle) || SubtitleTemplate is not null))
        {
            classes.Add("has-subtitle");
        }

        if (EffectiveLeadingContent is not null)
        {
            classes.Add("has-leading");
        }

        if (EffectiveContextContent is not null)
        {
            classes.Add("has-context");
        }

        if (CenterContent is not null)
        {
            classes.Add("has-center");
        }

        if (EffectiveActions is not null)
        {
            classes.Add("has-actions");
        }

        if (EffectiveTrailingContent is not null)
        {
            classes.Add("has-trailing");
        }

        // This class is always present; the default "Clip" adds overflow-clip.
        classes.Add("overflow-" + NormalizeToken(OverflowBehavior));
        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Builds the inline style, or returns null when there is nothing to add so the style attribute
    /// is dropped. Example: MinHeight 40.5 and Style "color:red;" give
    /// "--neo-ribbon-topbar-min-height:40.5px;color:red".
    /// </summary>
    private string? GetStyle()
    {
        var styles = new List<string>();

        if (MinHeight.HasValue)
        {
            // Invariant culture keeps the decimal separator as ".", which CSS requires, whatever
            // the current culture is.
            styles.Add(string.Create(CultureInfo.InvariantCulture, $"--neo-ribbon-topbar-min-height:{MinHeight}px"));
        }

        if (MaxHeight.HasValue)
        {
            styles.Add(string.Create(CultureInfo.InvariantCulture, $"--neo-ribbon-topbar-max-height:{MaxHeight}px"));
        }

        if (!string.IsNullOrWhiteSpace(Style))
        {
            // Trailing semicolons are trimmed because the parts are joined with ";", which would
            // otherwise produce ";;".
            styles.Add(Style.TrimEnd(';'));
        }

        return styles.Count == 0 ? null : string.Join(";", styles);
    }

    /// <summary>
    /// Blank input maps to "clip". Other values are trimmed and lower-cased, and underscores and
    /// spaces become hyphens, so " No_Wrap " becomes "no-wrap".
    /// </summary>
    private static string NormalizeToken(string? value)
        => string.IsNullOrWhiteSpace(value) ? "clip" : value.Trim().ToLowerInvariant().Replace('_', '-').Replace(' ', '-');
}
