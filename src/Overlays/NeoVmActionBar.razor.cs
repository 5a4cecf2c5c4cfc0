using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Barra de acciones operativas de una VM.
/// </summary>
public class NeoVmActionBar : ComponentBase
{
    [Inject]
    private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// Id de la VM.
    /// </summary>
    [Parameter]
    public int VmId { get; set; }

    /// <summary>
    /// Permisos de acciones.
    /// </summary>
    [Parameter]
    public NeoVmActionPermissions Permissions { get; set; }

    /// <summary>
    /// Acción pendiente.
    /// </summary>
    [Parameter]
    public NeoVmAction? PendingAction { get; set; }

    /// <summary>
    /// Indica si está encendida.
    /// </summary>
    [Parameter]
    public bool IsRunning { get; set; }

    /// <summary>
    /// Indica si está en solo lectura.
    /// </summary>
    [Parameter]
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Tamaño visual.
    /// </summary>
    [Parameter]
    public string Size { get; set; } = "Small";

    /// <summary>
    /// Densidad visual.
    /// </summary>
    [Parameter]
    public string Density { get; set; } = "Compact";

    /// <summary>
    /// Muestra etiquetas visibles.
    /// </summary>
    [Parameter]
    public bool ShowLabels { get; set; }

    /// <summary>
    /// Usa menú overflow.
    /// </summary>
    [Parameter]
    public bool UseOverflow { get; set; } = true;

    /// <summary>
    /// Límite de acciones primarias.
    /// </summary>
    [Parameter]
    public int PrimaryActionsLimit { get; set; } = 8;

    /// <summary>
    /// Muestra al hover.
    /// </summary>
    [Parameter]
    public bool ShowOnHover { get; set; }

    /// <summary>
    /// Modo de visualización de las acciones.
    /// </summary>
    [Parameter]
    public NeoVmActionDisplayMode ActionDisplayMode { get; set; } = NeoVmActionDisplayMode.Adaptive;

    /// <summary> Comando para iniciar. </summary>
    [Parameter]
    public ICommand StartCommand { get; set; }

    /// <summary> Comando para detener. </summary>
    [Parameter]
    public ICommand StopCommand { get; set; }

    /// <summary> Comando para reiniciar. </summary>
    [Parameter]
    public ICommand RestartCommand { get; set; }

    /// <summary> Comando para redimensionar. </summary>
    [Parameter]
    public ICommand ResizeCommand { get; set; }

    /// <summary> Comando para la consola. </summary>
    [Parameter]
    public ICommand ConsoleCommand { get; set; }

    /// <summary> Comando para clonar. </summary>
    [Parameter]
    public ICommand CloneCommand { get; set; }

    /// <summary> Comando para marcar lista. </summary>
    [Parameter]
    public ICommand MarkReadyCommand { get; set; }

    /// <summary> Comando para eliminar. </summary>
    [Parameter]
    public ICommand DeleteCommand { get; set; }

    /// <summary> Comando para maximizar. </summary>
    [Parameter]
    public ICommand MaximizeCommand { get; set; }

    /// <summary> Comando para minimizar. </summary>
    [Parameter]
    public ICommand MinimizeCommand { get; set; }

    /// <summary> Evento de inicio. </summary>
    [Parameter]
    public EventCallback<int> StartRequested { get; set; }

    /// <summary> Evento de detención. </summary>
    [Parameter]
    public EventCallback<int> StopRequested { get; set; }

    /// <summary> Evento de reinicio. </summary>
    [Parameter]
    public EventCallback<int> RestartRequested { get; set; }

    /// <summary> Evento de redimensionado. </summary>
    [Parameter]
    public EventCallback<int> ResizeRequested { get; set; }

    /// <summary> Evento de consola. </summary>
    [Parameter]
    public EventCallback<int> ConsoleRequested { get; set; }

    /// <summary> Evento de clonado. </summary>
    [Parameter]
    public EventCallback<int> CloneRequested { get; set; }

    /// <summary> Evento de marcar como lista. </summary>
    [Parameter]
    public EventCallback<int> MarkReadyRequested { get; set; }

    /// <summary> Evento de eliminación. </summary>
    [Parameter]
    public EventCallback<int> DeleteRequested { get; set; }

