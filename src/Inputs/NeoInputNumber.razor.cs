/*
 * Number field that hands raw input text to the shared base for parsing and formats the bound
 * value back as invariant text, so values round-trip the same under any culture.
 */
using Microsoft.AspNetCore.Components;


#nullable enable

namespace SolleVo.UiKit.Blazor.Components.Inputs;



public partial class NeoInputNumber<TValue> : NeoInputBase<TValue> {

    private string InputClass => string.Join(" ", new[] {
        Class,
        ValidationCssClass
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    // The browser's number input reads and sends invariant text whatever the culture.
    protected override System.Globalization.CultureInfo ParsingCulture => System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// A null value or a null formatted result yields null rather than an empty string.
    /// </summary>
    protected override string? FormatValueAsString(TValue? value) => BindConverter.FormatValue(value, ParsingCulture)?.ToString();

    private void OnInput(ChangeEventArgs args) {
        // A missing event value passes null text to the base rather than an empty string.
        CurrentValueAsString = args.Value?.ToString();
    }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public string? Step { get; set; }

    [Parameter]
    public string? Min { get; set; }

    [Parameter]
    public string? Max { get; set; }

    [Parameter]
    public RenderFragment? IconStart { get; set; }

    [Parameter]
    public RenderFragment? IconEnd { get; set; }

}
