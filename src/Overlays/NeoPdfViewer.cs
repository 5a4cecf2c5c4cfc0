/*
 * Renders a PDF viewer with an optional toolbar (page navigation, zoom buttons, zoom and scroll
 * mode selects, print and download) above an area that shows an interop-failure notice, a loading
 * notice, an error, an iframe on the source, or an empty notice. Page and zoom state live in the
 * component's own parameters. Toolbar handlers change them, and the next render rebuilds the
 * iframe URL fragment from them so the browser's PDF viewer opens at that page and zoom. On first
 * render it imports a JS module that print, download and disposal go through. If that import
 * fails, the component switches to a fallback state that disables most controls. Only page changes
 * are raised to the parent, through CurrentPageChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Inputs;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Visor de PDF embebido avanzado con toolbar, navegación y modos de zoom.
/// </summary>
public class NeoPdfViewer : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// JS runtime used to import the interop module on first render and, in Print, to call
    /// window.open or window.print when no module is loaded.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Every value of each enum, computed once and shared by all instances, ordered by underlying
    /// value; these are the Items of the two toolbar selects.
    /// </summary>
    private static readonly IReadOnlyList<NeoPdfZoomMode> ZoomModes = Enum.GetValues<NeoPdfZoomMode>();
    private static readonly IReadOnlyList<NeoPdfScrollMode> ScrollModes = Enum.GetValues<NeoPdfScrollMode>();

    /// <summary>
    /// Captured on each render of the viewer area.
    /// </summary>
    private ElementReference _viewerContainer;
    /// <summary>
    /// Stays null until the import on first render succeeds. While it is null, Print falls back to
    /// window calls, Download does nothing and DisposeAsync skips teardown.
    /// </summary>
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Set only when the module import throws, and never reset afterwards. It disables navigation,
    /// zoom, both selects and download, adds the js-failed class, and replaces the viewer area with
    /// a fallback notice.
    /// </summary>
    private bool _jsFailed;

    /// <summary>
    /// Fuente del PDF: URL o ruta al archivo.
    /// </summary>
    [Parameter]
    public string? Source { get; set; }

    /// <summary>
    /// Página actual mostrada (base 1).
    /// </summary>
    [Parameter]
    public int CurrentPage { get; set; } = 1;

    /// <summary>
    /// EventCallback cuando cambia la página actual.
    /// </summary>
    [Parameter]
    public EventCallback<int> CurrentPageChanged { get; set; }

    /// <summary>
    /// Total de páginas del documento.
    /// </summary>
    [Parameter]
    public int TotalPages { get; set; }

    /// <summary>
    /// Nivel de zoom actual (1 = 100%).
    /// </summary>
    [Parameter]
    public double Zoom { get; set; } = 1.0;

    /// <summary>
    /// Nivel mínimo de zoom.
    /// </summary>
    [Parameter]
    public double MinZoom { get; set; } = 0.25;

    /// <summary>
    /// Nivel máximo de zoom.
    /// </summary>
    [Parameter]
    public double MaxZoom { get; set; } = 5.0;

    /// <summary>
    /// Incremento por paso de zoom.
    /// </summary>
    [Parameter]
    public double ZoomStep { get; set; } = 0.1;

    /// <summary>
    /// Modo de zoom automático o personalizado.
    /// </summary>
    [Parameter]
    public NeoPdfZoomMode ZoomMode { get; set; } = NeoPdfZoomMode.FitWidth;

    /// <summary>
    /// Modo de scroll/navegación.
    /// </summary>
    [Parameter]
    public NeoPdfScrollMode ScrollMode { get; set; } = NeoPdfScrollMode.Continuous;

    /// <summary>
    /// Muestra la toolbar superior.
    /// </summary>
    [Parameter]
    public bool ShowToolbar { get; set; } = true;

    /// <summary>
    /// Muestra el sidebar lateral.
    /// </summary>
    [Parameter]
    public bool ShowSidebar { get; set; } = false;

    /// <summary>
    /// Contenido del sidebar (tabla de contenidos, thumbnails, etc.).
    /// </summary>
    [Parameter]
    public RenderFragment? SidebarContent { get; set; }

    /// <summary>
    /// Muestra el botón de descargar.
    /// </summary>
    [Parameter]
    public bool ShowDownloadButton { get; set; } = true;

    /// <summary>
    /// Muestra el botón de imprimir.
    /// </summary>
    [Parameter]
    public bool ShowPrintButton { get; set; } = true;

    /// <summary>
    /// Indica que el visor está cargando.
    /// </summary>
    [Parameter]
    public bool IsLoading { get; set; } = false;

    /// <summary>
    /// Indica que ocurrió un error al cargar el PDF.
    /// </summary>
    [Parameter]
    public bool HasError { get; set; } = false;

    /// <summary>
    /// Mensaje de error cuando <see cref="HasError"/> es true.
    /// </summary>
    [Parameter]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// CSS personalizado.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// CSS class personalizada.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Atributos adicionales.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Texto descriptivo accesible.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Regions 4 and 5 give each helper its own sequence space, so the helpers can number from 0
    /// without clashing with this method's numbers. The diff stays stable when ShowToolbar toggles.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (ShowToolbar)
        {
            builder.OpenRegion(4);
            RenderToolbar(builder);
            builder.CloseRegion();
        }

        builder.OpenRegion(5);
        RenderViewerArea(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds three groups: page navigation on the left, zoom in the center, and scroll mode, print
    /// and download on the right. Each group is separated by a space text node.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-pdf-toolbar");

        // Navegación de páginas
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "neo-pdf-toolbar-left");

        // Disabled on page 1, while loading, or after interop failure. PrevPage checks the lower
        // bound again itself.
        RenderToolbarButton(builder, 4,
            EventCallback.Factory.Create<MouseEventArgs>(this, PrevPage),
            CurrentPage <= 1 || IsLoading || _jsFailed,
            "Página anterior", "chevron-left");
        builder.AddMarkupContent(5, " ");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "neo-pdf-page-indicator");
        // Min and Max are passed as strings. Max is floored at 1, so an unknown total (TotalPages
        // 0) gives "1" rather than "0". Typed values go through OnPageValueChanged, which
        // validates them before anything changes.
        builder.OpenComponent<NeoNumberField<int>>(8);
        builder.AddComponentParameter(9, "Value", CurrentPage);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPageValueChanged));
        builder.AddComponentParameter(11, "Min", "1");
        builder.AddComponentParameter(12, "Max", Math.Max(1, TotalPages).ToString());
        builder.AddComponentParameter(13, "HideStep", true);
        builder.AddComponentParameter(14, "Disabled", TotalPages == 0 || IsLoading || _jsFailed);
        builder.AddComponentParameter(15, "AriaDescribedBy", "neo-pdf-page-total");
        builder.AddComponentParameter(16, "Class", "neo-pdf-page-input");
        builder.CloseComponent();
        // The "/ N" total appears only once the page count is known, which is also when the
        // AriaDescribedBy target exists.
        if (TotalPages > 0)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "id", "neo-pdf-page-total");
            builder.AddAttribute(19, "class", "neo-pdf-page-total");
            builder.AddContent(20, "/ ");
            builder.AddContent(21, TotalPages);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(22, " ");

        // Because the test is CurrentPage >= TotalPages, this button stays disabled while
        // TotalPages is 0.
        RenderToolbarButton(builder, 23,
            EventCallback.Factory.Create<MouseEventArgs>(this, NextPage),
            CurrentPage >= TotalPages || IsLoading || _jsFailed,
            "Página siguiente", "chevron-right");

        builder.CloseElement();
        builder.AddMarkupContent(24, " ");

        // Zoom
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "neo-pdf-toolbar-center");

        // ZoomOut clamps to MinZoom exactly, so this disables once the floor is reached even when
        // the step doesn't divide evenly. For example, from 0.3 with step 0.1 the result 0.1999…
        // clamps to 0.25, which equals MinZoom.
        RenderToolbarButton(builder, 27,
            EventCallback.Factory.Create<MouseEventArgs>(this, ZoomOut),
            Zoom <= MinZoom || IsLoading || _jsFailed,
            "Alejar", "subtract");
        builder.AddMarkupContent(28, " ");

        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "neo-pdf-zoom-label");
        // Formatted as a whole percentage per the current culture; 1.25 shows as 125 with a
        // percent sign. The label shows Zoom even in fit modes, where the browser picks the real
        // scale.
        builder.AddContent(31, $"{Zoom:P0}");
        builder.CloseElement();
        builder.AddMarkupContent(32, " ");

        RenderToolbarButton(builder, 33,
            EventCallback.Factory.Create<MouseEventArgs>(this, ZoomIn),
            Zoom >= MaxZoom || IsLoading || _jsFailed,
            "Acercar", "add");
        builder.AddMarkupContent(34, " ");

        // OptionText maps each enum value to its Spanish label through GetZoomModeText. A
        // selection lands in OnZoomModeChanged.
        builder.OpenComponent<NeoSelect<NeoPdfZoomMode>>(35);
        builder.AddComponentParameter(36, "Items", ZoomModes);
        builder.AddComponentParameter(37, "Value", ZoomMode);
        builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<NeoPdfZoomMode>(this, OnZoomModeChanged));
        builder.AddComponentParameter(39, "OptionText", (Func<NeoPdfZoomMode, string>)GetZoomModeText);
        builder.AddComponentParameter(40, "AriaLabel", "Modo de zoom");
        builder.AddComponentParameter(41, "Disabled", IsLoading || _jsFailed);
        builder.AddComponentParameter(42, "Class", "neo-pdf-zoom-select");
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(43, " ");

        // Scroll, imprimir y descargar
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "neo-pdf-toolbar-right");

        // Same pattern as the zoom select, with labels from GetScrollModeText and changes going to
        // OnScrollModeChanged.
        builder.OpenComponent<NeoSelect<NeoPdfScrollMode>>(46);
        builder.AddComponentParameter(47, "Items", ScrollModes);
        builder.AddComponentParameter(48, "Value", ScrollMode);
        builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<NeoPdfScrollMode>(this, OnScrollModeChanged));
        builder.AddComponentParameter(50, "OptionText", (Func<NeoPdfScrollMode, string>)GetScrollModeText);
        builder.AddComponentParameter(51, "AriaLabel", "Modo de desplazamiento");
        builder.AddComponentParameter(52, "Disabled", IsLoading || _jsFailed);
        builder.AddComponentParameter(53, "Class", "neo-pdf-scroll-select");
        builder.CloseComponent();

        // Passing null leaves NeoButton's Disabled unset, so print stays clickable while loading
        // or after interop failure. Print picks its own fallback in those cases.
        if (ShowPrintButton)
        {
            RenderToolbarButton(builder, 54,
                EventCallback.Factory.Create<MouseEventArgs>(this, Print),
                null,
                "Imprimir", "print");
        }

        if (ShowDownloadButton)
        {
            // Disabled only on interop failure, because Download needs the module.
            RenderToolbarButton(builder, 55,
                EventCallback.Factory.Create<MouseEventArgs>(this, Download),
                _jsFailed,
                "Descargar", "download");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps each button in a region at the caller's sequence number, so the inner numbers 0–7 can
    /// be reused for every button. A null disabled omits the parameter entirely, leaving
    /// NeoButton's default. The title doubles as the aria label, and the icon is rendered inside a
    /// child fragment.
    /// </summary>
    private static void RenderToolbarButton(RenderTreeBuilder builder, int sequence, EventCallback<MouseEventArgs> onClick, bool? disabled, string title, string icon)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<NeoButton>(0);
        builder.AddComponentParameter(1, "Variant", "Outline");
        builder.AddComponentParameter(2, "Class", "neo-pdf-toolbar-btn");
        builder.AddComponentParameter(3, "OnClick", onClick);
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(4, "Disabled", disabled.Value);
        }
        builder.AddComponentParameter(5, "Title", title);
        builder.AddComponentParameter(6, "AriaLabel", title);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<NeoIcon>(0);
            child.AddComponentParameter(1, "Name", icon);
            child.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Branches are checked in precedence order: interop failure, loading, error, source, empty. A
    /// failed import also sets HasError, but the _jsFailed branch comes first, so the fallback
    /// notice shows instead of ErrorMessage.
    /// </summary>
    private void RenderViewerArea(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-pdf-viewer-area");
        builder.AddElementReferenceCapture(2, element => _viewerContainer = element);

        if (_jsFailed)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "neo-pdf-error");
            builder.OpenElement(5, "span");
            builder.OpenComponent<NeoIcon>(6);
            builder.AddComponentParameter(7, "Name", "warning");
            builder.CloseComponent();
            builder.AddContent(8, " PDF viewer interop no disponible. Descargue el PDF para visualizarlo.");
            builder.CloseElement();
            // The "open PDF" link in a new tab appears only when there is a source to point at.
            if (!string.IsNullOrWhiteSpace(Source))
            {
                builder.OpenElement(9, "a");
                builder.AddAttribute(10, "href", Source);
                builder.AddAttribute(11, "target", "_blank");
                builder.AddAttribute(12, "class", "neo-pdf-fallback-link");
                builder.AddContent(13, "Abrir PDF");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (IsLoading)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "neo-pdf-loading");
            builder.OpenElement(16, "span");
            builder.OpenComponent<NeoIcon>(17);
            builder.AddComponentParameter(18, "Name", "clock");
            builder.CloseComponent();
            builder.AddContent(19, " Cargando PDF...");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (HasError)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "neo-pdf-error");
            builder.OpenElement(22, "span");
            builder.OpenComponent<NeoIcon>(23);
            builder.AddComponentParameter(24, "Name", "error");
            builder.CloseComponent();
            builder.AddContent(25, " ");
            builder.AddContent(26, ErrorMessage);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(Source))
        {
            builder.OpenElement(27, "iframe");
            // Keyed by its URL, so a new page or zoom loads a fresh frame: browsers' PDF viewers read
            // the fragment only when the document loads.
            builder.SetKey(BuildBrowserSource());
            builder.AddAttribute(28, "class", "neo-pdf-iframe");
            // BuildBrowserSource depends only on current parameters, so this returns the same
            // string the key was set from.
            builder.AddAttribute(29, "src", BuildBrowserSource());
            builder.AddAttribute(30, "width", "100%");
            builder.AddAttribute(31, "height", "100%");
            builder.AddAttribute(32, "frameborder", "0");
            builder.AddAttribute(33, "allowfullscreen");
            builder.AddAttribute(34, "title", "PDF Viewer");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(35, "<div class=\"neo-pdf-empty\"><span>No hay documento para visualizar</span></div>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Appends viewer parameters to the source's URL fragment. Example: Source
    /// "docs/a.pdf#search=x", CurrentPage 3, ZoomMode Custom, Zoom 1.25 gives
    /// "docs/a.pdf#search=x&amp;toolbar=0&amp;navpanes=0&amp;statusbar=0&amp;page=3&amp;zoom=125".
    /// A blank Source is returned unchanged.
    /// </summary>
    private string BuildBrowserSource()
    {
        if (string.IsNullOrWhiteSpace(Source)) return Source!;

        // Splits at the first '#' and keeps any existing fragment ahead of the added parameters. A
        // blank fragment is dropped so the result doesn't start with '&'; for example, "a.pdf#"
        // becomes "a.pdf#toolbar=0&…".
        var hashIndex = Source.IndexOf('#');
        var baseUrl = hashIndex >= 0 ? Source[..hashIndex] : Source;
        var fragment = hashIndex >= 0 ? Source[(hashIndex + 1)..] : string.Empty;
        fragment = string.IsNullOrWhiteSpace(fragment) ? string.Empty : fragment + "&";
        // The page is raised to at least 1 but is not capped at TotalPages.
        fragment += $"toolbar=0&navpanes=0&statusbar=0&page={Math.Max(1, CurrentPage)}";

        // FitWidth and any value not listed fall to the default arm, FitH. Only Custom uses Zoom,
        // scaled to a rounded percentage (1.25 → 125).
        fragment += ZoomMode switch
        {
            NeoPdfZoomMode.FitHeight => "&view=FitV",
            NeoPdfZoomMode.FitBoth => "&view=Fit",
            NeoPdfZoomMode.Custom => $"&zoom={Math.Round(Zoom * 100):0}",
            _ => "&view=FitH",
        };

        return baseUrl + "#" + fragment;
    }

    /// <summary>
    /// Runs its work only on the first render, so a Source set later does not trigger initViewer.
    /// When the import fails, StateHasChanged is needed because state changed after render does not
    /// re-render by itself. initViewer is attempted only with a loaded module and a non-blank
    /// source.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                _jsModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-pdf-interop.js");
            }
            catch
            {
                _jsFailed = true;
                HasError = true;
                ErrorMessage = "No se pudo cargar el módulo de visualización PDF.";
                StateHasChanged();
            }

            if (_jsModule != null && !string.IsNullOrWhiteSpace(Source))
            {
                try
                {
                    await _jsModule.InvokeVoidAsync("NeoPdfViewer.initViewer", Source);
                }
                catch
                {
                    // ignored — iframe fallback handles display
                }
            }
        }
    }

    /// <summary>
    /// Changes the local parameter, then notifies the parent. If the parent passes CurrentPage
    /// without handling CurrentPageChanged, its next render sets the page back to the parent's
    /// value.
    /// </summary>
    private async Task PrevPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
            await CurrentPageChanged.InvokeAsync(CurrentPage);
        }
    }

    /// <summary>
    /// Nothing happens when TotalPages is 0 or the last page is already shown.
    /// </summary>
    private async Task NextPage()
    {
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            await CurrentPageChanged.InvokeAsync(CurrentPage);
        }
    }

    /// <summary>
    /// Accepts pages from 1 up to TotalPages, or any positive page while the total is unknown (0).
    /// With TotalPages 10, entering 12 or 0 is ignored: CurrentPage keeps its value and no callback
    /// fires.
    /// </summary>
    private async Task OnPageValueChanged(int page)
    {
        if (page >= 1 && (TotalPages == 0 || page <= TotalPages))
        {
            CurrentPage = page;
            await CurrentPageChanged.InvokeAsync(CurrentPage);
        }
    }

    /// <summary>
    /// Clamps to MaxZoom; for example, 4.95 plus 0.1 gives 5.0. It switches to Custom so the URL
    /// carries zoom= instead of a view fit. Zooming from a fit mode starts from the stored Zoom,
    /// not from the scale the browser was showing.
    /// </summary>
    private void ZoomIn()
    {
        Zoom = Math.Min(MaxZoom, Zoom + ZoomStep);
        ZoomMode = NeoPdfZoomMode.Custom;
    }

    /// <summary>
    /// Mirror of ZoomIn: clamps to MinZoom and switches to Custom.
    /// </summary>
    private void ZoomOut()
    {
        Zoom = Math.Max(MinZoom, Zoom - ZoomStep);
        ZoomMode = NeoPdfZoomMode.Custom;
    }

    /// <summary>
    /// Zoom is left as it was, so choosing Custom again resumes the last stored zoom level.
    /// </summary>
    private void OnZoomModeChanged(NeoPdfZoomMode mode)
    {
        ZoomMode = mode;
    }

    private void OnScrollModeChanged(NeoPdfScrollMode mode)
    {
        ScrollMode = mode;
    }

    /// <summary>
    /// Any value other than the three fit modes, Custom included, reads "Personalizado".
    /// </summary>
    private static string GetZoomModeText(NeoPdfZoomMode mode) => mode switch
    {
        NeoPdfZoomMode.FitWidth => "Ajustar ancho",
        NeoPdfZoomMode.FitHeight => "Ajustar alto",
        NeoPdfZoomMode.FitBoth => "Ajustar ambos",
        _ => "Personalizado"
    };

    /// <summary>
    /// Any value other than SinglePage and Continuous reads "Dos páginas".
    /// </summary>
    private static string GetScrollModeText(NeoPdfScrollMode mode) => mode switch
    {
        NeoPdfScrollMode.SinglePage => "Página única",
        NeoPdfScrollMode.Continuous => "Continuo",
        _ => "Dos páginas"
    };

    /// <summary>
    /// Falls back in three steps: the module's print with the source, then opening the source in a
    /// new tab, then printing the whole page when there is no source.
    /// </summary>
    private async Task Print()
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("NeoPdfViewer.print", Source);
        }
        else if (!string.IsNullOrWhiteSpace(Source))
        {
            await JS.InvokeVoidAsync("window.open", Source, "_blank");
        }
        else
        {
            await JS.InvokeVoidAsync("window.print");
        }
    }

    /// <summary>
    /// Without a loaded module this does nothing, which matches the button being disabled after an
    /// interop failure.
    /// </summary>
    private async Task Download()
    {
        if (_jsModule != null)
        {
            await _jsModule.InvokeVoidAsync("NeoPdfViewer.download", Source);
        }
    }

    /// <summary>
    /// Asks the module to tear down the viewer, then releases the module reference. Exceptions are
    /// swallowed, such as when the JS runtime is already gone by the time the component is
    /// disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_jsModule != null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("NeoPdfViewer.dispose");
                await _jsModule.DisposeAsync();
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Base class plus one class per active state, then the caller's Class. For example, a visible
    /// toolbar, IsLoading true and Class "x" give "neo-pdf-viewer show-toolbar is-loading x".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-pdf-viewer" };
        if (ShowToolbar) classes.Add("show-toolbar");
        if (ShowSidebar) classes.Add("show-sidebar");
        if (IsLoading) classes.Add("is-loading");
        if (HasError) classes.Add("has-error");
        if (_jsFailed) classes.Add("js-failed");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class!);
        return string.Join(" ", classes);
    }
}
