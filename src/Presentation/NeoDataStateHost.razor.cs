/*
 * Chooses whether a data view shows its loading, empty, error, forbidden or content state and
 * derives the wrapper's CSS class, ARIA role and live-region mode from that choice. A nullable
 * ViewState overrides the plain State parameter when it holds one of the mapped values, and State
 * is used otherwise. HostClass, HostRole and LiveMode all read the same EffectiveState, so they
 * always describe the same state.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public partial class NeoDataStateHost<TItem> : ComponentBase
{
    [Parameter]
    public DataViewState? ViewState { get; set; }

    [Parameter]
    public NeoDataState State { get; set; } = NeoDataState.Content;

    [Parameter]
    public IEnumerable<TItem>? Items { get; set; }

    [Parameter]
    public RenderFragment? LoadingContent { get; set; }

    [Parameter]
    public RenderFragment? EmptyContent { get; set; }

    [Parameter]
    public RenderFragment? ErrorContent { get; set; }

    [Parameter]
    public RenderFragment? ForbiddenContent { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment<IEnumerable<TItem>>? ContentTemplate { get; set; }

    [Parameter]
    public string? TraceId { get; set; }

    [Parameter]
    public RenderFragment? EmptyAction { get; set; }

    [Parameter]
    public RenderFragment? ErrorAction { get; set; }

    [Parameter]
    public RenderFragment? ForbiddenAction { get; set; }

    [Parameter]
    public int LoadingLines { get; set; } = 3;

    [Parameter]
    public string LoadingText { get; set; } = "Cargando información";

    [Parameter]
    public string EmptyTitle { get; set; } = "No hay datos";

    [Parameter]
    public string EmptyDescription { get; set; } = "No se encontraron registros para mostrar.";

    [Parameter]
    public string ErrorTitle { get; set; } = "No se pudo cargar la información";

    [Parameter]
    public string ErrorMessage { get; set; } = "Intenta actualizar la vista o revisa la conexión.";

    [Parameter]
    public string ForbiddenTitle { get; set; } = "Acceso restringido";

    [Parameter]
    public string ForbiddenDescription { get; set; } = "No tienes permiso para ver este contenido.";

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Collects every attribute set on the component that matches no declared parameter, keyed by
    /// attribute name.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private string HostClass
    {
        get
        {
            // The enum name is lowercased into the state class, e.g. Forbidden gives
            // "neo-data-state-host state-forbidden"; a caller Class is appended after it, and a
            // null or whitespace-only Class adds nothing.
            var classes = $"neo-data-state-host state-{EffectiveState.ToString().ToLowerInvariant()}";
            return string.IsNullOrWhiteSpace(Class) ? classes : $"{classes} {Class}";
        }
    }

    /// <summary>
    /// Error and Forbidden get role "alert" so they are announced as urgent; loading, empty and
    /// content use "status".
    /// </summary>
    private string HostRole =>
        EffectiveState is NeoDataState.Error or NeoDataState.Forbidden
            ? "alert"
            : "status";

    /// <summary>
    /// Matches HostRole: assertive for Error and Forbidden, polite for the other states.
    /// </summary>
    private string LiveMode =>
        EffectiveState is NeoDataState.Error or NeoDataState.Forbidden
            ? "assertive"
            : "polite";

    /// <summary>
    /// Ready maps to Content because the two enums name that state differently; a null ViewState or
    /// any unlisted DataViewState value falls through to the State parameter.
    /// </summary>
    private NeoDataState EffectiveState =>
        ViewState switch
        {
            DataViewState.Loading => NeoDataState.Loading,
            DataViewState.Empty => NeoDataState.Empty,
            DataViewState.Error => NeoDataState.Error,
            DataViewState.Forbidden => NeoDataState.Forbidden,
            DataViewState.Ready => NeoDataState.Content,
            _ => State
        };
}
