/*
 * Two AI insight export formats; Pdf is the zero default.
 */
namespace SolleVo.UiKit.Blazor.Components.Presentation;

public enum NeoAIInsightExportFormat
{
    Pdf,
    Html
}
