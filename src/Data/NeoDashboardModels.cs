/*
 * Plain data holders for dashboards: tiles with position, size, query and chart settings, and
 * filters pairing a field, operator and value.
 */
using System.ComponentModel.DataAnnotations;

namespace SolleVo.UiKit.Blazor.Components.Data;

public class NeoDashboardTile
{
    /// <summary>
    /// Each new tile gets a fresh Guid unless one is assigned.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = "";
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; } = 3;
    public int Height { get; set; } = 4;
    public NeoDashboardTileType Type { get; set; }
    public Guid QueryId { get; set; }
    public NeoDashboardChartType ChartType { get; set; }
    public bool CrossFiltering { get; set; }
}

public class NeoDashboardFilter
{
    public string Field { get; set; } = "";
    public string Operator { get; set; } = "=";
    public object? Value { get; set; }
    public string? Label { get; set; }
}
