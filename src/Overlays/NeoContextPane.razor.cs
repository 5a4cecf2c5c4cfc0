/*
 * A Blazor side panel whose markup is built by hand in BuildRenderTree. When closed it shows a
 * single compact button, and when open it shows a header, a body, a footer of command buttons and
 * an optional resize grip. Blank titles, icons and labels fall back to text chosen by PaneMode
 * through computed properties. Opening and closing first change IsOpen locally and then notify the
 * parent through IsOpenChanged and PaneOpened or PaneClosed. For resizing, a JS module is imported
 * after the first render, the grip handlers pass it a .NET reference with the starting X and
 * width, and UpdateWidth is exposed for script callbacks; DisposeAsync releases both references.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays
{
    /// <summary>
    /// Panel de contexto estructurado: filtros, navegación o acciones secundarias.
    /// Se integra en shells/layouts como contenedor lateral o overlay.
    /// </summary>
    public class NeoContextPane : ComponentBase, IAsyncDisposable
    {
        // ==================== JS Interop ====================

        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Stays null before the first render and whenever the import throws; both resize handlers
        /// check it and return early, so the panel still renders without it.
        /// </summary>
        private IJSObjectReference? _jsModule;
        /// <summary>
        /// Created lazily on the first resize start and reused for every later drag, so script
        /// always calls back into the same instance; released in DisposeAsync.
        /// </summary>
        private DotNetObjectReference<NeoContextPane>? _dotNetRef;
        
        // Internal state for resizing
        private double _currentWidth;

        // ==================== Parameters ====================

        [Parameter]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Supports two-way binding of IsOpen. OpenPane and ClosePane raise it with the new state
        /// after changing IsOpen locally.
        /// </summary>
        [Parameter]
        public EventCallback<bool> IsOpenChanged { get; set; }

        [Parameter]
        public string? PaneTitle { get; set; }

        [Parameter]
        public NeoContextPaneMode PaneMode { get; set; }

        [Parameter]
        public string? CompactButtonText { get; set; }

        [Parameter]
        public string? CompactButtonIcon { get; set; }

        /// <summary>
        /// Read only once, in OnInitialized, to seed the working width; after that the rendered
        /// width comes from UpdateWidth.
        /// </summary>
        [Parameter]
        public double PaneWidth { get; set; } = 320;

        /// <summary>
        /// Applied as a fixed width when the compact label is hidden, and as a min-width when it is
        /// shown, so the label can widen the button.
        /// </summary>
        [Parameter]
        public double CompactButtonWidth { get; set; } = 40;

        [Parameter]
        public double CompactButtonHeight { get; set; } = 40;

        [Parameter]
        public bool ShowCompactButtonText { get; set; } = false;

        [Parameter]
        public NeoContextPaneDisplayMode DisplayMode { get; set; }

        [Parameter]
        public NeoContextPaneSide Side { get; set; }

        [Parameter]
        public bool ShowHeader { get; set; } = true;

        [Parameter]
        public bool ShowFooter { get; set; } = true;

        [Parameter]
        public bool ShowCloseButton { get; set; } = true;

        [Parameter]
        public bool AllowResize { get; set; } = false;

        /// <summary>
        /// Lower bound for UpdateWidth. Math.Clamp throws ArgumentException if this is greater than
        /// MaxPaneWidth.
        /// </summary>
        [Parameter]
        public double MinPaneWidth { get; set; } = 260;

        [Parameter]
        public double MaxPaneWidth { get; set; } = 480;

        /// <summary>
        /// Controls only whether the badge on the compact button appears; the number shown comes
        /// from ActiveFilterCount.
        /// </summary>
        [Parameter]
        public bool HasActiveFilters { get; set; }

        /// <summary>
        /// Rendered as is inside the badge, so 0 still shows "0" while HasActiveFilters is true.
        /// </summary>
        [Parameter]
        public int ActiveFilterCount { get; set; }

        /// <summary>
        /// Shown only when the pane is not busy and has no ChildContent; a blank or whitespace
        /// value suppresses the empty block.
        /// </summary>
        [Parameter]
        public string EmptyMessage { get; set; } = "No hay contenido disponible.";

        [Parameter]
        public bool IsBusy { get; set; }

        [Parameter]
        public RenderFragment? FooterContent { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public bool ShowApplyButton { get; set; } = false;

        [Parameter]
        public bool ShowClearButton { get; set; } = false;

        [Parameter]
        public bool ShowCancelButton { get; set; } = false;

        [Parameter]
        public bool ShowRefreshButton { get; set; } = false;

        [Parameter]
        public EventCallback ApplyClicked { get; set; }

        [Parameter]
        public EventCallback ClearClicked { get; set; }

        [Parameter]
        public EventCallback CancelClicked { get; set; }

        [Parameter]
        public EventCallback RefreshClicked { get; set; }

        [Parameter]
        public EventCallback PaneOpened { get; set; }

        [Parameter]
        public EventCallback PaneClosed { get; set; }

        [Parameter]
        public string? Class { get; set; }

        [Parameter]
        public string? Style { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Parameter]
        public string? Description { get; set; }

        // ==================== Rendering ====================

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div is rendered in every state; open or closed, mode and side are
            // expressed as CSS classes from GetClasses.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", GetClasses());
            builder.AddAttribute(2, "style", GetStyle());
            // Attributes added later win in Blazor, so a class or style passed here replaces the
            // computed ones, while role and aria-label, added after, override any supplied by the
            // caller.
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            builder.AddAttribute(4, "role", "region");
            builder.AddAttribute(5, "aria-label", ResolvedTitle);

            // Closed state renders only the compact button; header, body and footer are left out
            // of the tree entirely.
            if (!IsOpen)
            {
                // Botón compacto para abrir el panel
                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "class", "neo-context-pane-compact-btn");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPane));
                builder.AddAttribute(9, "type", "button");
                builder.AddAttribute(10, "aria-label", ResolvedOpenAutomationName);
                builder.AddAttribute(11, "style", GetCompactButtonStyle());

                // The badge is placed before the icon, so it is the button's first child.
                if (HasActiveFilters)
                {
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "neo-context-pane-badge");
                    builder.AddContent(14, ActiveFilterCount);
                    builder.CloseElement();
                }

                builder.OpenComponent<NeoIcon>(15);
                builder.AddComponentParameter(16, "Name", ResolvedIcon);
                builder.CloseComponent();

                // The label text falls back to the resolved title when CompactButtonText is blank.
                if (ShowCompactButtonText)
                {
                    builder.OpenElement(17, "span");
                    builder.AddAttribute(18, "class", "neo-context-pane-compact-label");
                    builder.AddContent(19, ResolvedCompactText);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                if (ShowHeader)
                {
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "neo-context-pane-header");

                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "neo-context-pane-title");
                    builder.AddContent(24, ResolvedTitle);
                    builder.CloseElement();

                    // The close button appears only inside the header, so with ShowHeader false
                    // there is no built-in close control.
                    if (ShowCloseButton)
                    {
                        builder.OpenElement(25, "button");
                        builder.AddAttribute(26, "class", "neo-context-pane-close-btn");
                        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePane));
                        builder.AddAttribute(28, "type", "button");
                        builder.AddAttribute(29, "aria-label", ResolvedCloseAutomationName);
                        builder.OpenComponent<NeoIcon>(30);
                        builder.AddComponentParameter(31, "Name", "dismiss");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "neo-context-pane-body");

                // Busy takes precedence: while IsBusy is true, ChildContent and the empty message
                // are hidden even if present.
                if (IsBusy)
                {
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "neo-context-pane-busy");
                    builder.OpenComponent<NeoIcon>(36);
                    builder.AddComponentParameter(37, "Name", "clock");
                    builder.CloseComponent();
                    builder.AddMarkupContent(38, "\n                    ");
                    builder.AddMarkupContent(39, "<span>Cargando...</span>");
                    builder.CloseElement();
                }
                else if (ChildContent != null)
                {
                    builder.AddContent(40, ChildContent);
                }
                else if (!string.IsNullOrWhiteSpace(EmptyMessage))
                {
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "neo-context-pane-empty");
                    builder.AddContent(43, EmptyMessage);
                    builder.CloseElement();
                }

                builder.CloseElement();

                // The action buttons live inside the footer, so ShowFooter false hides every
                // command regardless of the Show*Button flags.
                if (ShowFooter)
                {
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "neo-context-pane-footer");
                    builder.AddContent(46, FooterContent);
                    builder.AddMarkupContent(47, "\n                ");

                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "neo-context-pane-footer-actions");

                    // Buttons render in a fixed order of Clear, Cancel, Refresh, Apply, whatever
                    // order the flags are set in.
                    if (ShowClearButton)
                    {
                        builder.OpenComponent<NeoButton>(50);
                        builder.AddComponentParameter(51, "Variant", "Outline");
                        builder.AddComponentParameter(52, "Size", "Small");
                        builder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClear));
                        builder.AddAttribute(54, "ChildContent", (RenderFragment)(childBuilder =>
                        {
                            childBuilder.AddContent(55, "Limpiar");
                        }));
                        builder.CloseComponent();
                    }

                    if (ShowCancelButton)
                    {
                        builder.OpenComponent<NeoButton>(56);
                        builder.AddComponentParameter(57, "Variant", "Secondary");
                        builder.AddComponentParameter(58, "Size", "Small");
                        // Cancel runs the caller's handler and then closes the pane, unlike the
                        // other footer buttons, which only raise their callback.
                        builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                        builder.AddAttribute(60, "ChildContent", (RenderFragment)(childBuilder =>
                        {
                            childBuilder.AddContent(61, "Cancelar");
                        }));
                        builder.CloseComponent();
                    }

                    if (ShowRefreshButton)
                    {
                        builder.OpenComponent<NeoButton>(62);
                        builder.AddComponentParameter(63, "Variant", "Text");
                        builder.AddComponentParameter(64, "Size", "Small");
                        builder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRefresh));
                        builder.AddComponentParameter(66, "Title", "Refrescar");
                        builder.AddAttribute(67, "ChildContent", (RenderFragment)(childBuilder =>
                        {
                            childBuilder.OpenComponent<NeoIcon>(68);
                            childBuilder.AddComponentParameter(69, "Name", "arrow-sync");
                            childBuilder.CloseComponent();
                        }));
                        builder.CloseComponent();
                    }

                    if (ShowApplyButton)
                    {
                        builder.OpenComponent<NeoButton>(70);
                        builder.AddComponentParameter(71, "Variant", "Accent");
                        builder.AddComponentParameter(72, "Size", "Small");
                        builder.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnApply));
                        builder.AddAttribute(74, "ChildContent", (RenderFragment)(childBuilder =>
                        {
                            childBuilder.AddContent(75, "Aplicar");
                        }));
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The grip exists only while the pane is open, so resizing can start only from the
                // open state.
                if (AllowResize)
                {
                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class", "neo-context-pane-resize-grip");
                    builder.AddAttribute(78, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnResizeStart));
                    // Touch starts the same drag as the mouse handler, using the first touch
                    // point.
                    builder.AddAttribute(79, "ontouchstart", EventCallback.Factory.Create<TouchEventArgs>(this, OnTouchStart));
                    builder.AddAttribute(80, "role", "presentation");
                    builder.AddAttribute(81, "title", "Arrastrar para redimensionar");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        // ==================== Lifecycle ====================

        protected override void OnInitialized()
        {
            // Runs once per component instance, so the starting width is the PaneWidth present at
            // initialization.
            _currentWidth = PaneWidth;
        }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Importing only on the first render avoids repeated imports. An exception leaves
            // _jsModule null, which disables resizing but not rendering.
            if (firstRender)
            {
                try
                {
                    _jsModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-context-pane.js");
                }
                catch
                {
                    // JS module not available - resizing won't work but component still functions
                }
            }
        }

        [JSInvokable]
        public void UpdateWidth(double newWidth)
        {
            // Keeps the width inside the configured range: with the defaults 260 and 480, 600
            // becomes 480 and 100 becomes 260. StateHasChanged is needed because a call arriving
            // from script is not a Blazor event and would not re-render on its own.
            _currentWidth = Math.Clamp(newWidth, MinPaneWidth, MaxPaneWidth);
            StateHasChanged();
        }

        [JSInvokable]
        public void EndResize()
        {
            // Resize ended - nothing special needed on client side for now
        }

        public async ValueTask DisposeAsync()
        {
            // Errors while disposing the module, such as a lost JS connection, are swallowed so
            // that the .NET reference below is still released.
            if (_jsModule != null)
            {
                try
                {
                    await _jsModule.DisposeAsync();
                }
                catch
                {
                    // Ignorar errores al desechar el módulo JS
                }
            }
            
            _dotNetRef?.Dispose();
        }

        // ==================== Private helpers ====================

        private string ResolvedTitle => !string.IsNullOrWhiteSpace(PaneTitle) ? PaneTitle : PaneMode switch
        {
            NeoContextPaneMode.Filter => "Filtros",
            NeoContextPaneMode.Navigation => "Navegación",
            NeoContextPaneMode.Search => "Buscar",
            NeoContextPaneMode.Properties => "Propiedades",
            _ => "Panel"
        };

        /// <summary>
        /// Uses ResolvedTitle when CompactButtonText is blank; for example, Search mode with no
        /// text gives "Buscar".
        /// </summary>
        private string ResolvedCompactText => string.IsNullOrWhiteSpace(CompactButtonText) ? ResolvedTitle : CompactButtonText;

        /// <summary>
        /// An explicit CompactButtonIcon wins; otherwise PaneMode picks the icon, and unknown modes
        /// share "panel-left" with Navigation.
        /// </summary>
        private string ResolvedIcon => !string.IsNullOrWhiteSpace(CompactButtonIcon) ? CompactButtonIcon : PaneMode switch
        {
            NeoContextPaneMode.Filter => "filter",
            NeoContextPaneMode.Navigation => "panel-left",
            NeoContextPaneMode.Search => "search",
            NeoContextPaneMode.Properties => "text-description",
            _ => "panel-left"
        };

        /// <summary>
        /// Only Filter mode gets a specific accessible name; every other mode uses the generic
        /// panel wording.
        /// </summary>
        private string ResolvedOpenAutomationName => PaneMode == NeoContextPaneMode.Filter ? "Abrir filtros" : "Abrir panel";

        private string ResolvedCloseAutomationName => PaneMode == NeoContextPaneMode.Filter ? "Cerrar filtros" : "Cerrar panel";

        private bool ApplyCommandVisible => ShowApplyButton;

        private bool ClearCommandVisible => ShowClearButton;

        private bool CancelCommandVisible => ShowCancelButton;

        private bool RefreshCommandVisible => ShowRefreshButton;

        /// <summary>
        /// Setting IsOpen locally makes the pane open at once even without a bound parent; a parent
        /// that passes IsOpen again overwrites it on its next render. IsOpenChanged is awaited
        /// before PaneOpened.
        /// </summary>
        private async Task OpenPane()
        {
            IsOpen = true;
            await IsOpenChanged.InvokeAsync(true);
            await PaneOpened.InvokeAsync();
        }

        /// <summary>
        /// Mirrors OpenPane: the local state changes first, then IsOpenChanged(false), then
        /// PaneClosed.
        /// </summary>
        private async Task ClosePane()
        {
            IsOpen = false;
            await IsOpenChanged.InvokeAsync(false);
            await PaneClosed.InvokeAsync();
        }

        private async Task OnApply()
        {
            await ApplyClicked.InvokeAsync();
        }

        private async Task OnClear()
        {
            await ClearClicked.InvokeAsync();
        }

        /// <summary>
        /// Because ClosePane is awaited after CancelClicked, the parent sees the cancel callback
        /// before IsOpenChanged(false) and PaneClosed.
        /// </summary>
        private async Task OnCancel()
        {
            await CancelClicked.InvokeAsync();
            await ClosePane();
        }

        private async Task OnRefresh()
        {
            await RefreshClicked.InvokeAsync();
        }

        private async Task OnResizeStart(MouseEventArgs e)
        {
            // Returns with no effect when resizing is disabled or the module failed to load, so no
            // .NET reference is created in those cases.
            if (!AllowResize || _jsModule == null) return;
            
            if (_dotNetRef == null)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
            }

            // Any side other than Right is sent as "left".
            var sideCode = Side == NeoContextPaneSide.Right ? "right" : "left";
            
            // Passes the shared reference, an empty string, the pointer's starting X and the
            // current width, so a drag continues from the width already shown.
            await _jsModule.InvokeVoidAsync("NeoContextPane.startResize", _dotNetRef, string.Empty, e.ClientX, _currentWidth, sideCode);
        }

        private async Task OnTouchStart(TouchEventArgs e)
        {
            // A touch event with no touch points is ignored, because the code reads Touches[0]
            // below.
            if (!AllowResize || _jsModule == null || e.Touches.Length == 0) return;
            
            if (_dotNetRef == null)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
            }

            var sideCode = Side == NeoContextPaneSide.Right ? "right" : "left";
            // The cast drops the fractional part of the coordinate, so 123.7 becomes 123.
            var clientX = (int)e.Touches[0].ClientX;
            
            // Usamos la misma API para el resize en móvil
            await _jsModule.InvokeVoidAsync("NeoContextPane.startResize", _dotNetRef, string.Empty, clientX, _currentWidth, sideCode);
        }

        /// <summary>
        /// Builds the root class list; for example, an open Filter pane docked on the left with
        /// default flags gives "neo-context-pane is-open show-header show-footer show-close-button
        /// mode-docked side-left mode-filter".
        /// </summary>
        private string GetClasses()
        {
            var classes = new List<string> { "neo-context-pane" };

            // Estado de apertura
            classes.Add(IsOpen ? "is-open" : "is-closed");
            
            // Configuraciones
            if (ShowHeader) classes.Add("show-header");
            if (ShowFooter) classes.Add("show-footer");
            if (ShowCloseButton) classes.Add("show-close-button");
            if (ShowCompactButtonText) classes.Add("show-compact-text");
            if (HasActiveFilters) classes.Add("has-active-filters");
            if (IsBusy) classes.Add("is-busy");
            if (AllowResize) classes.Add("allow-resize");

            // Only Overlay maps to "mode-overlay"; every other DisplayMode value is treated as
            // docked.
            classes.Add(DisplayMode == NeoContextPaneDisplayMode.Overlay ? "mode-overlay" : "mode-docked");
            classes.Add(Side == NeoContextPaneSide.Right ? "side-right" : "side-left");

            classes.Add(PaneMode switch
            {
                NeoContextPaneMode.Filter => "mode-filter",
                NeoContextPaneMode.Navigation => "mode-navigation",
                NeoContextPaneMode.Search => "mode-search",
                NeoContextPaneMode.Properties => "mode-properties",
                _ => "mode-custom"
            });

            // The caller's Class goes last, after all the state classes.
            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }

        /// <summary>
        /// Joins an inline width and the caller's Style with ";". For example, width 300 and Style
        /// "color:red" give "width:300px;color:red".
        /// </summary>
        private string GetStyle()
        {
            var styles = new List<string>();

            // The width is emitted only while open and positive, so the closed pane is sized by
            // its stylesheet; Invariant keeps a "." decimal, so 312.5 gives "width:312.5px" under
            // any culture.
            if (IsOpen && _currentWidth > 0)
                styles.Add(FormattableString.Invariant($"width:{_currentWidth}px"));

            if (!string.IsNullOrWhiteSpace(Style))
                styles.Add(Style);

            return string.Join(";", styles);
        }
        /// <summary>
        /// With the defaults and the label hidden this returns "height:40px;width:40px"; with the
        /// label shown it returns "height:40px;min-width:40px".
        /// </summary>
        private string GetCompactButtonStyle()
        {
            var styles = new List<string>
            {
                $"height:{CompactButtonHeight}px"
            };
            if (ShowCompactButtonText)
            {
                styles.Add($"min-width:{CompactButtonWidth}px");
            }
            else
            {
                styles.Add($"width:{CompactButtonWidth}px");
            }
            return string.Join(";", styles);
        }
    }
}
