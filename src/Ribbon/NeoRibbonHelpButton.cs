using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Ribbon help button. Prefer binding a Ribbon command so Ribbon hover, activation and accessibility stay consistent.
/// </summary>
public class NeoRibbonHelpButton : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The command registration is always rendered, even when the button is hidden.
        builder.OpenComponent<NeoRibbonCommandRegistration>(0);
        builder.AddComponentParameter(1, "Command", Command);
        builder.CloseComponent();
        // A command with Visible set to false removes the button entirely instead of only
        // disabling it.
        if (!IsHidden)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "neo-ribbon-help-button");
            builder.AddAttribute(5, "title", TooltipText);
            builder.AddAttribute(6, "aria-description", EffectiveTooltipDescription);
            builder.AddAttribute(7, "aria-label", EffectiveLabel);
            builder.AddAttribute(8, "disabled", IsDisabled);
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteAsync));
            builder.OpenComponent<NeoIcon>(10);
            builder.AddComponentParameter(11, "Name", "question");
            builder.AddComponentParameter(12, "aria-hidden", "true");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>Ribbon help command.</summary>
    [Parameter]
    public NeoRibbonCommand? Command { get; set; }

    /// <summary>Label rendered beside the help icon.</summary>
    [Parameter]
    public string Label { get; set; } = "Ayuda";

    /// <summary>Disables the help button unless the command itself is enabled.</summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>Invoked when the help button is pressed. Takes precedence over <see cref="Command"/> when supplied.</summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>Optional tooltip title. Defaults to the command's tooltip or accessible label.</summary>
    [Parameter]
    public string? TooltipTitle { get; set; }

    /// <summary>Optional tooltip description. Defaults to the command tooltip description when supplied.</summary>
    [Parameter]
    public string? TooltipDescription { get; set; }

    /// <summary>Optional description shown by the command tooltip.</summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// The command's label wins over the Label parameter; "Ayuda" is used only when both are null.
    /// </summary>
    private string EffectiveLabel => Command?.Label ?? Label ?? "Ayuda";
    /// <summary>
    /// An explicit TooltipTitle wins; then the command's tooltip title, then its description, then
    /// the label.
    /// </summary>
    private string TooltipText => TooltipTitle ?? Command?.TooltipTitle ?? Command?.Description ?? EffectiveLabel;
    private string? EffectiveTooltipDescription => TooltipDescription ?? Command?.TooltipDescription;
    /// <summary>
    /// A null command counts as enabled and visible, so only Disabled can turn the button off.
    /// </summary>
    private bool IsDisabled => Disabled || !(Command?.Enabled ?? true) || !(Command?.Visible ?? true);
    private bool IsHidden => Command?.Visible == false;

    private async Task ExecuteAsync()
    {
        // Checked again at click time because the command state can change after the last render.
        if (IsDisabled) return;
        // OnClick takes precedence; the command runs only when no OnClick is supplied.
        if (OnClick.HasDelegate) await OnClick.InvokeAsync();
        else if (Command is not null) await Command.ExecuteAsync(this);
    }
}
