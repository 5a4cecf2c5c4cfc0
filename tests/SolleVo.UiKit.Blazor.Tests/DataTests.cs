/*
 * Tests the data components by rendering them and acting on their markup: a grid over three fixed
 * Person records with selection and column filters, lookup dialogs and fields, the filter editor,
 * the static filter engine's predicates and quick search, the pager, paginator and filter bar, and
 * several charts. Helpers render the grid or the editor with shared settings. Names reads the
 * first-column text of each rendered row, so assertions compare row order. Engine theories go
 * through Passes, which builds a one-definition predicate and lets a row through when no predicate
 * is built.
 */
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Data;
using SolleVo.UiKit.Blazor.Components.Inputs;
using SolleVo.UiKit.Blazor.Components.Overlays;

namespace SolleVo.UiKit.Blazor.Tests;

public class DataTests : TestBase
{
    /// <summary>
    /// Email is nullable so that the empty filters can be tested against a missing value and a
    /// blank one.
    /// </summary>
    public sealed record Person(string Name, int Age, DateTime Since, bool Active, string? Email, string Role);

    /// <summary>
    /// Fixed data shared by every test: ages 30, 45 and 22, roles Admin, User and Guest. The second
    /// record is inactive, has a null Email and is the subject of most engine theories; the third
    /// has an Email of a single space.
    /// </summary>
    private static readonly Person[] People =
    [
        new("Ana", 30, new DateTime(2024, 1, 10), true, "ana@x.pe", "Admin"),
        new("Bruno", 45, new DateTime(2024, 3, 5), false, null, "User"),
        new("Carla", 22, new DateTime(2024, 6, 15), true, " ", "Guest"),
    ];

    /// <summary>
    /// Returns a fragment that adds one NeoGridColumn bound to the given property expression;
    /// fragments are delegates, so joining two with + renders both columns in that order.
    /// </summary>
    private static RenderFragment Column<TProp>(Expression<Func<Person, TProp>> property, string title) => b =>
    {
        b.OpenComponent<NeoGridColumn<Person, TProp>>(0);
        b.AddComponentParameter(1, "Property", property);
        b.AddComponentParameter(2, "Title", title);
        b.CloseComponent();
    };

    /// <summary>
    /// Grid over the three records with a name column then an age column; the callback forwards
    /// whatever item the grid raises, so a deselection shows up as null.
    /// </summary>
    private IRenderedComponent<NeoGrid<Person>> RenderGrid(NeoGridSelectionMode mode = NeoGridSelectionMode.Single, Action<Person?>? selected = null)
        => Render<NeoGrid<Person>>(p => p
            .Add(x => x.Items, People.AsQueryable())
            .Add(x => x.SelectionMode, mode)
            .Add(x => x.Description, "Personas")
            .Add(x => x.SelectedItemChanged, (Person item) => selected?.Invoke(item))
            .Add(x => x.ChildContent, Column(x => x.Name, "Nombre") + Column(x => x.Age, "Edad")));

    /// <summary>
    /// Cells with col-index 1 hold the first declared column, the name here, so this gives the
    /// names in row order for any component hosting a NeoGrid.
    /// </summary>
    private static string[] Names<T>(IRenderedComponent<T> cut) where T : IComponent
        => cut.FindAll(".neo-grid tbody td[col-index='1']").Select(td => td.TextContent).ToArray();

    [Fact]
    public void Grid_column_filter_editor_narrows_the_rows()
    {
        var grid = RenderGrid();
        Assert.Equal(["Ana", "Bruno", "Carla"], Names(grid));
        // The Description parameter becomes the table's accessible label.
        Assert.Equal("Personas", grid.Find("table").GetAttribute("aria-label"));

        // Opens the "Edad" column options and asks for ages of 30 or more.
        grid.FindAll("fluent-button.col-options-button")[1].Click();
        // Operator and value are set through separate inputs; with GreaterThanOrEqual and 30, ages
        // 30 and 45 pass and 22 is dropped.
        grid.Find(".neo-grid-filter-operator").Change(nameof(NeoGridFilterOperator.GreaterThanOrEqual));
        grid.Find(".neo-grid-filter-value").Change("30");

        // The remaining rows keep their original order.
        Assert.Equal(["Ana", "Bruno"], Names(grid));
    }

