using System.Threading;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Optional persistence abstraction for the NeoRibbon UI state.
/// WASM and Server hosts can supply their own implementations (localStorage, REST API, etc).
/// </summary>
public interface INeoRibbonStateStore
{
    /// <summary>
    /// Implementations should return null when nothing is saved yet, so the ribbon keeps its
    /// defaults, and honor the cancellation token.
    /// </summary>
    ValueTask<NeoRibbonState?> LoadAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Saving the same state again should be harmless, since callers may save repeatedly.
    /// </summary>
    ValueTask SaveAsync(NeoRibbonState state, CancellationToken cancellationToken = default);
}
