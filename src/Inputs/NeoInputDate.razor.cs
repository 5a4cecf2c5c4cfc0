using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public partial class NeoInputDate : NeoInputBase<DateTime?>
{
    /// <summary>
    /// Texto de marcador de posición.
    /// </summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// Blank entries are removed before joining, so a missing Class leaves only the validation
    /// class.
    /// </summary>
    private string InputClass => string.Join(" ", new[]
    {
        Class,
        ValidationCssClass
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>
    /// The date input only accepts the ISO form yyyy-MM-dd, whatever the culture.
    /// </summary>
    protected override string? FormatValueAsString(DateTime? value)
        => value?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    private void OnInput(ChangeEventArgs args)
    {
        // Every keystroke is parsed by the base class's string conversion, and a null value is
        // passed through as null.
        CurrentValueAsString = args.Value?.ToString();
    }
}
