using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public partial class NeoDateRangePicker : ComponentBase
{
    /// <summary>
    /// Identificador HTML del campo de inicio.
    /// </summary>
    [Parameter] public string? StartId { get; set; }

    /// <summary>
    /// Identificador HTML del campo de fin.
    /// </summary>
    [Parameter] public string? EndId { get; set; }

    /// <summary>
    /// Valor actual del selector de fecha inicial.
    /// </summary>
    [Parameter] public DateTime? StartValue { get; set; }

    /// <summary>
    /// Se invoca cuando cambia el valor de la fecha inicial.
    /// </summary>
    [Parameter] public EventCallback<DateTime?> StartValueChanged { get; set; }

    /// <summary>
    /// Valor actual del selector de fecha final.
    /// </summary>
    [Parameter] public DateTime? EndValue { get; set; }

    /// <summary>
    /// Se invoca cuando cambia el valor de la fecha final.
    /// </summary>
    [Parameter] public EventCallback<DateTime?> EndValueChanged { get; set; }

    /// <summary>
    /// Texto visible en el encabezado del componente.
    /// </summary>
    [Parameter] public string? StartLabel { get; set; } = "Desde";

    /// <summary>
    /// Texto visible en el encabezado del componente.
    /// </summary>
    [Parameter] public string? EndLabel { get; set; } = "Hasta";

    /// <summary>
    /// Texto de marcador de posición.
    /// </summary>
    [Parameter] public string? StartPlaceholder { get; set; } = "Fecha inicial";

    /// <summary>
    /// Texto de marcador de posición.
    /// </summary>
    [Parameter] public string? EndPlaceholder { get; set; } = "Fecha final";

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
    /// A single effective flag disables both inner pickers. Each inner picker also receives the
    /// same cascading lock, so the lock applies even without this flag.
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
    /// Clases CSS adicionales.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Estilo inline adicional.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Texto del divisor entre ambas fechas.
    /// </summary>
    [Parameter] public string? DividerText { get; set; } = "a";

    /// <summary>
    /// Descripción contextual opcional.
    /// </summary>
    [Parameter] public string? Description { get; set; }
}
