namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Representa un paso en el flujo de aprobación.
/// </summary>
public class NeoApprovalStep
{
    /// <summary>
    /// Nombre del rol o usuario requerido para aprobar.
    /// </summary>
    public string? Role { get; set; }
    /// <summary>
    /// User who acted on the step, separate from the required Role.
    /// </summary>
    public string? User { get; set; }
    /// <summary>
    /// Estado de aprobación.
    /// </summary>
    public NeoApprovalStepStatus Status { get; set; }
    /// <summary>
    /// Fecha en la que se realizó la acción.
    /// </summary>
    public DateTime? Timestamp { get; set; }
    /// <summary>
    /// Comentario dejado por el aprobador.
    /// </summary>
    public string? Comment { get; set; }

    /// <summary>
    /// Free-text action taken on the step, separate from Status.
    /// </summary>
    public string? Action { get; set; }
}
