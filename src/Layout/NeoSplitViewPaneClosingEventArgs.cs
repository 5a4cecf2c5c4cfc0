namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// Passed to pane-closing handlers; any handler can set Cancel to keep the pane open.
/// </summary>
public sealed class NeoSplitViewPaneClosingEventArgs
{
    /// <summary>
    /// Set to <see langword="true"/> to prevent pane closing.
    /// </summary>
    public bool Cancel { get; set; }
}
