/*
 * Renders a trigger button that shows the current colour; clicking it toggles a floating panel
 * with a hex text field, an optional opacity slider and an optional swatch palette. The panel
 * closes on a backdrop click, on Escape pressed within the container, or when a swatch is picked.
 * Swatch picks, committed hex text and slider moves all pass through SetValue, which updates the
 * local Value and the draft text before raising ValueChanged. The text field edits a draft copy
 * that OnParametersSet resets from Value. Opacity is stored as a trailing two-digit hex pair and
 * converted to and from a 0–100 percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>
/// Selector de color con paleta predefinida y opcionalidad de canal alpha.
/// Es un chip contenido: clickeá el botón de disparador para abrir un panel
/// flotante con paleta de swatches + input hex textual. Escape cierra el panel.
/// </summary>
public class NeoColorPicker : ComponentBase
{
    /// <summary>
    /// Panel visibility is local state only; it is not a parameter, so a parent cannot open or
    /// close the panel.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// Text shown in the hex field, kept apart from Value so partly typed input never reaches Value
    /// until it is committed and valid.
    /// </summary>
    private string _draftHex = "#000000";

    /// <summary>Color actual en formato hex (<c>#RRGGBB</c> o <c>#RRGGBBAA</c>).</summary>
    [Parameter, EditorRequired] public string Value { get; set; } = "#000000";

    /// <summary>Callback que se dispara cuando el usuario elige un color.</summary>
    [Parameter, EditorRequired] public EventCallback<string> ValueChanged { get; set; }

    [Parameter] public bool Disabled { get; set; }

    [CascadingParameter(Name = "NeoLocked")]
    public bool InheritedLocked { get; set; }
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;

    /// <summary>Habilita el slider de opacidad (alpha 0-100%).</summary>
    [Parameter] public bool ShowAlpha { get; set; }

    /// <summary>Mostrar la paleta de swatches rápidos.</summary>
    [Parameter] public bool ShowPalette { get; set; } = true;

    /// <summary>Paleta seleccionada.</summary>
    [Parameter] public NeoColorPickerPalette Palette { get; set; }

    /// <summary>Tamaño del control.</summary>
    [Parameter] public NeoColorPickerSize Size { get; set; }

    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Static palettes keyed by the enum. GetPaletteColors falls back to Categorical for any key
    /// missing here.
    /// </summary>
    private static readonly Dictionary<NeoColorPickerPalette, string[]> Palettes = new()
    {
        [NeoColorPickerPalette.Categorical] = new[]
        {
            "#0078D4", "#107C10", "#D83B01", "#5C2D91",
            "#008272", "#B4009E", "#D13438", "#498205"
        },
        [NeoColorPickerPalette.Sequential] = new[]
        {
            "#DEECF9", "#C7E0F4", "#71AFE5", "#2B88D8",
            "#106EBE", "#005A9E", "#004578", "#002050"
        },
        [NeoColorPickerPalette.Diverging] = new[]
        {
            "#D13438", "#E77C7C", "#F4B8B8", "#E1DFDD",
            "#B8E0B8", "#6FCF6F", "#2E8B2E", "#107C10"
        },
        [NeoColorPickerPalette.Standard] = new[]
        {
            "#C00000", "#FF0000", "#FFC000", "#FFFF00", "#92D050",
            "#00B050", "#00B0F0", "#0070C0", "#002060", "#7030A0"
        }
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        // The handler is on the container, so Escape is caught whether focus is on the trigger,
        // the text field or a swatch.
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnContainerKeyDown));
        // bool.ToString gives "True" or "False", which is lowercased to the "true" and "false"
        // that ARIA expects.
        builder.AddAttribute(5, "aria-disabled", IsEffectivelyDisabled.ToString().ToLowerInvariant());

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "neo-color-picker-trigger");
        builder.AddAttribute(9, "disabled", IsEffectivelyDisabled);
        builder.AddAttribute(10, "aria-haspopup", "true");
        builder.AddAttribute(11, "aria-expanded", _isOpen ? "true" : "false");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOpen));
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "neo-color-picker-swatch");
        // The current Value is used directly as the CSS background, so short and alpha forms
        // render as the browser parses them.
        builder.AddAttribute(15, "style", "background:" + Value);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n        ");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "neo-color-picker-hex");
        builder.AddContent(19, Value);
        builder.CloseElement();
        builder.CloseElement();

        if (_isOpen)
        {
            // The backdrop is rendered before the panel, and clicking it outside the panel closes
            // the panel.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "neo-color-picker-backdrop");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n        ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "neo-color-picker-panel");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "neo-color-picker-input-row");
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "neo-color-picker-swatch neo-color-picker-swatch-lg");
            builder.AddAttribute(30, "style", "background:" + Value);
            builder.CloseElement();
            builder.AddMarkupContent(31, "\n                ");
            builder.OpenElement(32, "input");
            builder.AddAttribute(33, "type", "text");
            builder.AddAttribute(34, "class", "neo-color-picker-hex-input");
            // onchange commits the draft, while the oninput binder below only updates _draftHex on
            // each keystroke and leaves Value untouched.
            builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CommitHex));
            // Nine characters fit "#RRGGBBAA", the longest form IsValidHex accepts.
            builder.AddAttribute(36, "maxlength", "9");
            builder.AddAttribute(37, "placeholder", "#RRGGBB");
            builder.AddAttribute(38, "disabled", IsEffectivelyDisabled);
            builder.AddAttribute(39, "value", BindConverter.FormatValue(_draftHex));
            // Paired with SetUpdatesAttributeName("value"), the same pattern @bind uses, so the
            // renderer treats the input's value as updated by this handler.
            builder.AddAttribute(40, "oninput", EventCallback.Factory.CreateBinder(this, (string? texto) => _draftHex = texto!, _draftHex));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            if (ShowAlpha)
            {
                builder.OpenElement(41, "label");
                builder.AddAttribute(42, "class", "neo-color-picker-alpha-label");
                builder.AddMarkupContent(43, "<span>Opacidad</span>\n                    ");
                builder.OpenElement(44, "input");
                builder.AddAttribute(45, "type", "range");
                builder.AddAttribute(46, "min", "0");
                builder.AddAttribute(47, "max", "100");
                // The slider position comes from Value's alpha pair; with no pair it shows 100.
                builder.AddAttribute(48, "value", GetAlphaPercent());
                builder.AddAttribute(49, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAlphaInput));
                builder.AddAttribute(50, "disabled", IsEffectivelyDisabled);
                builder.CloseElement();
                builder.AddMarkupContent(51, "\n                    ");
                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "neo-color-picker-alpha-value");
                builder.AddContent(54, GetAlphaPercent());
                builder.AddContent(55, "%");
                builder.CloseElement();
                builder.CloseElement();
            }

            if (ShowPalette)
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "neo-color-picker-palette");
                foreach (var color in GetPaletteColors())
                {
                    builder.OpenElement(58, "button");
                    builder.AddAttribute(59, "type", "button");
                    builder.AddAttribute(60, "class", GetPaletteSwatchClasses(color));
                    builder.AddAttribute(61, "style", "background:" + color);
                    builder.AddAttribute(62, "title", color);
                    builder.AddAttribute(63, "disabled", IsEffectivelyDisabled);
                    // foreach gives each iteration a fresh variable, so every swatch's lambda
                    // selects its own colour.
                    builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectColor(color)));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs whenever the parent passes parameters, so a parent re-render discards text typed in the
    /// field but not yet committed.
    /// </summary>
    protected override void OnParametersSet()
    {
        _draftHex = Value;
    }

    /// <summary>
    /// Does nothing while disabled or locked, so the panel cannot open in that state.
    /// </summary>
    private void ToggleOpen()
    {
        if (IsEffectivelyDisabled) return;
        _isOpen = !_isOpen;
    }

    private void Close()
    {
        _isOpen = false;
    }

    private void OnContainerKeyDown(KeyboardEventArgs e)
    {
        // The comparison is exact, so only the "Escape" key name closes the panel.
        if (e.Key == "Escape") Close();
    }

    private IReadOnlyList<string> GetPaletteColors()
        => Palettes.TryGetValue(Palette, out var colors) ? colors : Palettes[NeoColorPickerPalette.Categorical];

    /// <summary>
    /// With ShowAlpha on, the current opacity is kept. Example: Value "#0078D480" (50%) plus the
    /// swatch "#107C10" gives "#107C1080". The panel closes after the value is set.
    /// </summary>
    private async Task SelectColor(string color)
    {
        if (IsEffectivelyDisabled) return;
        var nuevo = ShowAlpha ? ApplyAlpha(color, GetAlphaPercent()) : color;
        await SetValue(nuevo);
        _isOpen = false;
    }

    private async Task CommitHex(ChangeEventArgs args)
    {
        if (IsEffectivelyDisabled) return;
        // A null value becomes an empty string, which fails IsValidHex and reverts the draft.
        var texto = (args.Value?.ToString() ?? "").Trim();
        if (IsValidHex(texto))
        {
            // Valid text is stored uppercase, e.g. "#abc" becomes "#ABC". Short forms are kept as
            // typed, not expanded.
            await SetValue(texto.ToUpperInvariant());
        }
        else
        {
            // Invalid text is dropped, and the field goes back to the current Value.
            _draftHex = Value;
        }
    }

    private async Task OnAlphaInput(ChangeEventArgs args)
    {
        if (IsEffectivelyDisabled) return;
        // Non-numeric slider input is ignored; out-of-range numbers are clamped later by
        // ApplyAlpha.
        if (!int.TryParse(args.Value?.ToString(), out var percent)) return;
        await SetValue(ApplyAlpha(Value, percent));
    }

    /// <summary>
    /// Value is assigned locally so the trigger and panel update immediately. If the parent does
    /// not bind Value, its next parameter push restores the old colour.
    /// </summary>
    private async Task SetValue(string newColor)
    {
        if (IsEffectivelyDisabled) return;
        Value = newColor;
        _draftHex = newColor;
        await ValueChanged.InvokeAsync(newColor);
    }

    /// <summary>
    /// Accepts '#' followed by 3, 6 or 8 hex digits in either case. For example, "#12345" (length
    /// 6) fails.
    /// </summary>
    private static bool IsValidHex(string text) =>
        text.StartsWith('#') &&
        (text.Length == 4 || text.Length == 7 || text.Length == 9) &&
        text[1..].All(Uri.IsHexDigit);

    /// <summary>
    /// Only an 8-digit value carries alpha; 3- and 6-digit forms report 100. Example: "#FF000040"
    /// gives 0x40 = 64, and 64/255*100 = 25.1 rounds to 25.
    /// </summary>
    private int GetAlphaPercent()
    {
        var hex = Value.TrimStart('#');
        if (hex.Length != 8) return 100;
        var alphaHex = hex.Substring(6, 2);
        return (int)Math.Round(Convert.ToInt32(alphaHex, 16) / 255.0 * 100);
    }

    /// <summary>
    /// Three digits are expanded by doubling each one ("ABC" to "AABBCC"). A length under 6 after
    /// that becomes "000000", and any existing alpha pair is replaced.
    /// </summary>
    private static string ApplyAlpha(string colorHex, int percent)
    {
        var hex = colorHex.TrimStart('#');
        if (hex.Length == 3)
        {
            hex = string.Concat(hex.Select(c => new string(c, 2)));
        }
        var rgb = hex.Length >= 6 ? hex.Substring(0, 6) : "000000";
        // Math.Round defaults to banker's rounding. For example, 50% gives 127.5, which rounds to
        // 128 ("80"), and 100% gives 255 ("FF").
        var alphaValue = (int)Math.Round(Math.Clamp(percent, 0, 100) / 100.0 * 255);
        return $"#{rgb}{alphaValue:X2}";
    }

    /// <summary>
    /// Compares only the first six digits, ignoring case, so a swatch stays selected at any
    /// opacity. A 3-digit Value is not expanded here and so never matches a palette entry.
    /// </summary>
    private bool IsSameColor(string paletteColor)
    {
        var valueHex = Value.TrimStart('#');
        var paletteHex = paletteColor.TrimStart('#');
        var valueRgb = valueHex.Length >= 6 ? valueHex.Substring(0, 6) : valueHex;
        var paletteRgb = paletteHex.Length >= 6 ? paletteHex.Substring(0, 6) : paletteHex;
        return string.Equals(valueRgb, paletteRgb, StringComparison.OrdinalIgnoreCase);
    }

    private string GetPaletteSwatchClasses(string color)
    {
        var clases = new List<string> { "neo-color-picker-palette-swatch" };
        if (IsSameColor(color)) clases.Add("is-selected");
        return string.Join(" ", clases);
    }

    /// <summary>
    /// The Size enum member's name is lowercased after "size-", and the state classes and Class
    /// follow it in that order.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-color-picker",
            $"size-{Size.ToString().ToLowerInvariant()}"
        };
        if (_isOpen) classes.Add("is-open");
        if (IsEffectivelyDisabled) classes.Add("is-disabled");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }
}
