/*
 * Adds child content to the ribbon as a control group.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public partial class NeoRibbonControlGroup : ComponentBase
{
    [CascadingParameter]
    internal NeoRibbonGroupLayoutContext? LayoutContext { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    protected override void OnInitialized()
    {
        // The group registers itself with the surrounding group layout, if there is one, once when
        // it initialises.
        LayoutContext?.Register(this, NeoRibbonLayoutControlFamily.ControlGroup);
    }
}
