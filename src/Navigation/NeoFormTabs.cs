/*
 * Shows a tab strip with one panel per item when there are two or more items, a plain wrapper for
 * a single item, and bare ChildContent for none. ActiveTabIdChanged.HasDelegate decides whether
 * the parent's ActiveTabId or a local field is the source. OnParametersSet copies ActiveTabId into
 * that field only when it first arrives or changes. ActiveId then skips disabled items and falls
 * back to the first enabled one. DOM ids join a per-instance GUID with a hex encoding of each item
 * id, and a single tablist keydown handler moves selection and focus through a lazily imported JS
 * module.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Selecciona una sola sección por formulario. Controlado cuando
/// se conecta <see cref="ActiveTabId"/> con <see cref="ActiveTabIdChanged"/> y
/// funciona sin padre para escenarios simples. Los
/// identificadores DOM de pestaña se generan defensivamente a partir del identificador
/// del item y no deben depender de su valor.
/// </summary>
public class NeoFormTabs : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    // Scope por instancia para que dos NeoFormTabs en la misma página no colisionen
    // en HTML id, aria-controls/aria-labelledby ni en la búsqueda DOM del JS helper.
    private readonly string _scopeId = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Captured only when the tablist renders, that is with two or more items; passed to every JS
    /// call.
    /// </summary>
    private ElementReference _tabList;
    /// <summary>
    /// Imported on first need by OnTabKeyDown or OnAfterRenderAsync and reused afterwards. While it
    /// stays null, DisposeAsync does nothing.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Local active id used whenever ActiveTabIdChanged has no delegate.
    /// </summary>
    private string? _uncontrolledActiveTabId;
    private string? _lastActiveTabId;
    private bool _hasActiveTabParameter;

    /// <summary>
    /// Pestañas visibles. Los elementos de navegación conservan los identificadores
    /// declarados, mientras los identificadores DOM usan un valor codificado.
    /// </summary>
    [Parameter] public IReadOnlyList<NeoFormTabItem>? Items { get; set; }

    /// <summary>
    /// Pestaña activa para escenarios controlados (two-way binding con
    /// <see cref="ActiveTabIdChanged"/>). Sin padre funciona localmente.
    /// </summary>
    [Parameter] public string? ActiveTabId { get; set; }
    [Parameter] public EventCallback<string> ActiveTabIdChanged { get; set; }

    /// <summary>
    /// Contenido explícito de la pestaña activa, útil para formularios declarativos
    /// cuando el item no define contenido propio.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Contenido generado a partir de cada item que no define contenido propio.
    /// </summary>
    [Parameter] public RenderFragment<NeoFormTabItem>? ContentTemplate { get; set; }

    /// <summary>Texto corto para lectores de pantalla; el predeterminado está en español.</summary>
    [Parameter] public string? AriaLabel { get; set; }

    /// <summary>
    /// Muestra una marca de error en la pestaña cuyo item tiene <c>HasError</c>. El
    /// predeterminado es <c>true</c>.
    /// </summary>
    [Parameter] public bool ShowErrorIndicator { get; set; } = true;

    /// <summary>Variante de tamaño; se aplica como clase <c>size-*</c>.</summary>
    [Parameter] public string Size { get; set; } = "Medium";

    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Null Items is treated as an empty list everywhere.
    /// </summary>
    private IReadOnlyList<NeoFormTabItem> EffectiveItems => Items ?? [];

    private string? RequestedActiveTabId =>
        ActiveTabIdChanged.HasDelegate ? ActiveTabId : _uncontrolledActiveTabId;

    /// <summary>
    /// A requested id that is missing or disabled falls back to the first enabled item. If every
    /// item is disabled the result is null, so no tab is selected and every panel is hidden.
    /// </summary>
    private string? ActiveId
    {
        get
        {
            if (!EffectiveItems.Any(i => i.Id == RequestedActiveTabId && !i.Disabled))
            {
                return EffectiveItems.FirstOrDefault(i => !i.Disabled)?.Id;
            }

            return RequestedActiveTabId;
        }
    }

    // Generación defensiva de IDs válidos en HTML (sin depender de contenido
    // arbitrario del id de negocio). Para navegación semántica, los
    // aria-controls/aria-labelledby coinciden por construcción.
    private string GetTabId(string id) => $"neo-form-tab-{_scopeId}-{EncodeId(id)}";

    private string GetPanelId(string id) => $"neo-form-panel-{_scopeId}-{EncodeId(id)}";

    /// <summary>
    /// Hex of the UTF-8 bytes, so any id, even one with spaces or quotes, yields only 0-9 and A-F.
    /// For example, "ab" becomes "6162", and its tab id becomes "neo-form-tab-{scope}-6162".
    /// </summary>
    private static string EncodeId(string id) =>
        Convert.ToHexString(Encoding.UTF8.GetBytes(id));

    /// <summary>
    /// Size "Medium" with Class null gives "size-medium"; blank entries are dropped so no stray
    /// separator appears.
    /// </summary>
    private string GetClasses() => string.Join(" ", new[] { $"size-{Size.ToLowerInvariant()}", Class }
        .Where(x => !string.IsNullOrWhiteSpace(x)));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (EffectiveItems.Count > 1)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "neo-form-tabs " + GetClasses());

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "neo-form-tabs-list");
            builder.AddAttribute(4, "role", "tablist");
            builder.AddAttribute(5, "aria-label", AriaLabel ?? "Secciones del formulario");
            // One handler on the tablist serves every tab and starts from the active tab rather
            // than from the event target.
            builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnTabKeyDown));
            builder.AddElementReferenceCapture(7, value => _tabList = value);
            foreach (var item in EffectiveItems)
            {
                var isActive = item.Id == ActiveId;
                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "id", GetTabId(item.Id));
                builder.AddAttribute(10, "class", "neo-form-tab");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "role", "tab");
                builder.AddAttribute(13, "aria-selected", isActive.ToString().ToLowerInvariant());
                builder.AddAttribute(14, "aria-controls", GetPanelId(item.Id));
                // Only the active tab is in the tab order.
                builder.AddAttribute(15, "tabindex", isActive ? 0 : -1);
                // A false boolean attribute is omitted from the DOM, so enabled tabs carry no
                // disabled attribute; the same applies to hidden on panels.
                builder.AddAttribute(16, "disabled", item.Disabled);
                builder.AddAttribute(17, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(item)));
                // Keying by item id keeps each tab's DOM node when items are reordered.
                builder.SetKey(item.Id);

                if (!string.IsNullOrWhiteSpace(item.Icon))
                {
                    builder.OpenComponent<NeoIcon>(18);
                    builder.AddComponentParameter(19, "Name", item.Icon);
                    builder.CloseComponent();
                }

                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "data-form-tab", item.Id);
                builder.AddContent(22, item.Label);
                builder.CloseElement();

                if (ShowErrorIndicator && item.HasError)
                {
                    builder.AddMarkupContent(23,
                        "<span class=\"neo-form-tab-error\" role=\"img\" aria-label=\"Contiene errores\"></span>");
                }

                builder.CloseElement();
            }
            builder.CloseElement();

            // Every panel is rendered and inactive ones are only hidden, so aria-controls always
            // points at an existing element and item content stays mounted across switches.
            foreach (var item in EffectiveItems)
            {
                var isActive = item.Id == ActiveId;
                builder.OpenElement(24, "section");
                builder.AddAttribute(25, "id", GetPanelId(item.Id));
                builder.AddAttribute(26, "class", "neo-form-tab-panel");
                builder.AddAttribute(27, "role", "tabpanel");
                builder.AddAttribute(28, "aria-labelledby", GetTabId(item.Id));
                builder.AddAttribute(29, "hidden", !isActive);
                builder.AddAttribute(30, "tabindex", "0");
                builder.SetKey(item.Id);

                // Content precedence per panel: the item's own Content, then ContentTemplate for
                // that item, then ChildContent. ChildContent goes only into the active panel
                // because it is not tied to any item.
                if (item.Content != null)
                {
                    builder.AddContent(31, item.Content);
                }
                else if (ContentTemplate != null)
                {
                    builder.AddContent(32, ContentTemplate(item));
                }
                else if (isActive && ChildContent != null)
                {
                    builder.AddContent(33, ChildContent);
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            return;
        }

        if (EffectiveItems.Count == 1)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "neo-form-tabs-single");
            // A single item gets no tab strip; the same precedence applies without any active
            // check.
            builder.AddContent(36, EffectiveItems[0].Content
                ?? (ContentTemplate != null ? ContentTemplate(EffectiveItems[0]) : ChildContent));
            builder.CloseElement();
            return;
        }

        // With no items, ChildContent is rendered bare.
        builder.AddContent(37, ChildContent);
    }

    protected override void OnParametersSet()
    {
        // Overwrites the local id only on the first call or when the parent's value changes, so a
        // rerender with the same value keeps a local click.
        if (!_hasActiveTabParameter || ActiveTabId != _lastActiveTabId)
        {
            _uncontrolledActiveTabId = ActiveTabId;
        }
        _lastActiveTabId = ActiveTabId;
        _hasActiveTabParameter = true;

        if (EffectiveItems.Count == 0)
        {
            return;
        }

        var requested = RequestedActiveTabId;
        if (EffectiveItems.Any(item => item.Id == requested && !item.Disabled))
        {
            return;
        }

        // The fallback is null when every item is disabled, and only uncontrolled mode stores it.
        var fallback = EffectiveItems.FirstOrDefault(item => !item.Disabled)?.Id;
        if (!ActiveTabIdChanged.HasDelegate)
        {
            _uncontrolledActiveTabId = fallback;
        }
    }

    private async Task SelectAsync(NeoFormTabItem item)
    {
        // && binds tighter than ||, so a disabled tab never selects, and an enabled tab is skipped
        // only when it is both shown and requested. A tab shown only as the fallback is therefore
        // committed when clicked.
        if (item.Disabled || item.Id == ActiveId && item.Id == RequestedActiveTabId)
        {
            return;
        }

        if (ActiveTabIdChanged.HasDelegate)
        {
            await ActiveTabIdChanged.InvokeAsync(item.Id);
        }
        else
        {
            _uncontrolledActiveTabId = item.Id;
        }
    }

    private async Task OnTabKeyDown(KeyboardEventArgs args)
    {
        // Navigation runs over enabled tabs only; with fewer than two there is nowhere to move.
        // With two or more, ActiveId is always an enabled id, so current is found.
        var enabled = EffectiveItems.Where(i => !i.Disabled).ToList();
        if (enabled.Count < 2)
        {
            return;
        }

        var current = enabled.FindIndex(i => i.Id == ActiveId);
        // For example, with enabled A, B, C and C active, ArrowRight gives (2+1+3)%3 = 0, which is
        // A; Home and End jump to the ends, and other keys give -1.
        var target = args.Key switch
        {
            "ArrowRight" => (current + 1 + enabled.Count) % enabled.Count,
            "ArrowLeft" => (current - 1 + enabled.Count) % enabled.Count,
            "Home" => 0,
            "End" => enabled.Count - 1,
            _ => -1
        };

        if (target < 0)
        {
            return;
        }

        var next = enabled[target];
        await SelectAsync(next);
        try
        {
            _module ??=
                await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            // Focus targets the tab's generated DOM id after selection; JSException is swallowed,
            // so only the focus move is lost.
            await _module.InvokeVoidAsync("focusFormTab", _tabList, GetTabId(next.Id));
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Runs after every render while the tablist exists; with fewer than two items there is no
    /// _tabList to register.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (EffectiveItems.Count < 2)
        {
            return;
        }

        try
        {
            _module ??=
                await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            await _module.InvokeVoidAsync("setHandledKeyboardDefaults", _tabList,
                new[] { "ArrowRight", "ArrowLeft", "Home", "End" });
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Does nothing if no module was imported. Otherwise it removes the key handling set for
    /// _tabList and releases the module; JSDisconnectedException covers a connection already closed
    /// during teardown.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is null)
        {
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("removeHandledKeyboardDefaults", _tabList);
            await _module.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
