/*
 * A ribbon drop-down that opens a gallery grid of either typed values or ribbon commands, chosen
 * by Type. BuildRenderTree registers every supplied command, then renders a menu button whose
 * content is a NeoRibbonGalleryGrid fed from EffectiveItems. The grid's selection, preview, cancel
 * and dismiss events come back to the private handlers here: a selection runs a command or updates
 * Value, and preview and cancel reach LivePreview and the callbacks only in Values mode. _isOpen
 * and the cascaded application menu context track whether the flyout is open, and _menuButton is
 * captured during rendering for later closing and disabling.
 */
using SolleVo.UiKit.Blazor.Components.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Actions;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public class NeoRibbonDropDownGallery<TValue> : ComponentBase
{
    /// <summary>
    /// Flipped by clicks on the wrapper div and forced false by the grid's dismiss request; it
    /// drives aria-expanded and is mirrored to the application menu context.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// Filled by the reference capture at the end of BuildRenderTree, so it is set only once the
    /// first render has happened.
    /// </summary>
    private FluentMenuButton? _menuButton;
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every command is registered whatever Type is, and a null Commands list registers
        // nothing.
        foreach (var commandItem in Commands ?? [])
        {
            builder.OpenComponent<NeoRibbonCommandRegistration>(0);
            builder.AddComponentParameter(1, "Command", commandItem.Command);
            builder.CloseComponent();
        }

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "neo-ribbon-dropdown-gallery");
        builder.AddAttribute(4, "aria-expanded", _isOpen ? "true" : "false");
        // The handler sits on the wrapper div, so clicks that reach the div from the trigger
        // toggle the open state.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOpenState));
        builder.OpenComponent<FluentMenuButton>(6);
        builder.AddComponentParameter(7, "Text", Label);
        builder.AddComponentParameter(9, "ButtonAppearance", Appearance.Neutral);
        builder.AddComponentParameter(10, "UseMenuService", false);
        builder.AddComponentParameter(11, "Class", "neo-ribbon-dropdown-gallery-trigger");
        builder.AddComponentParameter(12, "aria-label", Label);
        // The optional icon appears only when IconName is not blank; the label and the down
        // chevron always follow.
        builder.AddAttribute(13, "ButtonContent", (RenderFragment)(buttonContent =>
        {
            if (!string.IsNullOrWhiteSpace(IconName))
            {
                buttonContent.OpenComponent<NeoIcon>(14);
                buttonContent.AddComponentParameter(15, "Name", IconName);
                buttonContent.AddComponentParameter(16, "aria-hidden", "true");
                buttonContent.CloseComponent();
            }
            buttonContent.OpenElement(17, "span");
            buttonContent.AddContent(18, Label);
            buttonContent.CloseElement();
            buttonContent.OpenComponent<NeoIcon>(19);
            buttonContent.AddComponentParameter(20, "Name", "chevron-down");
            buttonContent.AddComponentParameter(21, "aria-hidden", "true");
            buttonContent.CloseComponent();
        }));
        // The grid is handed a freshly computed EffectiveItems on each render, and its four
        // callbacks lead back to SelectAsync, PreviewAsync, CancelPreviewAsync and DismissAsync.
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(childContent =>
        {
            childContent.OpenComponent<NeoRibbonGalleryGrid>(23);
            childContent.AddComponentParameter(24, "Items", EffectiveItems);
            childContent.AddComponentParameter(25, "Categories", Categories);
            childContent.AddComponentParameter(26, "Layout", Layout);
            childContent.AddComponentParameter(27, "Columns", Columns);
            childContent.AddComponentParameter(28, "Rows", Rows);
            childContent.AddComponentParameter(29, "EnablePreview", Type == NeoRibbonGalleryType.Items);
            childContent.AddComponentParameter(30, "CommandSpace", CommandSpace);
            childContent.AddComponentParameter(31, "ItemSelected", EventCallback.Factory.Create<NeoRibbonGalleryItem>(this, SelectAsync));
            childContent.AddComponentParameter(32, "ItemPreview", EventCallback.Factory.Create<NeoRibbonGalleryItem>(this, PreviewAsync));
            childContent.AddComponentParameter(33, "PreviewCancelled", EventCallback.Factory.Create(this, CancelPreviewAsync));
            childContent.AddComponentParameter(34, "DismissRequested", EventCallback.Factory.Create(this, DismissAsync));
            childContent.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(35, r => _menuButton = (FluentMenuButton)r);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Disabled reaches the menu button through its captured reference after every render, so a
    /// changed parameter takes effect on the render that follows.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) => _menuButton.ApplyDisabled(Disabled);
    [Parameter] public string Label { get; set; } = default!;
    [Parameter] public string? IconName { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public NeoRibbonGalleryType Type { get; set; }
    [Parameter] public IReadOnlyList<NeoRibbonGalleryValueItem<TValue>>? Items { get; set; }
    [Parameter] public IReadOnlyList<NeoRibbonGalleryItem<NeoRibbonCommand>>? Commands { get; set; }
    [Parameter] public IReadOnlyList<NeoRibbonGalleryCategory>? Categories { get; set; }
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue?> ValueChanged { get; set; }
    [Parameter] public EventCallback<NeoRibbonGalleryValueItem<TValue>> OnPreview { get; set; }
    [Parameter] public EventCallback OnCancelPreview { get; set; }
    [Parameter] public NeoRibbonLivePreview<NeoRibbonGalleryValueItem<TValue>>? LivePreview { get; set; }
    [Parameter] public RenderFragment? CommandSpace { get; set; }
    [Parameter] public NeoRibbonGalleryLayout Layout { get; set; }
    [Parameter] public int Columns { get; set; } = 3;
    [Parameter] public int Rows { get; set; }
    [CascadingParameter] internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }
    /// <summary>
    /// In Commands mode, items whose command is null or hidden are dropped: three commands with one
    /// hidden give two items. Otherwise Items is cast as is. Each read builds a new array that
    /// holds the same item objects, so IsSelected changes land on the caller's items.
    /// </summary>
    private IReadOnlyList<NeoRibbonGalleryItem> EffectiveItems =>
        Type == NeoRibbonGalleryType.Commands
            ? Commands?.Where(item => item.Command?.Visible == true).Cast<NeoRibbonGalleryItem>().ToArray() ?? []
            : Items?.Cast<NeoRibbonGalleryItem>().ToArray() ?? [];

    private async Task SelectAsync(NeoRibbonGalleryItem item)
    {
        if (Disabled) return;
        // Selection is exclusive and by reference, and comes after the Disabled check so a
        // disabled gallery shows no choice it did not take.
        foreach (var candidate in EffectiveItems) candidate.IsSelected = ReferenceEquals(candidate, item);
        // A pick closes the menu, as the combo box closes its list.
        await _menuButton.CloseMenuAsync();
        // A hidden or disabled command does not return here and drops to the value check below.
        if (Type == NeoRibbonGalleryType.Commands)
        {
            if (item is NeoRibbonGalleryItem<NeoRibbonCommand> command
                && command.Command.Visible
                && command.Command.Enabled)
            {
                await command.Command.ExecuteAsync(this);
                return;
            }
        }
        // Value is set locally before ValueChanged fires, so the new choice shows even when the
        // parent does not bind Value.
        if (item is NeoRibbonGalleryValueItem<TValue> valueItem)
        {
            Value = valueItem.Value;
            await ValueChanged.InvokeAsync(Value);
        }
    }

    /// <summary>
    /// Previews happen only in Values mode and only for items of this TValue; LivePreview runs
    /// before the OnPreview callback.
    /// </summary>
    private async Task PreviewAsync(NeoRibbonGalleryItem item)
    {
        if (Type != NeoRibbonGalleryType.Values
            || item is not NeoRibbonGalleryValueItem<TValue> valueItem)
            return;
        if (LivePreview is not null)
            await LivePreview.PreviewAsync(valueItem);
        await OnPreview.InvokeAsync(valueItem);
    }

    /// <summary>
    /// Like PreviewAsync, this does nothing outside Values mode, and LivePreview is cancelled
    /// before OnCancelPreview is raised.
    /// </summary>
    private async Task CancelPreviewAsync()
    {
        if (Type != NeoRibbonGalleryType.Values)
            return;
        if (LivePreview is not null)
            await LivePreview.CancelAsync();
        await OnCancelPreview.InvokeAsync();
    }

    /// <summary>
    /// On every parameter update the context gets this control's type name and whether it is in
    /// Commands mode.
    /// </summary>
    protected override void OnParametersSet()
        => ApplicationMenuContext?.ReportControl(nameof(NeoRibbonDropDownGallery<TValue>), Type == NeoRibbonGalleryType.Commands);

    private Task ToggleOpenState()
    {
        _isOpen = !_isOpen;
        ApplicationMenuContext?.SetFlyoutOpen(_isOpen);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets the closed state without regard to the current one, so repeated dismiss requests are
    /// harmless.
    /// </summary>
    private Task DismissAsync()
    {
        _isOpen = false;
        ApplicationMenuContext?.SetFlyoutOpen(false);
        return Task.CompletedTask;
    }

}