    [Fact]
    public void Grid_row_click_selects_the_item_and_a_second_click_deselects_unless_sticky()
    {
        Person? selected = null;
        var grid = RenderGrid(selected: item => selected = item);
        // Clicking the second row raises its item and marks that row with the selected class.
        grid.FindAll("tbody tr")[1].Click();
        Assert.Equal("Bruno", selected?.Name);
        Assert.Contains("neo-grid-row-selected", grid.FindAll("tbody tr")[1].ClassName);

        // In Single mode a second click on the selected row clears the selection, which reaches
        // the callback as null.
        grid.FindAll("tbody tr")[1].Click();
        Assert.Null(selected);

        // SingleSticky keeps the item on a repeated click, so after two clicks selected still
        // holds the first record.
        var sticky = RenderGrid(NeoGridSelectionMode.SingleSticky, item => selected = item);
        sticky.FindAll("tbody tr")[0].Click();
        sticky.FindAll("tbody tr")[0].Click();
        Assert.Equal("Ana", selected?.Name);

        // With None a click raises nothing, so selected keeps the item left by the sticky grid.
        var none = RenderGrid(NeoGridSelectionMode.None, item => selected = item);
        none.FindAll("tbody tr")[2].Click();
        Assert.Equal("Ana", selected?.Name);
    }

