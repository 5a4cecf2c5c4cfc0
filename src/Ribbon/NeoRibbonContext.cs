/*
 * Tracks the ribbon's registered commands by Id and the availability of contextual tab groups, and
 * raises change events so listeners can refresh. Commands are reference-counted per instance:
 * repeated registrations of the same object share one entry, and only the last unregistration
 * removes it and detaches its handlers. While a command stays registered, its Id and property
 * changes keep the Id map current and raise CommandsChanged.
 */
using Microsoft.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Coordinates ribbon command registration and state changes.
/// </summary>
public sealed class NeoRibbonContext
{
    /// <summary>
    /// Holds one entry per registered command under its current Id, compared ordinally so "Bold"
    /// and "bold" are distinct keys.
    /// </summary>
    private readonly Dictionary<string, NeoRibbonCommand> _commands = new(StringComparer.Ordinal);
    /// <summary>
    /// Counts how many times each command object is registered; an object enters this map and
    /// _commands together and leaves them together.
    /// </summary>
    private readonly Dictionary<NeoRibbonCommand, int> _commandReferenceCounts = [];
    private readonly Dictionary<string, NeoRibbonContextAvailability> _contextAvailability =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Gets the registered commands.
    /// </summary>
    internal IReadOnlyCollection<NeoRibbonCommand> Commands => _commands.Values;

    internal string ActiveTabId { get; set; }
    internal double AvailableWidth { get; set; }

    internal NeoRibbonControlSize Breakpoint { get; set; }

    internal string Theme { get; set; }

    /// <summary>
    /// Occurs after the registered command collection changes.
    /// </summary>
    internal event EventHandler? CommandsChanged;

    /// <summary>
    /// Occurs when a contextual tab group changes availability.
    /// </summary>
    public event EventHandler<NeoRibbonContextAvailabilityChangedEventArgs>? ContextAvailabilityChanged;

    /// <summary>
    /// Sets the availability for a contextual tab group.
    /// </summary>
    public void SetContextAvailability(string tabGroupId, NeoRibbonContextAvailability availability)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tabGroupId);

        // Returns early when the stored value is unchanged, so repeated calls with the same state
        // raise no event; a group not yet stored is added and does raise one.
        if (_contextAvailability.TryGetValue(tabGroupId, out var current) && current == availability)
        {
            return;
        }

        _contextAvailability[tabGroupId] = availability;
        ContextAvailabilityChanged?.Invoke(this, new NeoRibbonContextAvailabilityChangedEventArgs(tabGroupId, availability));
    }

    /// <summary>
    /// Gets the availability for a contextual tab group.
    /// </summary>
    public NeoRibbonContextAvailability GetContextAvailability(string tabGroupId)
    {
        // A group that was never registered or has been unregistered reads as NotAvailable.
        return _contextAvailability.TryGetValue(tabGroupId, out var availability)
            ? availability
            : NeoRibbonContextAvailability.NotAvailable;
    }

    internal void RegisterContextualGroup(
        string tabGroupId,
        NeoRibbonContextAvailability availability)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tabGroupId);

        // Keeps any value already stored, for example one set earlier through
        // SetContextAvailability, and raises no event either way.
        if (!_contextAvailability.ContainsKey(tabGroupId))
        {
            _contextAvailability.Add(tabGroupId, availability);
        }
    }

    internal void UnregisterContextualGroup(string tabGroupId)
    {
        // Listeners see NotAvailable only when a stored group is actually removed.
        if (_contextAvailability.Remove(tabGroupId))
        {
            ContextAvailabilityChanged?.Invoke(
                this,
                new NeoRibbonContextAvailabilityChangedEventArgs(
                    tabGroupId,
                    NeoRibbonContextAvailability.NotAvailable));
        }
    }

    internal void RegisterCommand(NeoRibbonCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);

        // A different object with the same Id is rejected; registering the identical object again
        // just increments its count, e.g. 1 to 2.
        if (_commands.TryGetValue(command.Id, out var existing)
            && !ReferenceEquals(existing, command))
        {
            throw new InvalidOperationException(
                $"NeoRibbon already contains a command with Id '{command.Id}'. Command Id values must be unique.");
        }

        if (ReferenceEquals(existing, command))
        {
            _commandReferenceCounts[command]++;
            return;
        }

        _commands.Add(command.Id, command);
        _commandReferenceCounts.Add(command, 1);
        // Handlers are attached only on first registration, so repeated registrations do not
        // subscribe twice.
        command.IdChanging += OnCommandIdChanging;
        command.PropertyChanged += OnCommandPropertyChanged;
        CommandsChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void UnregisterCommand(NeoRibbonCommand command)
    {
        if (!_commandReferenceCounts.TryGetValue(command, out var count))
        {
            return;
        }

        // With a count of 2, this call only drops it to 1 and the command stays registered.
        if (count > 1)
        {
            _commandReferenceCounts[command] = count - 1;
            return;
        }

        // The entry is found by reference rather than by command.Id.
        var pair = _commands.FirstOrDefault(pair => ReferenceEquals(pair.Value, command));

        if (string.IsNullOrEmpty(pair.Key))
        {
            return;
        }

        _commands.Remove(pair.Key);
        _commandReferenceCounts.Remove(command);
        command.IdChanging -= OnCommandIdChanging;
        command.PropertyChanged -= OnCommandPropertyChanged;
        CommandsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnCommandPropertyChanged(
        object? sender,
        System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (sender is not NeoRibbonCommand command)
        {
            return;
        }

        // The old key is found by value, then the entry is moved under the new Id.
        if (args.PropertyName == nameof(NeoRibbonCommand.Id))
        {
            var pair = _commands.FirstOrDefault(entry =>
                entry.Value == command);

            if (string.IsNullOrEmpty(pair.Key))
            {
                return;
            }

            _commands.Remove(pair.Key);
            _commands.Add(command.Id, command);
        }

        // Any property change, not only an Id change, notifies listeners.
        CommandsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnCommandIdChanging(NeoRibbonCommand command, string nextId)
    {
        // Throwing here rejects a new Id already held by a different registered command, which
        // keeps Ids unique.
        if (_commands.TryGetValue(nextId, out var existing)
            && !ReferenceEquals(existing, command))
        {
            throw new InvalidOperationException(
                $"NeoRibbon already contains a command with Id '{nextId}'. Command Id values must be unique.");
        }
    }
}
