/*
 * Renders one virtual machine as a clickable Blazor card, building its markup directly with
 * RenderTreeBuilder. Parameters supply identity, status, resources, node and OS details, plus
 * optional render fragments. Computed properties turn these into fallback text, CSS classes and
 * attribute values, which BuildRenderTree writes into a single article element. A click, Enter or
 * Space on the card goes through SelectAsync, which is skipped when the card is read-only. Clicks
 * inside the console preview and the footer stop bubbling there, so using controls in those areas
 * does not select the card.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public class NeoVmCard : ComponentBase
{
    /// <summary>
    /// This identifier is what selection reports: it goes to SelectCommand and to the Selected
    /// callback.
    /// </summary>
    [Parameter]
    public int VmId { get; set; }

    /// <summary>
    /// When set, it is shown as a "VMID n" chip. It is separate from VmId, which is the value
    /// selection reports.
    /// </summary>
    [Parameter]
    public int? ExternalVmid { get; set; }

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public string? OwnerName { get; set; }

    /// <summary>
    /// Drives the default status text as well as the status-* and state-* CSS classes.
    /// </summary>
    [Parameter]
    public NeoVmRuntimeState Status { get; set; }

    /// <summary>
    /// A non-blank value replaces the text that GetDefaultStatusText derives from Status.
    /// </summary>
    [Parameter]
    public string? StatusText { get; set; }

    [Parameter]
    public NeoVmCardRole Role { get; set; } = NeoVmCardRole.Participant;

    [Parameter]
    public int? CpuCores { get; set; }

    [Parameter]
    public int? MemoryGb { get; set; }

    [Parameter]
    public int? DiskGb { get; set; }

    [Parameter]
    public string? NodeDisplayName { get; set; }

    [Parameter]
    public string? NodeLocation { get; set; }

    [Parameter]
    public string? OperatingSystemName { get; set; }

    [Parameter]
    public string? OperatingSystemIconKey { get; set; }

    [Parameter]
    public bool IsSelected { get; set; }

    [Parameter]
    public bool IsReadOnly { get; set; }

    [Parameter]
    public bool IsBusy { get; set; }

    [Parameter]
    public string? BusyText { get; set; }

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public RenderFragment? ActionBar { get; set; }

    [Parameter]
    public RenderFragment? ConsoleContent { get; set; }

    [Parameter]
    public RenderFragment? FooterContent { get; set; }

    /// <summary>
    /// GetClasses lowercases this into a variant-* class, so it must not be null.
    /// </summary>
    [Parameter]
    public string Variant { get; set; } = "Standard";

    [Parameter]
    public bool ShowConsolePreview { get; set; } = true;

    [Parameter]
    public bool ShowHeaderActions { get; set; } = true;

    [Parameter]
    public bool ShowResourceTags { get; set; } = true;

    [Parameter]
    public bool ShowNodeInfo { get; set; } = true;

    /// <summary>
    /// Lowercased into a selection-* class; like Variant, it must not be null.
    /// </summary>
    [Parameter]
    public string SelectionStyle { get; set; } = "Border";

    /// <summary>
    /// Only a value above zero produces an inline min-height on the console section.
    /// </summary>
    [Parameter]
    public double ConsoleMinHeight { get; set; }

    /// <summary>
    /// The code does not enforce this limit. It only exposes it to styles as the
    /// --neo-vm-card-title-lines custom property on the title.
    /// </summary>
    [Parameter]
    public int MaxTitleLines { get; set; } = 1;

    [Parameter]
    public ICommand? SelectCommand { get; set; }

    [Parameter]
    public ICommand? OpenConsoleCommand { get; set; }

    [Parameter]
    public EventCallback<int> Selected { get; set; }

    [Parameter]
    public EventCallback<int> OpenConsoleRequested { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Collects any attributes the caller sets that match no parameter. They are splatted onto the
    /// article after the card's own attributes, so a caller attribute with the same name takes
    /// precedence.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// A null, empty or whitespace Title falls back to a fixed placeholder name.
    /// </summary>
    private string DisplayTitle => string.IsNullOrWhiteSpace(Title) ? "VM sin nombre" : Title;

    private string DisplayStatusText => string.IsNullOrWhiteSpace(StatusText) ? GetDefaultStatusText() : StatusText;

    /// <summary>
    /// Example: with Title "web01", Status Running and no StatusText, this gives "web01, estado
    /// Running".
    /// </summary>
    private string AccessibleName => $"{DisplayTitle}, estado {DisplayStatusText}";

    /// <summary>
    /// True when at least one chip could be drawn; together with ShowResourceTags, it decides
    /// whether the resources block is rendered at all.
    /// </summary>
    private bool HasResourceTags =>
        CpuCores.HasValue || MemoryGb.HasValue || DiskGb.HasValue || ExternalVmid.HasValue || !string.IsNullOrWhiteSpace(NodeLine);

    /// <summary>
    /// Joins whichever node parts are present. For example, "pve1" and "rack2" give "pve1 / rack2",
    /// "pve1" alone gives "pve1", and if neither is present the result is null.
    /// </summary>
    private string? NodeLine => NodeDisplayName switch
    {
        { Length: > 0 } when NodeLocation is { Length: > 0 } => $"{NodeDisplayName} / {NodeLocation}",
        { Length: > 0 } => NodeDisplayName,
        _ when NodeLocation is { Length: > 0 } => NodeLocation,
        _ => null
    };

    /// <summary>
    /// Uses Subtitle when it is non-blank. Otherwise it uses "Owner: name" when OwnerName is set,
    /// and otherwise the Role enum name, such as "Participant".
    /// </summary>
    private string? SubtitleLine =>
        string.IsNullOrWhiteSpace(Subtitle)
            ? string.IsNullOrWhiteSpace(OwnerName) ? Role.ToString() : $"Owner: {OwnerName}"
            : Subtitle;

    /// <summary>
    /// For example, 240 gives "min-height:240px". Zero or a negative value gives null, so no style
    /// attribute is written.
    /// </summary>
    private string? ConsoleStyle =>
        ConsoleMinHeight > 0 ? $"min-height:{ConsoleMinHeight}px" : null;

    /// <summary>
    /// The sequence numbers are fixed constants so the renderer can match frames across renders.
    /// Each conditional block has its own distinct range, so blocks that appear or disappear do not
    /// disturb the others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", GetClasses());
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", "button");
        // A null value omits the attribute, which takes a read-only card out of the keyboard tab
        // order.
        builder.AddAttribute(4, "tabindex", IsReadOnly ? null : "0");
        builder.AddAttribute(5, "aria-label", AccessibleName);
        // Both the click handler and the key handler lead to SelectAsync, so mouse and keyboard
        // selection share one path and the read-only check.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAsync));
        builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDownAsync));
        builder.AddMultipleAttributes(8, AdditionalAttributes!);

        builder.OpenElement(9, "header");
        builder.AddAttribute(10, "class", "neo-vm-card-header");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "neo-vm-card-identity");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "neo-vm-card-os");
        builder.AddAttribute(15, "title", OperatingSystemName);
        builder.AddAttribute(16, "aria-hidden", "true");
        // The glyph is decorative; aria-hidden keeps screen readers on the article's aria-label,
        // and the OS name is available only as a tooltip.
        builder.AddContent(17, GetOsGlyph());
        builder.CloseElement();

        // This literal whitespace keeps the spacing between the icon and the title block that
        // hand-written markup would have.
        builder.AddMarkupContent(18, "\n            ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "neo-vm-card-titleblock");

        builder.OpenElement(21, "h3");
        builder.AddAttribute(22, "class", "neo-vm-card-title");
        // MaxTitleLines reaches the stylesheet as a CSS custom property, so only styles can act on
        // it.
        builder.AddAttribute(23, "style", $"--neo-vm-card-title-lines:{MaxTitleLines};");
        builder.AddContent(24, DisplayTitle);
        builder.CloseElement();

        builder.AddMarkupContent(25, "\n                ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "neo-vm-card-subtitle");
        builder.AddContent(28, SubtitleLine);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(29, "\n        ");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "neo-vm-card-header-end");

        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", GetStatusClass());
        builder.AddContent(34, DisplayStatusText);
        builder.CloseElement();

        // Header actions need both the toggle and a fragment; if either is missing, the wrapper
        // div is skipped entirely.
        if (ShowHeaderActions && HeaderActions is not null)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "neo-vm-card-header-actions");
            builder.AddContent(37, HeaderActions);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        if (ShowResourceTags && HasResourceTags)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "neo-vm-card-resources");
            builder.AddAttribute(40, "aria-label", "Recursos asignados");

            if (CpuCores.HasValue)
            {
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "neo-vm-resource-chip");
                // The number and its unit are added as separate content frames, which renders as
                // "4 vCPU".
                builder.AddContent(43, CpuCores);
                builder.AddContent(44, " vCPU");
                builder.CloseElement();
            }

            if (MemoryGb.HasValue)
            {
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "neo-vm-resource-chip");
                builder.AddContent(47, MemoryGb);
                builder.AddContent(48, " GB RAM");
                builder.CloseElement();
            }

            if (DiskGb.HasValue)
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "neo-vm-resource-chip");
                builder.AddContent(51, DiskGb);
                builder.AddContent(52, " GB Disk");
                builder.CloseElement();
            }

            // The node chip checks ShowNodeInfo separately, so node text can be hidden while the
            // other chips still show.
            if (ShowNodeInfo && !string.IsNullOrWhiteSpace(NodeLine))
            {
                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "neo-vm-resource-chip muted");
                builder.AddContent(55, NodeLine);
                builder.CloseElement();
            }

            if (ExternalVmid.HasValue)
            {
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "neo-vm-resource-chip muted");
                builder.AddContent(58, "VMID ");
                builder.AddContent(59, ExternalVmid);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (ShowConsolePreview && ConsoleContent is not null)
        {
            builder.OpenElement(60, "section");
            builder.AddAttribute(61, "class", "neo-vm-card-console");
            builder.AddAttribute(62, "style", ConsoleStyle);
            // Stops clicks from reaching the article's onclick, so interacting with the console
            // preview does not select the card.
            builder.AddEventStopPropagationAttribute(63, "onclick", true);
            builder.AddContent(64, ConsoleContent);
            builder.CloseElement();
        }

        if (IsBusy)
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "neo-vm-card-busy");
            builder.AddAttribute(67, "role", "status");
            // When BusyText is null, a fixed in-progress message is shown instead.
            builder.AddContent(68, BusyText ?? "Procesando...");
            builder.CloseElement();
        }

        // In read-only mode the action bar is hidden, but FooterContent still renders. The footer
        // exists only when at least one of the two is present.
        bool showActionBar = !IsReadOnly && ActionBar is not null;
        if (FooterContent is not null || showActionBar)
        {
            builder.OpenElement(69, "footer");
            builder.AddAttribute(70, "class", "neo-vm-card-footer");
            // Like the console section, the footer keeps its clicks from bubbling up to card
            // selection.
            builder.AddEventStopPropagationAttribute(71, "onclick", true);

            if (FooterContent is not null)
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "neo-vm-card-footer-content");
                builder.AddContent(74, FooterContent);
                builder.CloseElement();
            }

            if (showActionBar)
            {
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "neo-vm-card-actionbar");
                builder.AddContent(77, ActionBar);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Read-only cards ignore selection completely. Otherwise the command runs only if it reports
    /// CanExecute for VmId, and Selected is raised in every case.
    /// </summary>
    private async Task SelectAsync()
    {
        if (IsReadOnly)
        {
            return;
        }

        // A null command, or a CanExecute result of false, skips Execute but still lets the
        // Selected callback fire below.
        if (SelectCommand?.CanExecute(VmId) == true)
        {
            SelectCommand.Execute(VmId);
        }

        await Selected.InvokeAsync(VmId);
    }

    private async Task HandleKeyDownAsync(KeyboardEventArgs args)
    {
        // Enter and Space act like a click, matching the article's role of button; every other key
        // is ignored.
        if (args.Key is "Enter" or " ")
        {
            await SelectAsync();
        }
    }

    /// <summary>
    /// Example: Running, Participant, "Standard" and "Border" give "neo-vm-card status-running
    /// role-participant variant-standard selection-border". State flags and the caller's Class are
    /// then appended in that order.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string>
        {
            "neo-vm-card",
            $"status-{Status.ToString().ToLowerInvariant()}",
            $"role-{Role.ToString().ToLowerInvariant()}",
            $"variant-{Variant.ToLowerInvariant()}",
            $"selection-{SelectionStyle.ToLowerInvariant()}"
        };

        if (IsSelected)
        {
            classes.Add("is-selected");
        }

        if (IsReadOnly)
        {
            classes.Add("is-readonly");
        }

        if (IsBusy)
        {
            classes.Add("is-busy");
        }

        // The has-console class depends only on ConsoleContent being present, even when
        // ShowConsolePreview hides the console section.
        if (ConsoleContent is not null)
        {
            classes.Add("has-console");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    private string GetStatusClass() => $"neo-vm-status-badge state-{Status.ToString().ToLowerInvariant()}";

    /// <summary>
    /// This is the fallback text used by DisplayStatusText. Any Status value not listed here shows
    /// "Unknown".
    /// </summary>
    private string GetDefaultStatusText() => Status switch
    {
        NeoVmRuntimeState.Creating => "Creando",
        NeoVmRuntimeState.Cloning => "Clonando",
        NeoVmRuntimeState.Running => "Running",
        NeoVmRuntimeState.Stopped => "Stopped",
        NeoVmRuntimeState.Suspended => "Suspendida",
        NeoVmRuntimeState.Provisioning => "Provisioning",
        NeoVmRuntimeState.Ready => "Ready",
        NeoVmRuntimeState.Error => "Error",
        NeoVmRuntimeState.Deleted => "Eliminada",
        NeoVmRuntimeState.NoVm => "Sin VM",
        _ => "Unknown"
    };

    /// <summary>
    /// OperatingSystemIconKey takes priority over OperatingSystemName. Matching is a
    /// case-insensitive substring test, and when neither value is given the key is empty and the
    /// result is "VM".
    /// </summary>
    private string GetOsGlyph()
    {
        string key = OperatingSystemIconKey ?? OperatingSystemName ?? string.Empty;
        key = key.ToLowerInvariant();

        // The first match wins, so the order of these checks decides the glyph. For example,
        // "Windows Server" gives "Win", "Ubuntu 22.04" gives "Ub", and a key that contains both
        // "linux" and "debian" gives "Ln".
        if (key.Contains("win")) return "Win";
        if (key.Contains("ubuntu")) return "Ub";
        if (key.Contains("linux")) return "Ln";
        if (key.Contains("debian")) return "Db";

        return "VM";
    }
}
