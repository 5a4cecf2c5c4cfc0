/*
 * Renders a form label with an optional info button that toggles a tooltip-style popover. The
 * outer span wraps a NeoLabel, forwarding For, Required, Disabled and Weight and mapping
 * InfoLabelSize onto LabelSize. The button appears only when Info text or InfoContent is supplied.
 * Clicking it runs ToggleInfo, which flips the private _open flag, and the next render shows or
 * hides the popover. Disabled both blocks the toggle and styles the label.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoInfoLabel : ComponentBase
{
    /// <summary>
    /// Popover visibility. It is component-local, so it survives parameter updates and starts
    /// closed on each new instance.
    /// </summary>
    private bool _open;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "style", Style);
        __builder.AddMultipleAttributes(3, AdditionalAttributes);
        __builder.OpenComponent<NeoLabel>(4);
        __builder.AddComponentParameter(5, "For", For);
        __builder.AddComponentParameter(6, "Required", Required);
        __builder.AddComponentParameter(7, "Disabled", Disabled);
        // Small and Large map to their LabelSize counterparts; any other value, including the
        // Medium default, becomes LabelSize.Medium.
        __builder.AddComponentParameter(8, "Size", Size == InfoLabelSize.Small ? LabelSize.Small : Size == InfoLabelSize.Large ? LabelSize.Large : LabelSize.Medium);
        __builder.AddComponentParameter(9, "Weight", Weight);
        __builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => {
            content.AddContent(11, ChildContent);
        }
        ));
        __builder.CloseComponent();
        // Whitespace-only Info counts as absent, so with no InfoContent neither the button nor the
        // popover renders.
        if (!string.IsNullOrWhiteSpace(Info) || InfoContent != null)
        {
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "type", "button");
            __builder.AddAttribute(14, "class", "neo-infolabel-button");
            __builder.AddAttribute(15, "disabled", Disabled);
            __builder.AddAttribute(16, "aria-label", InfoButtonAriaLabel);
            // Created with this as receiver, so after ToggleInfo runs Blazor re-renders the
            // component and the popover follows _open.
            __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleInfo));
            if (InfoButtonIcon != null)
            {
                __builder.AddContent(18, InfoButtonIcon);
            }
            else
            {
                __builder.OpenComponent<NeoIcon>(19);
                __builder.AddComponentParameter(20, "Name", "info");
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            if (_open)
            {
                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "neo-infolabel-popover");
                __builder.AddAttribute(23, "role", "tooltip");
                // InfoContent takes precedence over the Info text when both are set.
                if (InfoContent != null)
                {
                    __builder.AddContent(24, InfoContent);
                }
                else
                {
                    __builder.AddContent(25, Info);
                }
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }

    [Parameter]
    public string For { get; set; }

    [Parameter]
    public string Info { get; set; }

    [Parameter]
    public RenderFragment InfoContent { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public InfoLabelSize Size { get; set; } = InfoLabelSize.Medium;

    [Parameter]
    public LabelWeight Weight { get; set; }

    [Parameter]
    public RenderFragment InfoButtonIcon { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    private string VisibleLabel
    {
        get
        {
            if (ChildContent != null)
            {
                return "Label";
            }
            return "Label";
        }
    }

    /// <summary>
    /// Yields "Label more information", since VisibleLabel returns the same text on both branches.
    /// </summary>
    private string InfoButtonAriaLabel => VisibleLabel + " more information";

    /// <summary>
    /// Does nothing while Disabled, which matches the disabled attribute already set on the button.
    /// </summary>
    private void ToggleInfo()
    {
        if (!Disabled)
        {
            _open = !_open;
        }
    }

    /// <summary>
    /// Joins the base class, a size class from the lowercased Size name (such as size-medium for
    /// the default), the disabled flag and Class, dropping null or blank entries.
    /// </summary>
    private string GetClasses()
    {
        return string.Join(" ",
            new[]
            {
                "neo-infolabel",
                $"size-{Size.ToString().ToLowerInvariant()}",
                Disabled ? "is-disabled" : null,
                Class
            }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }
}
