/*
 * Renders a search panel around a NeoSearchBox: an optional header, the box, quick criteria and
 * recent searches while the text is blank, an error line, a result-count row, the caller's content
 * and an optional footer. The parent owns the search state through parameters. Text edits flow
 * back through SearchTextChanged. Searches are requested through SearchClicked, from the box's
 * button in Manual mode, on each edit in Auto mode or after a quiet period in Debounced mode.
 * Every path to SearchClicked passes through OnSearchAsync, which refuses text shorter than
 * MinSearchLength and refuses while a search or load is running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolleVo.UiKit.Blazor.Components.Layout;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoSearchPanel : ComponentBase, IDisposable
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = "Buscar por DNI, nombre o código…";

    [Parameter]
    public string? SearchText { get; set; }

    [Parameter]
    public EventCallback<string> SearchTextChanged { get; set; }

    [Parameter]
    public bool IsSearching { get; set; }

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public bool ShowRecentSearches { get; set; }

    [Parameter]
    public bool ShowQuickCriteria { get; set; }

    [Parameter]
    public bool ShowResultCount { get; set; } = true;

    [Parameter]
    public int ResultCount { get; set; }

    [Parameter]
    public bool HasResults { get; set; }

    [Parameter]
    public bool HasError { get; set; }

    [Parameter]
    public string? ErrorMessage { get; set; }

    [Parameter]
    public NeoSearchPanelVariant Variant { get; set; } = NeoSearchPanelVariant.Inline;

    [Parameter]
    public NeoSearchMode SearchMode { get; set; } = NeoSearchMode.Manual;

    /// <summary>
    /// A value of 1 or less never flags text as too short, because any non-empty text already has
    /// at least that length.
    /// </summary>
    [Parameter]
    public int MinSearchLength { get; set; } = 2;

    /// <summary>
    /// Must be zero or more: Task.Delay rejects other negative values and treats -1 as an endless
    /// wait.
    /// </summary>
    [Parameter]
    public int DebounceMs { get; set; } = 400;

    [Parameter]
    public EventCallback SearchClicked { get; set; }

    [Parameter]
    public EventCallback ClearClicked { get; set; }

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public RenderFragment? FooterContent { get; set; }

    [Parameter]
    public RenderFragment? QuickCriteria { get; set; }

    [Parameter]
    public RenderFragment? RecentSearches { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private CancellationTokenSource? _debounceCts;

    /// <summary>
    /// Empty or null text is never an error, so a cleared box shows no message. With
    /// MinSearchLength 2, "a" is an error and "ab" is not. Whitespace counts toward the length
    /// here.
    /// </summary>
    private bool HasMinLengthError =>
        SearchText is { Length: > 0 } && SearchText.Length < MinSearchLength;

    private string? MinLengthValidationMessage =>
        HasMinLengthError
            ? $"Ingrese al menos {MinSearchLength} caracteres."
            : null;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match nodes between renders; keep
    /// them unique and unchanged. A later attribute with the same name wins, so a class or style in
    /// AdditionalAttributes replaces the computed one, while role is added last and stays.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "role", "search");

        // HeaderActions render only inside this header, so they stay hidden unless Title or
        // Description is non-blank.
        if (!string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "neo-search-panel-header");

            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "neo-search-panel-title");
                builder.AddContent(9, Title);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "neo-search-panel-description");
                builder.AddContent(12, Description);
                builder.CloseElement();
            }

            builder.AddContent(13, HeaderActions);
            builder.CloseElement();
        }

        builder.OpenComponent<NeoSearchBox>(14);
        builder.AddComponentParameter(15, "Text", SearchText);
        builder.AddComponentParameter(16, "TextChanged", EventCallback.Factory.Create<string>(this, OnSearchTextChangedAsync));
        builder.AddComponentParameter(17, "PlaceholderText", Placeholder);
        // The button is shown only in Manual mode outside the Compact variant; Auto and Debounced
        // searches start from edits instead.
        builder.AddComponentParameter(18, "ShowSearchButton", Variant != NeoSearchPanelVariant.Compact && SearchMode == NeoSearchMode.Manual);
        builder.AddComponentParameter(19, "IsSearching", IsSearching || IsLoading);
        builder.AddComponentParameter(20, "SearchClicked", EventCallback.Factory.Create(this, OnSearchAsync));
        builder.AddComponentParameter(21, "ClearClicked", EventCallback.Factory.Create(this, OnClearAsync));
        builder.AddComponentParameter(22, "ValidationMessage", MinLengthValidationMessage);
        builder.CloseComponent();

        // Quick criteria and recent searches show only while the text is blank or whitespace, and
        // only when both their flag and their fragment are set.
        if (ShowQuickCriteria && QuickCriteria is not null && string.IsNullOrWhiteSpace(SearchText))
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "neo-search-panel-quick-criteria");
            builder.AddContent(25, QuickCriteria);
            builder.CloseElement();
        }

        if (ShowRecentSearches && string.IsNullOrWhiteSpace(SearchText) && RecentSearches is not null)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "neo-search-panel-recent");
            builder.AddMarkupContent(28, "<span class=\"neo-search-panel-recent-label\">Búsquedas recientes</span>");
            builder.AddContent(29, RecentSearches);
            builder.CloseElement();
        }

        if (HasError && !string.IsNullOrWhiteSpace(ErrorMessage))
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "neo-search-panel-error");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "neo-search-panel-error-text");
            builder.AddContent(34, ErrorMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        // While busy, the row appears even without results and holds only the spinner. The count
        // appears only when HasResults is true, so a ResultCount of 0 is still printed in that
        // case.
        if (ShowResultCount && (HasResults || IsSearching || IsLoading))
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "neo-search-panel-results-header");

            if (IsSearching || IsLoading)
                builder.AddMarkupContent(37, "<span class=\"neo-search-panel-spinner\" aria-hidden=\"true\"></span>");

            if (HasResults)
            {
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "neo-search-panel-result-count");
                builder.AddContent(40, ResultCount);
                builder.AddContent(41, " resultado(s)");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "neo-search-panel-content");
        builder.AddContent(44, ChildContent);
        builder.CloseElement();

        if (FooterContent is not null)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "neo-search-panel-footer");
            builder.AddContent(47, FooterContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Null becomes an empty string. SearchText is set locally first so HasMinLengthError sees the
    /// new text before the parent re-renders. The parent is told before any search starts. Manual
    /// mode matches no case and waits for the button.
    /// </summary>
    private async Task OnSearchTextChangedAsync(string value)
    {
        var normalized = value ?? string.Empty;

        SearchText = normalized;
        await SearchTextChanged.InvokeAsync(normalized);

        switch (SearchMode)
        {
            case NeoSearchMode.Auto:
                if (!HasMinLengthError && !IsSearching)
                    await OnSearchAsync();
                break;

            case NeoSearchMode.Debounced:
                await DebounceSearchAsync();
                break;
        }
    }

    /// <summary>
    /// Each call cancels the previous delay, so only the last edit in a burst searches. With
    /// DebounceMs 400, edits at 0 ms and 100 ms search once at about 500 ms, using the text current
    /// then.
    /// </summary>
    private async Task DebounceSearchAsync()
    {
        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
        _debounceCts = new CancellationTokenSource();

        var token = _debounceCts.Token;

        try
        {
            await Task.Delay(DebounceMs, token);

            // The length and busy checks are read again after the wait, since both can change
            // during it.
            if (!token.IsCancellationRequested && !HasMinLengthError && !IsSearching)
                await OnSearchAsync();
        }
        catch (TaskCanceledException)
        {
            // normal: el usuario siguió escribiendo
        }
    }

    /// <summary>
    /// Returns without raising SearchClicked when the text is too short or a search or load is
    /// running.
    /// </summary>
    private async Task OnSearchAsync()
    {
        if (HasMinLengthError || IsSearching || IsLoading)
            return;

        await SearchClicked.InvokeAsync();
    }

    /// <summary>
    /// The parent gets null here, not the empty string an edit sends. HasError and HasResults are
    /// reset on this instance so the error block and the count are hidden at the next render.
    /// ClearClicked is raised last.
    /// </summary>
    private async Task OnClearAsync()
    {
        SearchText = null;
        await SearchTextChanged.InvokeAsync(null);

        HasError = false;
        HasResults = false;

        await ClearClicked.InvokeAsync();
    }

    /// <summary>
    /// Cancels a pending debounce delay so no search fires after the component is removed.
    /// </summary>
    public void Dispose()
    {
        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
    }

    /// <summary>
    /// Example: Title "X", SearchText "a", MinSearchLength 2 and the other parameters at their
    /// defaults give "neo-search-panel has-title has-search show-result-count
    /// min-length-not-reached variant-inline search-mode-manual".
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-search-panel" };
        var hasSearch = !string.IsNullOrWhiteSpace(SearchText);

        if (!string.IsNullOrWhiteSpace(Title)) classes.Add("has-title");
        if (!string.IsNullOrWhiteSpace(Description)) classes.Add("has-description");
        if (hasSearch) classes.Add("has-search");

        if (IsSearching) classes.Add("is-searching");
        if (IsLoading) classes.Add("is-loading");
        if (ShowRecentSearches) classes.Add("show-recent");
        if (ShowQuickCriteria) classes.Add("show-quick-criteria");
        if (ShowResultCount) classes.Add("show-result-count");
        if (HasResults) classes.Add("has-results");
        if (HasError) classes.Add("has-error");

        if (hasSearch && SearchText!.Length < MinSearchLength)
            classes.Add("min-length-not-reached");

        // Inline and any unlisted variant both map to variant-inline.
        classes.Add(Variant switch
        {
            NeoSearchPanelVariant.Panel => "variant-panel",
            NeoSearchPanelVariant.Dialog => "variant-dialog",
            NeoSearchPanelVariant.Lookup => "variant-lookup",
            NeoSearchPanelVariant.Compact => "variant-compact",
            _ => "variant-inline"
        });

        classes.Add(SearchMode switch
        {
            NeoSearchMode.Auto => "search-mode-auto",
            NeoSearchMode.Debounced => "search-mode-debounced",
            _ => "search-mode-manual"
        });

        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);

        return string.Join(" ", classes);
    }
}
