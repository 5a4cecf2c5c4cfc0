/*
 * Renders the console window footer as a div with optional start and end regions, each wrapping a
 * caller-supplied fragment. With neither fragment set, only the empty outer div with its classes
 * and extra attributes is produced.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Pie del WindowShell: acciones inferiores y notificaciones.
/// </summary>
public class NeoVmConsoleFooter : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // A null Class leaves a trailing space, e.g. "neo-vmconsole-footer ".
        __builder.AddAttribute(1, "class", "neo-vmconsole-footer " + (Class));
        // Captured attributes are added after the class, so a class attribute passed by the caller
        // replaces the built one instead of merging with it.
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        if (StartContent != null)
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "neo-vmconsole-footer-start");
            __builder.AddContent(5, StartContent);
            __builder.CloseElement();
        }
        if (EndContent != null)
        {
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "neo-vmconsole-footer-end");
            __builder.AddContent(8, EndContent);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    [Parameter] public RenderFragment? StartContent { get; set; }
    [Parameter] public RenderFragment? EndContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
}
