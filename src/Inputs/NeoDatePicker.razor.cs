using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public partial class NeoDatePicker : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Identificador HTML del campo.
    /// </summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// Valor actual del selector de fecha.
    /// </summary>
    [Parameter] public DateTime? Value { get; set; }

    /// <summary>
    /// Se invoca cuando el valor del selector cambia.
    /// </summary>
    [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }

    /// <summary>
    /// Texto visible en el header del field-set.
    /// </summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Texto de marcador de posición.
    /// </summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// Indica si el campo está deshabilitado.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Cascading parameter para soportar el estado del NeoLocker.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }

    /// <summary>
    /// Lock rule: Disabled or an inherited NeoLocked value disables the inner FluentDatePicker;
    /// ReadOnly stays independent of the lock.
    /// </summary>
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;

    /// <summary>
    /// Indica si el campo es de solo lectura.
    /// </summary>
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>
    /// Indica si el campo es requerido.
    /// </summary>
    [Parameter] public bool Required { get; set; }

    /// <summary>
    /// Estilo visual del campo.
    /// </summary>
    [Parameter] public FluentInputAppearance Appearance { get; set; } = FluentInputAppearance.Outline;

    /// <summary>
    /// Estilo inline adicional para el componente interno.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Clases CSS adicionales para el componente interno.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Descripción contextual opcional.
    /// </summary>
    [Parameter] public string? Description { get; set; }
    /// <summary>
    /// Valor de accesibilidad aria-invalid.
    /// </summary>
    [Parameter] public string? AriaInvalid { get; set; }

    /// <summary>
    /// Valor de accesibilidad aria-describedby.
    /// </summary>
    [Parameter] public string? AriaDescribedBy { get; set; }

    /// <summary>
    /// This fallback id is created once per component instance, so the rendered id stays stable
    /// across re-renders when no Id is supplied.
    /// </summary>
    private readonly string _generatedId = $"neo-datepicker-{Guid.NewGuid():N}";
    private ElementReference _popupHost;
    private IJSObjectReference? _overlayModule;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    private bool _isCalendarOpen;
    /// <summary>
    /// This holds the open state last sent to the script; while it is null, the first render always
    /// sends show or hide once.
    /// </summary>
    private bool? _handledCalendarOpenState;

    /// <summary>
    /// A null, empty or whitespace-only Id falls back to the generated id, so the picker always
    /// renders with a non-blank id.
    /// </summary>
    private string? EffectiveId => string.IsNullOrWhiteSpace(Id) ? _generatedId : Id;

    /// <summary>
    /// The module is imported and the popup host is registered only on the first render, because
    /// the element reference exists only after rendering. On every later render, the calendar state
    /// is pushed to the script only when it differs from the last state it received.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // If the import or the registration throws a JSException, _overlayModule may stay
            // null, and every overlay call after that is skipped.
            try
            {
                // 1. Importamos el script local del overlay.
                _overlayModule = await JS.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");

                // 2. Le pasamos la referencia @ref de nuestro popupHost
                await _overlayModule.InvokeVoidAsync("observeDatePickerPopup", _popupHost);
            }
            catch (JSException)
            {
            }
        }
        
        // Si el estado del calendario cambió, actuamos en consecuencia
        if (_overlayModule != null && _handledCalendarOpenState != _isCalendarOpen)
        {
            // A failed show or hide call is swallowed and does not update the handled state, so
            // the same call is tried again on the next render.
            try
            {
                // Solo activamos el overlay cuando el calendario se abre, y lo ocultamos al cerrarse.
                var fxName = _isCalendarOpen ? "showDatePickerPopup" : "hideDatePickerPopup";
                await _overlayModule.InvokeVoidAsync(fxName, _popupHost);
                // The handled state is recorded only after the script call succeeds.
                _handledCalendarOpenState = _isCalendarOpen;
            }
            catch (JSException) { }
        }
    }

    // Limpieza de memoria C# -> JS
    public async ValueTask DisposeAsync()
    {
        // A null module means the import never succeeded, so there is nothing to release.
        if (_overlayModule is not null)
        {
            try
            {
                // Llamamos a la función pasándole nuestra referencia del popupHost
                await _overlayModule.InvokeVoidAsync("disposeDatePickerPopup", _popupHost);
                // The popup is disposed first so the script can still reach the host element, and
                // only then is the module reference released. Only a lost circuit is ignored here.
                await _overlayModule.DisposeAsync();
            }
            catch (JSDisconnectedException) { } // Ignoramos si el circuito de Blazor se cayó
        }
    }

    /// <summary>
    /// This only records the new state. The overlay call itself happens in OnAfterRenderAsync,
    /// which runs after the re-render that this event handler triggers.
    /// </summary>
    private Task HandleCalendarOpenAsync(bool isOpen)
    {
        _isCalendarOpen = isOpen;
        return Task.CompletedTask;
    }
}
