/*
 * Renders a Blazor multi-select combobox: the chosen values appear as tags with remove buttons,
 * and a text input filters the options into a dropdown listbox. The component keeps three pieces
 * of private state: whether the list is open, which filtered option is highlighted, and the search
 * text. SelectedValues is replaced locally on every change and reported through
 * SelectedValuesChanged. Every open and close goes through SetOpenAsync, so OnOpen and OnClose
 * fire only when the state actually changes. FilteredOptions and SelectedOptions are computed
 * again on each access, so they always reflect the current parameters and search text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Inputs;

/// <summary>
/// Multi-select picker with searchable options and inline tags.
/// </summary>
public class NeoTagPicker : ComponentBase
{
    /// <summary>
    /// Controls whether the dropdown is rendered and the value of aria-expanded. Only SetOpenAsync
    /// changes it.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// Indexes FilteredOptions, not Options. Because that list shrinks as the user types or
    /// selects, the index can go out of range, so the code that reads it clamps it first.
    /// </summary>
    private int _activeIndex;
    private string _searchText = string.Empty;
    /// <summary>
    /// Uses the Guid "N" format (32 hex digits, no hyphens) so that several pickers on one page get
    /// distinct listbox and option ids.
    /// </summary>
    private readonly string _listboxId = $"neo-tagpicker-listbox-{Guid.NewGuid():N}";

    /// <summary>
    /// Gets or sets the callback raised when the selected values change.
    /// </summary>
    [Parameter] public EventCallback<List<string>> SelectedValuesChanged { get; set; }

    /// <summary>
    /// Gets or sets the options.
    /// </summary>
    [Parameter] public List<NeoAutocompleteOption> Options { get; set; } = [];

    /// <summary>
    /// Gets or sets the selected values.
    /// </summary>
    [Parameter] public List<string> SelectedValues { get; set; } = [];

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Gets or sets the placeholder.
    /// </summary>
    [Parameter] public string? Placeholder { get; set; } = "Seleccionar...";

    /// <summary>
    /// Gets or sets the helper text.
    /// </summary>
    [Parameter] public string? HelperText { get; set; }

    /// <summary>
    /// Gets or sets the error text.
    /// </summary>
    [Parameter] public string? ErrorText { get; set; }

    /// <summary>
    /// Gets or sets the aria label.
    /// </summary>
    [Parameter] public string? AriaLabel { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether disabled.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether inherited locked.
    /// </summary>
    [CascadingParameter(Name = "NeoLocked")] public bool InheritedLocked { get; set; }
    /// <summary>
    /// A cascading lock from an ancestor disables the picker even when Disabled is false.
    /// </summary>
    private bool IsEffectivelyDisabled => Disabled || InheritedLocked;

    /// <summary>
    /// Gets or sets a value indicating whether read only.
    /// </summary>
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether has error.
    /// </summary>
    [Parameter] public bool HasError { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether allow custom value.
    /// </summary>
    [Parameter] public bool AllowCustomValue { get; set; }

    /// <summary>
    /// Gets or sets the options header.
    /// </summary>
    [Parameter] public string? OptionsHeader { get; set; }

    /// <summary>
    /// Gets or sets the max tag width.
    /// </summary>
    [Parameter] public string? MaxTagWidth { get; set; }

    /// <summary>
    /// Gets or sets the secondary action content.
    /// </summary>
    [Parameter] public RenderFragment? SecondaryAction { get; set; }

    /// <summary>
    /// Gets or sets the on open.
    /// </summary>
    [Parameter] public EventCallback OnOpen { get; set; }

    /// <summary>
    /// Gets or sets the on close.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether show border line.
    /// </summary>
    [Parameter] public bool ShowBorderLine { get; set; } = true;

    /// <summary>
    /// Gets or sets the class.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Gets or sets the style.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Gets or sets the additional attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Maps each selected value, in selection order, to the first option with the same Value. A
    /// value with no match, such as a custom value typed by the user, gets a made-up option whose
    /// label is the value itself, so it still renders as a tag.
    /// </summary>
    private List<NeoAutocompleteOption> SelectedOptions =>
        SelectedValues
            .Select(value => Options.FirstOrDefault(option => option.Value == value) ?? new NeoAutocompleteOption { Value = value, Label = value })
            .ToList();

    /// <summary>
    /// Hides options that are disabled, already selected, or that fail the search, then keeps at
    /// most 12. For example, with 20 options, 3 selected and an empty search, the first 12 of the
    /// remaining 17 are shown.
    /// </summary>
    private List<NeoAutocompleteOption> FilteredOptions =>
        Options
            .Where(option => !option.Disabled)
            .Where(option => !SelectedValues.Contains(option.Value))
            .Where(MatchesSearch)
            .Take(12)
            .ToList();

    /// <summary>
    /// Clamps the stale index so the attribute always points at an option that is rendered. It is
    /// null while closed or while nothing matches, and Blazor then omits the attribute.
    /// </summary>
    private string? ActiveDescendantId =>
        _isOpen && FilteredOptions.Count > 0
            ? GetOptionId(Math.Clamp(_activeIndex, 0, FilteredOptions.Count - 1))
            : null;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Disabled, locked and read-only states all count as inactive. Inactive hides the tag
        // remove buttons and disables the input and the toggle.
        var isInactive = IsEffectivelyDisabled || ReadOnly;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", GetStyle());
        // Attributes the parent passes that match no parameter are placed on the root div.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "neo-tagpicker-label");
            builder.AddContent(6, Label);
            builder.CloseElement();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "neo-tagpicker-control");
        builder.AddAttribute(9, "role", "combobox");
        builder.AddAttribute(10, "aria-haspopup", "listbox");
        builder.AddAttribute(11, "aria-expanded", _isOpen);
        builder.AddAttribute(12, "aria-disabled", isInactive);
        builder.AddAttribute(13, "aria-controls", _listboxId);
        builder.AddAttribute(14, "aria-activedescendant", ActiveDescendantId);
        // A click anywhere in the control opens the list. OpenAsync does nothing while the picker
        // is inactive.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "neo-tagpicker-tags");

        foreach (var option in SelectedOptions)
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "neo-tagpicker-tag");
            builder.AddAttribute(20, "title", option.Label);

            if (!string.IsNullOrWhiteSpace(option.IconKey))
            {
                builder.OpenComponent<NeoIcon>(21);
                builder.AddComponentParameter(22, "Name", option.IconKey);
                builder.AddComponentParameter(23, "Class", "neo-tagpicker-tag-icon");
                builder.CloseComponent();
            }

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "neo-tagpicker-tag-text");
            builder.AddContent(26, option.Label);
            builder.CloseElement();

            if (!isInactive)
            {
                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "class", "neo-tagpicker-tag-dismiss");
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "aria-label", "Quitar " + option.Label);
                // The lambda captures this iteration's option, so each button removes its own
                // tag's value.
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveValueAsync(option.Value)));
                // Stops the click from bubbling to the control's onclick, which would otherwise
                // open the dropdown after a tag is removed.
                builder.AddEventStopPropagationAttribute(32, "onclick", true);
                builder.OpenComponent<NeoIcon>(33);
                builder.AddComponentParameter(34, "Name", "dismiss");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(35, "input");
        builder.AddAttribute(36, "class", "neo-tagpicker-input");
        builder.AddAttribute(37, "value", _searchText);
        // The placeholder shows only while no tags exist. A null value drops the attribute.
        builder.AddAttribute(38, "placeholder", SelectedValues.Count == 0 ? Placeholder : null);
        builder.AddAttribute(39, "disabled", isInactive);
        // Falls back from AriaLabel to Label, then to Placeholder, then to a fixed text, so the
        // input always has an accessible name.
        builder.AddAttribute(40, "aria-label", AriaLabel ?? Label ?? Placeholder ?? "Seleccionar etiquetas");
        builder.AddAttribute(41, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        builder.AddAttribute(42, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusAsync));
        builder.AddAttribute(43, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlurAsync));
        builder.AddAttribute(44, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDownAsync));
        builder.CloseElement();

        builder.CloseElement();

        if (SecondaryAction != null)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "neo-tagpicker-secondary");
            // Preventing the default mousedown keeps focus in the input, so clicking the secondary
            // content does not trigger the blur that closes the list.
            builder.AddEventPreventDefaultAttribute(47, "onmousedown", true);
            builder.AddContent(48, SecondaryAction);
            builder.CloseElement();
        }

        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "class", "neo-tagpicker-toggle");
        builder.AddAttribute(51, "type", "button");
        // Keeps the toggle out of the tab order; keyboard users work through the input instead.
        builder.AddAttribute(52, "tabindex", "-1");
        builder.AddAttribute(53, "disabled", isInactive);
        builder.AddAttribute(54, "aria-label", _isOpen ? "Cerrar opciones" : "Abrir opciones");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
        // Without stopping propagation, the control's onclick would also run OpenAsync and reopen
        // a list that the toggle had just closed.
        builder.AddEventStopPropagationAttribute(56, "onclick", true);
        // Keeps focus on the input, so pressing the toggle does not fire the input's blur.
        builder.AddEventPreventDefaultAttribute(57, "onmousedown", true);
        builder.OpenComponent<NeoIcon>(58);
        builder.AddComponentParameter(59, "Name", "chevron-down");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // No listbox renders when nothing matches, even while open. With AllowCustomValue, Enter
        // then adds the typed text instead.
        if (_isOpen && FilteredOptions.Count > 0)
        {
            builder.OpenElement(60, "ul");
            builder.AddAttribute(61, "id", _listboxId);
            builder.AddAttribute(62, "class", "neo-tagpicker-dropdown");
            builder.AddAttribute(63, "role", "listbox");

            if (!string.IsNullOrWhiteSpace(OptionsHeader))
            {
                builder.OpenElement(64, "li");
                builder.AddAttribute(65, "class", "neo-tagpicker-options-header");
                builder.AddAttribute(66, "role", "presentation");
                builder.AddContent(67, OptionsHeader);
                builder.CloseElement();
            }

            for (var index = 0; index < FilteredOptions.Count; index++)
            {
                var option = FilteredOptions[index];

                builder.OpenElement(68, "li");
                builder.AddAttribute(69, "class", GetOptionClass(option, index));
                builder.AddAttribute(70, "id", GetOptionId(index));
                builder.AddAttribute(71, "role", "option");
                // Marks the highlighted option, the one Enter would commit, not a value that is
                // already chosen.
                builder.AddAttribute(72, "aria-selected", index == _activeIndex);
                // Uses mousedown so the selection runs before the input's blur can close and
                // remove the list.
                builder.AddAttribute(73, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectOptionAsync(option)));

                if (!string.IsNullOrWhiteSpace(option.IconKey))
                {
                    builder.OpenComponent<NeoIcon>(74);
                    builder.AddComponentParameter(75, "Name", option.IconKey);
                    builder.AddComponentParameter(76, "Class", "neo-tagpicker-option-icon");
                    builder.CloseComponent();
                }

                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "neo-tagpicker-option-copy");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "neo-tagpicker-option-label");
                builder.AddContent(81, option.Label);
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(option.Description))
                {
                    builder.OpenElement(82, "span");
                    builder.AddAttribute(83, "class", "neo-tagpicker-option-desc");
                    builder.AddContent(84, option.Description);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Error text replaces the helper text only when HasError is set and ErrorText is not
        // blank. Otherwise the helper text shows, if there is any.
        if (HasError && !string.IsNullOrWhiteSpace(ErrorText))
        {
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "neo-tagpicker-error");
            builder.AddContent(87, ErrorText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(HelperText))
        {
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "neo-tagpicker-helper");
            builder.AddContent(90, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override void OnParametersSet() => ClampActiveIndex();

    /// <summary>
    /// A blank search matches every option. Otherwise an option matches if its Label, Value or
    /// Description contains the text, ignoring case; for example, "ro" matches the label "Rojo".
    /// </summary>
    private bool MatchesSearch(NeoAutocompleteOption option)
    {
        if (string.IsNullOrWhiteSpace(_searchText))
            return true;

        return option.Label.Contains(_searchText, StringComparison.OrdinalIgnoreCase)
            || option.Value.Contains(_searchText, StringComparison.OrdinalIgnoreCase)
            || (option.Description?.Contains(_searchText, StringComparison.OrdinalIgnoreCase) ?? false);
    }

    /// <summary>
    /// Each keystroke stores the text, moves the highlight back to the first match, and opens the
    /// list.
    /// </summary>
    private async Task OnInputAsync(ChangeEventArgs args)
    {
        _searchText = args.Value?.ToString() ?? string.Empty;
        _activeIndex = 0;
        await SetOpenAsync(isOpen: true);
    }

    private Task OnFocusAsync(FocusEventArgs args) => OpenAsync();

    /// <summary>
    /// Waits 150 ms before closing, so clicks that are already in progress can still reach the
    /// dropdown and toggle before the list is removed.
    /// </summary>
    private async Task OnBlurAsync(FocusEventArgs args)
    {
        await Task.Delay(150);
        await SetOpenAsync(isOpen: false);
    }

    private async Task OnKeyDownAsync(KeyboardEventArgs args)
    {
        // Keyboard handling is ignored while inactive. Keys not listed below fall through and are
        // left to their default behaviour.
        if (IsEffectivelyDisabled || ReadOnly)
            return;

        switch (args.Key)
        {
            case "Escape":
                // Escape clears the search text and closes the list without changing the
                // selection.
                _searchText = string.Empty;
                await SetOpenAsync(isOpen: false);
                break;
            case "Enter":
                await CommitActiveOptionAsync();
                break;
            case "ArrowDown":
                // Moves the highlight first and then opens. If the list was closed, SetOpenAsync
                // resets the index to 0, so the first arrow press on a closed list always lands on
                // the first option.
                MoveActiveOption(1);
                await SetOpenAsync(isOpen: true);
                break;
            case "ArrowUp":
                MoveActiveOption(-1);
                await SetOpenAsync(isOpen: true);
                break;
            // Backspace removes the last tag only when the search text is empty, so normal
            // deletion of typed characters is not affected.
            case "Backspace" when string.IsNullOrEmpty(_searchText) && SelectedValues.Count > 0:
                await RemoveValueAsync(SelectedValues[^1]);
                break;
        }
    }

    private Task OpenAsync() => IsEffectivelyDisabled || ReadOnly ? Task.CompletedTask : SetOpenAsync(isOpen: true);

    private Task ToggleAsync() => IsEffectivelyDisabled || ReadOnly ? Task.CompletedTask : SetOpenAsync(!_isOpen);

    /// <summary>
    /// Returns early when the state is unchanged, so repeated open or close requests do not raise
    /// OnOpen or OnClose again. Opening also moves the highlight back to the top.
    /// </summary>
    private async Task SetOpenAsync(bool isOpen)
    {
        if (_isOpen == isOpen)
            return;

        _isOpen = isOpen;

        if (_isOpen)
        {
            _activeIndex = 0;
            await OnOpen.InvokeAsync();
        }
        else
        {
            await OnClose.InvokeAsync();
        }
    }

    /// <summary>
    /// Commits the highlighted option, with its index clamped. When nothing matches and custom
    /// values are allowed, adds the trimmed text instead; for example, typing " azul " with no
    /// match adds "azul".
    /// </summary>
    private async Task CommitActiveOptionAsync()
    {
        if (FilteredOptions.Count > 0)
        {
            var activeIndex = Math.Clamp(_activeIndex, 0, FilteredOptions.Count - 1);
            await SelectOptionAsync(FilteredOptions[activeIndex]);
            return;
        }

        if (AllowCustomValue && !string.IsNullOrWhiteSpace(_searchText))
            await AddValueAsync(_searchText.Trim());
    }

    private void MoveActiveOption(int delta)
    {
        if (FilteredOptions.Count == 0)
            return;

        // Wraps around in both directions. With 5 options, index 0 and a delta of -1, (0 - 1 + 5)
        // % 5 = 4; index 4 and a delta of +1 gives (4 + 1 + 5) % 5 = 0. Adding Count keeps the
        // left side non-negative, because C# % takes the sign of the dividend.
        _activeIndex = (_activeIndex + delta + FilteredOptions.Count) % FilteredOptions.Count;
    }

    /// <summary>
    /// Blocks disabled options even if one reaches this method.
    /// </summary>
    private async Task SelectOptionAsync(NeoAutocompleteOption option)
    {
        if (option.Disabled)
            return;

        await AddValueAsync(option.Value);
    }

    /// <summary>
    /// Ignores a value that is already selected, using exact string equality. Otherwise it builds a
    /// new list, clears the search, closes the list, and only then notifies the parent.
    /// </summary>
    private async Task AddValueAsync(string value)
    {
        if (SelectedValues.Contains(value))
            return;

        SelectedValues = [.. SelectedValues, value];
        _searchText = string.Empty;
        await SetOpenAsync(isOpen: false);
        await SelectedValuesChanged.InvokeAsync(SelectedValues);
    }

    /// <summary>
    /// Removes every copy of the value, keeps the highlight in range, and notifies the parent. The
    /// open state is left unchanged.
    /// </summary>
    private async Task RemoveValueAsync(string value)
    {
        SelectedValues = SelectedValues.Where(current => current != value).ToList();
        ClampActiveIndex();
        await SelectedValuesChanged.InvokeAsync(SelectedValues);
    }

    /// <summary>
    /// When nothing matches, the index resets to 0, so it is valid again as soon as options
    /// reappear.
    /// </summary>
    private void ClampActiveIndex()
    {
        if (FilteredOptions.Count == 0)
        {
            _activeIndex = 0;
            return;
        }

        _activeIndex = Math.Clamp(_activeIndex, 0, FilteredOptions.Count - 1);
    }

    /// <summary>
    /// Ids are built from the position in the filtered list, so an option's id can change whenever
    /// the filter changes.
    /// </summary>
    private string GetOptionId(int index) => $"{_listboxId}-option-{index}";

    /// <summary>
    /// Combines the base class with state classes for highlight, selection and disabled.
    /// </summary>
    private string GetOptionClass(NeoAutocompleteOption option, int index)
    {
        var classes = new List<string> { "neo-tagpicker-option" };
        if (index == _activeIndex) classes.Add("is-active");
        if (SelectedValues.Contains(option.Value)) classes.Add("is-selected");
        if (option.Disabled) classes.Add("is-disabled");
        return string.Join(" ", classes);
    }

    /// <summary>
    /// State classes come first and the caller's Class is appended last, so caller styles can build
    /// on them.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-tagpicker" };
        if (_isOpen) classes.Add("is-open");
        if (IsEffectivelyDisabled) classes.Add("is-disabled");
        if (ReadOnly) classes.Add("is-readonly");
        if (HasError) classes.Add("has-error");
        if (!ShowBorderLine) classes.Add("no-border");
        if (SelectedValues.Count > 0) classes.Add("has-tags");
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class!);
        return string.Join(" ", classes);
    }

    /// <summary>
    /// Puts MaxTagWidth into a CSS custom property placed before the caller's Style. For example,
    /// "120px" with "margin:0" gives "--neo-tagpicker-tag-max-width: 120px;margin:0". When neither
    /// is set, the result is an empty string.
    /// </summary>
    private string? GetStyle()
    {
        var styles = new List<string>();
        if (!string.IsNullOrWhiteSpace(MaxTagWidth))
            styles.Add($"--neo-tagpicker-tag-max-width: {MaxTagWidth}");
        if (!string.IsNullOrWhiteSpace(Style))
            styles.Add(Style!);
        return string.Join(";", styles);
    }
}
