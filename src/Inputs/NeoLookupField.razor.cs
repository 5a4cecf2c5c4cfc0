/*
 * Renders a form field whose closed state is a button showing the current item, and which opens a
 * NeoLookupDialog listing candidate items to pick from. Candidates come either from the static
 * Items collection, filtered locally by display and secondary text, or from an asynchronous
 * SearchProvider whose earlier calls are cancelled when a newer query starts. Picking or clearing
 * an item pushes the new value back through ValueChanged and ValueIdChanged, then tells the
 * cascading EditContext the field changed. Inside an EditContext the component subscribes to its
 * validation events in OnParametersSet, adds its own required-field message to a private store
 * once validation has been requested, and unsubscribes in Dispose.
 */
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Overlays;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>
/// Lookup field. The closed state is a trigger button that opens a searchable
/// lookup dialog; the dialog can render the results with custom columns.
/// </summary>
public class NeoLookupField<TItem> : ComponentBase, IDisposable
{
    // Value binding
    [Parameter] public TItem? Value { get; set; }
    /// <summary>
    /// ValueExpression is what FieldIdentifier.Create uses to locate this field in the EditContext;
    /// without it the component still binds a value but takes no part in form validation.
    /// </summary>
    [Parameter] public EventCallback<TItem?> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TItem?>>? ValueExpression { get; set; }
    /// <summary>
    /// Cascaded from an enclosing form; when null, every validation member below falls back to
    /// empty results and no handlers are attached.
    /// </summary>
    [CascadingParameter] private EditContext? EditContext { get; set; }

    // Behavior
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// Combined with Disabled in EffectiveDisabled, so an enclosing locked region disables the
    /// field without each field being set.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")] public bool InheritedLocked { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public string? ValidationMessage { get; set; }
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    /// <summary>
    /// Derived from the per-instance dialog id so it stays unique; only rendered in read-only mode,
    /// where there is no control for a label's for attribute.
    /// </summary>
    private string _labelId => _dialogId + "-label";

    /// <summary>
    /// Falls back to the dialog id plus "-trigger", so the label's for, the validation id and the
    /// aria attributes always have a target.
    /// </summary>
    private string EffectiveId => string.IsNullOrWhiteSpace(Id) ? _dialogId + "-trigger" : Id!;
    private string ValidationId => EffectiveId + "-validation";
    private bool EffectiveDisabled => Disabled || InheritedLocked;
    /// <summary>
    /// True if any of three sources reports a problem: the explicit ValidationMessage parameter,
    /// EditContext messages for this field, or the computed required message.
    /// </summary>
    private bool HasFieldError => !string.IsNullOrWhiteSpace(ValidationMessage) || ValidationMessages.Any() || RequiredMessage is not null;
    /// <summary>
    /// Priority order: a non-blank ValidationMessage wins, then the first EditContext message, then
    /// RequiredMessage; a whitespace-only parameter counts as absent.
    /// </summary>
    private string? EffectiveFieldErrorText => string.IsNullOrWhiteSpace(ValidationMessage) ? ValidationMessages.FirstOrDefault() ?? RequiredMessage : ValidationMessage;
    /// <summary>
    /// Null whenever ValidationMessages already holds an entry, including the one
    /// UpdateRequiredMessage stores, so the same text is not produced twice.
    /// </summary>
    private string? RequiredMessage => _requiredValidationRequested && Required && IsEmpty(Value) && !ValidationMessages.Any()
        ? (Label ?? "Este campo") + " es obligatorio."
        : null;
    /// <summary>
    /// aria-describedby points at the validation element only when it will show an error, helper
    /// text or description.
    /// </summary>
    private string? FieldAriaDescribedBy => HasFieldError || !string.IsNullOrWhiteSpace(Description) || !string.IsNullOrWhiteSpace(HelperText)
        ? ValidationId
        : null;
    /// <summary>
    /// Adds the EditContext's CSS classes for this field to the root element; empty outside a form
    /// or without ValueExpression.
    /// </summary>
    private string ValidationCssClass => _fieldIdentifier is { } identifier && EditContext is not null
        ? EditContext.FieldCssClass(identifier)
        : string.Empty;
    private IEnumerable<string> ValidationMessages => EditContext is not null && _fieldIdentifier.HasValue
        ? EditContext.GetValidationMessages(_fieldIdentifier.Value)
        : Array.Empty<string>();
    /// <summary>
    /// Passes null to the dialog when neither key selector is set; otherwise GetItemKey resolves a
    /// key per item.
    /// </summary>
    private Func<TItem, string?>? ResolvedItemKeySelector => ItemKeySelector is null && IdSelector is null
        ? null
        : GetItemKey;

