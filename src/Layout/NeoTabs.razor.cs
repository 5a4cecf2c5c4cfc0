using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Componente de pestañas estandarizado con encabezado tipo card,
/// soporte de header items y estilos unificados para la UI-Kit IDP.
/// </summary>
public partial class NeoTabs : ComponentBase
{
    #region Parameters

    /// <summary>
    /// Items basados en NeoTabItem para generar pestañas automáticamente.
    /// </summary>
    [Parameter]
    public IEnumerable<NeoTabItem>? Items { get; set; }

    /// <summary>
    /// Contenido alternativo tipo markup (FluentTabItem).
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Template opcional del panel de cada pestaña.
    /// Si no se define, se usa el contenido generado por defecto.
    /// </summary>
    [Parameter]
    public RenderFragment<NeoTabItem>? TabPanelTemplate { get; set; }

    /// <summary>
    /// Template opcional del encabezado de cada pestaña.
    /// Si no se define, se renderiza el título simple.
    /// </summary>
    [Parameter]
    public RenderFragment<NeoTabItem>? TabHeaderTemplate { get; set; }

    /// <summary>
    /// Contenido opcional a la derecha del header (badges, botones, TextBox, filtros, etc).
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderContent { get; set; }

    /// <summary>
    /// Título del panel (tipo toolbar).
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Subtítulo opcional.
    /// </summary>
    [Parameter]
    public string? Subtitle { get; set; }

    /// <summary>
    /// Clases adicionales para el contenedor raíz.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilo inline del contenedor raíz.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Muestra el indicador visual de la pestaña activa.
    /// </summary>
    [Parameter]
    public bool ShowActiveIndicator { get; set; } = true;

    /// <summary>
    /// Tamaño de las pestañas.
    /// </summary>
    [Parameter]
    public Microsoft.FluentUI.AspNetCore.Components.TabSize Size { get; set; } = Microsoft.FluentUI.AspNetCore.Components.TabSize.Medium;

    /// <summary>
    /// ID de la pestaña activa.
    /// </summary>
    [Parameter]
    public string? ActiveTabId { get; set; }

    /// <summary>
    /// Evento cuando cambia la pestaña activa.
    /// </summary>
    [Parameter]
    public EventCallback<string> ActiveTabIdChanged { get; set; }

    /// <summary>
    /// Indica si se debe mostrar el estado de error.
    /// </summary>
    [Parameter]
    public bool HasError { get; set; }

    /// <summary>
    /// Texto visible de error o validación negativa para presentación consistente.
    /// </summary>
    [Parameter]
    public string? ErrorText { get; set; }

    /// <summary>
    /// Texto visible de ayuda o confirmación secundaria para presentación consistente.
    /// </summary>
    [Parameter]
    public string? HelperText { get; set; }

    /// <summary>
    /// Texto corto de descripción para uso en TreeView, Drawer o componentes que requieren
    /// una línea descriptiva secundaria.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }
    #endregion

    #region Methods

    /// <summary>
    /// Builds the root CSS class list. "neo-tabs-shell" always comes first, then "has-error" when
    /// HasError is set, then any caller classes. With HasError true and Class "wide", the result is
    /// "neo-tabs-shell has-error wide".
    /// </summary>
    private string GetWrapperClass()
    {
        var classes = new List<string> { "neo-tabs-shell" };

        if (HasError)
            classes.Add("has-error");

        // Null and empty Class are skipped, so no trailing space is emitted. A whitespace-only
        // Class still passes this check and is appended.
        if (!string.IsNullOrEmpty(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Updates the local copy before raising the callback, so this component renders the new tab
    /// even when the parent does not bind ActiveTabId. If the parent does bind it, its next
    /// parameter set overwrites this value.
    /// </summary>
    private async Task OnActiveTabIdChanged(string tabId)
    {
        ActiveTabId = tabId;
        await ActiveTabIdChanged.InvokeAsync(tabId);
    }

    #endregion
}