    /// <summary> Evento de maximización. </summary>
    [Parameter]
    public EventCallback<int> MaximizeRequested { get; set; }

    /// <summary> Evento de minimización. </summary>
    [Parameter]
    public EventCallback<int> MinimizeRequested { get; set; }

    /// <summary>
    /// Evento genérico de acción.
    /// </summary>
    [Parameter]
    public EventCallback<NeoVmAction> ActionRequested { get; set; }

    /// <summary> Motivo por el cual el botón iniciar está deshabilitado. </summary>
    [Parameter]
    public string StartDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón detener está deshabilitado. </summary>
    [Parameter]
    public string StopDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón reiniciar está deshabilitado. </summary>
    [Parameter]
    public string RestartDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón redimensionar está deshabilitado. </summary>
    [Parameter]
    public string ResizeDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón eliminar está deshabilitado. </summary>
    [Parameter]
    public string DeleteDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón consola está deshabilitado. </summary>
    [Parameter]
    public string ConsoleDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón clonar está deshabilitado. </summary>
    [Parameter]
    public string CloneDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón marcar lista está deshabilitado. </summary>
    [Parameter]
    public string MarkReadyDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón maximizar está deshabilitado. </summary>
    [Parameter]
    public string MaximizeDisabledReason { get; set; }

    /// <summary> Motivo por el cual el botón minimizar está deshabilitado. </summary>
    [Parameter]
    public string MinimizeDisabledReason { get; set; }

    /// <summary>
    /// Orden preferido de los botones para que los más utilizados sean visibles en el modo adaptable.
    /// </summary>
    private static readonly NeoVmAction[] OrderedActions =
    {
        NeoVmAction.Start,
        NeoVmAction.Stop,
        NeoVmAction.Restart,
        NeoVmAction.Console,
        NeoVmAction.Maximize,
        NeoVmAction.Minimize,
        NeoVmAction.Resize,
        NeoVmAction.Clone,
        NeoVmAction.MarkReady,
        NeoVmAction.Delete
    };

    /// <summary>
    /// Acciones visibles.
    /// </summary>
    private IEnumerable<NeoVmAction> VisibleActions
    {
        get
        {
            // Filtering runs over OrderedActions, so the permission, read-only and limit steps all
            // keep that preferred order. This is why Start, Stop and Restart stay visible when the
            // limit cuts the list.
            var actions = OrderedActions.Where(HasPermission);

            if (IsReadOnly)
            {
                actions = actions.Where(a => a == NeoVmAction.Console || a == NeoVmAction.Maximize || a == NeoVmAction.Minimize);
            }

            return actions;
        }
    }

    /// <summary>
    /// Estado abierto del menú "Más"; como en NeoVmConsoleMoreMenu, el summary anula el cambio del navegador.
    /// </summary>
    private bool _moreOpen;

    /// <summary>
    /// Indica si se debe mostrar la etiqueta de texto basándose en la configuración visual.
    /// </summary>
    private bool ShouldShowLabel => ShowLabels || ActionDisplayMode == NeoVmActionDisplayMode.LabelsOnly || ActionDisplayMode == NeoVmActionDisplayMode.Expanded;

