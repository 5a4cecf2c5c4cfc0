/*
 * Renders the location picker and the world map with their JavaScript modules mocked through
 * bUnit's module interop, then drives them as a user or as the map script would. The picker tests
 * cover search, suggestion choice, map clicks with reverse lookup, confirm, address editing and
 * EditForm validation. Each picker test first waits for the map to finish starting. The world map
 * tests check what is pushed to the map script, what its callbacks report back, and how loading
 * and failure are shown.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Overlays;
using Suggestion = SolleVo.UiKit.Blazor.Components.Overlays.NeoLocationPicker.NeoLocationSuggestion;

namespace SolleVo.UiKit.Blazor.Tests;

public class MapsTests : TestBase
{
    /// <summary>
    /// These paths must match the import paths the components use exactly, because bUnit finds a
    /// module setup by that identifier.
    /// </summary>
    private const string PickerModule = "./_content/SolleVo.UiKit.Blazor/js/neo-location-picker.js";
    private const string WorldModule = "./_content/SolleVo.UiKit.Blazor/js/neo-worldmap.js";

    /// <summary>
    /// Returned by both the mocked search and the mocked reverse lookup, so its Label, District and
    /// Street show up in the asserted values.
    /// </summary>
    private static readonly Suggestion Kennedy = new()
    {
        Label = "Parque Kennedy, Miraflores", Latitude = -12.1219, Longitude = -77.0297, PlaceName = "Parque Kennedy",
        Street = "Avenida José Larco", HouseNumber = "101", District = "Miraflores", City = "Lima", Country = "Perú"
    };

    // Rendered outside a form the picker still needs the expression @bind-Value would give it.
    private NeoLocationValue _field = null!;
    private Expression<Func<NeoLocationValue>> Field => () => _field;

    /// <summary>
    /// Polls until the picker no longer renders its map status element, so later input reaches a
    /// picker whose init call has resolved.
    /// </summary>
    private static void WaitForMap(IRenderedComponent<NeoLocationPicker> cut) =>
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".neo-location-map-status")));

    /// <summary>
    /// Every init call resolves to the id "map-1" whatever its arguments; each test adds its own
    /// search or reverse handlers to the returned module.
    /// </summary>
    private BunitJSModuleInterop SetupPicker()
    {
        var module = JSInterop.SetupModule(PickerModule);
        module.Setup<string>("NeoLocationPicker.init", _ => true).SetResult("map-1");
        return module;
    }

    [Fact]
    public void Picker_lists_the_geocoders_places_from_three_characters_and_picking_one_sets_the_value()
    {
        var module = SetupPicker();
        // Matches only when the fourth argument (index 3), the query text, is "kenn"; any other
        // query has no result set up.
        module.Setup<Suggestion[]>("NeoLocationPicker.search", i => (string?)i.Arguments[3] == "kenn").SetResult([Kennedy]);
        NeoLocationValue? bound = null, changed = null;
        var cut = Render<NeoLocationPicker>(p => p
            .Add(x => x.ValueExpression, Field)
            .Add(x => x.ValueChanged, v => bound = v)
            .Add(x => x.LocationChanged, v => changed = v));
        WaitForMap(cut);

        // Two characters, then a sleep long enough for a delayed search to fire; the missing
        // invocation shows that queries shorter than three characters are never sent.
        cut.Find(".neo-location-search-input").Input("ke");
        Thread.Sleep(450);
        Assert.DoesNotContain(module.Invocations, i => i.Identifier == "NeoLocationPicker.search");

        cut.Find(".neo-location-search-input").Input("kenn");
        // The three-second timeout leaves room for the delay before the result list renders its
        // single item.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".neo-location-suggestions li")), TimeSpan.FromSeconds(3));
        cut.Find(".neo-location-suggestions li").Click();

        // Selection reaches ValueChanged asynchronously, so the test waits for the bound latitude
        // instead of reading it at once.
        cut.WaitForAssertion(() => Assert.Equal(-12.1219, bound?.Latitude));
        Assert.Equal("Parque Kennedy, Miraflores", bound!.Address);
        Assert.Equal("Miraflores", bound.District);
        // ValueChanged and LocationChanged receive the same instance, not two copies.
        Assert.Same(bound, changed);
        // Coordinates are shown with six decimals: -12.1219 becomes "-12.121900".
        Assert.Contains("Lat. -12.121900", cut.Find(".neo-location-coordinates").TextContent);
        // The picked place is pushed back to the map; argument index 1 of setLocation carries the
        // latitude.
        Assert.Contains(module.Invocations, i => i.Identifier == "NeoLocationPicker.setLocation" && (double)i.Arguments[1]! == -12.1219);
    }

    [Fact]
    public void Picker_loads_the_Leaflet_the_library_ships_by_default()
    {
        var module = SetupPicker();
        WaitForMap(Render<NeoLocationPicker>(p => p.Add(x => x.ValueExpression, Field)));

        // The options object is init's second argument, and serialising it lets the URLs be
        // checked as JSON text whatever its runtime type.
        var options = System.Text.Json.JsonSerializer.Serialize(module.Invocations.Single(i => i.Identifier == "NeoLocationPicker.init").Arguments[1]);
        Assert.Contains("\"leafletCssUrl\":\"_content/SolleVo.UiKit.Blazor/lib/leaflet/leaflet.css\"", options);
        Assert.Contains("\"leafletScriptUrl\":\"_content/SolleVo.UiKit.Blazor/lib/leaflet/leaflet.js\"", options);
    }

    [Fact]
    public async Task Map_click_takes_the_reverse_lookups_address_with_the_clicked_point_and_confirm_sends_it()
    {
        var module = SetupPicker();
        module.Setup<Suggestion?>("NeoLocationPicker.reverse", _ => true).SetResult(Kennedy);
        NeoLocationValue? confirmed = null;
        var cut = Render<NeoLocationPicker>(p => p
            .Add(x => x.ValueExpression, Field)
            .Add(x => x.ShowConfirmButton, true)
            .Add(x => x.OnConfirm, v => confirmed = v));
        WaitForMap(cut);

        // Calls the map click callback directly, as the script would, with a point near the
        // suggestion but not equal to it.
        await cut.InvokeAsync(() => cut.Instance.OnMapLocationSelected(-12.12, -77.03));
        cut.Find(".neo-location-confirm").Click();

        // The coordinates come from the clicked point (-12.12, not the suggestion's -12.1219),
        // while the address comes from the reverse lookup.
        Assert.Equal(-12.12, confirmed!.Latitude);
        Assert.Equal(-77.03, confirmed.Longitude);
        Assert.Equal("Parque Kennedy, Miraflores", confirmed.Address);
        // The first address input holds the street taken from the lookup.
        Assert.Equal("Avenida José Larco", cut.FindAll(".neo-location-address input")[0].GetAttribute("value"));
    }

    [Fact]
    public void Editing_the_address_fields_composes_the_address_from_its_parts_and_drops_the_place()
    {
        // Starts with a PlaceId so the test can show that manual edits detach the value from the
        // geocoded place.
        NeoLocationValue? value = new() { Latitude = -12, Longitude = -77, PlaceId = "N1", PlaceName = "Plaza" };
        var cut = Render<NeoLocationPicker>(p => p
            .Add(x => x.ValueExpression, Field)
            .Add(x => x.Value, value)
            .Add(x => x.ValueChanged, v => value = v));

        var fields = cut.FindAll(".neo-location-address input");
        // Each input re-renders the picker, so the next lines find the inputs again instead of
        // reusing this list.
        fields[0].Input("Jirón de la Unión");
        cut.FindAll(".neo-location-address input")[1].Input("300");
        cut.FindAll(".neo-location-address input")[3].Input("Lima");
        cut.FindAll(".neo-location-address input")[6].Input("Perú");

        // Filled parts are joined with empty ones skipped: street and number with a space, then
        // city and country after commas.
        Assert.Equal("Jirón de la Unión 300, Lima, Perú", value!.Address);
        Assert.Null(value.PlaceId);
        // Editing text leaves the coordinates untouched.
        Assert.Equal(-12, value.Latitude);
        Assert.Equal("Jirón de la Unión 300, Lima, Perú", cut.Find(".neo-location-search-input").GetAttribute("value"));
    }

    /// <summary>
    /// Minimal EditForm model whose one property the picker binds to.
    /// </summary>
    private sealed class Order
    {
        public NeoLocationValue? Location { get; set; }
    }

    [Fact]
    public async Task Required_picker_in_an_EditForm_reports_missing_coordinates_until_a_point_is_chosen()
    {
        // A street with no coordinates, which a required picker must reject.
        var order = new Order { Location = new NeoLocationValue { Street = "Solo texto" } };
        var submitted = false;
        var form = Render<EditForm>(p => p
            .Add(x => x.Model, order)
            .Add(x => x.OnValidSubmit, () => submitted = true)
            .Add(x => x.ChildContent, (RenderFragment<EditContext>)(_ => b =>
            {
                b.OpenComponent<NeoLocationPicker>(0);
                b.AddAttribute(1, "Label", "Entrega");
                b.AddAttribute(2, "Required", true);
                b.AddAttribute(3, "Value", order.Location);
                b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<NeoLocationValue>(this, v => order.Location = v));
                // The expression tells the picker which EditContext field its validation message
                // belongs to.
                b.AddAttribute(5, "ValueExpression", (Expression<Func<NeoLocationValue>>)(() => order.Location!));
                b.CloseComponent();
            })));

        var picker = form.FindComponent<NeoLocationPicker>();
        WaitForMap(picker);
        form.Find("form").Submit();
        Assert.False(submitted);
        // The message is built from the Label, "Entrega".
        Assert.Contains("Entrega requiere coordenadas válidas", form.Find(".neo-location-validation").TextContent);

        // Choosing a point clears the message at once, and the next submit passes validation.
        await picker.InvokeAsync(() => picker.Instance.OnMapLocationSelected(-12.05, -77.04));
        Assert.Empty(form.FindAll(".neo-location-validation"));
        form.Find("form").Submit();
        Assert.True(submitted);
    }

    [Fact]
    public void World_map_sends_region_values_and_colour_scale_and_clears_them_and_the_selection()
    {
        var module = JSInterop.SetupModule(WorldModule);
        var scale = new NeoMapColorScale
        {
            MinValue = 0, MaxValue = 100,
            Stops = [new() { Value = 0, Color = "#fff" }, new() { Value = 100, Color = "var(--neo-primary)" }]
        };
        var values = new Dictionary<string, double> { ["PE"] = 95, ["CL"] = 40 };
        var cut = Render<NeoWorldMap>(p => p
            .Add(x => x.RegionValues, values)
            .Add(x => x.SelectedCountryCode, "PE")
            .Add(x => x.ColorScale, scale)
            .Add(x => x.UseColorScale, true));
        // Invocations are inspected only after the map reports it has loaded, so the whole
        // start-up sequence has run.
        cut.WaitForAssertion(() => Assert.Contains("is-loaded", cut.Find(".neo-worldmap").ClassName));

        Assert.Same(values, module.Invocations.Single(i => i.Identifier == "NeoWorldMap.setRegionValues").Arguments[0]);
        Assert.Same(scale, module.Invocations.Last(i => i.Identifier == "NeoWorldMap.setColorScale").Arguments[0]);
        Assert.Equal(true, module.Invocations.Last(i => i.Identifier == "NeoWorldMap.setUseColorScale").Arguments[0]);
        // The final call of the start-up sequence carries "World" as its first argument.
        Assert.Equal("World", module.Invocations.Last().Arguments[0]);

        // An empty dictionary and a null code must still be sent, so the map can clear its values
        // and its selection.
        cut.Render(p => p.Add(x => x.RegionValues, new Dictionary<string, double>()).Add(x => x.SelectedCountryCode, null));
        Assert.Empty((Dictionary<string, double>)module.Invocations.Last(i => i.Identifier == "NeoWorldMap.setRegionValues").Arguments[0]!);
        Assert.Null(module.Invocations.Last(i => i.Identifier == "NeoWorldMap.setSelectedCountry").Arguments[0]);
    }

    [Fact]
    public async Task World_map_clicks_hover_and_zoom_come_back_to_the_caller()
    {
        var module = JSInterop.SetupModule(WorldModule);
        string? selected = null, clicked = null, hovered = null, marker = null;
        double zoom = 0;
        var cut = Render<NeoWorldMap>(p => p
            .Add(x => x.SelectedCountryCodeChanged, c => selected = c)
            .Add(x => x.RegionClicked, c => clicked = c)
            .Add(x => x.RegionHovered, c => hovered = c)
            .Add(x => x.MarkerClicked, m => marker = m)
            .Add(x => x.ZoomChanged, z => zoom = z));

        // A region click reports the code both as the new selected country and as a click.
        await cut.InvokeAsync(() => cut.Instance.OnRegionClicked("PE-CUS", "Cusco"));
        await cut.InvokeAsync(() => cut.Instance.OnRegionHovered("PE-LIM", "Lima"));
        await cut.InvokeAsync(() => cut.Instance.OnMarkerClicked("lima"));
        await cut.InvokeAsync(() => cut.Instance.OnZoomChanged(2.25));

        // Checks all five callbacks in one tuple comparison.
        Assert.Equal(("PE-CUS", "PE-CUS", "PE-LIM", "lima", 2.25), (selected, clicked, hovered, marker, zoom));
        // The names passed with the codes are kept on the instance as the selected and hovered
        // regions.
        Assert.Equal("Cusco", cut.Instance.SelectedRegion!.Name);
        Assert.Equal("Lima", cut.Instance.HoveredRegion!.Name);

        // The reported zoom passed back by the parent is not sent again; a new one is.
        cut.Render(p => p.Add(x => x.Zoom, 2.25));
        // The indexer yields an empty list when no call with that identifier was made.
        Assert.Empty(module.Invocations["NeoWorldMap.setZoom"]);
        cut.Render(p => p.Add(x => x.Zoom, 4d));
        Assert.Equal(4d, module.Invocations["NeoWorldMap.setZoom"].Single().Arguments[0]);
    }

    [Fact]
    public async Task World_map_shows_loading_and_failure_including_a_failed_init()
    {
        JSInterop.SetupModule(WorldModule);
        var cut = Render<NeoWorldMap>();
        await cut.InvokeAsync(() => cut.Instance.OnLoadStateChanged("Loading"));
        // Load states arrive from the script as strings; "Loading" shows the loading text.
        Assert.Contains("Cargando mapa", cut.Find(".neo-worldmap-state-loading").TextContent);

        await cut.InvokeAsync(() => cut.Instance.OnLoadError("no hay datos de regiones para CL"));
        // The error text is the script's message after the fixed prefix.
        Assert.Equal("No se pudo cargar el mapa: no hay datos de regiones para CL", cut.Find(".neo-worldmap-state-error").TextContent);

        var failing = JSInterop.SetupModule(WorldModule);
        // This init call throws, so the component has to catch the exception itself, switch to the
        // Error state and show the exception's message.
        failing.SetupVoid("NeoWorldMap.init", _ => true).SetException(new JSException("módulo ausente"));
        var broken = Render<NeoWorldMap>();
        broken.WaitForAssertion(() => Assert.Equal(NeoMapLoadState.Error, broken.Instance.LoadState));
        Assert.Contains("módulo ausente", broken.Find(".neo-worldmap-state-error").TextContent);
    }
}
