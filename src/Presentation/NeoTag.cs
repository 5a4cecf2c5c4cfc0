/*
 * Renders a tag or chip as a span. Its classes and inline CSS custom properties are recomputed
 * from the parameters on each render. The body is either caller content or an optional icon with
 * primary and secondary text, followed by an optional dismiss button. Colors come from explicit
 * values first, then the Variant keyword, then Appearance. Clicks and Enter or Space presses on
 * the tag go to OnClick; the dismiss button stops its events from reaching the tag and calls
 * OnDismiss, or OnDismissClick when OnDismiss is not bound. Disabled suppresses every callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoTag : ComponentBase
{
    [Parameter] public Appearance Appearance { get; set; } = Appearance.Lightweight;
    [Parameter] public string? Fill { get; set; }
    [Parameter] public string? BackgroundColor { get; set; }
    [Parameter] public string? Color { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? SecondaryText { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public string? Variant { get; set; }
    [Parameter] public string? Size { get; set; }
    [Parameter] public bool Dismissible { get; set; }
    [Parameter] public EventCallback OnDismiss { get; set; }
    [Parameter] public string? DismissLabel { get; set; }
    [Parameter] public bool IsClosable { get; set; }
    [Parameter] public bool IsSelected { get; set; }
    [Parameter] public bool IsInteractive { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? DismissTitle { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnDismissClick { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", TagClass);
        __builder.AddAttribute(2, "style", RootStyle);
        // Blazor omits an attribute whose value is null, so role and tabindex appear only on
        // interactive tags, and a disabled interactive tag keeps its button role but leaves the
        // tab order.
        __builder.AddAttribute(3, "role", IsInteractive ? "button" : null);
        __builder.AddAttribute(4, "tabindex", IsInteractive && !Disabled ? "0" : null);
        __builder.AddAttribute(5, "aria-disabled", Disabled ? "true" : null);
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        __builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // Captured attributes come after the computed ones, so a caller-supplied class, style or
        // role of the same name replaces the computed value.
        __builder.AddMultipleAttributes(8, AdditionalAttributes);

        // ChildContent takes over the whole body: Icon, Text and SecondaryText are then not
        // rendered, though Icon and SecondaryText still add has-icon and has-secondary in
        // TagClass.
        if (ChildContent != null)
        {
            __builder.AddContent(9, ChildContent);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(Icon))
            {
                __builder.OpenElement(10, "span");
                __builder.AddAttribute(11, "class", "neo-tag-icon");
                __builder.AddAttribute(12, "aria-hidden", "true");
                __builder.OpenComponent<NeoIcon>(13);
                __builder.AddComponentParameter(14, "Name", Icon);
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            // The content wrapper exists only when at least one text is non-blank, so an icon-only
            // tag has no empty content span.
            if (!string.IsNullOrWhiteSpace(Text) || !string.IsNullOrWhiteSpace(SecondaryText))
            {
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "neo-tag-content");

                if (!string.IsNullOrWhiteSpace(Text))
                {
                    __builder.OpenElement(17, "span");
                    __builder.AddAttribute(18, "class", "neo-tag-primary");
                    __builder.AddContent(19, Text);
                    __builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(SecondaryText))
                {
                    __builder.OpenElement(20, "span");
                    __builder.AddAttribute(21, "class", "neo-tag-secondary");
                    __builder.AddContent(22, SecondaryText);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
        }

        if (CanDismiss)
        {
            __builder.OpenElement(23, "button");
            __builder.AddAttribute(24, "class", "neo-tag-dismiss");
            __builder.AddAttribute(25, "type", "button");
            __builder.AddAttribute(26, "aria-label", EffectiveDismissLabel);
            // Blazor omits a false bool attribute, so the button is disabled only while the tag
            // is.
            __builder.AddAttribute(27, "disabled", Disabled);
            __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDismissClick));
            // Stopping propagation keeps a click or key press on the dismiss button from reaching
            // the root span's handlers, which would otherwise also fire OnClick.
            __builder.AddEventStopPropagationAttribute(29, "onclick", true);
            __builder.AddEventStopPropagationAttribute(30, "onkeydown", true);
            __builder.AddEventStopPropagationAttribute(31, "onkeyup", true);
            __builder.OpenComponent<NeoIcon>(32);
            __builder.AddComponentParameter(33, "Name", "dismiss");
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Any one of these four shows the dismiss button, so binding OnDismissClick alone is enough,
    /// while binding only OnDismiss does not show it.
    /// </summary>
    private bool CanDismiss => Dismissible || IsClosable || !string.IsNullOrWhiteSpace(DismissTitle) || OnDismissClick.HasDelegate;

    /// <summary>
    /// When Dismissible is false, DismissTitle is used with "Quitar" as the fallback. When it is
    /// true, a non-blank DismissLabel wins; otherwise Text is appended, so Text "Rojo" with no
    /// DismissLabel gives "Quitar Rojo".
    /// </summary>
    private string EffectiveDismissLabel => !Dismissible ? DismissTitle ?? "Quitar" : string.IsNullOrWhiteSpace(DismissLabel) ? string.IsNullOrWhiteSpace(Text) ? "Quitar" : $"Quitar {Text}" : DismissLabel!;

    private string RootStyle
    {
        get
        {
            // Fill is added after the background value, so when both are set the later
            // --neo-tag-bg declaration wins in CSS. For example, BackgroundColor "red", Fill
            // "blue", Style "margin:0;" and the default Appearance give
            // "--neo-tag-bg:red;--neo-tag-bg:blue;margin:0".
            var values = new List<string>();

            if (!string.IsNullOrWhiteSpace(EffectiveBackgroundColor))
                values.Add($"--neo-tag-bg:{EffectiveBackgroundColor}");

            if (!string.IsNullOrWhiteSpace(EffectiveColor))
                values.Add($"--neo-tag-fg:{EffectiveColor}");

            if (!string.IsNullOrWhiteSpace(Fill))
                values.Add($"--neo-tag-bg:{Fill}");

            // Trailing semicolons are trimmed so the join never produces an empty ";;"
            // declaration.
            if (!string.IsNullOrWhiteSpace(Style))
                values.Add(Style.TrimEnd(';'));

            return string.Join(";", values);
        }
    }

    /// <summary>
    /// An explicit BackgroundColor is used as given. Otherwise Variant is normalized ("Needs
    /// Review" becomes "needs-review") and matched against the keywords. An unmatched or missing
    /// Variant falls back to Appearance, which yields null for anything other than Neutral and
    /// Accent.
    /// </summary>
    private string? EffectiveBackgroundColor => BackgroundColor ?? NormalizeClassToken(Variant ?? string.Empty) switch
    {
        "success" or "approved" => "var(--neo-surface-success)",
        "warning" or "pending" => "var(--neo-surface-warning)",
        "blocked" or "error" or "danger" => "var(--neo-surface-error)",
        "info" => "var(--neo-surface-accent)",
        "priority" or "urgent" => "var(--neo-surface-danger)",
        "neutral" => "var(--neo-surface-muted)",
        _ => Appearance switch
        {
            Appearance.Neutral => "var(--neo-surface-muted)",
            Appearance.Accent => "var(--neo-surface-accent)",
            _ => null
        }
    };

    /// <summary>
    /// Mirrors the background mapping with the matching foreground tokens, so one Variant sets both
    /// colors unless Color or BackgroundColor overrides one of them.
    /// </summary>
    private string? EffectiveColor => Color ?? NormalizeClassToken(Variant ?? string.Empty) switch
    {
        "success" or "approved" => "var(--neo-on-surface-success)",
        "warning" or "pending" => "var(--neo-on-surface-warning)",
        "blocked" or "error" or "danger" => "var(--neo-on-surface-error)",
        "info" => "var(--neo-on-surface-accent)",
        "priority" or "urgent" => "var(--neo-on-surface-danger)",
        "neutral" => "var(--neo-text-secondary)",
        _ => Appearance switch
        {
            Appearance.Neutral => "var(--neo-text-secondary)",
            Appearance.Accent => "var(--neo-on-surface-accent)",
            _ => null
        }
    };

    private string TagClass
    {
        get
        {
            // With default parameters this yields "neo-tag appearance-lightweight size-medium";
            // each check below only appends.
            var values = new List<string>
            {
                "neo-tag",
                $"appearance-{NormalizeClassToken(Appearance.ToString())}"
            };

            if (!string.IsNullOrWhiteSpace(Variant))
                values.Add($"variant-{NormalizeClassToken(Variant)}");

            values.Add($"size-{NormalizeSize(Size)}");

            if (!string.IsNullOrWhiteSpace(SecondaryText))
                values.Add("has-secondary");

            if (!string.IsNullOrWhiteSpace(Icon))
                values.Add("has-icon");

            if (CanDismiss)
                values.Add("is-closable");

            if (Dismissible)
                values.Add("is-dismissible");

            if (IsSelected)
                values.Add("is-selected");

            // The interactive class also follows a bound OnClick, while role and tabindex on the
            // root follow IsInteractive alone.
            if (IsInteractive || OnClick.HasDelegate)
                values.Add("is-interactive");

            if (Disabled)
                values.Add("is-disabled");

            if (!string.IsNullOrWhiteSpace(Class))
                values.Add(Class);

            return string.Join(" ", values);
        }
    }

    private async Task HandleClick(MouseEventArgs args)
    {
        if (Disabled)
            return;

        await OnClick.InvokeAsync(args);
    }

    private async Task HandleDismissClick(MouseEventArgs args)
    {
        if (Disabled)
            return;

        // OnDismiss takes precedence: when it is bound, OnDismissClick is not called and the mouse
        // arguments are dropped.
        if (OnDismiss.HasDelegate)
        {
            await OnDismiss.InvokeAsync();
            return;
        }

        await OnDismissClick.InvokeAsync(args);
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (Disabled || !OnClick.HasDelegate)
            return;

        // Enter and Space (key value " ") act as a click, and OnClick receives a fresh
        // MouseEventArgs instead of the keyboard event.
        if (args.Key is "Enter" or " ")
            await OnClick.InvokeAsync(new MouseEventArgs());
    }

    /// <summary>
    /// Trims, lowercases with the invariant culture and turns spaces into hyphens, so " Extra Small
    /// " becomes "extra-small".
    /// </summary>
    private static string NormalizeClassToken(string value) => value.Trim().ToLowerInvariant().Replace(' ', '-');

    /// <summary>
    /// Null means medium. "SM" maps to small, "XS" or "Extra Small" maps to extra-small, and any
    /// other value, such as "large", falls back to medium.
    /// </summary>
    private static string NormalizeSize(string? value) => NormalizeClassToken(value ?? "medium") switch
    {
        "small" or "sm" => "small",
        "extra-small" or "extrasmall" or "xs" => "extra-small",
        _ => "medium"
    };
}
