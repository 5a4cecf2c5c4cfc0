/*
 * Slider orientation and the two thumb sizes used by the slider.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public enum SliderOrientation
{
    Horizontal,
    Vertical
}

public enum SliderSize
{
    Small,      // 14px thumb
    Medium      // 16px thumb
}
