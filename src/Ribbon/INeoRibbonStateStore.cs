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
    /// Implementations should return a usable state for a first load and honor the cancellation
    /// token.
    /// </summary>
    ValueTask<NeoRibbonState> LoadAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Saving the same state again should be harmless, since callers may save repeatedly.
    /// </summary>
    ValueTask SaveAsync(NeoRibbonState state, CancellationToken cancellationToken = default);
}
