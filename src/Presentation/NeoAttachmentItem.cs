/*
 * Describes one attachment for display: identity and name, content type, size, uploader and time,
 * status with optional progress and error text, and download and remove flags that both default to
 * true.
 */
namespace SolleVo.UiKit.Blazor.Components.Presentation;

public sealed class NeoAttachmentItem
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? ContentType { get; set; }
    public long SizeBytes { get; set; }
    public string? UploadedBy { get; set; }
    public DateTimeOffset? UploadedAt { get; set; }
    /// <summary>
    /// A separate text form of the upload time; nothing here derives it from UploadedAt.
    /// </summary>
    public string? UploadedAtText { get; set; }
    public NeoAttachmentStatus Status { get; set; }
    public double? Progress { get; set; }
    public string? ErrorMessage { get; set; }
    public bool CanDownload { get; set; } = true;
    public bool CanRemove { get; set; } = true;
}
