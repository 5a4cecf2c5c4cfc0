/*
 * Renders the console window header: a start area with a status icon, an optional title icon and
 * an optional title block, followed by an optional actions area. The status icon's CSS class,
 * tooltip and accessible label all derive from State, so one parameter drives both the visual
 * state and the spoken text. Caller classes and unmatched attributes land on the outer div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Barra superior del WindowShell donde viven título y acciones.
/// </summary>
public class NeoVmConsoleHeader : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "neo-vmconsole-header " + (Class));
        // Added after the class attribute, so a captured class replaces the computed one rather
        // than merging with it.
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "neo-vmconsole-header-start");
        __builder.OpenElement(5, "span");
        // The class suffix is the lower-cased enum name, e.g. Reconnecting yields
        // neo-vmhost-state-reconnecting, so stylesheets must use those exact lower-case names.
        __builder.AddAttribute(6, "class", "neo-vmhost-status-icon neo-vmhost-state-" + ((State.ToString().ToLowerInvariant())));
        __builder.AddAttribute(7, "title", StateLabel);
        __builder.AddAttribute(8, "aria-label", StateLabel);
        __builder.CloseElement();
        if (TitleIcon != null)
        {
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "neo-vmhost-title-icon");
            __builder.AddContent(11, TitleIcon);
            __builder.CloseElement();
        }
        // The block is emitted when either text has non-whitespace content; a whitespace-only
        // Title with a real Subtitle renders only the subtitle span inside it.
        if (!string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Subtitle))
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "neo-vmhost-title-block");
            if (!string.IsNullOrWhiteSpace(Title))
            {
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "class", "neo-vmhost-title");
                __builder.AddContent(16, Title);
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Subtitle))
            {
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "neo-vmhost-subtitle");
                __builder.AddContent(19, Subtitle);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // Actions are a sibling of the start div inside the outer element, not part of the start
        // area.
        if (this.Actions != null)
        {
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "neo-vmconsole-header-actions");
            __builder.AddContent(22, this.Actions);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public RenderFragment? TitleIcon { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public NeoConsoleState State { get; set; } = NeoConsoleState.Disconnected;
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Spanish label used for both title and aria-label of the status icon; Disconnected and any
    /// value not listed fall back to Desconectado, which matches the default of State.
    /// </summary>
    private string StateLabel => State switch
    {
        NeoConsoleState.Connecting => "Conectando",
        NeoConsoleState.Reconnecting => "Reconectando",
        NeoConsoleState.Connected => "Conectado",
        NeoConsoleState.Offline => "Apagado",
        NeoConsoleState.Error => "Error",
        _ => "Desconectado"
    };
}
