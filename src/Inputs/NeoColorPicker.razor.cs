using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>
/// Color palette type
/// </summary>
public enum NeoColorPickerPalette
{
    /// <summary>
    /// Categorical colors (distinct hues)
    /// </summary>
    Categorical,

    /// <summary>
    /// Sequential colors (light to dark)
    /// </summary>
    Sequential,

    /// <summary>
    /// Diverging colors (two hues)
    /// </summary>
    Diverging,

    /// <summary>
    /// Standard document colors (the ribbon color picker's default)
    /// </summary>
    Standard,
}

/// <summary>
/// Size of the color picker component
/// </summary>
public enum NeoColorPickerSize
{
    /// <summary>
    /// Small size
    /// </summary>
    Small,

    /// <summary>
    /// Medium size (default)
    /// </summary>
    Medium,
}
