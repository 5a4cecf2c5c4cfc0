/*
 * Immutable value record grouping mount, connection, canvas-focus flags and active-element
 * strings.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed record NeoNoVncConsoleFocusInfo(
    bool Mounted,
    bool Connected,
    bool CanvasFocused,
    string ActiveElement,
    string ActiveClass);
