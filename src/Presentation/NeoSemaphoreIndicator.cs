using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Data for a semaphore indicator: label, actual and target values, display format
/// and an optional previous value for trends.
/// </summary>
public class NeoSemaphoreIndicator
{
    /// <summary>
    /// Gets or sets the indicator label (e.g., "Velocidad", "Precisión").
    /// </summary>
    public string Label { get; set; } = "";

    /// <summary>
    /// Gets or sets the actual value (0-100 typically).
    /// </summary>
    public double ActualValue { get; set; }

    /// <summary>
    /// Gets or sets the target/goal value.
    /// </summary>
    public double TargetValue { get; set; }

    /// <summary>
    /// Gets or sets the display format for the value (default: "N").
    /// Examples: "N" (1,234), "P" (123%), "C" (RD$123.45), "F2" (1234.00).
    /// </summary>
    public string Format { get; set; } = "N";

    /// <summary>
    /// Gets or sets whether the indicator is inverted (lower is better).
    /// E.g., a limit indicator where high values are bad.
    /// </summary>
    public bool IsInverted { get; set; }

    /// <summary>
    /// Gets or sets the previous value for trend indicators (optional).
    /// </summary>
    public double? PreviousValue { get; set; }
}
