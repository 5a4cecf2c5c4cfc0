/*
 * Renders a gallery split control: the left track button applies the gallery's current choice
 * directly, and the right part is a drop-down gallery that receives nearly all of this component's
 * parameters. In value mode, the choice is the selected item or else the first item. It goes
 * through the same SelectValueAsync path as a pick in the drop-down, which stores the value
 * locally and then raises ValueChanged. In command mode, the choice is the selected usable command
 * or else the first usable one, and that command is executed. The control reports itself to any
 * cascaded application-menu context on each parameter set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Split button cuyo track ejecuta la selección vigente y cuyo dropdown muestra la galería.
/// </summary>
public class NeoRibbonSplitButtonGallery<TValue> : ComponentBase
{
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? IconName { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public NeoRibbonGalleryType Type { get; set; }
    [Parameter] public IReadOnlyList<NeoRibbonGalleryValueItem<TValue>>? Items { get; set; }
    [Parameter] public IReadOnlyList<NeoRibbonGalleryItem<NeoRibbonCommand>>? Commands { get; set; }
    [Parameter] public IReadOnlyList<NeoRibbonGalleryCategory>? Categories { get; set; }
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public EventCallback<NeoRibbonGalleryValueItem<TValue>> OnPreview { get; set; }
    [Parameter] public EventCallback OnCancelPreview { get; set; }
    [Parameter] public NeoRibbonLivePreview<NeoRibbonGalleryValueItem<TValue>>? LivePreview { get; set; }
    [Parameter] public RenderFragment? CommandSpace { get; set; }
    [Parameter] public NeoRibbonGalleryLayout Layout { get; set; }
    [Parameter] public int Columns { get; set; } = 3;
    [Parameter] public int Rows { get; set; }
    [CascadingParameter] internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-ribbon-split-button-gallery");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", Label);

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        // Unlike the single split button, the track button always renders at small size.
        builder.AddAttribute(6, "class", "neo-ribbon-command-button size-small");
        builder.AddAttribute(7, "disabled", Disabled);
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteDefaultAsync));

        // The icon is optional; a null or blank IconName renders only the label.
        if (!string.IsNullOrWhiteSpace(IconName))
        {
            builder.OpenComponent<NeoIcon>(9);
            builder.AddComponentParameter(10, "Name", IconName);
            builder.AddComponentParameter(11, "aria-hidden", "true");
            builder.CloseComponent();
        }

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "neo-ribbon-command-label");
        builder.AddContent(14, Label);
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    ");

        builder.OpenComponent<NeoRibbonDropDownGallery<TValue>>(16);
        // Label and icon are passed empty here, because the caption and icon are rendered on the
        // track button.
        builder.AddComponentParameter(17, "Label", "");
        builder.AddComponentParameter(18, "IconName", "");
        builder.AddComponentParameter(19, "Disabled", Disabled);
        builder.AddComponentParameter(20, "Type", Type);
        builder.AddComponentParameter(21, "Items", Items);
        builder.AddComponentParameter(22, "Commands", Commands);
        builder.AddComponentParameter(23, "Categories", Categories);
        builder.AddComponentParameter(24, "Value", Value);
        // Picks are routed through SelectValueAsync rather than forwarded directly, so this
        // component's Value is updated before the parent's callback runs.
        builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<TValue>(this, SelectValueAsync));
        // Both preview callbacks are re-created with this component as the receiver, wrapping the
        // callbacks supplied by the parent.
        builder.AddComponentParameter(26, "OnPreview", EventCallback.Factory.Create<NeoRibbonGalleryValueItem<TValue>>(this, OnPreview));
        builder.AddComponentParameter(27, "OnCancelPreview", EventCallback.Factory.Create(this, OnCancelPreview));
        builder.AddComponentParameter(28, "LivePreview", LivePreview);
        builder.AddComponentParameter(29, "CommandSpace", CommandSpace);
        builder.AddComponentParameter(30, "Layout", Layout);
        builder.AddComponentParameter(31, "Columns", Columns);
        builder.AddComponentParameter(32, "Rows", Rows);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The second argument is true only for command galleries.
    /// </summary>
    protected override void OnParametersSet() => ApplicationMenuContext?.ReportControl(nameof(NeoRibbonSplitButtonGallery<TValue>), Type == NeoRibbonGalleryType.Commands);

    /// <summary>
    /// Runs when the track button is clicked, and chooses what to apply according to the gallery
    /// type.
    /// </summary>
    private async Task ExecuteDefaultAsync()
    {
        // Checked here as well as through the disabled attribute, since the click callback is
        // attached either way.
        if (Disabled)
        {
            return;
        }

        if (Type == NeoRibbonGalleryType.Commands)
        {
            // A usable command is one that is both visible and enabled. A selected usable command
            // wins; otherwise the first usable one runs. So a selected but disabled command is
            // skipped: with [A selected but disabled, B, C], B runs. If Commands is null or has no
            // usable command, nothing happens.
            var selected = Commands?.FirstOrDefault(item => item.IsSelected && item.Command.Visible && item.Command.Enabled)
                ?? Commands?.FirstOrDefault(item => item.Command.Visible && item.Command.Enabled);
            if (selected is not null)
            {
                await selected.Command.ExecuteAsync(this);
            }

            // Command galleries never fall through to value selection.
            return;
        }

        // Value galleries use the selected item or, failing that, the first item even when it is
        // not selected; an empty or null list does nothing.
        var selectedItem = Items?.FirstOrDefault(item => item.IsSelected) ?? Items?.FirstOrDefault();
        if (selectedItem is not null)
        {
            await SelectValueAsync(selectedItem.Value);
        }
    }

    private async Task SelectValueAsync(TValue value)
    {
        // Value is set locally first so the next render passes the new value to the drop-down; the
        // parent's next parameter set replaces it.
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }
}
