/*
 * A compact ribbon font group: a family combo box, a size spinner, bold, italic and underline
 * toggles, and a colour picker, each bound to its own parameter. Every change goes through a
 * setter that stores the value, raises the matching Changed callback, and then runs the optional
 * Command. The Command sets whether the group renders at all and whether its controls are
 * disabled. It registers with a cascaded group layout context on each parameter update and clamps
 * large sizes to Medium.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;
using System.Collections.Generic;

public class NeoRibbonFontControl : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Registration is rendered even when Command is null or hidden; only the visible markup
        // below depends on visibility.
        builder.OpenComponent<NeoRibbonCommandRegistration>(0);
        builder.AddComponentParameter(1, "Command", Command);
        builder.CloseComponent();
        // A null Command counts as visible, so a group without a command always shows.
        if (Command?.Visible ?? true)
        {
            builder.OpenElement(2, "div");
            // The class suffix comes from the clamped size, so a Large setting gives
            // "size-medium".
            builder.AddAttribute(3, "class", "neo-ribbon-font-control size-" + EffectiveSize.ToString().ToLowerInvariant());
            builder.AddAttribute(4, "aria-label", Label);
            builder.AddAttribute(5, "aria-disabled", _isDisabled ? "true" : "false");

            builder.OpenComponent<NeoRibbonComboBox<string>>(6);
            builder.AddComponentParameter(7, "Label", "Familia tipográfica");
            builder.AddComponentParameter(8, "Items", FontItems);
            builder.AddComponentParameter(9, "Value", FontFamily);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, SetFontFamilyAsync));
            builder.AddComponentParameter(11, "Disabled", _isDisabled);
            builder.CloseComponent();
            // Plain whitespace between the child controls, which matches the markup spacing
            // between inline elements.
            builder.AddMarkupContent(12, "\n    ");

            builder.OpenComponent<NeoRibbonSpinner>(13);
            builder.AddComponentParameter(14, "Label", "Tamaño");
            builder.AddComponentParameter(15, "Value", FontSize);
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<double>(this, SetFontSizeAsync));
            // Sizes are limited to 6–144 in steps of 1.
            builder.AddComponentParameter(17, "Min", 6d);
            builder.AddComponentParameter(18, "Max", 144d);
            builder.AddComponentParameter(19, "Step", 1d);
            builder.AddComponentParameter(20, "Size", EffectiveSize);
            builder.AddComponentParameter(21, "Disabled", _isDisabled);
            builder.CloseComponent();
            builder.AddMarkupContent(22, "\n    ");

            builder.OpenComponent<NeoRibbonToggleButton>(23);
            builder.AddComponentParameter(24, "Label", "Negrita");
            builder.AddComponentParameter(25, "IconName", "text-bold");
            builder.AddComponentParameter(26, "Checked", Bold);
            builder.AddComponentParameter(27, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetBoldAsync));
            builder.AddComponentParameter(28, "Size", EffectiveSize);
            builder.AddComponentParameter(29, "Disabled", _isDisabled);
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\n    ");

            builder.OpenComponent<NeoRibbonToggleButton>(31);
            builder.AddComponentParameter(32, "Label", "Cursiva");
            builder.AddComponentParameter(33, "IconName", "text-italic");
            builder.AddComponentParameter(34, "Checked", Italic);
            builder.AddComponentParameter(35, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetItalicAsync));
            builder.AddComponentParameter(36, "Size", EffectiveSize);
            builder.AddComponentParameter(37, "Disabled", _isDisabled);
            builder.CloseComponent();
            builder.AddMarkupContent(38, "\n    ");

            builder.OpenComponent<NeoRibbonToggleButton>(39);
            builder.AddComponentParameter(40, "Label", "Subrayado");
            builder.AddComponentParameter(41, "IconName", "text-underline");
            builder.AddComponentParameter(42, "Checked", Underline);
            builder.AddComponentParameter(43, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetUnderlineAsync));
            builder.AddComponentParameter(44, "Size", EffectiveSize);
            builder.AddComponentParameter(45, "Disabled", _isDisabled);
            builder.CloseComponent();
            builder.AddMarkupContent(46, "\n    ");

            builder.OpenComponent<NeoRibbonColorPicker>(47);
            builder.AddComponentParameter(48, "Label", "Color de fuente");
            builder.AddComponentParameter(49, "Value", Color);
            builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<string>(this, SetColorAsync));
            // Color may be null, matching the nullable ColorChanged and SetColorAsync signatures.
            builder.AddComponentParameter(51, "ShowAutomatic", true);
            builder.AddComponentParameter(52, "Disabled", _isDisabled);
            builder.CloseComponent();

            builder.CloseElement();
        }
    }

    [Parameter] public string Label { get; set; } = "Fuente";
    [Parameter] public NeoRibbonCommand? Command { get; set; }
    /// <summary>
    /// Any list can be supplied, but FontFamily is not checked against it.
    /// </summary>
    [Parameter] public IReadOnlyList<string> FontFamilies { get; set; } = ["Arial", "Calibri", "Segoe UI", "Times New Roman"];
    [Parameter] public string FontFamily { get; set; } = "Arial";
    [Parameter] public EventCallback<string> FontFamilyChanged { get; set; }
    [Parameter] public double FontSize { get; set; } = 11;
    [Parameter] public EventCallback<double> FontSizeChanged { get; set; }
    [Parameter] public bool Bold { get; set; }
    [Parameter] public EventCallback<bool> BoldChanged { get; set; }
    [Parameter] public bool Italic { get; set; }
    [Parameter] public EventCallback<bool> ItalicChanged { get; set; }
    [Parameter] public bool Underline { get; set; }
    [Parameter] public EventCallback<bool> UnderlineChanged { get; set; }
    /// <summary>
    /// The default is a CSS custom property, passed to the picker unchanged.
    /// </summary>
    [Parameter] public string? Color { get; set; } = "var(--neutral-foreground-rest)";
    [Parameter] public EventCallback<string?> ColorChanged { get; set; }
    [Parameter] public NeoRibbonControlSize Size { get; set; }
    [CascadingParameter] internal NeoRibbonGroupLayoutContext? GroupLayoutContext { get; set; }

    /// <summary>
    /// Registration repeats on every parameter update with the same control instance.
    /// </summary>
    protected override void OnParametersSet() => GroupLayoutContext?.Register(this, NeoRibbonLayoutControlFamily.FontControl);

    /// <summary>
    /// Large and ExtraLarge both become Medium and every other size passes through, so Small stays
    /// Small.
    /// </summary>
    private NeoRibbonControlSize EffectiveSize => Size is NeoRibbonControlSize.Large or NeoRibbonControlSize.ExtraLarge ? NeoRibbonControlSize.Medium : Size;
    /// <summary>
    /// Only a present command with Enabled false disables the controls; a null command leaves them
    /// enabled.
    /// </summary>
    private bool _isDisabled => Command is { Enabled: false };
    /// <summary>
    /// Built anew on each render, with the one entry equal to FontFamily marked selected by ordinal
    /// string comparison; if FontFamily is not in FontFamilies, nothing is selected.
    /// </summary>
    private IReadOnlyList<NeoRibbonGalleryValueItem<string>> FontItems =>
        [.. FontFamilies.Select(family => new NeoRibbonGalleryValueItem<string>(family, family, isSelected: family == FontFamily))];

    /// <summary>
    /// Passes this component to the command, so the command sees properties that the calling setter
    /// has already updated.
    /// </summary>
    private async Task ExecuteAsync()
    {
        if (Command is not null)
            await Command.ExecuteAsync(this);
    }

    /// <summary>
    /// Each setter keeps the same order: store locally, raise the Changed callback, then run the
    /// command. If the callback throws, the command does not run.
    /// </summary>
    private async Task SetFontFamilyAsync(string value)
    {
        FontFamily = value;
        await FontFamilyChanged.InvokeAsync(value);
        await ExecuteAsync();
    }

    /// <summary>
    /// The value comes from the spinner, so it falls within the limits set on it.
    /// </summary>
    private async Task SetFontSizeAsync(double value)
    {
        FontSize = value;
        await FontSizeChanged.InvokeAsync(value);
        await ExecuteAsync();
    }

    private async Task SetBoldAsync(bool value)
    {
        Bold = value;
        await BoldChanged.InvokeAsync(value);
        await ExecuteAsync();
    }

    private async Task SetItalicAsync(bool value)
    {
        Italic = value;
        await ItalicChanged.InvokeAsync(value);
        await ExecuteAsync();
    }

    private async Task SetUnderlineAsync(bool value)
    {
        Underline = value;
        await UnderlineChanged.InvokeAsync(value);
        await ExecuteAsync();
    }

    /// <summary>
    /// A null colour is stored and passed on as it is; nothing here replaces it with the default.
    /// </summary>
    private async Task SetColorAsync(string? value)
    {
        Color = value;
        await ColorChanged.InvokeAsync(value);
        await ExecuteAsync();
    }
}
