using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Layout;

/// <summary>
/// A search field component with icon, optional search/filter buttons, and clear action.
/// </summary>
public class NeoSearchBox : ComponentBase
{
    /// <summary>
    /// Gets or sets the search text (two-way bindable).
    /// </summary>
    [Parameter] public string? Text { get; set; }

    /// <summary>Notifies of text changes.</summary>
    [Parameter] public EventCallback<string?> TextChanged { get; set; }

    /// <summary>Alias for <see cref="Text"/> kept for backwards compatibility.</summary>
    [Parameter] public string? SearchText { get; set; }

    /// <summary>Alias for <see cref="TextChanged"/> kept for backwards compatibility.</summary>
    [Parameter] public EventCallback<string?> SearchTextChanged { get; set; }

    /// <summary>Invoked when a search action is triggered (enter key or search button).</summary>
    [Parameter] public EventCallback<string?> OnSearch { get; set; }

    /// <summary>Whether a search button is rendered instead of the leading search icon.</summary>
    [Parameter] public bool ShowSearchButton { get; set; }

    /// <summary>Whether the component is currently loading search results.</summary>
    [Parameter] public bool IsSearching { get; set; }

    /// <summary>Whether the filter button should be rendered.</summary>
    [Parameter] public bool ShowFilterButton { get; set; }

    /// <summary>
    /// Density mode affecting padding and height.
    /// Used when <see cref="DensityMode"/> is not set.
    /// </summary>
    [Parameter] public string Density { get; set; } = "Medium";

    /// <summary>
    /// Density mode affecting height and paddings.
    /// Takes precedence over <see cref="Density"/> when set.
    /// </summary>
    [Parameter] public NeoSearchBoxDensity? DensityMode { get; set; }

    /// <summary>The label rendered above the input.</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>Helper text shown below the input.</summary>
    [Parameter] public string? HelperText { get; set; }

    /// <summary>Validation text rendered below the input when present.</summary>
    [Parameter] public string? ValidationMessage { get; set; }

    /// <summary>Whether to show the border line. When false, the no-border class is applied.</summary>
    [Parameter] public bool ShowBorderLine { get; set; } = true;

    /// <summary>Fired when the search button is pressed. Alias of <see cref="OnSearch"/>.</summary>
    [Parameter] public EventCallback SearchClicked { get; set; }

    /// <summary>Fired when the clear button is pressed.</summary>
    [Parameter] public EventCallback ClearClicked { get; set; }

    /// <summary>Fired when the filter button is pressed.</summary>
    [Parameter] public EventCallback FilterClicked { get; set; }

    /// <summary>Placeholder text displayed when empty.</summary>
    [Parameter] public string PlaceholderText { get; set; } = "Buscar…";

    /// <summary>Keyboard callback. Fires on every key down. Triggers search on Enter.</summary>
    [Parameter] public EventCallback<KeyboardEventArgs> KeyDown { get; set; }

    /// <summary>Additional child content below the input.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional inline CSS appended to the root element.</summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>Optional CSS class appended to the root element.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Additional unmatched HTML attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>Description text displayed above the input.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>Optional explicit input id. Auto-generated when not provided.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>Optional aria-invalid override. Auto-set when <see cref="ValidationMessage"/> is present.</summary>
    [Parameter] public string? AriaInvalid { get; set; }

    /// <summary>Optional aria-describedby override. Auto-set for <see cref="Description"/>, <see cref="HelperText"/>, and <see cref="ValidationMessage"/>.</summary>
    [Parameter] public string? AriaDescribedBy { get; set; }

    /// <summary>
    /// Each instance draws its own GUIDs, so two search boxes on one page never share an input id
    /// or a help, description or validation id.
    /// </summary>
    private readonly string _generatedId = $"neo-searchbox-{Guid.NewGuid():N}";
    private readonly string _descriptionId = $"neo-searchbox-description-{Guid.NewGuid():N}";
    private readonly string _helperId = $"neo-searchbox-helper-{Guid.NewGuid():N}";
    private readonly string _validationId = $"neo-searchbox-validation-{Guid.NewGuid():N}";

    private bool _isFocused;
    private ElementReference _input;

    private string EffectiveId => !string.IsNullOrWhiteSpace(Id) ? Id! : _generatedId;

    /// <summary>
    /// A non-blank validation message forces "true" and overrides AriaInvalid. Otherwise the
    /// override passes through, and a null value leaves the attribute out.
    /// </summary>
    private string? EffectiveAriaInvalid => string.IsNullOrWhiteSpace(ValidationMessage) ? AriaInvalid : "true";

