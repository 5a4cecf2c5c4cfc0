/*
 * Wraps a Fluent UI FluentMessageBar, passing intent, type, title, dismiss and fade-in options
 * straight through. Its body comes from either ChildContent or the plain Message string. When
 * Visible is false nothing is rendered at all, so toggling it adds or removes the whole bar.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoInlineMessage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Visible)
        {
            __builder.OpenComponent<FluentMessageBar>(0);
            __builder.AddComponentParameter(1, "Intent", Intent);
            __builder.AddComponentParameter(2, "Type", Type);
            __builder.AddComponentParameter(3, "Title", Title);
            __builder.AddComponentParameter(4, "AllowDismiss", AllowDismiss);
            __builder.AddComponentParameter(5, "FadeIn", FadeIn);
            __builder.AddComponentParameter(6, "Class", InlineMessageClass);
            __builder.AddComponentParameter(7, "Style", Style);
            // ChildContent wins over Message. If neither is set the bar gets an empty body, since
            // a blank Message is skipped.
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => {
                if (ChildContent != null)
                {
                    content.AddContent(9, ChildContent);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(Message))
                    {
                        content.AddContent(10, Message);
                    }
                }
            }
            ));
            __builder.CloseComponent();
        }
    }

    [Parameter]
    public Microsoft.FluentUI.AspNetCore.Components.MessageIntent Intent { get; set; }

    [Parameter]
    public Microsoft.FluentUI.AspNetCore.Components.MessageType Type { get; set; }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public string Message { get; set; }

    [Parameter]
    public bool AllowDismiss { get; set; }

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter]
    public bool Visible { get; set; } = true;

    [Parameter]
    public bool FadeIn { get; set; } = true;

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string Description { get; set; }

    /// <summary>
    /// Starts with the base class and an intent class built from the lowercased enum name, then
    /// appends Class when it is not blank. An intent member named X with Class "wide" yields
    /// "neo-inline-message intent-x wide".
    /// </summary>
    private string InlineMessageClass
    {
        get
        {
            string intentClass = "intent-" + Intent.ToString().ToLowerInvariant();
            if (!string.IsNullOrWhiteSpace(Class))
            {
                return "neo-inline-message " + intentClass + " " + Class;
            }
            return "neo-inline-message " + intentClass;
        }
    }
}
