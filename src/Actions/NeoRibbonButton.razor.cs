/*
 * Renders a ribbon-style button as plain divs: an icon box holding an optional FluentIcon above a
 * text box, inside a clickable container. Clicks on the container go to HandleClick, which
 * forwards them to OnClick only while the button is not Disabled.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Actions;

/// <summary>
/// EditorBrowsable(Never) hides the type from IDE completion lists. It stays public and can still
/// be used in markup.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public class NeoRibbonButton : ComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public Microsoft.FluentUI.AspNetCore.Components.Icon? Icon { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Description { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The class is "neo-ribbon-button-container disabled" when Disabled is set and keeps a
        // trailing space otherwise.
        builder.AddAttribute(1, "class", "neo-ribbon-button-container " + (Disabled ? "disabled" : ""));
        // A div has no native disabled state, so clicks always reach HandleClick and are filtered
        // there.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "neo-ribbon-button-icon");
        // With no Icon the icon div still renders empty, which keeps the text in the same place.
        if (Icon is not null)
        {
            builder.OpenComponent<FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icon>>(5);
            builder.AddComponentParameter(6, nameof(FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icon>.Value), Icon);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "neo-ribbon-button-text");
        builder.AddContent(10, Text);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Drops clicks while Disabled; otherwise it awaits the caller's OnClick.
    /// </summary>
    private async Task HandleClick()
    {
        if (!Disabled)
        {
            await OnClick.InvokeAsync();
        }
    }
}
