/*
 * Renders the ribbon components through bUnit, drives them with clicks, key presses, pointer
 * events and scripted JS interop results, and checks the resulting markup and callback records.
 * Small builders turn attribute tuples into render fragments: C, All, Tab and Group. Cmd creates
 * commands that append their id to the shared _ran list when they execute. Active, Tabs and Titles
 * read the selected tab, the tab labels and button titles back out of the markup. xUnit creates a
 * new instance for each test, so _ran starts empty every time. MemoryStore and Capture let tests
 * see persisted ribbon state and console warnings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SolleVo.UiKit.Blazor.Components.Layout;
using SolleVo.UiKit.Blazor.Components.Ribbon;
using DeclaredCommand = SolleVo.UiKit.Blazor.Components.Ribbon.Declarations.NeoRibbonCommand;
using RibbonButton = SolleVo.UiKit.Blazor.Components.Ribbon.NeoRibbonButton;
using Size = SolleVo.UiKit.Blazor.Components.Ribbon.NeoRibbonControlSize;

namespace SolleVo.UiKit.Blazor.Tests;

/// <summary>
/// Render, Services and JSInterop are not declared here, so they come from the TestBase hierarchy;
/// each test builds its own components through them.
/// </summary>
public class RibbonTests : TestBase
{
    /// <summary>
    /// Holds the id of each command that executes, in execution order. Several tests assert the
    /// exact sequence, so an extra, missing or reordered execution fails them.
    /// </summary>
    private readonly List<string> _ran = [];

    /// <summary>A component with the given attributes, the markup a caller would write.</summary>
    private static RenderFragment C<T>(params (string Name, object? Value)[] attributes) where T : IComponent => builder =>
    {
        // The component takes sequence 0, and the attributes are numbered from 1 upward in
        // argument order. Tab("a") with no extras passes Id, Label and ChildContent as 1, 2 and 3.
        builder.OpenComponent<T>(0);
        var sequence = 1;
        // Null values are passed through as they are, so a Tab without content still sets
        // ChildContent explicitly, to null.
        foreach (var (name, value) in attributes) builder.AddAttribute(sequence++, name, value);
        builder.CloseComponent();
    };

    private static RenderFragment All(params RenderFragment[] fragments) => builder =>
    {
        // Fragments are added in argument order, so the tab strip and group order in each test
        // follow the order of the All call.
        foreach (var fragment in fragments) builder.AddContent(0, fragment);
    };

    /// <summary>
    /// The label is the same as the id, which is why Active and Tabs return ids. The spread appends
    /// extra pairs such as ("Visible", false) after the defaults.
    /// </summary>
    private static RenderFragment Tab(string id, RenderFragment? content = null, params (string, object?)[] more) =>
        C<NeoRibbonTab>([("Id", id), ("Label", id), ("ChildContent", content), .. more]);

    /// <summary>
    /// Every group gets a MinClassicWidth of 200 and uses its id as its label. The scaling test
    /// depends on the 200 figure, and selectors such as [aria-label=baja] and 'Expandir grupo g'
    /// depend on the label.
    /// </summary>
    private static RenderFragment Group(string id, int priority, RenderFragment? content = null) =>
        C<NeoRibbonGroup>(("Id", id), ("Label", id), ("Priority", priority), ("MinClassicWidth", 200d), ("ChildContent", content));

    /// <summary>
    /// The label is the id, so controls show it as their title and can be found with
    /// button[title=id]. The callback records args.Command.Id rather than the captured id, so it
    /// also checks that the executed command is passed back in the event args.
    /// </summary>
    private NeoRibbonCommand Cmd(string id, string? keyTip = null) =>
        new(id, id, keyTip: keyTip, onExecute: EventCallback.Factory.Create<NeoRibbonCommandExecutedEventArgs>(this, args => _ran.Add(args.Command.Id)));

    /// <summary>
    /// The tabs always go in as ChildContent. The optional callback adds further parameters on the
    /// same builder before the render.
    /// </summary>
    private IRenderedComponent<NeoRibbon> Ribbon(RenderFragment tabs, Action<ComponentParameterCollectionBuilder<NeoRibbon>>? more = null) =>
        Render<NeoRibbon>(p =>
        {
            p.Add(x => x.ChildContent, tabs);
            more?.Invoke(p);
        });

    /// <summary>
    /// Find fails the test if no tab has aria-selected=true, so any test that calls this requires
    /// some tab to be selected.
    /// </summary>
    private static string Active(IRenderedComponent<NeoRibbon> cut) => cut.Find("[role=tab][aria-selected=true]").TextContent;

    /// <summary>
    /// Returns each tab's text in document order, hidden tabs excluded, because they are not
    /// rendered as tab elements.
    /// </summary>
    private static string[] Tabs(IRenderedComponent<NeoRibbon> cut) => cut.FindAll("[role=tab]").Select(tab => tab.TextContent).ToArray();

    /// <summary>
    /// A control without a title contributes an empty string, so the array length still equals the
    /// number of matched elements.
    /// </summary>
    private static string[] Titles(IRenderedComponent<NeoRibbon> cut, string selector) => cut.FindAll(selector).Select(button => button.GetAttribute("title") ?? "").ToArray();

    /// <summary>
    /// Console.Out is process-wide. The finally block restores the previous writer even if the
    /// action throws, so later output is not swallowed by this writer.
    /// </summary>
    private static string Capture(Action action)
    {
        var previous = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(previous); }
        return output.ToString();
    }

    [Fact]
    public void Tabs_switch_by_click_arrows_home_and_end_follow_a_controlled_id_and_show_visibility_changes_at_once()
    {
        // With no controlled id, the first tab starts selected.
        var cut = Ribbon(All(Tab("a"), Tab("b"), Tab("c")));
        Assert.Equal("a", Active(cut));
        cut.FindAll("[role=tab]")[1].Click();
        Assert.Equal("b", Active(cut));
        // Starting from b: ArrowRight gives c, then wraps to a, ArrowLeft wraps back to c, Home
        // gives a and End gives c.
        foreach (var (key, expected) in new[] { ("ArrowRight", "c"), ("ArrowRight", "a"), ("ArrowLeft", "c"), ("Home", "a"), ("End", "c") })
        {
            cut.Find("[role=tablist]").KeyDown(new KeyboardEventArgs { Key = key });
            Assert.Equal(expected, Active(cut));
        }

        // The selected tab c becomes invisible on this re-render. It disappears from the strip and
        // the selection falls back to a, the first visible tab.
        cut.Render(p => p.Add(x => x.ChildContent, All(Tab("a"), Tab("b"), Tab("c", null, ("Visible", false)))));
        Assert.Equal(["a", "b"], Tabs(cut));
        Assert.Equal("a", Active(cut));

        string? raised = null;
        // In controlled mode the ribbon shows ActiveTabId b. A click on a only raises
        // ActiveTabIdChanged with "a"; the shown tab stays b because no new ActiveTabId is passed
        // in.
        var controlled = Ribbon(All(Tab("a"), Tab("b")), p => p.Add(x => x.ActiveTabId, "b").Add(x => x.ActiveTabIdChanged, id => raised = id));
        Assert.Equal("b", Active(controlled));
        controlled.FindAll("[role=tab]")[0].Click();
        Assert.Equal("a", raised);
        Assert.Equal("b", Active(controlled));

        // A tab given an empty Id keeps the Id it took from its Key when the parent renders again.
        var keyed = C<NeoRibbonTab>(("Id", ""), ("Key", "k"), ("Label", "Clave"), ("ChildContent", Group("g", 1)));
        var fallback = Ribbon(keyed);
        fallback.Render(p => p.Add(x => x.ChildContent, keyed));
        // The label Clave being selected shows that the Key-derived id survived the second render.
        Assert.Equal("Clave", Active(fallback));
    }

    [Fact]
    public void Contextual_groups_are_shown_activated_and_hidden_through_the_context()
    {
        // The tab group imagen and its tab formato start hidden. The loose contextual tab suelta
        // is shown because it is declared Available.
        var cut = Ribbon(All(
            Tab("inicio"),
            C<NeoRibbonTabGroup>(("Id", "imagen"), ("Label", "Herramientas de imagen"), ("ChildContent", Tab("formato"))),
            Tab("suelta", null, ("IsContextual", true), ("ContextAvailability", NeoRibbonContextAvailability.Available))));
        // Only inicio and suelta appear, so a tab inside a tab group is not shown until its
        // group's context changes.
        Assert.Equal(["inicio", "suelta"], Tabs(cut));

        // Context changes are made on the renderer's dispatcher through InvokeAsync.
        // WaitForAssertion retries until the re-render shows formato selected.
        cut.InvokeAsync(() => cut.Instance.Context.SetContextAvailability("imagen", NeoRibbonContextAvailability.Active));
        cut.WaitForAssertion(() => Assert.Equal("formato", Active(cut)));
        Assert.Contains("Herramientas de imagen", cut.Find(".neo-ribbon-contextual-tab-group").TextContent);
        // Making a context active also writes an availability announcement into the live region.
        Assert.Contains("están disponibles", cut.Find(".neo-ribbon-live-region").TextContent);

        // Hiding the context removes formato, which was selected. The selection falls back to
        // inicio and the live region announces that the tools are gone.
        cut.InvokeAsync(() => cut.Instance.Context.SetContextAvailability("imagen", NeoRibbonContextAvailability.Hidden));
        cut.WaitForAssertion(() => Assert.Equal(["inicio", "suelta"], Tabs(cut)));
        Assert.Equal("inicio", Active(cut));
        Assert.Contains("ya no están disponibles", cut.Find(".neo-ribbon-live-region").TextContent);
    }

    [Fact]
    public void Commands_run_from_every_control_and_from_the_declared_markup_form()
    {
        var menus = Render<Microsoft.FluentUI.AspNetCore.Components.FluentMenuProvider>();
        // A declared command that re-registered on every render would keep the ribbon rendering.
        var cut = Ribbon(Tab("t", All(
            C<RibbonButton>(("Command", Cmd("button"))),
            C<NeoRibbonToggleButton>(("Command", Cmd("toggle"))),
            C<NeoRibbonCheckBox>(("Command", Cmd("check")), ("Label", "Regla")),
            C<NeoRibbonDropDownButton>(("Label", "Más"), ("MenuCommands", new[] { Cmd("dropdown") })),
            C<NeoRibbonSpinner>(("Command", Cmd("spinner")), ("Label", "Columnas")),
            C<NeoRibbonSplitButton>(("Command", Cmd("split"))),
            C<NeoRibbonColorPicker>(("Command", Cmd("color"))),
            C<NeoRibbonFontControl>(("Command", Cmd("font"))),
            C<DeclaredCommand>(("Id", "declared"), ("Label", "Declarado"), ("KeyTip", "D"),
                ("OnExecute", EventCallback.Factory.Create<NeoRibbonCommandExecutedEventArgs>(this, _ => _ran.Add("declared")))))),
            p => p.Add(x => x.HelpCommand, Cmd("help")));

        // Each control is triggered in the order of the final expected list, because _ran is
        // compared as an exact sequence.
        cut.Find("button[title=button]").Click();
        cut.Find("button[title=toggle]").Click();
        // The Fluent check box is driven through its custom oncheckedchange event with Checked set
        // to true, not through a plain click.
        cut.Find(".neo-ribbon-checkbox fluent-checkbox").TriggerEvent("oncheckedchange", new Microsoft.FluentUI.AspNetCore.Components.CheckboxChangeEventArgs { Checked = true });
        // Waiting for "check" before going on keeps the next command from being recorded ahead of
        // it.
        cut.WaitForAssertion(() => Assert.Contains("check", _ran), TimeSpan.FromSeconds(5));
        cut.Find(".neo-ribbon-dropdown-button-host fluent-button").Click();
        // WaitForElement polls for up to five seconds until the menu item appears in the
        // provider's markup.
        menus.WaitForElement("fluent-menu-item", TimeSpan.FromSeconds(5)).Click();
        // The spinner's increase button is found by its aria-label, which combines the verb with
        // the spinner label Columnas.
        cut.Find("button[aria-label='Aumentar Columnas']").Click();
        cut.Find(".neo-ribbon-split-button > button").Click();
        cut.Find(".neo-ribbon-color-picker-apply").Click();
        cut.Find(".neo-ribbon-font-control button[title=Negrita]").Click();
        cut.Find(".neo-ribbon-help-button").Click();
        var ribbon = cut.Find(".neo-ribbon");
        // Alt with AltKey set shows the key tips. The lowercase d on the next line then matches
        // the declared command's tip D and runs it.
        ribbon.KeyDown(new KeyboardEventArgs { Key = "Alt", AltKey = true });
        cut.Find(".neo-ribbon").KeyDown(new KeyboardEventArgs { Key = "d" });

        // Ten entries prove that every control, the help button and the declared command each ran
        // exactly once, in trigger order.
        cut.WaitForAssertion(() => Assert.Equal(["button", "toggle", "check", "dropdown", "spinner", "split", "color", "font", "help", "declared"], _ran), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void Help_button_onclick_takes_precedence_over_its_command()
    {
        // Both an OnClick and a Command are supplied. Only "click" is recorded, so OnClick
        // replaces the command rather than running alongside it.
        var cut = Render<NeoRibbonHelpButton>(p => p.Add(x => x.Command, Cmd("help")).Add(x => x.OnClick, () => _ran.Add("click")));
        cut.Find(".neo-ribbon-help-button").Click();
        Assert.Equal(["click"], _ran);
    }

    [Fact]
    public void Galleries_select_once_per_key_or_click_and_preview_live()
    {
        var items = new[] { new NeoRibbonGalleryItem("Uno"), new NeoRibbonGalleryItem("Dos"), new NeoRibbonGalleryItem("Tres") };
        var selected = new List<string>();
        var cancelled = 0;
        var grid = Render<NeoRibbonGalleryGrid>(p => p.Add(x => x.Items, items).Add(x => x.EnablePreview, true)
            .Add(x => x.ItemSelected, item => selected.Add(item.Label)).Add(x => x.PreviewCancelled, () => cancelled++));
        // A click focuses its item first, as the browser does; the arrows move on from there.
        grid.FindAll("[role=gridcell]")[1].Focus();
        // Detail 1 is a pointer click and selects Dos.
        grid.FindAll("[role=gridcell]")[1].Click(new MouseEventArgs { Detail = 1 });
        // ArrowRight moves on from the focused Dos to Tres, and Enter selects Tres.
        grid.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        grid.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        // In the DOM, Detail 0 marks a click not made with a pointer, such as the one a key press
        // produces. The list still ends at two entries, so this click adds no selection.
        grid.FindAll("[role=gridcell]")[2].Click(new MouseEventArgs { Detail = 0 });
        Assert.Equal(["Dos", "Tres"], selected);
        // Hovering an item starts a preview, and leaving the grid cancels it exactly once.
        grid.FindAll("[role=gridcell]")[0].MouseEnter();
        grid.Find("[role=grid]").MouseLeave();
        Assert.Equal(1, cancelled);
        // A whitespace category id and a missing one both still render their items, in the given
        // order.
        var blank = Render<NeoRibbonGalleryGrid>(p => p.Add(x => x.Items, new[] { new NeoRibbonGalleryItem("Sin", categoryId: " "), new NeoRibbonGalleryItem("Nula") }));
        Assert.Equal(["Sin", "Nula"], blank.FindAll("[role=gridcell]").Select(cell => cell.TextContent));

        string? shown = null, value = null;
        // A live-preview object is built outside the gallery so that its IsPreviewing flag can be
        // checked after hover and after commit.
        var preview = new NeoRibbonLivePreview<NeoRibbonGalleryValueItem<string>>
        {
            OnPreview = EventCallback.Factory.Create<NeoRibbonGalleryValueItem<string>>(this, item => shown = item.Value),
            OnCancelPreview = EventCallback.Factory.Create(this, () => shown = null)
        };
        var values = new[] { new NeoRibbonGalleryValueItem<string>("normal", "Normal"), new NeoRibbonGalleryValueItem<string>("titulo", "Título") };
        var inline = Render<NeoRibbonInRibbonGallery<string>>(p => p.Add(x => x.Items, values).Add(x => x.LivePreview, preview)
            .Add(x => x.AvailableWidth, 400d).Add(x => x.ValueChanged, v => value = v));
        // Hover previews the hovered value and sets IsPreviewing.
        inline.FindAll(".neo-ribbon-in-ribbon-gallery-item")[1].MouseEnter();
        Assert.Equal("titulo", shown);
        Assert.True(preview.IsPreviewing);
        // A click commits the value through ValueChanged and ends the preview.
        inline.FindAll(".neo-ribbon-in-ribbon-gallery-item")[1].Click();
        Assert.Equal("titulo", value);
        Assert.False(preview.IsPreviewing);

        var committed = new List<string>();
        var combo = Render<NeoRibbonComboBox<string>>(p => p.Add(x => x.Items, values).Add(x => x.ValueChanged, v => committed.Add(v)));
        // ArrowDown then Enter commits normal, the first value.
        combo.Find("[role=combobox]").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        combo.Find("[role=combobox]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        // The button opens the list. The Detail 0 click on the first option adds nothing, and the
        // Detail 1 click on the second commits titulo.
        combo.Find("fluent-button").Click();
        combo.FindAll("[role=option]")[0].Click(new MouseEventArgs { Detail = 0 });
        combo.FindAll("[role=option]")[1].Click(new MouseEventArgs { Detail = 1 });
        Assert.Equal(["normal", "titulo"], committed);

        string? splitValue = null;
        var split = Render<NeoRibbonSplitButtonGallery<string>>(p => p.Add(x => x.Label, "Estilo").Add(x => x.Type, NeoRibbonGalleryType.Values)
            .Add(x => x.Items, values).Add(x => x.ValueChanged, v => splitValue = v));
        // The main button of the split gallery commits titulo, the second value, with no prior
        // pick in the test.
        split.Find(".neo-ribbon-split-button-gallery > button").Click();
        Assert.Equal("titulo", splitValue);
    }

    [Fact]
    public void In_ribbon_gallery_cancels_the_preview_when_the_pointer_leaves_the_row()
    {
        string? shown = null;
        var values = new[] { new NeoRibbonGalleryValueItem<string>("normal", "Normal"), new NeoRibbonGalleryValueItem<string>("cita", "Cita") };
        var cut = Render<NeoRibbonInRibbonGallery<string>>(p => p.Add(x => x.Items, values).Add(x => x.AvailableWidth, 400d)
            .Add(x => x.OnPreview, item => shown = item.Value).Add(x => x.OnCancelPreview, () => shown = null));
        // Hovering the second item previews cita.
        cut.FindAll(".neo-ribbon-in-ribbon-gallery-item")[1].MouseEnter();
        Assert.Equal("cita", shown);
        // Leaving the items row, not just the item, cancels the preview and sets shown back to
        // null.
        cut.Find(".neo-ribbon-in-ribbon-gallery-items").MouseLeave();
        Assert.Null(shown);
    }

    [Fact]
    public void Quick_access_toolbar_adds_from_a_tab_button_customises_and_moves_below_the_ribbon()
    {
        // Both commands are defaults, but only guardar is marked visible. pegar is also placed on
        // the tab as an ordinary button.
        var save = Cmd("guardar");
        var paste = Cmd("pegar");
        var cut = Ribbon(Tab("t", C<RibbonButton>(("Command", paste))), p => p.Add(x => x.QuickAccessContent,
            C<NeoRibbonQuickAccessToolbar>(("ApplicationDefaults", new[] { new NeoRibbonQuickAccessItem(save, true), new NeoRibbonQuickAccessItem(paste) }))));
        const string qat = ".neo-ribbon-quick-access-toolbar .neo-ribbon-command-button";
        // Only the visible default appears in the toolbar at first.
        Assert.Equal(["guardar"], Titles(cut, qat));

        // Right-clicking the tab's button offers a single add-to-toolbar entry. Clicking it
        // appends pegar after guardar.
        cut.Find(".neo-ribbon-commands button[title=pegar]").ContextMenu();
        Assert.Equal("Agregar a la barra de acceso rápido", cut.Find(".neo-ribbon-quick-access-context-menu").TextContent);
        cut.Find(".neo-ribbon-quick-access-context-menu").Click();
        Assert.Equal(["guardar", "pegar"], Titles(cut, qat));

        // The customise menu lists the toolbar commands with check boxes. Unchecking the first one
        // removes guardar.
        cut.Find(".neo-ribbon-qat-customize").Click();
        cut.FindAll(".neo-ribbon-qat-menu input")[0].Change(false);
        Assert.Equal(["pegar"], Titles(cut, qat));

        // By default the toolbar host sits inside the tab strip with the titlebar position class.
        Assert.NotNull(cut.Find(".neo-ribbon-tab-strip .neo-ribbon-qat-host.position-titlebar"));
        // Changing QuickAccessPosition moves the host to be a direct child of .neo-ribbon, with
        // the below-ribbon class.
        cut.Render(p => p.Add(x => x.QuickAccessPosition, NeoRibbonQuickAccessPosition.BelowRibbon));
        Assert.NotNull(cut.Find(".neo-ribbon > .neo-ribbon-qat-host.position-belowribbon"));
    }

    /// <summary>
    /// An in-memory INeoRibbonStateStore: LoadAsync returns State unchanged, and SaveAsync keeps
    /// each state object it receives, in order.
    /// </summary>
    private sealed class MemoryStore : INeoRibbonStateStore
    {
        public NeoRibbonState? State;
        public readonly List<NeoRibbonState> Saved = [];
        public ValueTask<NeoRibbonState?> LoadAsync(CancellationToken cancellationToken = default) => new(State);
        public ValueTask SaveAsync(NeoRibbonState state, CancellationToken cancellationToken = default)
        {
            Saved.Add(state);
            // A default ValueTask is already completed, so saving never waits.
            return default;
        }
    }

    [Fact]
    public async Task State_store_restores_the_ribbon_and_receives_its_changes()
    {
        // The stored state refers to a command gone that the ribbon never declares, and it
        // collapses group g.
        var store = new MemoryStore
        {
            State = new NeoRibbonState
            {
                ActiveTabId = "b",
                QuickAccessPosition = NeoRibbonQuickAccessPosition.BelowRibbon,
                QuickAccessCommandIds = ["pegar"],
                CheckedCommands = new Dictionary<string, bool> { ["negrita"] = true, ["gone"] = true },
                CollapsedGroupIds = ["g"]
            }
        };
        // The store must be registered before the ribbon renders, since the ribbon obtains it from
        // the service collection.
        Services.AddSingleton<INeoRibbonStateStore>(store);
        var bold = Cmd("negrita");
        var defaults = new[] { new NeoRibbonQuickAccessItem(Cmd("guardar"), true), new NeoRibbonQuickAccessItem(Cmd("pegar")) };
        var cut = Ribbon(All(Tab("a"), Tab("b", Group("g", 0, C<NeoRibbonToggleButton>(("Command", bold))))),
            p => p.Add(x => x.QuickAccessContent, C<NeoRibbonQuickAccessToolbar>(("ApplicationDefaults", defaults))));

        // Restoring is asynchronous, so the assertion retries until tab b is selected.
        cut.WaitForAssertion(() => Assert.Equal("b", Active(cut)));
        // The restored checked state shows on the toggle button as aria-pressed="true".
        Assert.Equal("true", cut.Find("button[title=negrita]").GetAttribute("aria-pressed"));
        Assert.Contains("is-collapsed", cut.Find(".neo-ribbon-group").ClassName);
        Assert.Equal(["pegar"], Titles(cut, ".neo-ribbon-qat-host.position-belowribbon .neo-ribbon-command-button"));

        // Three changes follow: bold turned off, group g expanded, and tab a selected.
        cut.Find("button[title=negrita]").Click();
        cut.Find("[aria-label='Expandir grupo g']").Click();
        cut.FindAll("[role=tab]")[0].Click();
        // Polls in 100 ms steps for up to about three seconds and stops as soon as a first save
        // arrives.
        for (var wait = 0; wait < 30 && store.Saved.Count == 0; wait++) await Task.Delay(100);
        // Assert.Single requires that the first save seen carries all three changes and that no
        // second save has arrived by then.
        var saved = Assert.Single(store.Saved);
        Assert.Equal("a", saved.ActiveTabId);
        Assert.Equal(NeoRibbonQuickAccessPosition.BelowRibbon, saved.QuickAccessPosition);
        Assert.Equal(["pegar"], saved.QuickAccessCommandIds!);
        // The unknown command gone is dropped, and negrita is recorded as false.
        Assert.Equal(new Dictionary<string, bool> { ["negrita"] = false }, saved.CheckedCommands);
        Assert.Empty(saved.CollapsedGroupIds);
    }

    [Fact]
    public async Task State_normalises_and_round_trips_through_local_storage()
    {
        // Each field is invalid in a different way, so Normalize can be checked field by field.
        var repaired = new NeoRibbonState
        {
            ActiveTabId = " ",
            QuickAccessPosition = (NeoRibbonQuickAccessPosition)7,
            QuickAccessCommandIds = ["a", "", "a", "b"],
            CheckedCommands = new Dictionary<string, bool> { ["x"] = true, [" "] = false },
            CollapsedGroupIds = null!
        }.Normalize();
        // A whitespace tab id becomes null.
        Assert.Null(repaired.ActiveTabId);
        // The out-of-range position 7 becomes TitleBar.
        Assert.Equal(NeoRibbonQuickAccessPosition.TitleBar, repaired.QuickAccessPosition);
        // Empty ids are removed and repeats keep their first place, so ["a", "", "a", "b"] becomes
        // ["a", "b"].
        Assert.Equal(["a", "b"], repaired.QuickAccessCommandIds!);
        Assert.Equal(["x"], repaired.CheckedCommands.Keys);
        // A null collapsed list becomes empty.
        Assert.Empty(repaired.CollapsedGroupIds);
        Assert.Null(new NeoRibbonState().Normalize().QuickAccessCommandIds);

        // The store reads and writes localStorage under the key clave through the mocked JS
        // runtime.
        var store = new LocalStorageNeoRibbonStateStore(JSInterop.JSRuntime, "clave");
        var original = new NeoRibbonState
        {
            SchemaVersion = 0,
            ActiveTabId = "insertar",
            QuickAccessPosition = NeoRibbonQuickAccessPosition.BelowRibbon,
            QuickAccessCommandIds = [],
            CheckedCommands = new Dictionary<string, bool> { ["negrita"] = true },
            CollapsedGroupIds = ["estilos"]
        };
        await store.SaveAsync(original);
        // Argument 1 of the recorded setItem call is the stored value; argument 0 is the key.
        var json = (string)JSInterop.Invocations["localStorage.setItem"].Single().Arguments[1]!;
        // getItem for clave is set to return exactly the JSON that was saved, completing the round
        // trip.
        JSInterop.Setup<string?>("localStorage.getItem", "clave").SetResult(json);
        var loaded = (await store.LoadAsync())!;
        // A state saved with schema version 0 loads with version 1.
        Assert.Equal(1, loaded.SchemaVersion);
        Assert.Equal("insertar", loaded.ActiveTabId);
        Assert.Equal(NeoRibbonQuickAccessPosition.BelowRibbon, loaded.QuickAccessPosition);
        Assert.Empty(loaded.QuickAccessCommandIds!);
        Assert.Equal(original.CheckedCommands, loaded.CheckedCommands);
        Assert.Equal(["estilos"], loaded.CollapsedGroupIds);

        // An absent entry and unparseable JSON both load as null instead of throwing.
        JSInterop.Setup<string?>("localStorage.getItem", "vacia").SetResult(null);
        JSInterop.Setup<string?>("localStorage.getItem", "rota").SetResult("{no json");
        Assert.Null(await new LocalStorageNeoRibbonStateStore(JSInterop.JSRuntime, "vacia").LoadAsync());
        Assert.Null(await new LocalStorageNeoRibbonStateStore(JSInterop.JSRuntime, "rota").LoadAsync());
    }

    [Fact]
    public void Application_menu_runs_major_commands_opens_and_pins_recent_items_and_warns_about_other_controls()
    {
        var recent = new NeoRibbonApplicationMenuRecentItem("r1", "Informe");
        NeoRibbonApplicationMenuRecentItem? opened = null, pinned = null;
        // Rendered so that the Fluent menu infrastructure exists for the application menu.
        Render<Microsoft.FluentUI.AspNetCore.Components.FluentMenuProvider>();
        var menu = Render<NeoRibbonApplicationMenu>(p => p.Add(x => x.MajorCommands, [Cmd("guardar")]).Add(x => x.RecentItems, [recent])
            .Add(x => x.RecentItemSelected, item => opened = item).Add(x => x.RecentItemPinChanged, item => pinned = item)
            .Add(x => x.ChildContent, All(C<NeoRibbonCheckBox>(("Label", "Regla")), C<RibbonButton>(("Label", "Abrir")), C<NeoRibbonSplitButton>(("Label", "Exportar")))));
        // The panel is not in the markup until the trigger opens it.
        Assert.Empty(menu.FindAll(".neo-ribbon-application-menu-panel"));

        // Opening the menu writes a warning to the console for the check box only. The button and
        // split button produce no message.
        var output = Capture(() => menu.Find(".neo-ribbon-application-menu-trigger").Click());
        Assert.Contains("'NeoRibbonCheckBox' is not permitted", output);
        Assert.DoesNotContain("'NeoRibbonButton'", output);
        Assert.DoesNotContain("'NeoRibbonSplitButton'", output);

        // A major command runs through the shared Cmd callback.
        menu.Find(".neo-ribbon-application-menu-panel button[title=guardar]").Click();
        Assert.Equal(["guardar"], _ran);
        // Selecting a recent item passes back the same instance that was supplied.
        menu.Find(".neo-ribbon-application-recent-item button").Click();
        Assert.Same(recent, opened);
        // The pin button's aria-label combines the verb with the item name, and clicking it
        // reports the item with IsPinned set.
        menu.Find("[aria-label='Anclar Informe']").Click();
        Assert.True(pinned?.IsPinned);
        // Escape on the panel closes it and removes it from the markup.
        menu.Find(".neo-ribbon-application-menu-panel").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(menu.FindAll(".neo-ribbon-application-menu-panel"));
    }

    [Fact]
    public void Key_tips_appear_with_alt_select_by_letters_and_hide_with_escape()
    {
        var cut = Ribbon(All(Tab("hoja", C<RibbonButton>(("Command", Cmd("hola", "o")))), Tab("hilo"), Tab("insertar", null, ("KeyTip", "n"))),
            p => p.Add(x => x.ApplicationMenuContent, C<NeoRibbonApplicationMenu>()));
        // Every key goes to the .neo-ribbon root element, and AltKey is set only when alt is true.
        void Key(string key, bool alt = false) => cut.Find(".neo-ribbon").KeyDown(new KeyboardEventArgs { Key = key, AltKey = alt });

        Key("Alt", alt: true);
        // Alt shows four tips in document order: H, H1, N and O.
        Assert.Equal(["H", "H1", "N", "O"], cut.FindAll(".neo-ribbon-keytip").Select(tip => tip.TextContent));
        // Letters match without regard to case: n selects the tab hinted n, and the tips close
        // after a selection.
        Key("n");
        Assert.Equal("insertar", Active(cut));
        Assert.Empty(cut.FindAll(".neo-ribbon-keytip"));

        // HandleGlobalRibbonKey re-enters key tip mode through the public entry point, run on the
        // dispatcher.
        cut.InvokeAsync(() => cut.Instance.HandleGlobalRibbonKey("Alt", true));
        Key("H");
        Assert.Equal("hoja", Active(cut));
        cut.InvokeAsync(() => cut.Instance.HandleGlobalRibbonKey("Alt", true));
        // The unmatched x leaves key tip mode on, so o still runs the hola command on the active
        // tab.
        Key("x");
        Key("o");
        Assert.Equal(["hola"], _ran);
        Key("Alt", alt: true);
        // Escape clears the tips shown by the last Alt.
        Key("Escape");
        Assert.Empty(cut.FindAll(".neo-ribbon-keytip"));
    }

    [Fact]
    public void Key_tip_resolver_prefers_hints_then_labels_numbers_collisions_and_reserves_the_menu_letter()
    {
        // Each entry is an id, an optional hint and a label, resolved in list order with the
        // application menu's letter reserved.
        var tips = NeoRibbonKeyTipResolver.Resolve(
            [("file", "f", "Archivo"), ("home", null, "Hola"), ("long", "toolong", "Hoja"), ("hint", "h", "Zeta"), ("none", null, "¿?")],
            reserveApplicationMenu: true);
        // The hint f collides with the reserved letter and becomes F1. home takes H from Hola. The
        // over-long hint is ignored, so long falls back to Hoja and gets H1. The hint h collides a
        // third time and gets H2. The label ¿? gets Y.
        Assert.Equal(["F1", "H", "H1", "H2", "Y"], new[] { "file", "home", "long", "hint", "none" }.Select(id => tips[id]));
    }

    [Fact]
    public void Groups_scale_by_priority_follow_the_policy_and_open_as_a_popup()
    {
        // At 300 wide, two groups each with MinClassicWidth 200 do not fit, so the priority-0
        // group baja shrinks first and the priority-5 group alta stays large.
        var cut = Ribbon(Tab("t", All(Group("baja", 0, C<RibbonButton>(("Label", "uno"))), Group("alta", 5))), p => p.Add(x => x.AvailableWidth, 300d));
        // Reads the second class token, so this depends on the size class coming right after the
        // group's base class.
        string SizeOf(string group) => cut.Find($"[aria-label={group}]").ClassName!.Split(' ')[1];
        Assert.Equal(("size-small", "size-large"), (SizeOf("baja"), SizeOf("alta")));
        // A button inside a small group renders small as well.
        Assert.Contains("size-small", cut.Find("[aria-label=baja] .neo-ribbon-command-button").ClassName);

        // At 200 wide, baja shrinks further to a popup and alta drops to small.
        cut.Render(p => p.Add(x => x.AvailableWidth, 200d));
        Assert.Equal(("size-popup", "size-small"), (SizeOf("baja"), SizeOf("alta")));
        // The popup button opens the group body, and the buttons inside it render large.
        cut.Find("[aria-label=baja] .neo-ribbon-group-popup-button").Click();
        Assert.Contains("is-open", cut.Find("[aria-label=baja] .neo-ribbon-group-body").ClassName);
        Assert.Contains("size-large", cut.Find("[aria-label=baja] .neo-ribbon-group-body .neo-ribbon-command-button").ClassName);

        // The policy pins alta to Large. At 200 wide alta keeps that size, and baja alone goes to
        // a popup.
        var policy = new NeoRibbonScalingPolicy(new NeoRibbonGroupScalingRule("alta", Size.Large));
        var kept = Ribbon(Tab("t", All(Group("baja", 0), Group("alta", 5)), ("ScalingPolicy", policy)), p => p.Add(x => x.AvailableWidth, 200d));
        Assert.Contains("size-large", kept.Find("[aria-label=alta]").ClassName);
        Assert.Contains("size-popup", kept.Find("[aria-label=baja]").ClassName);
    }

    [Fact]
    public void Size_definitions_validate_their_controls_and_the_group_lays_them_out()
    {
        // A cell places control pegar at row 2, column 3, with its label hidden.
        var cell = new NeoRibbonGroupSizeDefinition(new NeoRibbonGroupSizeDefinitionControl("pegar", 2, 3, IsLabelVisible: false));
        // The constructor rejects a repeated control name, row 4 and a blank name. The custom
        // definition rejects a blank name.
        Assert.Throws<ArgumentException>(() => new NeoRibbonGroupSizeDefinition(new NeoRibbonGroupSizeDefinitionControl("a", 1, 1), new NeoRibbonGroupSizeDefinitionControl("a", 2, 1)));
        Assert.Throws<ArgumentException>(() => new NeoRibbonGroupSizeDefinition(new NeoRibbonGroupSizeDefinitionControl("a", 4, 1)));
        Assert.Throws<ArgumentException>(() => new NeoRibbonGroupSizeDefinition(new NeoRibbonGroupSizeDefinitionControl(" ", 1, 1)));
        Assert.Throws<ArgumentException>(() => new NeoRibbonCustomSizeDefinition(" ", cell, cell, cell));
        // Every built-in size definition has between one and three rows, the same range that row 4
        // falls outside.
        Assert.All(Enum.GetValues<NeoRibbonSizeDefinition>(), definition => Assert.True(NeoRibbonSizeDefinitionCatalog.Get(definition).Rows is >= 1 and <= 3));

        // The group names the custom definition propia, which is registered on the ribbon, and the
        // named control pegar takes the cell's grid position.
        var cut = Ribbon(Tab("t", C<NeoRibbonGroup>(("Id", "g"), ("CustomSizeDefinition", "propia"),
                ("ChildContent", C<NeoRibbonNamedControl>(("Name", "pegar"))))),
            p => p.Add(x => x.CustomSizeDefinitions, [new NeoRibbonCustomSizeDefinition("propia", cell, cell, cell)]));
        // The style starts with the position, in row-then-column order.
        Assert.StartsWith("grid-row:2;grid-column:3;", cut.Find(".neo-ribbon-named-control").GetAttribute("style"));

        // The console warnings are captured while three groups are checked against their size
        // definitions.
        var output = Capture(() => Ribbon(Tab("t", All(
            C<NeoRibbonGroup>(("Label", "Dos"), ("SizeDefinition", NeoRibbonSizeDefinition.TwoButtons), ("ChildContent", C<RibbonButton>(("Label", "uno")))),
            C<NeoRibbonGroup>(("Label", "Casilla"), ("SizeDefinition", NeoRibbonSizeDefinition.ThreeButtonsAndOneCheckBox), ("ChildContent", All(
                C<RibbonButton>(), C<RibbonButton>(), C<RibbonButton>(), C<RibbonButton>()))),
            C<NeoRibbonGroup>(("Label", "Fuente"), ("SizeDefinition", NeoRibbonSizeDefinition.OneFontControl), ("ChildContent", C<NeoRibbonFontControl>()))))));
        // A group with one control under a definition that takes exactly two gets a count warning.
        Assert.Contains("Group 'Dos' uses SizeDefinition TwoButtons, which takes 2 to 2 controls but has 1.", output);
        // Four buttons where the definition needs a check box produce a check-box warning.
        Assert.Contains("Group 'Casilla' uses SizeDefinition ThreeButtonsAndOneCheckBox, which needs a check box.", output);
        // A font control under OneFontControl matches its definition, so Fuente is never
        // mentioned.
        Assert.DoesNotContain("'Fuente'", output);
    }

    [Fact]
    public void Minimize_hides_the_panels_and_a_tab_click_shows_them_until_restored()
    {
        bool? minimized = null;
        // A command button is added so that the panels have .neo-ribbon-commands to hide and show.
        var cut = Ribbon(Tab("a", C<RibbonButton>(("Label", "x"))), p => p.Add(x => x.IsMinimizedChanged, value => minimized = value));
        // Minimising raises IsMinimizedChanged with true and removes the command panels from the
        // markup.
        cut.Find(".neo-ribbon-minimize-btn").Click();
        Assert.True(minimized);
        Assert.Empty(cut.FindAll(".neo-ribbon-commands"));
        // While minimised, a tab click shows the panels temporarily and adds is-temp-expanded.
        cut.Find("[role=tab]").Click();
        Assert.Contains("is-temp-expanded", cut.Find(".neo-ribbon").ClassName);
        Assert.NotEmpty(cut.FindAll(".neo-ribbon-commands"));
        // Ctrl+F1 restores the ribbon: it raises false and removes is-minimized.
        cut.Find(".neo-ribbon").KeyDown(new KeyboardEventArgs { Key = "F1", CtrlKey = true });
        Assert.False(minimized);
        Assert.DoesNotContain("is-minimized", cut.Find(".neo-ribbon").ClassName);
    }

    [Fact]
    public void Context_popup_opens_at_the_pointer_with_a_popup_size_mini_toolbar_and_a_menu_that_runs_once_per_key()
    {
        var cut = Ribbon(Tab("a", C<NeoRibbonContextPopup>(
            ("TargetContent", (RenderFragment)(b => b.AddContent(0, "Documento"))),
            ("MiniToolbarContent", C<RibbonButton>(("Command", Cmd("negrita")), ("Size", Size.Large))),
            ("MenuCommands", new[] { Cmd("copiar") }))));
        // The popup opens at the pointer, and the 10 and 20 client coordinates become the left and
        // top pixel offsets.
        cut.Find(".neo-ribbon-context-popup-host").ContextMenu(new MouseEventArgs { ClientX = 10, ClientY = 20 });
        Assert.Equal("left:10px;top:20px", cut.Find(".neo-ribbon-context-popup").GetAttribute("style"));
        // The mini toolbar renders the button at popup size even though it was declared Large.
        Assert.Contains("size-popup", cut.Find(".neo-ribbon-mini-toolbar .neo-ribbon-command-button").ClassName);
        // A pointer click on the menu item runs copiar once and closes the popup.
        cut.Find("[role=menuitem]").Click(new MouseEventArgs { Detail = 1 });
        Assert.Equal(["copiar"], _ran);
        Assert.Empty(cut.FindAll(".neo-ribbon-context-popup"));

        var menu = Render<NeoRibbonContextMenu>(p => p.Add(x => x.Commands, [Cmd("pegar")]));
        // Enter on the menu runs the command, and the following Detail 0 click adds nothing, so
        // pegar is recorded once.
        menu.Find("[role=menu]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        menu.Find("[role=menuitem]").Click(new MouseEventArgs { Detail = 0 });
        Assert.Equal(["copiar", "pegar"], _ran);
    }

    [Fact]
    public void Ribbon_page_lays_out_top_bar_launcher_tabs_and_content()
    {
        string? tab = null;
        var newClicks = 0;
        // Search is turned off, and the second launcher item is disabled.
        var page = Render<NeoRibbonPage>(p => p.Add(x => x.Title, "Expedientes").Add(x => x.AgencyLabel, "Ministerio").Add(x => x.ShowSearch, false)
            .Add(x => x.AppLauncherItems, [new NeoRibbonPageAppLauncherItem { Id = "a", Text = "Agenda", Url = "/agenda" }, new NeoRibbonPageAppLauncherItem { Id = "b", Text = "Oculta", Disabled = true }])
            .Add(x => x.RibbonTabs, All(Tab("inicio"), Tab("vista"))).Add(x => x.TabChanged, key => tab = key)
            .Add(x => x.OnQuickActionNew, _ => newClicks++).Add(x => x.ChildContent, "Contenido"));
        // A title, together with leading content, adds has-title and has-leading to the top bar.
        Assert.Equal("Expedientes", page.Find(".neo-ribbon-topbar.has-title.has-leading .neo-ribbon-topbar-title").TextContent);
        Assert.Equal("Ministerio", page.Find(".neo-ribbon-page-agency").TextContent);
        Assert.Equal("Agenda", page.Find(".neo-ribbon-page-app-list a[href='/agenda']").TextContent);
        // The disabled launcher item is not rendered at all.
        Assert.DoesNotContain("Oculta", page.Markup);
        Assert.Equal("Contenido", page.Find(".neo-ribbon-page-main").TextContent);
        // A click on the page's second tab raises TabChanged with vista and selects it.
        page.FindAll("[role=tab]")[1].Click();
        Assert.Equal("vista", tab);
        Assert.Equal("true", page.FindAll("[role=tab]")[1].GetAttribute("aria-selected"));
        // The first Fluent button in the top-bar actions raises OnQuickActionNew once.
        page.Find(".neo-ribbon-topbar-actions fluent-button").Click();
        Assert.Equal(1, newClicks);
    }

    [Fact]
    public void Context_menu_takes_focus_on_opening_and_arrows_move_it_so_enter_runs_the_focused_command()
    {
        var cut = Ribbon(Tab("a", C<NeoRibbonContextPopup>(
            ("TargetContent", (RenderFragment)(b => b.AddContent(0, "Documento"))),
            ("MenuCommands", new[] { Cmd("copiar"), Cmd("pegar") }))));
        // Opening the menu with a right-click moves focus into it.
        cut.Find(".neo-ribbon-context-popup-host").ContextMenu();
        // A re-render leaves the captured ids out of the markup, so they are read on opening.
        var items = cut.FindAll("[role=menuitem]").Select(item => item.GetAttribute("blazor:elementreference")).ToArray();
        // Two focus calls have been made so far, and the second one targets the first menu item.
        Assert.Equal(items[0], ((ElementReference)JSInterop.VerifyFocusAsyncInvoke(2)[1].Arguments[0]!).Id);
        cut.Find("[role=menu]").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        // ArrowDown makes a third focus call, which targets the second item.
        Assert.Equal(items[1], ((ElementReference)JSInterop.VerifyFocusAsyncInvoke(3)[2].Arguments[0]!).Id);
        cut.Find("[role=menu]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        // Enter runs only pegar, the command that now has focus.
        Assert.Equal(["pegar"], _ran);
    }

    [Fact]
    public void Ribbon_page_launcher_button_opens_and_closes_its_list()
    {
        var page = Render<NeoRibbonPage>(p => p.Add(x => x.ShowSearch, false)
            .Add(x => x.AppLauncherItems, [new NeoRibbonPageAppLauncherItem { Id = "a", Text = "Agenda", Url = "/agenda" }]));
        // The list is closed, then open, then closed. Each pass checks aria-expanded and the
        // hidden attribute, then clicks the launcher to toggle it.
        foreach (var open in new[] { false, true, false })
        {
            Assert.Equal(open ? "true" : "false", page.Find(".neo-ribbon-page-app-launcher").GetAttribute("aria-expanded"));
            Assert.Equal(!open, page.Find(".neo-ribbon-page-app-list").HasAttribute("hidden"));
            page.Find(".neo-ribbon-page-app-launcher").Click();
        }
    }

    [Fact]
    public void Font_control_draws_the_bold_italic_and_underline_icons()
    {
        // Collects the inner SVG of the font control's toggle buttons in document order.
        var drawn = Render<NeoRibbonFontControl>().FindAll(".neo-ribbon-toggle-button svg").Select(svg => svg.InnerHtml);
        // Renders NeoIcon for each name so that the comparison does not depend on fixed SVG text.
        var expected = new[] { "text-bold", "text-italic", "text-underline" }.Select(name =>
            Render<Components.Presentation.NeoIcon>(p => p.Add(x => x.Name, name)).Find("svg").InnerHtml);
        Assert.Equal(expected, drawn);
    }

    [Fact]
    public void Disabled_combo_and_galleries_do_not_open_and_a_disabled_gallery_marks_no_pick()
    {
        // Clicking a disabled combo button opens no list, and the button keeps its disabled
        // attribute.
        var combo = Render<NeoRibbonComboBox<string>>(p => p.Add(x => x.Items, [new("a", "A")]).Add(x => x.Disabled, true));
        combo.Find("fluent-button").Click();
        Assert.True(combo.Find("fluent-button").HasAttribute("disabled"));
        Assert.Empty(combo.FindAll("[role=option]"));
        // The expand button of a disabled in-ribbon gallery is disabled.
        var inline = Render<NeoRibbonInRibbonGallery<string>>(p => p.Add(x => x.Items, [new("a", "A")]).Add(x => x.AvailableWidth, 400d).Add(x => x.Disabled, true));
        Assert.True(inline.Find(".neo-ribbon-in-ribbon-gallery-expand").HasAttribute("disabled"));

        var picked = 0;
        var gallery = Render<NeoRibbonDropDownGallery<string>>(p => p.Add(x => x.Label, "Tabla").Add(x => x.Type, NeoRibbonGalleryType.Values)
            .Add(x => x.Items, [new("a", "A"), new("b", "B")]).Add(x => x.ValueChanged, _ => picked++));
        // Opens the gallery, picks B, reopens it, then disables it with a re-render.
        gallery.Find("fluent-button").Click();
        gallery.FindAll("[role=gridcell]")[1].Click();
        gallery.Find("fluent-button").Click();
        gallery.Render(p => p.Add(x => x.Disabled, true));
        // The list opened before disabling still renders, but the click in it is ignored, so
        // picked stays at 1 and B stays selected.
        gallery.FindAll("[role=gridcell]")[0].Click();
        Assert.Equal(1, picked);
        Assert.Equal("B", gallery.Find(".is-selected").TextContent);
        Assert.True(gallery.Find("fluent-button").HasAttribute("disabled"));
    }

    [Fact]
    public void Combo_list_stays_closed_after_a_key_commit_and_a_mouse_click_still_opens_it()
    {
        var committed = new List<string>();
        var combo = Render<NeoRibbonComboBox<string>>(p => p.Add(x => x.Items, [new("a", "A"), new("b", "B")]).Add(x => x.ValueChanged, v => committed.Add(v)));
        // ArrowDown then Enter commits a.
        combo.Find("[role=combobox]").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        combo.Find("[role=combobox]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        // The Detail 0 click that a key produces does not reopen the list, so no options appear
        // and aria-expanded stays false.
        combo.Find("fluent-button").Click(new MouseEventArgs { Detail = 0 });
        Assert.Equal(["a"], committed);
        Assert.Empty(combo.FindAll("[role=option]"));
        Assert.Equal("false", combo.Find("[role=combobox]").GetAttribute("aria-expanded"));
        // A real pointer click with Detail 1 still opens the list.
        combo.Find("fluent-button").Click(new MouseEventArgs { Detail = 1 });
        Assert.NotEmpty(combo.FindAll("[role=option]"));
        // aria-expanded follows the list after a mouse pick, and Escape closes it.
        combo.FindAll("[role=option]")[1].Click(new MouseEventArgs { Detail = 1 });
        Assert.Equal(["a", "b"], committed);
        Assert.Equal("false", combo.Find("[role=combobox]").GetAttribute("aria-expanded"));
        combo.Find("fluent-button").Click(new MouseEventArgs { Detail = 1 });
        Assert.Equal("true", combo.Find("[role=combobox]").GetAttribute("aria-expanded"));
        // Escape on the button closes the list and sets aria-expanded back to false.
        combo.Find("fluent-button").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(combo.FindAll("[role=option]"));
        Assert.Equal("false", combo.Find("[role=combobox]").GetAttribute("aria-expanded"));
    }

    [Fact]
    public void Editable_combo_keeps_the_typed_text_when_its_ribbon_re_renders()
    {
        // The combo is editable, starts at 11, and sits inside a group on the ribbon.
        var cut = Ribbon(Tab("a", Group("g", 1, C<NeoRibbonComboBox<string>>(("Editable", true), ("Value", "11"),
            ("Items", new NeoRibbonGalleryValueItem<string>[] { new("11", "11"), new("12", "12") })))));
        cut.Find(".neo-ribbon-combobox-input").Input("16");
        // A key on the ribbon makes it render again. The typed 16 must still be in the input
        // afterwards, not the parameter value 11.
        cut.Find(".neo-ribbon").KeyDown(new KeyboardEventArgs { Key = "ArrowLeft" });
        Assert.Equal("16", cut.Find(".neo-ribbon-combobox-input").GetAttribute("value"));
    }

    [Fact]
    public void A_pick_closes_the_drop_down_gallery_and_the_expanded_in_ribbon_gallery()
    {
        string? table = null, style = null;
        var gallery = Render<NeoRibbonDropDownGallery<string>>(p => p.Add(x => x.Label, "Tabla").Add(x => x.Type, NeoRibbonGalleryType.Values)
            .Add(x => x.Items, [new("a", "A"), new("b", "B")]).Add(x => x.ValueChanged, v => table = v));
        // After a pick, ValueChanged gets b and the drop-down closes, leaving no grid cells.
        gallery.Find("fluent-button").Click();
        gallery.FindAll("[role=gridcell]")[1].Click();
        Assert.Equal("b", table);
        Assert.Empty(gallery.FindAll("[role=gridcell]"));

        var inline = Render<NeoRibbonInRibbonGallery<string>>(p => p.Add(x => x.Items, [new("a", "A"), new("b", "B")])
            .Add(x => x.AvailableWidth, 400d).Add(x => x.ValueChanged, v => style = v));
        // Expanding the in-ribbon gallery shows its grid, and a pick commits b and closes it
        // again.
        inline.Find(".neo-ribbon-in-ribbon-gallery-expand").Click();
        inline.FindAll("[role=gridcell]")[1].Click();
        Assert.Equal("b", style);
        Assert.Empty(inline.FindAll("[role=gridcell]"));
    }

    [Fact]
    public void In_ribbon_gallery_cancels_the_preview_only_when_focus_leaves_the_row()
    {
        // Mocks containsFocus in the gallery's JS module. SetResult later decides whether focus
        // counts as still inside the row.
        var focusInRow = JSInterop.SetupModule("./_content/SolleVo.UiKit.Blazor/js/neo-ribbon-gallery.js").Setup<bool>("containsFocus", _ => true);
        var cancelled = 0;
        var inline = Render<NeoRibbonInRibbonGallery<string>>(p => p.Add(x => x.Items, [new("a", "A"), new("b", "B")])
            .Add(x => x.AvailableWidth, 400d).Add(x => x.OnCancelPreview, () => cancelled++));
        // Focusing the first option and pressing ArrowRight moves focus through FocusAsync, which
        // the next line verifies.
        inline.FindAll("[role=option]")[0].Focus();
        inline.Find("[role=listbox]").KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        JSInterop.VerifyFocusAsyncInvoke();
        // Focus is reported as still in the row, so this focusout cancels nothing.
        focusInRow.SetResult(true);
        inline.Find("[role=listbox]").FocusOut();
        Assert.Equal(0, cancelled);
        // Focus is now reported outside the row, so the focusout cancels the preview once.
        focusInRow.SetResult(false);
        inline.Find("[role=listbox]").FocusOut();
        Assert.Equal(1, cancelled);
    }
}
