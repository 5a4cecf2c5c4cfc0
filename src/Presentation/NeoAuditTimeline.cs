/*
 * Models one audit entry and its field-level changes for a bindable UI. Each settable property
 * writes its private field through SetField, which raises PropertyChanged only when the value
 * actually differs. Icon, tone, CSS color and default action text are computed from Action on
 * every read, and the color is derived from the tone. For that reason SetField also announces
 * those derived names whenever Action changes, and HasChanges whenever Changes is replaced.
 */
using System.ComponentModel;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Entrada de auditoría (quién hizo qué y cuándo).
/// </summary>
public class NeoAuditEntry : INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields are written only through SetField, so every change to them is announced.
    /// </summary>
    private NeoAuditAction _action;
    private string? _actionText;
    private string? _userName;
    private string? _timestampText;
    private string? _description;
    private string? _ipAddress;
    private bool _isExpanded;
    private List<NeoAuditChange>? _changes;

    public event PropertyChangedEventHandler? PropertyChanged;

    public NeoAuditAction Action
    {
        get => _action;
        set => SetField(ref _action, value);
    }

    public string? ActionText
    {
        // A null stored text falls back to the Spanish verb for Action. Setting ActionText back to
        // null restores that default. While no explicit text is set, the value follows later
        // changes to Action.
        get => _actionText ?? GetDefaultActionText(Action);
        set => SetField(ref _actionText, value);
    }

    public string? UserName
    {
        get => _userName;
        set => SetField(ref _userName, value);
    }

    public string? TimestampText
    {
        get => _timestampText;
        set => SetField(ref _timestampText, value);
    }

    public string? Description
    {
        get => _description;
        set => SetField(ref _description, value);
    }

    public string? IpAddress
    {
        get => _ipAddress;
        set => SetField(ref _ipAddress, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetField(ref _isExpanded, value);
    }

    /// <summary>
    /// SetField compares list references here, so adding items to the same list raises no event for
    /// Changes or HasChanges.
    /// </summary>
    public List<NeoAuditChange>? Changes
    {
        get => _changes;
        set => SetField(ref _changes, value);
    }

    /// <summary>
    /// Indica si esta entrada tiene cambios registrados.
    /// </summary>
    public bool HasChanges => Changes?.Count > 0;

    /// <summary>
    /// Icono según el tipo de acción.
    /// </summary>
    public string ActionIcon => Action switch
    {
        NeoAuditAction.Created => "add-circle",
        NeoAuditAction.Updated => "edit",
        NeoAuditAction.Deleted => "delete",
        NeoAuditAction.Approved => "checkmark-circle",
        NeoAuditAction.Rejected => "dismiss-circle",
        NeoAuditAction.Viewed => "eye",
        NeoAuditAction.Exported => "document-arrow-down",
        NeoAuditAction.Restored => "arrow-clockwise",
        NeoAuditAction.Locked => "lock-closed",
        NeoAuditAction.Unlocked => "lock-open",
        _ => "info"
    };

    /// <summary>
    /// Color según el tipo de acción.
    /// </summary>
    public string ActionTone => Action switch
    {
        NeoAuditAction.Created => "success",
        NeoAuditAction.Updated => "info",
        NeoAuditAction.Deleted => "danger",
        NeoAuditAction.Approved => "success",
        NeoAuditAction.Rejected => "danger",
        NeoAuditAction.Viewed => "neutral",
        NeoAuditAction.Exported => "neutral",
        NeoAuditAction.Restored => "warning",
        NeoAuditAction.Locked => "danger",
        NeoAuditAction.Unlocked => "success",
        _ => "neutral"
    };

    /// <summary>
    /// Maps the tone, not Action itself, to a CSS custom property. Danger uses the error variable,
    /// and neutral or any unknown tone uses the secondary text color. Example: Locked gives the
    /// tone danger, which gives var(--neo-error).
    /// </summary>
    public string ActionColor => ActionTone switch
    {
        "success" => "var(--neo-success)",
        "info" => "var(--neo-info)",
        "danger" => "var(--neo-error)",
        "warning" => "var(--neo-warning)",
        _ => "var(--neo-text-secondary)"
    };

    /// <summary>
    /// Any value without a case, including an undefined numeric cast, falls back to ToString(),
    /// which is the enum name or its number.
    /// </summary>
    private static string GetDefaultActionText(NeoAuditAction action)
    {
        return action switch
        {
            NeoAuditAction.Created => "Creó",
            NeoAuditAction.Updated => "Actualizó",
            NeoAuditAction.Deleted => "Eliminó",
            NeoAuditAction.Approved => "Aprobó",
            NeoAuditAction.Rejected => "Rechazó",
            NeoAuditAction.Viewed => "Consultó",
            NeoAuditAction.Exported => "Exportó",
            NeoAuditAction.Restored => "Restauró",
            NeoAuditAction.Locked => "Bloqueó",
            NeoAuditAction.Unlocked => "Desbloqueó",
            _ => action.ToString()
        };
    }

    /// <summary>
    /// CallerMemberName fills propertyName with the calling property's name, so setters pass no
    /// string literal.
    /// </summary>
    private void SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // Equal values return early with no assignment and no event, so setting the same value
        // twice raises nothing.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // The derived values read Action, so their listeners are told here. ActionText is raised
        // even when an explicit text is set, in which case its value has not changed.
        if (propertyName == nameof(Action))
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionIcon)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionTone)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionText)));
        }

        if (propertyName == nameof(Changes))
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasChanges)));
    }
}

/// <summary>
/// Cambio individual dentro de un registro de auditoría.
/// </summary>
public class NeoAuditChange
{
    /// <summary>
    /// Campo que se modificó.
    /// </summary>
    public string? FieldName { get; set; }
    /// <summary>
    /// Valor anterior.
    /// </summary>
    public string? OldValue { get; set; }
    /// <summary>
    /// Nuevo valor.
    /// </summary>
    public string? NewValue { get; set; }
}
