using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Actions;

namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Combobox nativo del Ribbon.
/// Soporta seleccion de galeria, preview temporal y modo editable tipo Word.
/// </summary>
public partial class NeoRibbonComboBox<TValue>
{
    /// <summary>
    /// Items de galeria.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonGalleryValueItem<TValue>>? Items { get; set; }

    /// <summary>
    /// Fuente extensible de items y categorias de la galeria.
    /// </summary>
    [Parameter]
    public INeoRibbonGallerySource<NeoRibbonGalleryValueItem<TValue>>? Source { get; set; }

    /// <summary>
    /// Categorias visibles para organizar el panel de galeria del combobox.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NeoRibbonGalleryCategory>? Categories { get; set; }
    /// <summary>
    /// Valor seleccionado.
    /// </summary>
    [Parameter]
    public TValue? Value { get; set; }

    /// <summary>
    /// Callback cuando se confirma una seleccion.
    /// </summary>
    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    /// <summary>
    /// Indica si el combobox permite texto editable tipo Word.
    /// </summary>
    [Parameter]
    public bool Editable { get; set; }

    /// <summary>
    /// Etiqueta textual del combobox.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Label accesible del control.
    /// </summary>
    [Parameter]
    public string? AriaLabel { get; set; }

    /// <summary>
    /// Texto temporal en modo editable.
    /// </summary>
    [Parameter]
    public string? Placeholder { get; set; }

    /// <summary>
    /// Controlador opcional de preview del combobox.
    /// </summary>
    [Parameter]
    public NeoRibbonLivePreview<NeoRibbonGalleryValueItem<TValue>>? LivePreview { get; set; }

    /// <summary>
    /// Callback cuando se solicita preview.
    /// </summary>
    [Parameter]
    public EventCallback<NeoRibbonGalleryValueItem<TValue>> OnPreview { get; set; }

    /// <summary>
    /// Callback cuando se cancela preview.
    /// </summary>
    [Parameter]
    public EventCallback OnCancelPreview { get; set; }

    [Parameter]
    public NeoRibbonControlSize Size { get; set; } = NeoRibbonControlSize.Small;

    [Parameter]
    public bool Disabled { get; set; }

    [CascadingParameter]
    internal NeoRibbonApplicationMenuContext? ApplicationMenuContext { get; set; }

    [CascadingParameter]
    internal NeoRibbonGroupLayoutContext? GroupLayoutContext { get; set; }

    private int _activeIndex = -1;
    private TValue? _valueBeforePreview;
    private TValue? _lastValue;
    private bool _valueSeen;
    private bool _previewActive;
    private bool _keyActivated;
    private string _editText = string.Empty;
    private bool _isOpen = false;
    private readonly string _listboxId = $"neo-ribbon-combobox-{Guid.NewGuid():N}";

    /// <summary>
    /// Source wins over Items as a whole; the two lists are never merged.
    /// </summary>
    private IReadOnlyList<NeoRibbonGalleryValueItem<TValue>> EffectiveItems => Source?.Items ?? Items ?? Array.Empty<NeoRibbonGalleryValueItem<TValue>>();

    private IReadOnlyList<NeoRibbonGalleryCategory> EffectiveCategories => Source?.Categories ?? Categories ?? Array.Empty<NeoRibbonGalleryCategory>();

    private string EffectiveAriaLabel => AriaLabel ?? Label ?? "Selector del Ribbon";

    /// <summary>
    /// The first item whose value equals Value wins, so duplicate values all show as selected but
    /// only the first supplies the label and icon.
    /// </summary>
    private NeoRibbonGalleryValueItem<TValue>? SelectedItem => EffectiveItems.FirstOrDefault(item => EqualityComparer<TValue?>.Default.Equals(item.Value, Value));

    private string DisplayText => SelectedItem?.Label ?? (Editable ? _editText : Placeholder ?? Label ?? "Seleccionar");

