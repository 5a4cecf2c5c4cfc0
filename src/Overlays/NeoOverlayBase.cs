/*
 * Renders a modal overlay while IsOpen is true: an outer wrapper holding a backdrop and a dialog
 * card with a header (title, description, dismiss button, header actions), a body and an optional
 * footer. The dismiss button, a backdrop click or the Escape key sets IsOpen to false locally and
 * reports false through IsOpenChanged, so a bound parent can follow. After each render the
 * component compares IsOpen with _overlayIsActive and calls activate or deactivate on a JavaScript
 * module, passing the captured wrapper element. The module is imported on the first activation and
 * reused until disposal, when the overlay is deactivated and the module released.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Presentation;
using System;
using System.Collections.Generic;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoOverlayBase : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Unique per instance; the "N" format gives 32 hex digits without hyphens, and the title and
    /// description ids are built from it so several overlays on one page get distinct ids.
    /// </summary>
    private readonly string _dialogId = $"neo-overlay-{Guid.NewGuid():N}";
    /// <summary>
    /// Captured from the outer wrapper on each render made while open, and handed to the JavaScript
    /// module and to the focus fallback.
    /// </summary>
    private ElementReference _container;
    /// <summary>
    /// Stays null until an import succeeds, and DeactivateOverlayAsync then skips the JavaScript
    /// call because nothing was activated there.
    /// </summary>
    private IJSObjectReference? _overlayModule;
    /// <summary>
    /// Records that activate was requested, so activate and deactivate run once per open or close
    /// transition rather than after every render.
    /// </summary>
    private bool _overlayIsActive;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string? Title { get; set; }
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public RenderFragment? FooterContent { get; set; }
    [Parameter] public RenderFragment? HeaderActions { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool ShowDismiss { get; set; } = true;
    [Parameter] public bool CloseOnClickOutside { get; set; } = true;
    [Parameter] public bool CloseOnEscape { get; set; } = true;
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public string? DialogId { get; set; }
    [Parameter] public string ClassPrefix { get; set; } = "neo-overlay";
    [Parameter] public string? InitialFocusSelector { get; set; }
    [Parameter] public bool RestoreFocusOnClose { get; set; } = true;

    private string TitleId => !string.IsNullOrWhiteSpace(Title) ? $"{_dialogId}-title" : string.Empty;
    private string DescriptionId => !string.IsNullOrWhiteSpace(Description) ? $"{_dialogId}-description" : string.Empty;
    /// <summary>
    /// With a title, aria-labelledby names the dialog and this is null; otherwise AriaLabel is
    /// used, falling back to "Dialog".
    /// </summary>
    private string? ResolvedAriaLabel => !string.IsNullOrWhiteSpace(Title) ? null : AriaLabel ?? "Dialog";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A closed overlay renders nothing at all, so _container is only refreshed while open.
        if (!IsOpen) return;

        var hasTitle = !string.IsNullOrWhiteSpace(Title);
        var hasDescription = !string.IsNullOrWhiteSpace(Description);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "role", "presentation");
        // A tabindex of -1 lets the wrapper receive focus from code, which the fallback in
        // ActivateOverlayAsync relies on.
        builder.AddAttribute(5, "tabindex", "-1");
        // Placed on the wrapper so key presses from any focused element inside the overlay reach
        // it by bubbling.
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnEscapeKey));
        builder.AddElementReferenceCapture(7, value => _container = value);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "neo-overlay-backdrop");
        // The backdrop is a sibling of the card, so clicks inside the card never reach this
        // handler.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackdropClick));
        builder.AddAttribute(11, "aria-hidden", "true");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n        ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "id", DialogId);
        builder.AddAttribute(15, "class", "neo-overlay-card");
        builder.AddAttribute(16, "role", "dialog");
        builder.AddAttribute(17, "aria-modal", "true");
        builder.AddAttribute(18, "aria-labelledby", hasTitle ? TitleId : null);
        builder.AddAttribute(19, "aria-describedby", hasDescription ? DescriptionId : null);
        builder.AddAttribute(20, "aria-label", ResolvedAriaLabel);

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "neo-overlay-header");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "neo-overlay-header-texts");
        if (hasTitle)
        {
            builder.OpenElement(25, "h2");
            builder.AddAttribute(26, "id", TitleId);
            builder.AddAttribute(27, "class", "neo-overlay-title");
            builder.AddContent(28, Title);
            builder.CloseElement();
        }
        if (hasDescription)
        {
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "id", DescriptionId);
            builder.AddAttribute(31, "class", "neo-overlay-description");
            builder.AddContent(32, Description);
            builder.CloseElement();
        }
        builder.CloseElement();
        // The dismiss button always closes, whatever CloseOnClickOutside and CloseOnEscape say.
        if (ShowDismiss)
        {
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "neo-overlay-dismiss");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "aria-label", "Cerrar");
            builder.OpenComponent<NeoIcon>(38);
            builder.AddComponentParameter(39, "Name", "dismiss");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.AddContent(40, HeaderActions);
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n            ");

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "neo-overlay-body");
        builder.AddContent(44, ChildContent);
        builder.CloseElement();

        if (FooterContent != null)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "neo-overlay-footer");
            builder.AddContent(47, FooterContent);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// When a parent closes the overlay, deactivation runs here, before the render removes the
    /// markup, so the JavaScript module still gets a live element.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!IsOpen && _overlayIsActive)
            await DeactivateOverlayAsync();
    }

    /// <summary>
    /// Runs after rendering, so on opening _container has already been captured when activate is
    /// called; the flag check keeps later renders from activating again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!IsOpen && _overlayIsActive)
            await DeactivateOverlayAsync();
        else if (IsOpen && !_overlayIsActive)
            await ActivateOverlayAsync();
    }
    

    /// <summary>
    /// IsOpen is set locally so the overlay closes even when no parent handles IsOpenChanged; the
    /// next render draws nothing and OnAfterRenderAsync then calls deactivate.
    /// </summary>
    private async Task Dismiss()
    {
        IsOpen = false;
        await IsOpenChanged.InvokeAsync(false);
    }

    private async Task OnBackdropClick()
    {
        if (CloseOnClickOutside)
            await Dismiss();
    }

    private async Task OnEscapeKey(KeyboardEventArgs args)
    {
        // Matches only the exact key value "Escape".
        if (CloseOnEscape && args.Key == "Escape")
            await Dismiss();
    }

    /// <summary>
    /// Only called while rendering an open overlay, so "is-open" is always present; with the
    /// default prefix, Title "Hi" and Class "wide" this gives "neo-overlay neo-overlay is-open
    /// has-title wide".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-overlay", ClassPrefix };
        if (IsOpen) classes.Add("is-open");
        if (!string.IsNullOrWhiteSpace(Title)) classes.Add("has-title");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }

    private async Task ActivateOverlayAsync()
    {
        // Set before any await so a render arriving during the import does not start a second
        // activation.
        _overlayIsActive = true;
        try
        {
            _overlayModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            await _overlayModule.InvokeVoidAsync("activate", _container, InitialFocusSelector, RestoreFocusOnClose);
        }
        catch
        {
            // If the import or activate fails, the wrapper is focused instead, and any failure of
            // that is ignored too; the flag stays true.
            try { await _container.FocusAsync(); } catch { }
        }
    }

    private async Task DeactivateOverlayAsync()
    {
        // Cleared first so the overlay counts as inactive even when the module call throws.
        _overlayIsActive = false;
        if (_overlayModule is null) return;
        try { await _overlayModule.InvokeVoidAsync("deactivate", _container, RestoreFocusOnClose); } catch { }
    }

    /// <summary>
    /// Deactivates before releasing the module, since deactivate needs it; errors from the
    /// JavaScript side are swallowed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DeactivateOverlayAsync();
        if (_overlayModule is not null)
        {
            try { await _overlayModule.DisposeAsync(); } catch { }
        }
    }
}
