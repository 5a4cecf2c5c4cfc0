namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Semantic intent for <see cref="NeoToastRequest"/> entries.
/// </summary>
public enum NeoToastIntent
{
    /// <summary>Neutral informational toast.</summary>
    Info,

    /// <summary>Positive: completed operation, success.</summary>
    Success,

    /// <summary>Caution: degraded state, partial completion, recoverable issue.</summary>
    Warning,

    /// <summary>Error: operation failed, restart required, validation blocked.</summary>
    Error,

    /// <summary>Long-running indicator: still working; replaces with success/error on completion.</summary>
    Progress
}
