using System.ComponentModel;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Item individual del checklist de cumplimiento.
/// </summary>
public class NeoComplianceCheck : INotifyPropertyChanged
{
    private string? _checkName;
    private string? _description;
    /// <summary>
    /// New checks start as Pending rather than the enum default.
    /// </summary>
    private NeoComplianceStatus _status = NeoComplianceStatus.Pending;
    private string? _comment;
    private string? _category;
    private bool _isExpanded;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Nombre de la verificación (ej. "Cumplimiento de encabezado").
    /// </summary>
    public string? CheckName
    {
        get => _checkName;
        set => SetField(ref _checkName, value);
    }
    /// <summary>
    /// Descripción detallada de la verificación.
    /// </summary>
    public string? Description
    {
        get => _description;
        set => SetField(ref _description, value);
    }
    /// <summary>
    /// Estado del cumplimiento: Passed, Failed, Warning, Pending.
    /// </summary>
    public NeoComplianceStatus Status
    {
        get => _status;
        set => SetField(ref _status, value);
    }
    /// <summary>
    /// Comentario o detalle adicional sobre el resultado.
    /// </summary>
    public string? Comment
    {
        get => _comment;
        set => SetField(ref _comment, value);
    }
    /// <summary>
    /// Categoría para agrupar checks (ej. "Seguridad", "Datos").
    /// </summary>
    public string? Category
    {
        get => _category;
        set => SetField(ref _category, value);
    }
    /// <summary>
    /// Estado de expandido para mostrar detalles.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetField(ref _isExpanded, value);
    }

    /// <summary>
    /// Indica si este check tiene descripción disponible.
    /// </summary>
    public bool HasDescription => !string.IsNullOrWhiteSpace(Description);
    /// <summary>
    /// Indica si este check tiene un comentario.
    /// </summary>
    public bool HasComment => !string.IsNullOrWhiteSpace(Comment);

    /// <summary>
    /// Icono según el estado de cumplimiento.
    /// </summary>
    public string StatusIcon => Status switch
    {
        NeoComplianceStatus.Passed => "checkmark-circle",
        NeoComplianceStatus.Failed => "dismiss-circle",
        NeoComplianceStatus.Warning => "warning",
        NeoComplianceStatus.Pending => "clock",
        NeoComplianceStatus.Skipped => "subtract-circle",
        _ => "info"
    };

    /// <summary>
    /// Etiqueta legible del estado.
    /// </summary>
    public string StatusText => Status switch
    {
        NeoComplianceStatus.Passed => "Cumple",
        NeoComplianceStatus.Failed => "Incumple",
        NeoComplianceStatus.Warning => "Advertencia",
        NeoComplianceStatus.Pending => "Pendiente",
        NeoComplianceStatus.Skipped => "Omitido",
        _ => Status.ToString()
    };

    /// <summary>
    /// Color del indicador según el estado.
    /// </summary>
    public string StatusTone => Status switch
    {
        NeoComplianceStatus.Passed => "success",
        NeoComplianceStatus.Failed => "danger",
        NeoComplianceStatus.Warning => "warning",
        NeoComplianceStatus.Pending => "info",
        NeoComplianceStatus.Skipped => "neutral",
        _ => "neutral"
    };

    /// <summary>
    /// Status color as a theme CSS variable; Skipped and unknown statuses use the secondary text
    /// color.
    /// </summary>
    public string StatusColor => StatusTone switch
    {
        "success" => "var(--neo-success)",
        "danger" => "var(--neo-error)",
        "warning" => "var(--neo-warning)",
        "info" => "var(--neo-info)",
        _ => "var(--neo-text-secondary)"
    };

    /// <summary>
    /// Tints the status color toward white, for example 10% error color over white for Failed;
    /// warning uses 12%.
    /// </summary>
    public string StatusBackground => StatusTone switch
    {
        "success" => "color-mix(in srgb, var(--neo-success) 10%, white)",
        "danger" => "color-mix(in srgb, var(--neo-error) 10%, white)",
        "warning" => "color-mix(in srgb, var(--neo-warning) 12%, white)",
        "info" => "color-mix(in srgb, var(--neo-info) 10%, white)",
        _ => "var(--neo-surface-muted)"
    };

    /// <summary>
    /// Raises PropertyChanged only on a real change, then for each computed property derived from
    /// the changed field.
    /// </summary>
    private void SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // The status icon, text, tone, color and background all derive from Status, so each needs
        // its own notification for bindings to refresh.
        if (propertyName == nameof(Status))
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusIcon)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusTone)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusBackground)));
        }

        // HasDescription and HasComment are computed, so they are announced alongside the field
        // they read.
        if (propertyName == nameof(Description))
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasDescription)));

        if (propertyName == nameof(Comment))
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasComment)));
    }
}
