/*
 * Renders the navigation components and drives them by click and keyboard, with the overlay
 * JavaScript module mocked to record focus moves and keyboard-default registration. NeoNav is
 * checked for selection, the collapsed rail and arrow-key focus order over enabled items and open
 * children. The navigation pane parts are checked for folding, empty texts and search reporting,
 * and for keeping a local toggle when the parent re-renders an unchanged parameter. NeoFormNav and
 * NeoFormTabs are checked for selection, wrapping or skipping arrow keys, and quiet disposal after
 * the circuit is lost.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Navigation;

namespace SolleVo.UiKit.Blazor.Tests;

public class NavigationTests : TestBase
{
    /// <summary>
    /// Path the components import for focus and keyboard helpers; bUnit matches the setup on this
    /// exact string.
    /// </summary>
    private const string OverlayModule = "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js";

    /// <summary>
    /// Builds a new list on each call because tests change items in place. The items are a plain
    /// item, a group with two children and a disabled item.
    /// </summary>
    private static List<NeoNavItemData> NavItems() =>
    [
        new() { Id = "home", Text = "Inicio", Icon = "home" },
        new() { Id = "sales", Text = "Ventas", Children = [new() { Id = "orders", Text = "Pedidos" }, new() { Id = "bills", Text = "Facturas" }] },
        new() { Id = "off", Text = "Archivo", IsEnabled = false },
    ];

    [Fact]
    public void Nav_selects_items_collapses_to_a_rail_and_opens_groups()
    {
        string? key = null;
        NeoNavItemData? invoked = null;
        bool? expanded = null;
        var cut = Render<NeoNav>(p => p.Add(x => x.Items, NavItems()).Add(x => x.Title, "Menú")
            .Add(x => x.SelectedKeyChanged, k => key = k).Add(x => x.ItemInvoked, i => invoked = i).Add(x => x.IsExpandedChanged, v => expanded = v));

        // The first top-level button is "home"; selecting it reports both the key and the item,
        // and marks it as the current page.
        cut.Find(".neo-nav-item-btn").Click();
        Assert.Equal("home", key);
        Assert.Equal("Inicio", invoked?.Text);
        Assert.Equal("page", cut.Find(".neo-nav-item-btn").GetAttribute("aria-current"));

        // The group opens first so its subitems render; picking "bills" also marks the group as
        // the selected item's parent.
        cut.Find(".neo-nav-category-btn").Click();
        cut.FindAll(".neo-nav-subitem-btn")[1].Click();
        Assert.Equal("bills", key);
        Assert.Contains("is-selected-parent", cut.Find(".neo-nav-category").ClassName);

        // The last top-level button is the disabled "Archivo", so the key stays "bills".
        cut.FindAll(".neo-nav-item-btn")[^1].Click();
        Assert.Equal("bills", key);

        // Collapsing reports false, narrows the nav to a 60px rail, hides item text and keeps the
        // text as the button title.
        cut.Find(".neo-nav-toggle").Click();
        Assert.False(expanded);
        Assert.Contains("--neo-nav-width:60px", cut.Find("nav").GetAttribute("style"));
        Assert.Empty(cut.FindAll(".neo-nav-item-text"));
        Assert.Equal("Inicio", cut.Find(".neo-nav-item-btn").GetAttribute("title"));
    }

    [Fact]
    public void Nav_arrow_keys_move_focus_over_enabled_items_including_open_children()
    {
        var module = JSInterop.SetupModule(OverlayModule);
        var items = NavItems();
        // The group starts open so its children join the arrow-key order.
        items[1].IsExpanded = true;
        var cut = Render<NeoNav>(p => p.Add(x => x.Items, items));

        // Focus moves through the script, with the target key as argument index 1; the item that
        // takes focus also gets tabindex 0.
        cut.Find(".neo-nav-item-btn").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        Assert.Equal("sales", module.Invocations["focusNavigationItem"].Last().Arguments[1]);
        Assert.Equal("0", cut.Find(".neo-nav-category-btn").GetAttribute("tabindex"));
        cut.Find(".neo-nav-category-btn").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        Assert.Equal("orders", module.Invocations["focusNavigationItem"].Last().Arguments[1]);
        cut.Find(".neo-nav-subitem-btn").KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        Assert.Equal("sales", module.Invocations["focusNavigationItem"].Last().Arguments[1]);
        // End lands on "bills", the last enabled item, skipping the disabled "off".
        cut.Find(".neo-nav-item-btn").KeyDown(new KeyboardEventArgs { Key = "End" });
        Assert.Equal("bills", module.Invocations["focusNavigationItem"].Last().Arguments[1]);

        // A subitem with no Key goes by its Text.
        items[1].Children![1].Key = null!;
        // Changing the item in place does not render by itself, so the test renders again.
        cut.Render();
        cut.Find(".neo-nav-subitem-btn").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        // ArrowDown from "orders" reaches the second subitem, which is now identified by its Text.
        Assert.Equal("Facturas", module.Invocations["focusNavigationItem"].Last().Arguments[1]);
        Assert.Equal("0", cut.FindAll(".neo-nav-subitem-btn")[1].GetAttribute("tabindex"));
    }

    [Fact]
    public void Nav_group_opens_once_on_enter_and_the_nav_blocks_the_default_of_its_arrow_keys()
    {
        var module = JSInterop.SetupModule(OverlayModule);
        var cut = Render<NeoNav>(p => p.Add(x => x.Items, NavItems()));

        // As in the browser: the keydown, then the button's own click.
        cut.Find(".neo-nav-category-btn").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        cut.Find(".neo-nav-category-btn").Click();
        // If both the keydown and the click toggled the group, it would close again; "true" shows
        // it toggled only once.
        Assert.Equal("true", cut.Find(".neo-nav-category-btn").GetAttribute("aria-expanded"));
        // The second argument lists the keys whose browser default the nav suppresses.
        Assert.Contains("ArrowDown", (string[])module.Invocations["setHandledKeyboardDefaults"].Last().Arguments[1]!);
    }

    [Fact]
    public void NavigationPane_folds_to_a_rail_and_back()
    {
        bool? open = null;
        // The pane starts open and reports every fold through IsOpenChanged.
        var cut = Render<NeoNavigationPane>(p => p.Add(x => x.Title, "Ventas").Add(x => x.IsOpen, true)
            .Add(x => x.IsOpenChanged, v => open = v).Add(x => x.ChildContent, "<p id=\"c\">contenido</p>"));

        // Folding hides the child content; the rail's toggle then opens it again.
        cut.Find(".neo-navigation-pane-collapse").Click();
        Assert.False(open);
        Assert.Empty(cut.FindAll("#c"));
        cut.Find(".neo-navigation-pane-rail-toggle").Click();
        Assert.True(open);
        Assert.NotNull(cut.Find("#c"));
    }

    [Fact]
    public void NavigationItem_selects_on_click_or_enter_hides_text_when_compact_and_ignores_a_disabled_item()
    {
        var selections = 0;
        // Counts only reports of true, that is, selections.
        var cut = Render<NeoNavigationItem>(p => p.Add(x => x.Text, "Facturas").Add(x => x.IconKey, "document")
            .Add(x => x.IsSelectedChanged, v => selections += v ? 1 : 0));

        cut.Find(".neo-navigation-item").Click();
        Assert.Equal(1, selections);
        cut.Render(p => p.Add(x => x.IsSelected, true));
        Assert.Contains("selected", cut.Find(".neo-navigation-item").ClassList);
        // Clicking an item that is already selected raises no further selection.
        cut.Find(".neo-navigation-item").Click();
        Assert.Equal(1, selections);

        var other = Render<NeoNavigationItem>(p => p.Add(x => x.Text, "Notas").Add(x => x.IsCompact, true).Add(x => x.IsSelectedChanged, v => selections += v ? 1 : 0));
        Assert.Contains("compact", other.Find(".neo-navigation-item").ClassList);
        // Enter selects a compact item just as a click does.
        other.Find(".neo-navigation-item").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal(2, selections);

        // This handler counts any call, so an unchanged count shows a disabled item raises no
        // callback at all.
        var disabled = Render<NeoNavigationItem>(p => p.Add(x => x.Text, "Bloqueado").Add(x => x.Disabled, true).Add(x => x.IsSelectedChanged, v => selections++));
        disabled.Find(".neo-navigation-item").Click();
        Assert.Equal(2, selections);
    }

    [Fact]
    public void NavigationPane_parts_fold_list_their_items_or_empty_text_and_report_search_text()
    {
        // Groups and sections start open, so one header click hides their content.
        var group = Render<NeoNavigationGroup>(p => p.Add(x => x.Header, "Documentos").Add(x => x.ChildContent, "<p id=\"d\">doc</p>"));
        group.Find(".neo-navigation-group-header").Click();
        Assert.Empty(group.FindAll("#d"));

        var section = Render<NeoNavigationSection>(p => p.Add(x => x.Title, "Operaciones").Add(x => x.ChildContent, "<p id=\"o\">op</p>"));
        section.Find(".neo-navigation-section-header").Click();
        Assert.Empty(section.FindAll("#o"));

        var switcher = Render<NeoNavigationModuleSwitcher>(p => p.Add(x => x.CurrentModuleText, "Ventas"));
        // The switcher starts closed; opening it with no modules shows the empty text.
        switcher.Find(".neo-navigation-module-switcher-header").Click();
        Assert.Equal("No hay módulos disponibles.", switcher.Find(".neo-navigation-module-switcher-empty-text").TextContent);

        var favorites = Render<NeoNavigationFavorites>(p => p.Add(x => x.ItemsSource, new object[] { "Clientes" })
            .Add(x => x.ItemTemplate, item => $"<span class=\"fav\">{item}</span>"));
        Assert.Equal("Clientes", favorites.Find(".fav").TextContent);
        // With no ItemsSource at all the empty text still shows.
        var recent = Render<NeoNavigationRecentItems>();
        Assert.Equal("No hay elementos recientes.", recent.Find(".neo-navigation-recent-items-empty-text").TextContent);

        string? text = null;
        var searches = 0;
        var search = Render<NeoNavigationSearchBox>(p => p.Add(x => x.SearchTextChanged, v => text = v).Add(x => x.ShowSearchButton, true)
            .Add(x => x.SearchClicked, () => searches++));
        search.Find("input").Input("fact");
        Assert.Equal("fact", text);
        // A browser turns Enter on the button into its click, so the button handles no key itself.
        Assert.Throws<MissingEventHandlerException>(() => search.Find(".neo-navigation-searchbox-search-button").KeyDown(new KeyboardEventArgs { Key = "Enter" }));
        search.Find(".neo-navigation-searchbox-search-button").Click();
        Assert.Equal(1, searches);
    }

    [Fact]
    public void NavigationPane_parts_keep_a_toggle_when_the_parent_re_renders_the_same_value()
    {
        // A header action button with its own keydown handler; Enter on it must not toggle the
        // header it sits in.
        RenderFragment action = b => { b.OpenElement(0, "button"); b.AddAttribute(1, "onkeydown", (KeyboardEventArgs _) => { }); b.CloseElement(); };
        var group = Render<NeoNavigationGroup>(p => p.Add(x => x.Header, "Documentos").Add(x => x.IsExpanded, true).Add(x => x.ChildContent, "<p id=\"d\">doc</p>")
            .Add(x => x.HeaderActions, action));
        group.Find(".neo-navigation-group-header-actions button").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.NotEmpty(group.FindAll("#d"));
        group.Find(".neo-navigation-group-header").Click();
        // The parent passes the same IsExpanded value again, and the local collapse made by the
        // click survives.
        group.Render(p => p.Add(x => x.IsExpanded, true));
        Assert.Empty(group.FindAll("#d"));

        var section = Render<NeoNavigationSection>(p => p.Add(x => x.Title, "Operaciones").Add(x => x.IsCollapsed, false).Add(x => x.ChildContent, "<p id=\"o\">op</p>")
            .Add(x => x.HeaderActions, action));
        section.Find(".neo-navigation-section-header-actions button").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.NotEmpty(section.FindAll("#o"));
        section.Find(".neo-navigation-section-header").Click();
        // Same check for a section: a collapse from a click is kept when the parent re-sends
        // false.
        section.Render(p => p.Add(x => x.IsCollapsed, false));
        Assert.Empty(section.FindAll("#o"));

        var switcher = Render<NeoNavigationModuleSwitcher>(p => p.Add(x => x.CurrentModuleText, "Ventas").Add(x => x.IsExpanded, false));
        switcher.Find(".neo-navigation-module-switcher-header").Click();
        // The switcher keeps its locally opened state when the parent repeats false.
        switcher.Render(p => p.Add(x => x.IsExpanded, false));
        Assert.NotEmpty(switcher.FindAll(".neo-navigation-module-switcher-empty-text"));

        var pane = Render<NeoNavigationPane>(p => p.Add(x => x.Title, "Ventas").Add(x => x.IsOpen, true).Add(x => x.ChildContent, "<p id=\"c\">contenido</p>"));
        pane.Find(".neo-navigation-pane-collapse").Click();
        // The pane stays folded when the parent repeats IsOpen true.
        pane.Render(p => p.Add(x => x.IsOpen, true));
        Assert.Empty(pane.FindAll("#c"));
    }

    [Fact]
    public void FormNav_selects_by_click_and_wraps_with_arrows_and_folds()
    {
        string? key = null;
        // Positional records: key, label, then named flags for completion and error.
        var items = new List<NeoFormNavItem> { new("a", "General", IsComplete: true), new("b", "Dirección"), new("c", "Facturación", HasError: true) };
        var cut = Render<NeoFormNav>(p => p.Add(x => x.Items, items).Add(x => x.SelectedKey, "a").Add(x => x.SelectedKeyChanged, k => key = k));

        Assert.Equal("step", cut.Find("[data-nav-key=a]").GetAttribute("aria-current"));
        Assert.NotNull(cut.Find("[data-nav-key=c] .has-error"));
        cut.Find("[data-nav-key=b]").Click();
        Assert.Equal("b", key);
        // ArrowUp on the first item wraps to the last, "c".
        cut.Find("[data-nav-key=a]").KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        Assert.Equal("c", key);

        // Folding marks the nav collapsed and removes the item texts.
        cut.Find(".neo-form-nav-collapse").Click();
        Assert.Contains("is-collapsed", cut.Find("nav").ClassName);
        Assert.Empty(cut.FindAll(".neo-form-nav-text"));
    }

    [Fact]
    public void FormTabs_activate_by_click_and_arrows_skip_disabled_tabs()
    {
        var module = JSInterop.SetupModule(OverlayModule);
        // "Notas" is disabled, so keyboard and click must both pass over it.
        var items = new List<NeoFormTabItem> { new("a", "Datos"), new("b", "Notas", Disabled: true), new("c", "Historial", HasError: true) };
        var cut = Render<NeoFormTabs>(p => p.Add(x => x.Items, items).Add(x => x.ContentTemplate, t => $"<p class=\"panel\">{t.Label}</p>"));
        var tab = (string label) => cut.FindAll("[role=tab]").First(t => t.TextContent.Contains(label));

        Assert.Equal("true", tab("Datos").GetAttribute("aria-selected"));
        // ArrowRight from "Datos" skips the disabled tab and activates "Historial", moving focus
        // through the script.
        cut.Find("[role=tablist]").KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        Assert.Equal("true", tab("Historial").GetAttribute("aria-selected"));
        module.VerifyInvoke("focusFormTab");
        // Clicking a disabled tab leaves the active tab unchanged.
        tab("Notas").Click();
        Assert.Equal("true", tab("Historial").GetAttribute("aria-selected"));
        tab("Datos").Click();
        Assert.Equal("true", tab("Datos").GetAttribute("aria-selected"));
        Assert.NotNull(cut.Find(".neo-form-tab-error"));
    }

    [Fact]
    public async Task FormNav_and_FormTabs_dispose_quietly_once_the_circuit_is_gone()
    {
        // Removing keyboard defaults throws as after a lost circuit; the test passes only if both
        // components' DisposeAsync calls finish without throwing.
        JSInterop.SetupModule(OverlayModule).SetupVoid("removeHandledKeyboardDefaults", _ => true).SetException(new JSDisconnectedException("gone"));
        await Render<NeoFormNav>(p => p.Add(x => x.Items, [new NeoFormNavItem("a", "General")])).Instance.DisposeAsync();
        await Render<NeoFormTabs>(p => p.Add(x => x.Items, [new NeoFormTabItem("a", "Datos"), new NeoFormTabItem("b", "Notas")])).Instance.DisposeAsync();
    }

    [Fact]
    public void Navigation_headers_render_aria_expanded_as_true_or_false()
    {
        var group = Render<NeoNavigationGroup>(p => p.Add(x => x.Header, "Documentos"));
        var section = Render<NeoNavigationSection>(p => p.Add(x => x.Title, "Operaciones"));
        var switcher = Render<NeoNavigationModuleSwitcher>(p => p.Add(x => x.CurrentModuleText, "Ventas"));

        // Groups and sections render expanded by default; the module switcher renders collapsed.
        Assert.Equal("true", group.Find(".neo-navigation-group-header").GetAttribute("aria-expanded"));
        Assert.Equal("true", section.Find(".neo-navigation-section-header").GetAttribute("aria-expanded"));
        Assert.Equal("false", switcher.Find(".neo-navigation-module-switcher-header").GetAttribute("aria-expanded"));
    }

    [Fact]
    public void Favorites_and_recent_items_show_their_empty_text_for_an_empty_list()
    {
        // An empty list shows the same empty text as a missing one.
        var favorites = Render<NeoNavigationFavorites>(p => p.Add(x => x.ItemsSource, Array.Empty<object>()).Add(x => x.ItemTemplate, item => $"<span>{item}</span>"));
        var recent = Render<NeoNavigationRecentItems>(p => p.Add(x => x.ItemsSource, Array.Empty<object>()).Add(x => x.ItemTemplate, item => $"<span>{item}</span>"));

        Assert.Equal("No hay favoritos configurados.", favorites.Find(".neo-navigation-favorites-empty-text").TextContent);
        Assert.Equal("No hay elementos recientes.", recent.Find(".neo-navigation-recent-items-empty-text").TextContent);
    }
}
