namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Status of a transaction.
/// </summary>
public enum NeoTransactionStatus
{
    /// <summary>Completed successfully.</summary>
    Completed,

    /// <summary>Pending completion.</summary>
    Pending,

    /// <summary>Failed.</summary>
    Failed,

    /// <summary>Cancelled.</summary>
    Cancelled,

    /// <summary>Currently processing.</summary>
    Processing
}
