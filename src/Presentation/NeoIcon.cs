using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Renders a Fluent UI (Regular) icon from a key such as "chevron-down" or "Person", or an image
/// when the key is a URL. An unknown or blank key renders nothing.
/// </summary>
public class NeoIcon : ComponentBase
{
    private static readonly IconSize[] SizesBySide =
    [
        IconSize.Size10, IconSize.Size12, IconSize.Size16, IconSize.Size20, IconSize.Size24,
        IconSize.Size28, IconSize.Size32, IconSize.Size48
    ];

    /// <summary>Keys whose icon has another name in the Fluent set.</summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["download"] = "ArrowDownload",
        ["error"] = "ErrorCircle",
        ["console-copy"] = "ClipboardPaste",
        ["console-keyboard"] = "Keyboard",
        ["console-upload"] = "ArrowUpload"
    };

    /// <summary>Icon key (kebab-case or PascalCase) or image URL.</summary>
    [Parameter] public string? Name { get; set; }

    /// <summary>Size in pixels; the nearest size that exists is used. Defaults to 20.</summary>
    [Parameter] public int? Size { get; set; }

    [Parameter] public string? Class { get; set; }

    /// <summary>CSS colour of the icon.</summary>
    [Parameter] public string? Color { get; set; }

    /// <summary>Accessible name; without it the icon is decorative.</summary>
    [Parameter] public string? Alt { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            return;
        }

        var side = Size ?? 20;
        if (Name.Contains('/') || Name.Contains(':'))
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "class", $"neo-icon {Class}".TrimEnd());
            builder.AddAttribute(2, "src", Name);
            builder.AddAttribute(3, "alt", Alt ?? string.Empty);
            builder.AddAttribute(4, "width", side);
            builder.AddAttribute(5, "height", side);
            builder.AddMultipleAttributes(6, AdditionalAttributes);
            builder.CloseElement();
            return;
        }

        var icon = Resolve(Name, side);
        if (icon is null)
        {
            return;
        }

        builder.OpenComponent<FluentIcon<Icon>>(7);
        builder.AddComponentParameter(8, "Value", icon);
        builder.AddComponentParameter(9, "Class", $"neo-icon {Class}".TrimEnd());
        if (!string.IsNullOrWhiteSpace(Color))
        {
            builder.AddComponentParameter(10, "CustomColor", Color);
            builder.AddComponentParameter(11, "Color", Microsoft.FluentUI.AspNetCore.Components.Color.Custom);
        }
        builder.AddComponentParameter(12, "Title", Alt);
        builder.AddMultipleAttributes(13, AdditionalAttributes);
        if (Alt is not null)
        {
            builder.AddAttribute(14, "role", "img");
            builder.AddAttribute(15, "aria-label", Alt);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// Finds the Regular icon named by the key in PascalCase, trying sizes from the nearest to the
    /// requested side outwards.
    /// </summary>
    public static Icon? Resolve(string key, int side)
    {
        var name = Aliases.TryGetValue(key.Trim(), out var alias) ? alias : ToPascalCase(key);
        foreach (var size in SizesBySide.OrderBy(s => Math.Abs((int)s - side)).ThenByDescending(s => (int)s))
        {
            if (IconsExtensions.TryGetInstance(new IconInfo { Name = name, Size = size, Variant = IconVariant.Regular }, out var icon))
            {
                return icon;
            }
        }

        return null;
    }

    private static string ToPascalCase(string key)
        => string.Concat(key.Trim().Split(['-', '_', ' '], StringSplitOptions.RemoveEmptyEntries)
            .Select(part => char.ToUpperInvariant(part[0]) + part[1..]));
}
