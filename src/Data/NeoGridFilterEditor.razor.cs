using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Editor de un filtro del <c>NeoGrid</c>: operador y valor segun el tipo de la definicion.
/// Cada cambio emite un descriptor nuevo por <see cref="DescriptorChanged"/>; el editor no
/// aplica el filtro por si mismo.
/// </summary>
public class NeoGridFilterEditor<TGridItem> : ComponentBase
{
    /// <summary>Filtro que se edita: tipo, operadores, opciones y placeholder.</summary>
    [Parameter, EditorRequired] public NeoGridFilterDefinition<TGridItem> Definition { get; set; } = null!;

    /// <summary>Estado aplicado. Null empieza sin valor con el operador inicial de la definicion.</summary>
    [Parameter] public NeoGridFilterDescriptor? Descriptor { get; set; }

    /// <summary>Recibe el descriptor nuevo tras cada cambio de operador o valor.</summary>
    [Parameter] public EventCallback<NeoGridFilterDescriptor> DescriptorChanged { get; set; }

    /// <summary>Campos en linea o uno bajo otro.</summary>
    [Parameter] public NeoGridFilterEditorLayout Layout { get; set; }

    /// <summary>Muestra el titulo del filtro encima de los campos.</summary>
    [Parameter] public bool ShowTitle { get; set; } = true;

    /// <summary>
    /// The last emitted state is kept locally, so a second edit made before the parent passes the
    /// new Descriptor back builds on the first one instead of on a stale copy.
    /// </summary>
    private NeoGridFilterDescriptor _current = new();
    private NeoGridFilterDescriptor? _syncedFrom;
    private bool _synced;

    protected override void OnParametersSet()
    {
        if (_synced && ReferenceEquals(_syncedFrom, Descriptor) && _current.Key == Definition.Key)
        {
            return;
        }

        _synced = true;
        _syncedFrom = Descriptor;
        var descriptor = Descriptor ?? new NeoGridFilterDescriptor();
        // An operator the definition does not offer (for example the enum default on a number
        // filter) is replaced by the initial one, so the select always shows the state it applies.
        var op = NeoGridFilterEngine.GetOperators(Definition).Contains(descriptor.Operator)
            ? descriptor.Operator
            : NeoGridFilterEngine.GetInitialOperator(Definition);
        _current = descriptor with { Key = Definition.Key, Operator = op };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var op = _current.Operator;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Layout == NeoGridFilterEditorLayout.Inline
            ? "neo-grid-filter-editor is-inline"
            : "neo-grid-filter-editor is-stacked");

