using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Barra de acciones estandarizada para módulos SolleVo.
/// Se usa típicamente arriba de CRUDs, formularios o pantallas administrativas.
/// </summary>
public partial class NeoToolbar : ComponentBase
{
    #region Parameters
    /// <summary>
    /// Acciones a la izquierda de la barra de herramientas.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Acciones a la derecha de la barra de herramientas.
    /// </summary>
    [Parameter]
    public RenderFragment? EndContent { get; set; }

    /// <summary>
    /// Clase CSS adicional.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos inline adicionales.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Texto corto de descripción para uso en TreeView, Drawer o componentes que requieren
    /// una línea descriptiva secundaria.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }
    #endregion Parameters
}
