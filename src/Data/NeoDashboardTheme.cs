using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Dashboard color themes
/// </summary>
public enum NeoDashboardTheme
{
    /// <summary>
    /// Light theme (default)
    /// </summary>
    Light,

    /// <summary>
    /// Dark theme
    /// </summary>
    Dark,

    /// <summary>
    /// Corporate or branded theme
    /// </summary>
    Corporate
}