    // Dialog and search
    [Parameter] public string Placeholder { get; set; } = "Seleccionar…";
    [Parameter] public string DialogTitle { get; set; } = "Seleccionar registro";
    [Parameter] public string? DialogDescription { get; set; }
    [Parameter] public string EmptyTitle { get; set; } = "Sin resultados";
    [Parameter] public string EmptyDescription { get; set; } = "Ajusta la búsqueda para encontrar registros.";

    // Selection, keys and result presentation
    [Parameter] public bool Clearable { get; set; } = true;
    /// <summary>
    /// Written only when an item is selected with IdSelector set, and reset to null whenever the
    /// value is cleared.
    /// </summary>
    [Parameter] public object? ValueId { get; set; }
    [Parameter] public EventCallback<object?> ValueIdChanged { get; set; }
    [Parameter] public Func<TItem, object?>? IdSelector { get; set; }
    [Parameter] public Func<TItem, string>? ItemKeySelector { get; set; }
    [Parameter] public Func<TItem, string>? DisplayText { get; set; }
    [Parameter] public Func<TItem, string>? SecondaryText { get; set; }
    /// <summary>
    /// When set, results come only from this delegate and Items is ignored; it receives the trimmed
    /// query and a token that is cancelled by a newer search or by Dispose.
    /// </summary>
    [Parameter] public Func<string, CancellationToken, Task<IReadOnlyList<TItem>>>? SearchProvider { get; set; }
    /// <summary>
    /// Used only when SearchProvider is null: copied into _results on each parameter update and
    /// filtered locally on every search.
    /// </summary>
    [Parameter] public IEnumerable<TItem>? Items { get; set; }
    [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }
    [Parameter] public int MaxItems { get; set; } = 50;

    /// <summary>
    /// Generated once per instance; the dialog id, label id and default trigger id are all built
    /// from it.
    /// </summary>
    private readonly string _dialogId = $"neo-lookup-dialog-{Guid.NewGuid():N}";

    private bool _isOpen;
    /// <summary>
    /// True while a provider call is in flight; only the most recent search clears it.
    /// </summary>
    private bool _isSearching;
    private string? _searchError;
    private CancellationTokenSource? _searchCancellation;
    /// <summary>
    /// The list handed to the dialog, holding either locally filtered Items or the last accepted
    /// provider results.
    /// </summary>
    private IReadOnlyList<TItem> _results = Array.Empty<TItem>();
    /// <summary>
    /// Remembered so OnParametersSet can detect a different EditContext instance and move handlers,
    /// and so Dispose can detach them.
    /// </summary>
    private EditContext? _subscribedEditContext;
    /// <summary>
    /// A store owned by this component; clearing it removes only messages this component added,
    /// never those of other validators.
    /// </summary>
    private ValidationMessageStore? _requiredMessageStore;
    private FieldIdentifier? _fieldIdentifier;
    /// <summary>
    /// Set by a form validation request and reset when the EditContext instance changes, so the
    /// required message stays hidden until the form is first validated.
    /// </summary>
    private bool _requiredValidationRequested;

    /// <summary>
    /// Emits the root div with label, then either the read-only display or the trigger and clear
    /// button, then the validation element and the dialog; sequence numbers must stay fixed per
    /// position for render diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", GetRootClasses());
        __builder.AddAttribute(2, "style", Style);

