namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Modal dialog: <see cref="NeoOverlayBase"/> put to use with its own parameters (title,
/// description, open state, dismiss, Escape and outside-click closing, body and footer).
/// </summary>
public class NeoDialog : NeoOverlayBase
{
}
