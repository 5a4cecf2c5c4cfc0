/*
 * Renders the VM console host: an optional toolbar and a content area whose body is chosen from
 * State and ConsoleUrl. A connected state with a URL shows the console in a sandboxed iframe whose
 * allow list comes from AllowClipboard and AllowFullscreen. Offline shows a placeholder, Error
 * shows a message with a retry button, and every other case shows a waiting message. The
 * reconnect, maximize and minimize buttons only raise the matching EventCallback parameters, so
 * the parent owns every state change and must pass back a new State, URL or IsMaximized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Componente para mostrar la consola de una máquina virtual.
/// Soporta múltiples estados y proveedores de consola.
/// </summary>
public class NeoVmConsoleHost : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        // Added after class and style, so a captured class or style attribute replaces the
        // computed value instead of merging with it.
        builder.AddMultipleAttributes(3, AdditionalAttributes);

        // ShowToolbar defaults to true; when false, the content area is the root's only child and
        // the reconnect and window buttons are not rendered at all.
        if (ShowToolbar)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "neo-vmhost-toolbar");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-vmhost-toolbar-start");
            if (!string.IsNullOrWhiteSpace(Title))
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "neo-vmhost-title");
                builder.AddContent(10, Title);
                builder.CloseElement();
            }
            builder.OpenElement(11, "span");
            // Unlike the root's state-{name} class from GetClasses, this badge uses the
            // neo-vmhost-state- prefix; both take the lower-cased enum name.
            builder.AddAttribute(12, "class", $"neo-vmhost-state neo-vmhost-state-{State.ToString().ToLowerInvariant()}");
            builder.AddContent(13, GetStateLabel());
            builder.CloseElement();
            builder.CloseElement();

            // Literal whitespace between the start and end groups, as template markup would
            // produce.
            builder.AddMarkupContent(14, "\n            ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "neo-vmhost-toolbar-end");
            if (ToolbarContent != null)
                builder.AddContent(17, ToolbarContent);

            // Reconnect is offered only when Disconnected or Error; in Error the content area adds
            // its own Reintentar button bound to the same handler, so both are shown.
            if (State is NeoConsoleState.Disconnected or NeoConsoleState.Error)
            {
                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "class", "neo-vmhost-btn");
                // Creating the callback with this as receiver makes the component re-render after
                // OnReconnect completes.
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReconnect));
                builder.AddAttribute(21, "type", "button");
                builder.AddAttribute(22, "title", "Reconectar");
                builder.OpenComponent<NeoIcon>(23);
                builder.AddComponentParameter(24, "Name", "arrow-sync");
                builder.CloseComponent();
                builder.AddContent(25, " Reconectar");
                builder.CloseElement();
            }

            // Maximize and minimize appear together whenever the console is interactive and a URL
            // exists, regardless of State or IsMaximized; the parent decides what each request
            // does.
            if (!IsViewOnly && !string.IsNullOrWhiteSpace(ConsoleUrl))
            {
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "neo-vmhost-btn");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMaximize));
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "title", "Maximizar");
                builder.OpenComponent<NeoIcon>(31);
                builder.AddComponentParameter(32, "Name", "arrow-maximize");
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(33, "\n                    ");

                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "class", "neo-vmhost-btn");
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMinimize));
                builder.AddAttribute(37, "type", "button");
                builder.AddAttribute(38, "title", "Minimizar");
                builder.OpenComponent<NeoIcon>(39);
                builder.AddComponentParameter(40, "Name", "arrow-minimize");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "neo-vmhost-content");

        // Branch order matters: Connected without a URL fails this test and falls through to the
        // final else, which shows Conectado... with the clock icon rather than an iframe.
        if (State == NeoConsoleState.Connected && !string.IsNullOrWhiteSpace(ConsoleUrl))
        {
            builder.OpenElement(43, "iframe");
            builder.AddAttribute(44, "class", "neo-vmhost-iframe");
            builder.AddAttribute(45, "src", ConsoleUrl);
            builder.AddAttribute(46, "width", "100%");
            builder.AddAttribute(47, "height", "100%");
            builder.AddAttribute(48, "frameborder", "0");
            // E.g. with both flags true this yields "clipboard-read; clipboard-write; fullscreen",
            // and with both false an empty allow attribute.
            builder.AddAttribute(49, "allow", GetPermissions());
            builder.AddAttribute(50, "sandbox", "allow-scripts allow-same-origin allow-forms allow-clipboard-read allow-clipboard-write");
            // Only a null Title falls back to the default; a whitespace Title is used as-is here
            // even though the toolbar hides it.
            builder.AddAttribute(51, "title", Title ?? "Consola de VM");
            builder.CloseElement();
        }
        else if (State == NeoConsoleState.Offline)
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "neo-vmhost-placeholder");
            // A caller fragment replaces the whole default offline body, including OfflineTitle
            // and OfflineDescription.
            if (PlaceholderContent != null)
            {
                builder.AddContent(54, PlaceholderContent);
            }
            else
            {
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "neo-vmhost-offline-icon");
                builder.OpenComponent<NeoIcon>(57);
                builder.AddComponentParameter(58, "Name", "desktop");
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(59, "\n                    ");

                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "neo-vmhost-offline-title");
                // OfflineTitle has a Spanish default and is rendered whatever the caller sets,
                // even an empty value.
                builder.AddContent(62, OfflineTitle);
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(OfflineDescription))
                {
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "neo-vmhost-offline-desc");
                    builder.AddContent(65, OfflineDescription);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        else if (State == NeoConsoleState.Error)
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "neo-vmhost-error");

            builder.OpenElement(68, "span");
            builder.OpenComponent<NeoIcon>(69);
            builder.AddComponentParameter(70, "Name", "error");
            builder.CloseComponent();
            builder.AddContent(71, " ");
            // A null ErrorMessage renders no text, leaving only the icon and a space.
            builder.AddContent(72, ErrorMessage);
            builder.CloseElement();

            builder.AddMarkupContent(73, "\n                ");

            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "neo-vmhost-btn");
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReconnect));
            builder.AddAttribute(77, "type", "button");
            builder.AddContent(78, "Reintentar");
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            // Reached by Connecting, Reconnecting, Disconnected and Connected without a URL; the
            // label plus "..." gives e.g. Reconectando..., and an unlisted value gives
            // Desconocido....
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "neo-vmhost-connecting");
            builder.OpenElement(81, "span");
            builder.OpenComponent<NeoIcon>(82);
            builder.AddComponentParameter(83, "Name", "clock");
            builder.CloseComponent();
            builder.AddContent(84, " ");
            builder.AddContent(85, GetStateLabel());
            builder.AddContent(86, "...");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the content area, then the root div opened at the top.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Identificador de la VM.</summary>
    [Parameter] public int VmId { get; set; }
    
    /// <summary>URL de la consola (noVNC).</summary>
    [Parameter] public string? ConsoleUrl { get; set; }
    
    /// <summary>Estado actual de la consola.</summary>
    [Parameter] public NeoConsoleState State { get; set; }
    
    /// <summary>Es modo solo-visualización (no interactivo).</summary>
    [Parameter] public bool IsViewOnly { get; set; }
    
    /// <summary>El componente está maximizado (fullscreen).</summary>
    [Parameter] public bool IsMaximized { get; set; }
    
    /// <summary>Título a mostrar (normalmente el nombre de la VM).</summary>
    [Parameter] public string? Title { get; set; }
    
    [Parameter] public string Description { get; set; }
    
    /// <summary>Descripción cuando está offline.</summary>
    [Parameter] public string? OfflineDescription { get; set; }
    
    /// <summary>Título cuando está offline.</summary>
    [Parameter] public string OfflineTitle { get; set; } = "La máquina está apagada";
    
    /// <summary>Mensaje de error cuando ocurre un fallo.</summary>
    [Parameter] public string? ErrorMessage { get; set; }
    
    /// <summary>Mostrar barra de herramientas.</summary>
    [Parameter] public bool ShowToolbar { get; set; } = true;
    
    /// <summary>Contenido adicional en la barra superior.</summary>
    [Parameter] public RenderFragment? ToolbarContent { get; set; }
    
    /// <summary>Contenido cuando la VM está offline.</summary>
    [Parameter] public RenderFragment? PlaceholderContent { get; set; }
    
    /// <summary>Callback para reconectar la consola.</summary>
    [Parameter] public EventCallback ReconnectRequested { get; set; }
    
    /// <summary>Callback para maximizar el componente.</summary>
    [Parameter] public EventCallback MaximizeRequested { get; set; }
    
    /// <summary>Callback para minimizar el componente.</summary>
    [Parameter] public EventCallback MinimizeRequested { get; set; }
    
    /// <summary>Permitir portapapeles.</summary>
    [Parameter] public bool AllowClipboard { get; set; } = true;
    
    /// <summary>Permitir fullscreen.</summary>
    [Parameter] public bool AllowFullscreen { get; set; } = true;
    
    /// <summary>Estilos CSS inline.</summary>
    [Parameter] public string? Style { get; set; }
    
    /// <summary>Clases CSS adicionales.</summary>
    [Parameter] public string? Class { get; set; }
    
    /// <summary>Atributos HTML adicionales.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Obtiene los permisos del iframe según la configuración.
    /// </summary>
    private string GetPermissions()
    {
        // Builds the iframe allow value as a semicolon-separated feature list, clipboard pair
        // first, then fullscreen.
        var list = new List<string>();
        if (AllowClipboard)
        {
            list.Add("clipboard-read");
            list.Add("clipboard-write");
        }
        if (AllowFullscreen)
        {
            list.Add("fullscreen");
        }
        return string.Join("; ", list);
    }

    /// <summary>
    /// Obtiene la etiqueta de estado.
    /// </summary>
    private string GetStateLabel() => State switch
    {
        NeoConsoleState.Connecting => "Conectando",
        NeoConsoleState.Reconnecting => "Reconectando",
        NeoConsoleState.Connected => "Conectado",
        NeoConsoleState.Disconnected => "Desconectado",
        NeoConsoleState.Offline => "Apagado",
        NeoConsoleState.Error => "Error",
        _ => "Desconocido"
    };

    /// <summary>
    /// Maneja la solicitud de reconexión.
    /// </summary>
    private async Task OnReconnect()
    {
        // Invoking an EventCallback with no delegate assigned completes without doing anything, so
        // a parent that binds nothing simply ignores the click.
        await ReconnectRequested.InvokeAsync();
    }

    /// <summary>
    /// Maneja la solicitud de maximizar.
    /// </summary>
    private async Task OnMaximize()
    {
        // Same pattern as OnReconnect: the click only forwards to MaximizeRequested, and the host
        // never sets IsMaximized itself.
        await MaximizeRequested.InvokeAsync();
    }

    /// <summary>
    /// Maneja la solicitud de minimizar.
    /// </summary>
    private async Task OnMinimize()
    {
        await MinimizeRequested.InvokeAsync();
    }

    /// <summary>
    /// Construye los clases CSS del componente.
    /// </summary>
    private string GetClasses()
    {
        // Builds the root class list in fixed order; e.g. Connected with a URL, toolbar on and
        // Class "wide" gives "neo-vmhost state-connected has-console show-toolbar wide".
        var classes = new List<string> { "neo-vmhost" };
        
        // Always present, so styles can key on the state even when the toolbar is hidden.
        classes.Add($"state-{State.ToString().ToLowerInvariant()}");
        
        if (IsViewOnly)
            classes.Add("is-viewonly");
        
        if (IsMaximized)
            classes.Add("is-maximized");
        
        // Uses the same condition as the iframe branch, so has-console is present exactly when the
        // iframe is rendered.
        if (!string.IsNullOrWhiteSpace(ConsoleUrl) && State == NeoConsoleState.Connected)
            classes.Add("has-console");
        
        if (ShowToolbar)
            classes.Add("show-toolbar");
        
        // Class is appended verbatim, so it may carry several space-separated names.
        if (!string.IsNullOrWhiteSpace(Class))
            classes.Add(Class);
        
        return string.Join(" ", classes);
    }
}