    /// <summary>
    /// The caller's ids come first and the automatic ones follow in visual order. For example,
    /// "extra" with a description and a validation message gives "extra neo-searchbox-description-…
    /// neo-searchbox-validation-…".
    /// </summary>
    private string? EffectiveAriaDescribedBy => JoinIds(
        AriaDescribedBy,
        string.IsNullOrWhiteSpace(Description) ? null : _descriptionId,
        string.IsNullOrWhiteSpace(HelperText) ? null : _helperId,
        string.IsNullOrWhiteSpace(ValidationMessage) ? null : _validationId);

    /// <summary>
    /// Sequence numbers are fixed per branch so the diff can match elements when optional parts
    /// toggle. A new element needs unused numbers, and AddIcon takes two numbers, its own and the
    /// next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var inputId = EffectiveId;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // This comes after class and style, so a "class" or "style" key in AdditionalAttributes
        // overrides the computed values.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "neo-searchbox-label");
            builder.AddAttribute(6, "for", inputId);
            builder.AddContent(7, Label);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "id", _descriptionId);
            builder.AddAttribute(10, "class", "neo-searchbox-description");
            builder.AddContent(11, Description);
            builder.CloseElement();
        }

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "neo-searchbox-input-wrapper");

        // The leading icon and the search button exclude each other. The button renders later in
        // the wrapper.
        if (!ShowSearchButton)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "neo-searchbox-search-icon");
            builder.AddAttribute(16, "aria-hidden", "true");
            // AddIcon uses 17 and 18, which is why the input starts at 19.
            AddIcon(builder, 17, "search");
            builder.CloseElement();
        }

        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "id", inputId);
        builder.AddAttribute(21, "type", "search");
        builder.AddAttribute(22, "class", "neo-searchbox-input");
        builder.AddAttribute(23, "placeholder", PlaceholderText);
        // Value is bound one way here. OnInputAsync keeps it in sync, so a re-render does not
        // reset what the user typed.
        builder.AddAttribute(24, "value", CurrentText);
        builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        builder.AddAttribute(26, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDownAsync));
        builder.AddAttribute(27, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusAsync));
        builder.AddAttribute(28, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlurAsync));
        // While searching, the input and the buttons are disabled, the clear button is hidden and
        // Enter is ignored. This blocks overlapping searches.
        builder.AddAttribute(29, "disabled", IsSearching);
        // Label takes priority. A blank but non-null Label still wins here, even though the
        // visible label is then skipped.
        builder.AddAttribute(30, "aria-label", Label ?? PlaceholderText ?? "Buscar");
        builder.AddAttribute(31, "aria-invalid", EffectiveAriaInvalid);
        builder.AddAttribute(32, "aria-describedby", EffectiveAriaDescribedBy);
        builder.AddElementReferenceCapture(33, reference => _input = reference);
        builder.CloseElement();

        if (IsSearching)
        {
            // Polite live region, so screen readers announce the busy state without interrupting.
            builder.AddMarkupContent(34, "<span class=\"neo-searchbox-spinner\" role=\"status\" aria-label=\"Buscando\" aria-live=\"polite\"></span>");
        }

        if (ShowFilterButton)
        {
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "class", "neo-searchbox-filter-btn");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnFilterAsync));
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "aria-label", "Filtrar búsqueda");
            builder.AddAttribute(40, "disabled", IsSearching);
            AddIcon(builder, 41, "filter");
            builder.CloseElement();
        }

        if (ShowSearchButton)
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "neo-searchbox-search-btn");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchAsync));
            builder.AddAttribute(46, "type", "button");
            builder.AddAttribute(47, "aria-label", "Buscar");
            builder.AddAttribute(48, "disabled", IsSearching);
            AddIcon(builder, 49, "search");
            builder.CloseElement();
        }

        // Clear appears only for non-blank text. Text made only of whitespace shows no clear
        // button.
        if (!string.IsNullOrWhiteSpace(CurrentText) && !IsSearching)
        {
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "neo-searchbox-clear");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearAsync));
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "aria-label", "Limpiar búsqueda");
            AddIcon(builder, 56, "dismiss");
            builder.CloseElement();
        }

        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(HelperText))
        {
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "id", _helperId);
            builder.AddAttribute(60, "class", "neo-searchbox-helper");
            builder.AddContent(61, HelperText);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(ValidationMessage))
        {
            builder.OpenElement(62, "span");
            builder.AddAttribute(63, "id", _validationId);
            builder.AddAttribute(64, "class", "neo-searchbox-validation");
            builder.AddContent(65, ValidationMessage);
            builder.CloseElement();
        }

        builder.AddContent(66, ChildContent);
        builder.CloseElement();
    }

    private static void AddIcon(RenderTreeBuilder builder, int sequence, string name)
    {
        builder.OpenComponent<NeoIcon>(sequence);
        builder.AddComponentParameter(sequence + 1, "Name", name);
        builder.CloseComponent();
    }

    /// <summary>
    /// Both the Text and SearchText pairs are notified, so either binding style stays in sync.
    /// The local assignment to the bound property keeps CurrentText correct when the parent does
    /// not bind back.
    /// </summary>
    private async Task OnInputAsync(ChangeEventArgs args)
    {
        var value = args.Value?.ToString();
        if (SearchTextChanged.HasDelegate && !TextChanged.HasDelegate) SearchText = value;
        else Text = value;

        await TextChanged.InvokeAsync(value);
        await SearchTextChanged.InvokeAsync(value);
    }

    /// <summary>
    /// The search runs before KeyDown, so on Enter a KeyDown handler sees that the search callbacks
    /// have already been invoked.
    /// </summary>
    private async Task OnKeyDownAsync(KeyboardEventArgs args)
    {
        if (args.Key == "Enter" && !IsSearching)
        {
            await OnSearchAsync();
        }

        await KeyDown.InvokeAsync(args);
    }

    private Task OnFocusAsync(FocusEventArgs args)
    {
        _isFocused = true;
        return Task.CompletedTask;
    }

    private Task OnBlurAsync(FocusEventArgs args)
    {
        _isFocused = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Both text properties are nulled so CurrentText becomes null. Focus returns to the input last
    /// because the clear button disappears once the text is empty.
    /// </summary>
    private async Task OnClearAsync()
    {
        Text = null;
        SearchText = null;
        await TextChanged.InvokeAsync(null);
        await SearchTextChanged.InvokeAsync(null);
        await ClearClicked.InvokeAsync();
        // The capture is only set after the first render. This handler can fire only from rendered
        // markup, so the reference is populated by then.
        await _input.FocusAsync();
    }

    private async Task OnFilterAsync()
    {
        await FilterClicked.InvokeAsync();
    }

    /// <summary>
    /// This guard also covers the search button and Enter paths if IsSearching changes between
    /// render and click.
    /// </summary>
    private async Task OnSearchAsync()
    {
        if (IsSearching)
        {
            return;
        }

        // SearchClicked fires before OnSearch. OnSearch receives the text, which may be null when
        // nothing has been typed.
        await SearchClicked.InvokeAsync();
        await OnSearch.InvokeAsync(CurrentText);
    }

    private string GetClasses()
    {
        var list = new List<string> { "neo-searchbox" };

        if (!string.IsNullOrWhiteSpace(CurrentText)) list.Add("has-text");
        if (IsSearching) list.Add("is-searching");
        if (_isFocused) list.Add("is-focused");
        if (!ShowBorderLine) list.Add("no-border");
        if (!string.IsNullOrWhiteSpace(Label)) list.Add("has-label");
        if (!string.IsNullOrWhiteSpace(HelperText)) list.Add("has-helper");
        if (!string.IsNullOrWhiteSpace(ValidationMessage)) list.Add("has-validation");
        if (ShowFilterButton) list.Add("has-filter");
        if (ShowSearchButton) list.Add("has-search-button");
        // There is always exactly one density class.
        list.Add($"density-{EffectiveDensity}");
        if (!string.IsNullOrWhiteSpace(Class)) list.Add(Class);

        return string.Join(" ", list);
    }

    /// <summary>
    /// Text wins over the legacy SearchText whenever it is non-null, even if it is empty.
    /// </summary>
    private string? CurrentText => Text ?? SearchText;

    /// <summary>
    /// DensityMode wins over Density. Any value other than small or large, including null or
    /// unrecognised text, falls back to medium. For example, " LARGE " becomes "large".
    /// </summary>
    private string EffectiveDensity => (DensityMode?.ToString() ?? Density)?.Trim().ToLowerInvariant() switch
    {
        "small" => "small",
        "large" => "large",
        _ => "medium"
    };

    /// <summary>
    /// Blank entries are dropped. If nothing remains, null is returned so the attribute is omitted
    /// rather than rendered empty.
    /// </summary>
    private static string? JoinIds(params string?[] ids)
    {
        var value = string.Join(" ", ids.Where(id => !string.IsNullOrWhiteSpace(id)));
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
