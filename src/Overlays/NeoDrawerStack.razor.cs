/*
 * Renders a right-side stack of drawer panels from a consumer-owned item list. Push, pop, replace
 * and close requests are turned into new lists sent back through ItemsChanged; Items itself is
 * never mutated as a list. OnParametersSet validates ids and marks the last visible item active.
 * BuildRenderTree draws only the top few layers, all at the active item's width, with the active
 * layer on top. Closing paths ask CanCloseAsync first, then report DrawerClosed per removed item
 * before SetItemsAsync emits ItemsChanged and OnDepthChanged. After each render,
 * OnAfterRenderAsync raises DrawerOpened once per newly active drawer and, in blocking modal mode,
 * moves a lazily imported JS focus trap onto the active section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Stack of right-side drawers that opens a new drawer on top of the previous one.
/// Consumer owns the items and receives every change through ItemsChanged.
/// </summary>
public class NeoDrawerStack : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Element reference filled by the capture on each rendered section; it is what the focus trap
    /// activates on and is copied to _trappedSectionRef once a trap call succeeds.
    /// </summary>
    private ElementReference _activeSectionRef;
    /// <summary>
    /// Section that currently holds the JS focus trap, passed to "replace" and "deactivate" so the
    /// module can release it.
    /// </summary>
    private ElementReference _trappedSectionRef;
    /// <summary>
    /// DrawerId last reported through DrawerOpened. Comparing against it keeps the event from
    /// firing on every render, and clearing it when closed or empty lets the same drawer be
    /// reported again later.
    /// </summary>
    private string _focusedDrawerId;
    /// <summary>
    /// Id of the drawer holding the trap, or null when none; null selects "activate" instead of
    /// "replace" in ActivateFocusTrapAsync.
    /// </summary>
    private string _trappedDrawerId;
    /// <summary>
    /// Set by PopAsync to the popped drawer's id, handed to the next trap replacement, and cleared
    /// after the next blocking-modal render.
    /// </summary>
    private string _restoreFocusDrawerId;
    /// <summary>
    /// JS module imported on first use by either CapturePushFocusAsync or ActivateFocusTrapAsync,
    /// then reused by every later call and disposed in DisposeAsync.
    /// </summary>
    private IJSObjectReference _overlayModule;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Parameter]
    public IReadOnlyList<NeoDrawerStackItem> Items { get; set; } = Array.Empty<NeoDrawerStackItem>();

    [Parameter]
    public EventCallback<IReadOnlyList<NeoDrawerStackItem>> ItemsChanged { get; set; }

    /// <summary>
    /// Clamped to 0..3 wherever it is read, so at most four sections are ever rendered.
    /// </summary>
    [Parameter]
    public int MaxVisibleLayers { get; set; } = 3;

    /// <summary>
    /// Enforced only by PushAsync; ReplaceAsync and consumer-supplied lists are not checked against
    /// it.
    /// </summary>
    [Parameter]
    public int MaxDepth { get; set; } = 4;

    /// <summary>
    /// Fallback stack width in pixels when Size matches none of the presets in GetDrawerWidth.
    /// </summary>
    [Parameter]
    public double Width { get; set; } = 480;

    [Parameter]
    public string Size { get; set; }

    /// <summary>
    /// Any value other than "Right", compared case-insensitively, makes OnParametersSet throw.
    /// </summary>
    [Parameter]
    public string Placement { get; set; } = "Right";

    /// <summary>
    /// Clamped to 24..40 pixels when written into the root style.
    /// </summary>
    [Parameter]
    public double LayerOffset { get; set; } = 32;

    [Parameter]
    public bool AllowPreviousEdgeClick { get; set; } = true;

    [Parameter]
    public bool PreserveState { get; set; } = true;

    /// <summary>
    /// When false, nothing is rendered and OnAfterRenderAsync releases any focus trap.
    /// </summary>
    [Parameter]
    public bool IsOpen { get; set; } = true;

    /// <summary>
    /// Counts every item, including layers hidden by MaxVisibleLayers.
    /// </summary>
    public int Depth => Items.Count;

    /// <summary>
    /// Number of inactive layers shown beneath the active one. Example: Depth 5 with
    /// MaxVisibleLayers 3 gives min(4, 3) = 3; Depth 1 gives 0.
    /// </summary>
    public int VisibleLayerCount => Math.Min(Math.Max(0, Depth - 1), Math.Clamp(MaxVisibleLayers, 0, 3));

    /// <summary>
    /// Top of the stack: the active item plus up to three below it, built as a new list on each
    /// access. Example: 6 items with MaxVisibleLayers 2 yields the last 3.
    /// </summary>
    private IReadOnlyList<NeoDrawerStackItem> VisibleItems => Items
        .TakeLast(Math.Clamp(MaxVisibleLayers, 0, 3) + 1)
        .ToList();

    [Parameter]
    public double PreviousDrawerVisibleWidth { get; set; } = 32;

    [Parameter]
    public NeoDrawerCloseBehavior CloseBehavior { get; set; } = NeoDrawerCloseBehavior.CascadeChildren;

    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    [Parameter]
    public bool CloseOnOverlayClick { get; set; } = true;

    [Parameter]
    public NeoDrawerPaneMode PaneMode { get; set; }

    [Parameter]
    public NeoDrawerScope Scope { get; set; }

    [Parameter]
    public bool AllowBackgroundInteraction { get; set; }

    /// <summary>
    /// Generated once per instance so several stacks on one page get distinct ids for the hidden
    /// description span and aria-describedby.
    /// </summary>
    private string DescriptionId { get; } = $"neo-drawer-stack-description-{Guid.NewGuid():N}";

    /// <summary>
    /// Given only to the active surface's title and referenced by the root's aria-labelledby.
    /// </summary>
    private string ActiveTitleId { get; } = $"neo-drawer-stack-title-{Guid.NewGuid():N}";

    /// <summary>
    /// Drives aria-modal, the focus trap in OnAfterRenderAsync, and matches the condition that
    /// renders the backdrop.
    /// </summary>
    private bool IsBlockingModal => PaneMode == NeoDrawerPaneMode.Modal && !AllowBackgroundInteraction;

    [Parameter]
    public bool BlockInactiveInteraction { get; set; } = true;

    [Parameter]
    public bool DimInactiveDrawers { get; set; } = true;

    /// <summary>
    /// Opacity of the layer directly below the active one; each deeper layer loses a further 0.03.
    /// </summary>
    [Parameter]
    public double InactiveDrawerOpacity { get; set; } = 0.98;

    /// <summary>
    /// Negative durations are written as 0ms in GetRootStyle.
    /// </summary>
    [Parameter]
    public TimeSpan AnimationDuration { get; set; } = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// Mapped to a CSS timing function by NormalizeEasing.
    /// </summary>
    [Parameter]
    public string AnimationEasing { get; set; } = "CubicEaseOut";

    [Parameter]
    public bool ReducedMotion { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> DrawerOpened { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnOpening { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnOpened { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnClosing { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnClosed { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnPushing { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnPushed { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnPopping { get; set; }

    [Parameter]
    public EventCallback<NeoDrawerStackItem> OnPopped { get; set; }

    /// <summary>
    /// Receives the count of the list just sent through ItemsChanged, even when the count did not
    /// change, as with ReplaceAsync.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnDepthChanged { get; set; }

    /// <summary>
    /// Raised once per removed item, before ItemsChanged delivers the shorter list.
    /// </summary>
    [Parameter]
    public EventCallback<NeoDrawerResult> DrawerClosed { get; set; }

    /// <summary>
    /// Raised only for items with unsaved changes; setting Cancel on the args aborts the whole
    /// close.
    /// </summary>
    [Parameter]
    public EventCallback<NeoDrawerCloseConfirmationEventArgs> CloseConfirmationRequested { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string Description { get; set; }

    /// <summary>
    /// Splatted onto the root element after the class and style attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    /// <summary>
    /// Runs on every parameter set, so an invalid list from the consumer throws at that point
    /// rather than at push time.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!string.Equals(Placement, "Right", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException($"{nameof(NeoDrawerStack)} sólo admite {nameof(Placement)}=\"Right\".");

        // Ordinal comparison: ids differing only in case count as distinct.
        HashSet<string> drawerIds = new(StringComparer.Ordinal);
        foreach (NeoDrawerStackItem item in Items)
        {
            if (String.IsNullOrWhiteSpace(item.DrawerId))
                throw new InvalidOperationException($"Cada {nameof(NeoDrawerStackItem)} debe tener un DrawerId no vacío.");
            if (!drawerIds.Add(item.DrawerId))
                throw new InvalidOperationException($"DrawerId duplicado en {nameof(NeoDrawerStack)}: '{item.DrawerId}'.");
        }

        // Only the last visible item gets IsActive true; every other item, hidden ones included,
        // is reset to false on the consumer's objects.
        NeoDrawerStackItem activeItem = VisibleItems.LastOrDefault();
        foreach (NeoDrawerStackItem item in Items)
            item.IsActive = ReferenceEquals(item, activeItem);
    }

    /// <summary>
    /// Runs after every render, not only the first, so focus follows each change of the top drawer.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!IsOpen)
        {
            _focusedDrawerId = null;
            await DeactivateFocusTrapAsync();
            return;
        }

        NeoDrawerStackItem activeItem = VisibleItems.LastOrDefault();
        if (activeItem is null)
        {
            _focusedDrawerId = null;
            await DeactivateFocusTrapAsync();
            return;
        }

        // DrawerOpened fires after the render that made a drawer active, including the first
        // render.
        if (activeItem.DrawerId != _focusedDrawerId)
        {
            _focusedDrawerId = activeItem.DrawerId;
            if (DrawerOpened.HasDelegate)
                await DrawerOpened.InvokeAsync(activeItem);
        }

        if (IsBlockingModal)
        {
            // Skipped when the active drawer already holds the trap, so repeated renders do not
            // re-run JS.
            if (_trappedDrawerId != activeItem.DrawerId)
                await ActivateFocusTrapAsync(activeItem.DrawerId, _restoreFocusDrawerId);
            // The restore id is consumed even when no trap call was needed, so it applies only to
            // the render right after a pop.
            _restoreFocusDrawerId = null;
        }
        else
        {
            // Non-blocking modes release the trap on each render; DeactivateFocusTrapAsync returns
            // early if the module was never loaded.
            await DeactivateFocusTrapAsync();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff the loop's repeated sections
    /// against the previous tree.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (IsOpen)
        {
        // A null or empty list renders nothing, which also keeps visibleItems[^1] below from
        // indexing an empty list.
        if (Items is not { Count: > 0 })
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "style", GetRootStyle());
        __builder.AddMultipleAttributes(3, AdditionalAttributes);
        // Keys pressed anywhere inside the root bubble to OnKeyDown; tabindex -1 lets the root
        // take focus without joining the tab order.
        __builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.AddAttribute(5, "tabindex", "-1");
        __builder.AddAttribute(6, "role", "dialog");
        __builder.AddAttribute(7, "aria-modal", IsBlockingModal ? "true" : null);
        // Exactly one of aria-labelledby and aria-label is emitted, depending on whether the
        // active item has a title.
        __builder.AddAttribute(8, "aria-labelledby", !String.IsNullOrWhiteSpace((VisibleItems.LastOrDefault()?.Title)) ? ActiveTitleId : null);
        __builder.AddAttribute(9, "aria-label", String.IsNullOrWhiteSpace((VisibleItems.LastOrDefault()?.Title)) ? "Panel lateral" : null);
        __builder.AddAttribute(10, "aria-describedby", !String.IsNullOrWhiteSpace(Description) ? DescriptionId : null);

        // Same condition as IsBlockingModal, so overlay clicks can only close the stack in
        // blocking modal mode.
        if (PaneMode == NeoDrawerPaneMode.Modal && !AllowBackgroundInteraction)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "neo-drawer-stack-backdrop");
            __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClick));
            __builder.AddAttribute(14, "role", "presentation");
            __builder.CloseElement(); // .neo-drawer-stack-backdrop
        }

        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "neo-drawer-stack-panels");

        // Cached because VisibleItems builds a new list on every access.
        IReadOnlyList<NeoDrawerStackItem> visibleItems = VisibleItems;

        /*
         * Las capas se pintan con z-index creciente, para que el panel activo (el último)
         * siempre quede encima y reciba los clicks. Todas las capas usan el ancho del panel
         * activo.
         *
         * Backdrop y focus trap siempre se mueven con el panel activo; las demás capas no
         * crean un segundo overlay ni robo de foco.
         */
        NeoDrawerStackItem renderedActiveItem = visibleItems[^1];
        // The active item's width bounds are computed once and reused for every inactive layer.
        double renderedActiveWidth = GetItemWidth(renderedActiveItem);
        double renderedActiveMinWidth = GetItemMinWidth(renderedActiveItem, renderedActiveWidth);
        double renderedActiveMaxWidth = GetItemMaxWidth(renderedActiveItem, renderedActiveWidth);

        for (int i = 0; i < visibleItems.Count; i++)
        {
            NeoDrawerStackItem item = visibleItems[i];
            // 0 for the active layer and counting up downward. Example: with 3 visible items, i =
            // 0 gives depth 2.
            int depthFromActive = visibleItems.Count - 1 - i;
            bool isActive = depthFromActive == 0;
            // Rising z-index keeps later items above earlier ones, with the active item highest.
            int zIndex = 10 + i;
            // Example: with InactiveDrawerOpacity 0.98, depth 1 gets 0.98 and depth 2 gets 0.95;
            // the active layer, or any layer with dimming off, gets 1.
            double inactiveOpacity = !isActive && DimInactiveDrawers
                ? Math.Clamp(InactiveDrawerOpacity - (depthFromActive - 1) * 0.03, 0, 1)
                : 1;
            // Every layer uses the active layer's width, so the stack does not change shape when
            // lower drawers have other sizes.
            double renderedItemWidth = renderedActiveWidth;
            double renderedItemMinWidth = isActive ? GetItemMinWidth(item, renderedItemWidth) : renderedActiveMinWidth;
            double renderedItemMaxWidth = isActive ? GetItemMaxWidth(item, renderedItemWidth) : renderedActiveMaxWidth;

            __builder.OpenElement(17, "section");
            __builder.AddAttribute(18, "class", GetItemClasses(item, isActive, depthFromActive));
            // Invariant formatting writes decimals with a dot regardless of culture, so 480.5
            // becomes "480.5px" and stays valid CSS.
            __builder.AddAttribute(19, "style", FormattableString.Invariant($"--neo-ds-depth:{depthFromActive};--neo-ds-width:{renderedItemWidth}px;--neo-ds-minwidth:{renderedItemMinWidth}px;--neo-ds-maxwidth:{renderedItemMaxWidth}px;z-index:{zIndex};opacity:{inactiveOpacity};"));
            __builder.AddAttribute(20, "aria-hidden", !isActive ? "true" : null);
            // A boolean value makes Blazor emit a bare inert attribute when true and omit it when
            // false.
            __builder.AddAttribute(21, "inert", !isActive);
            __builder.AddAttribute(22, "aria-label", string.IsNullOrWhiteSpace(item.Title) ? "Panel lateral" : item.Title);
            __builder.AddAttribute(23, "aria-describedby", isActive && !string.IsNullOrWhiteSpace(Description) ? DescriptionId : null);
            __builder.AddAttribute(24, "tabindex", isActive ? "-1" : null);
            // Keying by DrawerId keeps each section and its surface component matched to the same
            // drawer as items shift; OnParametersSet guarantees the keys are unique.
            __builder.SetKey(item.DrawerId);
            __builder.AddElementReferenceCapture(25, element => { _activeSectionRef = element; });

            /*
             * El contenido de cada capa lo provee su Content/FooterContent. NeoDrawerSurface se
             * encarga de la mecánica del drawer; esta sección sólo aporta el posicionamiento y
             * la profundidad.
             */
            __builder.OpenComponent<NeoDrawerSurface>(26);
            __builder.AddComponentParameter(27, "Title", item.Title);
            __builder.AddComponentParameter(28, "Subtitle", item.Subtitle);
            __builder.AddComponentParameter(29, "Icon", item.Icon);
            // Only the active surface carries the id referenced by the root's aria-labelledby.
            __builder.AddComponentParameter(30, "TitleId", isActive ? ActiveTitleId : null);
            // The dismiss button appears only on the active drawer and only when that drawer
            // allows closing.
            __builder.AddComponentParameter(31, "ShowDismiss", item.CanClose && isActive);
            __builder.AddComponentParameter(32, "DismissLabel", "Cerrar todo");
            // Dismiss closes the whole stack, not just this drawer, which matches its label.
            __builder.AddComponentParameter(33, "OnDismiss", EventCallback.Factory.Create(this, () => CloseAllAsync()));
            __builder.AddComponentParameter(34, "HeaderClass", "neo-drawer-stack-header");
            __builder.AddComponentParameter(35, "HeaderCopyClass", "neo-drawer-stack-header-copy");
            __builder.AddComponentParameter(36, "HeaderTextsClass", "neo-drawer-stack-header-texts");
            __builder.AddComponentParameter(37, "TitleClass", "neo-drawer-stack-title");
            __builder.AddComponentParameter(38, "SubtitleClass", "neo-drawer-stack-subtitle");
            __builder.AddComponentParameter(39, "IconClass", "neo-drawer-stack-icon");
            __builder.AddComponentParameter(40, "DismissClass", "neo-drawer-stack-dismiss");
            __builder.AddComponentParameter(41, "BodyClass", "neo-drawer-stack-body");
            __builder.AddComponentParameter(42, "FooterClass", "neo-drawer-stack-footer");
            __builder.AddComponentParameter(43, "ChildContent", item.Content);
            __builder.AddComponentParameter(44, "FooterContent", item.FooterContent);
            // The fragment captures this iteration's isActive, so only the active layer's header
            // can show the back button.
            __builder.AddAttribute(45, "HeaderNavigationContent", (RenderFragment)((navigation) => {
                    {
                        // CanPop guarantees at least two items, so Items[^2] below is the drawer
                        // directly beneath the active one.
                        if (isActive && CanPop())
                        {
                            navigation.OpenElement(46, "div");
                            navigation.AddAttribute(47, "class", "neo-drawer-stack-header-navigation");
                            navigation.OpenElement(48, "button");
                            navigation.AddAttribute(49, "class", "neo-drawer-stack-back");
                            navigation.AddAttribute(50, "type", "button");
                            navigation.AddAttribute(51, "aria-label", "Volver a " + Items[^2].Title);
                            navigation.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopAsync()));
                            navigation.OpenComponent<SolleVo.UiKit.Blazor.Components.Presentation.NeoIcon>(53);
                            navigation.AddComponentParameter(54, "Name", "arrow-left");
                            navigation.CloseComponent();
                            navigation.CloseElement(); // .neo-drawer-stack-back
                            navigation.CloseElement(); // .neo-drawer-stack-header-navigation
                        }

                    }
                }
            ));
            __builder.CloseComponent();

            if (isActive && !String.IsNullOrWhiteSpace(Description))
            {
                __builder.OpenElement(55, "span");
                __builder.AddAttribute(56, "id", DescriptionId);
                __builder.AddAttribute(57, "class", "neo-visually-hidden");
                __builder.AddContent(58, Description);
                __builder.CloseElement(); // span
            }

            __builder.CloseElement(); // .neo-drawer-stack-item
        }

        // A clickable strip that pops the active drawer, rendered only when there is a drawer to
        // return to.
        if (CanPop() && AllowPreviousEdgeClick)
        {
            __builder.OpenElement(59, "button");
            __builder.AddAttribute(60, "class", "neo-drawer-stack-previous-edge");
            __builder.AddAttribute(61, "type", "button");
            __builder.AddAttribute(62, "aria-label", "Volver a " + Items[^2].Title);
            __builder.AddAttribute(63, "title", "Volver a " + Items[^2].Title);
            __builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopAsync()));
            __builder.CloseElement();
        }

        __builder.CloseElement(); // .neo-drawer-stack-panels
        __builder.CloseElement(); // .neo-drawer-stack
        }
    }

    /// <summary>
    /// Reports DrawerClosed with IsCanceled false, unlike Escape.
    /// </summary>
    private async Task OnOverlayClick()
    {
        if (CloseOnOverlayClick)
            await CloseAllAsync();
    }

    private async Task OnKeyDown(KeyboardEventArgs args)
    {
        // Alt+ArrowLeft pops one level and returns so the Escape check below is not reached.
        if (args.AltKey && args.Key == "ArrowLeft" && CanPop())
        {
            await PopAsync();
            return;
        }

        if (!CloseOnEscape || args.Key != "Escape")
            return;

        // Escape closes the entire stack and marks the results as canceled.
        await CloseAllAsync(true);
    }

    /// <summary>
    /// Same rules as PopAsync: does nothing when only one drawer remains.
    /// </summary>
    public Task CloseActiveAsync(bool isCanceled = false)
    {
        return PopAsync(isCanceled);
    }

    /*
     * Navegación tipo stack:
     * el componente NO almacena estado; delega en la IReadOnlyList<NeoDrawerStackItem> que
     * posee el consumidor, vía ItemsChanged. De ese modo, las decisiones
     * (p.ej. cierre en cascada del submenú al salir de un drawer padre) quedan en manos
     * del consumidor.
     */

    public bool CanPop() => Items.Count > 1;

    /// <summary>
    /// Order of effects: validate, fill ParentDrawerId, record the focus origin in JS, raise
    /// OnOpening and OnPushing, send the longer list, then raise OnPushed and OnOpened. The last
    /// two fire once the consumer has been handed the list, before any render.
    /// </summary>
    public async Task PushAsync(NeoDrawerStackItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Checked against the current Items with ordinal string equality, matching the validation
        // in OnParametersSet.
        if (String.IsNullOrWhiteSpace(item.DrawerId) || Items.Any(existing => existing.DrawerId == item.DrawerId))
            throw new ArgumentException("El DrawerId debe ser único y no vacío.", nameof(item));
        // Example: with MaxDepth 4 and four items already stacked, a fifth push throws.
        if (Items.Count >= MaxDepth)
            throw new InvalidOperationException($"La pila admite como máximo {MaxDepth} drawers.");

        // An explicit parent is kept; otherwise the current top becomes the parent, which
        // CascadeChildren closing relies on. On an empty stack it stays null.
        item.ParentDrawerId ??= Items.LastOrDefault()?.DrawerId;
        // Runs before ItemsChanged so the element focused before the new drawer renders is what
        // gets recorded.
        await CapturePushFocusAsync(item.DrawerId, item.RestoreFocusTarget);
        await OnOpening.InvokeAsync(item);
        await OnPushing.InvokeAsync(item);
        await SetItemsAsync(Items.Append(item).ToArray());
        await OnPushed.InvokeAsync(item);
        await OnOpened.InvokeAsync(item);
    }

    public async Task PopAsync(bool isCanceled = false)
    {
        NeoDrawerStackItem active = Items.LastOrDefault();
        // Does nothing with zero or one item, or when the confirmation check refuses.
        if (active is null || !CanPop() || !await CanCloseAsync([active]))
            return;

        await OnPopping.InvokeAsync(active);
        await OnClosing.InvokeAsync(active);
        // Remembered so the next render's trap replacement knows which drawer focus is leaving.
        _restoreFocusDrawerId = active.DrawerId;
        await RequestItemsAsync(
            Items.Take(Items.Count - 1).ToArray(),
            [active],
            isCanceled);
        await OnPopped.InvokeAsync(active);
        await OnClosed.InvokeAsync(active);
    }

    /// <summary>
    /// Keeps the first item and closes all others, confirming from the top down; no popping or
    /// closing events are raised. With one item nothing happens.
    /// </summary>
    public async Task PopToRootAsync(bool isCanceled = false)
    {
        NeoDrawerStackItem[] closing = Items.Skip(1).ToArray();
        if (closing.Length > 0 && await CanCloseAsync(closing))
            await RequestItemsAsync(Items.Take(1).ToArray(), closing, isCanceled);
    }

    /// <summary>
    /// On an empty stack CanCloseAsync returns true, so an empty list is still sent through
    /// ItemsChanged.
    /// </summary>
    public async Task CloseAllAsync(bool isCanceled = false)
    {
        NeoDrawerStackItem[] closing = Items.ToArray();
        if (await CanCloseAsync(closing))
            await RequestItemsAsync([], closing, isCanceled);
    }

    public Task CloseAsync(bool isCanceled = false)
    {
        return CloseAllAsync(isCanceled);
    }

    /// <summary>
    /// Replacing the top confirms it through CanCloseAsync but skips the Opening and Pushing
    /// events. It also skips the DrawerId checks and the parent assignment that PushAsync does.
    /// DrawerClosed is still reported for the replaced item.
    /// </summary>
    public async Task ReplaceAsync(NeoDrawerStackItem item)
    {
        // An empty stack falls back to the full PushAsync path, with its checks and events.
        if (Items.Count == 0)
        {
            await PushAsync(item);
            return;
        }

        NeoDrawerStackItem replaced = Items[^1];
        // The new item takes the top position; if the consumer applies the list, OnParametersSet
        // rejects a blank or duplicate id.
        NeoDrawerStackItem[] next = Items.Take(Items.Count - 1).Append(item).ToArray();
        if (await CanCloseAsync([replaced]))
            await RequestItemsAsync(next, [replaced], false);
    }

    /// <summary>
    /// An unknown id is a no-op; the first item with an ordinally equal id is closed.
    /// </summary>
    public Task CloseAsync(string drawerId, bool isCanceled = false)
    {
        NeoDrawerStackItem item = Items.FirstOrDefault(candidate => candidate.DrawerId == drawerId);
        return item is null ? Task.CompletedTask : CloseItemAsync(item, isCanceled);
    }

    /// <summary>
    /// This is the only path that applies CloseBehavior. Every item that would close with the
    /// target is confirmed, not only the target.
    /// </summary>
    private async Task CloseItemAsync(NeoDrawerStackItem item, bool isCanceled)
    {
        // The index is looked up again after this await because Items may be replaced by a new
        // parameter set while confirmation is pending; if the item is gone, nothing closes.
        if (!await CanCloseAsync(GetItemsToClose(item, FindItemIndex(item))))
            return;

        int index = FindItemIndex(item);
        if (index < 0)
            return;

        IReadOnlyList<NeoDrawerStackItem> itemsToClose = GetItemsToClose(item, index);
        foreach (NeoDrawerStackItem closingItem in itemsToClose)
        {
            // DrawerClosed is raised here, which is why RequestItemsAsync is told below not to
            // report the same items again.
            await DrawerClosed.InvokeAsync(new NeoDrawerResult
            {
                DrawerId = closingItem.DrawerId,
                IsCanceled = isCanceled,
                Value = closingItem.Result
            });
        }

        // Reference set of closed items; the remaining items keep their original order.
        HashSet<NeoDrawerStackItem> closed = itemsToClose.ToHashSet();
        await RequestItemsAsync(Items.Where(candidate => !closed.Contains(candidate)).ToArray(), itemsToClose, isCanceled, false);
    }

    /// <summary>
    /// Reports DrawerClosed for each closed item in the given order, for example bottom first in
    /// CloseAllAsync, then hands the new list to SetItemsAsync.
    /// </summary>
    private async Task RequestItemsAsync(
        IReadOnlyList<NeoDrawerStackItem> nextItems,
        IReadOnlyList<NeoDrawerStackItem> closed,
        bool isCanceled,
        bool notifyClosed = true)
    {
        if (notifyClosed)
        {
            foreach (NeoDrawerStackItem item in closed)
            {
                await DrawerClosed.InvokeAsync(new NeoDrawerResult
                {
                    DrawerId = item.DrawerId,
                    IsCanceled = isCanceled,
                    Value = item.Result
                });
            }
        }

        await SetItemsAsync(nextItems);
    }

    /// <summary>
    /// The single point where the stack changes; it throws when ItemsChanged has no handler, so a
    /// stack without a bound handler cannot be modified.
    /// </summary>
    private async Task SetItemsAsync(IReadOnlyList<NeoDrawerStackItem> nextItems)
    {
        if (!ItemsChanged.HasDelegate)
            throw new InvalidOperationException($"{nameof(NeoDrawerStack)} requiere {nameof(ItemsChanged)} para modificar la pila.");

        await ItemsChanged.InvokeAsync(nextItems);
        await OnDepthChanged.InvokeAsync(nextItems.Count);
    }

    /// <summary>
    /// Checks run from the top of the stack downward. The first item that cannot close, lacks a
    /// handler, or is canceled stops the check, so later items are never asked. Every closing path
    /// goes through here.
    /// </summary>
    private async Task<bool> CanCloseAsync(IEnumerable<NeoDrawerStackItem> items)
    {
        // Items arrive in stack order, so reversing asks the top first. Example: closing [A, B, C]
        // asks C, then B; if B cancels, A is never asked.
        foreach (NeoDrawerStackItem item in items.Reverse())
        {
            // An item that disallows closing refuses outright, without asking for confirmation.
            if (!item.CanClose)
                return false;

            // Items with no unsaved changes pass without raising any event.
            if (!item.HasUnsavedChanges)
                continue;

            // Unsaved changes with no confirmation handler refuse the close.
            if (!CloseConfirmationRequested.HasDelegate)
                return false;

            NeoDrawerCloseConfirmationEventArgs args = new()
            {
                Item = item,
                Message = item.CloseConfirmationMessage
            };
            // The handler is awaited before Cancel is read, so it may decide asynchronously.
            await CloseConfirmationRequested.InvokeAsync(args);
            if (args.Cancel)
                return false;
        }

        return true;
    }

    /// <summary>
    /// All closes the whole stack whatever the target; ActiveOnly closes just the target even if it
    /// is not on top; the default cascade closes the target plus later items whose parent chain
    /// leads to it. Example: A, B(parent A), C(parent B), D(parent A), E(no parent); closing B
    /// yields B and C, closing A yields A, B, C and D.
    /// </summary>
    private IReadOnlyList<NeoDrawerStackItem> GetItemsToClose(NeoDrawerStackItem item, int index)
    {
        if (CloseBehavior == NeoDrawerCloseBehavior.All)
            return Items.ToArray();

        if (CloseBehavior == NeoDrawerCloseBehavior.ActiveOnly)
            return [item];

        HashSet<string> descendants = new(StringComparer.Ordinal) { item.DrawerId };
        List<NeoDrawerStackItem> closeItems = [item];
        // Only items above the target are scanned, so a child must sit later than its parent,
        // which the default parent assignment in PushAsync ensures.
        for (int i = index + 1; i < Items.Count; i++)
        {
            NeoDrawerStackItem candidate = Items[i];
            // A blank parent never matches, so unparented items survive any cascade.
            if (!String.IsNullOrWhiteSpace(candidate.ParentDrawerId) && descendants.Contains(candidate.ParentDrawerId))
            {
                descendants.Add(candidate.DrawerId);
                closeItems.Add(candidate);
            }
        }

        return closeItems;
    }

    /// <summary>
    /// Matches by reference, not DrawerId, so a different instance with the same id is not found.
    /// </summary>
    private int FindItemIndex(NeoDrawerStackItem item)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            if (ReferenceEquals(Items[i], item))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Example: PaneMode Modal with the default Scope and default flags yields "neo-drawer-stack
    /// mode-modal scope-content block-inactive-interaction dim-inactive".
    /// </summary>
    private string GetClasses()
    {
        List<string> classes = ["neo-drawer-stack"];
        classes.Add($"mode-{PaneMode.ToString().ToLowerInvariant()}");
        classes.Add($"scope-{NormalizeScope()}");

        if (AllowBackgroundInteraction)
            classes.Add("allow-background-interaction");
        if (ReducedMotion)
            classes.Add("reduced-motion");
        if (BlockInactiveInteraction)
            classes.Add("block-inactive-interaction");
        if (DimInactiveDrawers)
            classes.Add("dim-inactive");
        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    private string GetRootStyle()
    {
        // Pasamos el ancho del drawer como CSS-var (--neo-drawer-stack-width) junto con la animación.
        int durationMs = Math.Max(0, (int)AnimationDuration.TotalMilliseconds);
        string easingCss = NormalizeEasing(AnimationEasing);
        // Example: Width 480, LayerOffset 50 and the default animation give width 480px, offset
        // 40px, duration 200ms and easing cubic-bezier(0.2, 0, 0, 1).
        string rootStyle = FormattableString.Invariant($"--neo-drawer-stack-width:{GetDrawerWidth()}px;--neo-drawer-stack-configured-offset:{Math.Clamp(LayerOffset, 24, 40)}px;--neo-ds-anim-duration:{durationMs}ms;--neo-ds-anim-easing:{easingCss}");
        // Style is appended after a semicolon, so its declarations come later than the generated
        // ones.
        if (!string.IsNullOrWhiteSpace(Style))
            return rootStyle + ";" + Style;

        return rootStyle;
    }

    /// <summary>
    /// Mapea nombres de easing en TitleCase (<c>"CubicEaseOut"</c>) o kebab-case
    /// a CSS <c>transition-timing-function</c>; cualquier otro valor se usa tal cual.
    /// </summary>
    private static string NormalizeEasing(string easing) => (easing ?? string.Empty).Trim() switch
    {
        "CubicEaseOut" or "cubic-ease-out" or "" => "cubic-bezier(0.2, 0, 0, 1)",
        "CubicEaseIn" or "cubic-ease-in" => "cubic-bezier(0.2, 0, 1, 1)",
        "Linear" or "linear" => "linear",
        "Ease" or "ease" => "ease",
        var other => other
    };

    private double GetDrawerWidth()
    {
        // Hyphens and underscores are removed before matching, so "Extra-Large" becomes
        // "extralarge" and maps to 760; any unmatched value uses Width, and negatives clamp to 0.
        string size = (Size ?? string.Empty).Trim().ToLowerInvariant().Replace("-", string.Empty).Replace("_", string.Empty);
        double width = size switch
        {
            "320" or "320px" => 320,
            "592" or "592px" => 592,
            "940" or "940px" => 940,
            "small" => 360,
            "medium" => 480,
            "large" => 640,
            "extralarge" or "xl" => 760,
            _ => Width
        };

        return Math.Max(0, width);
    }

    /// <summary>
    /// Inactive layers get "is-inactive" only with BlockInactiveInteraction and a depth class only
    /// with dimming; every depth of 3 or more shares "depth-3".
    /// </summary>
    private string GetItemClasses(NeoDrawerStackItem item, bool isActive, int depthFromActive)
    {
        List<string> classes = ["neo-drawer-stack-item"];

        if (isActive)
        {
            classes.Add("is-active");
        }
        else
        {
            if (BlockInactiveInteraction) classes.Add("is-inactive");
            if (DimInactiveDrawers)
            {
                classes.Add(depthFromActive switch
                {
                    1 => "depth-1",
                    2 => "depth-2",
                    _ => "depth-3"
                });
            }
        }

        if (item.HasUnsavedChanges)
            classes.Add("has-unsaved-changes");

        return string.Join(" ", classes);
    }

    private double GetItemWidth(NeoDrawerStackItem item)
    {
        // Normalized first, but the blank check uses the raw value; a blank item Size falls back
        // to the stack-level width from GetDrawerWidth.
        string size = NormalizeSize(item.Size);
        if (string.IsNullOrWhiteSpace(item.Size))
            return GetDrawerWidth();

        // Fraction names pick the item's own MinWidth, Width or MaxWidth; unrecognized values
        // normalize to "fixed" and use item.Width. Example: "3/4" resolves to item.MaxWidth.
        double width = size switch
        {
            "quarter" => item.MinWidth,
            "half" => item.Width,
            "three-quarter" => item.MaxWidth,
            "small" => 320,
            "medium" => 592,
            "large" => 940,
            "full" => 960,
            _ => item.Width
        };

        return Math.Max(0, width);
    }

    /// <summary>
    /// Negative minimums become 0 and the minimum never exceeds the width. Example: MinWidth 600
    /// with width 480 gives 480.
    /// </summary>
    private static double GetItemMinWidth(NeoDrawerStackItem item, double width) => Math.Min(Math.Max(0, item.MinWidth), width);

    /// <summary>
    /// The maximum is never below the width. Example: MaxWidth 0 with width 480 gives 480.
    /// </summary>
    private static double GetItemMaxWidth(NeoDrawerStackItem item, double width) => Math.Max(Math.Max(0, item.MaxWidth), width);

    /// <summary>
    /// Underscores and spaces become hyphens before matching. Example: "Three_Quarters" becomes
    /// "three-quarters" and then "three-quarter".
    /// </summary>
    private static string NormalizeSize(string size) => (size ?? string.Empty).Trim().ToLowerInvariant().Replace("_", "-").Replace(" ", "-") switch
    {
        "quarter" or "1/4" or "25%" or "25" => "quarter",
        "half" or "1/2" or "50%" or "50" => "half",
        "three-quarter" or "3/4" or "75%" or "75" or "threequarter" or "threequarters" or "three-quarters" => "three-quarter",
        "small" or "320" or "320px" => "small",
        "medium" or "592" or "592px" => "medium",
        "large" or "940" or "940px" => "large",
        "full" or "100%" or "100" or "max" or "maximized" => "full",
        _ => "fixed"
    };

    /// <summary>
    /// Every scope other than Window is written as "content".
    /// </summary>
    private string NormalizeScope() => Scope switch
    {
        NeoDrawerScope.Window => "window",
        _ => "content"
    };

    /// <summary>
    /// Captura el elemento enfocado actual antes de push y lo pasa al módulo
    /// JS. El valor explícito <paramref name="restoreFocusTarget"/> (selector CSS)
    /// sobreescribe la captura automática.
    /// </summary>
    private async Task CapturePushFocusAsync(string drawerId, string restoreFocusTarget)
    {
        // Any exception, whether from the import or the call, is swallowed so the push still
        // proceeds.
        try
        {
            // Shared lazy import; whichever method runs first loads the module for both.
            if (_overlayModule is null)
                _overlayModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");

            await _overlayModule.InvokeVoidAsync(
                "capturePushOrigin",
                drawerId,
                restoreFocusTarget);
        }
        catch
        {
            // Best-effort focus preservation; no rompe el push.
        }
    }

    /// <summary>
    /// Activa el focus trap del drawer recién abierto mediante el módulo JS, o lo
    /// traslada desde el drawer que lo tenía. Se libera en
    /// <see cref="DeactivateFocusTrapAsync"/>.
    /// </summary>
    private async Task ActivateFocusTrapAsync(string drawerId, string restoreFocusDrawerId = null)
    {
        try
        {
            if (_overlayModule is null)
                _overlayModule = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");

            // With a trap already active, "replace" gets the old section, the new section and the
            // popped drawer's id for focus restore; otherwise "activate" starts a fresh trap.
            if (_trappedDrawerId is not null)
                await _overlayModule.InvokeVoidAsync("replace", _trappedSectionRef, _activeSectionRef, restoreFocusDrawerId);
            else
                await _overlayModule.InvokeVoidAsync("activate", _activeSectionRef);

            // Recorded only after the JS call succeeds; on failure _trappedDrawerId keeps its old
            // value, so the next render tries again.
            _trappedSectionRef = _activeSectionRef;
            _trappedDrawerId = drawerId;
        }
        catch
        {
            // Fallback: intentar el focus manual del propio drawer si el trap JS falla.
            try
            {
                // Direct focus on the active section when the JS trap cannot be set up.
                await _activeSectionRef.FocusAsync();
            }
            catch
            {
                // El elemento puede no existir todavía (drawer no montado) o ya haber
                // salido del DOM; es non-fatal.
            }
        }
    }

    private async Task DeactivateFocusTrapAsync()
    {
        // Cleared before anything can fail, so the next blocking render starts with "activate"
        // rather than "replace".
        _trappedDrawerId = null;

        // Without a loaded module no trap was ever set, so there is nothing to release.
        if (_overlayModule is null)
            return;

        try
        {
            await _overlayModule.InvokeVoidAsync("deactivate", _trappedSectionRef);
        }
        catch
        {
            // Best-effort disable; no bloquea.
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The trap is released before the module that owns it is disposed.
        await DeactivateFocusTrapAsync();

        if (_overlayModule is not null)
        {
            try
            {
                await _overlayModule.DisposeAsync();
            }
            catch
            {
                // Si el bundle JS no se cargó, no hay nada que liberar.
            }
        }
    }}
