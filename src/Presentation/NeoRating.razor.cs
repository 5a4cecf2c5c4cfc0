/*
 * Renders a rating as one button per integer from Min to Max, plus an optional numeric value and
 * count. The fractional Value drives each button's state: at or above the item it is filled,
 * within half a point below it is partial, otherwise empty. A click stores the clicked whole
 * number and raises ValueChanged, unless the control is disabled or read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoRating : ComponentBase
{
    [Parameter] public double Value { get; set; }
    [Parameter] public EventCallback<double> ValueChanged { get; set; }
    [Parameter] public int Min { get; set; } = 1;
    [Parameter] public int Max { get; set; } = 5;
    [Parameter] public double Step { get; set; } = 1;
    [Parameter] public RatingShape Shape { get; set; } = RatingShape.Star;
    [Parameter] public RatingSize Size { get; set; } = RatingSize.XLarge;
    [Parameter] public RatingColor Color { get; set; } = RatingColor.Base;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Compact { get; set; }
    [Parameter] public bool ShowValue { get; set; }
    [Parameter] public int? Count { get; set; }
    [Parameter] public string AriaLabel { get; set; } = "Rating";
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", GetClasses());
        // Read-only ratings are exposed as a single image; disabled but editable ones keep the
        // radiogroup role.
        builder.AddAttribute(2, "role", ReadOnly ? "img" : "radiogroup");
        builder.AddAttribute(3, "aria-label", AriaLabel);
        builder.AddAttribute(4, "style", Style);
        builder.AddMultipleAttributes(5, AdditionalAttributes);

        // The loop is inclusive at both ends, so Min = 1 and Max = 5 give five buttons; if Min is
        // greater than Max, no buttons are rendered.
        for (var item = Min; item <= Max; item++)
        {
            // The loop variable is copied into a local so each click lambda keeps its own item
            // number.
            var value = item;
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", GetItemClass(value));
            builder.AddAttribute(9, "disabled", Disabled || ReadOnly);
            builder.AddAttribute(10, "aria-label", $"{value} of {Max}");
            // Math.Round uses banker's rounding by default, so Value 3.5 marks item 4 as checked
            // while Value 2.5 marks item 2.
            builder.AddAttribute(11, "aria-checked", Math.Round(Value) == value ? "true" : "false");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetValue(value)));
            builder.AddContent(13, GetSymbol(value));
            builder.CloseElement();
        }

        if (ShowValue)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "neo-rating-value");
            // Formatted with the current culture and one optional decimal, so 3.46 shows as 3.5
            // and 4.0 shows as 4.
            builder.AddContent(16, Value.ToString("0.#"));
            builder.CloseElement();
        }

        if (Count.HasValue)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "neo-rating-count");
            builder.AddContent(19, "(");
            builder.AddContent(20, Count);
            builder.AddContent(21, ")");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The buttons are already disabled in these states; the check also covers a click handled
    /// after the flags changed. Value is assigned locally before the callback so the new state
    /// shows even when the parent does not bind it.
    /// </summary>
    private async Task SetValue(int value)
    {
        if (Disabled || ReadOnly) return;

        Value = value;
        await ValueChanged.InvokeAsync(value);
    }

    /// <summary>
    /// Circle and Square use one glyph for every state, so for those shapes fill is conveyed only
    /// by GetItemClass. Stars follow the fill rule, e.g. Value 3.5 gives ★★★◐☆.
    /// </summary>
    private string GetSymbol(int value)
    {
        return Shape switch
        {
            RatingShape.Circle => "●",
            RatingShape.Square => "■",
            _ => Value >= value ? "★" : Value >= value - 0.5 ? "◐" : "☆"
        };
    }

    private string GetItemClass(int value)
    {
        // Example with Value 3.5: items 1 to 3 are filled, item 4 is partial because 3.5 >= 4 -
        // 0.5, and item 5 is empty.
        var state = Value >= value
            ? "is-filled"
            : Value >= value - 0.5
                ? "is-partial"
                : "is-empty";

        return $"neo-rating-item {state}";
    }

    private string GetClasses()
    {
        return string.Join(" ", new[]
        {
            "neo-rating",
            $"size-{Size.ToString().ToLowerInvariant()}",
            $"shape-{Shape.ToString().ToLowerInvariant()}",
            $"color-{Color.ToString().ToLowerInvariant()}",
            Disabled ? "is-disabled" : null,
            ReadOnly ? "is-readonly" : null,
            Compact ? "is-compact" : null,
            Class
        }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }
}
