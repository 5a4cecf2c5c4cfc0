using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Grid sobre <see cref="FluentDataGrid{TGridItem}"/> con filtros por columna y seleccion simple.
/// Las columnas <see cref="NeoGridColumn{TGridItem,TProp}"/> registran sus filtros en el contexto
/// que el grid les cascadea; el grid guarda los descriptores por clave y muestra
/// <see cref="Items"/> filtrado por <see cref="NeoGridFilterEngine.BuildPredicate"/>.
/// </summary>
[CascadingTypeParameter(nameof(TGridItem))]
public class NeoGrid<TGridItem> : ComponentBase
{
    private readonly Dictionary<string, NeoGridFilterDefinition<TGridItem>> _definitions = new(StringComparer.Ordinal);
    private readonly Dictionary<string, NeoGridFilterDescriptor> _descriptors = new(StringComparer.Ordinal);
    private readonly NeoGridFilterContext<TGridItem> _filterContext;
    private IQueryable<TGridItem>? _filteredItems;
    private IQueryable<TGridItem>? _filteredFrom;
    private bool _filtersChanged;

    public NeoGrid()
    {
        // Register and Unregister run while the columns render, so they only record the change;
        // re-rendering the grid from there would loop.
        _filterContext = new NeoGridFilterContext<TGridItem>(
            true,
            definition => _definitions[definition.Key] = definition,
            Unregister,
            GetDescriptor,
            SetDescriptorAsync);
    }

    /// <summary>Filas del grid; los filtros de columna se aplican en memoria sobre ellas.</summary>
    [Parameter] public IQueryable<TGridItem>? Items { get; set; }

    /// <summary>None ignora los clics; Single deselecciona con un segundo clic; SingleSticky no.</summary>
    [Parameter] public NeoGridSelectionMode SelectionMode { get; set; }

    [Parameter] public TGridItem? SelectedItem { get; set; }

    /// <summary>Se dispara cuando el usuario selecciona (o deselecciona, con default) una fila.</summary>
    [Parameter] public EventCallback<TGridItem> SelectedItemChanged { get; set; }

    /// <summary>Paginacion compartida con un <see cref="NeoPaginator"/>.</summary>
    [Parameter] public PaginationState? Pagination { get; set; }

    /// <summary>Alto CSS del area con desplazamiento (ej. <c>"20rem"</c>).</summary>
    [Parameter] public string? Height { get; set; }

    [Parameter] public string EmptyText { get; set; } = "No hay registros para mostrar.";

    /// <summary>Nombre accesible de la tabla.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>Columnas del grid.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-grid");
        builder.AddAttribute(2, "style", string.IsNullOrWhiteSpace(Height) ? null : $"height:{Height};overflow:auto");

        builder.OpenComponent<CascadingValue<NeoGridFilterContext<TGridItem>>>(3);
        builder.AddComponentParameter(4, "Value", _filterContext);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildDataGrid);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildDataGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDataGrid<TGridItem>>(0);
        builder.AddComponentParameter(1, nameof(FluentDataGrid<TGridItem>.Items), GetFilteredItems());
        builder.AddComponentParameter(2, nameof(FluentDataGrid<TGridItem>.Pagination), Pagination);
        builder.AddComponentParameter(3, nameof(FluentDataGrid<TGridItem>.OnRowClick),
            EventCallback.Factory.Create<FluentDataGridRow<TGridItem>>(this, OnRowClickAsync));
        builder.AddComponentParameter(4, nameof(FluentDataGrid<TGridItem>.RowClass),
            new Func<TGridItem, string>(item => IsSelected(item) ? "neo-grid-row-selected" : string.Empty));
        builder.AddComponentParameter(5, nameof(FluentDataGrid<TGridItem>.EmptyContent),
            (RenderFragment)(empty => empty.AddContent(0, EmptyText)));
        builder.AddAttribute(6, "aria-label", Description);
        builder.AddComponentParameter(7, nameof(FluentDataGrid<TGridItem>.ChildContent), ChildContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// The filtered query is rebuilt only when Items or a filter changed, so the data grid does
    /// not reload on renders that change neither.
    /// </summary>
    private IQueryable<TGridItem>? GetFilteredItems()
    {
        if (Items is null)
        {
            return null;
        }

        if (_filtersChanged || !ReferenceEquals(Items, _filteredFrom))
        {
            var predicate = NeoGridFilterEngine.BuildPredicate(_definitions.Values, _descriptors.Values, null);
            _filteredItems = predicate is null ? Items : Items.AsEnumerable().Where(predicate).AsQueryable();
            _filteredFrom = Items;
            _filtersChanged = false;
        }

        return _filteredItems;
    }

    private NeoGridFilterDescriptor GetDescriptor(string key)
        => _descriptors.TryGetValue(key, out var descriptor)
            ? descriptor
            : new NeoGridFilterDescriptor
            {
                Key = key,
                Operator = _definitions.TryGetValue(key, out var definition)
                    ? NeoGridFilterEngine.GetInitialOperator(definition)
                    : default,
            };

    /// <summary>
    /// The descriptor is stored under the column's key, which is also stamped on it, because the
    /// engine pairs descriptors with definitions by the descriptor's own Key.
    /// </summary>
    private Task SetDescriptorAsync(NeoGridFilterDescriptor descriptor, string key)
    {
        _descriptors[key] = descriptor with { Key = key };
        _filtersChanged = true;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// A removed column takes its filter with it; the rows it hid come back on the next render.
    /// </summary>
    private void Unregister(string key)
    {
        _definitions.Remove(key);
        if (_descriptors.Remove(key))
        {
            _filtersChanged = true;
        }
    }

    private bool IsSelected(TGridItem item)
        => SelectedItem is not null && EqualityComparer<TGridItem>.Default.Equals(item, SelectedItem);

    private async Task OnRowClickAsync(FluentDataGridRow<TGridItem> row)
    {
        // Header rows carry no item, and a grid without selection ignores clicks.
        if (SelectionMode == NeoGridSelectionMode.None || row.RowType != DataGridRowType.Default || row.Item is null)
        {
            return;
        }

        var selected = IsSelected(row.Item);
        if (selected && SelectionMode == NeoGridSelectionMode.SingleSticky)
        {
            return;
        }

        SelectedItem = selected ? default : row.Item;
        await SelectedItemChanged.InvokeAsync(SelectedItem!);
    }
}
