/*
 * Renders two panes with an optional separator that can be dragged or moved with the keyboard,
 * holding the primary pane's size in _currentPrimarySize and reporting it through the bindable
 * PrimarySize parameter. OnParametersSet validates the bounds and takes a new PrimarySize only
 * when the parent's value changes, otherwise re-clamping the current size. Keyboard input resizes
 * directly, while a pointer drag is handed to a JavaScript module imported after the first render,
 * which can call back into UpdatePrimarySize through a DotNetObjectReference. Every new size is
 * clamped to MinPrimarySize..MaxPrimarySize before PrimarySizeChanged is raised, and DisposeAsync
 * releases the module and the .NET reference.
 */
using System.Globalization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public class NeoSplitter : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Stays null if the import after the first render fails, which turns pointer dragging off
    /// while keyboard resizing keeps working.
    /// </summary>
    private IJSObjectReference? _jsModule;

    /// <summary>
    /// Created on the first drag and reused for later ones; disposed in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<NeoSplitter>? _dotNetRef;

    [Parameter]
    public RenderFragment? PrimaryContent { get; set; }

    [Parameter]
    public RenderFragment? SecondaryContent { get; set; }

    [Parameter]
    public NeoSplitterOrientation Orientation { get; set; }

    [Parameter]
    public double PrimarySize { get; set; } = 300;

    [Parameter]
    public EventCallback<double> PrimarySizeChanged { get; set; }

    [Parameter]
    public double MinPrimarySize { get; set; } = 60;

    [Parameter]
    public double MinSecondarySize { get; set; } = 200;

    [Parameter]
    public double MaxPrimarySize { get; set; } = 500;

    [Parameter]
    public double MaxSecondarySize { get; set; } = 10000;

    [Parameter]
    public bool ShowSplitter { get; set; } = true;

    [Parameter]
    public bool ShowDividerHandle { get; set; }

    [Parameter]
    public double SplitterThickness { get; set; } = 8;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public double KeyboardStep { get; set; } = 10;

    [Parameter]
    public string SeparatorLabel { get; set; } = "Redimensionar paneles";

    [Parameter]
    public string? Style { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private bool IsVertical =>
        Orientation == NeoSplitterOrientation.Vertical;

    /// <summary>
    /// The separator runs across the stacking direction: a Vertical splitter stacks its panes in a
    /// column, so its separator is horizontal.
    /// </summary>
    private string AriaOrientation =>
        IsVertical
            ? "horizontal"
            : "vertical";

    private string CssClass =>
        $"neo-splitter orientation-{(IsVertical ? "vertical" : "horizontal")} " +
        $"{(ShowSplitter ? "show-splitter" : string.Empty)} " +
        $"{(ShowDividerHandle ? "show-divider-handle" : string.Empty)} " +
        $"{(Disabled ? "is-disabled" : string.Empty)} " +
        $"{Class}";

    /// <summary>
    /// Suffix h marks the horizontal separator of a vertical splitter and v the vertical separator
    /// of a horizontal splitter.
    /// </summary>
    private string SeparatorClass =>
        "neo-splitter-separator " +
        "neo-splitter-separator-" +
        (IsVertical ? "h" : "v");

    private string RootStyle =>
        "display:flex;" +
        $"flex-direction:{(IsVertical ? "column" : "row")};" +
        "flex:1 1 0;" +
        "inline-size:100%;" +
        "min-inline-size:0;" +
        "max-inline-size:100%;" +
        "box-sizing:border-box" +
        (string.IsNullOrWhiteSpace(Style)
            ? string.Empty
            : ";" + Style);

    /// <summary>
    /// The primary pane gets a fixed flex basis equal to the current size with no grow or shrink,
    /// plus min and max limits; invariant culture keeps decimal points, e.g. 312.5px.
    /// </summary>
    private string PrimaryStyle =>
        IsVertical
            ? string.Create(
                CultureInfo.InvariantCulture,
                $"height:{_currentPrimarySize}px;" +
                $"min-height:{MinPrimarySize}px;" +
                $"max-height:{MaxPrimarySize}px;" +
                $"flex:0 0 {_currentPrimarySize}px;" +
                $"overflow:auto")
            : string.Create(
                CultureInfo.InvariantCulture,
                $"width:{_currentPrimarySize}px;" +
                $"min-width:{MinPrimarySize}px;" +
                $"max-width:{MaxPrimarySize}px;" +
                $"flex:0 0 {_currentPrimarySize}px;" +
                $"overflow:auto");

    /// <summary>
    /// The secondary pane grows and shrinks to fill the remaining space, within MinSecondarySize
    /// and a max that FormatMaxSize may turn into none.
    /// </summary>
    private string SecondaryStyle =>
        IsVertical
            ? string.Create(
                CultureInfo.InvariantCulture,
                $"min-height:{MinSecondarySize}px;" +
                $"max-height:{FormatMaxSize(MaxSecondarySize)};" +
                $"flex:1 1 auto;" +
                $"overflow:auto")
            : string.Create(
                CultureInfo.InvariantCulture,
                $"min-width:{MinSecondarySize}px;" +
                $"max-width:{FormatMaxSize(MaxSecondarySize)};" +
                $"flex:1 1 auto;" +
                $"overflow:auto");

    private string SeparatorStyle =>
        IsVertical
            ? string.Create(CultureInfo.InvariantCulture, $"height:{SplitterThickness}px;flex:0 0 {SplitterThickness}px")
            : string.Create(CultureInfo.InvariantCulture, $"width:{SplitterThickness}px;flex:0 0 {SplitterThickness}px");

    /// <summary>
    /// The size actually rendered and reported; it can diverge from PrimarySize after a drag or key
    /// press when the parent does not bind the parameter.
    /// </summary>
    private double _currentPrimarySize;
    /// <summary>
    /// NaN marks that no parameter value has been taken yet, so the first OnParametersSet always
    /// adopts PrimarySize.
    /// </summary>
    private double _lastParameterSize = double.NaN;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", RootStyle);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-splitter-primary");
        builder.AddAttribute(6, "style", PrimaryStyle);
        builder.AddContent(7, PrimaryContent);
        builder.CloseElement();

        if (ShowSplitter)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", SeparatorClass);
            builder.AddAttribute(10, "style", SeparatorStyle);
            // A disabled separator stays rendered but leaves the tab order, and both its key and
            // pointer handlers return early.
            builder.AddAttribute(11, "tabindex", Disabled ? -1 : 0);
            builder.AddAttribute(12, "role", "separator");
            builder.AddAttribute(13, "aria-label", SeparatorLabel);
            builder.AddAttribute(14, "aria-disabled", Disabled.ToString().ToLowerInvariant());
            builder.AddAttribute(15, "aria-orientation", AriaOrientation);
            // ARIA values are truncated to whole numbers, e.g. a current size of 312.7 is
            // announced as 312.
            builder.AddAttribute(16, "aria-valuenow", (int)_currentPrimarySize);
            builder.AddAttribute(17, "aria-valuemin", (int)MinPrimarySize);
            builder.AddAttribute(18, "aria-valuemax", (int)MaxPrimarySize);
            builder.AddAttribute(
                19,
                "onpointerdown",
                EventCallback.Factory.Create<PointerEventArgs>(this, OnSeparatorPointerDownAsync));
            // The browser's default pointerdown action on the separator is suppressed.
            builder.AddEventPreventDefaultAttribute(20, "onpointerdown", true);
            builder.AddAttribute(
                21,
                "onkeydown",
                EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSeparatorKeyDownAsync));
            builder.AddMarkupContent(22, "<div class=\"neo-splitter-line\"></div>");
            builder.CloseElement();
        }

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "neo-splitter-secondary");
        builder.AddAttribute(25, "style", SecondaryStyle);
        builder.AddContent(26, SecondaryContent);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        ValidateSizes();

        if (double.IsNaN(_lastParameterSize) ||
            !PrimarySize.Equals(_lastParameterSize))
        {
            // A new parent value is clamped and then remembered, so a later identical value is not
            // re-applied; e.g. PrimarySize 700 with the default bounds 60..500 renders at 500.
            _currentPrimarySize = Math.Clamp(
                PrimarySize,
                MinPrimarySize,
                MaxPrimarySize);

            _lastParameterSize = PrimarySize;
        }
        else
        {
            // An unchanged parameter keeps the current size but re-clamps it to bounds that may
            // have changed, e.g. 450 becomes 400 if MaxPrimarySize drops to 400; no
            // PrimarySizeChanged is raised for this.
            _currentPrimarySize = Math.Clamp(
                _currentPrimarySize,
                MinPrimarySize,
                MaxPrimarySize);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // The module is imported once, after the first render; a JSException is swallowed and
        // leaves _jsModule null.
        try
        {
            _jsModule =
                await JS.InvokeAsync<IJSObjectReference>(
                    "import",
                    "./_content/SolleVo.UiKit.Blazor/js/neo-splitter.js");
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Entry point for the JavaScript module through _dotNetRef; a call from JS does not re-render
    /// the component by itself, so StateHasChanged is needed for the new size to show.
    /// </summary>
    [JSInvokable]
    public async Task UpdatePrimarySize(double newSize)
    {
        await SetPrimarySizeAsync(newSize);

        StateHasChanged();
    }

    private async Task OnSeparatorPointerDownAsync(
        PointerEventArgs args)
    {
        if (Disabled || _jsModule is null)
        {
            return;
        }

        _dotNetRef ??=
            DotNetObjectReference.Create(this);

        // The module receives the reference, the orientation, the pointer's starting coordinates,
        // and the current size with its bounds.
        await _jsModule.InvokeVoidAsync(
            "startResize",
            _dotNetRef,
            IsVertical
                ? "vertical"
                : "horizontal",
            args.ClientX,
            args.ClientY,
            _currentPrimarySize,
            MinPrimarySize,
            MaxPrimarySize);
    }

    private async Task OnSeparatorKeyDownAsync(
        KeyboardEventArgs args)
    {
        if (Disabled)
        {
            return;
        }

        // Arrow keys act only along the splitter's axis, and Home and End jump to the bounds. For
        // example, with a step of 10, ArrowRight on a horizontal splitter at 300 gives 310, while
        // ArrowUp there leaves the size unchanged.
        var newSize = args.Key switch
        {
            "Home" =>
                MinPrimarySize,

            "End" =>
                MaxPrimarySize,

            "ArrowLeft" when !IsVertical =>
                _currentPrimarySize - KeyboardStep,

            "ArrowRight" when !IsVertical =>
                _currentPrimarySize + KeyboardStep,

            "ArrowUp" when IsVertical =>
                _currentPrimarySize - KeyboardStep,

            "ArrowDown" when IsVertical =>
                _currentPrimarySize + KeyboardStep,

            _ =>
                _currentPrimarySize
        };

        // Keys that leave the size unchanged raise nothing; a step past a bound still goes
        // through, e.g. 495 plus 10 is clamped to 500 and reported.
        if (!newSize.Equals(_currentPrimarySize))
        {
            await SetPrimarySizeAsync(newSize);
        }
    }

    private async Task SetPrimarySizeAsync(
        double newSize)
    {
        _currentPrimarySize =
            Math.Clamp(
                newSize,
                MinPrimarySize,
                MaxPrimarySize);

        // The reported size is not recorded as the last parameter: a parent that does not bind it
        // passes its unchanged value again, which must not undo the drag. A parent that binds it
        // passes this same size back.

        await PrimarySizeChanged.InvokeAsync(
            _currentPrimarySize);
    }

    /// <summary>
    /// Called on every parameter update; the defaults 60..500, 200..10000 and a thickness of 8 all
    /// pass.
    /// </summary>
    private void ValidateSizes()
    {
        if (MinPrimarySize < 0 ||
            MaxPrimarySize < MinPrimarySize)
        {
            throw new InvalidOperationException(
                "NeoSplitter requiere 0 <= MinPrimarySize <= MaxPrimarySize.");
        }

        if (MinSecondarySize < 0 ||
            MaxSecondarySize < MinSecondarySize)
        {
            throw new InvalidOperationException(
                "NeoSplitter requiere 0 <= MinSecondarySize <= MaxSecondarySize.");
        }

        if (SplitterThickness < 1)
        {
            throw new InvalidOperationException(
                "SplitterThickness debe ser mayor o igual que 1.");
        }
    }

    /// <summary>
    /// Values of 10000 or more, including the default MaxSecondarySize, become none, meaning no
    /// limit; 800 becomes 800px.
    /// </summary>
    private static string FormatMaxSize(
        double value)
    {
        return value >= 10000
            ? "none"
            : string.Create(CultureInfo.InvariantCulture, $"{value}px");
    }

    /// <summary>
    /// The module's "dispose" export is called before the module reference is released. A
    /// JSException, or a JSDisconnectedException when the circuit is already gone, is ignored so
    /// that disposal can always finish and the .NET reference is still released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // The module is set only when the import succeeded, so without it only the .NET reference
        // needs releasing.
        if (_jsModule is not null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("dispose");
                await _jsModule.DisposeAsync();
            }
            catch (JSException)
            {
            }
            catch (JSDisconnectedException)
            {
            }
        }

        _dotNetRef?.Dispose();
    }
}