        // The editable trigger gets a real label element; read-only mode has no focusable control,
        // so the label becomes a span referenced through aria-labelledby.
        if (!string.IsNullOrWhiteSpace(Label) && !ReadOnly)
        {
            __builder.OpenElement(3, "label");
            __builder.AddAttribute(4, "class", "neo-lookup-field-label");
            __builder.AddAttribute(5, "for", EffectiveId);
            __builder.AddContent(6, Label);
            if (Required)
            {
                __builder.AddMarkupContent(7, "<span class=\"neo-field-required\" aria-label=\"Requerido\">*</span>");
            }
            __builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(Label))
        {
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "id", _labelId);
            __builder.AddAttribute(10, "class", "neo-lookup-field-label");
            __builder.AddContent(11, Label);
            if (Required)
            {
                __builder.AddMarkupContent(12, "<span class=\"neo-field-required\" aria-label=\"Requerido\">*</span>");
            }
            __builder.CloseElement();
        }

        // Read-only shows the value as plain text with no trigger; the dialog is still rendered,
        // but OpenAsync and OnParametersSet keep it closed.
        if (ReadOnly)
        {
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "neo-lookup-field-readonly");
            __builder.AddAttribute(15, "role", "group");
            __builder.AddAttribute(16, "aria-labelledby", !string.IsNullOrWhiteSpace(Label) ? _labelId : null);
            __builder.AddAttribute(17, "aria-label", string.IsNullOrWhiteSpace(Label) ? "Registro seleccionado" : null);
            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "class", "neo-lookup-field-value");
            // An empty value shows a dash here rather than the placeholder used by the editable
            // trigger.
            __builder.AddContent(20, Value is null ? "—" : GetDisplayText(Value));
            __builder.CloseElement();
            // GetSecondaryText returns null for a null Value, so no secondary span appears when
            // nothing is selected.
            if (!string.IsNullOrWhiteSpace(GetSecondaryText(Value)))
            {
                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "neo-lookup-field-secondary");
                __builder.AddContent(23, GetSecondaryText(Value));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "neo-lookup-field-control");

            __builder.OpenElement(26, "button");
            __builder.AddAttribute(27, "id", EffectiveId);
            __builder.AddAttribute(28, "type", "button");
            __builder.AddAttribute(29, "role", "combobox");
            __builder.AddAttribute(30, "class", "neo-lookup-field-trigger");
            // A false boolean attribute is omitted by Blazor, so the button is enabled unless
            // EffectiveDisabled is true.
            __builder.AddAttribute(31, "disabled", EffectiveDisabled);
            // Only when there is no visible label; with Label null and no value the name becomes
            // "Registro: " followed by the placeholder.
            __builder.AddAttribute(32, "aria-label", string.IsNullOrWhiteSpace(Label) ? GetAccessibleName() : null);
            __builder.AddAttribute(33, "aria-haspopup", "dialog");
            // bool.ToString yields "True"/"False", which are lowercased to the ARIA token form.
            __builder.AddAttribute(34, "aria-expanded", _isOpen.ToString().ToLowerInvariant());
            __builder.AddAttribute(35, "aria-invalid", HasFieldError.ToString().ToLowerInvariant());
            __builder.AddAttribute(36, "aria-required", Required.ToString().ToLowerInvariant());
            __builder.AddAttribute(37, "aria-describedby", FieldAriaDescribedBy);
            // References the dialog only while it is open.
            __builder.AddAttribute(38, "aria-controls", _isOpen ? _dialogId : null);
            __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            // Arrow keys open the dialog like a select control; Enter and Space already raise
            // click on a button.
            __builder.AddAttribute(40, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnTriggerKeyDown));

            __builder.OpenElement(41, "span");
            __builder.AddAttribute(42, "class", "neo-lookup-field-copy");
            __builder.OpenElement(43, "span");
            __builder.AddAttribute(44, "class", "neo-lookup-field-value");
            __builder.AddContent(45, Value is null ? Placeholder : GetDisplayText(Value));
            __builder.CloseElement();
            if (Value is not null && !string.IsNullOrWhiteSpace(GetSecondaryText(Value)))
            {
                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "neo-lookup-field-secondary");
                __builder.AddContent(48, GetSecondaryText(Value));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(49, "\n                ");
            __builder.OpenComponent<NeoIcon>(50);
            __builder.AddComponentParameter(51, "Name", "search");
            __builder.CloseComponent();
            __builder.CloseElement();

            // Shown only when there is a value to clear and the field is editable.
            if (Clearable && Value is not null && !EffectiveDisabled)
            {
                __builder.OpenElement(52, "button");
                __builder.AddAttribute(53, "type", "button");
                __builder.AddAttribute(54, "class", "neo-lookup-field-clear");
                __builder.AddAttribute(55, "aria-label", "Limpiar " + (Label ?? "selección"));
                __builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                __builder.OpenComponent<NeoIcon>(57);
                __builder.AddComponentParameter(58, "Name", "dismiss");
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        // Always rendered because its id is the target of the trigger's aria-describedby.
        __builder.OpenComponent<NeoInputValidation>(59);
        __builder.AddComponentParameter(60, "Id", ValidationId);
        __builder.AddComponentParameter(61, "HasError", HasFieldError);
        __builder.AddComponentParameter(62, "ErrorText", EffectiveFieldErrorText);
        __builder.AddComponentParameter(63, "HelperText", HelperText);
        __builder.AddComponentParameter(64, "Description", Description);
        __builder.CloseComponent();
        __builder.AddMarkupContent(65, "\n    ");

        // Always in the render tree; visibility follows IsOpen, and the dialog reports closing,
        // selection and new queries back through the callbacks below.
        __builder.OpenComponent<NeoLookupDialog<TItem>>(66);
        __builder.AddComponentParameter(67, "Id", _dialogId);
        __builder.AddComponentParameter(68, "IsOpen", _isOpen);
        __builder.AddComponentParameter(69, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, OnDialogOpenChanged));
        __builder.AddComponentParameter(70, "Title", DialogTitle);
        __builder.AddComponentParameter(71, "Description", DialogDescription);
        __builder.AddComponentParameter(72, "Items", _results);
        __builder.AddComponentParameter(73, "SelectedItem", Value);
        __builder.AddComponentParameter(74, "ItemSelected", EventCallback.Factory.Create<TItem>(this, SelectAsync));
        __builder.AddComponentParameter(75, "ItemTextSelector", new Func<TItem, string>(GetDisplayText));
        __builder.AddComponentParameter(76, "ItemDescriptionSelector", new Func<TItem, string?>(GetSecondaryText));
        __builder.AddComponentParameter(77, "ItemKeySelector", ResolvedItemKeySelector);
        __builder.AddComponentParameter(78, "ItemTemplate", ItemTemplate);
        __builder.AddComponentParameter(79, "Columns", Columns);
        __builder.AddComponentParameter(80, "MaxItems", MaxItems);
        __builder.AddComponentParameter(81, "SearchRequested", EventCallback.Factory.Create<string>(this, SearchAsync));
        __builder.AddComponentParameter(82, "IsSearching", _isSearching);
        __builder.AddComponentParameter(83, "ErrorMessage", _searchError);
        __builder.AddComponentParameter(84, "EmptyTitle", EmptyTitle);
        __builder.AddComponentParameter(85, "EmptyDescription", EmptyDescription);
        __builder.AddComponentParameter(86, "CloseOnEscape", true);
        __builder.CloseComponent();

        __builder.CloseElement();
    }

    /// <summary>
    /// Joins non-blank class names; outside a form, a disabled field with an error and Class "wide"
    /// yields "neo-lookup-field is-disabled has-error wide".
    /// </summary>
    private string GetRootClasses() =>
        string.Join(" ", new[]
        {
            "neo-lookup-field",
            EffectiveDisabled ? "is-disabled" : null,
            HasFieldError ? "has-error" : null,
            ValidationCssClass,
            Class
        }.Where(value => !string.IsNullOrWhiteSpace(value)));

    /// <summary>
    /// Runs on every parameter update, so identifier, subscriptions, static results and the
    /// required message are recomputed each time.
    /// </summary>
    protected override void OnParametersSet()
    {
        // A FieldIdentifier is built only when both an EditContext and a ValueExpression are
        // present.
        _fieldIdentifier = EditContext is not null && ValueExpression is not null
            ? FieldIdentifier.Create(ValueExpression)
            : null;

        // Reference comparison moves handlers only when a different context instance arrives; the
        // first non-null context subscribes because _subscribedEditContext starts null.
        if (!ReferenceEquals(EditContext, _subscribedEditContext))
        {
            if (_subscribedEditContext is not null)
            {
                _subscribedEditContext.OnValidationRequested -= OnValidationRequested;
                _subscribedEditContext.OnFieldChanged -= OnFieldChanged;
                _subscribedEditContext.OnValidationStateChanged -= OnValidationStateChanged;
            }

            _subscribedEditContext = EditContext;
            // A message store belongs to one EditContext, so a new store is created for each new
            // context.
            _requiredMessageStore = EditContext is null ? null : new ValidationMessageStore(EditContext);
            _requiredValidationRequested = false;

            if (_subscribedEditContext is not null)
            {
                _subscribedEditContext.OnValidationRequested += OnValidationRequested;
                _subscribedEditContext.OnFieldChanged += OnFieldChanged;
                _subscribedEditContext.OnValidationStateChanged += OnValidationStateChanged;
            }
        }

        // With no provider, results are reset from Items on every parameter update, which also
        // replaces any filter applied by an earlier local search.
        if (SearchProvider is null)
        {
            _results = Items?.ToArray() ?? Array.Empty<TItem>();
        }

        // Closes an open dialog if the field becomes disabled or read-only while it is showing.
        if (EffectiveDisabled || ReadOnly)
        {
            _isOpen = false;
        }

        // Passing false refreshes the store without raising NotifyValidationStateChanged during a
        // parameter update.
        UpdateRequiredMessage(false);
    }

    /// <summary>
    /// Form validation turns on required checking and notifies the form so the message appears at
    /// once.
    /// </summary>
    private void OnValidationRequested(object? sender, ValidationRequestedEventArgs args)
    {
        _requiredValidationRequested = true;
        UpdateRequiredMessage(true);
    }

    /// <summary>
    /// After the first validation, a change to this field re-evaluates the required message, so
    /// selecting an item removes it; changes to other fields are ignored.
    /// </summary>
    private void OnFieldChanged(object? sender, FieldChangedEventArgs args)
    {
        if (_fieldIdentifier.HasValue && args.FieldIdentifier.Equals(_fieldIdentifier.Value) && _requiredValidationRequested)
        {
            UpdateRequiredMessage(true);
        }
    }

    private void OnValidationStateChanged(object? sender, ValidationStateChangedEventArgs args)
    {
        // InvokeAsync schedules the re-render on the renderer's context, since validation state
        // can change outside a render cycle.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Does nothing without a store, context and identifier; clearing first keeps at most one
    /// required message from this store.
    /// </summary>
    private void UpdateRequiredMessage(bool notify)
    {
        if (_requiredMessageStore is null || EditContext is null || !_fieldIdentifier.HasValue)
        {
            return;
        }

        _requiredMessageStore.Clear(_fieldIdentifier.Value);

        // The check runs after clearing the own store, so only other validators' messages suppress
        // it; with Label "Cliente", Required true and Value null the stored text is "Cliente es
        // obligatorio.".
        if (_requiredValidationRequested && Required && IsEmpty(Value) && !EditContext.GetValidationMessages(_fieldIdentifier.Value).Any())
        {
            _requiredMessageStore.Add(_fieldIdentifier.Value, (Label ?? "Este campo") + " es obligatorio.");
        }

        if (notify)
        {
            EditContext.NotifyValidationStateChanged();
        }
    }

    /// <summary>
    /// Null, or a whitespace-only string when TItem is string; a default value type such as 0 does
    /// not count as empty.
    /// </summary>
    private static bool IsEmpty(TItem? value) =>
        value is null || (value is string text && string.IsNullOrWhiteSpace(text));

    /// <summary>
    /// Uses the invariant culture, so a decimal 1.5 becomes "1.5" whatever the UI culture; null
    /// becomes an empty string.
    /// </summary>
    private static string ToKey(object? value) =>
        Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Falls back from DisplayText to ToString and finally to an empty string.
    /// </summary>
    private string GetDisplayText(TItem? item) =>
        item is null ? string.Empty : DisplayText?.Invoke(item) ?? item.ToString() ?? string.Empty;

    private string? GetSecondaryText(TItem? item) =>
        item is null ? null : SecondaryText?.Invoke(item);

    private string GetAccessibleName() =>
        (Label ?? "Registro") + ": " + (Value is null ? Placeholder : GetDisplayText(Value));

    /// <summary>
    /// ItemKeySelector wins; IdSelector formatted by ToKey is used only when the first is unset or
    /// returns null, and null results when neither is set.
    /// </summary>
    private string? GetItemKey(TItem item) =>
        ItemKeySelector?.Invoke(item) ?? (IdSelector is not null ? ToKey(IdSelector(item)) : null);

    /// <summary>
    /// With a provider, opening runs an empty-query search so the list is filled; static Items were
    /// already loaded by OnParametersSet.
    /// </summary>
    private async Task OpenAsync()
    {
        if (EffectiveDisabled || ReadOnly)
        {
            return;
        }

        _isOpen = true;
        _searchError = null;

        if (SearchProvider is not null)
        {
            await SearchAsync(string.Empty);
        }
    }

    private async Task OnTriggerKeyDown(KeyboardEventArgs args)
    {
        if (args.Key is "ArrowDown" or "ArrowUp")
        {
            await OpenAsync();
        }
    }

    /// <summary>
    /// Two paths: synchronous local filtering of Items, or an awaited provider call with
    /// cancellation of any earlier call.
    /// </summary>
    private async Task SearchAsync(string query)
    {
        if (SearchProvider is null)
        {
            // Trimmed, culture-aware, case-insensitive substring match on display or secondary
            // text; a blank query keeps all items, and " an " matches both "Ana" and "Juan".
            var normalized = query?.Trim();
            _results = (Items ?? Array.Empty<TItem>())
                .Where(item => string.IsNullOrEmpty(normalized)
                    || GetDisplayText(item).Contains(normalized, StringComparison.CurrentCultureIgnoreCase)
                    || (GetSecondaryText(item)?.Contains(normalized, StringComparison.CurrentCultureIgnoreCase) ?? false))
                .ToArray();
            _searchError = null;
            return;
        }

        // Cancelling the previous call marks its token, so its late results, errors and completion
        // are all ignored below.
        _searchCancellation?.Cancel();
        _searchCancellation?.Dispose();
        _searchCancellation = new CancellationTokenSource();
        var token = _searchCancellation.Token;

        _isSearching = true;
        _searchError = null;

        try
        {
            var results = await SearchProvider(query?.Trim() ?? string.Empty, token);
            // Results are applied only if this search was not superseded by a newer one.
            if (!token.IsCancellationRequested)
            {
                _results = results;
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch
        {
            // A failure of the current search empties the list and sets an error message for the
            // dialog; failures of superseded searches are ignored.
            if (!token.IsCancellationRequested)
            {
                _results = Array.Empty<TItem>();
                _searchError = "No se pudieron cargar los resultados. Intenta nuevamente.";
            }
        }
        finally
        {
            // Only the latest search clears the flag, so an earlier cancelled call finishing late
            // does not hide the busy state of the one in flight.
            if (!token.IsCancellationRequested)
            {
                _isSearching = false;
            }
        }
    }

    /// <summary>
    /// Sets Value locally before raising ValueChanged so the trigger shows the item at once;
    /// NotifyFieldChanged then lets OnFieldChanged re-check the required rule.
    /// </summary>
    private async Task SelectAsync(TItem item)
    {
        if (EffectiveDisabled || ReadOnly)
        {
            return;
        }

        Value = item;
        await ValueChanged.InvokeAsync(item);
        NotifyFieldChanged();

        // Without IdSelector, ValueId keeps its previous value and ValueIdChanged is not raised.
        if (IdSelector is not null)
        {
            ValueId = IdSelector(item);
            await ValueIdChanged.InvokeAsync(ValueId);
        }

        // The dialog closes only after all callbacks have completed.
        _isOpen = false;
    }

    /// <summary>
    /// Resets both Value and ValueId and raises both callbacks, even when no IdSelector is set; the
    /// dialog's open state is untouched.
    /// </summary>
    private async Task ClearAsync()
    {
        if (EffectiveDisabled || ReadOnly)
        {
            return;
        }

        Value = default;
        await ValueChanged.InvokeAsync(default);
        NotifyFieldChanged();
        ValueId = null;
        await ValueIdChanged.InvokeAsync(null);
    }

    private void NotifyFieldChanged()
    {
        if (EditContext is not null && _fieldIdentifier.HasValue)
        {
            EditContext.NotifyFieldChanged(_fieldIdentifier.Value);
        }
    }

    /// <summary>
    /// Lets the dialog close itself, for example on Escape since CloseOnEscape is passed as true.
    /// </summary>
    private Task OnDialogOpenChanged(bool open)
    {
        _isOpen = open;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Cancels any pending search, detaches the handlers, removes this component's messages and
    /// notifies the form so they stop showing.
    /// </summary>
    public void Dispose()
    {
        _searchCancellation?.Cancel();
        _searchCancellation?.Dispose();

        if (_subscribedEditContext is null)
        {
            return;
        }

        _subscribedEditContext.OnValidationRequested -= OnValidationRequested;
        _subscribedEditContext.OnFieldChanged -= OnFieldChanged;
        _subscribedEditContext.OnValidationStateChanged -= OnValidationStateChanged;

        _requiredMessageStore?.Clear();
        _subscribedEditContext.NotifyValidationStateChanged();
    }
}
