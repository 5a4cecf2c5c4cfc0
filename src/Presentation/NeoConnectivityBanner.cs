/*
 * Shows a connectivity notice whose role, live mode, icon, default title and default message all
 * follow the State parameter. The banner is hidden after the user dismisses it, or when State is
 * Online and ShowWhenOnline is off. Dismissal is kept inside the component: the dismiss button
 * sets a flag and then calls OnDismiss. OnParametersSet clears that flag whenever State differs
 * from the last value seen, so a new state brings the banner back. A retry button appears only for
 * Degraded or Offline, and only when a retry handler is bound.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Actions;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoConnectivityBanner : ComponentBase
{
    /// <summary>
    /// Set only by the dismiss button and cleared only when State changes.
    /// </summary>
    private bool _dismissed;
    /// <summary>
    /// Last State seen by OnParametersSet; it starts at the enum's default value.
    /// </summary>
    private ConnectivityState _previousState;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsVisible)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "role", Role);
            builder.AddAttribute(3, "aria-live", LiveMode);
            builder.AddMultipleAttributes(4, AdditionalAttributes);
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "neo-connectivity-banner-icon");
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.OpenComponent<NeoIcon>(8);
            builder.AddComponentParameter(9, "Name", IconName);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n        ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "neo-connectivity-banner-content");
            builder.OpenElement(13, "strong");
            builder.AddContent(14, EffectiveTitle);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n            ");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "neo-connectivity-banner-message");
            builder.AddContent(18, EffectiveMessage);
            builder.CloseElement();
            builder.CloseElement();
            if (LastCheckedAt.HasValue)
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "neo-connectivity-banner-checked");
                builder.AddContent(21, "Verificado ");
                // Converted to the time zone of the running process and formatted with the current
                // culture's short time pattern, so only hours and minutes appear.
                builder.AddContent(22, LastCheckedAt.Value.LocalDateTime.ToString("t"));
                builder.CloseElement();
            }
            if ((State == ConnectivityState.Degraded || State == ConnectivityState.Offline) && OnRetry.HasDelegate)
            {
                builder.OpenComponent<NeoButton>(23);
                builder.AddComponentParameter(24, "Variant", "Outline");
                builder.AddComponentParameter(25, "Size", "Small");
                builder.AddComponentParameter(26, "Disabled", RetryDisabled);
                builder.AddComponentParameter(27, "Loading", Retrying);
                // The mouse arguments are dropped, and OnRetry is invoked without a value.
                builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OnRetry.InvokeAsync()));
                builder.AddAttribute(29, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(30, RetryText);
                }));
                builder.CloseComponent();
            }
            if (ShowDismiss)
            {
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "type", "button");
                builder.AddAttribute(33, "class", "neo-connectivity-banner-dismiss");
                builder.AddAttribute(34, "aria-label", "Cerrar aviso de conectividad");
                // Created with this component as receiver, so the banner re-renders once
                // DismissAsync completes and hides itself.
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissAsync));
                builder.OpenComponent<NeoIcon>(36);
                builder.AddComponentParameter(37, "Name", "dismiss");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    [Parameter]
    public ConnectivityState State { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public string? Message { get; set; }

    [Parameter]
    public DateTimeOffset? LastCheckedAt { get; set; }

    [Parameter]
    public bool ShowWhenOnline { get; set; }

    [Parameter]
    public bool ShowDismiss { get; set; }

    [Parameter]
    public string RetryText { get; set; } = "Reintentar";

    [Parameter]
    public bool RetryDisabled { get; set; }

    [Parameter]
    public bool Retrying { get; set; }

    [Parameter]
    public EventCallback OnRetry { get; set; }

    [Parameter]
    public EventCallback OnDismiss { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    private bool IsVisible
    {
        // Any state other than Online shows unless dismissed. Online shows only when
        // ShowWhenOnline is set.
        get => !this._dismissed && (this.State != ConnectivityState.Online || this.ShowWhenOnline);
    }

    private string CssClass
    {
        // Lowercases the enum name and appends Class unchanged. Offline with no Class gives
        // "neo-connectivity-banner state-offline " with a trailing space.
        get => $"neo-connectivity-banner state-{this.State.ToString().ToLowerInvariant()} {this.Class}";
    }

    private string Role
    {
        // Degraded and Offline are announced as alerts; every other state uses the status role
        // with polite announcements.
        get => this.State == ConnectivityState.Degraded || this.State == ConnectivityState.Offline ? "alert" : "status";
    }

    private string LiveMode
    {
        get => this.State == ConnectivityState.Degraded || this.State == ConnectivityState.Offline ? "assertive" : "polite";
    }

    private string IconName
    {
        get
        {
            // Anything other than Online or Recovering, including Offline and Degraded, falls back
            // to the warning icon.
            switch (this.State)
            {
                case ConnectivityState.Online:
                    return "checkmark";
                case ConnectivityState.Recovering:
                    return "arrow-sync";
                default:
                    return "warning";
            }
        }
    }

    private string EffectiveTitle
    {
        get
        {
            // Only a null Title selects the state's default text. An empty string is kept and
            // renders an empty heading.
            if (this.Title != null)
                return this.Title;
            switch (this.State)
            {
                case ConnectivityState.Offline:
                    return "Sin conexión";
                case ConnectivityState.Degraded:
                    return "Conexión inestable";
                case ConnectivityState.Recovering:
                    return "Reconectando";
                default:
                    return "Conexión restablecida";
            }
        }
    }

    private string EffectiveMessage
    {
        get
        {
            // As with the title, only null selects the state's default; any other string, even
            // blank, is shown as given.
            if (this.Message != null)
                return this.Message;
            switch (this.State)
            {
                case ConnectivityState.Offline:
                    return "Algunas acciones no estan disponibles.";
                case ConnectivityState.Degraded:
                    return "Las acciones pueden tardar más de lo habitual.";
                case ConnectivityState.Recovering:
                    return "Estamos recuperando la conexión.";
                default:
                    return "Puedes continuar trabajando.";
            }
        }
    }

    protected override void OnParametersSet()
    {
        // Returning early when State is unchanged keeps a dismissed banner hidden through
        // unrelated parameter updates, such as Retrying toggling.
        if (this._previousState == this.State)
            return;
        this._dismissed = false;
        this._previousState = this.State;
    }

    private async Task DismissAsync()
    {
        // The flag is set before OnDismiss is awaited, so the banner is already hidden when the
        // next render happens.
        this._dismissed = true;
        await this.OnDismiss.InvokeAsync();
    }
}
