namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Formats supported for the header icon badge.
/// </summary>
public enum NeoFileDownloadFormat
{
    /// <summary>Generic document (no dedicated badge).</summary>
    Generic,
    /// <summary>PDF — red badge with white "PDF" text.</summary>
    Pdf,
    /// <summary>Excel — green badge with white "XLS" text.</summary>
    Excel,
    /// <summary>CSV — teal-green badge with white "CSV" text.</summary>
    Csv
}
