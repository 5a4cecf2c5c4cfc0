/*
 * Holds the result of an AI analysis as plain settable data: free-text analysis, suggestion and
 * summary, a generation time, and three lists of detected trends, outliers and correlations. Each
 * list starts empty rather than null.
 */
namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Representa un análisis generado por IA sobre un conjunto de datos.
/// Muestra hallazgos automáticos, tendencias, anomalías y correlaciones.
/// </summary>
public class NeoAIInsight
{
    public string? Analysis { get; set; }
    public string? Suggestion { get; set; }
    public string? Summary { get; set; }
    /// <summary>
    /// Nothing here assigns this, so it stays DateTime.MinValue unless a caller sets it.
    /// </summary>
    public DateTime GeneratedAt { get; set; }
    public List<NeoDetectedTrend> Trends { get; set; } = [];
    public List<NeoDetectedOutlier> Outliers { get; set; } = [];
    public List<NeoDetectedCorrelation> Correlations { get; set; } = [];
}

public class NeoDetectedTrend
{
    public string Metric { get; set; } = "";
    public string Direction { get; set; } = "";
    public double ChangePercent { get; set; }
    public string? Description { get; set; }
}

public class NeoDetectedOutlier
{
    public string Label { get; set; } = "";
    public double Value { get; set; }
    /// <summary>
    /// Kept next to Value so the observed and expected numbers can be shown side by side.
    /// </summary>
    public double ExpectedValue { get; set; }
    public string? Description { get; set; }
}

public class NeoDetectedCorrelation
{
    public string MetricA { get; set; } = "";
    public string MetricB { get; set; } = "";
    public double Coefficient { get; set; }
    public string? Description { get; set; }
}