    [Fact]
    public void Lookup_dialog_with_columns_shows_results_in_the_grid_and_a_row_selects_the_item()
    {
        Person? selected = null;
        var open = true;
        // With Columns set, the dialog shows its items in a grid and renders no listbox.
        var dialog = Render<NeoLookupDialog<Person>>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.Items, People)
            .Add(x => x.Columns, Column(x => x.Name, "Nombre") + Column(x => x.Role, "Rol"))
            .Add(x => x.ItemSelected, (Person item) => selected = item)
            .Add(x => x.IsOpenChanged, (bool value) => open = value));
        Assert.Equal(["Ana", "Bruno", "Carla"], Names(dialog));
        Assert.Empty(dialog.FindAll("[role=listbox]"));

        // One row click both selects the item and closes the dialog, reported through
        // IsOpenChanged as false.
        dialog.FindAll(".neo-grid tbody tr")[2].Click();
        Assert.Equal("Carla", selected?.Name);
        Assert.False(open);
    }

    [Fact]
    public void Lookup_dialog_list_searches_and_moves_with_the_keyboard_wrapping_around()
    {
        Person? selected = null;
        string? requested = null;
        // Without Columns but with ItemTextSelector the dialog lists items in a listbox.
        var dialog = Render<NeoLookupDialog<Person>>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.Items, People)
            .Add(x => x.ItemTextSelector, item => item.Name)
            .Add(x => x.SearchRequested, (string? text) => requested = text)
            .Add(x => x.ItemSelected, (Person item) => selected = item));

        // The search button raises SearchRequested with the text typed into the box.
        dialog.Find(".neo-searchbox-input").Input("car");
        dialog.Find(".neo-searchbox-search-btn").Click();
        Assert.Equal("car", requested);

        // A function rather than a stored element, so each call finds the listbox in the latest
        // render.
        var list = () => dialog.Find("[role=listbox]");
        // aria-activedescendant ends with the active index: ArrowUp from the start wraps to the
        // last of three (2), and ArrowDown from there wraps back to 0.
        list().KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        Assert.EndsWith("-2", list().GetAttribute("aria-activedescendant"));
        list().KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        Assert.EndsWith("-0", list().GetAttribute("aria-activedescendant"));
        // End moves to the last item and Enter selects it, giving the third record.
        list().KeyDown(new KeyboardEventArgs { Key = "End" });
        list().KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal("Carla", selected?.Name);
    }

    [Fact]
    public void Lookup_field_with_columns_picks_the_clicked_row()
    {
        Person? value = null;
        var field = Render<NeoLookupField<Person>>(p => p
            .Add(x => x.Items, People)
            .Add(x => x.DisplayText, item => item.Name)
            .Add(x => x.Columns, Column(x => x.Name, "Nombre"))
            .Add(x => x.ValueChanged, (Person? item) => value = item));
        // The trigger opens the picker, whose grid lists all three records.
        field.Find(".neo-lookup-field-trigger").Click();
        Assert.Equal(["Ana", "Bruno", "Carla"], Names(field));

        // Clicking a row sets the value, shows its DisplayText in the field and closes the picker,
        // so no grid remains.
        field.FindAll(".neo-grid tbody tr")[1].Click();
        Assert.Equal("Bruno", value?.Name);
        Assert.Equal("Bruno", field.Find(".neo-lookup-field-value").TextContent);
        Assert.Empty(field.FindAll(".neo-grid"));
    }

    [Fact]
    public void Required_lookup_field_taken_out_of_its_form_leaves_no_message_behind()
    {
        Person? chosen = null;
        var shown = true;
        var submitted = false;
        // The fragment reads shown each time it renders, so flipping the flag and re-rendering
        // takes the field out of the form.
        RenderFragment<EditContext> content = _ => b =>
        {
            if (!shown) return;
            b.OpenComponent<NeoLookupField<Person>>(0);
            b.AddAttribute(1, "Label", "Cliente");
            b.AddAttribute(2, "Required", true);
            b.AddAttribute(3, "Items", People);
            b.AddAttribute(4, "ValueExpression", (Expression<Func<Person?>>)(() => chosen));
            b.CloseComponent();
        };
        var form = Render<EditForm>(p => p.Add(x => x.Model, new object()).Add(x => x.OnValidSubmit, () => submitted = true).Add(x => x.ChildContent, content));
        // With nothing chosen the required field keeps OnValidSubmit from running.
        form.Find("form").Submit();
        Assert.False(submitted);

        shown = false;
        form.Render(p => p.Add(x => x.ChildContent, content));
        // Submit now succeeds, which shows the removed field left no validation message in the
        // form's EditContext.
        form.Find("form").Submit();
        Assert.True(submitted);
    }

    /// <summary>
    /// Editor for one definition keyed k with two options, the second having display text that
    /// differs from its value; multiple switches between check boxes and a single select.
    /// </summary>
    private IRenderedComponent<NeoGridFilterEditor<Person>> RenderEditor(NeoGridFilterType type, Action<NeoGridFilterDescriptor> changed, bool multiple = true)
        => Render<NeoGridFilterEditor<Person>>(p => p
            .Add(x => x.Definition, new NeoGridFilterDefinition<Person>
            {
                Key = "k",
                Title = "Campo",
                Type = type,
                AllowMultipleOptions = multiple,
                Options = [NeoGridFilterOption.From("Admin"), NeoGridFilterOption.From("User", "Usuario")],
            })
            .Add(x => x.DescriptorChanged, changed));

    [Fact]
    public void Filter_editor_offers_the_type_operators_hides_or_doubles_the_value_box_and_emits_descriptors()
    {
        NeoGridFilterDescriptor? last = null;
        // The operator select lists exactly the engine's default operators for Number, and the
        // value box is a number input.
        var number = RenderEditor(NeoGridFilterType.Number, d => last = d);
        Assert.Equal(NeoGridFilterEngine.GetDefaultOperators(NeoGridFilterType.Number).Count, number.FindAll("option").Count);
        Assert.Equal("number", number.Find("input").GetAttribute("type"));

        // Between adds a second value box; setting only that one emits a descriptor with
        // SecondValue and no Value, compared by value since the descriptor is a record.
        number.Find("select").Change(nameof(NeoGridFilterOperator.Between));
        Assert.Equal(2, number.FindAll("input").Count);
        number.FindAll("input")[1].Change("50");
        Assert.Equal(new NeoGridFilterDescriptor { Key = "k", Operator = NeoGridFilterOperator.Between, SecondValue = "50" }, last);

        // IsEmpty hides every value box, yet the emitted descriptor still counts as having a
        // value.
        number.Find("select").Change(nameof(NeoGridFilterOperator.IsEmpty));
        Assert.Empty(number.FindAll("input"));
        Assert.True(last!.HasValue);

        Assert.Equal("date", RenderEditor(NeoGridFilterType.Date, _ => { }).Find("input").GetAttribute("type"));
        // For Boolean the second select, after the operator select, picks the value, and false is
        // read back through AsBoolean.
        var boolean = RenderEditor(NeoGridFilterType.Boolean, d => last = d);
        boolean.FindAll("select")[1].Change("false");
        Assert.False(last.AsBoolean());
    }

    [Fact]
    public void Filter_editor_select_takes_several_options_or_one()
    {
        NeoGridFilterDescriptor? last = null;
        // With multiple options each option is a check box; ticking both yields their values in
        // option order.
        var multiple = RenderEditor(NeoGridFilterType.Select, d => last = d);
        multiple.FindAll("input[type=checkbox]")[0].Change(true);
        multiple.FindAll("input[type=checkbox]")[1].Change(true);
        Assert.Equal(["Admin", "User"], last!.SelectedValues);
        // The option built with a second argument shows that text while its value stays User.
        Assert.Contains("Usuario", multiple.Markup);

        // With multiple false a single select replaces the check boxes, and choosing one still
        // emits a one-item SelectedValues list.
        var single = RenderEditor(NeoGridFilterType.Select, d => last = d, multiple: false);
        single.FindAll("select")[1].Change("User");
        Assert.Equal(["User"], last.SelectedValues);
    }

    /// <summary>
    /// Builds a predicate from one definition keyed k and the descriptor re-keyed to k, with no
    /// search text; a null predicate means nothing filters, so the row counts as passing.
    /// </summary>
    private static bool Passes<TProp>(NeoGridFilterType type, Func<Person, TProp> selector, NeoGridFilterDescriptor descriptor, Person person)
    {
        var definition = new NeoGridFilterDefinition<Person> { Key = "k", Type = type, Selector = p => selector(p) };
        var predicate = NeoGridFilterEngine.BuildPredicate([definition], [descriptor with { Key = "k" }], null);
        return predicate is null || predicate(person);
    }

    /// <summary>
    /// Against the second record's name, text operators ignore case: upper-case Contains and
    /// lower-case Equals match, NotContains fails because the name holds run, and the name does not
    /// end in br.
    /// </summary>
    [Theory]
    [InlineData(NeoGridFilterOperator.Contains, "RUN", true)]
    [InlineData(NeoGridFilterOperator.NotContains, "run", false)]
    [InlineData(NeoGridFilterOperator.Equals, "bruno", true)]
    [InlineData(NeoGridFilterOperator.StartsWith, "br", true)]
    [InlineData(NeoGridFilterOperator.EndsWith, "br", false)]
    public void Text_operators(NeoGridFilterOperator op, string value, bool expected)
        => Assert.Equal(expected, Passes(NeoGridFilterType.Text, p => p.Name, new() { Operator = op, Value = value }, People[1]));

    /// <summary>
    /// Against age 45: Equals and LessThanOrEqual 45.0 pass as numbers; Between with only 46 below
    /// fails, only 44 above fails, and only 45 above passes, so a missing bound is open and a given
    /// bound inclusive.
    /// </summary>
    [Theory]
    [InlineData(NeoGridFilterOperator.Equals, "45", null, true)]
    [InlineData(NeoGridFilterOperator.NotEquals, "45", null, false)]
    [InlineData(NeoGridFilterOperator.GreaterThan, "45", null, false)]
    [InlineData(NeoGridFilterOperator.LessThanOrEqual, "45.0", null, true)]
    [InlineData(NeoGridFilterOperator.Between, "40", "50", true)]
    [InlineData(NeoGridFilterOperator.Between, "46", null, false)]
    [InlineData(NeoGridFilterOperator.Between, null, "44", false)]
    [InlineData(NeoGridFilterOperator.Between, null, "45", true)]
    public void Number_operators_and_between_with_one_bound(NeoGridFilterOperator op, string? from, string? to, bool expected)
        => Assert.Equal(expected, Passes(NeoGridFilterType.Number, p => p.Age, new() { Operator = op, Value = from, SecondValue = to }, People[1]));

    /// <summary>
    /// A NaN value compares as no number, so even GreaterThan 1 leaves the row out.
    /// </summary>
    [Fact]
    public void Number_filter_leaves_out_a_row_whose_double_is_no_decimal()
        => Assert.False(Passes(NeoGridFilterType.Number, p => double.NaN, new() { Operator = NeoGridFilterOperator.GreaterThan, Value = "1" }, People[1]));

    /// <summary>
    /// The selector adds 18 hours to the second record's date, yet Equals on that day passes and
    /// GreaterThanOrEqual on the next day fails, so comparisons use the day; an empty Between bound
    /// counts as missing.
    /// </summary>
    [Theory]
    [InlineData(NeoGridFilterOperator.Equals, "2024-03-05", null, true)]
    [InlineData(NeoGridFilterOperator.GreaterThanOrEqual, "2024-03-06", null, false)]
    [InlineData(NeoGridFilterOperator.Between, "2024-01-01", "", true)]
    [InlineData(NeoGridFilterOperator.Between, "", "2024-03-04", false)]
    public void Date_operators_compare_the_day(NeoGridFilterOperator op, string? from, string? to, bool expected)
        => Assert.Equal(expected, Passes(NeoGridFilterType.Date, p => p.Since.AddHours(18), new() { Operator = op, Value = from, SecondValue = to }, People[1]));

    [Fact]
    public void Boolean_select_and_empty_filters()
    {
        // Boolean values parse without regard to case: False matches the inactive second record
        // and true does not.
        Assert.True(Passes(NeoGridFilterType.Boolean, p => p.Active, new() { Operator = NeoGridFilterOperator.Equals, Value = "False" }, People[1]));
        Assert.False(Passes(NeoGridFilterType.Boolean, p => p.Active, new() { Operator = NeoGridFilterOperator.Equals, Value = "true" }, People[1]));

        // Select Equals matches any of the SelectedValues ignoring case, so admin matches Admin
        // and the results run true, false, true; NotEquals inverts each.
        var several = new NeoGridFilterDescriptor { Operator = NeoGridFilterOperator.Equals, SelectedValues = new[] { "admin", "Guest" } };
        Assert.Equal([true, false, true], People.Select(p => Passes(NeoGridFilterType.Select, x => x.Role, several, p)));
        Assert.Equal([false, true, false], People.Select(p => Passes(NeoGridFilterType.Select, x => x.Role, several with { Operator = NeoGridFilterOperator.NotEquals }, p)));

        // Null and blank are empty; IsEmpty needs no value to count as a filter.
        var isEmpty = new NeoGridFilterDescriptor { Operator = NeoGridFilterOperator.IsEmpty };
        Assert.True(isEmpty.HasValue);
        // The second record's Email is null and the third's is a single space, so both pass
        // IsEmpty and IsNotEmpty passes only the first.
        Assert.Equal([false, true, true], People.Select(p => Passes(NeoGridFilterType.Text, x => x.Email, isEmpty, p)));
        Assert.Equal([true, false, false], People.Select(p => Passes(NeoGridFilterType.Text, x => x.Email, isEmpty with { Operator = NeoGridFilterOperator.IsNotEmpty }, p)));
        // With Equals, a SecondValue alone does not count as a value.
        Assert.False(new NeoGridFilterDescriptor { Operator = NeoGridFilterOperator.Equals, SecondValue = "5" }.HasValue);
    }

    [Fact]
    public void Quick_search_looks_in_searchable_definitions_or_every_property()
    {
        var name = new NeoGridFilterDefinition<Person> { Key = "Name", Selector = p => p.Name };
        var role = new NeoGridFilterDefinition<Person> { Key = "Role", Selector = p => p.Role, IncludeInSearch = false };
        // Search text is trimmed and matched as a substring ignoring case, so car finds only the
        // third record by name.
        var search = NeoGridFilterEngine.BuildPredicate([name, role], [], "  car ")!;
        Assert.Equal(["Carla"], People.Where(search).Select(p => p.Name));
        // Role is left out of search, so guest, found only in a role, matches no record.
        Assert.DoesNotContain(People, p => NeoGridFilterEngine.BuildPredicate([name, role], [], "guest")!(p));

        // Without definitions every scalar property is searched.
        var all = NeoGridFilterEngine.BuildPredicate(Array.Empty<NeoGridFilterDefinition<Person>>(), [], "guest")!;
        // With no definitions Role is searched too, so guest now finds the third record.
        Assert.Equal(["Carla"], People.Where(all).Select(p => p.Name));
        // Whitespace-only search with no descriptors builds no predicate at all.
        Assert.Null(NeoGridFilterEngine.BuildPredicate([name], [], " "));
    }

    /// <summary>
    /// Pages 1 and last always show, plus two neighbours either side of the current page, with …
    /// for skipped runs: at 10 of 20 that is 1 … 8–12 … 20, while 9 pages at 5 show every page
    /// since no run is skipped.
    /// </summary>
    [Theory]
    [InlineData(7, 1, "1 2 3 4 5 6 7")]
    [InlineData(20, 10, "1 … 8 9 10 11 12 … 20")]
    [InlineData(20, 3, "1 2 3 4 5 … 20")]
    [InlineData(9, 5, "1 2 3 4 5 6 7 8 9")]
    [InlineData(20, 18, "1 … 16 17 18 19 20")]
    public void Pager_footer_numbers_pages_with_gaps(int pages, int current, string expected)
    {
        // TotalItems of pages times 10 gives exactly that many pages, as the all-pages cases show,
        // so ten items fill a page by default.
        var footer = Render<NeoDataPagerFooter>(p => p
            .Add(x => x.TotalItems, pages * 10)
            .Add(x => x.PageIndex, current));
        // Each direct child of the pages container is a page button or a gap, read as trimmed
        // text.
        var shown = footer.FindAll(".neo-data-pager-footer-pages > *").Select(e => e.TextContent.Trim());
        Assert.Equal(expected, string.Join(" ", shown));
    }

    [Fact]
    public void Pager_footer_page_button_raises_page_index_changed()
    {
        var page = 0;
        var footer = Render<NeoDataPagerFooter>(p => p
            .Add(x => x.TotalItems, 95)
            .Add(x => x.PageIndexChanged, (int value) => page = value));
        Assert.Contains("95 resultados encontrados", footer.Markup);
        // The button labelled page 3 raises 3, so the label and the raised index use the same
        // numbering.
        footer.Find("[aria-label='Ir a la página 3']").Click();
        Assert.Equal(3, page);
    }

    [Fact]
    public void Paginator_follows_the_grid_total_and_moves_pages()
    {
        // One PaginationState is shared: the paginator reads the total from it and the grid writes
        // the total when it loads.
        var state = new PaginationState { ItemsPerPage = 2 };
        var moved = -1;
        var pager = Render<NeoPaginator>(p => p
            .Add(x => x.State, state)
            .Add(x => x.CurrentPageIndexChanged, (int index) => moved = index));
        // Before any grid has set a total the page count shows as a dash.
        Assert.Contains("Página 1 de —", pager.Find(".neo-paginator-page-label").TextContent);

        // The grid sets the total when it loads, after the paginator rendered.
        var grid = Render<NeoGrid<Person>>(p => p
            .Add(x => x.Items, People.AsQueryable())
            .Add(x => x.Pagination, state)
            .Add(x => x.ChildContent, Column(x => x.Name, "Nombre")));
        // The assertion is retried because the total arrives after the paginator rendered; 3 items
        // at 2 per page give 2 pages, and the summary covers items 1–2 of 3.
        pager.WaitForAssertion(() => Assert.Contains("Página 1 de 2", pager.Find(".neo-paginator-page-label").TextContent));
        Assert.Contains("Mostrando 1–2 de 3 registros", pager.Find(".neo-paginator-summary").TextContent);

        // Next raises index 1, and the grid sharing the state then shows only the third record on
        // the second page.
        pager.Find("[aria-label='Página siguiente']").Click();
        Assert.Equal(1, moved);
        grid.WaitForAssertion(() => Assert.Equal(["Carla"], Names(grid)));
    }

    [Fact]
    public void Filter_bar_shows_the_count_and_raises_clear()
    {
        var cleared = false;
        var bar = Render<NeoFilterBar>(p => p
            .Add(x => x.ActiveFilterCount, 2)
            .Add(x => x.ShowClear, true)
            .Add(x => x.OnClear, () => cleared = true));
        // The count element's aria-label spells out the active filter count, and the clear button
        // raises OnClear.
        Assert.Equal("2 filtros activos", bar.Find(".neo-filter-bar-count").GetAttribute("aria-label"));
        bar.Find("fluent-button").Click();
        Assert.True(cleared);
    }

    [Fact]
    public void Heat_map_colours_tiles_by_value_and_reports_the_clicked_region()
    {
        NeoHeatMapRegion? clicked = null;
        var map = Render<NeoHeatMap>(p => p
            .Add(x => x.Metric, "Casos")
            .Add(x => x.Data, [new() { Name = "Lima", Code = "LIM", Value = 10 }, new() { Name = "Cusco", Code = "CUS", Value = 0 }])
            .Add(x => x.OnRegionClick, (NeoHeatMapRegion r) => clicked = r));
        var tiles = map.FindAll(".neo-heatmap-tile");
        // The tile valued 10 gets the first colour and the zero-valued tile the second, each set
        // as a CSS custom property.
        Assert.Equal("--neo-heatmap-tile-color:#D13438", tiles[0].GetAttribute("style"));
        Assert.Equal("--neo-heatmap-tile-color:#107C10", tiles[1].GetAttribute("style"));
        tiles[1].Click();
        Assert.Equal("CUS", clicked?.Code);
    }

    [Fact]
    public void Radar_reports_the_clicked_axis()
    {
        string? clicked = null;
        var radar = Render<NeoRadarChart>(p => p
            .Add(x => x.SubType, NeoRadarSubType.Circular)
            .Add(x => x.Axes, [new() { Label = "A" }, new() { Label = "B" }, new() { Label = "C", Inverted = true }])
            .Add(x => x.Series, [new() { Name = "S", Values = [50, 100, 0] }])
            .Add(x => x.OnAxisClick, (string label) => clicked = label));
        // With the Circular subtype and three axes the chart holds three circle elements; clicking
        // the second axis label reports its label.
        Assert.Equal(3, radar.FindAll("circle").Count);
        radar.FindAll(".neo-radar-axis-label")[1].Click();
        Assert.Equal("B", clicked);
    }

    [Fact]
    public void Cohort_table_reports_the_clicked_cell()
    {
        NeoCohortCell? clicked = null;
        var table = Render<NeoCohortTable>(p => p
            .Add(x => x.Columns, ["M1", "M2"])
            .Add(x => x.Rows, [new() { Label = "Ene", Values = [3, 12], TotalCredits = 10 }])
            .Add(x => x.OnCellClick, (NeoCohortCell c) => clicked = c));
        var cell = table.FindAll(".neo-cohort-table-cell")[1];
        // The second cell, value 12 against TotalCredits 10, takes the error colour token;
        // clicking it reports row label, column label and value.
        Assert.Contains("--neo-cohort-cell-color:var(--neo-error)", cell.GetAttribute("style"));
        cell.Click();
        Assert.Equal(("Ene", "M2", 12d), (clicked?.CohortLabel, clicked?.ColumnLabel, clicked?.Value));
    }

    [Fact]
    public void Scatter_reports_the_clicked_point()
    {
        NeoScatterPoint? clicked = null;
        var plot = Render<NeoScatterPlot>(p => p
            .Add(x => x.XAxisLabel, "x").Add(x => x.YAxisLabel, "y")
            .Add(x => x.Points, [new() { X = 1, Y = 1, Label = "p1" }, new() { X = 2, Y = 3, Label = "p2" }])
            .Add(x => x.OnPointClick, (NeoScatterPoint pt) => clicked = pt));
        // Clicking the second circle reports the second point.
        plot.FindAll("circle")[1].Click();
        Assert.Equal("p2", clicked?.Label);
    }

    /// <summary>Y of the trendline path at the given X, by linear interpolation between vertices.</summary>
    private static double PathYAt(string d, double x)
    {
        // Path data splits on spaces into vertices written as Mx,y or Lx,y; the command letter is
        // trimmed and both numbers parse with the invariant culture.
        var vertices = d.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(v => v.TrimStart('M', 'L').Split(','))
            .Select(v => (X: double.Parse(v[0], CultureInfo.InvariantCulture), Y: double.Parse(v[1], CultureInfo.InvariantCulture)))
            .ToList();
        // First vertex at or past x, or -1 when none; the clamps below give vertices 0 and 1 for
        // both -1 and 0, so x outside the path extrapolates the end segment, while x = 2.5 over X
        // 0, 1, 2, 3 gives i = 3 and interpolates between vertices 2 and 3.
        var i = vertices.FindIndex(v => v.X >= x);
        var (a, b) = (vertices[Math.Max(i - 1, 0)], vertices[Math.Max(i, 1)]);
        return a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
    }

    [Theory]
    [InlineData(NeoScatterTrendlineType.Linear, "2*x+1")]
    [InlineData(NeoScatterTrendlineType.Polynomial, "x*x-3*x")]
    [InlineData(NeoScatterTrendlineType.Exponential, "exp")]
    public void Scatter_trendline_fits_points_on_the_curve(NeoScatterTrendlineType type, string curve)
    {
        // Maps each curve label to its function; the fallback exp case is e to the power x/2.
        Func<double, double> f = curve switch { "2*x+1" => x => 2 * x + 1, "x*x-3*x" => x => x * x - 3 * x, _ => x => Math.Exp(x / 2) };
        // Six points at x 0 to 5 lie exactly on the curve, so a fit of the matching type should
        // pass through every drawn point.
        var points = Enumerable.Range(0, 6).Select(i => new NeoScatterPoint { X = i, Y = f(i) }).ToList();
        var plot = Render<NeoScatterPlot>(p => p
            .Add(x => x.XAxisLabel, "x").Add(x => x.YAxisLabel, "y")
            .Add(x => x.TrendlineType, type)
            .Add(x => x.Points, points));
        var d = plot.Find(".neo-scatter-trendline").GetAttribute("d")!;
        foreach (var circle in plot.FindAll("circle"))
        {
            var cx = double.Parse(circle.GetAttribute("cx")!, CultureInfo.InvariantCulture);
            var cy = double.Parse(circle.GetAttribute("cy")!, CultureInfo.InvariantCulture);
            // Compared in SVG coordinates, within 1.5 either side of each circle's centre.
            Assert.InRange(PathYAt(d, cx), cy - 1.5, cy + 1.5);
        }

        // One point is too few for any fit.
        plot.Render(p => p.Add(x => x.Points, [points[0]]));
        // The trendline element stays in the markup with an empty path.
        Assert.Equal(string.Empty, plot.Find(".neo-scatter-trendline").GetAttribute("d"));
    }

    [Fact]
    public void Funnel_gauge_and_metric_chart_draw_their_data()
    {
        var funnel = Render<NeoFunnel>(p => p.Add(x => x.Stages, [new() { Label = "Visitas", Value = 1000 }, new() { Label = "Compras", Value = 250 }]));
        // Each stage draws one polygon, and 250 of 1000 gives a conversion of 25%.
        Assert.Equal(2, funnel.FindAll("polygon").Count);
        Assert.Equal("↓ 25%", funnel.Find(".neo-funnel-conversion").TextContent);

        var gauge = Render<NeoGauge>(p => p.Add(x => x.Value, 75).Add(x => x.MinValue, 0).Add(x => x.MaxValue, 100).Add(x => x.Format, "N0"));
        // A gauge from 0 to 100 at 75 draws three path elements and shows the value with the N0
        // format.
        Assert.Equal(3, gauge.FindAll("path").Count);
        Assert.Contains("75", gauge.Find(".neo-gauge-value-text").TextContent);

        var metric = Render<NeoMetricChart>(p => p.Add(x => x.Title, "Ventas")
            .Add(x => x.Points, [new() { Label = "Ene", Value = 5 }, new() { Label = "Feb", Value = -10 }]));
        // Bar heights are relative to the largest absolute value: 5 against 10 gives 50%, and -10
        // gives 100% with the bar marked negative.
        Assert.Equal(["height:50%", "height:100%"], metric.FindAll(".neo-metric-chart-fill").Select(e => e.GetAttribute("style")));
        Assert.Contains("is-negative", metric.FindAll(".neo-metric-chart-bar")[1].ClassName);
    }

    [Fact]
    public void Natural_language_query_submits_and_shows_processing_or_the_result()
    {
        string? asked = null;
        var nlq = Render<NeoNaturalLanguageQuery>(p => p.Add(x => x.OnSubmit, (string q) => asked = q));
        nlq.Find("input").Input("ventas por mes");
        // Enter in the input submits the typed query.
        nlq.Find("input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal("ventas por mes", asked);

        // While processing, an indicator shows and the input is disabled.
        nlq.Render(p => p.Add(x => x.IsProcessing, true));
        Assert.NotNull(nlq.Find(".neo-nlq-processing"));
        Assert.True(nlq.Find("input").HasAttribute("disabled"));

        nlq.Render(p => p.Add(x => x.IsProcessing, false).Add(x => x.Result, new NeoQueryResult
        {
            Summary = "2 meses",
            Columns = ["Mes", "Total"],
            Rows = [new() { ["Mes"] = "Ene", ["Total"] = 10 }, new() { ["Mes"] = "Feb" }],
        }));
        // The second row lacks a Total key and renders an empty cell, so the cells read Ene, 10,
        // Feb and nothing.
        Assert.Equal(["Ene", "10", "Feb", ""], nlq.FindAll(".neo-nlq-result-table td").Select(td => td.TextContent));

        nlq.Render(p => p.Add(x => x.Result, new NeoQueryResult { Summary = "x", ErrorMessage = "Sin permiso" }));
        // With an ErrorMessage the error shows and no summary is rendered, even though Summary is
        // set.
        Assert.Equal("Sin permiso", nlq.Find(".neo-nlq-result-error").TextContent.Trim());
        Assert.Empty(nlq.FindAll(".neo-nlq-result-summary"));
    }
}
