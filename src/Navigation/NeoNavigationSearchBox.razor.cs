/*
 * Renders a navigation search field with an optional header, search and clear buttons, a busy
 * spinner and a result line. It reports user actions through callbacks rather than searching
 * itself. Typing flows through OnSearchInputAsync into SearchText and SearchTextChanged. Enter in
 * the input and the search button both reach OnSearchClickAsync, which raises SearchClicked unless
 * IsSearching is set. The clear button resets the text, then raises SearchTextChanged and
 * ClearClicked in that order. IsSearching, supplied by the parent, disables the input and search
 * button, hides the clear button, shows the spinner and adds the is-searching class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Navigation;

/// <summary>
/// Caja de búsqueda para navegación.
/// </summary>
public class NeoNavigationSearchBox : ComponentBase
{
    /// <summary>
    /// Título de la caja.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Descripción de la caja.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Texto de búsqueda.
    /// </summary>
    [Parameter]
    public string? SearchText { get; set; }

    /// <summary>
    /// Evento cuando cambia el texto de búsqueda.
    /// </summary>
    [Parameter]
    public EventCallback<string?> SearchTextChanged { get; set; }

    /// <summary>
    /// Texto de marcador de posición del campo de búsqueda.
    /// </summary>
    [Parameter]
    public string? PlaceholderText { get; set; } = "Buscar módulo, vista o acceso…";

    /// <summary>
    /// Mostrar encabezado.
    /// </summary>
    [Parameter]
    public bool ShowHeader { get; set; }

    /// <summary>
    /// Mostrar botón de búsqueda.
    /// </summary>
    [Parameter]
    public bool ShowSearchButton { get; set; }

    /// <summary>
    /// Estado de búsqueda en progreso.
    /// </summary>
    [Parameter]
    public bool IsSearching { get; set; }

    /// <summary>
    /// Texto de resultado.
    /// </summary>
    [Parameter]
    public string? ResultText { get; set; }

    /// <summary>
    /// Evento cuando se ejecuta la búsqueda.
    /// </summary>
    [Parameter]
    public EventCallback SearchClicked { get; set; }

    /// <summary>
    /// Evento cuando se limpia la búsqueda.
    /// </summary>
    [Parameter]
    public EventCallback ClearClicked { get; set; }

    /// <summary>
    /// Clase CSS adicional.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Estilos CSS adicionales.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Atributos adicionales.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Root wrapper. Unmatched attributes captured from the caller are splatted onto it after
        // class and style.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // ShowHeader defaults to false here, so the title and description appear only when the
        // caller opts in. They still add has-title and has-description classes either way.
        if (ShowHeader)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-navigation-searchbox-header");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-navigation-searchbox-header-content");

            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "neo-navigation-searchbox-title");
                builder.AddContent(10, Title);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "neo-navigation-searchbox-description");
                builder.AddContent(13, Description);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "neo-navigation-searchbox-input-group");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "neo-navigation-searchbox-input-wrapper");

        // The input is bound one way: value comes from SearchText, and changes travel back only
        // through the oninput handler.
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "text");
        builder.AddAttribute(20, "class", "neo-navigation-searchbox-input");
        builder.AddAttribute(21, "placeholder", PlaceholderText);
        builder.AddAttribute(22, "value", SearchText);
        // oninput fires on every keystroke, not on blur, so SearchTextChanged is raised once per
        // edit.
        builder.AddAttribute(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInputAsync));
        builder.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDownAsync));
        // The ?? operator tests only for null. A null Title falls back to the placeholder, and
        // "Buscar" is used only when both are null.
        builder.AddAttribute(25, "aria-label", Title ?? PlaceholderText ?? "Buscar");
        // Blazor writes a bool attribute as present when true and omits it when false, so the
        // input is disabled only while IsSearching.
        builder.AddAttribute(26, "disabled", IsSearching);
        builder.CloseElement();

        // The spinner replaces nothing. It is added inside the input wrapper alongside the
        // disabled input while a search is in progress.
        if (IsSearching)
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "neo-navigation-searchbox-spinner");
            builder.AddAttribute(29, "aria-label", "Buscando...");
            builder.OpenComponent<NeoIcon>(30);
            builder.AddComponentParameter(31, "Name", "clock");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // ShowSearchButton defaults to false. Without the button, Enter in the input is the only
        // way to raise SearchClicked.
        if (ShowSearchButton)
        {
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "class", "neo-navigation-searchbox-search-button");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClickAsync));
            // A native button already turns Enter and Space into this click.
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "disabled", IsSearching);
            builder.AddAttribute(38, "aria-label", "Buscar");
            builder.OpenComponent<NeoIcon>(39);
            builder.AddComponentParameter(40, "Name", "search");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The clear button appears only when there is non-whitespace text and no search is
        // running. For example, SearchText "  " shows no button.
        if (!string.IsNullOrWhiteSpace(SearchText) && !IsSearching)
        {
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "class", "neo-navigation-searchbox-clear-button");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearClickAsync));
            // type button keeps the click from submitting an enclosing form.
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "aria-label", "Limpiar búsqueda");
            builder.OpenComponent<NeoIcon>(46);
            builder.AddComponentParameter(47, "Name", "dismiss");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // ResultText is shown only when it has non-whitespace content, and it also adds
        // has-result-text in GetClasses.
        if (!string.IsNullOrWhiteSpace(ResultText))
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "neo-navigation-searchbox-result");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "neo-navigation-searchbox-result-text");
            builder.AddContent(52, ResultText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds a space-separated class list. For example, Title "Menú", IsSearching true and nothing
    /// else set gives "neo-navigation-searchbox has-title is-searching".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-navigation-searchbox" };

        if (!string.IsNullOrWhiteSpace(Title))
        {
            classes.Add("has-title");
        }

        if (!string.IsNullOrWhiteSpace(Description))
        {
            classes.Add("has-description");
        }

        if (ShowHeader)
        {
            classes.Add("show-header");
        }

        if (IsSearching)
        {
            classes.Add("is-searching");
        }

        if (!string.IsNullOrWhiteSpace(ResultText))
        {
            classes.Add("has-result-text");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    private async Task OnSearchInputAsync(ChangeEventArgs args)
    {
        // Value is null when the event carries none, and that null is passed on as the new text.
        var value = args.Value?.ToString();
        // Writing the parameter locally keeps the rendered value in step with what was typed even
        // when no parent handles SearchTextChanged. A parent that does will overwrite it on its
        // next render.
        SearchText = value;
        await SearchTextChanged.InvokeAsync(value);
    }

    private async Task OnSearchKeyDownAsync(KeyboardEventArgs args)
    {
        // The key comparison is exact and case-sensitive. Any other key does nothing, and typing
        // is handled by oninput.
        if (args.Key == "Enter" && !IsSearching)
        {
            await OnSearchClickAsync();
        }
    }

    private async Task OnSearchClickAsync()
    {
        // Single guard for every path that starts a search: Enter in the input and the button's
        // click, which its keys raise too.
        if (IsSearching)
        {
            return;
        }

        // An EventCallback with no delegate assigned completes without doing anything, so an
        // unhandled SearchClicked is a no-op.
        await SearchClicked.InvokeAsync();
    }

    private async Task OnClearClickAsync()
    {
        // Clearing resets the local text first, so the next render shows an empty input and
        // removes the clear button.
        SearchText = null;
        await SearchTextChanged.InvokeAsync(null);
        // Raised after SearchTextChanged(null), so a ClearClicked handler already sees the bound
        // text as null.
        await ClearClicked.InvokeAsync();
    }
}
