using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Types of charts that can be rendered in a dashboard tile
/// </summary>
public enum NeoDashboardChartType
{
    /// <summary>
    /// Bar chart (vertical bars)
    /// </summary>
    Bar,

    /// <summary>
    /// Line chart
    /// </summary>
    Line,

    /// <summary>
    /// Area chart (filled line chart)
    /// </summary>
    Area,

    /// <summary>
    /// Pie chart
    /// </summary>
    Pie,

    /// <summary>
    /// Scatter plot
    /// </summary>
    Scatter,

    /// <summary>
    /// Radar chart (spider chart)
    /// </summary>
    Radar,

    /// <summary>
    /// Gauge chart (odometer)
    /// </summary>
    Gauge,

    /// <summary>
    /// Funnel chart
    /// </summary>
    Funnel,
}
