/*
 * Renders a full application page: a header built from NeoRibbonTopBar, an optional NeoRibbon, and
 * a body with optional side panels around the main area. The page fills the top bar's leading,
 * center, action and trailing slots with inline render fragments. As a result, the launcher,
 * agency label, search box and New button all draw on this component's parameters and on its one
 * private launcher flag. Tab and search changes come back through private handlers, which store
 * the new value locally and then raise the bound callbacks. The modifier classes on the root
 * element use the same conditions that decide which optional regions render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Ribbon page shell with header, application launcher, top-level tabs, agency label and application actions.
/// </summary>
public class NeoRibbonPage : ComponentBase
{
    /// <summary>Application title shown in the ribbon header.</summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>Application subtitle/section shown next to the title.</summary>
    [Parameter]
    public string? Subtitle { get; set; }

    /// <summary>Organization, ministry or institution label shown in the header.</summary>
    [Parameter]
    public string? AgencyLabel { get; set; }

    /// <summary>Official application launcher items displayed in the leading side of the header.</summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonPageAppLauncherItem>? AppLauncherItems { get; set; }

    /// <summary>
    /// Top-level ribbon tabs. Use NeoRibbonTab as direct children.
    /// </summary>
    [Parameter]
    public RenderFragment? RibbonTabs { get; set; }

    /// <summary>
    /// Main content. You can also use child content directly.
    /// </summary>
    [Parameter]
    public RenderFragment? MainContent { get; set; }

    /// <summary>Child content, treated as main content when MainContent is not provided.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional left content.</summary>
    [Parameter]
    public RenderFragment? LeftPanelContent { get; set; }

    /// <summary>Optional right content.</summary>
    [Parameter]
    public RenderFragment? RightPanelContent { get; set; }

    /// <summary>Optional secondary context row below the main header actions.</summary>
    [Parameter]
    public RenderFragment? HeaderBottomContent { get; set; }

    /// <summary>Optional content in the center area of the header, after the agency label and search.</summary>
    [Parameter]
    public RenderFragment? HeaderCenterContent { get; set; }

    /// <summary>Optional application-level action controls placed after the default New quick action.</summary>
    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    /// <summary>Optional status, user, theme or notification content at the trailing side.</summary>
    [Parameter]
    public RenderFragment? HeaderTrailingContent { get; set; }

    /// <summary>Optional content shown at the leading side of the header, after the application launcher.</summary>
    [Parameter]
    public RenderFragment? LeadingContent { get; set; }

    /// <summary>Shows the ribbon when tabs are provided.</summary>
    [Parameter]
    public bool ShowRibbon { get; set; } = true;

    /// <summary>Shows the command search control.</summary>
    [Parameter]
    public bool ShowSearch { get; set; } = true;

    /// <summary>Shows the default New quick action.</summary>
    [Parameter]
    public bool ShowQuickActionNew { get; set; } = true;

    /// <summary>Shows the left panel when content is provided.</summary>
    [Parameter]
    public bool ShowLeftPanel { get; set; }

    /// <summary>Shows the right panel when content is provided.</summary>
    [Parameter]
    public bool ShowRightPanel { get; set; }

    /// <summary>Shows the header bottom content when content is provided.</summary>
    [Parameter]
    public bool ShowHeaderBottom { get; set; }

    /// <summary>Removes the default main surface padding so pages can render their own full-bleed shell.</summary>
    [Parameter]
    public bool FullBleedMainContent { get; set; }

    /// <summary>Raised when the default Quick Access New action is clicked.</summary>
    [Parameter]
    public EventCallback<MouseEventArgs> OnQuickActionNew { get; set; }

    /// <summary>Active ribbon tab key.</summary>
    [Parameter]
    public string? ActiveTabKey { get; set; }

    /// <summary>Active tab changed callback.</summary>
    [Parameter]
    public EventCallback<string> ActiveTabKeyChanged { get; set; }

    /// <summary>Raised when the active tab changes.</summary>
    [Parameter]
    public EventCallback<string> TabChanged { get; set; }

    /// <summary>Command bar search text.</summary>
    [Parameter]
    public string? SearchText { get; set; }

    /// <summary>Search text changed callback.</summary>
    [Parameter]
    public EventCallback<string> SearchTextChanged { get; set; }

    /// <summary>New quick action text.</summary>
    [Parameter]
    public string QuickActionNewText { get; set; } = "Nuevo";

    /// <summary>Search placeholder text.</summary>
    [Parameter]
    public string SearchPlaceholder { get; set; } = "Buscar";

    /// <summary>Additional CSS classes.</summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>Additional CSS styles.</summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>Accessible description.</summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>Additional attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Open state of the application launcher list. Only this component owns it, and only the
    /// launcher button toggles it. It is not a parameter, so a parent cannot open or close the
    /// list.
    /// </summary>
    private bool _appLauncherOpen;

    /// <summary>
    /// Builds the root div, which holds the header (top bar plus the optional bottom row), then the
    /// ribbon, then the body div. The header and ribbon are siblings inside the root. The body
    /// holds the left aside, main and the right aside, in that order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        builder.OpenElement(4, "header");
        builder.AddAttribute(5, "class", "neo-ribbon-page-header");
        builder.OpenComponent<NeoRibbonTopBar>(6);
        builder.AddComponentParameter(7, "Title", Title);
        builder.AddComponentParameter(8, "Subtitle", Subtitle);
        // The launcher appears only when at least one item is supplied. A null or empty list
        // renders no button and no list, which leaves just LeadingContent in this slot.
        builder.AddAttribute(9, "LeadingContent", (RenderFragment)(leading =>
        {
            var launcherItems = AppLauncherItems;
            if (launcherItems is not null && launcherItems.Count > 0)
            {
                leading.OpenElement(10, "button");
                leading.AddAttribute(11, "type", "button");
                leading.AddAttribute(12, "class", "neo-ribbon-page-app-launcher");
                leading.AddAttribute(13, "aria-label", "Aplicaciones");
                // aria-expanded is written as a string because Blazor drops an attribute whose
                // value is bool false, and the closed state still needs an explicit "false".
                leading.AddAttribute(74, "aria-expanded", _appLauncherOpen ? "true" : "false");
                // The callback is created with this component as its receiver, so the page
                // re-renders after the toggle. Both aria-expanded and the list's hidden attribute
                // then pick up the new state.
                leading.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _appLauncherOpen = !_appLauncherOpen));
                leading.OpenComponent<SolleVo.UiKit.Blazor.Components.Presentation.NeoIcon>(14);
                leading.AddComponentParameter(15, "Name", "apps");
                leading.CloseComponent();
                leading.CloseElement();
                leading.AddMarkupContent(16, "\n                    ");

                leading.OpenElement(17, "div");
                leading.AddAttribute(18, "class", "neo-ribbon-page-app-list");
                leading.AddAttribute(19, "role", "list");
                // Passing a bool lets Blazor write a bare hidden attribute while the list is
                // closed and leave it out entirely while the list is open.
                leading.AddAttribute(76, "hidden", !_appLauncherOpen);

                // Disabled items are left out rather than shown greyed. With three items of which
                // one is disabled, the list holds two entries. If every item is disabled, the
                // button still renders over an empty list.
                foreach (var launcherItem in launcherItems.Where(entry => !entry.Disabled))
                {
                    // A non-blank Url makes the item a link. A null or whitespace Url falls back
                    // to a span with the same class and role, which cannot be navigated to.
                    if (!string.IsNullOrWhiteSpace(launcherItem.Url))
                    {
                        leading.OpenElement(20, "a");
                        leading.AddAttribute(21, "class", "neo-ribbon-page-app-item");
                        leading.AddAttribute(22, "href", launcherItem.Url);
                        leading.AddAttribute(23, "role", "listitem");
                        leading.AddContent(24, RenderLauncherItem(launcherItem));
                        leading.CloseElement();
                    }
                    else
                    {
                        leading.OpenElement(25, "span");
                        leading.AddAttribute(26, "class", "neo-ribbon-page-app-item");
                        leading.AddAttribute(27, "role", "listitem");
                        leading.AddContent(28, RenderLauncherItem(launcherItem));
                        leading.CloseElement();
                    }
                }

                leading.CloseElement();
            }

            // LeadingContent is appended after the launcher in every case, including when there
            // are no launcher items.
            leading.AddContent(29, LeadingContent);
        }));
        builder.AddAttribute(30, "CenterContent", (RenderFragment)(center =>
        {
            // A whitespace-only label counts as absent, so no empty agency span is rendered.
            if (!string.IsNullOrWhiteSpace(AgencyLabel))
            {
                center.OpenElement(31, "span");
                center.AddAttribute(32, "class", "neo-ribbon-page-agency");
                center.AddContent(33, AgencyLabel);
                center.CloseElement();
            }

            if (ShowSearch)
            {
                center.OpenElement(34, "div");
                center.AddAttribute(35, "class", "neo-ribbon-page-search");
                center.OpenComponent<NeoSearchBox>(36);
                center.AddComponentParameter(37, "Text", SearchText);
                // Typing goes through OnSearchTextChanged, so SearchText is updated here before
                // the parent is told.
                center.AddComponentParameter(38, "TextChanged", EventCallback.Factory.Create<string>(this, OnSearchTextChanged));
                center.AddComponentParameter(39, "PlaceholderText", SearchPlaceholder);
                center.AddComponentParameter(40, "ShowSearchButton", false);
                center.AddComponentParameter(41, "Density", "Small");
                center.CloseComponent();
                center.CloseElement();
            }

            // HeaderCenterContent always comes last in the center slot, after the agency label and
            // the search box.
            center.AddContent(42, HeaderCenterContent);
        }));
        builder.AddAttribute(43, "Actions", (RenderFragment)(actions =>
        {
            // The built-in New button comes before any HeaderActions. Turning it off leaves only
            // the caller's actions in the slot.
            if (ShowQuickActionNew)
            {
                actions.OpenComponent<SolleVo.UiKit.Blazor.Components.Actions.NeoButton>(44);
                actions.AddComponentParameter(45, "Variant", "Accent");
                actions.AddComponentParameter(46, "Size", "Small");
                // OnNewClicked passes the mouse event on to OnQuickActionNew. When no handler is
                // bound, invoking the empty EventCallback completes without doing anything.
                actions.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNewClicked));
                actions.AddAttribute(48, "ChildContent", (RenderFragment)(button => button.AddContent(49, QuickActionNewText)));
                actions.CloseComponent();
            }

            actions.AddContent(50, HeaderActions);
        }));
        builder.AddAttribute(51, "TrailingContent", (RenderFragment)(trailing => trailing.AddContent(52, HeaderTrailingContent)));
        builder.CloseComponent();

        // The bottom row needs both the flag and the content. If either is missing, the row and
        // the has-header-bottom class are both absent.
        if (ShowHeaderBottom && HeaderBottomContent is not null)
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "neo-ribbon-page-header-bottom");
            builder.AddContent(55, HeaderBottomContent);
            builder.CloseElement();
        }

        builder.CloseElement();

        // The tabs fragment is wrapped as the ribbon's ChildContent, so the NeoRibbonTab children
        // render inside the ribbon and can reach it.
        if (ShowRibbon && RibbonTabs is not null)
        {
            builder.OpenComponent<NeoRibbon>(56);
            builder.AddComponentParameter(57, "ActiveTabKey", ActiveTabKey);
            // The ribbon reports tab changes to OnActiveTabChanged rather than straight to the
            // parent, so the page keeps its own copy of the key.
            builder.AddComponentParameter(58, "ActiveTabKeyChanged", EventCallback.Factory.Create<string>(this, OnActiveTabChanged));
            builder.AddComponentParameter(59, "Class", "neo-ribbon-page-ribbon");
            builder.AddAttribute(60, "ChildContent", (RenderFragment)(tabs => tabs.AddContent(61, RibbonTabs)));
            builder.CloseComponent();
        }

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "neo-ribbon-page-body");

        if (ShowLeftPanel && LeftPanelContent is not null)
        {
            builder.OpenElement(64, "aside");
            builder.AddAttribute(65, "class", "neo-ribbon-page-left");
            builder.AddContent(66, LeftPanelContent);
            builder.CloseElement();
        }

        builder.OpenElement(67, "main");
        builder.AddAttribute(68, "class", "neo-ribbon-page-main");
        // MainContent takes precedence over ChildContent. If both are given, ChildContent is
        // ignored; if neither is given, main renders empty.
        if (MainContent is not null)
        {
            builder.AddContent(69, MainContent);
        }
        else
        {
            builder.AddContent(70, ChildContent);
        }
        builder.CloseElement();

        if (ShowRightPanel && RightPanelContent is not null)
        {
            builder.OpenElement(71, "aside");
            builder.AddAttribute(72, "class", "neo-ribbon-page-right");
            builder.AddContent(73, RightPanelContent);
            builder.CloseElement();
        }

        // Closes the body div; the following call closes the root div opened first.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the inner content shared by link and span launcher entries: an icon only when Icon is
    /// non-blank, followed by the item text in a span.
    /// </summary>
    private RenderFragment RenderLauncherItem(NeoRibbonPageAppLauncherItem item) => builder =>
    {
        var sequence = 0;

        if (!string.IsNullOrWhiteSpace(item.Icon))
        {
            builder.OpenComponent<SolleVo.UiKit.Blazor.Components.Presentation.NeoIcon>(sequence++);
            builder.AddAttribute(sequence++, "Name", item.Icon);
            builder.CloseComponent();
        }

        builder.OpenElement(sequence++, "span");
        builder.AddContent(sequence++, item.Text);
        builder.CloseElement();
    };

    /// <summary>
    /// Only forwards the click; the page keeps no state for the New action.
    /// </summary>
    private async Task OnNewClicked(MouseEventArgs args)
    {
        await OnQuickActionNew.InvokeAsync(args);
    }

    /// <summary>
    /// Stores the key first, so the next render passes it back to the ribbon even when no parent
    /// binds ActiveTabKey. It then raises ActiveTabKeyChanged and TabChanged in that order,
    /// awaiting each one. A parent using two-way binding therefore holds the new key before any
    /// TabChanged handler runs.
    /// </summary>
    private async Task OnActiveTabChanged(string key)
    {
        ActiveTabKey = key;
        await ActiveTabKeyChanged.InvokeAsync(key);
        await TabChanged.InvokeAsync(key);
    }

    /// <summary>
    /// Keeps the text locally so the search box receives it again on re-render, then notifies
    /// SearchTextChanged.
    /// </summary>
    private async Task OnSearchTextChanged(string value)
    {
        SearchText = value;
        await SearchTextChanged.InvokeAsync(value);
    }


    /// <summary>
    /// Each modifier class uses the same condition that renders its region, so the has-* classes
    /// match what is drawn. Example: ShowLeftPanel true with no LeftPanelContent, a ribbon with
    /// tabs, and Class "wide" give "neo-ribbon-page has-ribbon wide".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-ribbon-page"
        };

        if (ShowLeftPanel && LeftPanelContent is not null)
        {
            classes.Add("has-left-panel");
        }

        if (ShowRightPanel && RightPanelContent is not null)
        {
            classes.Add("has-right-panel");
        }

        if (ShowRibbon && RibbonTabs is not null)
        {
            classes.Add("has-ribbon");
        }

        if (ShowHeaderBottom && HeaderBottomContent is not null)
        {
            classes.Add("has-header-bottom");
        }

        if (FullBleedMainContent)
        {
            classes.Add("has-full-bleed-main");
        }

        // Caller classes go last, and whitespace-only values are skipped so no stray separator is
        // joined in.
        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }
}
