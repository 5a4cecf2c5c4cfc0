/*
 * Renders a pagination bar (record summary, rows-per-page selector, first/previous/next/last
 * buttons and a "Página X de N" label) from a PaginationState that the component shares with a
 * grid. OnParametersSet subscribes to the state's TotalItemCountChanged event and Dispose
 * unsubscribes, so a total set by the grid after loading triggers a re-render. Button clicks go
 * through ChangePageAsync, which updates the state first and then raises CurrentPageIndexChanged.
 * A page-size change sets the new size, returns to page index 0 and then raises
 * ItemsPerPageChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16;
using SolleVo.UiKit.Blazor.Components.Inputs;
using System.Diagnostics.CodeAnalysis;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Componente de paginación con resumen, selector de tamaño de página y
/// navegación (inicio, anterior, siguiente, fin). Pensado para trabajar junto
/// a un <see cref="PaginationState"/> compartido con un proveedor
/// <c>IQueryable</c>.
/// </summary>
public class NeoPaginator : ComponentBase, IDisposable
{
    /// <summary>
    /// The State instance the change handler is currently attached to, kept so the handler can be
    /// detached when a different instance arrives or the component is disposed.
    /// </summary>
    private PaginationState? _subscribedState;

    /// <summary>
    /// Estado de la paginación (página actual, total de páginas, filas totales).
    /// </summary>
    [Parameter, EditorRequired]
    public PaginationState State { get; set; } = null!;

    /// <summary>
    /// Texto accesible para la región del paginador.
    /// </summary>
    [Parameter]
    public string AriaLabel { get; set; } = "Paginación";

    /// <summary>
    /// Desactiva por completo los controles del paginador.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Opciones seleccionables de tamaño de página. Se incluye siempre de forma
    /// automática el valor actual del <see cref="State"/>
    /// aunque no estuviera listado, para que el selector siempre refleje la
    /// realidad.
    /// </summary>
    [Parameter]
    public IReadOnlyList<int> ItemsPerPageOptions { get; set; } = [10, 20, 50, 100];

    /// <summary>
    /// Plantilla alternativa para el resumen de registros.
    /// </summary>
    [Parameter]
    public RenderFragment? SummaryTemplate { get; set; }

    /// <summary>
    /// Plantilla alternativa para la etiqueta "Página X de N".
    /// </summary>
    [Parameter]
    public RenderFragment? PaginationTextTemplate { get; set; }

    /// <summary>
    /// Callback invocado al cambiar el índice de página.
    /// </summary>
    [Parameter]
    public EventCallback<int> CurrentPageIndexChanged { get; set; }

    /// <summary>
    /// Callback invocado al cambiar el tamaño de página.
    /// </summary>
    [Parameter]
    public EventCallback<int> ItemsPerPageChanged { get; set; }

    /// <summary>
    /// Clases CSS adicionales para el contenedor.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos inline adicionales para el contenedor.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Atributos adicionales que se aplican al contenedor raíz.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Built again on every access: non-positive options are dropped, the current size is added,
    /// and the result is de-duplicated and sorted. For example, options [10, 20, 50, 100] with
    /// ItemsPerPage 25 give [10, 20, 25, 50, 100], and with ItemsPerPage 20 they stay [10, 20, 50,
    /// 100].
    /// </summary>
    private IReadOnlyList<int> EffectiveItemsPerPageOptions =>
        ItemsPerPageOptions
            .Where(value => value > 0)
            .Append(State.ItemsPerPage)
            .Distinct()
            .OrderBy(value => value)
            .ToArray();

    /// <summary>
    /// The grid that shares State sets its total after it loads, not through a parameter, so the
    /// paginator listens for that change to update the summary, the page count and the buttons.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Parameters are set again on every parent re-render, so keeping the same instance returns
        // early and the handler is never attached twice.
        if (ReferenceEquals(_subscribedState, State))
        {
            return;
        }

        // Detaching from the previous instance stops a State that is no longer shown from
        // triggering re-renders of this paginator.
        if (_subscribedState is not null)
        {
            _subscribedState.TotalItemCountChanged -= OnTotalItemCountChanged;
        }

        _subscribedState = State;
        _subscribedState.TotalItemCountChanged += OnTotalItemCountChanged;
    }

    /// <summary>
    /// The event can be raised outside the renderer's synchronization context, so InvokeAsync
    /// dispatches StateHasChanged onto it. The returned task is discarded.
    /// </summary>
    private void OnTotalItemCountChanged(object? sender, int? totalItemCount)
        => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Detaching here keeps the state from holding a reference to this component and calling
    /// StateHasChanged after the component is gone.
    /// </summary>
    public void Dispose()
    {
        if (_subscribedState is not null)
        {
            _subscribedState.TotalItemCountChanged -= OnTotalItemCountChanged;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        // Class is appended after a space, so a null Class leaves "neo-paginator " with a trailing
        // space.
        builder.AddAttribute(1, "class", "neo-paginator " + Class);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "aria-label", AriaLabel);
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "neo-paginator-summary");
        // A SummaryTemplate replaces the default text entirely. With no template and no known
        // total, the summary div renders empty.
        if (SummaryTemplate is not null)
        {
            builder.AddContent(7, SummaryTemplate);
        }
        else if (State.TotalItemCount is int totalItemCount)
        {
            // For page index 2 at 20 rows per page with 45 rows, first is 41 and last is
            // Math.Min(60, 45) = 45, giving "Mostrando 41–45 de 45 registros". With a total of 0,
            // both values are 0.
            var firstItem = totalItemCount == 0 ? 0 : State.CurrentPageIndex * State.ItemsPerPage + 1;
            var lastItem = Math.Min(State.CurrentPageIndex * State.ItemsPerPage + State.ItemsPerPage, totalItemCount);

            builder.OpenElement(8, "span");
            builder.AddContent(9, "Mostrando ");
            builder.OpenElement(10, "strong");
            builder.AddContent(11, firstItem);
            builder.AddMarkupContent(12, "–");
            builder.AddContent(13, lastItem);
            builder.CloseElement();
            builder.AddContent(14, " de ");
            builder.OpenElement(15, "strong");
            builder.AddContent(16, totalItemCount);
            builder.CloseElement();
            builder.AddContent(17, " registros");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(18, "\n\n    ");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "neo-paginator-page-size");
        builder.AddMarkupContent(21, "<span>Filas por página</span>\n        ");
        builder.OpenComponent<NeoSelect<int>>(22);
        // The selector receives the effective options, so the current size is always one of its
        // items.
        builder.AddComponentParameter(23, "Items", EffectiveItemsPerPageOptions);
        builder.AddComponentParameter(24, "Value", State.ItemsPerPage);
        builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<int>(this, HandleItemsPerPageChangedAsync));
        builder.AddComponentParameter(26, "OptionText", new Func<int, string>(value => value.ToString()));
        builder.AddComponentParameter(27, "OptionValue", new Func<int, string>(value => value.ToString()));
        builder.AddComponentParameter(28, "AriaLabel", "Filas por página");
        builder.AddComponentParameter(29, "Disabled", Disabled);
        builder.AddComponentParameter(30, "Class", "neo-paginator-page-size-select");
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(31, "\n\n    ");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "neo-paginator-navigation");

        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "button");
        builder.AddAttribute(36, "class", "neo-paginator-button");
        builder.AddAttribute(37, "aria-label", "Primera página");
        builder.AddAttribute(38, "title", "Primera página");
        // First and previous are disabled on page index 0 as well as when the whole paginator is
        // Disabled.
        builder.AddAttribute(39, "disabled", Disabled || State.CurrentPageIndex == 0);
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToFirstPageAsync));
        builder.AddMarkupContent(41, "<span class=\"neo-paginator-edge-mark\" aria-hidden=\"true\">|</span>");
        AddIcon<ChevronLeft>(builder, 42);
        builder.CloseElement();

        builder.AddMarkupContent(44, "\n        ");
        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "type", "button");
        builder.AddAttribute(47, "class", "neo-paginator-button");
        builder.AddAttribute(48, "aria-label", "Página anterior");
        builder.AddAttribute(49, "title", "Página anterior");
        builder.AddAttribute(50, "disabled", Disabled || State.CurrentPageIndex == 0);
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToPreviousPageAsync));
        AddIcon<ChevronLeft>(builder, 52);
        builder.CloseElement();

        builder.AddMarkupContent(54, "\n        ");
        builder.OpenElement(55, "span");
        builder.AddAttribute(56, "class", "neo-paginator-page-label");
        if (PaginationTextTemplate is not null)
        {
            builder.AddContent(57, PaginationTextTemplate);
        }
        else
        {
            // LastPageIndex is nullable, so pageCount is null until the total is known and the
            // label shows "—". With LastPageIndex 4 and page index 2, the label reads "Página 3 de
            // 5".
            var pageCount = State.LastPageIndex + 1;

            builder.OpenElement(58, "span");
            builder.AddMarkupContent(59, "Página ");
            builder.OpenElement(60, "strong");
            builder.AddContent(61, State.CurrentPageIndex + 1);
            builder.CloseElement();
            builder.AddContent(62, " de ");
            builder.OpenElement(63, "strong");
            builder.AddContent(64, pageCount?.ToString() ?? "—");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(65, "\n        ");
        builder.OpenElement(66, "button");
        builder.AddAttribute(67, "type", "button");
        builder.AddAttribute(68, "class", "neo-paginator-button");
        builder.AddAttribute(69, "aria-label", "Página siguiente");
        builder.AddAttribute(70, "title", "Página siguiente");
        // Next and last stay disabled while the last page is unknown, or when the current index is
        // at or past it.
        builder.AddAttribute(71, "disabled", Disabled || !State.LastPageIndex.HasValue || State.CurrentPageIndex >= State.LastPageIndex.Value);
        builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToNextPageAsync));
        AddIcon<ChevronRight>(builder, 73);
        builder.CloseElement();

        builder.AddMarkupContent(75, "\n        ");
        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "type", "button");
        builder.AddAttribute(78, "class", "neo-paginator-button");
        builder.AddAttribute(79, "aria-label", "Última página");
        builder.AddAttribute(80, "title", "Última página");
        builder.AddAttribute(81, "disabled", Disabled || !State.LastPageIndex.HasValue || State.CurrentPageIndex >= State.LastPageIndex.Value);
        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToLastPageAsync));
        AddIcon<ChevronRight>(builder, 83);
        builder.AddMarkupContent(85, "<span class=\"neo-paginator-edge-mark\" aria-hidden=\"true\">|</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Each icon uses two sequence numbers, sequence and sequence + 1, so callers skip one number
    /// after each AddIcon call (42 then 44, 73 then 75).
    /// </summary>
    private static void AddIcon<TIcon>(RenderTreeBuilder builder, int sequence) where TIcon : Icon, new()
    {
        builder.OpenComponent<FluentIcon<TIcon>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", new TIcon());
        builder.CloseComponent();
    }

    private Task GoToFirstPageAsync() => ChangePageAsync(0);

    /// <summary>
    /// The previous page index is clamped at 0. The next page index is not checked against
    /// LastPageIndex here; the disabled state of its button is what keeps clicks from going past
    /// the end.
    /// </summary>
    private Task GoToPreviousPageAsync() => ChangePageAsync(Math.Max(0, State.CurrentPageIndex - 1));

    private Task GoToNextPageAsync() => ChangePageAsync(State.CurrentPageIndex + 1);

    /// <summary>
    /// Does nothing while the page count is unknown.
    /// </summary>
    private Task GoToLastPageAsync()
    {
        var lastPageIndex = State.LastPageIndex;
        if (!lastPageIndex.HasValue)
        {
            return Task.CompletedTask;
        }

        return ChangePageAsync(lastPageIndex.Value);
    }

    /// <summary>
    /// A target equal to the current index changes nothing and raises no callback. Otherwise the
    /// state is updated before the parent is notified, so handlers of CurrentPageIndexChanged read
    /// the new index.
    /// </summary>
    private async Task ChangePageAsync(int pageIndex)
    {
        if (pageIndex == State.CurrentPageIndex)
        {
            return;
        }

        await State.SetCurrentPageIndexAsync(pageIndex);
        await CurrentPageIndexChanged.InvokeAsync(pageIndex);
    }

    /// <summary>
    /// Ignores non-positive or unchanged sizes. After the size changes, the index is reset to 0
    /// because the old index may no longer exist. For example, page index 9 at 10 rows (rows
    /// 91–100) would be past the end after switching to 100 rows per page.
    /// </summary>
    private async Task HandleItemsPerPageChangedAsync(int value)
    {
        if (value <= 0 || value == State.ItemsPerPage)
        {
            return;
        }

        await State.SetItemsPerPageAsync(value);
        await State.SetCurrentPageIndexAsync(0);
        await ItemsPerPageChanged.InvokeAsync(value);
    }
}
