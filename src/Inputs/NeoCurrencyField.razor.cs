using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public partial class NeoCurrencyField : ComponentBase
{
    /// <summary>
    /// Identificador HTML del campo.
    /// </summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// Valor editable del campo de moneda.
    /// </summary>
    [Parameter] public decimal Value { get; set; }

    /// <summary>
    /// Se invoca cuando <see cref="Value"/> cambia.
    /// </summary>
    [Parameter] public EventCallback<decimal> ValueChanged { get; set; }

    /// <summary>
    /// Texto visible en el header del field-set.
    /// </summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Texto de marcador de posición.
    /// </summary>
    [Parameter] public string? Placeholder { get; set; } = "0.00";

    /// <summary>
    /// Estilo visual del componente.
    /// </summary>
    [Parameter] public FluentInputAppearance Appearance { get; set; } = FluentInputAppearance.Outline;

    /// <summary>
    /// Símbolo de moneda usado cuando <see cref="IconStart"/> no se proporciona.
    /// </summary>
    [Parameter] public string CurrencySymbol { get; set; } = "S/";

    /// <summary>
    /// Incremento del campo.
    /// </summary>
    [Parameter] public string? Step { get; set; } = "0.01";

    /// <summary>
    /// Valor mínimo permitido.
    /// </summary>
    [Parameter] public string? Min { get; set; } = "0";

    /// <summary>
    /// Mensaje visible cuando el texto ingresado no puede interpretarse como importe de moneda.
    /// </summary>
    [Parameter] public string? ParsingErrorMessage { get; set; } = "Ingrese un importe monetario válido";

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
    /// The field is disabled when either its own Disabled flag or the cascading NeoLocked value is
    /// true, so a locked ancestor overrides Disabled="false". ReadOnly is passed through separately
    /// and is not affected by the lock. The markup passes this value rather than Disabled to the
    /// inner number field, so a new binding should use it too. With no IconStart fragment, the left
    /// slot shows CurrencySymbol instead.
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
    /// Valor máximo permitido.
    /// </summary>
    [Parameter] public string? Max { get; set; }

    /// <summary>
    /// Indica si debe ocultarse el control de incremento y decremento.
    /// </summary>
    [Parameter] public bool HideStep { get; set; }

    /// <summary>
    /// Estilo inline adicional para el wrapper del componente.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Clases CSS adicionales para el wrapper del componente.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Contenido del slot izquierdo.
    /// Si no se proporciona, se muestra <see cref="CurrencySymbol"/>.
    /// </summary>
    [Parameter] public RenderFragment? IconStart { get; set; }

    /// <summary>
    /// Contenido del slot derecho.
    /// </summary>
    [Parameter] public RenderFragment? IconEnd { get; set; }

    /// <summary>
    /// Descripción contextual opcional.
    /// </summary>
    [Parameter] public string? Description { get; set; }
}
