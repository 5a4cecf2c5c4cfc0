/*
 * Renders a host-supplied AI insight as a header with action buttons over one body state: loading,
 * empty, or text sections followed by trend, outlier and correlation tags. Each button only raises
 * a host callback, except read-aloud, which drives browser speech itself. ToggleSpeech imports a
 * JS module on first use and keeps it in _module, creates one DotNetObjectReference for the JS
 * side to call OnSpeechEnded, and flips _isSpeaking, which picks the button's icon and label.
 * DisposeAsync stops speech and releases both the module and the reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// NeoAIInsightPanel: renderer for the cached AI insight of a data query.
/// </summary>
/// <remarks>
/// Renders the analysis/suggestion/summary block and its numeric tags (trends, outliers,
/// correlations). The panel NEVER generates anything: it consumes a
/// <see cref="NeoAIInsight"/> passed as a parameter and asks the host to request an
/// analysis through <see cref="OnRequestAnalysis"/>.
///
/// The read-aloud button goes through a JS text-to-speech module, which calls back
/// <c>OnSpeechEnded()</c> via a DotNetObjectReference when speech finishes.
/// </remarks>
public class NeoAIInsightPanel : ComponentBase, IAsyncDisposable
{
    #region Parameters

    /// <summary>ID of the data query the insight belongs to (passed back in <see cref="OnRequestAnalysis"/>).</summary>
    [Parameter, EditorRequired]
    public Guid QueryId { get; set; }

    /// <summary>The cached insight to render; null shows the empty/"not generated yet" state.</summary>
    [Parameter]
    public NeoAIInsight? Insight { get; set; }

    /// <summary>When true, shows the loading state and disables the request button. Host-driven only.</summary>
    [Parameter]
    public bool IsLoading { get; set; }

    /// <summary>Fired when the user clicks "Regenerar"/"Generar análisis". The host feeds the result back into <see cref="Insight"/>.</summary>
    [Parameter, EditorRequired]
    public EventCallback<Guid> OnRequestAnalysis { get; set; }

    /// <summary>Optional export callback; the PDF/HTML buttons are shown only when it is set.</summary>
    [Parameter]
    public EventCallback<NeoAIInsightExportFormat> OnExport { get; set; }

    /// <summary>Toggles the text-to-speech button. Default true.</summary>
    [Parameter]
    public bool ShowTextToSpeech { get; set; } = true;

    /// <summary>Additional CSS class.</summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>Additional inline style.</summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>Optional description.</summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>Additional HTML attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    #endregion

    #region Injected Services

    /// <summary>
    /// Used here only to import the JS speech module; all later speech calls go through the
    /// returned module reference.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    #endregion

    #region Private Fields

    /// <summary>
    /// Set to true only after the speak call returns, and set back to false by the stop branch or
    /// by OnSpeechEnded. It selects the stop/play icon and the button label.
    /// </summary>
    private bool _isSpeaking;

    // JS interop (speechSynthesis is browser-only — never run during SSR).
    private IJSObjectReference? _module;
    /// <summary>
    /// Created on the first read-aloud and reused for later ones, so the JS side always calls back
    /// into this same instance. It is released in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<NeoAIInsightPanel>? _dotNetRef;

    #endregion

    #region Rendering

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site, and loop bodies reuse the same numbers on each
        // pass. Helpers take a base number plus offsets, which is why the numbering skips: AddIcon
        // uses two slots and AddSection uses ten.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // Added after class and style, so a "class" or "style" entry in AdditionalAttributes
        // replaces the computed value instead of merging with it.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // Header: heading + actions
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-ai-insight-header");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "neo-ai-insight-heading");
        // AddIcon takes sequences 8 and 9, so the next content starts at 10.
        AddIcon(builder, 8, "info");
        builder.AddMarkupContent(10, " ");
        builder.AddMarkupContent(11, "<span>Análisis IA</span>");
        if (Insight is not null)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "neo-ai-insight-generated");
            builder.AddContent(14, "Generado ");
            // Invariant culture keeps the "/" separators and a 24-hour clock whatever the user's
            // culture is.
            builder.AddContent(15, Insight.GeneratedAt.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(16, " ");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "neo-ai-insight-actions");

        // Read-aloud needs an insight to read, so it is hidden in the empty state even when
        // ShowTextToSpeech is true.
        if (ShowTextToSpeech && Insight is not null)
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "neo-ai-insight-action-btn");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSpeech));
            AddIcon(builder, 23, _isSpeaking ? "stop" : "play");
            builder.AddMarkupContent(25, " ");
            builder.AddContent(26, _isSpeaking ? "Detener lectura" : "Leer en voz alta");
            builder.CloseElement();
        }

        // HasDelegate is false when the host did not bind OnExport, which hides both export
        // buttons.
        if (OnExport.HasDelegate && Insight is not null)
        {
            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "neo-ai-insight-action-btn");
            // Each button's lambda fixes its own export format and passes it to the host.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExport.InvokeAsync(NeoAIInsightExportFormat.Pdf)));
            AddIcon(builder, 31, "download");
            builder.AddMarkupContent(33, " PDF");
            builder.CloseElement();

            builder.AddMarkupContent(34, " ");

            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "neo-ai-insight-action-btn");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExport.InvokeAsync(NeoAIInsightExportFormat.Html)));
            AddIcon(builder, 39, "download");
            builder.AddMarkupContent(41, " HTML");
            builder.CloseElement();
        }

        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "type", "button");
        builder.AddAttribute(44, "class", "neo-ai-insight-action-btn is-primary");
        // Blazor leaves a false boolean attribute out of the markup, so the button is enabled
        // whenever IsLoading is false.
        builder.AddAttribute(45, "disabled", IsLoading);
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestAnalysis));
        AddIcon(builder, 47, "arrow-sync");
        builder.AddMarkupContent(49, " ");
        // The label depends only on whether an insight exists, and the click always requests a new
        // analysis either way.
        builder.AddContent(50, Insight is null ? "Generar análisis" : "Regenerar");
        builder.CloseElement();

        builder.CloseElement(); // actions
        builder.CloseElement(); // header

        // Loading wins over everything else, so an existing insight is hidden while a regeneration
        // is in progress.
        if (IsLoading)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "neo-ai-insight-loading");
            AddIcon(builder, 53, "clock");
            builder.AddMarkupContent(55, " ");
            builder.AddMarkupContent(56, "<span>Analizando datos…</span>");
            builder.CloseElement();
        }
        else if (Insight is null)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "neo-ai-insight-empty");
            AddIcon(builder, 59, "info");
            builder.AddMarkupContent(61, " ");
            builder.AddMarkupContent(62, "<span>Aún no se ha generado un análisis para esta consulta.</span>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "neo-ai-insight-sections");

            // Blank texts are skipped inside AddSection. The bases 65, 75 and 85 leave ten
            // sequence slots for each section.
            AddSection(builder, 65, "chart-multiple", " Análisis", Insight.Analysis);
            AddSection(builder, 75, "star", " Sugerencia", Insight.Suggestion);
            AddSection(builder, 85, "text-description", " Resumen", Insight.Summary);

            // The property pattern covers both null and empty lists, so no empty tag container is
            // rendered.
            if (Insight.Trends is { Count: > 0 })
            {
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "neo-ai-insight-tags");
                foreach (var trend in Insight.Trends)
                {
                    builder.OpenElement(97, "span");
                    builder.AddAttribute(98, "class", "neo-ai-insight-tag tag-trend");
                    builder.AddAttribute(99, "title", trend.Description);
                    // Any direction other than "up" in any letter case, including null, gets the
                    // down chevron.
                    AddIcon(builder, 100, string.Equals(trend.Direction, "up", StringComparison.OrdinalIgnoreCase) ? "chevron-up" : "chevron-down");
                    builder.AddMarkupContent(102, " ");
                    builder.AddContent(103, trend.Metric);
                    builder.AddContent(104, " ");
                    // The three format sections handle positive, negative and zero values. For
                    // example, 12.34 gives "+12.3", -5 gives "-5.0" and 0 gives "0.0"; the "%" is
                    // appended separately.
                    builder.AddContent(105, trend.ChangePercent.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture));
                    builder.AddContent(106, "%");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (Insight.Outliers is { Count: > 0 })
            {
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "neo-ai-insight-tags");
                foreach (var outlier in Insight.Outliers)
                {
                    builder.OpenElement(109, "span");
                    builder.AddAttribute(110, "class", "neo-ai-insight-tag tag-outlier");
                    builder.AddAttribute(111, "title", outlier.Description);
                    AddIcon(builder, 112, "warning");
                    builder.AddContent(114, " ");
                    builder.AddContent(115, outlier.Label);
                    builder.AddContent(116, ": ");
                    // "0.##" shows at most two decimals and drops trailing zeros: 3.456 gives
                    // "3.46", 3.5 gives "3.5" and 4 gives "4".
                    builder.AddContent(117, outlier.Value.ToString("0.##", CultureInfo.InvariantCulture));
                    builder.AddContent(118, " (esperado ");
                    builder.AddContent(119, outlier.ExpectedValue.ToString("0.##", CultureInfo.InvariantCulture));
                    builder.AddContent(120, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (Insight.Correlations is { Count: > 0 })
            {
                builder.OpenElement(121, "div");
                builder.AddAttribute(122, "class", "neo-ai-insight-tags");
                foreach (var correlation in Insight.Correlations)
                {
                    builder.OpenElement(123, "span");
                    builder.AddAttribute(124, "class", "neo-ai-insight-tag tag-correlation");
                    builder.AddAttribute(125, "title", correlation.Description);
                    AddIcon(builder, 126, "link");
                    builder.AddContent(128, " ");
                    builder.AddContent(129, correlation.MetricA);
                    builder.AddContent(130, " ↔ ");
                    builder.AddContent(131, correlation.MetricB);
                    builder.AddContent(132, " (r=");
                    // Always two decimals, so 0.876 gives "0.88" and -0.5 gives "-0.50".
                    builder.AddContent(133, correlation.Coefficient.ToString("0.00", CultureInfo.InvariantCulture));
                    builder.AddContent(134, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement(); // sections
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence for the component and sequence+1 for its Name parameter. Callers must leave
    /// the next number free.
    /// </summary>
    private static void AddIcon(RenderTreeBuilder builder, int sequence, string name)
    {
        builder.OpenComponent<NeoIcon>(sequence);
        builder.AddComponentParameter(sequence + 1, "Name", name);
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes nothing for null or whitespace text. Otherwise it uses offsets 0 to 9 from the base;
    /// the icon takes +4 and +5. Titles are passed with a leading space to separate them from the
    /// icon.
    /// </summary>
    private static void AddSection(RenderTreeBuilder builder, int sequence, string icon, string title, string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;

        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "neo-ai-insight-section");
        builder.OpenElement(sequence + 2, "span");
        builder.AddAttribute(sequence + 3, "class", "neo-ai-insight-section-title");
        AddIcon(builder, sequence + 4, icon);
        builder.AddContent(sequence + 6, title);
        builder.CloseElement();
        builder.OpenElement(sequence + 8, "p");
        builder.AddContent(sequence + 9, text);
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Only passes QueryId to the host. The panel never sets IsLoading or Insight itself, so it
    /// depends on the host to feed results back.
    /// </summary>
    private Task RequestAnalysis() => OnRequestAnalysis.InvokeAsync(QueryId);

    private async Task ToggleSpeech()
    {
        // The module is imported on the first click and cached in _module, which the later
        // branches and DisposeAsync all depend on.
        if (_module is null)
            _module = await ImportModuleAsync();

        if (_isSpeaking)
        {
            // The stop branch runs before the Insight check, so speech can still be stopped after
            // the host has cleared the insight.
            await _module.InvokeVoidAsync("NeoAIInsightPanel.stop");
            _isSpeaking = false;
            return;
        }

        if (Insight is null)
            return;

        // The reference is created only when speech actually starts. A click that only stops
        // speech never needs one.
        _dotNetRef ??= DotNetObjectReference.Create(this);

        // Non-blank parts are joined with ". ". For example, Analysis "A", Suggestion null and
        // Summary "C" give "A. C".
        var text = string.Join(". ", new[]
            {
                Insight.Analysis,
                Insight.Suggestion,
                Insight.Summary,
            }.Where(s => !string.IsNullOrWhiteSpace(s)));

        // Passes the text, a fixed "es-PE" language tag and the callback reference. The module
        // uses the reference to report the end of speech.
        await _module.InvokeVoidAsync(
            "NeoAIInsightPanel.speak",
            text,
            "es-PE",
            _dotNetRef);

        // Set only after the speak call has completed. If that call throws, the panel keeps
        // showing the play state.
        _isSpeaking = true;
    }

    /// <summary>
    /// JS callback when speechSynthesis finishes (or errors). Public for
    /// DotNetObjectReference invocation from the JS module.
    /// </summary>
    [JSInvokable]
    public void OnSpeechEnded()
    {
        // This runs from a JS call rather than a Blazor UI event, so no automatic re-render
        // follows. StateHasChanged is needed to swap the button back to "Leer en voz alta".
        _isSpeaking = false;
        StateHasChanged();
    }

    private async Task<IJSObjectReference> ImportModuleAsync()
    {
        try
        {
            // Tries the app-relative path first. On a JSException it falls back to the path under
            // "_content/SolleVo.UiKit.Blazor/", where a package's static web assets are served.
            return await JS.InvokeAsync<IJSObjectReference>("import", "./js/neo-ai-insight-panel.js");
        }
        catch (JSException)
        {
            return await JS.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/SolleVo.UiKit.Blazor/js/neo-ai-insight-panel.js");
        }
    }

    private string? GetClasses()
    {
        // The base class always comes first. For example, Class "wide" gives "neo-ai-insight-panel
        // wide", and a blank Class leaves only the base class.
        var classes = new List<string> { "neo-ai-insight-panel" };

        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);

        return string.Join(" ", classes);
    }

    #endregion

    #region IAsyncDisposable

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // _module is set only once read-aloud has been used, so a panel that never spoke makes no
        // JS calls on disposal.
        if (_module is not null)
        {
            try
            {
                // Speech is stopped before the module is disposed so it does not outlive the
                // panel. Only JSDisconnectedException is caught; any other failure propagates from
                // DisposeAsync.
                await _module.InvokeVoidAsync("NeoAIInsightPanel.stop");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { /* circuit already gone */ }
        }

        // Released whether or not the module existed, because the null-conditional call handles
        // the never-created case.
        _dotNetRef?.Dispose();
    }

    #endregion
}
