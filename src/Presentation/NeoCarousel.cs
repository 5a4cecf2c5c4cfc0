using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Displays a rotating collection of slides with navigation and optional autoplay.
/// </summary>
public class NeoCarousel : ComponentBase, IDisposable
{
    /// <summary>
    /// Items register themselves through the cascading value below, and their order of registration
    /// defines slide order and index.
    /// </summary>
    private readonly List<NeoCarouselItem> _items = new();
    private Timer? _timer;
    private bool _isPaused;
    private (bool Autoplay, int Interval) _timerSettings;
    /// <summary>
    /// Set when items register or unregister, so the carousel renders again once it knows its
    /// items.
    /// </summary>
    private bool _needsRefresh;

    /// <summary>
    /// Gets or sets the carousel title.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Gets or sets the supporting description rendered in the carousel header.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets additional content rendered at the end of the carousel header.
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderContent { get; set; }

    /// <summary>
    /// Gets or sets the carousel items.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the current item value.
    /// </summary>
    [Parameter]
    public string? ActiveValue { get; set; }

    /// <summary>
    /// Called when navigation changes the current item.
    /// </summary>
    [Parameter]
    public EventCallback<string?> ActiveValueChanged { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether navigation wraps between items.
    /// </summary>
    [Parameter]
    public bool Circular { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the carousel advances automatically.
    /// </summary>
    [Parameter]
    public bool Autoplay { get; set; }

    /// <summary>
    /// Gets or sets the autoplay interval in milliseconds.
    /// </summary>
    [Parameter]
    public int AutoplayInterval { get; set; } = 5000;

    /// <summary>
    /// Gets or sets a value indicating whether autoplay pauses while hovering.
    /// </summary>
    [Parameter]
    public bool PauseOnHover { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether previous and next buttons are shown.
    /// </summary>
    [Parameter]
    public bool ShowNavigation { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether indicator buttons are shown.
    /// </summary>
    [Parameter]
    public bool ShowIndicators { get; set; } = true;

    /// <summary>
    /// Gets or sets the carousel landmark label.
    /// </summary>
    [Parameter]
    public string? AriaLabel { get; set; }

    /// <summary>
    /// Gets or sets the accessible label for the previous button.
    /// </summary>
    [Parameter]
    public string PreviousLabel { get; set; } = "Anterior";

    /// <summary>
    /// Gets or sets the accessible label for the next button.
    /// </summary>
    [Parameter]
    public string NextLabel { get; set; } = "Siguiente";

    /// <summary>
    /// Gets or sets the accessible group label for indicators.
    /// </summary>
    [Parameter]
    public string IndicatorsLabel { get; set; } = "Seleccionar diapositiva";

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets inline styles.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    private bool HasHeader => !string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Description) || HeaderContent is not null;
    /// <summary>
    /// An empty Title still wins over the "Carrusel" fallback, because only null falls through.
    /// </summary>
    private string ResolvedAriaLabel => !string.IsNullOrWhiteSpace(AriaLabel) ? AriaLabel : Title ?? "Carrusel";
    private int ActiveIndex => GetActiveIndex();
    /// <summary>
    /// With zero or one item, both directions are disabled, so no buttons are shown.
    /// </summary>
    private bool CanGoPrevious => _items.Count > 1 && (Circular || ActiveIndex > 0);
    private bool CanGoNext => _items.Count > 1 && (Circular || ActiveIndex < _items.Count - 1);
    /// <summary>
    /// Each slide takes the full track width. Example: index 2 shifts the track by -200%.
    /// </summary>
    private string TrackStyle => $"transform: translateX(-{ActiveIndex * 100}%);";

    private string CarouselClass
    {
        get
        {
            var classes = new List<string> { "neo-carousel" };
            if (Autoplay) classes.Add("is-autoplay");
            if (Circular) classes.Add("is-circular");
            if (ShowNavigation) classes.Add("has-navigation");
            if (ShowIndicators) classes.Add("has-indicators");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
            return string.Join(" ", classes);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", CarouselClass);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", "region");
        builder.AddAttribute(4, "aria-roledescription", "carousel");
        builder.AddAttribute(5, "aria-label", ResolvedAriaLabel);
        builder.AddAttribute(6, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseEnter));
        builder.AddAttribute(7, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseLeave));

        if (HasHeader)
        {
            builder.OpenElement(8, "header");
            builder.AddAttribute(9, "class", "neo-carousel-header");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "neo-carousel-heading");
            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "neo-carousel-title");
                builder.AddContent(14, Title);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "neo-carousel-description");
                builder.AddContent(17, Description);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (HeaderContent is not null)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "neo-carousel-header-content");
                builder.AddContent(20, HeaderContent);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "neo-carousel-stage");

        if (ShowNavigation && CanGoPrevious)
        {
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "neo-carousel-button neo-carousel-button-previous");
            builder.AddAttribute(26, "aria-label", PreviousLabel);
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousAsync));
            builder.OpenComponent<NeoIcon>(28);
            builder.AddComponentParameter(29, "Name", "chevron-left");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "neo-carousel-viewport");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "neo-carousel-track");
        builder.AddAttribute(34, "style", TrackStyle);
        builder.OpenComponent<CascadingValue<NeoCarousel>>(35);
        builder.AddComponentParameter(36, "Value", this);
        builder.AddComponentParameter(37, "IsFixed", false);
        // Items get this instance through the cascade. IsFixed false lets the value be re-cascaded
        // on each render.
        builder.AddComponentParameter(38, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(39, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        if (ShowNavigation && CanGoNext)
        {
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "neo-carousel-button neo-carousel-button-next");
            builder.AddAttribute(43, "aria-label", NextLabel);
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextAsync));
            builder.OpenComponent<NeoIcon>(45);
            builder.AddComponentParameter(46, "Name", "chevron-right");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        if (ShowIndicators && _items.Count > 1)
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "neo-carousel-indicators");
            builder.AddAttribute(49, "aria-label", IndicatorsLabel);

            for (var index = 0; index < _items.Count; index++)
            {
                var item = _items[index];
                // Reading ActiveIndex in the loop rescans the items each time, giving quadratic
                // work in the slide count.
                var isCurrent = index == ActiveIndex;

                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "type", "button");
                builder.AddAttribute(52, "class", isCurrent ? "neo-carousel-indicator is-active" : "neo-carousel-indicator");
                builder.AddAttribute(53, "aria-label", GetIndicatorLabel(index, item));
                builder.AddAttribute(54, "aria-current", isCurrent ? "true" : null);
                // Item is captured per iteration, so each indicator navigates to its own slide.
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToAsync(item.ResolvedValue)));
                builder.AddMarkupContent(56, "<span></span>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Only a change of Autoplay or AutoplayInterval restarts the timer, so a parent re-render
        // keeps the autoplay countdown running.
        if (_timerSettings != (Autoplay, AutoplayInterval))
        {
            _timerSettings = (Autoplay, AutoplayInterval);
            RestartTimer();
        }
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Registration happens while children render, after this component has already drawn its
        // indicators and buttons. A second render picks them up. Clearing the flag first prevents
        // an endless render loop.
        if (_needsRefresh)
        {
            _needsRefresh = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    internal void Register(NeoCarouselItem item)
    {
        // Duplicate registrations are ignored, so an item appears only once.
        if (!_items.Contains(item))
        {
            _items.Add(item);
            _needsRefresh = true;
            // The item count decides whether autoplay runs at all, so the timer is re-evaluated on
            // each change.
            RestartTimer();
        }
    }

    internal void Unregister(NeoCarouselItem item)
    {
        if (_items.Remove(item))
        {
            _needsRefresh = true;
            RestartTimer();
        }
    }

    internal int GetItemIndex(NeoCarouselItem item)
    {
        return _items.IndexOf(item);
    }

    internal bool IsActive(NeoCarouselItem item)
    {
        var index = GetItemIndex(item);
        return index >= 0 && index == ActiveIndex;
    }

    /// <summary>
    /// Activates the previous item.
    /// </summary>
    public Task PreviousAsync()
    {
        // With no items, this does nothing. Without this check, _items[0] below would throw.
        if (_items.Count == 0)
            return Task.CompletedTask;

        var previousIndex = ActiveIndex - 1;
        // Without Circular, it stays on the first item instead of wrapping.
        if (previousIndex < 0)
            previousIndex = Circular ? _items.Count - 1 : 0;

        return GoToAsync(_items[previousIndex].ResolvedValue);
    }

    /// <summary>
    /// Activates the next item.
    /// </summary>
    public Task NextAsync()
    {
        if (_items.Count == 0)
            return Task.CompletedTask;

        var nextIndex = ActiveIndex + 1;
        // Without Circular, it stays on the last item, so autoplay stops advancing at the end.
        if (nextIndex >= _items.Count)
            nextIndex = Circular ? 0 : _items.Count - 1;

        return GoToAsync(_items[nextIndex].ResolvedValue);
    }

    /// <summary>
    /// Activates the item with the provided value.
    /// </summary>
    public async Task GoToAsync(string? value)
    {
        // The value is stored locally first so that uncontrolled use works without a bound
        // ActiveValueChanged.
        ActiveValue = value;
        await ActiveValueChanged.InvokeAsync(value);
    }

    private int GetActiveIndex()
    {
        // With no items, or when ActiveValue matches no item, this falls back to the first index.
        // The match is ordinal and case-sensitive.
        if (_items.Count == 0)
            return 0;

        var index = _items.FindIndex(item => string.Equals(item.ResolvedValue, ActiveValue, StringComparison.Ordinal));
        return index < 0 ? 0 : index;
    }

    private string GetIndicatorLabel(int index, NeoCarouselItem item)
    {
        // Labels are 1-based. Example: index 0 gives "Diapositiva 1".
        return !string.IsNullOrWhiteSpace(item.Title)
            ? item.Title
            : $"Diapositiva {index + 1}";
    }

    private void OnMouseEnter()
    {
        if (PauseOnHover)
            _isPaused = true;
    }

    /// <summary>
    /// Resumes even when PauseOnHover is false, which is harmless because pausing never happened.
    /// </summary>
    private void OnMouseLeave()
    {
        _isPaused = false;
    }

    private void RestartTimer()
    {
        _timer?.Dispose();
        _timer = null;

        // Autoplay needs a positive interval and at least two items. Otherwise no timer exists.
        if (!Autoplay || AutoplayInterval <= 0 || _items.Count <= 1)
            return;

        // The callback runs on a thread-pool thread. InvokeAsync marshals navigation onto the
        // renderer's context.
        _timer = new Timer(async _ =>
        {
            // The pause is checked on each tick, so hovering skips ticks without stopping the
            // timer.
            if (_isPaused)
                return;

            await InvokeAsync(async () =>
            {
                await NextAsync();
                // An explicit render is needed because the timer is not a UI event, so Blazor does
                // not re-render on its own.
                StateHasChanged();
            });
        }, null, AutoplayInterval, AutoplayInterval);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _timer?.Dispose();
    }
}
