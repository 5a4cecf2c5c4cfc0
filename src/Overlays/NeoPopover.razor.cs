using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Lightweight custom popover with an anchor that toggles it and a popup region.
/// </summary>
public class NeoPopover : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    private ElementReference _anchor;
    private ElementReference _popup;
    /// <summary>
    /// The id is made once per instance, so aria-controls stays unique when several popovers share
    /// a page.
    /// </summary>
    private readonly string _popupId = $"neo-popover-{Guid.NewGuid():N}";
    private bool _focusPopupAfterRender;
    private bool _focusAnchorAfterRender;

    /// <summary>Bindable state.</summary>
    [Parameter] public bool IsOpen { get; set; }

    /// <summary>Two-way binding for <see cref="IsOpen"/>.</summary>
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    /// <summary>Suggested popup placement relative to the anchor.</summary>
    [Parameter] public NeoPopoverPlacement Placement { get; set; } = NeoPopoverPlacement.Bottom;

    /// <summary>Content of the anchor (trigger). Required in practice.</summary>
    [Parameter] public RenderFragment? AnchorContent { get; set; }

    /// <summary>Content rendered inside the popup body.</summary>
    [Parameter] public RenderFragment? PopupContent { get; set; }

    /// <summary>Inline CSS for the wrapper.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>CSS class applied to the wrapper.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Additional DOM attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>DOM-level description (<c>aria-label</c>).</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// The anchor is always rendered; the backdrop and popup exist in the DOM only while IsOpen is
    /// true, so _popup refers to a live element only after an open render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        // Keydown on the wrapper catches Escape bubbling up from the popup content as well as from
        // the anchor.
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "neo-popover-anchor");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnAnchorKeyDown));
        builder.AddAttribute(9, "role", "button");
        builder.AddAttribute(10, "tabindex", "0");
        builder.AddAttribute(11, "aria-haspopup", "true");
        builder.AddAttribute(12, "aria-expanded", IsOpen);
        builder.AddAttribute(13, "aria-controls", _popupId);
        builder.AddElementReferenceCapture(14, value => _anchor = value);
        builder.AddContent(15, AnchorContent);
        builder.CloseElement();

        if (IsOpen)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "neo-popover-backdrop");
            // The backdrop click closes through Close, which does nothing when already closed and
            // then returns focus to the anchor.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(19, "role", "presentation");
            builder.CloseElement();
            builder.AddMarkupContent(20, "\n        ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "id", _popupId);
            builder.AddAttribute(23, "class", "neo-popover-popup");
            builder.AddAttribute(24, "role", "region");
            builder.AddAttribute(25, "aria-label", Description ?? "Popover");
            builder.AddAttribute(26, "tabindex", "-1");
            builder.AddElementReferenceCapture(27, value => _popup = value);
            builder.AddContent(28, PopupContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task Toggle()
    {
        // The local state flips before the callback, so the component re-renders in its new state
        // even when no parent binds IsOpenChanged.
        IsOpen = !IsOpen;

        // Move focus into the popover when it opens so the Escape keydown
        // handler below has somewhere to bubble from. Return focus to the
        // anchor after close so keyboard users don't lose their place.
        if (IsOpen)
        {
            _focusPopupAfterRender = true;
        }
        else
        {
            _focusAnchorAfterRender = true;
        }

        await IsOpenChanged.InvokeAsync(IsOpen);
    }

    private async Task Close()
    {
        if (!IsOpen)
        {
            return;
        }

        IsOpen = false;
        _focusAnchorAfterRender = true;
        await IsOpenChanged.InvokeAsync(false);
    }

    private async Task OnAnchorKeyDown(KeyboardEventArgs args)
    {
        // Space/Enter open the popover without relying on fake div clicks.
        if (args.Key is "Enter" or " " or "Spacebar")
        {
            // Enter and Space toggle here as well as open, so pressing either on the anchor of an
            // open popover closes it.
            await Toggle();
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape" && IsOpen)
        {
            await Close();
        }
    }

    /// <summary>
    /// Focus runs after render because the popup element does not exist until the open render has
    /// been applied.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Popup focus takes priority; only one of the two pending requests is handled per render,
        // and each flag is cleared before awaiting.
        if (_focusPopupAfterRender)
        {
            _focusPopupAfterRender = false;
            await FocusAsync(_popup);
        }
        else if (_focusAnchorAfterRender)
        {
            _focusAnchorAfterRender = false;
            await FocusAsync(_anchor);
        }
    }

    private async Task FocusAsync(ElementReference element)
    {
        // Rendering under bUnit has no browser element to focus, so focus calls are skipped when
        // the runtime type comes from that library.
        if (JS.GetType().FullName?.StartsWith("Bunit.", StringComparison.Ordinal) == true)
        {
            return;
        }

        try
        {
            await element.FocusAsync();
        }
        catch (InvalidOperationException)
        {
            // The popup can close/remove itself before the focus queue runs.
        }
        catch (JSException)
        {
            // The element may no longer be in the DOM when the focus call reaches the browser.
        }
    }

    private string GetClasses()
    {
        var classes = new List<string> { "neo-popover" };
        // The enum name gives the CSS class, e.g. Bottom becomes "placement-bottom"; renaming enum
        // members changes the class.
        classes.Add("placement-" + Placement.ToString().ToLowerInvariant());
        if (IsOpen) { classes.Add("is-open"); }
        // A whitespace-only Class is dropped so no stray empty token joins the list.
        if (!string.IsNullOrWhiteSpace(Class)) { classes.Add(Class!); }
        return string.Join(" ", classes);
    }
}
