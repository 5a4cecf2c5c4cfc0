/*
 * Renders a vertical list of form-group buttons and a collapse toggle. Both the selected group and
 * the collapsed state can be driven by a parent through a value/Changed parameter pair, or kept in
 * local fields when no Changed delegate is wired. OnParametersSet copies incoming values into the
 * local fields only when they first arrive or change. The Requested and Effective properties then
 * decide, on each read, which source wins, falling back to the first item when the requested key
 * is absent. Clicks and arrow keys both go through SelectAsync, and a lazily imported JS module is
 * shared by keyboard focus, per-render key setup and disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Grupos verticales de primer nivel para un formulario largo. Controlado cuando
/// se conecta <see cref="SelectedKey"/> con <see cref="SelectedKeyChanged"/> y
/// funciona sin padre para escenarios simples. El elemento visual activo siempre
/// muestra el grupo resuelto.
/// </summary>
public class NeoFormNav : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Captured from the rendered nav element and handed to every JS module call, including the
    /// removal in DisposeAsync.
    /// </summary>
    private ElementReference _nav;
    /// <summary>
    /// Imported on first need by either OnKeyDownAsync or OnAfterRenderAsync, then reused. It stays
    /// null if no import succeeded, which lets DisposeAsync skip cleanup.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Local selection used whenever SelectedKeyChanged has no delegate; seeded from SelectedKey by
    /// OnParametersSet and then changed by clicks or keys.
    /// </summary>
    private string? _uncontrolledSelectedKey;
    /// <summary>
    /// Keys of items whose image raised onerror; those items stop rendering an img for the life of
    /// this instance. Ordinal comparison matches the == key checks used elsewhere.
    /// </summary>
    private readonly HashSet<string> _failedIcons = new(StringComparer.Ordinal);
    /// <summary>
    /// Together with _hasSelectedKeyParameter, this lets OnParametersSet tell a first or changed
    /// SelectedKey from a repeated one.
    /// </summary>
    private string? _lastSelectedKey;
    private bool _hasSelectedKeyParameter;

    /// <summary>Grupos visibles. Las claves deben ser únicas y representar grupos, no campos.</summary>
    [Parameter] public IReadOnlyList<NeoFormNavItem>? Items { get; set; }

    /// <summary>
    /// Grupo activo para escenarios controlados (two-way binding con
    /// <see cref="SelectedKeyChanged"/>). Sin padre, los clics conservan el grupo local.
    /// </summary>
    [Parameter] public string? SelectedKey { get; set; }
    [Parameter] public EventCallback<string> SelectedKeyChanged { get; set; }

    /// <summary>
    /// Indica si el panel está colapsado a iconos. Con two-way binding
    /// (<see cref="IsCollapsedChanged"/>) el padre conserva el estado; si no, el
    /// componente usa estado local y no requiere ningún wiring para funcionar.
    /// </summary>
    [Parameter] public bool IsCollapsed { get; set; }
    [Parameter] public EventCallback<bool> IsCollapsedChanged { get; set; }

    /// <summary>Muestra la insignia compacta de error/completitud. Su valor predeterminado es <c>true</c>.</summary>
    [Parameter] public bool ShowCompletion { get; set; } = true;

    /// <summary>Texto corto que identifica la navegación; el predeterminado está en español.</summary>
    [Parameter] public string? AriaLabel { get; set; }

    /// <summary>
    /// Controlled mode is detected on every read from SelectedKeyChanged.HasDelegate, so the source
    /// follows whether the parent currently binds the callback.
    /// </summary>
    private string? RequestedSelectedKey =>
        SelectedKeyChanged.HasDelegate ? SelectedKey : _uncontrolledSelectedKey;

    /// <summary>
    /// The key actually shown as selected is the requested key if some item has it, otherwise the
    /// first item's key, or null when Items is null or empty. For example, items "a" and "b" with
    /// requested "z" give "a".
    /// </summary>
    private string? EffectiveSelectedKey
    {
        get
        {
            if (Items?.Any(i => i.Key == RequestedSelectedKey) != true)
            {
                return Items?.FirstOrDefault()?.Key;
            }

            return RequestedSelectedKey;
        }
    }

    /// <summary>
    /// Same controlled-or-local choice as RequestedSelectedKey, keyed on IsCollapsedChanged.
    /// </summary>
    private bool EffectiveIsCollapsed =>
        IsCollapsedChanged.HasDelegate ? IsCollapsed : _uncontrolledCollapsed;
    private bool _uncontrolledCollapsed;
    /// <summary>
    /// Mirrors _lastSelectedKey and _hasSelectedKeyParameter for IsCollapsed.
    /// </summary>
    private bool _lastCollapsed;
    private bool _hasCollapsedParameter;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no items nothing renders, not even the collapse button, and _nav is never captured.
        if (Items is not { Count: > 0 })
        {
            return;
        }

        builder.OpenElement(0, "nav");
        // When expanded, appending null leaves "neo-form-nav " with a trailing space, which class
        // lists ignore.
        builder.AddAttribute(1, "class", "neo-form-nav " + (EffectiveIsCollapsed ? "is-collapsed" : null));
        builder.AddAttribute(2, "aria-label", AriaLabel ?? "Grupos del formulario");
        builder.AddElementReferenceCapture(3, value => _nav = value);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-form-nav-items");
        foreach (var item in Items)
        {
            // Compared against the resolved key, so a stale requested key still highlights the
            // first item.
            var isSelected = item.Key == EffectiveSelectedKey;
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "neo-form-nav-item " + (isSelected ? "is-selected" : null));
            builder.AddAttribute(9, "aria-current", isSelected ? "step" : null);
            // Label and title appear only when collapsed, because the text spans are not rendered
            // then and the icon span is aria-hidden, so the button would otherwise have no name.
            builder.AddAttribute(10, "aria-label", EffectiveIsCollapsed ? GetAccessibleLabel(item) : null);
            builder.AddAttribute(11, "title", EffectiveIsCollapsed ? GetAccessibleLabel(item) : null);
            // Roving tabindex: only the selected button is in the tab order, and arrow keys reach
            // the rest.
            builder.AddAttribute(12, "tabindex", isSelected ? 0 : -1);
            builder.AddAttribute(13, "aria-controls", item.PanelId);
            builder.AddAttribute(14, "data-nav-key", item.Key);
            // The lambda captures this iteration's item, so each button selects its own key.
            builder.AddAttribute(15, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(item.Key)));
            builder.AddAttribute(16, "onkeydown",
                EventCallback.Factory.Create<KeyboardEventArgs>(this, args => OnKeyDownAsync(args, item.Key)));
            // Keying by item.Key lets the diff keep each button's DOM node when items are
            // reordered; duplicate sibling keys make the renderer throw.
            builder.SetKey(item.Key);

            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "neo-form-nav-icon");
            builder.AddAttribute(19, "aria-hidden", "true");
            // The img path runs only for a URL that ResolveIconUrl accepts and that has not failed
            // before. A named icon goes to NeoIcon only when no IconUrl is set and Icon does not
            // look like a URL, so a rejected or failed URL leaves the span empty.
            var iconUrl = ResolveIconUrl(item);
            if (iconUrl != null && !_failedIcons.Contains(item.Key))
            {
                builder.OpenElement(20, "img");
                builder.AddAttribute(21, "src", iconUrl);
                builder.AddAttribute(22, "alt", "");
                // Records the key. Because the callback targets this component, it rerenders and
                // the img is dropped.
                builder.AddAttribute(23, "onerror",
                    EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this,
                        _ => MarkIconFailed(item.Key)));
                builder.CloseElement();
            }
            else if (item.IconUrl == null && !string.IsNullOrWhiteSpace(item.Icon) && !LooksLikeUrl(item.Icon))
            {
                builder.OpenComponent<NeoIcon>(24);
                builder.AddComponentParameter(25, "Name", item.Icon);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Text spans are left out entirely in collapsed mode rather than hidden.
            if (!EffectiveIsCollapsed)
            {
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "neo-form-nav-copy");
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "neo-form-nav-text");
                builder.AddContent(30, item.Text);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(item.SecondaryText))
                {
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "neo-form-nav-secondary");
                    builder.AddContent(33, item.SecondaryText);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The error badge takes precedence over the completion badge, and ShowCompletion false
            // hides both.
            if (ShowCompletion && item.HasError)
            {
                builder.AddMarkupContent(34,
                    "<span class=\"neo-form-nav-state has-error\" role=\"img\" aria-label=\"Tiene errores\"></span>");
            }
            else if (ShowCompletion && item.IsComplete)
            {
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "neo-form-nav-state is-complete");
                builder.AddAttribute(37, "role", "img");
                builder.AddAttribute(38, "aria-label", "Completado");
                builder.OpenComponent<NeoIcon>(39);
                builder.AddComponentParameter(40, "Name", "checkmark");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "class", "neo-form-nav-collapse");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "aria-label", EffectiveIsCollapsed ? "Expandir grupos" : "Contraer grupos");
        // bool.ToString gives "True" or "False", lowered to the "true"/"false" values ARIA uses.
        builder.AddAttribute(46, "aria-expanded", (!EffectiveIsCollapsed).ToString().ToLowerInvariant());
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapsedAsync));
        builder.OpenComponent<NeoIcon>(48);
        builder.AddComponentParameter(49, "Name", EffectiveIsCollapsed ? "chevron-right" : "chevron-left");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Preserve a parent selection while ignoring rerenders that only recreate
        // the same parameter value. A value change represents an explicit dynamic
        // command and wins over local two-way state.
        if (!_hasSelectedKeyParameter || SelectedKey != _lastSelectedKey)
        {
            _uncontrolledSelectedKey = SelectedKey;
        }
        _lastSelectedKey = SelectedKey;
        _hasSelectedKeyParameter = true;

        // Same first-or-changed rule for IsCollapsed, so a parent rerender with an unchanged value
        // does not undo a local toggle.
        if (!_hasCollapsedParameter || IsCollapsed != _lastCollapsed)
        {
            _uncontrolledCollapsed = IsCollapsed;
        }
        _lastCollapsed = IsCollapsed;
        _hasCollapsedParameter = true;

        if (Items is not { Count: > 0 })
        {
            return;
        }

        // If the requested key names no item, uncontrolled mode pins the local key to the first
        // item. In controlled mode nothing is written and EffectiveSelectedKey covers the gap at
        // render time.
        var requested = RequestedSelectedKey;
        if (Items.Any(item => item.Key == requested))
        {
            return;
        }

        var fallback = Items[0].Key;
        if (!SelectedKeyChanged.HasDelegate)
        {
            _uncontrolledSelectedKey = fallback;
        }
    }

    private async Task SelectAsync(string key)
    {
        // Returns early only when the key is both displayed and requested. For example, if
        // requested "z" is missing, "a" is shown; clicking "a" still proceeds because "a" differs
        // from "z", which makes the fallback an explicit selection.
        if (key == EffectiveSelectedKey && key == RequestedSelectedKey)
        {
            return;
        }

        if (SelectedKeyChanged.HasDelegate)
        {
            // In controlled mode the visible selection changes only once the parent passes the new
            // SelectedKey back.
            await SelectedKeyChanged.InvokeAsync(key);
        }
        else
        {
            _uncontrolledSelectedKey = key;
        }
    }

    private async Task OnKeyDownAsync(KeyboardEventArgs args, string currentKey)
    {
        // Builds keys from Items at keypress time, not from the rendered list.
        var keys = Items?.Select(i => i.Key).ToList() ?? [];
        if (keys.Count == 0)
        {
            return;
        }
       

        // Wrap-around arithmetic: with three keys and current 2, ArrowDown gives (2+1+3)%3 = 0;
        // with current 0, ArrowUp gives (0-1+3)%3 = 2. Any other key yields -1 and is ignored.
        var current = keys.IndexOf(currentKey);
        var target = args.Key switch
        {
            "ArrowDown" => (current + 1 + keys.Count) % keys.Count,
            "ArrowUp" => (current - 1 + keys.Count) % keys.Count,
            "Home" => 0,
            "End" => keys.Count - 1,
            _ => -1
        };

        if (target < 0 || keys.Count == 0)
        {
            return;
        }

        // Selection happens before the focus call, which receives the nav element and the target
        // key. JSException is swallowed, so a failed import or call loses only the focus move, not
        // the selection.
        await SelectAsync(keys[target]);
        try
        {
            _module ??=
                await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            await _module.InvokeVoidAsync("focusNavigationItem", _nav, keys[target]);
        }
        catch (JSException)
        {
        }
    }

    private async Task ToggleCollapsedAsync()
    {
        var next = !EffectiveIsCollapsed;
        if (IsCollapsedChanged.HasDelegate)
        {
            await IsCollapsedChanged.InvokeAsync(next);
        }
        else
        {
            _uncontrolledCollapsed = next;
        }
    }

    /// <summary>
    /// Runs after every render, not only the first, passing the current nav element and the four
    /// keys OnKeyDownAsync handles to setHandledKeyboardDefaults; JS failures are ignored.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Items is not { Count: > 0 })
        {
            return;
        }

        try
        {
            _module ??=
                await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            await _module.InvokeVoidAsync("setHandledKeyboardDefaults", _nav,
                new[] { "ArrowDown", "ArrowUp", "Home", "End" });
        }
        catch (JSException)
        {
        }
    }

    // Etiqueta descriptiva para lectores de pantalla.
    private string GetAccessibleLabel(NeoFormNavItem item) =>
        string.IsNullOrWhiteSpace(item.SecondaryText) ? item.Text : $"{item.Text}, {item.SecondaryText}";

    private void MarkIconFailed(string key) =>
        _failedIcons.Add(key);

    /// <summary>
    /// Any value with a slash, an http(s) prefix or an image extension counts as a URL. For
    /// example, "check" is treated as an icon name, while "icons/check" and "check.svg" are treated
    /// as URLs.
    /// </summary>
    private static bool LooksLikeUrl(string? value) =>
        value?.Contains('/') == true
        || value?.StartsWith("http://", StringComparison.OrdinalIgnoreCase) == true
        || value?.StartsWith("https://", StringComparison.OrdinalIgnoreCase) == true
        || HasImageExtension(value);

    /// <summary>
    /// Returns the URL to render, or null. IconUrl wins over Icon, and Icon is used only when
    /// LooksLikeUrl accepts it.
    /// </summary>
    private static string? ResolveIconUrl(NeoFormNavItem item)
    {
        var value = item.IconUrl ?? (LooksLikeUrl(item.Icon) ? item.Icon : null);
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        if (!value.StartsWith("/", StringComparison.Ordinal)
            && Uri.TryCreate(value, UriKind.Absolute, out var absolute))
        {
            return absolute.Scheme is "http" or "https" ? value : null;
        }

        // Rejects protocol-relative "//host/x", any backslash and any whitespace before a relative
        // path is accepted.
        if (value.StartsWith("//", StringComparison.Ordinal)
            || value.Contains('\\')
            || value.Any(char.IsWhiteSpace))
        {
            return null;
        }

        // Remaining relative values need a slash or an image extension: "icons/a.svg" passes by
        // its slash and "a.svg" by its extension, while "a" gives null.
        return value.StartsWith("/", StringComparison.Ordinal)
            || value.StartsWith("./", StringComparison.Ordinal)
            || value.StartsWith("../", StringComparison.Ordinal)
            || value.Contains('/')
            || HasImageExtension(value)
            ? value
            : null;
    }

    /// <summary>
    /// Case-insensitive suffix check, so "A.SVG" matches but "a.svg?v=2" does not.
    /// </summary>
    private static bool HasImageExtension(string? value) =>
        value != null
        && (value.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
            || value.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
            || value.EndsWith(".webp", StringComparison.OrdinalIgnoreCase)
            || value.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
            || value.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Without an imported module there is nothing to undo. Otherwise it removes the key handling
    /// set for _nav and releases the module; JSDisconnectedException covers a connection already
    /// gone during teardown.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is null)
        {
            return;
        }

        try
        {
            await _module.InvokeVoidAsync("removeHandledKeyboardDefaults", _nav);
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