    private IEnumerable<NeoRibbonGalleryValueItem<TValue>> VisibleItems =>
        EffectiveItems.Where(item => !Editable || string.IsNullOrWhiteSpace(_editText) || item.Label.Contains(_editText, StringComparison.CurrentCultureIgnoreCase));

    private IEnumerable<NeoRibbonGalleryCategory?> VisibleCategories
    {
        get
        {
            // Materialised once so the category checks below do not re-run the text filter for
            // each category.
            var visible = VisibleItems.ToArray();
            var categories = EffectiveCategories
                .Where(category => visible.Any(item => item.CategoryId == category.Id))
                .ToList();

            // Items naming a category that is not declared still get a header, using the id as its
            // label, appended after the declared ones.
            foreach (var categoryId in visible
                         .Select(item => item.CategoryId)
                         .Where(categoryId => !string.IsNullOrWhiteSpace(categoryId))
                         .Distinct(StringComparer.Ordinal))
            {
                if (categories.All(category => category?.Id != categoryId))
                {
                    categories.Add(new NeoRibbonGalleryCategory(categoryId!, categoryId!));
                }
            }

            // A null entry stands for uncategorised items and goes first, so those items render
            // without a header before every named group.
            if (visible.Any(item => string.IsNullOrWhiteSpace(item.CategoryId)))
            {
                categories.Insert(0, null!);
            }

            return categories;
        }
    }

    protected override void OnParametersSet()
    {
        ApplicationMenuContext?.ReportControl(nameof(NeoRibbonComboBox<TValue>));
        GroupLayoutContext?.Register(this, NeoRibbonLayoutControlFamily.Input);

        // No sincronizar el texto mientras hay una preview temporal activa.
        // Si OnParametersSet se dispara durante la preview (por ejemplo, al cambiar
        // el IsSelected puntual del item), machacariamos _editText con SelectedItem?.Label
        // — que sigue siendo la seleccion original — y la preview dejaria de mostrarse.
        if (_previewActive)
        {
            return;
        }

        // The text follows Value only when Value itself changed, so a re-render of the ribbon (each
        // key press bubbles to it) keeps what the user is typing.
        if (_valueSeen && EqualityComparer<TValue?>.Default.Equals(Value, _lastValue))
        {
            return;
        }

        _valueSeen = true;
        _lastValue = Value;
        // With no matching item, the raw value's text is shown, or an empty string when Value is
        // null.
        _editText = SelectedItem?.Label ?? Value?.ToString() ?? string.Empty;
    }

    private IEnumerable<NeoRibbonGalleryValueItem<TValue>> ItemsForCategory(string? categoryId) => VisibleItems.Where(item => string.Equals(item.CategoryId, categoryId, StringComparison.Ordinal));

    private string ItemClass(NeoRibbonGalleryValueItem<TValue> item) => "neo-ribbon-combobox-item" + (IsSelected(item) == "true" ? " is-selected" : string.Empty);

    private string IsSelected(NeoRibbonGalleryValueItem<TValue> item) => item.IsSelected || EqualityComparer<TValue?>.Default.Equals(item.Value, Value) ? "true" : "false";

    private Task OnInput(ChangeEventArgs args)
    {
        _editText = args.Value?.ToString() ?? string.Empty;
        // Typing changes the visible list, so an old index could point at a different item.
        _activeIndex = -1;
        return Task.CompletedTask;
    }

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        if (Disabled)
        {
            return;
        }

