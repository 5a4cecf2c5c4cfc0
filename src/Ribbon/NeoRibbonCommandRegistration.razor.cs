/*
 * Keeps one command registered with the cascaded ribbon context and remembers which context and
 * command it registered last. OnParametersSet acts only when either reference changes: it
 * unregisters the old command from the old context, then registers the new command with the new
 * context. Dispose unregisters the last registration.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Registra un comando opcional sin cambiar la API publica del componente concreto.
/// </summary>
public partial class NeoRibbonCommandRegistration : ComponentBase, IDisposable
{
    private NeoRibbonContext? _registeredContext;
    private NeoRibbonCommand? _registeredCommand;

    [CascadingParameter]
    internal NeoRibbonContext? RibbonContext { get; set; }

    /// <summary>
    /// Comando lógico a registrar.
    /// </summary>
    [Parameter]
    public NeoRibbonCommand? Command { get; set; }

    protected override void OnParametersSet()
    {
        // Reference checks mean an equal but distinct command instance still causes
        // re-registration.
        if (ReferenceEquals(RibbonContext, _registeredContext) &&
            ReferenceEquals(Command, _registeredCommand))
        {
            return;
        }

        if (_registeredCommand is not null)
        {
            _registeredContext?.UnregisterCommand(_registeredCommand);
        }

        if (Command is not null)
        {
            RibbonContext?.RegisterCommand(Command);
        }

        _registeredContext = RibbonContext;
        _registeredCommand = Command;
    }

    public void Dispose()
    {
        if (_registeredCommand is not null)
        {
            _registeredContext?.UnregisterCommand(_registeredCommand);
        }
    }
}
