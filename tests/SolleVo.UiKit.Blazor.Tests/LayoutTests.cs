/*
 * Drives the layout, navigation, list, tree and input components through their rendered markup:
 * parameters supply data and callbacks that capture results, events are fired on elements, and
 * assertions read classes, attributes, inline styles and text. The shell tests move the
 * NavigationManager before rendering, since the shell chooses the selected entry and the open
 * group from the current address. RenderShell supplies a shared two-entry navigation: a top-level
 * home link and a group holding one child. JavaScript calls are faked: a local storage read
 * returns a set value, and the overlay and splitter modules are set up so their invocations and
 * arguments can be checked. Several tests re-render with unchanged parent parameters to show that
 * state the component changed itself is kept.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Domain;
using SolleVo.UiKit.Blazor.Components.Inputs;
using SolleVo.UiKit.Blazor.Components.Layout;
using SolleVo.UiKit.Blazor.Components.Navigation;

namespace SolleVo.UiKit.Blazor.Tests;

public class LayoutTests : TestBase
{
    /// <summary>
    /// Home matches only its exact address through NavLinkMatch.All. The sales group has no Href of
    /// its own and holds the orders child, whose Href is relative.
    /// </summary>
    private static NeoNavigationEntry[] Entries() =>
    [
        new() { Id = "home", Label = "Inicio", Href = "/", Match = NavLinkMatch.All },
        new() { Id = "sales", Label = "Ventas", Children = [new() { Id = "orders", Label = "Pedidos", Href = "orders" }] },
    ];

    /// <summary>
    /// Every shell test starts from these parameters; more can add further ones after them.
    /// </summary>
    private IRenderedComponent<NeoApplicationShell> RenderShell(Action<ComponentParameterCollectionBuilder<NeoApplicationShell>>? more = null) =>
        Render<NeoApplicationShell>(p =>
        {
            p.Add(x => x.PrimaryNavigation, Entries()).Add(x => x.AppTitle, "Suite").Add(x => x.UserText, "Ana")
             .Add(x => x.ChildContent, "<p id=\"page\">Página</p>");
            more?.Invoke(p);
        });

    [Fact]
    public void Shell_renders_header_sidebar_and_page_and_selects_the_entry_of_the_route_opening_its_group()
    {
        // With /orders/5 current at first render, the orders child must be selected by prefix and
        // its sales group opened.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/orders/5");
        var cut = RenderShell();

        Assert.Equal("Suite", cut.Find(".neo-main-shell-brand").TextContent);
        Assert.Equal("Ana", cut.Find(".neo-main-shell-header-end").TextContent);
        // A sidebar that nothing has collapsed is expected at 248px wide.
        Assert.Contains("width:248px", cut.Find(".neo-main-shell-sidebar").GetAttribute("style"));
        Assert.NotNull(cut.Find("main #page"));
        Assert.Equal("true", cut.Find(".neo-nav-category-btn").GetAttribute("aria-expanded"));
        Assert.Equal("Pedidos", cut.Find("[aria-current=page]").TextContent.Trim());

        // The shell follows a later navigation without a new render call; WaitForAssertion retries
        // until the selection moves to Inicio.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/");
        cut.WaitForAssertion(() => Assert.Equal("Inicio", cut.Find("[aria-current=page]").TextContent.Trim()));

        // With ShowHeader false the header element is not rendered at all.
        var bare = Render<NeoApplicationShell>(p => p.Add(x => x.ShowHeader, false));
        Assert.Empty(bare.FindAll(".neo-main-shell-header"));
    }

    /// <summary>
    /// Each row is href, match mode, current address and whether the entry is selected. Prefix
    /// needs a path boundary: orders matches orders/5 but not orders-archive. All needs the whole
    /// address, ignoring case, so ORDERS matches orders. A query in the href must be found in the
    /// address's query: tab=a matches tab=a&amp;page=2 but not tab=b.
    /// </summary>
    [Theory]
    [InlineData("orders", NavLinkMatch.Prefix, "orders/5", true)]
    [InlineData("orders", NavLinkMatch.Prefix, "orders-archive", false)]
    [InlineData("orders", NavLinkMatch.All, "orders/5", false)]
    [InlineData("ORDERS", NavLinkMatch.All, "orders", true)]
    [InlineData("list?tab=a", NavLinkMatch.Prefix, "list?tab=a&page=2", true)]
    [InlineData("list?tab=a", NavLinkMatch.Prefix, "list?tab=b", false)]
    public void Shell_route_matching(string href, NavLinkMatch match, string url, bool selected)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        var cut = Render<NeoApplicationShell>(p => p.Add(x => x.PrimaryNavigation, new[] { new NeoNavigationEntry { Label = "Pedidos", Href = href, Match = match } }));

        Assert.Equal(selected, cut.FindAll("[aria-current=page]").Any(e => e.TextContent.Contains("Pedidos")));
    }

    [Fact]
    public void Shell_selects_the_longest_matching_route_and_takes_the_first_value_of_a_repeated_query_key()
    {
        // Both the parent orders and the child orders/open?estado=a match this address; the child
        // wins as the longer route, and only the first estado value, a, is compared.
        Services.GetRequiredService<NavigationManager>().NavigateTo("orders/open?estado=a&estado=b");
        var cut = Render<NeoApplicationShell>(p => p.Add(x => x.PrimaryNavigation, new[]
        {
            new NeoNavigationEntry { Label = "Pedidos", Href = "orders", Children = [new() { Label = "Abiertos", Href = "orders/open?estado=a" }] },
        }));

        Assert.Equal("Abiertos", cut.Find("[aria-current=page]").TextContent.Trim());
    }

    [Fact]
    public void Shell_group_opened_by_the_user_stays_open_across_renders_and_invoking_a_child_navigates()
    {
        // No entry in the sales group matches the starting address, so the group starts closed
        // with no child buttons rendered.
        var cut = RenderShell();
        Assert.Empty(cut.FindAll(".neo-nav-subitem-btn"));

        cut.Find(".neo-nav-category-btn").Click();
        // A re-render must not close a group the user opened.
        cut.Render();
        Assert.Equal("true", cut.Find(".neo-nav-category-btn").GetAttribute("aria-expanded"));

        // Clicking the child navigates to its relative Href, and the group stays open after the
        // navigation.
        cut.Find(".neo-nav-subitem-btn").Click();
        Assert.EndsWith("/orders", Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Equal("true", cut.Find(".neo-nav-category-btn").GetAttribute("aria-expanded"));
    }

    [Fact]
    public void Shell_collapse_is_restored_from_local_storage_and_written_back_on_toggle()
    {
        // Reading the prefixed storage key for "main" returns "true", so the shell should restore
        // a collapsed sidebar.
        JSInterop.Setup<string?>("localStorage.getItem", "sollevo.application-shell:main").SetResult("true");
        bool? raised = null;
        var cut = RenderShell(p => p.Add(x => x.PersistStateKey, "main").Add(x => x.IsNavigationCollapsedChanged, v => raised = v));

        // The restore lands after first render, hence the retry; 60px is the collapsed width, and
        // IsNavigationCollapsedChanged is raised with true.
        cut.WaitForAssertion(() => Assert.Contains("width:60px", cut.Find(".neo-main-shell-sidebar").GetAttribute("style")));
        Assert.True(raised);
        // A further render keeps the restored collapsed state even though the parent never set
        // IsNavigationCollapsed.
        cut.Render();
        Assert.Equal("collapsed", cut.Find(".neo-application-shell").GetAttribute("data-navigation-state"));

        // Toggling expands the sidebar to 248px and writes "false" under the same prefixed key.
        cut.Find(".neo-nav-toggle").Click();
        Assert.Contains("width:248px", cut.Find(".neo-main-shell-sidebar").GetAttribute("style"));
        var write = JSInterop.VerifyInvoke("localStorage.setItem");
        Assert.Equal(new object?[] { "sollevo.application-shell:main", "false" }, write.Arguments);
        // The unbound parent renders again with its unchanged false.
        cut.Find(".neo-nav-toggle").Click();
        cut.Render();
        // After the second toggle the shell stays collapsed through the re-render; the repeated
        // false from the parent does not expand it.
        Assert.Equal("collapsed", cut.Find(".neo-application-shell").GetAttribute("data-navigation-state"));
    }

    [Fact]
    public void Shell_mobile_navigation_opens_from_the_toggle_expanded_and_closes_on_escape()
    {
        // Starting collapsed shows that opening the mobile panel also marks the navigation as
        // expanded while it is open.
        var cut = RenderShell(p => p.Add(x => x.IsNavigationCollapsed, true));
        var shell = () => cut.Find(".neo-application-shell");

        cut.Find(".neo-application-shell-mobile-nav-toggle").Click();
        cut.Render();
        Assert.Equal("true", shell().GetAttribute("data-mobile-navigation-open"));
        Assert.Equal("expanded", shell().GetAttribute("data-navigation-state"));

        // Escape on the navigation panel closes it and returns the state to collapsed, with no
        // render call in between.
        cut.Find(".neo-application-shell-navigation-panel").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Equal("false", shell().GetAttribute("data-mobile-navigation-open"));
        Assert.Equal("collapsed", shell().GetAttribute("data-navigation-state"));
    }

    [Fact]
    public void Card_section_and_field_render_their_slots_and_a_clickable_card_reports_clicks()
    {
        var clicks = 0;
        // The footer is given as markup text. With IsClickable set, one click on the card element
        // raises Click once.
        var card = Render<NeoCard>(p => p.Add(x => x.Title, "Pedidos").Add(x => x.Footer, "<span>pie</span>")
            .Add(x => x.IsClickable, true).Add(x => x.Click, () => clicks++));
        Assert.Equal("Pedidos", card.Find(".neo-card-title").TextContent);
        card.Find(".neo-card").Click();
        Assert.Equal(1, clicks);

        // Required shows a marker element, the validation message appears in the markup, and the
        // child input is rendered inside the field.
        var field = Render<NeoField>(p => p.Add(x => x.Label, "Nombre").Add(x => x.Required, true)
            .Add(x => x.ValidationMessage, "Obligatorio").Add(x => x.ChildContent, "<input id=\"n\" />"));
        Assert.NotNull(field.Find(".neo-field-required"));
        Assert.Contains("Obligatorio", field.Markup);
        Assert.NotNull(field.Find("input#n"));

        var section = Render<NeoSection>(p => p.Add(x => x.Title, "Datos").Add(x => x.ChildContent, "<p>cuerpo</p>"));
        Assert.Contains("Datos", section.Markup);
        Assert.Contains("cuerpo", section.Markup);
    }

    [Fact]
    public void Form_section_collapses_and_the_footer_primary_button_reports_clicks_unless_saving()
    {
        // The toggle flips the hidden attribute on the content, so the content stays in the markup
        // while collapsed.
        var section = Render<NeoFormSection>(p => p.Add(x => x.Title, "General").Add(x => x.IsCollapsible, true)
            .Add(x => x.ChildContent, "<p>campos</p>"));
        section.Find(".neo-form-section-toggle").Click();
        Assert.True(section.Find(".neo-form-section-content").HasAttribute("hidden"));
        section.Find(".neo-form-section-toggle").Click();
        Assert.False(section.Find(".neo-form-section-content").HasAttribute("hidden"));

        var saves = 0;
        var footer = Render<NeoFormFooter>(p => p.Add(x => x.PrimaryButtonText, "Guardar").Add(x => x.PrimaryButtonClick, () => saves++));
        footer.Find(".neo-form-footer-primary-btn").Click();
        Assert.Equal(1, saves);
        // While IsSaving is true the primary button is disabled.
        footer.Render(p => p.Add(x => x.IsSaving, true));
        Assert.True(footer.Find(".neo-form-footer-primary-btn").HasAttribute("disabled"));

        var grid = Render<NeoFormGrid>(p => p.Add(x => x.Columns, 3));
        // Columns becomes a CSS custom property in the grid's inline style.
        Assert.Contains("--neo-form-grid-columns: 3", grid.Find(".neo-form-grid").GetAttribute("style"));
    }

    [Fact]
    public void List_selects_one_value_skips_disabled_items_and_toggles_values_in_multiple_mode()
    {
        // c is disabled. In single mode a click selects b, and Enter on c leaves the selection at
        // b.
        var items = new List<NeoListItem> { new() { Value = "a", Text = "A" }, new() { Value = "b", Text = "B" }, new() { Value = "c", Text = "C", Disabled = true } };
        string? selected = null;
        var cut = Render<NeoList>(p => p.Add(x => x.Items, items).Add(x => x.SelectionMode, ListSelectionMode.Single)
            .Add(x => x.SelectedValueChanged, v => selected = v));

        cut.FindAll("[role=option]")[1].Click();
        Assert.Equal("b", selected);
        Assert.Equal("true", cut.FindAll("[role=option]")[1].GetAttribute("aria-selected"));
        cut.FindAll("[role=option]")[2].KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal("b", selected);

        List<string>? values = null;
        // In multiple mode with a and b selected, clicking b removes it and the callback receives
        // the remaining list with only a.
        var multi = Render<NeoList>(p => p.Add(x => x.Items, items).Add(x => x.SelectionMode, ListSelectionMode.Multiple)
            .Add(x => x.SelectedValues, new List<string> { "a", "b" }).Add(x => x.SelectedValuesChanged, v => values = v));
        multi.FindAll("[role=option]")[1].Click();
        Assert.Equal(new[] { "a" }, values);
    }

    /// <summary>
    /// Two roots, a branch with two children and a leaf; until a branch is expanded only the two
    /// roots render as tree items.
    /// </summary>
    private static List<NeoTreeViewItemData> Tree() =>
    [
        new() { Id = "sales", Text = "Ventas", Children = [new() { Id = "orders", Text = "Pedidos" }, new() { Id = "bills", Text = "Facturas" }] },
        new() { Id = "buy", Text = "Compras" },
    ];

    [Fact]
    public void Tree_selects_nothing_until_clicked_and_a_click_on_a_branch_expands_and_selects_it()
    {
        NeoTreeViewItemData? selected = null;
        var cut = Render<NeoTreeView>(p => p.Add(x => x.Items, Tree()).Add(x => x.SelectedItemChanged, v => selected = v));
        Assert.Empty(cut.FindAll(".neo-treeview-item.is-selected"));
        Assert.Equal(2, cut.FindAll("[role=treeitem]").Count);

        // Clicking the branch header both selects and expands it: two roots plus two children make
        // four tree items.
        cut.Find(".neo-treeview-item-header").Click();
        Assert.Equal("Ventas", selected?.Text);
        Assert.Equal(4, cut.FindAll("[role=treeitem]").Count);

        // Passing the reported item back as SelectedItem marks exactly that one header as
        // selected.
        cut.Render(p => p.Add(x => x.SelectedItem, selected));
        Assert.Equal("Ventas", Assert.Single(cut.FindAll(".neo-treeview-item.is-selected > .neo-treeview-item-header")).TextContent.Trim());
    }

    [Fact]
    public void Tree_keyboard_moves_focus_expands_collapses_and_returns_to_the_parent()
    {
        var cut = Render<NeoTreeView>(p => p.Add(x => x.Items, Tree()));
        var tree = () => cut.Find("[role=tree]");
        // The focused row is the single header with tabindex 0.
        string Focused() => cut.Find(".neo-treeview-item-header[tabindex='0'] .neo-treeview-item-text").TextContent;

        Assert.Equal("Ventas", Focused());
        // Pressed on the row, as in the browser: it bubbles to the tree and must act once.
        cut.Find(".neo-treeview-item-header").KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        // ArrowRight on a closed branch expands it and leaves focus there; the event reaching the
        // tree as well must not move focus a second time.
        Assert.Equal("Ventas", Focused());
        Assert.Equal(4, cut.FindAll("[role=treeitem]").Count);
        // ArrowRight on an open branch moves focus into its first child.
        tree().KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        Assert.Equal("Pedidos", Focused());
        // End goes to the last visible item, the root leaf; ArrowUp then reaches the last child of
        // the open branch.
        tree().KeyDown(new KeyboardEventArgs { Key = "End" });
        Assert.Equal("Compras", Focused());
        tree().KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        Assert.Equal("Facturas", Focused());
        // ArrowLeft on a child moves to its parent; pressed again on the open parent, it collapses
        // it back to two items.
        tree().KeyDown(new KeyboardEventArgs { Key = "ArrowLeft" });
        Assert.Equal("Ventas", Focused());
        tree().KeyDown(new KeyboardEventArgs { Key = "ArrowLeft" });
        Assert.Equal(2, cut.FindAll("[role=treeitem]").Count);
        // Typing a letter moves focus to the next item whose text starts with it, ignoring case,
        // so c reaches Compras.
        tree().KeyDown(new KeyboardEventArgs { Key = "c" });
        Assert.Equal("Compras", Focused());
    }

    [Fact]
    public void Tree_single_expand_keeps_the_path_open_and_clicks_star_and_dom_focus_follow_the_keyboard_position()
    {
        var module = JSInterop.SetupModule("./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
        var items = Tree();
        // A third level under Pedidos gives single expand mode a nested path to keep open.
        items[0].Children![0].Children = [new() { Id = "open", Text = "Abiertos" }];
        var cut = Render<NeoTreeView>(p => p.Add(x => x.Items, items).Add(x => x.ExpandMode, TreeViewExpandMode.Single));
        var tree = () => cut.Find("[role=tree]");
        string Focused() => cut.Find(".neo-treeview-item-header[tabindex='0'] .neo-treeview-item-text").TextContent;

        tree().KeyDown(new KeyboardEventArgs { Key = "End" });
        // From Compras, * expands its sibling Ventas, as the next ArrowUp landing on Facturas
        // shows, while focus stays on Compras.
        tree().KeyDown(new KeyboardEventArgs { Key = "*" });
        Assert.Equal("Compras", Focused());
        tree().KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        Assert.Equal("Facturas", Focused());

        // Clicking Pedidos expands it while Ventas stays open above it, five items in all, and
        // moves the keyboard position to Pedidos.
        cut.FindAll(".neo-treeview-item-header")[1].Click();
        Assert.Equal(5, cut.FindAll("[role=treeitem]").Count);
        tree().KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        Assert.Equal("Abiertos", Focused());
        // DOM focus is moved through the module's focusNavigationItem, whose second argument is
        // the id of the item reached, here open.
        Assert.Equal("open", module.Invocations["focusNavigationItem"].Last().Arguments[1]);
    }

    [Fact]
    public void Tabs_toolbar_stack_and_divider_render_their_parts()
    {
        // Tab b carries a badge, and HasError with ErrorText renders the error text.
        var tabs = Render<NeoTabs>(p => p.Add(x => x.Items, new[] { new NeoTabItem { Id = "a", Label = "Resumen" }, new NeoTabItem { Id = "b", Label = "Actividad", BadgeText = "3" } })
            .Add(x => x.ActiveTabId, "a").Add(x => x.HasError, true).Add(x => x.ErrorText, "Revise los datos"));
        Assert.Equal(2, tabs.FindAll("fluent-tab").Count);
        Assert.Equal("3", tabs.Find(".neo-tabs-header-badge").TextContent);
        Assert.Equal("Revise los datos", tabs.Find(".neo-tabs-error").TextContent);

        var toolbar = Render<NeoToolbar>(p => p.Add(x => x.ChildContent, "<button>Nuevo</button>").Add(x => x.EndContent, "<span>fin</span>"));
        Assert.Equal("fin", toolbar.Find(".neo-toolbar-end").TextContent.Trim());

        var stack = Render<NeoStack>(p => p.Add(x => x.Orientation, "Horizontal").Add(x => x.Gap, 12));
        // Horizontal becomes flex-direction row; spaces are removed so the check does not depend
        // on formatting.
        Assert.Contains("flex-direction:row", stack.Find("div").GetAttribute("style")?.Replace(" ", ""));

        var divider = Render<NeoDivider>(p => p.Add(x => x.Content, "Formulario"));
        Assert.Contains("Formulario", divider.Markup);
    }

    [Fact]
    public void SplitView_compact_keeps_the_pane_when_closed_and_an_overlay_closes_on_escape_unless_cancelled()
    {
        // CompactInline keeps the pane element rendered while the view is marked closed.
        var compact = Render<NeoSplitView>(p => p.Add(x => x.DisplayMode, NeoSplitViewDisplayMode.CompactInline).Add(x => x.Pane, "<p>filtros</p>"));
        Assert.Contains("is-pane-closed", compact.Find(".neo-splitview").ClassName);
        Assert.NotNull(compact.Find(".neo-splitview-pane"));

        var cancel = true;
        bool? open = null;
        // PaneClosing cancels while cancel is true, so Escape leaves the pane and its
        // light-dismiss overlay in place.
        var overlay = Render<NeoSplitView>(p => p.Add(x => x.DisplayMode, NeoSplitViewDisplayMode.Overlay).Add(x => x.IsPaneOpen, true)
            .Add(x => x.IsPaneOpenChanged, v => open = v).Add(x => x.PaneClosing, (NeoSplitViewPaneClosingEventArgs e) => e.Cancel = cancel));
        overlay.Find(".neo-splitview").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.NotNull(overlay.Find(".neo-splitview-light-dismiss"));
        // Setting LightDismissOverlayMode to Off removes the overlay element; Auto brings it back.
        overlay.Render(p => p.Add(x => x.LightDismissOverlayMode, NeoSplitViewLightDismissOverlayMode.Off));
        Assert.Empty(overlay.FindAll(".neo-splitview-light-dismiss"));
        overlay.Render(p => p.Add(x => x.LightDismissOverlayMode, NeoSplitViewLightDismissOverlayMode.Auto));
        // With cancel now false, a click on the overlay closes the pane, reports false and removes
        // the pane element.
        cancel = false;
        overlay.Find(".neo-splitview-light-dismiss").Click();
        Assert.False(open);
        Assert.Empty(overlay.FindAll(".neo-splitview-pane"));
    }

    [Fact]
    public void Splitter_resizes_by_keyboard_within_its_limits_and_hands_pointer_drags_to_its_module()
    {
        var module = JSInterop.SetupModule("./_content/SolleVo.UiKit.Blazor/js/neo-splitter.js");
        double size = 0;
        // Starting at 300 within 100 to 320, each ArrowRight adds 10: 310, then 320, and the third
        // press stays clamped at 320. Home jumps to the minimum, 100.
        var cut = Render<NeoSplitter>(p => p.Add(x => x.PrimarySize, 300).Add(x => x.MinPrimarySize, 100).Add(x => x.MaxPrimarySize, 320)
            .Add(x => x.PrimarySizeChanged, v => size = v));
        var separator = () => cut.Find("[role=separator]");

        separator().KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        Assert.Equal(310, size);
        separator().KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        separator().KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        Assert.Equal(320, size);
        separator().KeyDown(new KeyboardEventArgs { Key = "Home" });
        Assert.Equal("100", separator().GetAttribute("aria-valuenow"));

        // A pointer drag is handed to the module's startResize; past the first argument come the
        // orientation, the pointer x and y, then 100, 100 and 320, which here cover the size after
        // Home and the two limits.
        separator().PointerDown(new PointerEventArgs { ClientX = 40, ClientY = 7 });
        var start = module.VerifyInvoke("startResize");
        Assert.Equal(new object?[] { "horizontal", 40d, 7d, 100d, 100d, 320d }, start.Arguments.Skip(1));

        // A size reported from the drag is clamped too: 900 becomes 320.
        cut.InvokeAsync(() => cut.Instance.UpdatePrimarySize(900));
        Assert.Equal(320, size);
        // The unbound parent passes its unchanged 300 again.
        cut.Render(p => p.Add(x => x.PrimarySize, 300));
        // The primary pane keeps 320 rather than taking the repeated 300 from the parent.
        Assert.Contains("flex:0 0 320px", cut.Find(".neo-splitter-primary").GetAttribute("style"));
    }

    [Fact]
    public async Task Splitter_disposes_quietly_once_the_circuit_is_gone()
    {
        // The module's dispose throws JSDisconnectedException; DisposeAsync must complete without
        // it escaping.
        JSInterop.SetupModule("./_content/SolleVo.UiKit.Blazor/js/neo-splitter.js").SetupVoid("dispose").SetException(new JSDisconnectedException("gone"));
        await Render<NeoSplitter>().Instance.DisposeAsync();
    }

    [Fact]
    public void SearchBox_reports_typed_text_searches_on_enter_and_clears()
    {
        // text starts as "x" so the clear can be seen setting it to null.
        string? text = "x", searched = null;
        var cleared = 0;
        var cut = Render<NeoSearchBox>(p => p.Add(x => x.TextChanged, v => text = v).Add(x => x.OnSearch, v => searched = v)
            .Add(x => x.ClearClicked, () => cleared++));

        cut.Find("input").Input("acme");
        Assert.Equal("acme", text);
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal("acme", searched);
        cut.Find(".neo-searchbox-clear").Click();
        Assert.Null(text);
        Assert.Equal(1, cleared);
    }

    [Fact]
    public void LockedState_disables_the_neo_inputs_it_holds_and_shows_its_reason()
    {
        // The outer lock reaches both the direct text field and the toggle inside a nested,
        // unlocked NeoLockedState, while only one banner is shown.
        var cut = Render<NeoLockedState>(p => p.Add(x => x.IsLocked, true).Add(x => x.Reason, "En revisión")
            .Add(x => x.ChildContent, b =>
            {
                b.OpenComponent<NeoTextField>(0);
                b.CloseComponent();
                b.OpenComponent<NeoLockedState>(1);
                b.AddComponentParameter(2, "ChildContent", (RenderFragment)(c => { c.OpenComponent<NeoToggle>(3); c.CloseComponent(); }));
                b.CloseComponent();
            }));

        Assert.Contains("En revisión", cut.Find(".neo-locked-state-banner").TextContent);
        Assert.True(cut.Find("fieldset.neo-locked-state-content").HasAttribute("disabled"));
        Assert.True(cut.Find("fluent-text-field").HasAttribute("disabled"));
        Assert.NotNull(cut.Find(".neo-toggle-wrapper.disabled"));
        Assert.Single(cut.FindAll(".neo-locked-state-banner"));

        // Unlocking removes the fieldset wrapper and re-enables both inputs.
        cut.Render(p => p.Add(x => x.IsLocked, false));
        Assert.Empty(cut.FindAll("fieldset"));
        Assert.False(cut.Find("fluent-text-field").HasAttribute("disabled"));
        Assert.Empty(cut.FindAll(".neo-toggle-wrapper.disabled"));
    }

    /// <summary>
    /// A minimal entity whose state the panel reads through StateSelector.
    /// </summary>
    private sealed record Order(string State);

    [Fact]
    public void WorkflowPanel_runs_a_transition_after_confirmation_and_shows_a_failed_one_as_an_error()
    {
        var ran = new List<string>();
        // Aprobar needs confirmation and records its run; Anular throws, to reach the failure
        // path.
        var transitions = new List<WorkflowTransition>
        {
            new() { Label = "Aprobar", TargetState = "approved", RequiresConfirmation = true, Command = () => { ran.Add("approve"); return Task.CompletedTask; } },
            new() { Label = "Anular", TargetState = "void", Command = () => throw new InvalidOperationException() },
        };
        var cut = Render<EstadoWorkflowPanel<Order>>(p => p.Add(x => x.Entity, new Order("draft")).Add(x => x.StateSelector, o => o.State)
            .Add(x => x.StateLabels, new Dictionary<string, string> { ["draft"] = "Borrador" }).Add(x => x.Transitions, transitions));

        Assert.Contains("Borrador", cut.Find(".neo-workflow-panel-state").TextContent);
        // The first click only opens the confirm dialog; the command runs after the last dialog
        // button is clicked, and the dialog then closes.
        cut.FindAll(".neo-workflow-panel-actions fluent-button")[0].Click();
        Assert.Empty(ran);
        Assert.Contains("¿Confirma la acción 'Aprobar'?", cut.Find(".neo-confirm-dialog-message").TextContent);
        cut.FindAll(".neo-confirm-dialog-actions fluent-button")[^1].Click();
        Assert.Equal(new[] { "approve" }, ran);
        Assert.Empty(cut.FindAll(".neo-confirm-dialog-message"));

        // A throwing command shows a failure message in the markup.
        cut.FindAll(".neo-workflow-panel-actions fluent-button")[1].Click();
        Assert.Contains("La transición no pudo completarse", cut.Markup);
        // The failure leaves the transitions in place, and trying again clears it.
        cut.FindAll(".neo-workflow-panel-actions fluent-button")[0].Click();
        Assert.DoesNotContain("La transición no pudo completarse", cut.Markup);
    }

    [Fact]
    public void Field_LabelWidth_sets_the_label_width()
    {
        // A fractional LabelWidth is kept with its decimal point in the label's style.
        var field = Render<NeoField>(p => p.Add(x => x.Label, "Teléfono").Add(x => x.Orientation, "Horizontal").Add(x => x.LabelWidth, 120.5));
        Assert.Contains("width:120.5px", field.Find(".neo-field-label").GetAttribute("style"));
    }

    [Fact]
    public void Tree_blocks_the_browser_default_of_the_keys_it_handles()
    {
        // The tree registers with the overlay module the keys it handles, in this order, including
        // space and asterisk.
        var module = JSInterop.SetupModule("./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
        Render<NeoTreeView>(p => p.Add(x => x.Items, Tree()));
        Assert.Equal(new[] { "ArrowUp", "ArrowDown", "ArrowLeft", "ArrowRight", "Home", "End", " ", "*" },
            module.VerifyInvoke("setHandledKeyboardDefaults").Arguments[1]);
    }
}
