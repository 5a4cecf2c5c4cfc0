/*
 * Renders a question box with a submit button, optional suggestion chips and at most five history
 * entries, then a status area that shows a processing notice, an error, or a summary, SQL text and
 * a result table. The typed text is kept only in _draftQuestion, which every input event updates.
 * The Enter key, the button, a chip or a history entry all send text through OnSubmit. The
 * component does not answer questions itself: it displays whatever IsProcessing and Result the
 * parent passes back. While IsProcessing is true, the input and button are disabled and every
 * submit path returns early.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SolleVo.UiKit.Blazor.Components.Data;

/// <summary>
/// Entrada de texto libre para preguntas en lenguaje natural sobre los datos.
/// Dispara un callback con la pregunta y muestra opcionalmente un resultado renderizable.
/// </summary>
public class NeoNaturalLanguageQuery : ComponentBase
{
    /// <summary>
    /// Owned by the component, not a parameter, so parent re-renders do not reset it. It is never
    /// cleared after a submit, and choosing a chip or history entry overwrites it.
    /// </summary>
    private string _draftQuestion = "";

    /// <summary>
    /// Texto de placeholder del campo de entrada.
    /// </summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// Evento que se dispara al enviar una pregunta (clic o Enter).
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<string> OnSubmit { get; set; }

    /// <summary>
    /// Resultado actual a renderizar (resumen, SQL y tabla de datos).
    /// </summary>
    [Parameter]
    public NeoQueryResult? Result { get; set; }

    /// <summary>
    /// Indica si la pregunta está siendo procesada.
    /// </summary>
    [Parameter]
    public bool IsProcessing { get; set; }

    /// <summary>
    /// Lista de preguntas sugeridas mostradas como chips.
    /// </summary>
    [Parameter]
    public List<string>? Suggestions { get; set; }

    /// <summary>
    /// Historial reciente de preguntas del usuario.
    /// </summary>
    [Parameter]
    public List<string>? History { get; set; }

    /// <summary>
    /// Clases CSS adicionales.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Estilos inline adicionales.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Descripción accesible del componente.
    /// </summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Atributos adicionales no capturados.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "neo-nlq-input-row");
        builder.OpenComponent<NeoIcon>(6);
        builder.AddComponentParameter(7, "Name", "search");
        builder.AddComponentParameter(8, "Class", "neo-nlq-input-icon");
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n        ");
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "text");
        builder.AddAttribute(12, "class", "neo-nlq-input");
        builder.AddAttribute(13, "placeholder", Placeholder ?? "Pregunta lo que quieras sobre tus datos...");
        // One-way value plus the oninput handler below form a manual two-way binding with
        // _draftQuestion.
        builder.AddAttribute(14, "value", _draftQuestion);
        // Blazor omits a boolean attribute whose value is false, so the input is disabled only
        // while IsProcessing is true.
        builder.AddAttribute(15, "disabled", IsProcessing);
        // Each keystroke stores the text, and the callback re-renders the component, which
        // re-evaluates the button's disabled state below.
        builder.AddAttribute(16, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                _draftQuestion = e.Value?.ToString() ?? "";
            }));
        // Enter is handled in OnKeyDown because the button's disabled state does not stop keyboard
        // submission from the input.
        builder.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n        ");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "neo-nlq-submit-btn");
        // Disabled while processing or while the draft is blank or whitespace; a click cannot
        // reach Submit in those states.
        builder.AddAttribute(22, "disabled", IsProcessing || string.IsNullOrWhiteSpace(_draftQuestion));
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        builder.OpenComponent<NeoIcon>(24);
        // The button icon switches to the clock while the question is being processed.
        builder.AddComponentParameter(25, "Name", IsProcessing ? "clock" : "arrow-sync");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        if (Suggestions is { Count: > 0 })
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "neo-nlq-chip-row");
            foreach (var suggestion in Suggestions)
            {
                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "class", "neo-nlq-chip");
                builder.AddAttribute(31, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitText(suggestion)));
                builder.AddContent(32, suggestion);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (History is { Count: > 0 })
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "neo-nlq-history");
            builder.AddMarkupContent(35, "<span class=\"neo-nlq-history-label\">Recientes:</span>");
            // Take(5) shows the first five entries in the order the caller supplied; the list is
            // not sorted or deduplicated here.
            foreach (var item in History.Take(5))
            {
                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "type", "button");
                builder.AddAttribute(38, "class", "neo-nlq-history-item");
                builder.AddAttribute(39, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitText(item)));
                builder.AddContent(40, item);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Processing takes precedence, so a previous Result stays hidden until IsProcessing
        // becomes false.
        if (IsProcessing)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "neo-nlq-processing");
            builder.OpenComponent<NeoIcon>(43);
            builder.AddComponentParameter(44, "Name", "clock");
            builder.CloseComponent();
            builder.AddMarkupContent(45, "\n            ");
            builder.AddMarkupContent(46, "<span>Interpretando tu pregunta…</span>");
            builder.CloseElement();
        }
        else if (Result != null)
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "neo-nlq-result");
            // A non-blank ErrorMessage replaces the summary, SQL and table; none of them are shown
            // together with an error.
            if (!string.IsNullOrWhiteSpace(Result.ErrorMessage))
            {
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "neo-nlq-result-error");
                builder.OpenComponent<NeoIcon>(51);
                builder.AddComponentParameter(52, "Name", "error");
                builder.CloseComponent();
                builder.AddMarkupContent(53, "\n                    ");
                builder.OpenElement(54, "span");
                builder.AddContent(55, Result.ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Result.Summary))
                {
                    builder.OpenElement(56, "p");
                    builder.AddAttribute(57, "class", "neo-nlq-result-summary");
                    builder.AddContent(58, Result.Summary);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(Result.Sql))
                {
                    builder.OpenElement(59, "pre");
                    builder.AddAttribute(60, "class", "neo-nlq-result-sql");
                    builder.OpenElement(61, "code");
                    builder.AddContent(62, Result.Sql);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The table needs both headers and rows; columns without rows, or rows without
                // columns, render nothing.
                if (Result.Columns is { Count: > 0 } && Result.Rows is { Count: > 0 })
                {
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "neo-nlq-result-table-wrap");
                    builder.OpenElement(65, "table");
                    builder.AddAttribute(66, "class", "neo-nlq-result-table");
                    builder.OpenElement(67, "thead");
                    builder.OpenElement(68, "tr");
                    foreach (var column in Result.Columns)
                    {
                        builder.OpenElement(69, "th");
                        builder.AddContent(70, column);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(71, "\n                            ");
                    builder.OpenElement(72, "tbody");
                    // Cells follow Result.Columns order and are looked up by column name in each
                    // row, so a row without that key renders an empty cell and keys not listed in
                    // Columns are not shown.
                    foreach (var row in Result.Rows)
                    {
                        builder.OpenElement(73, "tr");
                        foreach (var column in Result.Columns)
                        {
                            builder.OpenElement(74, "td");
                            builder.AddContent(75, row.TryGetValue(column, out var cell) ? cell : null);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Repeats the button's blank and processing checks because Enter reaches this method without
    /// going through the button. The draft is sent as typed, untrimmed.
    /// </summary>
    private async Task Submit()
    {
        if (string.IsNullOrWhiteSpace(_draftQuestion) || IsProcessing) return;
        await OnSubmit.InvokeAsync(_draftQuestion);
    }

    /// <summary>
    /// Unlike Submit, there is no blank check, so an empty chip text is still sent. Copying the
    /// text into the draft makes the input show the question that was sent.
    /// </summary>
    private async Task SubmitText(string text)
    {
        if (IsProcessing) return;
        _draftQuestion = text;
        await OnSubmit.InvokeAsync(text);
    }

    /// <summary>
    /// Only the key value "Enter" submits; modifiers are not checked, so Shift+Enter submits as
    /// well, and all other keys are ignored.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
            await Submit();
    }

    /// <summary>
    /// Always includes the base "neo-nlq" class, and appends Class only when it is not blank.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-nlq" };
        if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
        return string.Join(" ", classes);
    }
}
