/*
 * Drives the action components through their rendered markup. Each test renders a component with
 * parameters and with callbacks that count or capture what they receive, then clicks or sends keys
 * to elements and asserts on the counters and on classes, attributes and text. The menu and
 * split-button tests render a FluentMenuProvider first and find the menu items in its markup, not
 * in the component's own. The disabled-menu test sets up the overlay script module so the
 * keyboard-defaults call can be checked. The accordion tests share one builder that renders three
 * items, the third disabled, and record each IsExpandedChanged call as an (id, value) pair.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Actions;

namespace SolleVo.UiKit.Blazor.Tests;

public class ActionsTests : TestBase
{
    [Fact]
    public void Button_click_reaches_the_caller_and_error_text_replaces_helper_text()
    {
        var clicks = 0;
        // Variant goes in as "Outline" and is checked as the lowercase appearance attribute
        // "outline" on the rendered button.
        var cut = Render<NeoButton>(p => p.Add(x => x.Variant, "Outline").Add(x => x.OnClick, () => clicks++)
            .Add(x => x.HelperText, "Ayuda").AddChildContent("Guardar"));
        cut.Find("fluent-button").Click();
        Assert.Equal(1, clicks);
        Assert.Equal("outline", cut.Find("fluent-button").GetAttribute("appearance"));
        Assert.Equal("Ayuda", cut.Find(".neo-button-helper").TextContent);

        // Once HasError and ErrorText are set, the error text is shown and the helper element is
        // gone from the markup, not merely shown beside it.
        cut.Render(p => p.Add(x => x.HasError, true).Add(x => x.ErrorText, "Falló"));
        Assert.Equal("Falló", cut.Find(".neo-button-error").TextContent);
        Assert.Empty(cut.FindAll(".neo-button-helper"));
    }

    [Fact]
    public void Disabled_buttons_do_not_invoke_their_callbacks()
    {
        var clicks = 0;
        // Both disabled buttons share one counter, so a single click getting through on either of
        // them fails the final check of 0.
        var icon = Render<NeoIconButton>(p => p.Add(x => x.Disabled, true).Add(x => x.OnClick, () => clicks++)
            .Add(x => x.Icon, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Add()));
        icon.Find("fluent-button").Click();
        var command = Render<NeoCommandButton>(p => p.Add(x => x.Text, "Aprobar").Add(x => x.Description, "Envía la orden")
            .Add(x => x.Disabled, true).Add(x => x.OnClick, () => clicks++));
        command.Find("fluent-button").Click();
        Assert.Equal(0, clicks);
        // The description still renders while the command button is disabled.
        Assert.Equal("Envía la orden", command.Find(".neo-command-button-description").TextContent);
    }

    [Fact]
    public void Link_button_renders_an_anchor_with_its_text()
    {
        var cut = Render<NeoLinkButton>(p => p.Add(x => x.Href, "/ayuda").Add(x => x.Text, "Ayuda"));
        var anchor = cut.Find("fluent-anchor");
        Assert.Equal("/ayuda", anchor.GetAttribute("href"));
        Assert.Contains("Ayuda", anchor.TextContent);
    }

    /// <summary>
    /// Three top-level entries: a clickable leaf, a separator and a parent with one child. The
    /// leaf's OnClick passes null to the given action, so callers only count calls. A plain object
    /// as receiver means that callback triggers no component re-render.
    /// </summary>
    private static List<NeoMenuItem> MenuItems(Action<NeoMenuItem> onClick) =>
    [
        new() { Header = "Editar", Icon = "edit", OnClick = EventCallback.Factory.Create<MouseEventArgs>(new object(), () => onClick(null!)) },
        new() { IsSeparator = true },
        new() { Header = "Exportar", Items = [new() { Header = "PDF" }] },
    ];

    [Fact]
    public void Menu_opens_on_click_and_reports_the_chosen_item()
    {
        var provider = Render<FluentMenuProvider>();
        var itemClicks = 0;
        NeoMenuItem? chosen = null;
        var cut = Render<NeoMenu>(p => p.Add(x => x.Text, "Acciones").Add(x => x.MenuItems, MenuItems(_ => itemClicks++))
            .Add(x => x.ItemClicked, i => chosen = i));
        // Clicking the trigger must put an overlay into the menu's own markup, while the items are
        // looked up in the provider.
        cut.Find("fluent-button").Click();
        Assert.NotEmpty(cut.FindAll(".fluent-overlay"));

        var items = provider.FindAll("fluent-menu-item");
        // Three menu items from three top-level entries: the separator is not a menu item, but the
        // nested PDF child is, rendered as a sibling after its parent.
        Assert.Equal(3, items.Count);
        Assert.Single(provider.FindAll(".neo-menu-separator"));
        // items[2] is the PDF child, so it carries the class for one level down.
        Assert.Contains("level-1", items[2].ClassName);
        // A parent of a submenu is not a choice.
        items[1].Click();
        // The parent item raises no ItemClicked, so chosen is still null.
        Assert.Null(chosen);
        // Clicking the leaf runs its own OnClick once and then reports the same item through
        // ItemClicked.
        provider.FindAll("fluent-menu-item")[0].Click();
        Assert.Equal(1, itemClicks);
        Assert.Equal("Editar", chosen?.Header);
    }

    [Fact]
    public void Disabled_menu_does_not_open_by_click_or_keyboard()
    {
        // The overlay module is set up so the import made on first render succeeds and its
        // setHandledKeyboardDefaults call can be verified later.
        var module = JSInterop.SetupModule("./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
        Render<FluentMenuProvider>();
        var opened = false;
        var cut = Render<NeoMenu>(p => p.Add(x => x.Text, "Acciones").Add(x => x.Disabled, true)
            .Add(x => x.MenuItems, MenuItems(_ => { })).Add(x => x.MenuOpened, () => opened = true));
        // Neither a click on the trigger nor Alt+ArrowDown on the wrapper may open the menu or
        // raise MenuOpened while Disabled is true.
        cut.Find("fluent-button").Click();
        cut.Find(".neo-menu").KeyDown(new KeyboardEventArgs { Key = "ArrowDown", AltKey = true });
        Assert.Empty(cut.FindAll(".fluent-overlay"));
        Assert.False(opened);
        // Disabled reaches the Fluent button as a disabled attribute.
        Assert.True(cut.Find("fluent-button").HasAttribute("disabled"));

        // Only Disabled changes; the same Alt+ArrowDown now opens the menu and raises MenuOpened.
        cut.Render(p => p.Add(x => x.Disabled, false));
        cut.Find(".neo-menu").KeyDown(new KeyboardEventArgs { Key = "ArrowDown", AltKey = true });
        Assert.True(opened);
        Assert.NotEmpty(cut.FindAll(".fluent-overlay"));
        // The browser's own Alt+ArrowDown, a page scroll in some, is blocked.
        Assert.Equal(["Alt+ArrowDown"], (string[])module.VerifyInvoke("setHandledKeyboardDefaults").Arguments[1]!);
        // A click on the trigger while the menu is open closes the overlay again.
        cut.Find("fluent-button").Click();
        Assert.Empty(cut.FindAll(".fluent-overlay"));
    }

    /// <summary>
    /// Runs enabled and disabled; in both cases buttons[0] runs the main action and buttons[1]
    /// opens the menu.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Split_button_runs_the_main_action_and_opens_its_menu_only_when_enabled(bool disabled)
    {
        var provider = Render<FluentMenuProvider>();
        var main = 0;
        var secondary = 0;
        var cut = Render<NeoSplitButton>(p => p.Add(x => x.Text, "Guardar").Add(x => x.Disabled, disabled)
            .Add(x => x.OnClick, () => main++)
            .Add(x => x.Items, new List<NeoSplitButtonItem>
            {
                new() { Label = "Guardar como", OnClick = EventCallback.Factory.Create<MouseEventArgs>(new object(), () => secondary++) }
            }));
        var buttons = cut.FindAll("fluent-button");
        buttons[0].Click();
        buttons[1].Click();
        Assert.Equal(disabled ? 0 : 1, main);
        // The overlay exists exactly when the button is enabled.
        Assert.Equal(disabled, !cut.FindAll(".fluent-overlay").Any());
        if (!disabled)
        {
            // Only in the enabled case is there a menu item to click; its own OnClick runs once.
            provider.Find("fluent-menu-item").Click();
            Assert.Equal(1, secondary);
        }
    }

    /// <summary>
    /// Items a, b and c, with c disabled and only a starting expanded. Every expansion change is
    /// appended to changes as (id, value).
    /// </summary>
    private IRenderedComponent<NeoAccordion> Accordion(string mode, List<(string, bool)> changes) =>
        Render<NeoAccordion>(p => p.Add(x => x.ExpandMode, mode).AddChildContent(b =>
        {
            foreach (var (id, disabled) in new[] { ("a", false), ("b", false), ("c", true) })
            {
                b.OpenComponent<NeoAccordionItem>(0);
                b.AddComponentParameter(1, "Id", id);
                b.AddComponentParameter(2, "Title", "Sección " + id);
                b.AddComponentParameter(3, "Disabled", disabled);
                b.AddComponentParameter(4, "IsExpanded", id == "a");
                b.AddComponentParameter(5, "IsExpandedChanged", EventCallback.Factory.Create<bool>(this, v => changes.Add((id, v))));
                b.AddComponentParameter(6, "ChildContent", (RenderFragment)(c => c.AddContent(0, "Contenido " + id)));
                b.CloseComponent();
            }
        }));

    /// <summary>
    /// Returns the panel text of each expanded item in render order.
    /// </summary>
    private static string[] Expanded(IRenderedComponent<NeoAccordion> cut) =>
        cut.FindAll(".neo-accordion-item.expanded .neo-accordion-panel").Select(x => x.TextContent).ToArray();

    [Fact]
    public void Accordion_single_mode_keeps_one_section_open()
    {
        var changes = new List<(string, bool)>();
        var cut = Accordion("Single", changes);
        Assert.Equal(["Contenido a"], Expanded(cut));

        // In Single mode opening b closes a, and the close of a is reported before the open of b.
        cut.Find("#b-header").Click();
        Assert.Equal(["Contenido b"], Expanded(cut));
        Assert.Equal("true", cut.Find("#b-header").GetAttribute("aria-expanded"));
        Assert.Equal("false", cut.Find("#a-header").GetAttribute("aria-expanded"));

        // Clicking the open section again closes it, leaving no section open.
        cut.Find("#b-header").Click();
        Assert.Empty(Expanded(cut));
        Assert.Equal([("a", false), ("b", true), ("b", false)], changes);
    }

    [Fact]
    public void Accordion_multiple_mode_opens_several_and_ignores_disabled_items()
    {
        var changes = new List<(string, bool)>();
        var cut = Accordion("Multiple", changes);
        // In Multiple mode a stays open beside b. The click on disabled c expands nothing and
        // reports nothing, so changes holds only ("b", true).
        cut.Find("#b-header").Click();
        cut.Find("#c-header").Click();
        Assert.Equal(["Contenido a", "Contenido b"], Expanded(cut));
        Assert.Equal([("b", true)], changes);
    }

    [Fact]
    public void Accordion_item_follows_a_later_change_of_its_bound_IsExpanded()
    {
        var open = false;
        var cut = Render<NeoAccordion>(p => p.AddChildContent(b =>
        {
            b.OpenComponent<NeoAccordionItem>(0);
            b.AddComponentParameter(1, "Title", "Sección a");
            // open is read each time the child content renders, and no IsExpandedChanged is bound,
            // so setting open to true and rendering again passes true to the item.
            b.AddComponentParameter(2, "IsExpanded", open);
            b.AddComponentParameter(3, "ChildContent", (RenderFragment)(c => c.AddContent(0, "Contenido a")));
            b.CloseComponent();
        }));
        Assert.Empty(Expanded(cut));
        open = true;
        cut.Render();
        Assert.Equal(["Contenido a"], Expanded(cut));
    }

    [Fact]
    public void Accordion_single_mode_item_it_closes_reports_false_so_a_later_bound_true_opens_it()
    {
        // Both items bind IsExpanded to this dictionary and write changes back through
        // IsExpandedChanged, as a two-way binding would.
        var open = new Dictionary<string, bool> { ["a"] = true, ["b"] = false };
        var cut = Render<NeoAccordion>(p => p.AddChildContent(b =>
        {
            foreach (var id in open.Keys.ToList())
            {
                b.OpenComponent<NeoAccordionItem>(0);
                b.AddComponentParameter(1, "Id", id);
                b.AddComponentParameter(2, "Title", "Sección " + id);
                b.AddComponentParameter(3, "IsExpanded", open[id]);
                b.AddComponentParameter(4, "IsExpandedChanged", EventCallback.Factory.Create<bool>(this, v => open[id] = v));
                b.AddComponentParameter(5, "ChildContent", (RenderFragment)(c => c.AddContent(0, "Contenido " + id)));
                b.CloseComponent();
            }
        }));
        // Opening b closes a, and a must report false so the dictionary follows it.
        cut.Find("#b-header").Click();
        Assert.False(open["a"]);

        // Because a reported false, setting it back to true is a real change that reopens a; b
        // then closes and reports false in turn.
        open["a"] = true;
        cut.Render();
        Assert.Equal(["Contenido a"], Expanded(cut));
        Assert.False(open["b"]);
    }
}
