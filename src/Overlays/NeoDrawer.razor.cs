/*
 * Renders a drawer panel as a Blazor component built by hand in BuildRenderTree. It draws nothing
 * while IsOpen is false; otherwise it draws a root wrapper, an optional backdrop and a panel that
 * hosts NeoDrawerSurface, with optional mode, size and maximize buttons in its header. The toolbar
 * and dismiss handlers change the local Mode, Size, IsMaximized or IsOpen value and then report it
 * through the matching change callback, so a parent using two-way binding stays in step. Size
 * strings are reduced to a small set of keys, and these keys drive the CSS classes, the button
 * label and whether Width becomes an inline CSS variable. After rendering, the component imports a
 * JavaScript module when first needed and activates a focus trap on the panel while it is open in
 * overlay mode. It releases that trap when it closes, switches to inline or is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays
{
    public class NeoDrawer : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Parameter] public string? Title { get; set; }
        [Parameter] public string? Subtitle { get; set; }
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
        [Parameter] public bool ShowSizeToggle { get; set; }
        [Parameter] public bool ShowModeToggle { get; set; }
        [Parameter] public bool ShowMaximizeToggle { get; set; }
        [Parameter] public bool ShowInlineBackdrop { get; set; }
        [Parameter] public EventCallback<string> ModeChanged { get; set; }
        [Parameter] public EventCallback<string> SizeChanged { get; set; }
        [Parameter] public bool IsMaximized { get; set; }
        [Parameter] public EventCallback<bool> IsMaximizedChanged { get; set; }
        [Parameter] public RenderFragment? FooterContent { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
        [Parameter] public bool ShowDismiss { get; set; } = true;
        [Parameter] public bool CloseOnClickOutside { get; set; } = true;
        [Parameter] public bool CloseOnEscape { get; set; } = true;
        /// <summary>
        /// Width in pixels, applied only when Size normalizes to "fixed" and the drawer is not
        /// maximized; see GetPanelStyle.
        /// </summary>
        [Parameter] public double Width { get; set; } = 440;
        /// <summary>
        /// Compared case-insensitively with "Inline"; every other value, including unknown ones,
        /// behaves as overlay.
        /// </summary>
        [Parameter] public string Mode { get; set; } = "Overlay";
        [Parameter] public string? Description { get; set; }
        [Parameter] public string? AriaLabel { get; set; }
        [Parameter] public string? InitialFocusSelector { get; set; }
        [Parameter] public string Placement { get; set; } = "Right";
        /// <summary>
        /// Free-form text passed through NormalizeSize; unrecognized values fall back to the
        /// "fixed" key, which uses Width.
        /// </summary>
        [Parameter] public string Size { get; set; } = "Quarter";
        [Parameter] public string Scope { get; set; } = "Content";
        [Parameter] public bool RestoreFocusOnClose { get; set; } = true;
        /// <summary>
        /// Per-instance prefix for the title and description element ids, so several drawers on one
        /// page produce distinct aria-labelledby and aria-describedby targets.
        /// </summary>
        private readonly string _drawerId = $"neo-drawer-{Guid.NewGuid():N}";
        private ElementReference _panel;
        private IJSObjectReference? _overlayModule;
        /// <summary>
        /// Set before the JavaScript activate call and left set even if that call fails, so later
        /// renders do not activate twice and a later close still attempts deactivation.
        /// </summary>
        private bool _focusTrapActive;

        private string TitleId => string.IsNullOrWhiteSpace(Title) ? string.Empty : $"{_drawerId}-title";
        private string DescriptionId => string.IsNullOrWhiteSpace(Description) ? string.Empty : $"{_drawerId}-description";
        /// <summary>
        /// Used only when there is no title; then AriaLabel applies, or "Panel" if AriaLabel is
        /// null.
        /// </summary>
        private string? ResolvedAriaLabel => string.IsNullOrWhiteSpace(Title) ? AriaLabel ?? "Panel" : null;
        /// <summary>
        /// Inline drawers render as a region and never trap focus, even while open.
        /// </summary>
        private bool ShouldTrapFocus => IsOpen && !IsInlineMode;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While closed nothing is emitted, so the panel reference from an earlier render
            // points at a removed element.
            if (!IsOpen)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", GetClasses());
            builder.AddAttribute(2, "style", Style);
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            builder.AddAttribute(4, "role", "presentation");

            // Overlay mode always gets a backdrop; inline mode gets one only when
            // ShowInlineBackdrop is set.
            if (!IsInlineMode || ShowInlineBackdrop)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "neo-drawer-backdrop");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackdropClick));
                builder.AddAttribute(8, "role", "presentation");
                builder.CloseElement();
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "neo-drawer-panel");
            builder.AddAttribute(11, "style", GetPanelStyle());
            builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            builder.AddAttribute(13, "tabindex", "-1");
            builder.AddAttribute(14, "role", IsInlineMode ? "region" : "dialog");
            // Null attribute values are left out of the rendered markup, so inline panels carry no
            // aria-modal at all.
            builder.AddAttribute(15, "aria-modal", IsInlineMode ? null : "true");
            builder.AddAttribute(16, "aria-labelledby", string.IsNullOrWhiteSpace(Title) ? null : TitleId);
            builder.AddAttribute(17, "aria-describedby", string.IsNullOrWhiteSpace(Description) ? null : DescriptionId);
            builder.AddAttribute(18, "aria-label", ResolvedAriaLabel);
            // The capture fills _panel once the render is applied, which is why
            // OnAfterRenderAsync, not BuildRenderTree, hands it to JavaScript.
            builder.AddElementReferenceCapture(19, value => _panel = value);

            builder.OpenComponent<NeoDrawerSurface>(20);
            builder.AddComponentParameter(21, "Title", Title);
            builder.AddComponentParameter(22, "Subtitle", Subtitle);
            builder.AddComponentParameter(23, "Description", Description);
            builder.AddComponentParameter(24, "TitleId", TitleId);
            builder.AddComponentParameter(25, "DescriptionId", DescriptionId);
            builder.AddComponentParameter(26, "ShowDismiss", ShowDismiss);
            // The surface's dismiss button goes straight to Dismiss, so it is not governed by
            // CloseOnClickOutside or CloseOnEscape.
            builder.AddComponentParameter(27, "OnDismiss", EventCallback.Factory.Create(this, Dismiss));
            builder.AddComponentParameter(28, "ChildContent", ChildContent);
            builder.AddComponentParameter(29, "FooterContent", FooterContent);
            // The fragment is a lambda over this component, so each time the surface renders it
            // reads the current toggle flags, labels and IsMaximized.
            builder.AddAttribute(30, "HeaderActionsContent", (RenderFragment)(actions =>
            {
                if (ShowModeToggle)
                {
                    actions.OpenElement(31, "button");
                    actions.AddAttribute(32, "class", "neo-drawer-toolbutton");
                    actions.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMode));
                    actions.AddAttribute(34, "type", "button");
                    actions.AddAttribute(35, "title", "Cambiar inline/overlay");
                    actions.AddAttribute(36, "aria-label", "Cambiar inline/overlay");
                    actions.OpenComponent<NeoIcon>(37);
                    actions.AddComponentParameter(38, "Name", "panel-right");
                    actions.CloseComponent();
                    actions.AddMarkupContent(39, " ");
                    actions.OpenElement(40, "span");
                    actions.AddContent(41, ModeLabel);
                    actions.CloseElement();
                    actions.CloseElement();
                }

                if (ShowSizeToggle)
                {
                    actions.OpenElement(42, "button");
                    actions.AddAttribute(43, "class", "neo-drawer-toolbutton");
                    actions.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CycleSize));
                    actions.AddAttribute(45, "type", "button");
                    actions.AddAttribute(46, "title", "Cambiar tamaño");
                    actions.AddAttribute(47, "aria-label", "Cambiar tamaño");
                    actions.OpenComponent<NeoIcon>(48);
                    actions.AddComponentParameter(49, "Name", "resize");
                    actions.CloseComponent();
                    actions.AddMarkupContent(50, " ");
                    actions.OpenElement(51, "span");
                    // SizeLabel follows EffectiveSizeKey, so a maximized drawer shows "Full"
                    // whatever Size holds.
                    actions.AddContent(52, SizeLabel);
                    actions.CloseElement();
                    actions.CloseElement();
                }

                if (ShowMaximizeToggle)
                {
                    actions.OpenElement(53, "button");
                    actions.AddAttribute(54, "class", "neo-drawer-toolbutton");
                    actions.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMaximized));
                    actions.AddAttribute(56, "type", "button");
                    actions.AddAttribute(57, "title", "Maximizar/restaurar");
                    actions.AddAttribute(58, "aria-label", "Maximizar/restaurar");
                    actions.OpenComponent<NeoIcon>(59);
                    // The icon shows minimize while maximized and maximize otherwise.
                    actions.AddComponentParameter(60, "Name", IsMaximized ? "arrow-minimize" : "arrow-maximize");
                    actions.CloseComponent();
                    actions.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs before the new render when a parent closes the drawer or switches it to inline, so
        /// the trap is released while the previous panel element is still in place.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (!ShouldTrapFocus && _focusTrapActive)
            {
                await DeactivateFocusTrapAsync();
            }
        }

        /// <summary>
        /// Also covers changes made inside the component, such as Dismiss or ToggleMode, which
        /// re-render without a new parameter set.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!ShouldTrapFocus && _focusTrapActive)
            {
                await DeactivateFocusTrapAsync();
                return;
            }

            // Activation happens once per open period: only when trapping is wanted and no trap is
            // already active.
            if (!ShouldTrapFocus || _focusTrapActive)
            {
                return;
            }

            _focusTrapActive = true;

            try
            {
                // The imported module is cached, so later open and close cycles reuse it.
                _overlayModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
                await _overlayModule.InvokeVoidAsync(
                    "activate",
                    _panel,
                    InitialFocusSelector,
                    RestoreFocusOnClose);
            }
            catch
            {
                try
                {
                    await _panel.FocusAsync();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Setting IsOpen locally hides the drawer even when the parent does not bind
        /// IsOpenChanged; a parent that does bind supplies the value on the next parameter set.
        /// </summary>
        private async Task Dismiss()
        {
            IsOpen = false;
            await IsOpenChanged.InvokeAsync(false);
        }

        private async Task OnBackdropClick()
        {
            if (CloseOnClickOutside)
            {
                await Dismiss();
            }
        }

        /// <summary>
        /// The handler sits on the panel, so Escape pressed in any focused child that lets the
        /// event bubble also closes the drawer.
        /// </summary>
        private async Task OnKeyDown(KeyboardEventArgs args)
        {
            if (CloseOnEscape && args.Key == "Escape")
            {
                await Dismiss();
            }
        }

        private async Task ToggleMode()
        {
            // Every non-inline value becomes "Inline"; for example, "Overlay" or "Push" both
            // switch to "Inline", and "inline" switches back to "Overlay".
            Mode = IsInlineMode ? "Overlay" : "Inline";
            await ModeChanged.InvokeAsync(Mode);
        }

        /// <summary>
        /// Cycles quarter, half, three-quarter, small, medium, large, full and back to quarter;
        /// "fixed" also jumps to Quarter. For example, Size "50%" normalizes to half and becomes
        /// "ThreeQuarter".
        /// </summary>
        private async Task CycleSize()
        {
            Size = SizeKey switch
            {
                "quarter" => "Half",
                "half" => "ThreeQuarter",
                "three-quarter" => "Small",
                "small" => "Medium",
                "medium" => "Large",
                "large" => "Full",
                _ => "Quarter"
            };

            // SizeKey now reflects the new Size. Every step except the one landing on Full clears
            // maximize and reports it before SizeChanged fires.
            if (SizeKey != "full")
            {
                IsMaximized = false;
                await IsMaximizedChanged.InvokeAsync(false);
            }

            await SizeChanged.InvokeAsync(Size);
        }

        private async Task ToggleMaximized()
        {
            IsMaximized = !IsMaximized;
            await IsMaximizedChanged.InvokeAsync(IsMaximized);
        }

        /// <summary>
        /// Builds the root class list. Mode "Inline", Placement "Left", Size "50" and no title give
        /// "neo-drawer is-open mode-inline placement-left size-half scope-content".
        /// </summary>
        private string GetClasses()
        {
            var classes = new List<string> { "neo-drawer" };

            if (IsOpen) classes.Add("is-open");
            if (!string.IsNullOrWhiteSpace(Title)) classes.Add("has-title");
            if (!string.IsNullOrWhiteSpace(Subtitle)) classes.Add("has-subtitle");
            if (ShowInlineBackdrop) classes.Add("show-inline-backdrop");
            // The raw Mode is lowercased here without normalizing, so "Push" yields "mode-push"
            // even though it behaves as overlay.
            classes.Add($"mode-{Mode?.ToLowerInvariant() ?? "overlay"}");
            classes.Add($"placement-{Placement?.ToLowerInvariant() ?? "right"}");
            classes.Add($"size-{EffectiveSizeKey}");
            classes.Add($"scope-{Scope?.ToLowerInvariant() ?? "content"}");
            if (IsMaximized) classes.Add("is-maximized");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);

            return string.Join(" ", classes);
        }

        private bool IsInlineMode => string.Equals(Mode, "Inline", StringComparison.OrdinalIgnoreCase);
        private string ModeLabel => IsInlineMode ? "Inline" : "Overlay";
        /// <summary>
        /// Maximize overrides the chosen size for both the CSS class and the toolbar label.
        /// </summary>
        private string EffectiveSizeKey => IsMaximized ? "full" : SizeKey;

        private string SizeLabel => EffectiveSizeKey switch
        {
            "quarter" => "1/4",
            "half" => "1/2",
            "three-quarter" => "3/4",
            "small" => "320 px",
            "medium" => "592 px",
            "large" => "940 px",
            "full" => "Full",
            _ => "Fixed"
        };
        private string SizeKey => NormalizeSize(Size);

        /// <summary>
        /// Only a fixed, non-maximized drawer gets an inline width variable; Width 440 yields
        /// "--neo-drawer-width:440px", while every other case returns an empty string.
        /// </summary>
        private string GetPanelStyle()
        {
            var styles = new List<string>();
            if (SizeKey == "fixed" && !IsMaximized) styles.Add($"--neo-drawer-width:{Width}px");
            return string.Join(";", styles);
        }

        /// <summary>
        /// Null means "fixed". Input is trimmed, lowercased, and underscores and spaces become
        /// hyphens, so "Three Quarter" and "THREE_QUARTER" both reach "three-quarter", and
        /// "ThreeQuarter" matches through "threequarter".
        /// </summary>
        private static string NormalizeSize(string? size)
        {
            var normalized = (size ?? "Fixed").Trim().ToLowerInvariant().Replace("_", "-").Replace(" ", "-");
            return normalized switch
            {
                "normal" or "quarter" or "1/4" or "25%" or "25" => "quarter",
                "1/2" or "50%" or "50" or "half" => "half",
                "3/4" or "75%" or "75" or "threequarter" or "three-quarter" => "three-quarter",
                "320" or "small" or "320px" => "small",
                "medium" or "592" or "592px" => "medium",
                "940" or "large" or "940px" => "large",
                "100" or "max" or "full" or "100%" or "maximized" => "full",
                _ => "fixed"
            };
        }

        /// <summary>
        /// The flag is cleared first, so a failed deactivate call is not retried. Nothing is sent
        /// to JavaScript if the module was never imported, and call errors are ignored.
        /// </summary>
        private async Task DeactivateFocusTrapAsync()
        {
            _focusTrapActive = false;

            if (_overlayModule is null)
            {
                return;
            }

            try
            {
                await _overlayModule.InvokeVoidAsync("deactivate", _panel, RestoreFocusOnClose);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Releases any active trap before disposing the cached module, ignoring errors from the
        /// module disposal.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await DeactivateFocusTrapAsync();

            if (_overlayModule is not null)
            {
                try
                {
                    await _overlayModule.DisposeAsync();
                }
                catch
                {
                }
            }
        }
    }
}
