/*
 * Drawer modality, scope and close behavior; Modal, Content and ActiveOnly are the zero defaults.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public enum NeoDrawerPaneMode
{
    Modal,
    Modeless
}

public enum NeoDrawerScope
{
    Content,
    Window
}

public enum NeoDrawerCloseBehavior
{
    ActiveOnly,
    CascadeChildren,
    All
}