    /// <summary>
    /// Construye el marcado de la barra de acciones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddAttribute(3, "aria-label", "Acciones de VM " + VmId);
        // These unmatched attributes are added after class, role and aria-label. An extra
        // attribute with one of those names replaces the value set above.
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        // The limit is applied after the permission and read-only filters; the actions past it go
        // into a "Más" menu. A limit of 0 or less, or UseOverflow set to false, shows every action.
        var primaryLimit = UseOverflow && PrimaryActionsLimit > 0 ? PrimaryActionsLimit : int.MaxValue;
        var count = 0;
        foreach (var action in VisibleActions)
        {
            if (count++ == primaryLimit)
            {
                builder.OpenElement(19, "details");
                builder.AddAttribute(20, "class", "neo-vmconsole-more");
                builder.AddAttribute(21, "open", _moreOpen);
                builder.OpenElement(22, "summary");
                builder.AddAttribute(23, "class", "neo-vm-action-btn action-more");
                builder.AddAttribute(24, "title", "Más acciones");
                builder.AddAttribute(25, "aria-label", "Más acciones");
                builder.AddEventPreventDefaultAttribute(26, "onclick", true);
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _moreOpen = !_moreOpen));
                builder.OpenComponent<NeoIcon>(28);
                builder.AddComponentParameter(29, "Name", "more-vertical");
                builder.AddComponentParameter(30, "Class", "neo-vm-action-icon");
                builder.CloseComponent();
                builder.AddMarkupContent(31, "<span class=\"neo-vm-action-label\">Más</span>");
                builder.CloseElement();
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "neo-vmconsole-more-popover");
            }

            // Every button reuses the same sequence numbers inside the loop. The renderer then
            // matches buttons by their position in the list.
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", GetButtonClass(action));
            builder.AddAttribute(8, "title", GetTitle(action));
            builder.AddAttribute(9, "aria-label", GetLabel(action));
            // A false value for this attribute leaves it out of the markup, so only true renders
            // the disabled attribute.
            builder.AddAttribute(10, "disabled", IsDisabled(action));
            // The lambda captures the loop variable. A C# foreach variable is new on each pass, so
            // each button invokes its own action.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InvokeActionAsync(action)));

            builder.OpenComponent<NeoIcon>(12);
            builder.AddComponentParameter(13, "Name", GetIconName(action));
            builder.AddComponentParameter(14, "Class", "neo-vm-action-icon");
            builder.CloseComponent();

            if (ShouldShowLabel)
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "neo-vm-action-label");
                builder.AddContent(17, GetLabel(action));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (count > primaryLimit)
        {
            builder.CloseElement();
            builder.CloseElement();
        }

        if (IsReadOnly)
        {
            // This badge is shown whenever IsReadOnly is true, even if no button is visible.
            builder.AddMarkupContent(18, "<span class=\"neo-vm-action-readonly\" title=\"Solo lectura\">Solo lectura</span>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Comprueba si una acción tiene permisos.
    /// </summary>
    private bool HasPermission(NeoVmAction action)
    {
        var required = action switch
        {
            NeoVmAction.Start => NeoVmActionPermissions.Start,
            NeoVmAction.Stop => NeoVmActionPermissions.Stop,
            NeoVmAction.Restart => NeoVmActionPermissions.Restart,
            NeoVmAction.Resize => NeoVmActionPermissions.Resize,
            NeoVmAction.Console => NeoVmActionPermissions.Console,
            NeoVmAction.Clone => NeoVmActionPermissions.Clone,
            NeoVmAction.MarkReady => NeoVmActionPermissions.MarkReady,
            NeoVmAction.Delete => NeoVmActionPermissions.Delete,
            NeoVmAction.Maximize => NeoVmActionPermissions.Maximize,
            NeoVmAction.Minimize => NeoVmActionPermissions.Minimize,
            _ => NeoVmActionPermissions.None
        };

        // HasFlag is true only when every bit of the required flag is set in Permissions. For an
        // action outside the switch, the required flag is None, which is zero, and HasFlag(0) is
        // always true, so that action counts as permitted.
        return Permissions.HasFlag(required);
    }

    /// <summary>
    /// Determina si una acción está deshabilitada para un estado actual.
    /// </summary>
    private bool IsDisabled(NeoVmAction action)
    {
        // Any pending action disables every button, not only the pending one. This keeps a second
        // action from starting while the first one is still running.
        if (PendingAction != null)
        {
            return true;
        }

        // Read-only mode keeps the same three actions that VisibleActions keeps. If you change one
        // list, change the other as well.
        if (IsReadOnly && action != NeoVmAction.Console && action != NeoVmAction.Maximize && action != NeoVmAction.Minimize)
        {
            return true;
        }

        // Start is off while the VM is running. Stop and Restart are off while it is not running.
        // Other actions do not depend on IsRunning.
        if (action == NeoVmAction.Start && IsRunning)
        {
            return true;
        }

        if ((action == NeoVmAction.Stop || action == NeoVmAction.Restart) && !IsRunning)
        {
            return true;
        }

        // Any reason that is not blank disables the button, even when the running state would
        // allow the action. A reason made only of whitespace is treated the same as no reason.
        return !string.IsNullOrWhiteSpace(GetDisabledReason(action));
    }

    /// <summary>
    /// Invoca la acción solicitada.
    /// </summary>
    private async Task InvokeActionAsync(NeoVmAction action)
    {
        // The disabled checks run again at click time because the state may have changed since the
        // last render. A click that arrives then is ignored, and no command or callback runs.
        if (IsDisabled(action))
        {
            return;
        }

        _moreOpen = false;

        // A flagged action is confirmed through NeoDialogService, when the app registers it; a
        // refusal runs neither the command nor the callbacks.
        var needsConfirmation = action switch
        {
            NeoVmAction.Stop => ConfirmStop,
            NeoVmAction.Restart => ConfirmRestart,
            NeoVmAction.Delete => ConfirmDelete,
            _ => false
        };
        if (needsConfirmation && Services.GetService<NeoDialogService>() is { } dialogs
            && !await dialogs.ConfirmAsync(new NeoConfirmOptions
            {
                Title = GetLabel(action),
                Message = $"¿{GetLabel(action)} la máquina virtual?",
                Intent = action == NeoVmAction.Delete ? "Danger" : "Neutral",
                ConfirmText = GetLabel(action)
            }))
        {
            return;
        }

        // The command runs first and synchronously. Then ActionRequested is awaited, and only
        // after that does the per-action callback run. Handlers that rely on this order will break
        // if the steps are reordered.
        ExecuteCommand(action);

        await ActionRequested.InvokeAsync(action);

        var callback = action switch
        {
            NeoVmAction.Start => StartRequested,
            NeoVmAction.Stop => StopRequested,
            NeoVmAction.Restart => RestartRequested,
            NeoVmAction.Resize => ResizeRequested,
            NeoVmAction.Console => ConsoleRequested,
            NeoVmAction.Clone => CloneRequested,
            NeoVmAction.MarkReady => MarkReadyRequested,
            NeoVmAction.Delete => DeleteRequested,
            NeoVmAction.Maximize => MaximizeRequested,
            NeoVmAction.Minimize => MinimizeRequested,
            _ => default
        };

        // For an action outside the switch, callback is a default EventCallback. Invoking it does
        // nothing, so only the command and ActionRequested react.
        await callback.InvokeAsync(VmId);
    }

    /// <summary>
    /// Ejecuta el comando asociado a la acción.
    /// </summary>
    private void ExecuteCommand(NeoVmAction action)
    {
        ICommand command = action switch
        {
            NeoVmAction.Start => StartCommand,
            NeoVmAction.Stop => StopCommand,
            NeoVmAction.Restart => RestartCommand,
            NeoVmAction.Resize => ResizeCommand,
            NeoVmAction.Console => ConsoleCommand,
            NeoVmAction.Clone => CloneCommand,
            NeoVmAction.MarkReady => MarkReadyCommand,
            NeoVmAction.Delete => DeleteCommand,
            NeoVmAction.Maximize => MaximizeCommand,
            NeoVmAction.Minimize => MinimizeCommand,
            _ => null
        };

        // A null command or one that refuses CanExecute is skipped without a sign. The callbacks
        // in InvokeActionAsync still run, so listeners get notified even when no command ran.
        if (command != null && command.CanExecute(VmId))
        {
            command.Execute(VmId);
        }
    }

    /// <summary>
    /// Construye el título accesible de una acción.
    /// </summary>
    private string GetTitle(NeoVmAction action)
    {
        var disabledReason = GetDisabledReason(action);

        if (!string.IsNullOrWhiteSpace(disabledReason))
        {
            // The result has the form "Label: reason". For example, Start with the reason "Sin
            // host" gives "Encender: Sin host".
            return GetLabel(action) + ": " + disabledReason;
        }

        return GetLabel(action);
    }

    /// <summary>
    /// Obtiene el motivo deshabilitado asociado a una acción.
    /// </summary>
    private string GetDisabledReason(NeoVmAction action)
    {
        // A null result means no reason is set, so the button is not disabled for this cause.
        return action switch
        {
            NeoVmAction.Start => StartDisabledReason,
            NeoVmAction.Stop => StopDisabledReason,
            NeoVmAction.Restart => RestartDisabledReason,
            NeoVmAction.Resize => ResizeDisabledReason,
            NeoVmAction.Console => ConsoleDisabledReason,
            NeoVmAction.Clone => CloneDisabledReason,
            NeoVmAction.MarkReady => MarkReadyDisabledReason,
            NeoVmAction.Delete => DeleteDisabledReason,
            NeoVmAction.Maximize => MaximizeDisabledReason,
            NeoVmAction.Minimize => MinimizeDisabledReason,
            _ => null
        };
    }

    /// <summary>
    /// Obtiene la etiqueta.
    /// </summary>
    private static string GetLabel(NeoVmAction action)
    {
        return action switch
        {
            NeoVmAction.Start => "Encender",
            NeoVmAction.Stop => "Apagar",
            NeoVmAction.Restart => "Reiniciar",
            NeoVmAction.Resize => "Redimensionar",
            NeoVmAction.Console => "Consola",
            NeoVmAction.Clone => "Clonar",
            NeoVmAction.MarkReady => "Lista",
            NeoVmAction.Delete => "Eliminar",
            NeoVmAction.Maximize => "Maximizar",
            NeoVmAction.Minimize => "Minimizar",
            _ => action.ToString()
        };
    }

    /// <summary>
    /// Obtiene el icono FluentUI.
    /// </summary>
    private static string GetIconName(NeoVmAction action)
    {
        return action switch
        {
            NeoVmAction.Start => "play",
            NeoVmAction.Stop => "stop",
            NeoVmAction.Restart => "arrow-sync",
            NeoVmAction.Resize => "resize",
            NeoVmAction.Console => "desktop",
            NeoVmAction.Clone => "copy",
            NeoVmAction.MarkReady => "checkmark",
            NeoVmAction.Delete => "delete",
            NeoVmAction.Maximize => "arrow-maximize",
            NeoVmAction.Minimize => "arrow-minimize",
            _ => "desktop"
        };
    }

    /// <summary>
    /// Construye la clase CSS del botón según la acción, estado pendiente y modo visual.
    /// </summary>
    private string GetButtonClass(NeoVmAction action)
    {
        // The enum name is lowercased to make the class, so Start gives "action-start". Renaming
        // an enum member changes the CSS class it produces.
        var classes = new List<string> { "neo-vm-action-btn", "action-" + action.ToString().ToLowerInvariant() };

        if (action == NeoVmAction.Delete)
        {
            classes.Add("is-destructive");
        }

        // Only the button matching PendingAction gets the pending class, even though all buttons
        // are disabled while an action is pending.
        if (PendingAction == action)
        {
            classes.Add("is-pending");
        }

        if (ActionDisplayMode == NeoVmActionDisplayMode.LabelsOnly)
        {
            classes.Add("labels-only");
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Construye las clases de la barra de acciones.
    /// </summary>
    private string GetClasses()
    {
        // Size and Density are lowercased here. Setting either one to null throws when the class
        // list is built.
        var classes = new List<string>
        {
            "neo-vm-actionbar",
            "size-" + Size.ToLowerInvariant(),
            "density-" + Density.ToLowerInvariant(),
            "display-" + ActionDisplayMode.ToString().ToLowerInvariant()
        };

        if (IsReadOnly)
        {
            classes.Add("is-readonly");
        }

        if (ShowLabels)
        {
            classes.Add("show-labels");
        }

        if (ShowOnHover)
        {
            classes.Add("show-on-hover");
        }

        // Caller classes go last. Values made only of whitespace are skipped.
        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Indica si el botón necesita confirmación visual.
    /// </summary>
    [Parameter]
    public bool ConfirmStop { get; set; }

    /// <summary> Indica si el botón reiniciar requiere confirmación. </summary>
    [Parameter]
    public bool ConfirmRestart { get; set; }

    /// <summary> Indica si el botón eliminar requiere confirmación. </summary>
    [Parameter]
    public bool ConfirmDelete { get; set; }

    /// <summary>
    /// Clases adicionales.
    /// </summary>
    [Parameter]
    public string Class { get; set; }

    /// <summary>
    /// Estilos inline.
    /// </summary>
    [Parameter]
    public string Style { get; set; }

    /// <summary>
    /// Atributos adicionales.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    /// <summary>
    /// Descripción.
    /// </summary>
    [Parameter]
    public string Description { get; set; }
}
