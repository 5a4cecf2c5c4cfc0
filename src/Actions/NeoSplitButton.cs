/*
 * Renders a split button: a main FluentButton that carries the text, click handler, loading state
 * and styling parameters, and a FluentMenuButton showing only a chevron that opens a menu built
 * from Items. Both halves sit in one wrapper div whose class comes from BuildClass. After each
 * render the captured menu button has the same Disabled value applied, so the two halves are
 * disabled together. The chevron's fill depends on Appearance through MenuIconStyle.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace SolleVo.UiKit.Blazor.Components.Actions;

public class NeoSplitButton : ComponentBase
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public ButtonType Type { get; set; }
    [Parameter] public Appearance Appearance { get; set; } = Appearance.Neutral;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool Loading { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public Microsoft.FluentUI.AspNetCore.Components.Icon? IconStart { get; set; }
    [Parameter] public string? BackgroundColor { get; set; }
    [Parameter] public string? Color { get; set; }
    [Parameter] public IReadOnlyList<NeoSplitButtonItem>? Items { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Description { get; set; }

    private FluentMenuButton? _menuButton;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", BuildClass());
        builder.AddAttribute(2, "style", Style);

        builder.OpenComponent<FluentButton>(3);
        builder.AddComponentParameter(4, nameof(FluentButton.Id), Id);
        builder.AddComponentParameter(5, nameof(FluentButton.Type), Type);
        builder.AddComponentParameter(6, nameof(FluentButton.Appearance), Appearance);
        builder.AddComponentParameter(7, nameof(FluentButton.Disabled), Disabled);
        builder.AddComponentParameter(8, nameof(FluentButton.Loading), Loading);
        // The click callback is created with this component as receiver, so the caller's handler
        // runs in the context of the split button.
        builder.AddComponentParameter(9, nameof(FluentButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddComponentParameter(10, nameof(FluentButton.Title), Title);
        builder.AddComponentParameter(11, nameof(FluentButton.IconStart), IconStart);
        builder.AddComponentParameter(12, nameof(FluentButton.BackgroundColor), BackgroundColor);
        builder.AddComponentParameter(13, nameof(FluentButton.Color), Color);
        builder.AddComponentParameter(14, nameof(FluentButton.Class), "neo-split-button-main");
        builder.AddAttribute(15, nameof(FluentButton.ChildContent), (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddContent(16, Text);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n\n    ");

        builder.OpenComponent<FluentMenuButton>(18);
        // An empty Text leaves the menu half showing only the chevron from ButtonContent.
        builder.AddComponentParameter(19, nameof(FluentMenuButton.Text), "");
        // One Disabled flag turns off both halves together (see OnAfterRender). Loading applies
        // only to the main button.
        builder.AddComponentParameter(21, nameof(FluentMenuButton.ButtonAppearance), Appearance);
        builder.AddComponentParameter(22, nameof(FluentMenuButton.UseMenuService), true);
        builder.AddComponentParameter(23, nameof(FluentMenuButton.Class), "neo-split-button-menu");
        builder.AddAttribute(24, nameof(FluentMenuButton.ButtonContent), (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<FluentIcon<Icons.Regular.Size16.ChevronDown>>(25);
            contentBuilder.AddComponentParameter(26, nameof(FluentIcon<Icons.Regular.Size16.ChevronDown>.Value), new Icons.Regular.Size16.ChevronDown());
            contentBuilder.AddComponentParameter(27, nameof(FluentIcon<Icons.Regular.Size16.ChevronDown>.Style), MenuIconStyle);
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(28, nameof(FluentMenuButton.ChildContent), (RenderFragment)(contentBuilder =>
        {
            // When Items is null the menu renders no entries but the chevron half is still shown.
            if (Items is not null)
            {
                foreach (var item in Items)
                {
                    contentBuilder.OpenComponent<FluentMenuItem>(29);
                    contentBuilder.AddComponentParameter(30, nameof(FluentMenuItem.Disabled), item.Disabled);
                    // Each menu entry's click callback is created from its own item, so every
                    // entry calls its own handler.
                    contentBuilder.AddComponentParameter(31, nameof(FluentMenuItem.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, item.OnClick));
                    contentBuilder.AddComponentParameter(32, nameof(FluentMenuItem.Label), item.Label);
                    contentBuilder.CloseComponent();
                }
            }
        }));
        // The reference is captured here so that OnAfterRender can reach the menu half.
        builder.AddComponentReferenceCapture(33, r => _menuButton = (FluentMenuButton)r);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs after every render and applies Disabled to the captured menu half; the main button
    /// already receives it as a parameter.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) => _menuButton.ApplyDisabled(Disabled);

    /// <summary>
    /// For example, a Class of "wide" gives "neo-split-button wide", and a null or blank Class
    /// gives just "neo-split-button".
    /// </summary>
    private string BuildClass()
        =>
        string.IsNullOrWhiteSpace(Class)
            ? "neo-split-button"
            : "neo-split-button " + Class;

    /// <summary>
    /// Accent buttons have a filled background, so the chevron is forced white. Other appearances
    /// use the neutral foreground token. FluentIcon paints with fill, so the style sets fill.
    /// </summary>
    private string MenuIconStyle =>
        Appearance == Appearance.Accent
            ? "fill: white;"
            : "fill: var(--neutral-foreground-rest);";
}
