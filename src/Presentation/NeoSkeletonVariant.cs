namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Shape variant for the skeleton primitive.
/// </summary>
public enum NeoSkeletonVariant
{
    /// <summary>Single thin line (use Width/Height to size).</summary>
    Line,
    /// <summary>Rectangle block (use Width/Height to size).</summary>
    Rectangle,
    /// <summary>Circle (uses Width as diameter; Height is ignored).</summary>
    Circle
}
