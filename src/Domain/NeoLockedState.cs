using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Domain;

/// <summary>
/// Wraps recipe content and applies the visual lock-state contract around it.
/// The disabled fieldset is complemented by a capture-phase browser interaction guard through a JS-interop module.
/// </summary>
public class NeoLockedState : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    private ElementReference _lockedContent;
    private IJSObjectReference? _module;
    private bool _interactionGuardActive;

    /// <summary>
    /// Resource-level lock state. Kept static because this value is resolved by the business implementation
    /// before rendering and does not pretend to be a silent form-level security boundary.
    /// </summary>
    [Parameter] public bool IsLocked { get; set; }

    /// <summary>
    /// Allows a parent recipe to propagate its lock state to nested tabs, dialogs or panels.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")] public bool InheritedLocked { get; set; }

    /// <summary>
    /// Human-readable reason shown in the locked banner.
    /// </summary>
    [Parameter] public string? Reason { get; set; }

    /// <summary>
    /// System, workflow or actor that owns the current lock when that information is known.
    /// </summary>
    [Parameter] public string? BlockedBy { get; set; }

    /// <summary>
    /// Permission, policy or scenario that must be changed for edition to be enabled.
    /// </summary>
    [Parameter] public string? RequiredPermission { get; set; }

    /// <summary>
    /// Optional guidance describing how the user can resolve the current lock state.
    /// </summary>
    [Parameter] public string? ResolutionHint { get; set; }

    /// <summary>
    /// Fluent UI message intent used by the rendered lock banner.
    /// </summary>
    [Parameter] public MessageIntent Intent { get; set; } = MessageIntent.Warning;

    /// <summary>
    /// Shows or hides the banner while preserving the disabled content boundary.
    /// </summary>
    [Parameter] public bool ShowBanner { get; set; } = true;

    /// <summary>
    /// Protected recipe content. It must use non-editable presentation components internally.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Either the component's own parameter or a lock cascaded from an enclosing NeoLockedState
    /// locks the content, so a nested instance can never unlock what a parent has locked.
    /// </summary>
    private bool EffectiveLocked => IsLocked || InheritedLocked;

    private string ResolvedReason =>
        string.IsNullOrWhiteSpace(Reason)
            ? "Este registro no se puede editar en su estado actual."
            : Reason;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Re-cascades the effective lock under the same name that InheritedLocked reads, so nested
        // instances see the combined value rather than only this instance's parameter.
        builder.OpenComponent<CascadingValue<bool>>(0);
        builder.AddComponentParameter(1, nameof(CascadingValue<bool>.Name), "NeoLocked");
        builder.AddComponentParameter(2, nameof(CascadingValue<bool>.Value), EffectiveLocked);
        // IsFixed must stay false; the lock can change between renders and descendants have to
        // re-render when it does.
        builder.AddComponentParameter(3, nameof(CascadingValue<bool>.IsFixed), false);
        builder.AddComponentParameter(4, nameof(CascadingValue<bool>.ChildContent), (RenderFragment)BuildLockedContent);
        builder.CloseComponent();
    }

    private void BuildLockedContent(RenderTreeBuilder builder)
    {
        // When unlocked, the content renders bare, with no section, banner or fieldset, so nothing
        // here affects markup or styling.
        if (!EffectiveLocked)
        {
            // Sequence 35 differs from 34 in the locked branch, so the diff treats the two
            // positions of ChildContent as distinct frames when the lock toggles.
            builder.AddContent(35, ChildContent);
            return;
        }

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", "neo-locked-state");
        builder.AddAttribute(7, "aria-label", "Edición bloqueada");
        // The banner appears only for a lock set on this instance; a purely inherited lock
        // disables the content silently, leaving the explanation to the ancestor that owns the
        // lock.
        if (ShowBanner && IsLocked)
        {
            builder.OpenComponent<NeoInlineMessage>(8);
            builder.AddComponentParameter(9, "Intent", Intent);
            builder.AddComponentParameter(10, "Title", "Edición bloqueada");
            builder.AddComponentParameter(11, "Class", "neo-locked-state-banner");
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildBannerContent);
            builder.CloseComponent();
        }
        builder.OpenElement(29, "fieldset");
        builder.AddAttribute(30, "class", "neo-locked-state-content");
        // A disabled fieldset disables every native form control inside it; custom or non-form
        // elements are not covered, which is why the JS guard is added after render.
        builder.AddAttribute(31, "disabled");
        builder.AddAttribute(32, "aria-disabled", "true");
        // This reference is what the JS guard attaches to; it is only captured when locked, so
        // guard calls must not run while unlocked.
        builder.AddElementReferenceCapture(33, value => _lockedContent = value);
        builder.AddContent(34, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildBannerContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "neo-locked-state-copy");
        builder.AddAttribute(15, "role", "status");
        builder.OpenElement(16, "span");
        builder.AddContent(17, ResolvedReason);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(RequiredPermission))
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "neo-locked-state-detail");
            builder.AddContent(20, "Permiso requerido: ");
            builder.AddContent(21, RequiredPermission);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(BlockedBy))
        {
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "neo-locked-state-detail");
            builder.AddContent(24, "Origen: ");
            builder.AddContent(25, BlockedBy);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(ResolutionHint))
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "neo-locked-state-resolution");
            builder.AddContent(28, ResolutionHint);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Removes the guard as soon as the lock clears, before the next render drops the fieldset
        // the guard was attached to.
        if (_interactionGuardActive && !EffectiveLocked)
            await RemoveInteractionGuardAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Installs the guard at most once per lock period; the flag is reset only by
        // RemoveInteractionGuardAsync, so a later re-lock installs it again.
        if (!EffectiveLocked || _interactionGuardActive)
            return;

        try
        {
            // The module is imported lazily and reused for every later lock and for disposal.
            _module ??= await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            await _module.InvokeVoidAsync("setInteractionGuard", _lockedContent);
            // The flag is set only after a successful call, so a failed attempt is retried on the
            // next render.
            _interactionGuardActive = true;
        }
        catch (JSException)
        {
            // The fieldset still communicates non-editability; direct pointer/focus suppression is unavailable.
        }
    }

    private async Task RemoveInteractionGuardAsync()
    {
        // No module means the guard was never installed, so there is nothing to remove.
        if (_module is null) return;
        try { await _module.InvokeVoidAsync("removeInteractionGuard", _lockedContent); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        // The flag is cleared even if the JS call failed, so a later lock can try again.
        _interactionGuardActive = false;
    }

    public async ValueTask DisposeAsync()
    {
        // The guard is removed before the module is disposed, because removal needs the module
        // reference.
        await RemoveInteractionGuardAsync();
        if (_module is null) return;
        try { await _module.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }
}
