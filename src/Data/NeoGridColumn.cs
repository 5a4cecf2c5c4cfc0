/*
 * Extends the FluentUI property column so it describes itself as a filter definition and registers
 * that with a cascaded filter context. Each parameter pass rebuilds the definition and either
 * registers it and puts a filter editor in the column options, or unregisters and clears that UI
 * when filtering is off.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// PropertyColumn enriquecida — drop-in replacement de PropertyColumn
/// </summary>
public class NeoGridColumn<TGridItem, TProp> : PropertyColumn<TGridItem, TProp>, IDisposable
{
    [Parameter] public string? FilterKey { get; set; }
    [Parameter] public NeoGridFilterType? FilterType { get; set; }
    [Parameter] public IReadOnlyList<NeoGridFilterOperator>? FilterOperators { get; set; }
    [Parameter] public NeoGridFilterOperator? DefaultFilterOperator { get; set; }
    [Parameter] public IReadOnlyList<NeoGridFilterOption>? FilterOptions { get; set; }
    [Parameter] public string? FilterPlaceholder { get; set; }
    [Parameter] public bool Filterable { get; set; } = true;
    [Parameter] public bool AllowMultipleFilterOptions { get; set; } = true;
    [Parameter] public bool IncludeInSearch { get; set; } = true;
    [CascadingParameter] private NeoGridFilterContext<TGridItem>? FilterContext { get; set; }

    /// <summary>
    /// The expression the accessor was last compiled from, compared by reference so compilation
    /// runs only when a different expression instance arrives.
    /// </summary>
    private Expression<Func<TGridItem, TProp>>? _compiledFrom;
    private Func<TGridItem, TProp>? _accessor;
    private NeoGridFilterDefinition<TGridItem> _definition = new();
    private string? _registeredKey;
    /// <summary>
    /// Filtering needs both the column flag and a cascaded context that is enabled; without a
    /// context it stays off.
    /// </summary>
    private bool FilterEnabled => Filterable && FilterContext?.Enabled is true;
    public string FilterDefinitionKey => _definition.Key;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        if (!ReferenceEquals(_compiledFrom, Property))
        {
            _compiledFrom = Property;
            _accessor = Property?.Compile();
        }
        // Rebuilt on every pass so title, format and operator changes are picked up even when the
        // key is unchanged.
        _definition = BuildDefinition(ResolveKey());
        // Turning filtering off drops any earlier registration and clears the options panel and
        // filtered indicator.
        if (!FilterEnabled)
        {
            Unregister();
            ColumnOptions = null;
            Filtered = null;
            return;
        }
        // If the key changed, for example after FilterKey was set, the old key is removed before
        // the new one is registered.
        if (_registeredKey is not null && !string.Equals(_registeredKey, _definition.Key, StringComparison.Ordinal))
            FilterContext!.Unregister(_registeredKey);
        FilterContext!.Register(_definition);
        _registeredKey = _definition.Key;
        ColumnOptions = RenderFilterEditor;
        // Null rather than false is used when the descriptor holds no value.
        Filtered = FilterContext.IsFiltered(_definition.Key) ? true : null;
    }

    /// <summary>
    /// The selector reads _accessor at call time, so it follows later recompiles; type and options
    /// fall back to values inferred from TProp.
    /// </summary>
    private NeoGridFilterDefinition<TGridItem> BuildDefinition(string key) => new()
    {
        Key = key,
        Title = Title ?? key,
        Type = FilterType ?? NeoGridFilterEngine.InferType(typeof(TProp)),
        Selector = _accessor is null ? null : item => _accessor(item),
        Operators = FilterOperators,
        DefaultOperator = DefaultFilterOperator,
        Options = FilterOptions ?? NeoGridFilterEngine.BuildEnumOptions(typeof(TProp)),
        AllowMultipleOptions = AllowMultipleFilterOptions,
        Placeholder = FilterPlaceholder,
        ValueFormat = Format,
        IncludeInSearch = IncludeInSearch,
    };

    private string ResolveKey()
    {
        if (!string.IsNullOrWhiteSpace(FilterKey)) return FilterKey;
        // Example: x => x.Name gives "Name"; with no member expression the title is used, then the
        // type name, such as "Int32" for int.
        return GetMemberName(Property?.Body) ?? Title ?? typeof(TProp).Name;
    }

    private static string? GetMemberName(Expression? body) => body switch
    {
        MemberExpression member => member.Member.Name,
        UnaryExpression { Operand: MemberExpression member } => member.Member.Name,
        _ => null,
    };

    /// <summary>
    /// The key is captured once, so the editor's change callback writes to the descriptor of the
    /// key current at render time.
    /// </summary>
    private void RenderFilterEditor(RenderTreeBuilder builder)
    {
        if (FilterContext is null) return;
        var key = _definition.Key;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "neo-grid-column-filter");
        builder.OpenComponent<NeoGridFilterEditor<TGridItem>>(2);
        builder.AddComponentParameter(3, nameof(NeoGridFilterEditor<TGridItem>.Definition), _definition);
        builder.AddComponentParameter(4, nameof(NeoGridFilterEditor<TGridItem>.Descriptor), FilterContext.GetDescriptor(key));
        builder.AddComponentParameter(5, nameof(NeoGridFilterEditor<TGridItem>.DescriptorChanged), EventCallback.Factory.Create<NeoGridFilterDescriptor>(this, descriptor => FilterContext.SetDescriptorAsync(key, descriptor)));
        builder.AddComponentParameter(6, nameof(NeoGridFilterEditor<TGridItem>.Layout), NeoGridFilterEditorLayout.Stacked);
        builder.AddComponentParameter(7, nameof(NeoGridFilterEditor<TGridItem>.ShowTitle), false);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void Unregister()
    {
        if (_registeredKey is null) return;
        FilterContext?.Unregister(_registeredKey);
        _registeredKey = null;
    }

    /// <summary>
    /// Disposal removes the column's key from the context.
    /// </summary>
    public void Dispose() => Unregister();
}
