/*
 * Tracks a ribbon color value and remembers the last explicitly chosen color apart from the
 * automatic one. Incoming parameters and user selections both update that memory, skipping any
 * color exactly equal to AutomaticColor, so the last-color action keeps the previous explicit
 * choice. Every selection goes through SetColorAsync, which raises ValueChanged and then runs the
 * optional Command with this component.
 */
using Microsoft.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Inputs;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public partial class NeoRibbonColorPicker
{
    [Parameter] public NeoRibbonCommand? Command { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool ShowAutomatic { get; set; } = true;
    [Parameter] public string AutomaticColor { get; set; } = "var(--neutral-foreground-rest)";
    [Parameter] public bool ShowAlpha { get; set; }
    [Parameter] public NeoColorPickerPalette Palette { get; set; } = NeoColorPickerPalette.Standard;
    [Parameter] public string Label { get; set; } = "Color";
    [Parameter] public bool Disabled { get; set; }

    [Parameter] public string Value { get; set; } = "var(--accent-fill-rest)";

    private string _lastExplicitColor = "var(--accent-fill-rest)";

    private string LastColor => _lastExplicitColor;
    private string EffectiveLabel => Command?.Label ?? Label ?? "Color";
    /// <summary>
    /// Disabled by its own flag or by an attached command reporting Enabled false; a null Command
    /// leaves it enabled.
    /// </summary>
    private bool _isDisabled => Disabled || Command is { Enabled: false };

    protected override void OnParametersSet()
    {
        if (!string.Equals(Value, AutomaticColor, StringComparison.Ordinal))
        {
            _lastExplicitColor = Value;
        }
    }

    private Task ApplyLastColorAsync() => SetColorAsync(LastColor);
    /// <summary>
    /// Falls back to the neutral foreground when AutomaticColor has been set to null.
    /// </summary>
    private Task ApplyAutomaticAsync() => SetColorAsync(AutomaticColor ?? "var(--neutral-foreground-rest)");
    private Task SelectColorAsync(string color) => SetColorAsync(color);

    private async Task SetColorAsync(string color)
    {
        // A disabled picker changes nothing and invokes neither callback nor command.
        if (_isDisabled)
        {
            return;
        }

        Value = color;

        if (!string.Equals(color, AutomaticColor, StringComparison.Ordinal))
        {
            _lastExplicitColor = color;
        }

        await ValueChanged.InvokeAsync(color);

        if (Command is not null)
        {
            await Command.ExecuteAsync(this);
        }
    }
}
