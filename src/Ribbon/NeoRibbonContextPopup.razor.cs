/*
 * Opens a popup at the pointer position of the triggering mouse event, and only when a cascading
 * NeoRibbon is present. The popup holds a mini toolbar and a command menu. The render that opens
 * it moves focus into the popup. Escape closes it and then returns focus to the origin element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Layout;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public partial class NeoRibbonContextPopup : ComponentBase
{
    [CascadingParameter]
    internal NeoRibbon? Ribbon { get; set; }

    [Parameter]
    public RenderFragment? TargetContent { get; set; }

    [Parameter]
    public RenderFragment? MiniToolbarContent { get; set; }

    [Parameter]
    public IReadOnlyList<NeoRibbonCommand> MenuCommands { get; set; } = [];

    private bool _isOpen;
    private bool _focusOnRender;
    private ElementReference _popup;
    private ElementReference _origin;
    private string _left = "0px";
    private string _top = "0px";

    private Task OpenAsync(MouseEventArgs args)
    {
        // Invariant formatting keeps the decimal point a '.' in CSS values whatever the current
        // culture is.
        _left = FormattableString.Invariant($"{args.ClientX}px");
        _top = FormattableString.Invariant($"{args.ClientY}px");
        // Without a ribbon, the popup stays closed and no focus move is queued.
        _isOpen = Ribbon is not null;
        _focusOnRender = _isOpen;
        return Task.CompletedTask;
    }

    private async Task CloseAsync()
    {
        _isOpen = false;
        // Renders the closed state before focus returns to the origin.
        await InvokeAsync(StateHasChanged);

        try
        {
            // A focus failure is ignored so closing still completes.
            await _origin.FocusAsync();
        }
        catch (InvalidOperationException)
        {
        }
    }

    private Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        return args.Key == "Escape" ? CloseAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// Moves focus into the popup once, on the render that opens it, so it receives Escape key
    /// presses; the menu then moves focus on to its first item.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusOnRender)
        {
            _focusOnRender = false;
            try
            {
                await _popup.FocusAsync();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
