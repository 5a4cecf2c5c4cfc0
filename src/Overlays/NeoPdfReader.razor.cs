using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Controls how PDF.js lays out pages when <see cref="NeoPdfReader.Embed"/> is enabled.
/// </summary>
public enum NeoPdfScrollMode
{
    /// <summary>
    /// One page per view; PDF.js uses vertical scrolling between pages.
    /// Default for embed mode.
    /// </summary>
    SinglePage = 0,

    /// <summary>
    /// All pages stacked vertically; smooth scroll navigation.
    /// </summary>
    Continuous = 1,

    /// <summary>
    /// Two pages side by side; useful for book-style reading.
    /// </summary>
    TwoUp = 2
}

/// <summary>
/// Controls how PDF.js determines initial scale in embed mode.
/// Maps directly to PDF.js's <c>currentScaleValue</c> presets.
/// </summary>
public enum NeoPdfZoomMode
{
    /// <summary>
    /// Scale to fit width; vertical scroll if content is taller than the container.
    /// Default for embed mode.
    /// </summary>
    FitWidth = 0,

    /// <summary>
    /// Scale to fit height; horizontal scroll if content is wider than the container.
    /// </summary>
    FitHeight = 1,

    /// <summary>
    /// Scale so the entire page fits the container (no scrolling).
    /// </summary>
    FitBoth = 2,

    /// <summary>
    /// Use <see cref="NeoPdfReader.InitialZoom"/> as a numeric scale (1.0 = 100%).
    /// </summary>
    Custom = 3
}
