/*
 * Shows a keyboard-navigable menu of commands and runs the one the user picks, then asks its owner
 * to dismiss it. Only visible commands are shown, and the arrow, Home and End keys move among the
 * enabled ones. The active position is tracked by index; after a render that follows a move, DOM
 * focus goes to the item registered in _items under that index. Enter, Space or a click run a
 * command through ExecuteAsync, and ClickAsync ignores the click the browser makes from a key that
 * was already handled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public partial class NeoRibbonContextMenu : ComponentBase
{
    [Parameter]
    public IReadOnlyList<NeoRibbonCommand> Commands { get; set; } = [];

    [Parameter]
    public EventCallback DismissRequested { get; set; }

    /// <summary>
    /// Rebuilt on every read, so indices always refer to the current Commands.
    /// </summary>
    private IReadOnlyList<NeoRibbonCommand> VisibleCommands => Commands.Where(command => command.Visible).ToArray();

    private int _activeIndex;
    private bool _keyActivated;
    private readonly Dictionary<int, ElementReference> _items = [];
    // True on opening and after an arrow key, so the next render moves DOM focus to the active item.
    private bool _focusActive = true;

    private int ActiveIndex
    {
        // Returns -1 when nothing is visible; otherwise clamps a stale index, e.g. 5 with three
        // visible commands gives 2.
        get => VisibleCommands.Count == 0
            ? -1
            : Math.Clamp(_activeIndex, 0, VisibleCommands.Count - 1);
    }

    private async Task ExecuteAsync(NeoRibbonCommand command)
    {
        // The command runs to completion before dismissal is requested.
        await command.ExecuteAsync(this);
        await DismissRequested.InvokeAsync();
    }

    /// <summary>
    /// Skips the click (Detail 0) the browser makes from the Enter or Space that the keydown
    /// handler already ran; mouse clicks always run.
    /// </summary>
    private Task ClickAsync(MouseEventArgs args, NeoRibbonCommand command)
    {
        var fromKey = _keyActivated && args.Detail == 0;
        // Cleared on both paths so a later real mouse click is not skipped.
        _keyActivated = false;
        return fromKey ? Task.CompletedTask : ExecuteAsync(command);
    }

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
        {
            await DismissRequested.InvokeAsync();
            return;
        }

        // Pairs each enabled command with its position among the visible commands, which is the
        // index space ActiveIndex uses.
        var enabled = VisibleCommands
            .Select((command, index) => (command, index))
            .Where(item => item.command.Enabled)
            .ToArray();

        if (enabled.Length == 0)
        {
            return;
        }

        if (args.Key is "Enter" or " ")
        {
            // Set before executing so the click the browser makes from this key is recognised in
            // ClickAsync.
            _keyActivated = true;
            await ExecuteAsync(VisibleCommands[ActiveIndex]);
            return;
        }

        if (args.Key is "ArrowDown" or "ArrowUp" or "Home" or "End")
        {
            // Gives -1 if the active item is disabled; Math.Max below then treats it as the first
            // enabled item.
            var currentIndex = Array.FindIndex(enabled, item => item.index == ActiveIndex);
            // The list wraps. With visible [A, B disabled, C], enabled holds indices 0 and 2:
            // ArrowDown from A gives (0+1)%2=1, which is C, and ArrowUp from A gives (0-1+2)%2=1,
            // also C.
            var nextIndex = args.Key switch
            {
                "Home" => 0,
                "End" => enabled.Length - 1,
                "ArrowDown" => (Math.Max(currentIndex, 0) + 1) % enabled.Length,
                _ => (Math.Max(currentIndex, 0) - 1 + enabled.Length) % enabled.Length
            };

            _activeIndex = enabled[nextIndex].index;
            _focusActive = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusActive && _items.TryGetValue(ActiveIndex, out var item))
        {
            // Cleared before awaiting, so a failed focus is not retried on later renders.
            _focusActive = false;
            try
            {
                await item.FocusAsync();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    private void SetActiveIndex(int index)
    {
        // Does not set _focusActive, so no focus move follows.
        _activeIndex = index;
    }
}
