/*
 * Wraps a FluentSelect in a div and runs it in either single-selection or multi-selection mode,
 * depending on Multiple. In single mode the caller's Value is resolved to the matching instance in
 * Items. In multi mode SelectedValues is resolved the same way, and user changes flow back through
 * ValueChanged or SelectedValuesChanged unless ReadOnly is set. Focus and blur on the inner select
 * raise OnOpen and OnClose. After the first render a JS module is imported and given the wrapper
 * div, and DisposeAsync unregisters that div and releases the module. Popup width and column
 * layout reach CSS through wrapper classes and custom properties.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

public class NeoSelect<TValue> : ComponentBase, IAsyncDisposable
{
    [Parameter] public IEnumerable<TValue> Items { get; set; } = default!;
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public IEnumerable<TValue> SelectedValues { get; set; } = default!;
    [Parameter] public EventCallback<IEnumerable<TValue>> SelectedValuesChanged { get; set; }
    [Parameter] public string Label { get; set; } = default!;
    [Parameter] public string AriaLabel { get; set; } = default!;
    [Parameter] public string Placeholder { get; set; } = default!;
    [Parameter] public bool Disabled { get; set; }
    [CascadingParameter(Name = "NeoLocked")] public bool InheritedLocked { get; set; }
    /// <summary>
    /// The caller's Disabled and the cascaded NeoLocked value both disable the select. ReadOnly is
    /// folded in separately where the inner select gets its Disabled flag, so only these two add
    /// the "disabled" wrapper class.
    /// </summary>
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;
    [Parameter] public bool ShowBorderLine { get; set; } = true;
    [Parameter] public bool Multiple { get; set; }
    [Parameter] public Func<TValue, string> OptionText { get; set; } = default!;
    /// <summary>
    /// When set, options are identified by this ordinal string key rather than by TValue equality,
    /// so a Value that is a different instance with the same key still matches an item.
    /// </summary>
    [Parameter] public Func<TValue, string> OptionValue { get; set; } = default!;
    [Parameter] public RenderFragment<TValue> OptionTemplate { get; set; } = default!;
    [Parameter] public string PopupWidth { get; set; } = default!;
    [Parameter] public string ColumnsTemplate { get; set; } = default!;
    [Parameter] public string Class { get; set; } = default!;
    [Parameter] public string Style { get; set; } = default!;
    [Parameter] public string Description { get; set; } = default!;
    [Parameter] public bool HasError { get; set; }
    [Parameter] public string ErrorText { get; set; } = default!;
    [Parameter] public string HelperText { get; set; } = default!;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public EventCallback OnOpen { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
    [Parameter] public string AriaInvalid { get; set; } = default!;
    [Parameter] public string AriaDescribedBy { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetWrapperClasses());
        builder.AddAttribute(2, "style", GetWrapperStyle());
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        // Stores the wrapper div so the JS calls in OnAfterRenderAsync and DisposeAsync can
        // address it; the capture runs during render, so it is populated before the first
        // OnAfterRenderAsync.
        builder.AddElementReferenceCapture(4, reference => _popupHost = reference);

        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentSelect<TValue>>(5);
        builder.AddComponentParameter(6, "Items", Items);
        // Only one selection pair is live: in multiple mode the single-value parameter and
        // callback are default, and in single mode the multi-value ones are null or default.
        builder.AddComponentParameter(7, "SelectedOption", Multiple ? default : GetSelectedOption());
        builder.AddComponentParameter(8, "SelectedOptionChanged",
            Multiple ? default : EventCallback.Factory.Create<TValue>(this, OnValueChanged));
        builder.AddComponentParameter(9, "SelectedOptions", Multiple ? GetSelectedOptions() : null);
        builder.AddComponentParameter(10, "SelectedOptionsChanged",
            Multiple ? EventCallback.Factory.Create<IEnumerable<TValue>>(this, OnSelectedValuesChanged) : default);
        builder.AddComponentParameter(11, "Label", Label);
        builder.AddComponentParameter(12, "AriaLabel", AriaLabel);
        builder.AddComponentParameter(13, "Placeholder", Placeholder);
        // ReadOnly also disables the inner select, and the change handlers check ReadOnly again
        // before accepting a value.
        builder.AddComponentParameter(14, "Disabled", IsEffectivelyDisabled || ReadOnly);
        builder.AddComponentParameter(15, "Multiple", Multiple);
        // Fallbacks map a null item to an empty string and any other item to its ToString().
        // RenderOption checks the raw OptionText parameter, not this fallback.
        builder.AddComponentParameter(16, "OptionText", OptionText ?? (item => item?.ToString() ?? string.Empty));
        builder.AddComponentParameter(17, "OptionValue", OptionValue ?? (item => item?.ToString() ?? string.Empty));
        builder.AddComponentParameter(18, "Class", Class);
        builder.AddComponentParameter(19, "Style", Style);
        builder.AddComponentParameter(20, "aria-invalid", AriaInvalid);
        builder.AddComponentParameter(21, "aria-describedby", AriaDescribedBy);
        builder.AddComponentParameter(22, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusAsync));
        builder.AddComponentParameter(23, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlurAsync));
        // Every option goes through RenderOption, so each one is wrapped in a div with the
        // neo-combo-item-content class.
        builder.AddComponentParameter(24, "OptionTemplate", (RenderFragment<TValue>)RenderOption);
        builder.CloseComponent();

        // Error text wins over helper text. With HasError true but blank ErrorText, the helper
        // text shows instead, while the has-error wrapper class still applies.
        if (HasError && !string.IsNullOrWhiteSpace(ErrorText))
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "neo-select-error");
            builder.AddContent(27, ErrorText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(HelperText))
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "neo-select-helper");
            builder.AddContent(30, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Content precedence is OptionTemplate first, then OptionText for a non-null item, then
    /// ToString(), which renders nothing for a null item. Each branch uses its own sequence number
    /// so the diff can tell them apart.
    /// </summary>
    private RenderFragment RenderOption(TValue context) => optionBuilder =>
    {
        optionBuilder.OpenElement(0, "div");
        optionBuilder.AddAttribute(1, "class", "neo-combo-item-content");
        if (OptionTemplate is not null)
        {
            optionBuilder.AddContent(2, OptionTemplate(context));
        }
        else if (OptionText is not null && context is not null)
        {
            optionBuilder.AddContent(3, OptionText(context));
        }
        else
        {
            optionBuilder.AddContent(4, context?.ToString());
        }

        optionBuilder.CloseElement();
    };

    private async Task OnValueChanged(TValue newValue)
    {
        // ReadOnly 状态下禁止修改值
        if (ReadOnly)
        {
            return;
        }

        // Assigned locally so the next render reflects the choice at once; the parent's next
        // parameter set overwrites it.
        Value = newValue;
        await ValueChanged.InvokeAsync(newValue);
    }

    private async Task OnSelectedValuesChanged(IEnumerable<TValue> newValues)
    {
        // ReadOnly 状态下禁止修改值
        if (ReadOnly)
        {
            return;
        }

        // A null sequence from the inner select becomes an empty array. Materializing it means the
        // callback and the stored parameter hold a concrete array, not a lazy query.
        var values = newValues?.ToArray() ?? [];
        SelectedValues = values;
        await SelectedValuesChanged.InvokeAsync(values);
    }

    /// <summary>
    /// Returns the instance from Items, not Value itself, so the inner select sees one of its own
    /// options. Example: with a Value keyed "b" and items keyed "a" and "b", the "b" item is
    /// returned. Returns default if Value or Items is null or nothing matches.
    /// </summary>
    private TValue GetSelectedOption()
    {
        if (Value is null || Items is null)
        {
            return default!;
        }

        foreach (var item in Items)
        {
            if (AreSameOption(item, Value))
            {
                return item;
            }
        }

        return default!;
    }

    private IEnumerable<TValue> GetSelectedOptions()
    {
        if (Items is null || SelectedValues is null)
        {
            return [];
        }

        if (OptionValue is null)
        {
            // Without OptionValue, membership relies on TValue's default equality through the hash
            // set.
            var directSelectedValues = SelectedValues.ToHashSet();
            return Items.Where(directSelectedValues.Contains).ToArray();
        }

        // Reduces the selected values to a set of ordinal keys, dropping null keys and collapsing
        // duplicates. Example: selected keys {"1","3"} against items keyed "1","2","3" yields
        // items 1 and 3 in Items order. An item whose key is null is never selected.
        var selectedKeys = SelectedValues
            .Select(OptionValue)
            .Where(key => key is not null)
            .Select(key => key!)
            .ToHashSet(StringComparer.Ordinal);

        return Items
            .Where(item =>
            {
                var key = OptionValue(item);
                return key is not null && selectedKeys.Contains(key);
            })
            .ToArray();
    }

    private bool AreSameOption(TValue left, TValue right)
    {
        if (OptionValue is null)
        {
            return EqualityComparer<TValue>.Default.Equals(left, right);
        }

        var leftKey = OptionValue(left);
        var rightKey = OptionValue(right);
        // Falls back to TValue equality if either side has a null key, so two null-keyed values
        // can still match when they are equal.
        if (leftKey is not null && rightKey is not null)
        {
            return StringComparer.Ordinal.Equals(leftKey, rightKey);
        }

        return EqualityComparer<TValue>.Default.Equals(left, right);
    }

    /// <summary>
    /// Focus and blur stand in for the popup opening and closing; the event arguments are not used.
    /// </summary>
    private async Task OnFocusAsync(FocusEventArgs args)
    {
        await OnOpen.InvokeAsync();
    }

    private async Task OnBlurAsync(FocusEventArgs args)
    {
        await OnClose.InvokeAsync();
    }

    private string GetWrapperClasses()
    {
        // Classes are built in a fixed order, with the caller's Class appended last.
        var classes = new List<string> { "neo-select-wrapper" };
        if (HasError)
        {
            classes.Add("has-error");
        }

        if (!ShowBorderLine)
        {
            classes.Add("no-border");
        }

        if (IsEffectivelyDisabled)
        {
            classes.Add("disabled");
        }

        if (ReadOnly)
        {
            classes.Add("readonly");
        }

        if (!string.IsNullOrWhiteSpace(PopupWidth))
        {
            classes.Add("has-popup-width");
        }

        if (!string.IsNullOrWhiteSpace(ColumnsTemplate))
        {
            classes.Add("has-columns-template");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Produces CSS custom properties joined by ";" with no trailing separator. The result is an
    /// empty string when neither PopupWidth nor ColumnsTemplate is set.
    /// </summary>
    private string GetWrapperStyle()
    {
        var styles = new List<string>();

        if (!string.IsNullOrWhiteSpace(PopupWidth))
        {
            styles.Add($"--neo-popup-width: {PopupWidth}");
        }

        if (!string.IsNullOrWhiteSpace(ColumnsTemplate))
        {
            styles.Add($"--neo-columns-template: {ColumnsTemplate}");
        }

        return string.Join(";", styles);
    }

    private ElementReference _popupHost;
    private IJSObjectReference? _overlayModule;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is imported and the popup observer registered only once, after the first
        // render, when _popupHost has been captured.
        if (!firstRender) return;
        try
        {
            // If the import throws a JSException, _overlayModule stays null and DisposeAsync skips
            // cleanup. If only the observe call fails, the module is kept and disposed later.
            _overlayModule = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
            await _overlayModule.InvokeVoidAsync("observeSelectPopup", _popupHost);
        }
        catch (JSException) { }
    }

    public async ValueTask DisposeAsync()
    {
        if (_overlayModule is null) return;
        // Only a lost JS connection is swallowed here; any other failure during cleanup propagates
        // to the caller.
        try
        {
            await _overlayModule.InvokeVoidAsync("disposeSelectPopup", _popupHost);
            await _overlayModule.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
    }
}
