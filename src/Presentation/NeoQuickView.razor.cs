/*
 * Renders a labelled section that shows either caller-supplied content, a grid of label/value
 * fields, or an empty-state message, in that order of precedence. Each field may carry an icon,
 * resolved either as an image URL or as a named NeoIcon, and may show its value inside a NeoBadge.
 * Image icons that fail to load are remembered and left out of later renders. When custom content
 * is shown, a JavaScript module puts an interaction guard on the content element after render,
 * removes it once the custom content goes away, and is released on disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

public class NeoQuickView : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The Guid suffix gives each instance its own id, so the section's aria-labelledby points at
    /// this instance's h3 even when several quick views share a page.
    /// </summary>
    private readonly string _titleId = $"neo-quick-view-{Guid.NewGuid():N}-title";
    /// <summary>
    /// Holds icon strings whose img raised onerror; later renders skip the img for them, so a
    /// broken image is not requested again on every render.
    /// </summary>
    private readonly HashSet<string> _failedIcons = new(StringComparer.Ordinal);
    private ElementReference _content;
    private IJSObjectReference? _module;
    /// <summary>
    /// True only after setInteractionGuard succeeded on the content element; it stops the guard
    /// from being installed again and tells RemoveCustomContentGuardAsync whether there is anything
    /// to undo.
    /// </summary>
    private bool _customContentGuarded;

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public IReadOnlyList<NeoQuickViewField>? Fields { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public int Columns { get; set; } = 2;
    [Parameter] public RenderFragment? HeaderActions { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Density { get; set; } = "Default";
    [Parameter] public string? EmptyText { get; set; } = "Sin datos.";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var hasTitle = !string.IsNullOrWhiteSpace(Title);
        var hasDescription = !string.IsNullOrWhiteSpace(Description);

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "aria-labelledby", hasTitle ? _titleId : null);
        // Exactly one accessible name is emitted, because Blazor omits attributes whose value is
        // null: the title via aria-labelledby, otherwise the description text, otherwise the fixed
        // fallback label.
        builder.AddAttribute(3, "aria-label", hasTitle ? null : hasDescription ? Description : "Resumen de datos");

        if (hasTitle || hasDescription || HeaderActions is not null)
        {
            builder.OpenElement(4, "header");
            builder.AddAttribute(5, "class", "neo-quick-view-header");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "neo-quick-view-heading");
            if (hasTitle)
            {
                builder.OpenElement(8, "h3");
                builder.AddAttribute(9, "id", _titleId);
                builder.AddAttribute(10, "class", "neo-quick-view-title");
                builder.AddContent(11, Title);
                builder.CloseElement();
            }
            if (hasDescription)
            {
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "class", "neo-quick-view-description");
                builder.AddContent(14, Description);
                builder.CloseElement();
            }
            builder.CloseElement();
            if (HeaderActions is not null)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "neo-quick-view-actions");
                builder.AddContent(17, HeaderActions);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "neo-quick-view-content");
        builder.AddAttribute(20, "aria-disabled", ChildContent is not null ? "true" : null);
        // The captured reference is only valid after render, which is why OnAfterRenderAsync, not
        // BuildRenderTree, hands it to the JS guard.
        builder.AddElementReferenceCapture(21, reference => _content = reference);

        if (ChildContent is not null)
        {
            builder.AddContent(22, ChildContent);
        }
        else if (Fields is { Count: > 0 } fields)
        {
            // Columns is forced into 1..6, so Columns = 0 renders one column and Columns = 9
            // renders six; the result feeds the CSS variable and caps each field's span.
            var columns = Math.Clamp(Columns, 1, 6);
            builder.OpenElement(23, "dl");
            builder.AddAttribute(24, "class", "neo-quick-view-grid");
            builder.AddAttribute(25, "style", $"--neo-quick-view-columns:{columns}");

            foreach (var item in fields)
            {
                var iconUrl = ResolveIconUrl(item.Icon);
                // A field cannot span more columns than the grid has; with columns = 3, Span 5
                // becomes 3 and Span 0 becomes 1.
                var span = Math.Clamp(item.Span, 1, columns);

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", $"neo-quick-view-field span-{span}");
                builder.AddAttribute(28, "style", $"--neo-quick-view-span:{span}");
                builder.OpenElement(29, "dt");
                builder.AddContent(30, item.Label);
                builder.CloseElement();
                builder.AddMarkupContent(31, " ");
                builder.OpenElement(32, "dd");

                if (!string.IsNullOrWhiteSpace(item.Icon))
                {
                    // Example: "/img/a.svg" resolves to itself and renders as an img until it
                    // fails to load; after that, neither branch applies and the field shows no
                    // icon.
                    if (iconUrl is not null && !_failedIcons.Contains(item.Icon))
                    {
                        builder.OpenElement(33, "img");
                        builder.AddAttribute(34, "class", "neo-quick-view-icon");
                        builder.AddAttribute(35, "src", iconUrl);
                        builder.AddAttribute(36, "alt", "");
                        builder.AddAttribute(37, "aria-hidden", "true");
                        // Creating the callback with this as receiver makes the component
                        // re-render after the error, and on that render the icon is found in
                        // _failedIcons and skipped.
                        builder.AddAttribute(38, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, _ =>
                        {
                            _failedIcons.Add(item.Icon!);
                        }));
                        builder.CloseElement();
                    }
                    else if (iconUrl is null && !LooksLikeUrl(item.Icon))
                    {
                        builder.OpenComponent<NeoIcon>(39);
                        builder.AddComponentParameter(40, "Name", item.Icon);
                        builder.AddComponentParameter(41, "Class", "neo-quick-view-icon");
                        builder.CloseComponent();
                    }
                }

                // A badge color on the field switches the value from a plain span to a small
                // NeoBadge; either way an empty value shows as a dash.
                if (item.Badge is { } badgeColor)
                {
                    builder.OpenComponent<NeoBadge>(42);
                    builder.AddComponentParameter(43, "Color", badgeColor);
                    builder.AddComponentParameter(44, "BadgeSize", NeoBadgeSize.Small);
                    builder.AddAttribute(45, "ChildContent", (RenderFragment)(badgeBuilder =>
                    {
                        badgeBuilder.AddContent(46, DisplayValue(item.Value));
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(47, "span");
                    builder.AddAttribute(48, "class", "neo-quick-view-value");
                    builder.AddContent(49, DisplayValue(item.Value));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(50, "p");
            builder.AddAttribute(51, "class", "neo-quick-view-empty");
            builder.AddContent(52, EmptyText);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private static string DisplayValue(string? value)
        => string.IsNullOrWhiteSpace(value) ? "—" : value;

    /// <summary>
    /// A string counts as URL-like when it contains a slash or parses as an absolute URI of any
    /// scheme; this keeps rejected URLs from being passed to NeoIcon as a name.
    /// </summary>
    private static bool LooksLikeUrl(string value) =>
        value.Contains('/') || Uri.TryCreate(value, UriKind.Absolute, out _);

    /// <summary>
    /// Returns the string unchanged when it is usable as an image source, otherwise null. Absolute
    /// URIs pass only with http or https. Protocol-relative values, values with backslashes and
    /// values with whitespace are refused. Anything else passes if it is a path (contains a slash)
    /// or ends in a known image extension, so "logo.png" and "./a/b" pass while "home" returns
    /// null.
    /// </summary>
    private static string? ResolveIconUrl(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;

        // A root-relative path is not taken for an absolute URI, which it is (file:) on Unix.
        if (!value.StartsWith('/') && Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            return uri.Scheme is "http" or "https" ? value : null;
        }

        if (value.StartsWith("//", StringComparison.Ordinal) ||
            value.Contains('\\') ||
            value.Any(char.IsWhiteSpace))
        {
            return null;
        }

        var looksLikeImage = new[] { ".svg", ".png", ".webp", ".jpg", ".jpeg" }
            .Any(extension => value.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
        var isImagePath = value.StartsWith("/", StringComparison.Ordinal) ||
                          value.StartsWith("./", StringComparison.Ordinal) ||
                          value.StartsWith("../", StringComparison.Ordinal) ||
                          value.Contains('/') || looksLikeImage;

        return isImagePath ? value : null;
    }

    private string GetClasses()
    {
        // Density is compared case-insensitively, so "compact" and "COMPACT" both give
        // density-compact; any other value, including null, falls back to density-default.
        var densityClass = string.Equals(Density, "Compact", StringComparison.OrdinalIgnoreCase)
            ? "compact"
            : "default";
        return string.Join(" ", new[] { "neo-quick-view", $"density-{densityClass}", Class }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>
    /// Runs after every render. While ChildContent is present, it imports the module once (cached
    /// in _module) and installs the guard on the content element. It returns early so the removal
    /// branch is not reached in the same pass.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (ChildContent is not null && !_customContentGuarded)
        {
            try
            {
                _module ??= await JS.InvokeAsync<IJSObjectReference>(
                    "import",
                    "./_content/SolleVo.UiKit.Blazor/js/neo-overlay.js");
                await _module.InvokeVoidAsync("setInteractionGuard", _content);
                // Set only after both JS calls succeed, so a failed import or guard call is tried
                // again on the next render.
                _customContentGuarded = true;
            }
            catch (Exception)
            {
                // A quick-view custom body remains usable without the JS guard.
            }
            return;
        }

        // Handles the case where ChildContent was supplied earlier and has since been removed, so
        // the grid or empty text is not left guarded.
        if (ChildContent is null && _customContentGuarded)
        {
            await RemoveCustomContentGuardAsync();
        }
    }

    private async Task RemoveCustomContentGuardAsync()
    {
        // Does nothing when the module was never loaded or no guard is active.
        if (_module is null || !_customContentGuarded) return;

        try
        {
            await _module.InvokeVoidAsync("removeInteractionGuard", _content);
        }
        catch (Exception)
        {
            // Disposal can still finish when the renderer is detached.
        }
        // Cleared even when the JS call threw, so a dead circuit does not leave the component
        // trying to remove the guard again.
        _customContentGuarded = false;
    }

    public async ValueTask DisposeAsync()
    {
        // Removes the guard before disposing the module, because removal needs the module
        // reference to still be usable.
        await RemoveCustomContentGuardAsync();

        if (_module is null) return;
        try
        {
            await _module.DisposeAsync();
        }
        catch (Exception)
        {
            // Disposal can race with circuit teardown; no user state depends on it.
        }
    }
}
