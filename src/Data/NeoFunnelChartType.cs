using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Orientation for funnel chart
/// </summary>
public enum NeoFunnelOrientation
{
    /// <summary>
    /// Vertical orientation (traditional top to bottom)
    /// </summary>
    Vertical,

    /// <summary>
    /// Horizontal orientation (traditional left to right)
    /// </summary>
    Horizontal,
}

/// <summary>
/// Color scheme for funnel chart
/// </summary>
public enum NeoFunnelColorScheme
{
    /// <summary>
    /// Sequential color gradient (single hue from light to dark)
    /// </summary>
    Sequential,

    /// <summary>
    /// Categorical colors (different hues for each stage)
    /// </summary>
    Categorical,
}
