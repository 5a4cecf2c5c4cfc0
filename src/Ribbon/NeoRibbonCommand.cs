/*
 * Models a Ribbon command as an observable object. Each setter raises PropertyChanged only when
 * the value actually changes. Changing Id first raises the internal IdChanging event with the new
 * id, so a listener can react before the change takes effect. ExecuteAsync invokes the callback
 * only when the command is enabled, visible and has a bound delegate. Static helpers resolve icon
 * names and pixel sizes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

public sealed class NeoRibbonCommand : INotifyPropertyChanged
{
    public const string DefaultIconName = "info";

    private string _id;
    private string? _label;
    private string? _description;
    private string? _iconName;
    private bool _enabled;
    private bool _visible;
    private string? _keyTip;
    private string? _tooltipTitle;
    private string? _tooltipDescription;
    private EventCallback<NeoRibbonCommandExecutedEventArgs> _onExecute;

    public NeoRibbonCommand(
        string? id = null,
        string? label = null,
        string? description = null,
        string? iconName = null,
        bool enabled = true,
        bool visible = true,
        string? keyTip = null,
        EventCallback<NeoRibbonCommandExecutedEventArgs> onExecute = default,
        string? tooltipTitle = null,
        string? tooltipDescription = null)
    {
        // The constructor writes _id directly, so a blank id becomes a new 32-character hex Guid
        // instead of throwing as the setter would. The remaining values go through their setters
        // while PropertyChanged cannot have subscribers yet.
        _id = string.IsNullOrWhiteSpace(id) ? Guid.NewGuid().ToString("N") : id;
        Label = label;
        Description = description;
        IconName = iconName;
        Enabled = enabled;
        Visible = visible;
        KeyTip = keyTip;
        OnExecute = onExecute;
        TooltipTitle = tooltipTitle;
        TooltipDescription = tooltipDescription;
    }

    public string Id
    {
        get => _id;
        set
        {
            var newId = string.IsNullOrWhiteSpace(value)
                ? throw new ArgumentException("A Ribbon command requires a non-empty Id.", nameof(value))
                : value;

            if (string.Equals(_id, newId, StringComparison.Ordinal))
                return;

            // IdChanging fires before _id is updated, so a handler still reads the old id through
            // the sender and gets the new one as the argument. An ordinally equal id returns
            // earlier and raises neither event.
            IdChanging?.Invoke(this, newId);
            _id = newId;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Id)));
        }
    }

    public string? Label { get => _label; set => SetField(ref _label, value); }
    public string? Description { get => _description; set => SetField(ref _description, value); }
    public string? IconName { get => _iconName; set => SetField(ref _iconName, value); }
    public bool Enabled { get => _enabled; set => SetField(ref _enabled, value); }
    public bool Visible { get => _visible; set => SetField(ref _visible, value); }

    /// <summary>
    /// Keyboard mnemonic without the Ribbon prefix.
    /// </summary>
    public string? KeyTip { get => _keyTip; set => SetField(ref _keyTip, value); }

    public string? TooltipTitle { get => _tooltipTitle; set => SetField(ref _tooltipTitle, value); }
    public string? TooltipDescription { get => _tooltipDescription; set => SetField(ref _tooltipDescription, value); }
    public EventCallback<NeoRibbonCommandExecutedEventArgs> OnExecute { get => _onExecute; set => SetField(ref _onExecute, value); }

    /// <summary>
    /// The command's own IconName wins over the control's. A whitespace-only IconName is still
    /// non-null, so it falls back to DefaultIconName rather than to controlIconName.
    /// </summary>
    public string GetIconName(string? controlIconName = null) => ResolveIconName(IconName ?? controlIconName);

    public static string ResolveIconName(string? iconName) =>
        string.IsNullOrWhiteSpace(iconName)
            ? DefaultIconName
            : iconName;

    /// <summary>
    /// Large maps to 32 px and Medium to 20 px; any other size value gets 16 px.
    /// </summary>
    public static int GetIconPixelSize(NeoRibbonControlSize size) => size switch
    {
        NeoRibbonControlSize.Large => 32,
        NeoRibbonControlSize.Medium => 20,
        _ => 16
    };

    public event PropertyChangedEventHandler? PropertyChanged;
    internal event Action<NeoRibbonCommand, string>? IdChanging;

    /// <summary>
    /// Returns an already completed task without invoking anything when the command is disabled,
    /// hidden or has no delegate. The event args carry this command and the caller's source.
    /// </summary>
    public Task ExecuteAsync(object? source = null) =>
        Enabled && Visible && OnExecute.HasDelegate
            ? OnExecute.InvokeAsync(new NeoRibbonCommandExecutedEventArgs(this, source))
            : Task.CompletedTask;

    private void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Default equality skips both the assignment and the notification for an unchanged value,
        // so assigning the current Label again raises nothing.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public sealed class NeoRibbonCommandExecutedEventArgs
{
    public NeoRibbonCommandExecutedEventArgs(NeoRibbonCommand command, object? source = null)
    {
        Command = command;
        Source = source;
    }

    public NeoRibbonCommand Command { get; }
    public object? Source { get; }
}
