/*
 * Wraps the grid's filter callbacks in one object passed down to columns, exposing registration
 * and descriptor access by key.
 */
namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>Live filter context shared with <see cref="NeoGridColumn{TGridItem,TProp}"/> adapters.</summary>
public sealed class NeoGridFilterContext<TGridItem>(
    bool enabled,
    Action<NeoGridFilterDefinition<TGridItem>> register,
    Action<string> unregister,
    Func<string, NeoGridFilterDescriptor> getDescriptor,
    Func<NeoGridFilterDescriptor, string, Task> setDescriptor)
{
    public bool Enabled { get; } = enabled;

    public void Register(NeoGridFilterDefinition<TGridItem> definition)
    {
        // Every definition registered through here is marked as column-sourced before it is
        // forwarded.
        definition.Source = NeoGridFilterSource.Column;
        register(definition);
    }

    public void Unregister(string key) => unregister(key);
    public NeoGridFilterDescriptor GetDescriptor(string key) => getDescriptor(key);
    /// <summary>
    /// A null descriptor counts as not filtered.
    /// </summary>
    public bool IsFiltered(string key) => getDescriptor(key)?.HasValue == true;
    /// <summary>
    /// The arguments are reordered because the delegate takes the descriptor first.
    /// </summary>
    public Task SetDescriptorAsync(string key, NeoGridFilterDescriptor descriptor) => setDescriptor(descriptor, key);
}
