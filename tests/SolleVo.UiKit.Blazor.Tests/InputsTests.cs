/*
 * Renders each input component under bUnit and drives it with simulated DOM events: input, change,
 * click, key and the Fluent components' custom events. It then checks both the markup and the
 * values the component passes to its callbacks. Callbacks write into local lists or variables, so
 * assertions see the order and number of reported values. The last two tests render FormHost,
 * whose edit context supplies the validation messages and whose Submitted flag and Model show
 * whether a submit reached the model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Globalization;
using SolleVo.UiKit.Blazor.Components.Inputs;
using SolleVo.UiKit.Blazor.Tests.Hosts;

namespace SolleVo.UiKit.Blazor.Tests;

public class InputsTests : TestBase
{
    [Fact]
    public void Text_field_reports_typing_commits_changes_and_clears()
    {
        var values = new List<string?>();
        var changes = new List<string?>();
        // Value starts at "Ana". ValueChanged fires on input events, while OnChange fires on a
        // change whose text differs from the last committed value. Clearing reports an empty
        // string to both callbacks.
        var cut = Render<NeoTextField>(p => p.Add(x => x.Value, "Ana").Add(x => x.Clearable, true)
            .Add(x => x.ValueChanged, v => values.Add(v)).Add(x => x.OnChange, v => changes.Add(v)));
        var field = cut.Find("fluent-text-field");
        field.Input("Ana María");
        field.Change("Ana");  // back to the committed value: no change event
        // The field is queried again so the event goes to the markup of the latest render. "Ana
        // Lucía" differs from the committed "Ana", so it counts as a change.
        cut.Find("fluent-text-field").Change("Ana Lucía");
        cut.Find(".neo-textfield-clear").Click();
        // Trace: input "Ana María" goes to values only, change "Ana" goes nowhere, change "Ana
        // Lucía" goes to changes only, and clear adds "" to both lists. A change event does not
        // add to values here.
        Assert.Equal(["Ana María", ""], values);
        Assert.Equal(["Ana Lucía", ""], changes);
    }

    [Fact]
    public void Password_mode_renders_a_password_input_and_a_lock_disables_the_field()
    {
        // The lock reaches the field as a cascading bool named NeoLocked, not as a parameter, so
        // the field is rendered as child content of a CascadingValue.
        var cut = Render<CascadingValue<bool>>(p => p.Add(x => x.Name, "NeoLocked").Add(x => x.Value, true)
            .AddChildContent<NeoTextField>(f => f.Add(x => x.PasswordMode, true).Add(x => x.Value, "secreto")));
        var field = cut.Find("fluent-text-field");
        // PasswordMode shows up in the type attribute, and the cascaded lock shows up as the
        // disabled attribute.
        Assert.Equal("password", field.GetAttribute("type"));
        Assert.True(field.HasAttribute("disabled"));
    }

    [Fact]
    public void Text_area_reports_typing_and_resize_mode()
    {
        string? value = null;
        // ResizeMode is passed in mixed case as "Horizontal", and the rendered resize attribute is
        // checked in lower case.
        var cut = Render<NeoTextArea>(p => p.Add(x => x.ResizeMode, "Horizontal").Add(x => x.ValueChanged, v => value = v));
        cut.Find("fluent-text-area").Input("Observación");
        Assert.Equal("Observación", value);
        Assert.Equal("horizontal", cut.Find("fluent-text-area").GetAttribute("resize"));
    }

    [Fact]
    public async Task Number_fields_parse_input_and_show_a_parsing_error()
    {
        // Set inside an async test, so the culture does not leak to other tests. The browser's
        // number input speaks invariant text whatever the culture.
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        int? value = null;
        // NeoNumberField<int> parses each input event. "42" yields 42 with no error element, while
        // "4x" fails to parse and shows ParsingErrorMessage in the error element.
        var cut = Render<NeoNumberField<int>>(p => p.Add(x => x.Label, "Cantidad").Add(x => x.ParsingErrorMessage, "Número inválido")
            .Add(x => x.ValueChanged, v => value = v));
        cut.Find("input").Input("42");
        Assert.Equal(42, value);
        Assert.Empty(cut.FindAll(".neo-number-field-error"));
        cut.Find("input").Input("4x");
        Assert.Equal("Número inválido", cut.Find(".neo-number-field-error").TextContent);

        decimal amount = 0;
        // The currency field shows "S/" as its icon and writes the value with a dot, "12.5", even
        // under es-ES, whose own decimal separator is a comma.
        var currency = Render<NeoCurrencyField>(p => p.Add(x => x.Value, 12.5m).Add(x => x.ValueChanged, v => amount = v));
        Assert.Equal("S/", currency.Find(".neo-number-field-icon").TextContent.Trim());
        Assert.Equal("12.5", currency.Find("input").GetAttribute("value"));
        // Awaiting InputAsync lets the ValueChanged handler finish before amount is read, and
        // "99.90" parses to 99.90m.
        await currency.Find("input").InputAsync(new ChangeEventArgs { Value = "99.90" });
        Assert.Equal(99.90m, amount);
        // The percentage field puts "%" in its last icon element and caps the input at a max of
        // 100.
        var percent = Render<NeoPercentageField>(p => p.Add(x => x.Value, 15m));
        Assert.Equal("%", percent.FindAll(".neo-number-field-icon")[^1].TextContent);
        Assert.Equal("100", percent.Find("input").GetAttribute("max"));
    }

    [Fact]
    public void Date_and_time_pickers_show_and_report_their_values()
    {
        DateTime? end = null;
        // Only StartValue is set. The range renders two captions and one text field per end, and
        // the first field shows the start date in the current culture's short date format.
        var range = Render<NeoDateRangePicker>(p => p.Add(x => x.StartValue, new DateTime(2024, 5, 1))
            .Add(x => x.EndValueChanged, v => end = v));
        Assert.Equal(["Desde", "Hasta"], range.FindAll(".neo-date-range-caption").Select(x => x.TextContent));
        var pickers = range.FindAll("fluent-text-field");
        Assert.Equal(new DateTime(2024, 5, 1).ToShortDateString(), pickers[0].GetAttribute("value"));
        // A short-date string typed into the second field is parsed and reported through
        // EndValueChanged.
        pickers[1].Change(new DateTime(2024, 5, 20).ToShortDateString());
        Assert.Equal(new DateTime(2024, 5, 20), end);

        DateTime? time = null;
        // 13:45 is shown in 24-hour form in current-value. After the change to "09:30", only the
        // time of day of the reported DateTime is checked.
        var timeField = Render<NeoTimeField>(p => p.Add(x => x.Value, new DateTime(2024, 5, 1, 13, 45, 0))
            .Add(x => x.ValueChanged, v => time = v));
        Assert.Equal("13:45", timeField.Find("fluent-text-field").GetAttribute("current-value"));
        timeField.Find("fluent-text-field").Change("09:30");
        Assert.Equal(new TimeSpan(9, 30, 0), time?.TimeOfDay);
    }

    [Fact]
    public async Task Checkbox_toggle_and_radio_group_report_the_new_value()
    {
        bool? check = null, toggle = null;
        string? radio = null;
        var cb = Render<NeoCheckbox>(p => p.Add(x => x.Label, "Acepto").Add(x => x.ValueChanged, v => check = v));
        // The Fluent checkbox and switch raise named custom events carrying
        // CheckboxChangeEventArgs, so the test triggers those events instead of clicking.
        await cb.Find("fluent-checkbox").TriggerEventAsync("oncheckedchange", new CheckboxChangeEventArgs { Checked = true });
        var sw = Render<NeoToggle>(p => p.Add(x => x.Label, "Activo").Add(x => x.ValueChanged, v => toggle = v));
        sw.Find("fluent-switch").TriggerEvent("onswitchcheckedchange", new CheckboxChangeEventArgs { Checked = true });
        // An option with a Description renders it in a separate description element. Here the
        // second option shows "30 días".
        var rg = Render<NeoRadioGroup<string>>(p => p.Add(x => x.ValueChanged, v => radio = v).Add(x => x.Options,
            [new NeoRadioOption<string> { Value = "a", Label = "Contado" }, new NeoRadioOption<string> { Value = "b", Label = "Crédito", Description = "30 días" }]));
        // The radio group reads the chosen Value "b" from a ChangeEventArgs and reports it through
        // ValueChanged.
        rg.Find("fluent-radio-group").TriggerEvent("onradiogroupchange", new ChangeEventArgs { Value = "b" });
        Assert.True(check);
        Assert.True(toggle);
        Assert.Equal("b", radio);
        Assert.Equal("30 días", rg.Find(".neo-radio-option-description").TextContent);
    }

    [Fact]
    public void Select_reports_the_chosen_item_unless_read_only()
    {
        var values = new List<string>();
        // Value "Cusco" marks the second option as selected, and clicking the first option reports
        // "Lima" exactly once.
        var cut = Render<NeoSelect<string>>(p => p.Add(x => x.Items, ["Lima", "Cusco"]).Add(x => x.Value, "Cusco")
            .Add(x => x.ValueChanged, v => values.Add(v)));
        Assert.True(cut.FindAll("fluent-option")[1].HasAttribute("selected"));
        cut.FindAll("fluent-option")[0].Click();
        Assert.Equal(["Lima"], values);

        // Setting ReadOnly on the rendered component makes fluent-select carry the disabled
        // attribute.
        cut.Render(p => p.Add(x => x.ReadOnly, true));
        Assert.True(cut.Find("fluent-select").HasAttribute("disabled"));
    }

    [Fact]
    public void Slider_clamps_the_reported_value_and_shows_it()
    {
        double value = 0;
        // With Max 10, "7.5" is reported as given and shown in the value label, while "25" is
        // clamped to 10.
        var cut = Render<NeoSlider>(p => p.Add(x => x.Max, 10).Add(x => x.ShowValue, true).Add(x => x.ValueChanged, v => value = v));
        cut.Find("input").Input("7.5");
        Assert.Equal(7.5, value);
        Assert.Equal("7.5", cut.Find(".neo-slider-value").TextContent);
        cut.Find("input").Input("25");
        Assert.Equal(10, value);
        // With the value equal to Max, the slider's percent CSS variable reaches 100%.
        Assert.Contains("--neo-slider-percent:100%", cut.Find("input").GetAttribute("style"));
    }

    [Fact]
    public void Tag_picker_filters_adds_by_enter_and_removes_by_backspace()
    {
        List<string> selected = [];
        // AllowCustomValue lets text that matches no option become a tag. SelectedValuesChanged
        // delivers the whole list of selected values each time.
        var cut = Render<NeoTagPicker>(p => p.Add(x => x.AllowCustomValue, true)
            .Add(x => x.Options, [new() { Value = "ti", Label = "Tecnología" }, new() { Value = "fin", Label = "Finanzas" }])
            .Add(x => x.SelectedValuesChanged, v => selected = v));
        var input = cut.Find("input");
        // Focusing the input opens the option list, which shows both options before any text is
        // typed.
        input.Focus();
        Assert.Equal(2, cut.FindAll("[role=option]").Count);
        // Typing "fin" leaves one option, labelled Finanzas. Enter adds that option's Value "fin",
        // while the tag shows its Label.
        cut.Find("input").Input("fin");
        Assert.Equal("Finanzas", cut.Find("[role=option] .neo-tagpicker-option-label").TextContent);
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal(["fin"], selected);
        Assert.Equal("Finanzas", cut.Find(".neo-tagpicker-tag-text").TextContent);

        // "Legal" matches no option, so Enter adds the typed text itself as a value.
        cut.Find("input").Input("Legal");
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal(["fin", "Legal"], selected);
        // Backspace removes the last tag, "Legal". Clicking the dismiss button of the remaining
        // tag then empties the list.
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "Backspace" });
        Assert.Equal(["fin"], selected);
        cut.Find(".neo-tagpicker-tag-dismiss").Click();
        Assert.Empty(selected);
    }

    [Fact]
    public void Color_picker_picks_a_swatch_and_accepts_only_valid_hex()
    {
        var values = new List<string>();
        // The panel stays closed until the trigger is clicked. The Standard palette renders 10
        // swatches, each titled with its hex value.
        var cut = Render<NeoColorPicker>(p => p.Add(x => x.Value, "#0078D4").Add(x => x.Palette, NeoColorPickerPalette.Standard)
            .Add(x => x.ValueChanged, v => values.Add(v)));
        Assert.Empty(cut.FindAll(".neo-color-picker-panel"));
        cut.Find(".neo-color-picker-trigger").Click();
        Assert.Equal(10, cut.FindAll(".neo-color-picker-palette-swatch").Count);
        // Picking a swatch reports its color and closes the panel, so the trigger is clicked again
        // to reach the hex input.
        cut.Find(".neo-color-picker-palette-swatch[title='#FF0000']").Click();
        Assert.Empty(cut.FindAll(".neo-color-picker-panel"));

        cut.Find(".neo-color-picker-trigger").Click();
        // "verde" is not a hex color, so nothing is reported and the input shows the current
        // "#FF0000" again. "#00aa00" is accepted and reported in upper case.
        cut.Find(".neo-color-picker-hex-input").Change("verde");
        Assert.Equal("#FF0000", cut.Find(".neo-color-picker-hex-input").GetAttribute("value"));
        cut.Find(".neo-color-picker-hex-input").Change("#00aa00");
        Assert.Equal(["#FF0000", "#00AA00"], values);
        Assert.Equal("#00AA00", cut.Find(".neo-color-picker-hex").TextContent);
    }

    [Fact]
    public void Autocomplete_passes_the_search_text_to_the_caller()
    {
        string? searched = null;
        var cut = Render<NeoAutocomplete>(p => p.Add(x => x.Label, "Cliente")
            .Add(x => x.OnSearch, e => { searched = e.Text; e.Items = ["Ana", "Andrés"]; }));
        cut.Find("fluent-text-field").Input("An");
        Assert.Equal("An", searched);
        Assert.Contains("Cliente", cut.Find("label").TextContent);
    }

    [Fact]
    public async Task Form_bound_inputs_show_validation_messages_for_empty_required_fields()
    {
        // Submitting with every field empty must not set Submitted. One message appears per
        // required field, in the fields' render order.
        var cut = Render<FormHost>();
        cut.Find("form").Submit();
        Assert.False(cut.Instance.Submitted);
        string[] expected = ["Nombre requerido", "Notas requeridas", "Cantidad requerida", "Ciudad requerida", "Debe aceptar", "Fecha requerida", "Hora requerida"];
        Assert.Equal(expected, cut.FindAll(".neo-input-validation").Select(x => x.TextContent.Trim()));

        // Each field is filled through the event its component listens to: input for text, text
        // area, number and the native date input, a click on an option, the checkbox's custom
        // event, and change on the time field.
        cut.FindAll("fluent-text-field")[0].Input("Ana");
        cut.Find("fluent-text-area").Input("Entrega en tienda");
        cut.Find("input[type=number]").Input("3");
        // The second option is Cusco, as the model check below confirms.
        cut.FindAll("fluent-option")[1].Click();
        await cut.Find("fluent-checkbox").TriggerEventAsync("oncheckedchange", new CheckboxChangeEventArgs { Checked = true });
        cut.Find("input[type=date]").Input("2024-05-20");
        cut.Find("fluent-text-field[type=time]").Change("09:30");
        // WaitForAssertion retries for up to five seconds until every validation message is gone,
        // giving the awaited checkbox handler and the other updates time to render.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".neo-input-validation").Select(x => x.TextContent.Trim())), TimeSpan.FromSeconds(5));
        // The native date input keeps the yyyy-MM-dd text it was given.
        Assert.Equal("2024-05-20", cut.Find("input[type=date]").GetAttribute("value"));

        // With every field valid, the second submit reaches the model. The tuple compares four
        // model fields in one assertion.
        cut.Find("form").Submit();
        Assert.True(cut.Instance.Submitted);
        var model = cut.Instance.Model;
        Assert.Equal(("Ana", 3, "Cusco", true), (model.Nombre, model.Cantidad, model.Ciudad, model.Acepta));
        Assert.Equal(new DateTime(2024, 5, 20), model.Fecha);
    }

    [Fact]
    public void Input_number_reports_a_parsing_error_through_the_edit_context()
    {
        var cut = Render<FormHost>();
        // "tres" is not a number, so the parsing error goes through the form's edit context, and
        // its message names the Cantidad field.
        cut.Find("input[type=number]").Input("tres");
        Assert.Contains("Cantidad", cut.Find(".neo-input-validation").TextContent);
    }
}