        var visible = VisibleItems.ToArray();
        // Arrow navigation is skipped in editable mode, leaving the keys to the text input.
        if ((args.Key == "ArrowDown" || args.Key == "ArrowUp") && !Editable && visible.Length > 0)
        {
            if (_activeIndex < 0)
            {
                // Starting from the current selection makes the first arrow press move next to it;
                // with no match the index stays -1, so ArrowDown lands on the first item and
                // ArrowUp on the last.
                _activeIndex = Array.FindIndex(visible, item => EqualityComparer<TValue?>.Default.Equals(item.Value, Value));
            }

            // Wraps around, e.g. with 3 items ArrowDown from 2 gives (2+1+3)%3 = 0 and ArrowUp
            // from 0 gives (0-1+3)%3 = 2.
            _activeIndex = args.Key == "ArrowDown"
                ? (_activeIndex + 1 + visible.Length) % visible.Length
                : _activeIndex < 0 ? visible.Length - 1 : (_activeIndex - 1 + visible.Length) % visible.Length;

            await PreviewAsync(visible[_activeIndex]);
        }
        else if (args.Key == "Enter" && _activeIndex >= 0 && _activeIndex < visible.Length)
        {
            _keyActivated = true;
            await CommitAsync(visible[_activeIndex]);
        }
        else if (args.Key == "Escape")
        {
            await CancelPreviewAsync();
            _isOpen = false;
            await _menuButton.CloseMenuAsync();
        }
    }

    private async Task PreviewAsync(NeoRibbonGalleryValueItem<TValue> item)
    {
        if (Disabled)
        {
            return;
        }

        // Only the first preview of a run saves the value, so moving across several items still
        // restores the original one on cancel.
        if (!_previewActive)
        {
            _previewActive = true;
            _valueBeforePreview = Value;
        }

        if (LivePreview is not null)
        {
            await LivePreview.PreviewAsync(item);
        }

        await OnPreview.InvokeAsync(item);
    }

    /// <summary>
    /// Skips the click (Detail 0) the browser makes from the Enter that the keydown handler already
    /// committed; mouse clicks always commit.
    /// </summary>
    private Task ClickAsync(MouseEventArgs args, NeoRibbonGalleryValueItem<TValue> item)
    {
        var fromKey = _keyActivated && args.Detail == 0;
        _keyActivated = false;
        return fromKey ? Task.CompletedTask : CommitAsync(item);
    }

    private async Task CommitAsync(NeoRibbonGalleryValueItem<TValue> item)
    {
        if (Disabled)
        {
            return;
        }

        // Clears the flag on every other item so IsSelected marks only the committed one, compared
        // by reference rather than by value.
        foreach (var candidate in EffectiveItems)
        {
            candidate.IsSelected = ReferenceEquals(candidate, item);
        }

        Value = item.Value;
        _editText = item.Label;
        // Cleared before the callback so the parent's re-render lets OnParametersSet sync the text
        // again.
        _previewActive = false;
        _isOpen = false;
        // The next Enter on the trigger opens the list rather than committing the same item again.
        _activeIndex = -1;
        LivePreview?.Confirm();
        await ValueChanged.InvokeAsync(Value);
        await _menuButton.CloseMenuAsync();
    }

    private async Task CancelPreviewAsync()
    {
        // Without an active preview there is nothing to restore, so leaving the popup after a
        // commit does not reset Value.
        if (!_previewActive)
        {
            return;
        }

        Value = _valueBeforePreview;
        // Recomputed from the restored value because OnParametersSet skipped syncing while the
        // preview was active.
        _editText = SelectedItem?.Label ?? Value?.ToString() ?? string.Empty;
        _previewActive = false;

        if (LivePreview is not null)
        {
            await LivePreview.CancelAsync();
        }

        await OnCancelPreview.InvokeAsync();
    }

    protected override void OnAfterRender(bool firstRender) => _menuButton.ApplyDisabled(Disabled);

    /// <summary>
    /// The click the browser makes on the focused trigger (Detail 0) from the Enter that already
    /// committed an item has reopened the list, so it is closed again.
    /// </summary>
    private async Task ToggleOpenStateAsync(MouseEventArgs args)
    {
        if (_keyActivated && args.Detail == 0)
        {
            _keyActivated = false;
            await _menuButton.CloseMenuAsync();
            return;
        }

        _isOpen = !_isOpen;
    }

    private Microsoft.FluentUI.AspNetCore.Components.FluentMenuButton? _menuButton;
}
