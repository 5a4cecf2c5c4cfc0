using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Types of content that can be rendered in a dashboard tile
/// </summary>
public enum NeoDashboardTileType
{
    /// <summary>
    /// Chart visualization
    /// </summary>
    Chart,

    /// <summary>
    /// Key Performance Indicator metric
    /// </summary>
    Kpi,

    /// <summary>
    /// Data table visualization
    /// </summary>
    Table,

    /// <summary>
    /// Image content
    /// </summary>
    Image,

    /// <summary>
    /// Text/custom content
    /// </summary>
    Text
}
