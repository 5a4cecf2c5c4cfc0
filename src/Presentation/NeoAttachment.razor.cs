namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Status of an attachment.
/// </summary>
public enum NeoAttachmentStatus
{
    /// <summary>Available for use.</summary>
    Available,

    /// <summary>Currently uploading.</summary>
    Uploading,

    /// <summary>Being processed server-side.</summary>
    Processing,

    /// <summary>Upload or processing failed.</summary>
    Error
}
