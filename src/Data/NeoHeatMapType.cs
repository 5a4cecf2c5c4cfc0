using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Types of heat maps that can be rendered
/// </summary>
public enum NeoHeatMapType
{
    /// <summary>
    /// Peru Departamental - map of Peru by departments
    /// </summary>
    PeruDepartamental,

    /// <summary>
    /// Peru Provincial - 196 provinces across Peru
    /// </summary>
    PeruProvincial,

    /// <summary>
    /// World - global world map
    /// </summary>
    Mundo
}
