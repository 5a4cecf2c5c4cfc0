/*
 * Declares a ribbon command from markup and keeps it registered with the cascading ribbon context.
 * A Command parameter is used as given. Otherwise the component builds its own command once and
 * copies the current parameters onto it on every render. Registration changes only when the
 * command instance or the context changes: the old pair is unregistered before the new one is
 * registered. Dispose unregisters the last pair.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon.Declarations;

public class NeoRibbonCommand : ComponentBase, IDisposable
{
    private Ribbon.NeoRibbonCommand? _registeredCommand;
    private NeoRibbonContext? _registeredContext;
    private Ribbon.NeoRibbonCommand? _ownCommand;

    [CascadingParameter] internal NeoRibbonContext? RibbonContext { get; set; }

    [Parameter] public Ribbon.NeoRibbonCommand? Command { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? IconName { get; set; }
    [Parameter] public string? KeyTip { get; set; }
    [Parameter] public string? TooltipTitle { get; set; }
    [Parameter] public string? TooltipDescription { get; set; }
    [Parameter] public EventCallback<NeoRibbonCommandExecutedEventArgs> OnExecute { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool Visible { get; set; } = true;

    protected override void OnParametersSet()
    {
        // Without a Command parameter one instance is built on the first parameter set and then
        // updated in place, so the reference check below holds and the ribbon settles. Its
        // OnExecute forwards to the current parameter, so a new lambda on each render changes
        // nothing.
        var candidate = Command ?? (_ownCommand ??= new Ribbon.NeoRibbonCommand(
            Id,
            Label,
            Description,
            IconName,
            Enabled,
            Visible,
            KeyTip,
            EventCallback.Factory.Create<NeoRibbonCommandExecutedEventArgs>(this, args => OnExecute.InvokeAsync(args)),
            TooltipTitle,
            TooltipDescription));
        if (Command is null)
        {
            // A blank Id keeps the command's existing Id instead of overwriting it.
            if (!string.IsNullOrWhiteSpace(Id)) candidate.Id = Id;
            candidate.Label = Label;
            candidate.Description = Description;
            candidate.IconName = IconName;
            candidate.Enabled = Enabled;
            candidate.Visible = Visible;
            candidate.KeyTip = KeyTip;
            candidate.TooltipTitle = TooltipTitle;
            candidate.TooltipDescription = TooltipDescription;
        }

        if (ReferenceEquals(candidate, _registeredCommand) && ReferenceEquals(RibbonContext, _registeredContext))
            return;

        // On the first pass _registeredContext is null, so nothing is unregistered.
        _registeredContext?.UnregisterCommand(_registeredCommand);
        // With no context the candidate is still recorded. A context that appears later fails the
        // reference check, so the candidate is registered then.
        RibbonContext?.RegisterCommand(candidate);
        _registeredCommand = candidate;
        _registeredContext = RibbonContext;
    }

    /// <summary>
    /// Unregisters from the context recorded at registration, not from the current cascading value.
    /// </summary>
    public void Dispose() => _registeredContext?.UnregisterCommand(_registeredCommand);
}
