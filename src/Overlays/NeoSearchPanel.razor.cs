using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Visual variant of <see cref="NeoSearchPanel"/>.
/// </summary>
public enum NeoSearchPanelVariant
{
    /// <summary>Top command bar combining search input, quick actions, filter chips, scope, and active context.</summary>
    Inline,

    /// <summary>Docked sidebar panel with full filter + results area, suitable for document/explorer scenarios.</summary>
    Panel,

    /// <summary>Modal-friendly search dialog rendered in place — callers wire modal open/close themselves.</summary>
    Dialog,

    /// <summary>Compact lookup picker for selecting one item in a form scenario (account, supplier, user).</summary>
    Lookup,

    /// <summary>Single-row minimal search bar (search input + primary action only).</summary>
    Compact
}

/// <summary>
/// Search behavior mode for <see cref="NeoSearchPanel"/>.
/// </summary>
public enum NeoSearchMode
{
    /// <summary>Search runs only when the user submits (Enter key or search button click).</summary>
    Manual,

    /// <summary>Search runs every time the input value changes, with no delay. Use sparingly — typically against small in-memory collections.</summary>
    Auto,

    /// <summary>Search runs after the configured DebounceMs elapses since the last input change.</summary>
    Debounced
}
