/*
 * Renders a typed workflow panel that reads an entity's current state through StateSelector, shows
 * it as a coloured badge with an optional summary, and offers one button per configured
 * transition. BuildRenderTree picks one of four views in priority order: loading skeleton,
 * external error, missing-input warning, or the full panel. A click goes through
 * RequestTransitionAsync, which either runs the transition's Command at once or parks it in
 * _pendingTransition and opens a confirmation dialog whose Confirm leads to
 * ExecuteTransitionAsync. The fields _pendingTransition, _confirmOpen, _isExecuting and
 * _executionError carry that interaction from one render to the next.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Overlays;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Domain;

/// <summary>
/// Describe una transición de negocio del flujo sin acoplar al estado interno del panel.
/// </summary>
public sealed class WorkflowTransition
{
    public string Label { get; init; } = string.Empty;
    public string TargetState { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to a no-op that completes immediately, so a transition without a Command still goes
    /// through the panel's execute path without throwing.
    /// </summary>
    public Func<Task> Command { get; init; } = () => Task.CompletedTask;
    /// <summary>
    /// When true, a click only opens the confirmation dialog, and the Command runs after the user
    /// confirms.
    /// </summary>
    public bool RequiresConfirmation { get; init; }
    /// <summary>
    /// When null the panel builds a generic question from Label instead; see ConfirmationMessage.
    /// </summary>
    public string? ConfirmationMessage { get; init; }
    /// <summary>
    /// Drives both the button variant and the confirmation dialog intent through the mapping
    /// methods at the end of the panel.
    /// </summary>
    public NeoAlertIntent Intent { get; init; }
}

/// <summary>
/// Panel tipado para visualizar flujos de estado y solicitar transiciones con confirmación.
/// </summary>
public class EstadoWorkflowPanel<TEntity> : ComponentBase
{
    [Parameter] public TEntity? Entity { get; set; }
    [Parameter] public Func<TEntity, string>? StateSelector { get; set; }
    [Parameter] public IReadOnlyList<WorkflowTransition> Transitions { get; set; } = Array.Empty<WorkflowTransition>();
    [Parameter] public IReadOnlyDictionary<string, string> StateLabels { get; set; } = new Dictionary<string, string>();
    [Parameter] public Func<string, NeoAlertIntent>? StateBadgeIntent { get; set; }
    [Parameter] public bool Loading { get; set; }
    [Parameter] public string? ErrorMessage { get; set; }
    [Parameter] public RenderFragment<TEntity>? Summary { get; set; }

    /// <summary>
    /// Evaluated only in the full-panel branch, which is reached after Entity and StateSelector
    /// have been checked for null.
    /// </summary>
    private string CurrentState => StateSelector!.Invoke(Entity!);
    /// <summary>
    /// Set only for transitions that need confirmation; it stays set while the dialog is open and
    /// while the confirmed Command runs, and is cleared when the dialog closes or execution
    /// finishes.
    /// </summary>
    private WorkflowTransition? _pendingTransition;
    private bool _confirmOpen;
    /// <summary>
    /// True while a Command is awaited; it disables every transition button and makes
    /// RequestTransitionAsync ignore further clicks.
    /// </summary>
    private bool _isExecuting;
    /// <summary>
    /// Failure message from the last Command, shown inside the panel separately from the
    /// ErrorMessage parameter.
    /// </summary>
    private string? _executionError;
    /// <summary>
    /// An explicit message wins; otherwise a Label of "Aprobar" yields "¿Confirma la acción
    /// 'Aprobar'?" and a blank Label yields "¿Confirma esta acción?".
    /// </summary>
    private string ConfirmationMessage => _pendingTransition?.ConfirmationMessage ?? $"¿Confirma {ToActionText(_pendingTransition?.Label)}?";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Loading takes precedence over ErrorMessage and over missing inputs, so a caller can show
        // the skeleton before Entity exists.
        if (Loading)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "neo-workflow-panel is-loading");
            builder.AddAttribute(2, "aria-busy", "true");
            builder.OpenComponent<NeoSkeleton>(3);
            builder.AddComponentParameter(4, "Lines", 3);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(ErrorMessage))
        {
            builder.OpenComponent<NeoAlert>(5);
            builder.AddComponentParameter(6, "Intent", NeoAlertIntent.Error);
            builder.AddComponentParameter(7, "Title", "No se pudo completar la operación");
            builder.AddComponentParameter(8, "Message", ErrorMessage);
            builder.AddComponentParameter(9, "Closable", false);
            builder.CloseComponent();
        }
        else if (Entity is null || StateSelector is null)
        {
            builder.OpenComponent<NeoAlert>(10);
            builder.AddComponentParameter(11, "Intent", NeoAlertIntent.Warning);
            builder.AddComponentParameter(12, "Title", "Estado no disponible");
            builder.AddComponentParameter(13, "Message", "El panel requiere una entidad y StateSelector.");
            builder.AddComponentParameter(14, "Closable", false);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(15, "section");
            builder.AddAttribute(16, "class", "neo-workflow-panel");
            builder.AddAttribute(17, "aria-label", "Estado del flujo");

            if (Summary is not null)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "neo-workflow-panel-summary");
                // Summary receives the Entity already checked for null above.
                builder.AddContent(20, Summary(Entity));
                builder.CloseElement();
            }

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "neo-workflow-panel-state");
            builder.AddMarkupContent(23, "<span class=\"neo-workflow-panel-state-label\">Estado actual</span>\n");
            builder.OpenComponent<NeoBadge>(24);
            builder.AddComponentParameter(25, "Color", ResolveBadgeColor(CurrentState));
            builder.AddComponentParameter(26, "Appearance", NeoBadgeAppearance.Tint);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(28, ResolveStateLabel(CurrentState));
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Shown between the state badge and the buttons, and cleared by RequestTransitionAsync
            // on the next click.
            if (!string.IsNullOrWhiteSpace(_executionError))
            {
                builder.OpenComponent<NeoAlert>(46);
                builder.AddComponentParameter(47, "Intent", NeoAlertIntent.Error);
                builder.AddComponentParameter(48, "Title", "No se pudo completar la operación");
                builder.AddComponentParameter(49, "Message", _executionError);
                builder.AddComponentParameter(50, "Closable", false);
                builder.CloseComponent();
            }

            if (Transitions.Count > 0)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "neo-workflow-panel-actions");
                builder.AddAttribute(31, "aria-label", "Transiciones disponibles");

                foreach (var transition in Transitions)
                {
                    builder.OpenComponent<NeoButton>(32);
                    builder.AddComponentParameter(33, "Variant", ResolveButtonVariant(transition.Intent));
                    // All buttons are disabled while any Command runs, not only the one that was
                    // clicked.
                    builder.AddComponentParameter(34, "Disabled", _isExecuting);
                    // A button spins only when its transition is the pending one, which happens
                    // for transitions confirmed through the dialog; a transition run without
                    // confirmation leaves _pendingTransition null, so its button is disabled
                    // without a spinner.
                    builder.AddComponentParameter(35, "Loading", _isExecuting && ReferenceEquals(_pendingTransition, transition));
                    // The lambda captures this iteration's loop variable, so each button requests
                    // its own transition.
                    builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestTransitionAsync(transition)));
                    builder.AddAttribute(37, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(38, transition.Label);
                    }));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Placed outside the view branches, so the dialog keeps rendering even if Loading or
        // ErrorMessage changes while a confirmation is open.
        if (_pendingTransition is not null && _confirmOpen)
        {
            builder.OpenComponent<NeoConfirmDialog>(39);
            builder.AddComponentParameter(40, "IsOpen", _confirmOpen);
            // Closing the dialog, for example on cancel, comes back through this callback and
            // drops the pending transition.
            builder.AddComponentParameter(41, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, HandleConfirmationVisibilityChanged));
            builder.AddComponentParameter(42, "Title", "Confirmar acción");
            builder.AddComponentParameter(43, "Message", ConfirmationMessage);
            builder.AddComponentParameter(44, "Intent", ResolveConfirmIntent(_pendingTransition.Intent));
            builder.AddComponentParameter(45, "Confirm", EventCallback.Factory.Create(this, ConfirmTransitionAsync));
            builder.CloseComponent();
        }
    }

    private async Task RequestTransitionAsync(WorkflowTransition transition)
    {
        // A second click during a running Command is ignored rather than queued.
        if (_isExecuting)
            return;

        // Clears a previous failure so its alert disappears when the user tries
        // again.
        _executionError = null;
        if (transition.RequiresConfirmation)
        {
            _pendingTransition = transition;
            _confirmOpen = true;
            return;
        }

        // Runs directly, leaving _pendingTransition null on this path.
        await ExecuteTransitionAsync(transition);
    }

    private async Task ConfirmTransitionAsync()
    {
        // Returns without action if the pending transition was already cleared, for example by
        // HandleConfirmationVisibilityChanged.
        if (_pendingTransition is null)
            return;

        await ExecuteTransitionAsync(_pendingTransition);
    }

    private Task HandleConfirmationVisibilityChanged(bool isOpen)
    {
        // Keeps _confirmOpen in step with the dialog, so the render condition for the dialog in
        // BuildRenderTree follows it.
        _confirmOpen = isOpen;
        if (!isOpen)
        {
            _pendingTransition = null;
        }

        return Task.CompletedTask;
    }

    private async Task ExecuteTransitionAsync(WorkflowTransition transition)
    {
        // Setting these before the await lets the render Blazor performs when the handler yields
        // show disabled buttons and a closed dialog.
        _isExecuting = true;
        _confirmOpen = false;

        try
        {
            await transition.Command();
        }
        catch
        {
            _executionError = "La transición no pudo completarse. Inténtelo nuevamente.";
        }
        finally
        {
            // Runs on success and on failure, so the buttons are re-enabled and the pending
            // transition released either way.
            _isExecuting = false;
            _pendingTransition = null;
        }
    }

    private string ResolveStateLabel(string state)
    {
        // Unmapped states fall back to the raw value; with labels {"PEND": "Pendiente"} the state
        // "PEND" shows "Pendiente" and "DONE" shows "DONE".
        if (StateLabels.TryGetValue(state, out var label))
            return label;

        return state;
    }

    private NeoBadgeColor ResolveBadgeColor(string state)
    {
        // Without StateBadgeIntent every state gets the Info colour.
        var intent = StateBadgeIntent?.Invoke(state) ?? NeoAlertIntent.Info;
        return MapIntentToBadge(intent);
    }

    /// <summary>
    /// Error maps to the Danger badge; Info and any other value fall through to Info.
    /// </summary>
    private static NeoBadgeColor MapIntentToBadge(NeoAlertIntent intent) => intent switch
    {
        NeoAlertIntent.Success => NeoBadgeColor.Success,
        NeoAlertIntent.Warning => NeoBadgeColor.Warning,
        NeoAlertIntent.Error => NeoBadgeColor.Danger,
        _ => NeoBadgeColor.Info
    };

    /// <summary>
    /// Returns variant names as strings for NeoButton's Variant parameter; Info and any other
    /// intent become "Secondary".
    /// </summary>
    private static string ResolveButtonVariant(NeoAlertIntent intent) => intent switch
    {
        NeoAlertIntent.Success => "Success",
        NeoAlertIntent.Warning => "Warning",
        NeoAlertIntent.Error => "Danger",
        _ => "Secondary"
    };

    /// <summary>
    /// Same mapping as the button variant except that the fallback is "Info"; the result feeds the
    /// dialog's Intent parameter.
    /// </summary>
    private static string ResolveConfirmIntent(NeoAlertIntent intent) => intent switch
    {
        NeoAlertIntent.Success => "Success",
        NeoAlertIntent.Warning => "Warning",
        NeoAlertIntent.Error => "Danger",
        _ => "Info"
    };

    /// <summary>
    /// Text inserted into the default confirmation question.
    /// </summary>
    private static string ToActionText(string? label)
        => string.IsNullOrWhiteSpace(label) ? "esta acción" : $"la acción '{label}'";
}
