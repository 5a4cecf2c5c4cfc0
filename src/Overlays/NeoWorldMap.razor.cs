/*
 * Renders a map container and drives a JavaScript map module that draws the world or one country's
 * regions, with fills, markers, heatmap, labels and connection lines. After the first render the
 * module is imported, initialised with the container and a .NET object reference, and given world
 * data and then every visual setting. Each later parameter set re-sends all settings through
 * SyncAllToJs. The module calls back through the JSInvokable methods to report clicks, hovers,
 * zoom and load state, which update the read-only state properties and the bound parameters. The
 * public view methods forward commands to the module and do nothing until it has been imported.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoWorldMap :
    ComponentBase,
    IAsyncDisposable
{
    #region Inject

    [Inject] private IJSRuntime JS { get; set; } = default!;

    #endregion

    #region Fields

    /// <summary>
    /// Filled by the element capture in BuildRenderTree and handed to NeoWorldMap.init, so it only
    /// holds the real element once the first render has finished.
    /// </summary>
    private ElementReference _mapContainer;
    /// <summary>
    /// Set by ImportModuleAsync before init runs, so it stays non-null even if a later init step
    /// throws; each interop path checks it only for null.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Becomes true only after the whole first-render setup succeeds; it gates OnParametersSetAsync
    /// and adds the is-loaded class.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Passed to init so the module can call the JSInvokable methods on this instance; released in
    /// DisposeAsync.
    /// </summary>
    private DotNetObjectReference<NeoWorldMap>? _dotNetRef;
    private double _currentZoom = 1;
    /// <summary>
    /// Last zoom known to match the map, either sent by SyncAllToJs or reported by OnZoomChanged.
    /// Both fields start at 1, so the first sync sends no setZoom unless the Zoom parameter differs
    /// from 1.
    /// </summary>
    private double _sentZoom = 1;
    /// <summary>
    /// Country whose region data the module last received through loadCountryData or fitToCountry;
    /// compared ignoring case to decide whether a new CountryCode needs a reload.
    /// </summary>
    private string? _loadedCountryCode;
    #endregion

    #region Parameters

    [Parameter]
    public NeoMapViewportMode ViewportMode { get; set; }

    [Parameter]
    public string? CountryCode { get; set; }

    [Parameter]
    public NeoMapRegionLevel RegionLevel { get; set; }

    [Parameter]
    public string? SelectedCountryCode { get; set; }

    [Parameter]
    public EventCallback<string> SelectedCountryCodeChanged { get; set; }

    [Parameter]
    public bool AutoFitSelectedCountry { get; set; } = false;

    /// <summary>
    /// This and the next four properties are not parameters; they are set only from the JS
    /// callbacks or, for LoadState and LoadError, also from the init failure path.
    /// </summary>
    public string? HoveredRegionCode { get; private set; }

    public NeoMapRegion? SelectedRegion { get; private set; }

    public NeoMapRegion? HoveredRegion { get; private set; }

    public NeoMapLoadState LoadState { get; private set; }

    public string? LoadError { get; private set; }

    [Parameter]
    public bool EnableDoubleClickZoom { get; set; } = false;

    [Parameter]
    public bool EnableFitToRegionOnClick { get; set; } = false;

    /// <summary>
    /// Zoom and the JS zoom callback share one backing field. A parent that passes a fixed Zoom
    /// writes it back over the value set by OnZoomChanged on its next parameter set, and the map
    /// is zoomed to it.
    /// </summary>
    [Parameter]
    public double Zoom
    {
        get => _currentZoom;
        set => _currentZoom = value;
    }

    [Parameter]
    public string? MapBackground { get; set; }

    [Parameter]
    public bool EnablePan { get; set; } = true;

    [Parameter]
    public bool EnableDragPan { get; set; } = true;

    [Parameter]
    public bool EnableZoom { get; set; } = true;

    [Parameter]
    public bool EnableMouseWheelZoom { get; set; } = true;

    /// <summary>
    /// MinZoom and MaxZoom reach the module only in the init options; the C# side does not clamp
    /// Zoom to this range.
    /// </summary>
    [Parameter]
    public double MinZoom { get; set; } = 1;

    [Parameter]
    public double MaxZoom { get; set; } = 8;

    [Parameter]
    public double ZoomStep { get; set; } = 1.5;

    [Parameter]
    public bool ShowCountryBorders { get; set; } = true;

    [Parameter]
    public string DefaultCountryFill { get; set; } = "var(--neo-surface-muted)";

    [Parameter]
    public string CountryBorderBrush { get; set; } = "var(--neo-border-neutral)";

    [Parameter]
    public double CountryBorderThickness { get; set; } = 0.75;

    [Parameter]
    public string HoverFill { get; set; } = "var(--neo-surface-accent)";

    [Parameter]
    public string SelectedFill { get; set; } = "var(--neo-primary)";

    [Parameter]
    public string SelectedBorderBrush { get; set; } = "var(--neo-primary-hover)";

    [Parameter]
    public Dictionary<string, string>? RegionFills { get; set; }

    [Parameter]
    public Dictionary<string, double>? RegionValues { get; set; }

    [Parameter]
    public NeoMapColorScale? ColorScale { get; set; }

    [Parameter]
    public bool UseColorScale { get; set; }

    [Parameter]
    public bool ShowRegionTooltips { get; set; } = true;

    [Parameter]
    public IEnumerable<NeoMapMarker>? Markers { get; set; }

    [Parameter]
    public string? SelectedMarkerId { get; set; }

    [Parameter]
    public EventCallback<string> SelectedMarkerIdChanged { get; set; }

    [Parameter]
    public bool ShowMarkers { get; set; } = true;

    [Parameter]
    public string MarkerFill { get; set; } = "var(--neo-warning)";

    [Parameter]
    public string MarkerStroke { get; set; } = "var(--neo-surface)";

    [Parameter]
    public double MarkerSize { get; set; } = 8;

    [Parameter]
    public bool EnableMarkerTooltips { get; set; } = true;

    [Parameter]
    public IEnumerable<NeoMapHeatPoint>? HeatPoints { get; set; }

    [Parameter]
    public bool ShowHeatmap { get; set; } = false;

    [Parameter]
    public double HeatRadius { get; set; } = 28;

    [Parameter]
    public double HeatCellSize { get; set; } = 24;

    [Parameter]
    public int HeatMaxPoints { get; set; } = 2000;

    [Parameter]
    public double HeatIntensity { get; set; } = 1.0;

    [Parameter]
    public double HeatOpacity { get; set; } = 0.35;

    [Parameter]
    public bool ShowRegionLabels { get; set; } = false;

    [Parameter]
    public bool ShowActiveRegionHalo { get; set; } = false;

    [Parameter]
    public bool ShowConnectionLines { get; set; } = false;

    [Parameter]
    public double RegionLabelFontSize { get; set; } = 10;

    [Parameter]
    public string RegionLabelForeground { get; set; } = "var(--neo-text-secondary)";

    [Parameter]
    public double RegionLabelMinZoom { get; set; } = 1.5;

    [Parameter]
    public int MaxLabelRegions { get; set; } = 200;

    [Parameter]
    public string ActiveRegionHaloBrush { get; set; } = "var(--neo-primary)";

    [Parameter]
    public double ActiveRegionHaloThickness { get; set; } = 5;

    [Parameter]
    public string ConnectionLineDefaultStroke { get; set; } = "var(--neo-text-muted)";

    [Parameter]
    public double ConnectionLineDefaultThickness { get; set; } = 1;

    [Parameter]
    public IEnumerable<NeoMapConnectionLine>? ConnectionLines { get; set; }

    [Parameter]
    public EventCallback<string> RegionClicked { get; set; }

    [Parameter]
    public EventCallback<string> RegionHovered { get; set; }

    [Parameter]
    public EventCallback<string> MarkerClicked { get; set; }

    [Parameter]
    public EventCallback<double> ZoomChanged { get; set; }

    [Parameter]
    public string? Height { get; set; }

    [Parameter]
    public string? Width { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Unmatched attributes land on the outer div after the computed class and style, so a class or
    /// style attribute passed here replaces the computed one.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    #endregion

    #region ComponentBase

    /// <summary>
    /// Emits an outer wrapper, a fixed inner container that the JS module draws into, and a loading
    /// or error overlay chosen from LoadState. The inner div is emitted on every render, so the
    /// captured reference keeps pointing at the same element.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", GetContainerStyle());
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-worldmap-container");
        builder.AddAttribute(6, "style", "width:100%;height:100%;min-height:300px;position:relative;");
        builder.AddElementReferenceCapture(7, element => _mapContainer = element);
        builder.CloseElement();

        // LoadState changes only through OnLoadStateChanged, OnLoadError and the init catch block;
        // any state other than Loading or Error renders no overlay.
        if (LoadState == NeoMapLoadState.Loading)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "neo-worldmap-state neo-worldmap-state-loading");
            builder.OpenComponent<NeoSpinner>(10);
            builder.AddComponentParameter(11, "Size", SpinnerSize.Small);
            builder.CloseComponent();
            builder.AddMarkupContent(12, "<span>Cargando mapa…</span>");
            builder.CloseElement();
        }
        else if (LoadState == NeoMapLoadState.Error)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "neo-worldmap-state neo-worldmap-state-error");
            builder.OpenElement(15, "span");
            builder.AddContent(16, "No se pudo cargar el mapa");
            // Appends a period, or a colon and the message: LoadError "timeout" gives "No se pudo
            // cargar el mapa: timeout".
            builder.AddContent(17, string.IsNullOrWhiteSpace(LoadError) ? "." : ": " + LoadError);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// JS setup runs only on the first render, because the container element reference captured in
    /// BuildRenderTree is only valid after that render. Any failure is written to stderr and shown as
    /// the error state (LoadState Error with LoadError); _loaded stays false, so OnParametersSetAsync
    /// keeps skipping every sync for the life of the component.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                _jsModule = await ImportModuleAsync();
                _dotNetRef = DotNetObjectReference.Create(this);

                // These options go to the module only here; SyncAllToJs does not resend them, so
                // later changes have no effect. EnableZoom and EnablePan act as master switches:
                // EnableZoom false sends both zoom flags as false, whatever their own values.
                await _jsModule.InvokeVoidAsync(
                    "NeoWorldMap.init",
                    _mapContainer,
                    new
                    {
                        EnableMouseWheelZoom = EnableMouseWheelZoom && EnableZoom,
                        EnableDragPan = EnableDragPan && EnablePan,
                        EnableDoubleClickZoom = EnableDoubleClickZoom && EnableZoom,
                        EnableFitToRegionOnClick = EnableFitToRegionOnClick,
                        MinZoom = MinZoom,
                        MaxZoom = MaxZoom,
                        MapBackground = MapBackground
                    },
                    _dotNetRef);

                // Each step is awaited in turn, so world data is requested before any country data
                // and before any setting is pushed.
                await _jsModule.InvokeVoidAsync("NeoWorldMap.loadWorldData");

                // Load country data for default country
                if (ViewportMode == NeoMapViewportMode.CountryRegions && !string.IsNullOrWhiteSpace(CountryCode))
                {
                    await _jsModule.InvokeVoidAsync("NeoWorldMap.loadCountryData", CountryCode);
                    // Recorded so OnParametersSetAsync does not load the same country again.
                    _loadedCountryCode = CountryCode;
                }

                await SyncAllToJs();

                _loaded = true;
                // The first render ran with _loaded false, so this re-render is what adds the
                // is-loaded class.
                StateHasChanged();
            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine("NeoWorldMap init failed: " + ex.Message);
                LoadState = NeoMapLoadState.Error;
                LoadError = ex.Message;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// This also runs before the first render, while _loaded is false, so initial values reach JS
    /// only through the init path. After that, every parameter set re-sends all settings, not just
    /// the changed ones.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!_loaded || _jsModule == null)
        {
            return;
        }

        // Load country data if CountryCode parameter changed and we're in CountryRegions mode
        if (ViewportMode == NeoMapViewportMode.CountryRegions &&
            !string.IsNullOrWhiteSpace(CountryCode) &&
            !string.Equals(CountryCode, _loadedCountryCode, System.StringComparison.OrdinalIgnoreCase))
        {
            // For example, with "ES" loaded, CountryCode "es" compares equal and skips the reload,
            // while "FR" loads new data. Leaving CountryRegions mode does not clear
            // _loadedCountryCode.
            await _jsModule.InvokeVoidAsync("NeoWorldMap.loadCountryData", CountryCode);
            _loadedCountryCode = CountryCode;
        }

        await SyncAllToJs();
    }

    #endregion

    #region JS Interop

    /// <summary>
    /// Dynamic JS import of the module that this library ships as a static asset; it is called
    /// once, from the first render.
    /// </summary>
    private async Task<IJSObjectReference> ImportModuleAsync()
    {
        return await JS.InvokeAsync<IJSObjectReference>(
            "import",
            "./_content/SolleVo.UiKit.Blazor/js/neo-worldmap.js");
    }

    /// <summary>
    /// Pushes each setting with its own awaited interop call. A throw in any call stops the
    /// remaining ones and propagates to the caller; during the first render it lands in the init
    /// catch block.
    /// </summary>
    private async Task SyncAllToJs()
    {
        if (_jsModule == null)
        {
            return;
        }

        var js = _jsModule;

        await js.InvokeVoidAsync("NeoWorldMap.setDefaultFill", DefaultCountryFill);
        await js.InvokeVoidAsync("NeoWorldMap.setHoverFill", HoverFill);
        await js.InvokeVoidAsync("NeoWorldMap.setSelectedFill", SelectedFill);
        await js.InvokeVoidAsync("NeoWorldMap.setSelectedBorderBrush", SelectedBorderBrush);
        await js.InvokeVoidAsync("NeoWorldMap.setBorderBrush", CountryBorderBrush);
        await js.InvokeVoidAsync("NeoWorldMap.setBorderThickness", CountryBorderThickness);
        await js.InvokeVoidAsync("NeoWorldMap.setShowBorders", ShowCountryBorders);

        // Null and empty collections and a null SelectedCountryCode are sent too, so clearing one
        // clears it on the JS side.
        await js.InvokeVoidAsync("NeoWorldMap.setRegionFills", RegionFills);
        await js.InvokeVoidAsync("NeoWorldMap.setRegionValues", RegionValues);

        await js.InvokeVoidAsync("NeoWorldMap.setColorScale", ColorScale);
        await js.InvokeVoidAsync("NeoWorldMap.setUseColorScale", UseColorScale);
        await js.InvokeVoidAsync("NeoWorldMap.setShowRegionTooltips", ShowRegionTooltips);

        await js.InvokeVoidAsync("NeoWorldMap.setSelectedCountry", SelectedCountryCode);
        await js.InvokeVoidAsync("NeoWorldMap.setMarkers", Markers);

        await js.InvokeVoidAsync("NeoWorldMap.setShowMarkers", ShowMarkers);
        await js.InvokeVoidAsync("NeoWorldMap.setMarkerFill", MarkerFill);
        await js.InvokeVoidAsync("NeoWorldMap.setMarkerStroke", MarkerStroke);
        await js.InvokeVoidAsync("NeoWorldMap.setMarkerSize", MarkerSize);
        await js.InvokeVoidAsync("NeoWorldMap.setEnableMarkerTooltips", EnableMarkerTooltips);

        await js.InvokeVoidAsync("NeoWorldMap.setShowLabels", ShowRegionLabels);
        await js.InvokeVoidAsync("NeoWorldMap.setLabelFontSize", RegionLabelFontSize);
        await js.InvokeVoidAsync("NeoWorldMap.setLabelMinZoom", RegionLabelMinZoom);
        await js.InvokeVoidAsync("NeoWorldMap.setLabelColor", RegionLabelForeground);
        await js.InvokeVoidAsync("NeoWorldMap.setMaxLabelRegions", MaxLabelRegions);

        await js.InvokeVoidAsync("NeoWorldMap.setShowHalo", ShowActiveRegionHalo);
        await js.InvokeVoidAsync("NeoWorldMap.setHaloThickness", ActiveRegionHaloThickness);
        await js.InvokeVoidAsync("NeoWorldMap.setHaloBrush", ActiveRegionHaloBrush);

        await js.InvokeVoidAsync("NeoWorldMap.setShowConnections", ShowConnectionLines);
        await js.InvokeVoidAsync("NeoWorldMap.setConnStroke", ConnectionLineDefaultStroke);
        await js.InvokeVoidAsync("NeoWorldMap.setConnThickness", ConnectionLineDefaultThickness);

        await js.InvokeVoidAsync("NeoWorldMap.setConnectionLines", ConnectionLines);

        await js.InvokeVoidAsync("NeoWorldMap.setShowHeatmap", ShowHeatmap);
        await js.InvokeVoidAsync("NeoWorldMap.setHeatRadius", HeatRadius);
        await js.InvokeVoidAsync("NeoWorldMap.setHeatOpacity", HeatOpacity);
        await js.InvokeVoidAsync("NeoWorldMap.setHeatCellSize", HeatCellSize);
        await js.InvokeVoidAsync("NeoWorldMap.setHeatMaxPoints", HeatMaxPoints);
        await js.InvokeVoidAsync("NeoWorldMap.setHeatIntensity", HeatIntensity);

        await js.InvokeVoidAsync("NeoWorldMap.setHeatPoints", HeatPoints);

        await js.InvokeVoidAsync("NeoWorldMap.setZoomStep", ZoomStep);

        // Sent as the enum member name, not its numeric value.
        await js.InvokeVoidAsync("NeoWorldMap.setViewportMode", ViewportMode.ToString());

        // Sent after the mode, which resets the view. A zoom the map itself reported through
        // OnZoomChanged is not sent back.
        if (Zoom != _sentZoom)
        {
            _sentZoom = Zoom;
            await js.InvokeVoidAsync("NeoWorldMap.setZoom", Zoom);
        }
    }

    #endregion

    #region JSInvokable

    /// <summary>
    /// Copies a map click into SelectedCountryCode before raising the bind callback and
    /// RegionClicked, so the next sync sends the same selection back. A parent that passes
    /// SelectedCountryCode without binding it overwrites the value on its next parameter set.
    /// </summary>
    [JSInvokable]
    public async Task OnRegionClicked(string code, string name)
    {
        SelectedCountryCode = code;
        SelectedRegion = new NeoMapRegion { Code = code, Name = name };

        await SelectedCountryCodeChanged.InvokeAsync(code);
        await RegionClicked.InvokeAsync(code);
        StateHasChanged();
    }

    [JSInvokable]
    public async Task OnRegionHovered(string code, string name)
    {
        // Only updates the hover state and raises RegionHovered; nothing is sent back to JS.
        HoveredRegionCode = code;
        HoveredRegion = new NeoMapRegion { Code = code, Name = name };

        await RegionHovered.InvokeAsync(code);
        StateHasChanged();
    }

    [JSInvokable]
    public async Task OnMarkerClicked(string markerId)
    {
        // Updates the bound marker id and raises its bind callback before MarkerClicked, in the
        // same order as the region click.
        SelectedMarkerId = markerId;
        await SelectedMarkerIdChanged.InvokeAsync(markerId);
        await MarkerClicked.InvokeAsync(markerId);
    }

    [JSInvokable]
    public async Task OnZoomChanged(double zoom)
    {
        // Example: the user zooms to 2.5, both fields become 2.5, and the next sync sees Zoom
        // equal to _sentZoom and sends nothing. If the parent then passes Zoom 1, the parameter
        // set writes 1 over it and the sync sends setZoom(1).
        _currentZoom = _sentZoom = zoom;
        await ZoomChanged.InvokeAsync(zoom);
    }

    [JSInvokable]
    public Task OnLoadStateChanged(string state)
    {
        // Enum.TryParse is case-sensitive here and also accepts numeric strings; an unrecognised
        // name falls back to the enum's zero value.
        LoadState = System.Enum.TryParse<NeoMapLoadState>(state, out var parsed) ? parsed : default;
        if (LoadState == NeoMapLoadState.Loaded)
        {
            // Every other state keeps the last LoadError; only Loaded clears it.
            LoadError = null;
        }
        StateHasChanged();
        return Task.CompletedTask;
    }

    [JSInvokable]
    public Task OnLoadError(string message)
    {
        LoadState = NeoMapLoadState.Error;
        LoadError = message;
        StateHasChanged();
        return Task.CompletedTask;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// This and the other view methods do nothing until the module has been imported. If init
    /// failed after the import, the module is still set, so the calls still reach JS.
    /// </summary>
    public async Task FitToWorld()
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("NeoWorldMap.fitToWorld");
        }
    }

    public async Task ResetView()
    {
        // Reset to world view.
        await FitToWorld();
    }

    public async Task FitToCountry(string code)
    {
        if (_jsModule == null)
        {
            return;
        }

        await _jsModule.InvokeVoidAsync("NeoWorldMap.fitToCountry", code);
        // Recording the code means a later CountryCode parameter equal to it, ignoring case,
        // triggers no loadCountryData in OnParametersSetAsync.
        _loadedCountryCode = code;
    }

    public async Task FitToRegion(string code)
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("NeoWorldMap.fitToRegionCode", code);
        }
    }

    public async Task ZoomIn()
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("NeoWorldMap.zoomIn");
        }
    }

    public async Task ZoomOut()
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("NeoWorldMap.zoomOut");
        }
    }

    #endregion

    #region IAsyncDisposable

    /// <summary>
    /// The module's dispose call and DisposeAsync run only if the import happened; the .NET
    /// reference is released afterwards even if those calls threw.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_jsModule != null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("NeoWorldMap.dispose");
                await _jsModule.DisposeAsync();
            }
            catch
            {
                // JS runtime already disposed — nothing to clean up
            }
        }

        _dotNetRef?.Dispose();
    }

    #endregion

    /// <summary>
    /// Example: Height "400px", no Width and Style "border:0" give "height:400px;border:0"; with
    /// none set it returns an empty string. Style comes last, so it can override the height and
    /// width given here.
    /// </summary>
    private string GetContainerStyle()
    {
        var styles = new List<string>();

        if (!string.IsNullOrWhiteSpace(Height))
        {
            styles.Add($"height:{Height}");
        }

        if (!string.IsNullOrWhiteSpace(Width))
        {
            styles.Add($"width:{Width}");
        }

        if (!string.IsNullOrWhiteSpace(Style))
        {
            styles.Add(Style!);
        }

        return string.Join(";", styles);
    }

    /// <summary>
    /// Example: once loaded and with Class "compact", this returns "neo-worldmap is-loaded
    /// compact".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-worldmap" };

        if (_loaded)
        {
            classes.Add("is-loaded");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }
}
