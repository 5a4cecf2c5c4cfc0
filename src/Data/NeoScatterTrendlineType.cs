using Microsoft.AspNetCore.Components;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Trend line calculation type
/// </summary>
public enum NeoScatterTrendlineType
{
    /// <summary>
    /// Linear regression (y = ax + b)
    /// </summary>
    Linear,

    /// <summary>
    /// Polynomial regression
    /// </summary>
    Polynomial,

    /// <summary>
    /// Exponential regression
    /// </summary>
    Exponential
}
