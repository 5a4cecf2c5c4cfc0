using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Árbol jerárquico reutilizable para menús dinámicos con soporte de iconos, badges,
/// expansión colapsable y propagación de eventos.
/// </summary>
public partial class NeoTreeView : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    #region Parameters

    /// <summary>Título del árbol.</summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>Elementos de nivel raíz.</summary>
    [Parameter]
    public List<NeoTreeViewItemData>? Items { get; set; }

    /// <summary>Elemento actualmente seleccionado.</summary>
    [Parameter]
    public NeoTreeViewItemData? SelectedItem { get; set; }

    /// <summary>Evento al seleccionar un elemento.</summary>
    [Parameter]
    public EventCallback<NeoTreeViewItemData> SelectedItemChanged { get; set; }

    /// <summary>Elementos seleccionados (en modo multiselección).</summary>
    [Parameter]
    public List<NeoTreeViewItemData>? MultiselectedItems { get; set; }

    /// <summary>Evento cuando cambia la multiselección.</summary>
    [Parameter]
    public EventCallback<List<NeoTreeViewItemData>> MultiselectedItemsChanged { get; set; }

    /// <summary>Modo de selección: ninguno, único o múltiple.</summary>
    [Parameter]
    public TreeViewSelectionMode SelectionMode { get; set; } = TreeViewSelectionMode.Single;

    /// <summary>Mostrar iconos junto a los elementos.</summary>
    [Parameter]
    public bool ShowIcons { get; set; }

    /// <summary>Mostrar badges junto a los elementos.</summary>
    [Parameter]
    public bool ShowBadges { get; set; }

    /// <summary>Tamaño del árbol.</summary>
    [Parameter]
    public TreeViewSize Size { get; set; }

    /// <summary>Modo de expansión: múltiple o exclusiva.</summary>
    [Parameter]
    public TreeViewExpandMode ExpandMode { get; set; } = TreeViewExpandMode.Multiple;

    /// <summary>Template para acciones del ítem (botones, toggles, etc.).</summary>
    [Parameter]
    public RenderFragment<NeoTreeViewItemData>? ItemActions { get; set; }

    /// <summary>Contenido hijo adicional.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Estilos inline.</summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>Clases CSS adicionales.</summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>Atributos adicionales capturados.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Texto corto de descripción para uso en TreeView, Drawer o componentes que requieren
    /// una línea descriptiva secundaria.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }
    #endregion

    #region Private Fields

    private int _focusedFlatIndex;
    private Dictionary<string, int> _itemIndexMap = new();
    private List<NeoTreeViewItemData>? _currentMultiselected;
    private CancellationTokenSource? _typeAheadCts;
    private string _typeAheadBuffer = "";
    private ElementReference _tree;
    private IJSObjectReference? _module;
    private int? _focusBeforeKey;

    #endregion

    #region Lifecycle

    /// <summary>
    /// Inicializa índice plano y asigna la multiselección desde parámetros.
    /// </summary>
    protected override void OnParametersSet()
    {
        _currentMultiselected = MultiselectedItems;
        var visible = GetVisibleItems();
        // ToDictionary throws on a repeated Id, so visible items must have unique Ids. Collapsed
        // descendants are absent from the map.
        _itemIndexMap = visible.Select((item, index) => (item.Id, index)).ToDictionary(x => x.Id, x => x.index);

        // Resets focus to the first item when the visible list shrank below the focused position.
        // RebuildIndex clamps to the last item instead.
        if (_focusedFlatIndex >= visible.Count)
            _focusedFlatIndex = 0;
    }

    /// <summary>
    /// Runs on every render of the tree, so Parent always reflects the current Items structure
    /// before keyboard handlers read it.
    /// </summary>
    private static void AssignParents(List<NeoTreeViewItemData> items, NeoTreeViewItemData? parent)
    {
        foreach (var item in items)
        {
            item.Parent = parent;
            if (item.HasChildren)
                AssignParents(item.Children, item);
        }
    }

    /// <summary>
    /// Returns nodes in depth-first display order and only descends into expanded nodes. This flat
    /// order is what every focus index refers to. A null Items yields an empty list.
    /// </summary>
    private List<NeoTreeViewItemData> GetVisibleItems()
    {
        var result = new List<NeoTreeViewItemData>();
        if (Items == null) return result;
        Collect(Items, result);
        return result;

        static void Collect(List<NeoTreeViewItemData> list, List<NeoTreeViewItemData> acc)
        {
            foreach (var item in list)
            {
                acc.Add(item);
                if (item.HasChildren && item.IsExpanded)
                    Collect(item.Children, acc);
            }
        }
    }

    /// <summary>
    /// Moves DOM focus to the roving tab stop after a key press moved it; clicks and parameter
    /// changes leave DOM focus alone. The first render blocks the browser default (page scrolling)
    /// of the keys the tree handles, on the key press itself, as NeoNav does.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var moved = _focusBeforeKey is { } before && before != _focusedFlatIndex;
        _focusBeforeKey = null;
        if (!moved && !firstRender) return;
        try
        {
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            if (firstRender)
                await _module.InvokeVoidAsync("setHandledKeyboardDefaults", _tree,
                    new[] { "ArrowUp", "ArrowDown", "ArrowLeft", "ArrowRight", "Home", "End", " ", "*" });
            if (moved)
                await _module.InvokeVoidAsync("focusNavigationItem", _tree, GetVisibleItems().ElementAtOrDefault(_focusedFlatIndex)?.Id);
        }
        catch (JSException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module != null)
                await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Expande o colapsa un nodo respetando <see cref="TreeViewExpandMode"/>.
    /// </summary>
    async Task HandleExpandToggle(NeoTreeViewItemData item)
    {
        // In single mode, opening a node first collapses every node off its path, so its ancestors
        // stay open. The order matters: the target is skipped by the collapse and then flipped
        // open. Closing a node leaves the others untouched.
        if (ExpandMode == TreeViewExpandMode.Single && !item.IsExpanded)
            CollapseAllExcept(item);

        item.IsExpanded = !item.IsExpanded;
        // Expanding or collapsing changes the flat order, so the index map and focus bound must be
        // recomputed before rendering.
        RebuildIndex();
        await InvokeAsync(StateHasChanged);
    }

    private void CollapseAllExcept(NeoTreeViewItemData target)
    {
        if (Items == null) return;
        Collapse(Items, target);
    }

    private static void Collapse(List<NeoTreeViewItemData> list, NeoTreeViewItemData target)
    {
        foreach (var item in list)
        {
            if (!IsOnPath(item, target))
                item.IsExpanded = false;
            if (item.HasChildren)
                Collapse(item.Children, target);
        }
    }

    private static bool IsOnPath(NeoTreeViewItemData item, NeoTreeViewItemData? node) =>
        node != null && (ReferenceEquals(item, node) || IsOnPath(item, node.Parent));

    /// <summary>
    /// Keeps the focus on the same node when rows above it open or close; a node that is no longer
    /// visible leaves the focus clamped to the last item.
    /// </summary>
    private void RebuildIndex()
    {
        var focusedId = _itemIndexMap.FirstOrDefault(x => x.Value == _focusedFlatIndex).Key;
        var visible = GetVisibleItems();
        _itemIndexMap = visible.Select((it, idx) => (it.Id, idx)).ToDictionary(x => x.Id, x => x.idx);
        if (focusedId != null && _itemIndexMap.TryGetValue(focusedId, out var focusedIndex))
            _focusedFlatIndex = focusedIndex;
        else if (_focusedFlatIndex >= visible.Count)
            _focusedFlatIndex = Math.Max(0, visible.Count - 1);
    }

    /// <summary>
    /// Maneja movimiento de foco (up/down/home/end) emitido por un nodo.
    /// </summary>
    async Task HandleFocusMove((int index, string direction) args)
    {
        var visible = GetVisibleItems();
        // Unknown directions, including "focus", keep the incoming index. Moves that fall outside
        // the list are ignored rather than wrapped.
        int newIndex = args.direction switch
        {
            "up" => args.index - 1,
            "down" => args.index + 1,
            "home" => 0,
            "end" => visible.Count - 1,
            _ => args.index
        };

        if (newIndex >= 0 && newIndex < visible.Count && newIndex != args.index)
        {
            _focusedFlatIndex = newIndex;
            await InvokeAsync(StateHasChanged);
        }
        else if (newIndex >= 0 && newIndex < visible.Count && args.direction == "focus")
        {
            _focusedFlatIndex = newIndex;
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion

    #region Keyboard Navigation

    /// <summary>
    /// Maneja navegación por teclado global del árbol (tree-level).
    /// </summary>
    async Task HandleTreeKeyDown(KeyboardEventArgs args)
    {
        _focusBeforeKey = _focusedFlatIndex;
        var visible = GetVisibleItems();
        if (visible.Count == 0) return;

        // The focus index can be stale between renders, so an out-of-range value makes the key
        // press a no-op.
        var focused = _focusedFlatIndex < visible.Count ? visible[_focusedFlatIndex] : null;
        if (focused == null) return;

        switch (args.Key)
        {
            case "ArrowDown":
                await HandleFocusMove((_focusedFlatIndex, "down"));
                break;

            case "ArrowUp":
                await HandleFocusMove((_focusedFlatIndex, "up"));
                break;

            case "ArrowRight":
                // On a leaf, ArrowRight does nothing. On a collapsed parent, it expands. On an
                // expanded parent, it moves focus to the first child.
                if (!focused.HasChildren)
                    break;

                if (!focused.IsExpanded)
                {
                    await HandleExpandToggle(focused);
                    break;
                }

                var firstChildIndex = FindFirstVisibleChild(focused, visible);
                if (firstChildIndex < 0)
                    break;

                _focusedFlatIndex = firstChildIndex;
                await InvokeAsync(StateHasChanged);
                break;

            case "ArrowLeft":
                if (focused.IsExpanded)
                {
                    await HandleExpandToggle(focused);
                    break;
                }

                if (focused.IsExpanded || focused.Parent == null)
                    break;

                // The parent can be absent from the visible list only if it is collapsed, which
                // cannot hold while its child is visible. The check still guards against a -1
                // index.
                var parentIndex = visible.IndexOf(focused.Parent);
                if (parentIndex < 0)
                    break;

                _focusedFlatIndex = parentIndex;
                await InvokeAsync(StateHasChanged);
                break;

            case "Home":
                _focusedFlatIndex = 0;
                await InvokeAsync(StateHasChanged);
                break;

            case "End":
                _focusedFlatIndex = visible.Count - 1;
                await InvokeAsync(StateHasChanged);
                break;

            case "Enter":
                await ActivateItem(focused);
                break;

            // Space toggles membership in multiple mode and behaves like Enter otherwise.
            case " ":
                if (SelectionMode == TreeViewSelectionMode.Multiple)
                    await ToggleMultiselect(focused);
                else
                    await ActivateItem(focused);
                break;

            case "*":
                ExpandAllSiblings(focused);
                RebuildIndex();
                await InvokeAsync(StateHasChanged);
                break;

            default:
                // Only single letter or digit keys feed type-to-find. Named keys such as "Tab"
                // have a length greater than 1.
                if (args.Key.Length == 1 && char.IsLetterOrDigit(args.Key[0]))
                    await HandleTypeAhead(args.Key[0]);
                break;
        }
    }

    private static int FindFirstVisibleChild(NeoTreeViewItemData parent, List<NeoTreeViewItemData> visible)
    {
        var parentIdx = visible.IndexOf(parent);
        if (parentIdx < 0 || !parent.HasChildren || !parent.IsExpanded)
            return -1;

        for (int i = parentIdx + 1; i < visible.Count; i++)
        {
            // Returns the first item after the parent whose Parent is that node. This is the
            // immediate child, because depth-first order places children directly after their
            // parent.
            if (ReferenceEquals(visible[i].Parent, parent))
                return i;
        }
        return -1;
    }

    async Task ActivateItem(NeoTreeViewItemData item)
    {
        if (item.IsDisabled) return;

        // With no selection mode, activation only toggles expansion. In single mode, activation
        // only ever expands a collapsed parent, never collapses it, before selecting.
        if (SelectionMode == TreeViewSelectionMode.None)
        {
            if (item.HasChildren)
                await HandleExpandToggle(item);
            return;
        }

        if (SelectionMode == TreeViewSelectionMode.Single)
        {
            if (item.HasChildren && !item.IsExpanded)
                await HandleExpandToggle(item);

            SelectedItem = item;
            await SelectedItemChanged.InvokeAsync(item);
            await InvokeAsync(StateHasChanged);
        }
    }

    async Task ToggleMultiselect(NeoTreeViewItemData item)
    {
        if (item.IsDisabled) return;

        _currentMultiselected ??= new List<NeoTreeViewItemData>();
        // Membership uses List.Contains, so equality follows the item type's Equals. The same list
        // instance the parent supplied is mutated in place.
        if (_currentMultiselected.Contains(item))
            _currentMultiselected.Remove(item);
        else
            _currentMultiselected.Add(item);

        await MultiselectedItemsChanged.InvokeAsync(_currentMultiselected);
        await InvokeAsync(StateHasChanged);
    }

    async Task HandleMultiselectChanged(List<NeoTreeViewItemData>? items)
    {
        _currentMultiselected = items;
        await MultiselectedItemsChanged.InvokeAsync(items);
    }

    void ExpandAllSiblings(NeoTreeViewItemData item)
    {
        // Root items have no Parent, so their siblings are the top-level Items. Only one level is
        // expanded, never descendants.
        var siblings = item.Parent?.Children ?? Items;
        if (siblings == null) return;

        foreach (var s in siblings)
        {
            if (s.HasChildren && !s.IsExpanded)
                s.IsExpanded = true;
        }
    }

    async Task HandleTypeAhead(char key)
    {
        // Cancels the previous timer, so the buffer is cleared only 800 ms after the last
        // keystroke. Typing "a" then "b" within that window searches for "ab".
        _typeAheadCts?.Cancel();
        _typeAheadCts = new CancellationTokenSource();
        var token = _typeAheadCts.Token;

        _typeAheadBuffer += key.ToString().ToLowerInvariant();

        var visible = GetVisibleItems();
        if (visible.Count == 0) return;

        // The search starts after the focused item and wraps around. With 5 items and focus at 3,
        // it checks 4, 0, 1, 2, 3. Repeating the same letter therefore cycles through matches.
        var searchStart = _focusedFlatIndex + 1;
        for (int i = 0; i < visible.Count; i++)
        {
            var idx = (searchStart + i) % visible.Count;
            // The comparison compares an item prefix of the buffer's length and ignores case. An
            // item shorter than the buffer is compared in full and cannot match a longer buffer.
            if (visible[idx].Text.Length > 0 && visible[idx].Text[..Math.Min(_typeAheadBuffer.Length, visible[idx].Text.Length)].Equals(_typeAheadBuffer, StringComparison.OrdinalIgnoreCase))
            {
                _focusedFlatIndex = idx;
                await InvokeAsync(StateHasChanged);
                break;
            }
        }

        try
        {
            await Task.Delay(800, token);
            _typeAheadBuffer = "";
            await InvokeAsync(StateHasChanged);
        }
        catch (TaskCanceledException) { }
    }

    #endregion

    #region Private Methods

    private string GetClasses()
    {
        var classes = new List<string> { "neo-treeview" };
        if (ShowIcons) classes.Add("show-icons");
        if (ShowBadges) classes.Add("show-badges");
        if (Size == TreeViewSize.Small) classes.Add("neo-treeview-sm");
        if (SelectionMode == TreeViewSelectionMode.Multiple) classes.Add("neo-treeview-multiselect");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class!);
        return string.Join(" ", classes);
    }

    #endregion
}
