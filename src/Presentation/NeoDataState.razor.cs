namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Determines visual state of NeoDataState.
/// </summary>
public enum NeoDataState
{
    /// <summary>
    /// Loading is first, so a default value shows the loading state.
    /// </summary>
    Loading,
    Empty,
    Error,
    Content,
    Forbidden
}

/// <summary>
/// Load state of a data view.
/// </summary>
public enum DataViewState
{
    /// <summary>
    /// Same members as NeoDataState but with Ready instead of Content; values do not line up beyond
    /// Error.
    /// </summary>
    Loading,
    Empty,
    Ready,
    Error,
    Forbidden
}
