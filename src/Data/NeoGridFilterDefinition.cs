namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Define un filtro disponible en el panel "Filtros avanzados" del <c>NeoGrid</c>.
/// <para>
/// El programador declara solo los filtros que el usuario debe poder aplicar y la
/// propiedad del modelo sobre la que actuan: <c>Selector = DataType =&gt; DataType.Tradename</c>.
/// El grid evalua <see cref="Selector"/> para cada fila y combina el resultado con el
/// resto de filtros y con la busqueda rapida.
/// </para>
/// </summary>
public sealed class NeoGridFilterDefinition<TGridItem>
{
    /// <summary>Clave estable del filtro (columna logica). Unica dentro del grid.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>Etiqueta visible en el panel y en los chips.</summary>
    public string? Title { get; set; }

    /// <summary>Comportamiento de edicion y operadores compatibles.</summary>
    public NeoGridFilterType Type { get; set; }

    /// <summary>
    /// Selector de la propiedad del modelo sobre la que filtrar. Si se omite, el filtro
    /// sigue pudiendo referenciarse desde codigo pero no participa en el filtrado.
    /// </summary>
    public Func<TGridItem, object?>? Selector { get; set; }

    /// <summary>
    /// Operadores que se ofrecen en la UI. Si queda vacio, se
    /// usan los defaults del <see cref="Type"/> (ver
    /// <see cref="NeoGridFilterEngine.GetDefaultOperators"/>).
    /// </summary>
    public IReadOnlyList<NeoGridFilterOperator>? Operators { get; set; }

    /// <summary>Operador preseleccionado al abrir el editor. Si queda vacio se usa el primero disponible.</summary>
    public NeoGridFilterOperator? DefaultOperator { get; set; }

    /// <summary>
    /// Opciones predefinidas. En <see cref="NeoGridFilterType.Select"/> el panel muestra un
    /// selector de estas opciones; en otros tipos son opciones sugeridas.
    /// </summary>
    public IReadOnlyList<NeoGridFilterOption>? Options { get; set; }

    /// <summary>Placeholder del campo de valor (Text/Number/Date).</summary>
    public string? Placeholder { get; set; }

    /// <summary>Formato de display del valor (<c>d</c>, <c>C2</c>, ...). Solo visual.</summary>
    public string? ValueFormat { get; set; }

    /// <summary>Ancho opcional del campo de valor (ej. <c>"220px"</c>).</summary>
    public string? Width { get; set; }

    /// <summary>Si <c>false</c>, este filtro no participa en la busqueda rapida global.</summary>
    public bool IncludeInSearch { get; set; } = true;

    /// <summary>Si <c>true</c>, los filtros Select permiten varias opciones en OR.</summary>
    public bool AllowMultipleOptions { get; set; } = true;

    /// <summary>Origen del filtro. Builders escriben <see cref="NeoGridFilterSource.BuilderAuto"/>; el usuario, <see cref="NeoGridFilterSource.User"/>.</summary>
    public NeoGridFilterSource Source { get; set; }

    /// <summary>
    /// Falls back to Key, so chips always show some title even when Title is blank.
    /// </summary>
    public string DisplayTitle => string.IsNullOrWhiteSpace(Title) ? Key : Title!;
}