        if (ShowTitle)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "neo-grid-filter-editor-title");
            builder.AddContent(4, Definition.DisplayTitle);
            builder.CloseElement();
        }

        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "class", "neo-grid-filter-operator");
        builder.AddAttribute(7, "aria-label", "Operador de " + Definition.DisplayTitle);
        builder.AddAttribute(8, "value", op.ToString());
        builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOperatorChanged));
        foreach (var available in NeoGridFilterEngine.GetOperators(Definition))
        {
            builder.OpenElement(10, "option");
            builder.AddAttribute(11, "value", available.ToString());
            builder.AddContent(12, NeoGridFilterEngine.GetOperatorLabel(available));
            builder.CloseElement();
        }
        builder.CloseElement();

        // IsEmpty and IsNotEmpty test the row alone, so no value box is shown for them.
        if (NeoGridFilterEngine.RequiresValue(op))
        {
            switch (Definition.Type)
            {
                case NeoGridFilterType.Select:
                    BuildOptions(builder);
                    break;
                case NeoGridFilterType.Boolean:
                    BuildBoolean(builder);
                    break;
                default:
                    var between = NeoGridFilterEngine.RequiresSecondValue(op);
                    BuildInput(builder, 30, _current.Value, between ? "Desde" : "Valor",
                        value => _current with { Value = value });
                    if (between)
                    {
                        BuildInput(builder, 40, _current.SecondValue, "Hasta",
                            value => _current with { SecondValue = value });
                    }
                    break;
            }
        }

        builder.CloseElement();
    }

    private void BuildInput(RenderTreeBuilder builder, int sequence, string? value, string label,
        Func<string?, NeoGridFilterDescriptor> update)
    {
        builder.OpenElement(sequence, "input");
        // Number and date inputs hand back invariant text ("12.5", "2024-06-15"), which is the
        // form the descriptor stores.
        builder.AddAttribute(sequence + 1, "type", Definition.Type switch
        {
            NeoGridFilterType.Number => "number",
            NeoGridFilterType.Date => "date",
            _ => "text",
        });
        builder.AddAttribute(sequence + 2, "class", "neo-grid-filter-value");
        builder.AddAttribute(sequence + 3, "aria-label", label + " de " + Definition.DisplayTitle);
        builder.AddAttribute(sequence + 4, "placeholder", Definition.Placeholder);
        builder.AddAttribute(sequence + 5, "style", string.IsNullOrWhiteSpace(Definition.Width) ? null : "width:" + Definition.Width);
        builder.AddAttribute(sequence + 6, "value", value);
        builder.AddAttribute(sequence + 7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => EmitAsync(update(e.Value?.ToString()))));
        builder.CloseElement();
    }

    private void BuildBoolean(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "select");
        builder.AddAttribute(51, "class", "neo-grid-filter-value");
        builder.AddAttribute(52, "aria-label", "Valor de " + Definition.DisplayTitle);
        builder.AddAttribute(53, "value", _current.Value ?? string.Empty);
        builder.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => EmitAsync(_current with { Value = e.Value?.ToString() })));
        builder.AddMarkupContent(55, "<option value=\"\">Todos</option><option value=\"true\">Sí</option><option value=\"false\">No</option>");
        builder.CloseElement();
    }

    private void BuildOptions(RenderTreeBuilder builder)
    {
        var options = Definition.Options ?? [];
        if (Definition.AllowMultipleOptions)
        {
            // Several options are checked independently and ORed by the engine.
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "neo-grid-filter-options");
            builder.AddAttribute(62, "role", "group");
            builder.AddAttribute(63, "aria-label", "Valores de " + Definition.DisplayTitle);
            foreach (var option in options)
            {
                var optionValue = option.Value;
                builder.OpenElement(64, "label");
                builder.AddAttribute(65, "class", "neo-grid-filter-option");
                builder.OpenElement(66, "input");
                builder.AddAttribute(67, "type", "checkbox");
                builder.AddAttribute(68, "checked", _current.SelectedValues.Contains(optionValue));
                builder.AddAttribute(69, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => ToggleOptionAsync(optionValue, e.Value is true)));
                builder.CloseElement();
                builder.OpenElement(70, "span");
                builder.AddContent(71, option.DisplayLabel);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        builder.OpenElement(72, "select");
        builder.AddAttribute(73, "class", "neo-grid-filter-value");
        builder.AddAttribute(74, "aria-label", "Valor de " + Definition.DisplayTitle);
        builder.AddAttribute(75, "value", _current.SelectedValues.FirstOrDefault() ?? string.Empty);
        builder.AddAttribute(76, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            var selected = e.Value?.ToString();
            return EmitAsync(_current with { SelectedValues = string.IsNullOrEmpty(selected) ? [] : [selected] });
        }));
        builder.AddMarkupContent(77, "<option value=\"\">Todos</option>");
        foreach (var option in options)
        {
            builder.OpenElement(78, "option");
            builder.AddAttribute(79, "value", option.Value);
            builder.AddContent(80, option.DisplayLabel);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private Task OnOperatorChanged(ChangeEventArgs e)
        => Enum.TryParse<NeoGridFilterOperator>(e.Value?.ToString(), out var op)
            ? EmitAsync(_current with { Operator = op })
            : Task.CompletedTask;

    private Task ToggleOptionAsync(string value, bool selected)
    {
        var values = _current.SelectedValues.Where(v => v != value).ToList();
        if (selected) values.Add(value);
        return EmitAsync(_current with { SelectedValues = values });
    }

    private Task EmitAsync(NeoGridFilterDescriptor descriptor)
    {
        _current = descriptor;
        return DescriptorChanged.InvokeAsync(descriptor);
    }
}
