/*
 * Lets a user pick a geographic point on an interactive map driven by a JavaScript module, and
 * binds it as a NeoLocationValue with coordinates and address parts. The first render imports the
 * module and creates the map. Later renders compare a MapConfig snapshot and the last synced value
 * to decide whether to rebuild the map or only move its marker. Map clicks, drags,
 * current-position results and chosen search suggestions all go through ApplySelectionAsync, which
 * may reverse geocode, composes the address and raises LocationChanged. _addressRevision lets
 * manual address edits win over a reverse lookup that finishes later. Required validation runs
 * through the component's own message store on the cascaded EditContext.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Inputs;
using System.Linq;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public partial class NeoLocationPicker : NeoInputBase<NeoLocationValue>, IAsyncDisposable
{
    /// <summary>
    /// Used only to import the picker's JavaScript module on first render.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Filled by the markup's element reference and handed to init and reconfigure as the map
    /// container.
    /// </summary>
    private ElementReference _mapElement;
    private IJSObjectReference? _module;
    /// <summary>
    /// Passed to JavaScript so it can call the JSInvokable callbacks below; released in
    /// DisposeAsync.
    /// </summary>
    private DotNetObjectReference<NeoLocationPicker>? _self;
    /// <summary>
    /// Map handle returned by init and reconfigure; every later module call addresses the map
    /// through it, and it stays null until init succeeds.
    /// </summary>
    private string? _mapId;
    /// <summary>
    /// Cancelled by each keystroke, by a map rebuild and by disabling search, so at most one
    /// debounce or search is pending.
    /// </summary>
    private CancellationTokenSource? _searchCancellation;
    /// <summary>
    /// Replaced on each reverse lookup so an older, slower lookup is abandoned.
    /// </summary>
    private CancellationTokenSource? _reverseCancellation;
    /// <summary>
    /// Set only after init succeeds; later renders and ApplySelectionAsync check it before touching
    /// the map.
    /// </summary>
    private bool _mapReady;
    private string _query = string.Empty;
    /// <summary>
    /// Shows loading text until init clears it or a failure message replaces it.
    /// </summary>
    private string? _status = "Cargando mapa…";
    private bool _searchCompleted;
    private bool _searching;
    /// <summary>
    /// Bumped by every manual address edit; ApplySelectionAsync saves it and compares afterwards to
    /// detect edits made during its await.
    /// </summary>
    private long _addressRevision;
    private List<NeoLocationSuggestion> _suggestions = [];
    /// <summary>
    /// -1 means no suggestion is highlighted.
    /// </summary>
    private int _activeSuggestionIndex = -1;
    /// <summary>
    /// Value the map and query text were last synced to; a bound value that differs from it counts
    /// as an external change.
    /// </summary>
    private NeoLocationValue? _lastMapValue;
    /// <summary>
    /// Parameters used for the last init or reconfigure, compared on each render.
    /// </summary>
    private MapConfig? _lastMapConfig;
    private EditContext? _subscribedEditContext;
    private ValidationMessageStore? _requiredMessageStore;
    /// <summary>
    /// Stays false until the form first requests validation, so the required message does not
    /// appear before a submit.
    /// </summary>
    private bool _requiredValidationRequested;

    /// <summary>
    /// Sent to JavaScript as the enum member name.
    /// </summary>
    [Parameter] public NeoLocationProvider Provider { get; set; }
    [Parameter] public string? GoogleMapsApiKey { get; set; }
    [Parameter] public string? GoogleMapsMapId { get; set; }
    [Parameter] public string TileUrlTemplate { get; set; } = "https://tile.openstreetmap.org/{z}/{x}/{y}.png";
    [Parameter] public string TileAttribution { get; set; } = "© <a href='https://www.openstreetmap.org/copyright' target='_blank' rel='noopener'>OpenStreetMap contributors</a>";
    [Parameter] public string LeafletCssUrl { get; set; } = "_content/SolleVo.UiKit.Blazor/lib/leaflet/leaflet.css";
    [Parameter] public string LeafletScriptUrl { get; set; } = "_content/SolleVo.UiKit.Blazor/lib/leaflet/leaflet.js";
    [Parameter] public string SearchEndpoint { get; set; } = "https://photon.komoot.io/api/";
    [Parameter] public string ReverseGeocodeEndpoint { get; set; } = "https://photon.komoot.io/reverse";
    [Parameter] public string Language { get; set; } = "es";
    [Parameter] public double InitialLatitude { get; set; }
    [Parameter] public double InitialLongitude { get; set; }
    /// <summary>
    /// Clamped to 0..19 in CreateMapOptions, as is StreetZoom.
    /// </summary>
    [Parameter] public int InitialZoom { get; set; } = 2;
    [Parameter] public int StreetZoom { get; set; } = 17;
    [Parameter] public bool EnableSearch { get; set; } = true;
    [Parameter] public bool EnableMarkerDrag { get; set; } = true;
    [Parameter] public bool ShowConfirmButton { get; set; }
    [Parameter] public string ConfirmText { get; set; } = "Confirmar ubicación";
    [Parameter] public string SearchPlaceholder { get; set; } = "Buscar una dirección o lugar";
    [Parameter] public EventCallback<NeoLocationValue> OnConfirm { get; set; }
    [Parameter] public EventCallback<NeoLocationValue> LocationChanged { get; set; }

    /// <summary>
    /// Disabled and read-only both turn off map interaction, marker dragging and search.
    /// </summary>
    private bool IsInteractionDisabled => EffectiveDisabled || ReadOnly;

    /// <summary>
    /// Space-separated ids for aria-describedby. With help text and an error it gives "{id}-help"
    /// then the validation id; with neither it is an empty string.
    /// </summary>
    private string SearchDescribedBy => string.Join(" ", new[]
    {
        !string.IsNullOrWhiteSpace(Description ?? HelperText) ? $"{EffectiveId}-help" : null,
        HasError ? ValidationId : null
    }.Where(x => x is not null));
    /// <summary>
    /// Null when nothing is highlighted, for example at index -1 or after the list is cleared.
    /// </summary>
    private string? ActiveSuggestionId => _activeSuggestionIndex >= 0 && _activeSuggestionIndex < _suggestions.Count
        ? $"{EffectiveId}-suggestion-{_activeSuggestionIndex}" : null;

    /// <summary>
    /// The first render creates the map; later renders only keep it in sync with parameters and the
    /// bound value.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            // Nothing to sync until init has succeeded.
            if (!_mapReady || _module is null || _mapId is null) return;
            var currentConfig = GetMapConfig();
            // Record equality compares every field by value, so a change to any map-affecting
            // parameter triggers a rebuild.
            if (_lastMapConfig != currentConfig)
            {
                // Pending results belong to the old provider or map, so they are dropped.
                _searchCancellation?.Cancel();
                _suggestions.Clear();
                _searchCompleted = false;
                // Reconfigure returns the map handle, which replaces the stored one.
                _mapId = await _module.InvokeAsync<string>("NeoLocationPicker.reconfigure", _mapId, _mapElement, CreateMapOptions(), _self);
                _lastMapConfig = currentConfig;
                // The options passed to reconfigure already reflect the current value, so it
                // counts as synced.
                _lastMapValue = CurrentValue;
            }
            else if (!Equals(_lastMapValue, CurrentValue))
            {
                // The bound value was changed from outside the component, so the map follows it.
                _lastMapValue = CurrentValue;
                if (HasValidCoordinates(CurrentValue))
                    await SetMapLocationAsync(CurrentValue.Latitude!.Value, CurrentValue.Longitude!.Value, StreetZoom);
                else
                    await _module.InvokeVoidAsync("NeoLocationPicker.clearLocation", _mapId, InitialLatitude, InitialLongitude, InitialZoom);
            }
            return;
        }

        try
        {
            // Imported once; the module reference lives until DisposeAsync.
            _module = await JS.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/SolleVo.UiKit.Blazor/js/neo-location-picker.js");

            _self = DotNetObjectReference.Create(this);
            // JavaScript gets the container, the options and the .NET reference for callbacks.
            _mapId = await _module.InvokeAsync<string>("NeoLocationPicker.init", _mapElement, CreateMapOptions(), _self);
            _mapReady = true;
            _lastMapConfig = GetMapConfig();
            _lastMapValue = CurrentValue;
            _status = null;

            // A valid bound value is also sent through setLocation after init.
            if (HasValidCoordinates(CurrentValue))
                await SetMapLocationAsync(CurrentValue!.Latitude!.Value, CurrentValue.Longitude!.Value, StreetZoom);

            // The status change happened after rendering, so another render is requested.
            StateHasChanged();
        }
        catch (Exception exception)
        {
            // Any failure in import or init leaves _mapReady false, so later renders skip map
            // syncing.
            _status = $"No se pudo cargar el mapa: {exception.Message}";
            StateHasChanged();
        }
    }

    /// <summary>
    /// Options serialized for JavaScript. A valid value centers the map on it at street zoom with a
    /// marker; otherwise the initial point and zoom are used. Zooms are clamped, for example
    /// StreetZoom 22 is sent as 19.
    /// </summary>
    private object CreateMapOptions() => new
    {
        provider = Provider.ToString(),
        apiKey = GoogleMapsApiKey,
        googleMapId = GoogleMapsMapId,
        tileUrlTemplate = TileUrlTemplate,
        attribution = TileAttribution,
        leafletCssUrl = LeafletCssUrl,
        leafletScriptUrl = LeafletScriptUrl,
        latitude = HasValidCoordinates(CurrentValue) ? CurrentValue!.Latitude : InitialLatitude,
        longitude = HasValidCoordinates(CurrentValue) ? CurrentValue!.Longitude : InitialLongitude,
        zoom = HasValidCoordinates(CurrentValue) ? Math.Clamp(StreetZoom, 0, 19) : Math.Clamp(InitialZoom, 0, 19),
        marker = HasValidCoordinates(CurrentValue),
        draggable = EnableMarkerDrag && !IsInteractionDisabled,
        interactive = !IsInteractionDisabled
    };

    /// <summary>
    /// Omits the bound value on purpose, so value changes take the lighter setLocation path instead
    /// of a rebuild.
    /// </summary>
    private MapConfig GetMapConfig() => new(
        Provider,
        GoogleMapsApiKey,
        GoogleMapsMapId,
        TileUrlTemplate,
        TileAttribution,
        LeafletCssUrl,
        LeafletScriptUrl,
        InitialLatitude,
        InitialLongitude,
        InitialZoom,
        StreetZoom,
        EnableMarkerDrag,
        IsInteractionDisabled);

    protected override void OnParametersSet()
    {
        // Reference comparison detects a new cascaded form. Handlers are moved off the old context
        // so that form no longer reaches this component.
        if (!ReferenceEquals(EditContext, _subscribedEditContext))
        {
            if (_subscribedEditContext is not null)
            {
                _subscribedEditContext.OnValidationRequested -= OnValidationRequested;
                _subscribedEditContext.OnFieldChanged -= OnFieldChanged;
                _subscribedEditContext.OnValidationStateChanged -= OnValidationStateChanged;
            }

            _subscribedEditContext = EditContext;
            // Each form gets its own message store, and the request flag is reset so the new form
            // starts without the message.
            _requiredMessageStore = EditContext is null ? null : new ValidationMessageStore(EditContext);
            _requiredValidationRequested = false;
            if (_subscribedEditContext is not null)
            {
                _subscribedEditContext.OnValidationRequested += OnValidationRequested;
                _subscribedEditContext.OnFieldChanged += OnFieldChanged;
                _subscribedEditContext.OnValidationStateChanged += OnValidationStateChanged;
            }
        }

        // Disabling interaction or search cancels a pending search and hides its results.
        if (IsInteractionDisabled || !EnableSearch)
        {
            _searchCancellation?.Cancel();
            _suggestions.Clear();
            _searching = false;
            _searchCompleted = false;
        }

        // No notify here because a render follows parameter setting anyway.
        UpdateRequiredMessage(notify: false);

        // Only a value changed from outside resets the search box, so text the user is typing is
        // kept during ordinary renders.
        if (!Equals(CurrentValue, _lastMapValue))
            _query = CurrentValue?.Address ?? ComposeAddress(CurrentValue) ?? string.Empty;
    }

    private void OnValidationRequested(object? sender, ValidationRequestedEventArgs args)
    {
        _requiredValidationRequested = true;
        // The message is computed and the form notified so it shows at once.
        UpdateRequiredMessage(notify: true);
    }

    private void OnFieldChanged(object? sender, FieldChangedEventArgs args)
    {
        // Rechecks only this component's field, and only after the first validation request.
        if (args.FieldIdentifier.Equals(FieldIdentifier) && _requiredValidationRequested)
            UpdateRequiredMessage(notify: true);
    }

    private void OnValidationStateChanged(object? sender, ValidationStateChangedEventArgs args)
    {
        // Marshals the render onto the renderer's context, since the form may raise this from
        // elsewhere; the task is not awaited.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Clears and rebuilds this field's message. It is added only after validation was requested,
    /// when Required is set and coordinates are invalid, so an address typed without a map point
    /// still fails.
    /// </summary>
    private void UpdateRequiredMessage(bool notify)
    {
        if (_requiredMessageStore is null || EditContext is null)
            return;

        _requiredMessageStore.Clear(FieldIdentifier);
        if (_requiredValidationRequested && Required && !HasValidCoordinates(CurrentValue))
            _requiredMessageStore.Add(FieldIdentifier, $"{(Label ?? "La ubicación")} requiere coordenadas válidas seleccionadas en el mapa.");
        if (notify)
            EditContext.NotifyValidationStateChanged();
    }

    /// <summary>
    /// Debounced search: each input cancels the previous search, waits, then asks JavaScript for
    /// suggestions.
    /// </summary>
    private async Task OnSearchInput(ChangeEventArgs args)
    {
        _query = args.Value?.ToString() ?? string.Empty;
        // Cancelling before Dispose makes the previous call's await throw
        // OperationCanceledException, which that call swallows.
        _searchCancellation?.Cancel();
        _searchCancellation?.Dispose();
        _searchCancellation = null;
        _suggestions.Clear();
        _activeSuggestionIndex = -1;
        _searchCompleted = false;
        _searching = false;
        _status = null;

        // The trimmed query needs at least 3 characters; " ab " trims to "ab", length 2, so no
        // search runs.
        if (!EnableSearch || _query.Trim().Length < 3)
        {
            _status = null;
            return;
        }

        _searchCancellation = new CancellationTokenSource();
        var token = _searchCancellation.Token;

        try
        {
            // A 350 ms pause; a newer keystroke cancels this token and ends this call quietly.
            await Task.Delay(350, token);
            if (_module is null) return;

            _searching = true;
            StateHasChanged();
            // The token is also passed to the interop call so a superseded search stops waiting.
            var suggestions = await _module.InvokeAsync<NeoLocationSuggestion[]>(
                "NeoLocationPicker.search",
                token,
                _mapId,
                Provider.ToString(),
                SearchEndpoint,
                _query.Trim(),
                Language);

            // The search may be cancelled after JavaScript answered, so late results are dropped.
            if (!token.IsCancellationRequested)
            {
                _suggestions = suggestions.ToList();
                // The first suggestion is highlighted so Enter picks it straight away.
                _activeSuggestionIndex = _suggestions.Count > 0 ? 0 : -1;
                _searchCompleted = true;
                _searching = false;
                _status = null;
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Marked completed so the empty-results state can be shown along with the error.
            _status = $"No se pudo buscar la dirección: {exception.Message}";
            _searching = false;
            _searchCompleted = true;
        }
    }

    private async Task SelectSuggestionAsync(NeoLocationSuggestion suggestion)
    {
        _suggestions.Clear();
        _searchCompleted = false;
        _status = null;
        _query = suggestion.Label;

        // Google suggestions need a second call to fetch place details by PlaceId; a null result
        // leaves the value unchanged.
        if (Provider == NeoLocationProvider.GoogleMaps && _module is not null && _mapId is not null)
        {
            try
            {
                var google = await _module.InvokeAsync<NeoLocationSuggestion?>("NeoLocationPicker.selectGoogleSuggestion", _mapId, suggestion.PlaceId);
                if (google is not null) await ApplySelectionAsync(google.ToLocation(), reverseGeocode: false);
            }
            catch (Exception exception)
            {
                _status = $"No se pudieron obtener los datos del lugar: {exception.Message}";
            }
            return;
        }

        // Other providers return coordinates and address parts with the suggestion, so no reverse
        // lookup is done.
        await ApplySelectionAsync(suggestion.ToLocation(), reverseGeocode: false);
    }

    private async Task OnSearchKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
        {
            _suggestions.Clear();
            _activeSuggestionIndex = -1;
        }

        if (args.Key == "ArrowDown" && _suggestions.Count > 0)
            _activeSuggestionIndex = Math.Min(_activeSuggestionIndex + 1, _suggestions.Count - 1);
        if (args.Key == "ArrowUp" && _suggestions.Count > 0)
            _activeSuggestionIndex = Math.Max(_activeSuggestionIndex - 1, 0);
        if (args.Key == "Enter" && _suggestions.Count > 0)
            await SelectSuggestionAsync(_suggestions[Math.Max(_activeSuggestionIndex, 0)]);
    }

    /// <summary>
    /// The position comes back later through OnCurrentLocation, not as this call's result.
    /// </summary>
    private async Task UseCurrentLocationAsync()
    {
        _status = "Obteniendo ubicación actual…";

        try
        {
            // Does nothing before the map exists, leaving the status message shown.
            if (_module is not null && _mapId is not null) await _module.InvokeVoidAsync("NeoLocationPicker.locateCurrent", _mapId);
        }
        catch (Exception exception)
        {
            _status = $"No se pudo obtener la ubicación: {exception.Message}";
        }
    }

    [JSInvokable]
    public async Task OnMapLocationSelected(double latitude, double longitude)
    {
        await ApplySelectionAsync(new NeoLocationValue
        {
            Latitude = latitude,
            Longitude = longitude
        }, reverseGeocode: true);
    }

    [JSInvokable]
    public async Task OnCurrentLocation(double latitude, double longitude)
    {
        await ApplySelectionAsync(new NeoLocationValue
        {
            Latitude = latitude,
            Longitude = longitude
        }, reverseGeocode: true);
    }

    [JSInvokable]
    public Task OnMapError(string message)
    {
        _status = message;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Common path for all selections: move the map, commit the value, optionally reverse geocode,
    /// then fill the address and raise LocationChanged.
    /// </summary>
    private async Task ApplySelectionAsync(NeoLocationValue value, bool reverseGeocode)
    {
        if (_mapReady && HasValidCoordinates(value))
            await SetMapLocationAsync(value.Latitude!.Value, value.Longitude!.Value, Math.Clamp(StreetZoom, 0, 19));

        // Saved before any await so an address edit made meanwhile can be detected.
        var addressRevision = _addressRevision;
        // The coordinates are committed and rendered before the reverse lookup, so the marker and
        // value update at once.
        CurrentValue = value;
        _lastMapValue = value;
        StateHasChanged();

        if (reverseGeocode && HasValidCoordinates(value))
        {
            var reverseLatitude = value.Latitude!.Value;
            var reverseLongitude = value.Longitude!.Value;
            // A newer selection cancels the older lookup; that call then returns early at the
            // cancellation catch without raising LocationChanged.
            _reverseCancellation?.Cancel();
            _reverseCancellation?.Dispose();
            _reverseCancellation = new CancellationTokenSource();
            _status = "Buscando dirección…";
            StateHasChanged();

            try
            {
                var reverse = await _module!.InvokeAsync<NeoLocationSuggestion?>(
                    "NeoLocationPicker.reverse",
                    _reverseCancellation.Token,
                    _mapId,
                    Provider.ToString(),
                    ReverseGeocodeEndpoint,
                    Language,
                    reverseLatitude,
                    reverseLongitude);
                // The looked-up address is used only if no manual edit happened meanwhile, and the
                // clicked coordinates replace those from the lookup.
                if (reverse is not null && addressRevision == _addressRevision)
                    value = reverse.ToLocation() with { Latitude = reverseLatitude, Longitude = reverseLongitude };
                _status = null;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception exception)
            {
                _status = $"No se pudo completar la dirección automáticamente: {exception.Message}";
            }
        }

        // After a manual edit the edited fields in CurrentValue are kept; otherwise a blank
        // address is built from its parts.
        if (addressRevision == _addressRevision)
        {
            CurrentValue = value with { Address = string.IsNullOrWhiteSpace(value.Address) ? ComposeAddress(value) : value.Address };
            _query = CurrentValue.Address ?? string.Empty;
            _lastMapValue = CurrentValue;
        }
        // Raised even when a manual edit won, with whatever CurrentValue holds.
        await LocationChanged.InvokeAsync(CurrentValue);
        StateHasChanged();
    }

    private async Task SetMapLocationAsync(double latitude, double longitude, int zoom)
    {
        // Does nothing until init has produced a module and map handle.
        if (_module is not null && _mapId is not null)
            await _module.InvokeVoidAsync("NeoLocationPicker.setLocation", _mapId, latitude, longitude, zoom);
    }

    /// <summary>
    /// Updates one address part named by field; an unknown name changes no part but still rebuilds
    /// the address.
    /// </summary>
    private async Task UpdateAddress(string field, string? value)
    {
        // Bumped first so any pending reverse lookup discards its result.
        _addressRevision++;
        var current = CurrentValue ?? new NeoLocationValue();
        CurrentValue = field switch
        {
            nameof(NeoLocationValue.Street) => current with { Street = value },
            nameof(NeoLocationValue.HouseNumber) => current with { HouseNumber = value },
            nameof(NeoLocationValue.District) => current with { District = value },
            nameof(NeoLocationValue.City) => current with { City = value },
            nameof(NeoLocationValue.Region) => current with { Region = value },
            nameof(NeoLocationValue.PostalCode) => current with { PostalCode = value },
            nameof(NeoLocationValue.Country) => current with { Country = value },
            _ => current
        };

        // PlaceId and PlaceName are cleared because the edited parts no longer describe the
        // looked-up place.
        CurrentValue = CurrentValue with
        {
            Address = ComposeAddress(CurrentValue),
            PlaceId = null,
            PlaceName = null
        };
        _query = CurrentValue.Address ?? string.Empty;
        _suggestions.Clear();
        _searchCompleted = false;
        _lastMapValue = CurrentValue;
        await LocationChanged.InvokeAsync(CurrentValue);
    }

    /// <summary>
    /// Joins street and house number with a space, then the non-blank parts with ", ". Street
    /// "Main", HouseNumber "5", City "Lima", Country "Peru" gives "Main 5, Lima, Peru"; no parts
    /// give an empty string.
    /// </summary>
    private static string? ComposeAddress(NeoLocationValue? value)
    {
        var street = string.Join(" ", new[] { value?.Street, value?.HouseNumber }.Where(x => !string.IsNullOrWhiteSpace(x)));
        return string.Join(", ", new[]
        {
            street,
            value?.PlaceName,
            value?.District,
            value?.City,
            value?.Region,
            value?.PostalCode,
            value?.Country
        }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    private Task ConfirmAsync()
    {
        // Confirmation is raised only for a valid point; otherwise it completes without raising.
        return HasValidCoordinates(CurrentValue) ? OnConfirm.InvokeAsync(CurrentValue) : Task.CompletedTask;
    }

    private static bool HasValidCoordinates(NeoLocationValue? value)
    {
        return value is not null && IsValidPoint(value.Latitude, value.Longitude);
    }

    private static bool IsValidPoint(double? latitude, double? longitude)
    {
        // Inclusive ranges; a null fails the pattern and NaN fails the comparisons. (90, -180)
        // passes, (91, 0) does not.
        return latitude is >= -90 and <= 90 && longitude is >= -180 and <= 180;
    }

    protected override bool TryParseValueFromString(string? value, out NeoLocationValue result, out string validationErrorMessage)
    {
        // Ignores the string and always succeeds, returning the current value unchanged.
        result = CurrentValue!;
        validationErrorMessage = string.Empty;
        return true;
    }

    /// <summary>
    /// Cancels pending work and unhooks from the form. It also clears this component's messages and
    /// notifies the form so they disappear.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _searchCancellation?.Cancel();
        _searchCancellation?.Dispose();
        _reverseCancellation?.Cancel();
        _reverseCancellation?.Dispose();
        if (_subscribedEditContext is not null)
        {
            _subscribedEditContext.OnValidationRequested -= OnValidationRequested;
            _subscribedEditContext.OnFieldChanged -= OnFieldChanged;
            _subscribedEditContext.OnValidationStateChanged -= OnValidationStateChanged;

            _requiredMessageStore?.Clear();
            _subscribedEditContext.NotifyValidationStateChanged();
        }

        if (_module is not null)
        {
            // Errors from the JavaScript side are ignored so disposal still reaches the .NET
            // reference release.
            try
            {
                if (_mapId is not null) await _module.InvokeVoidAsync("NeoLocationPicker.dispose", _mapId);
                await _module.DisposeAsync();
            }
            catch { }
        }

        _self?.Dispose();
    }

    /// <summary>
    /// Value snapshot of parameters whose change requires rebuilding the map; compared by record
    /// equality.
    /// </summary>
    private sealed record MapConfig(
        NeoLocationProvider Provider,
        string? GoogleMapsApiKey,
        string? GoogleMapsMapId,
        string TileUrlTemplate,
        string TileAttribution,
        string LeafletCssUrl,
        string LeafletScriptUrl,
        double InitialLatitude,
        double InitialLongitude,
        int InitialZoom,
        int StreetZoom,
        bool EnableMarkerDrag,
        bool IsInteractionDisabled);

    /// <summary>
    /// Shape of search, reverse and place-detail results deserialized from JavaScript.
    /// </summary>
    public sealed class NeoLocationSuggestion
    {
        public string Label { get; set; } = string.Empty;
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string? PlaceId { get; set; }
        public string? PlaceName { get; set; }
        public string? Street { get; set; }
        public string? HouseNumber { get; set; }
        public string? District { get; set; }
        public string? City { get; set; }
        public string? Region { get; set; }
        public string? PostalCode { get; set; }
        public string? Country { get; set; }
        public string? CountryCode { get; set; }

        /// <summary>
        /// The display label becomes the address; all other fields copy straight across.
        /// </summary>
        public NeoLocationValue ToLocation() => new()
        {
            Latitude = Latitude,
            Longitude = Longitude,
            Address = Label,
            PlaceId = PlaceId,
            PlaceName = PlaceName,
            Street = Street,
            HouseNumber = HouseNumber,
            District = District,
            City = City,
            Region = Region,
            PostalCode = PostalCode,
            Country = Country,
            CountryCode = CountryCode
        };
    }
}
