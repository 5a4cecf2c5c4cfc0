/*
 * Renders a section that lists attachment items under an optional header holding the title, the
 * description and a file picker. It stores nothing itself: file picks, download clicks and remove
 * clicks are each handed to the parent through FilesSelected, DownloadRequested and
 * RemoveRequested. BuildRenderTree draws the header, then either an empty message or one article
 * per item, using static helpers to turn an item's status, size, upload time and progress into
 * classes and text. No state is kept here, so the list changes only when the parent passes a new
 * Items after handling a callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Presentation;

/// <summary>
/// Displays a GLPI-style attachment surface with upload affordance and downloadable files.
/// The panel stays storage-agnostic: consumers provide item metadata and handle selected files.
/// </summary>
public class NeoAttachmentPanel : ComponentBase
{
    /// <summary>
    /// Title displayed in the panel header.
    /// </summary>
    [Parameter] public string Title { get; set; } = "Adjuntos";

    /// <summary>
    /// Optional helper text displayed below the title.
    /// </summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Attachment rows displayed by the panel.
    /// </summary>
    [Parameter] public IReadOnlyList<NeoAttachmentItem>? Items { get; set; }

    /// <summary>
    /// Whether the panel header is visible.
    /// </summary>
    [Parameter] public bool ShowHeader { get; set; } = true;

    /// <summary>
    /// Whether upload controls are visible.
    /// </summary>
    [Parameter] public bool ShowUpload { get; set; } = true;

    /// <summary>
    /// Whether row download controls are visible.
    /// </summary>
    [Parameter] public bool ShowDownload { get; set; } = true;

    /// <summary>
    /// Whether row remove controls are visible.
    /// </summary>
    [Parameter] public bool ShowRemove { get; set; } = true;

    /// <summary>
    /// Whether disabled state blocks upload/delete interactions.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Whether the upload input accepts multiple files.
    /// </summary>
    [Parameter] public bool AllowMultiple { get; set; } = true;

    /// <summary>
    /// Maximum files requested from the browser when selecting files.
    /// </summary>
    [Parameter] public int MaxFiles { get; set; } = 10;

    /// <summary>
    /// Accepted browser file types, for example "image/*,.pdf".
    /// </summary>
    [Parameter] public string? Accept { get; set; }

    /// <summary>
    /// Upload action text.
    /// </summary>
    [Parameter] public string UploadText { get; set; } = "Adjuntar";

    /// <summary>
    /// Text displayed when the panel has no attachments.
    /// </summary>
    [Parameter] public string EmptyText { get; set; } = "No hay archivos adjuntos.";

    /// <summary>
    /// Callback fired when one or more browser files are selected.
    /// </summary>
    [Parameter] public EventCallback<IReadOnlyList<IBrowserFile>> FilesSelected { get; set; }

    /// <summary>
    /// Callback fired when a row download is requested.
    /// </summary>
    [Parameter] public EventCallback<NeoAttachmentItem> DownloadRequested { get; set; }

    /// <summary>
    /// Callback fired when a row removal is requested.
    /// </summary>
    [Parameter] public EventCallback<NeoAttachmentItem> RemoveRequested { get; set; }

    /// <summary>
    /// Additional CSS class names appended to the panel root.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Inline CSS appended to the panel root.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Additional HTML attributes applied to the panel root.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// At least one file is always taken, so a MaxFiles of 0 or below still allows a single
    /// file. Files picked past this limit are left out.
    /// </summary>
    private async Task HandleFilesSelected(InputFileChangeEventArgs args)
    {
        // Asks GetMultipleFiles for exactly the number of files the browser reported. That method
        // throws when more files were picked than it was asked for, so passing FileCount avoids
        // the throw, and Take then trims the list. For example, with MaxFiles at 3 and five files
        // picked, the first three are passed on. ToArray turns the result into the IReadOnlyList
        // that the callback expects.
        await FilesSelected.InvokeAsync(args.GetMultipleFiles(args.FileCount).Take(Math.Max(1, MaxFiles)).ToArray());
    }

    /// <summary>
    /// Hands the clicked row's item to the parent. The panel neither changes Items nor tracks the
    /// request.
    /// </summary>
    private async Task DownloadAsync(NeoAttachmentItem item)
    {
        await DownloadRequested.InvokeAsync(item);
    }

    /// <summary>
    /// Hands the clicked row's item to the parent, which must remove it from Items itself for the
    /// row to disappear.
    /// </summary>
    private async Task RemoveAsync(NeoAttachmentItem item)
    {
        await RemoveRequested.InvokeAsync(item);
    }

    /// <summary>
    /// Root classes are the base class, "is-disabled" when Disabled is set, and the caller's Class
    /// when it has visible text.
    /// </summary>
    private string GetClasses()
    {
        var classes = new List<string> { "neo-attachment-panel" };

        if (Disabled)
        {
            classes.Add("is-disabled");
        }

        if (!string.IsNullOrWhiteSpace(Class))
        {
            classes.Add(Class);
        }

        return string.Join(" ", classes);
    }

    /// <summary>
    /// Status modifier from the enum name in lower case; for example, Uploading yields
    /// "status-uploading".
    /// </summary>
    private static string GetItemClasses(NeoAttachmentItem item)
    {
        return $"neo-attachment-panel-item status-{item.Status.ToString().ToLowerInvariant()}";
    }

    /// <summary>
    /// Gives the Spanish label shown in the status chip and used as the progress bar's aria-label.
    /// Any status other than the three listed, Available included, reads "Disponible".
    /// </summary>
    private static string GetStatusText(NeoAttachmentStatus status)
    {
        return status switch
        {
            NeoAttachmentStatus.Uploading => "Cargando",
            NeoAttachmentStatus.Processing => "Procesando",
            NeoAttachmentStatus.Error => "Error",
            _ => "Disponible"
        };
    }

    /// <summary>
    /// A preset UploadedAtText wins whenever it is not null, even if it is blank; the blank case is
    /// then dropped by the check in BuildRenderTree. Otherwise UploadedAt is converted to local
    /// time and formatted with the culture's short "g" pattern. The result is null when both are
    /// missing.
    /// </summary>
    private static string? GetUploadedAtText(NeoAttachmentItem item)
    {
        return item.UploadedAtText ?? item.UploadedAt?.ToLocalTime().ToString("g");
    }

    /// <summary>
    /// An explicit Progress is used when present. Without one, Processing shows a full bar (100)
    /// and every other status shows 0. Clamping keeps the width in range, so 130 becomes 100 and -5
    /// becomes 0.
    /// </summary>
    private static double GetProgress(NeoAttachmentItem item)
    {
        return Math.Clamp(item.Progress ?? (item.Status == NeoAttachmentStatus.Processing ? 100 : 0), 0, 100);
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the TB unit is reached. Negative sizes
    /// are treated as 0, giving "0 B". Tracing some cases: 500 gives "500 B", 1536 gives "1.5 KB",
    /// and 1048576 gives "1 MB", because "0.#" drops a trailing ".0". Formatting uses the current
    /// culture, so the decimal mark can be a comma.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        var value = (double)Math.Max(0, bytes);
        var unitIndex = 0;

        while (value >= 1024 && unitIndex < units.Length - 1)
        {
            value /= 1024;
            unitIndex++;
        }

        // Plain bytes are always whole numbers and print without a pattern. Larger units show at
        // most one decimal place.
        return unitIndex == 0 ? $"{value} {units[unitIndex]}" : $"{value:0.#} {units[unitIndex]}";
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", GetClasses());
        __builder.AddAttribute(2, "style", Style);
        __builder.AddMultipleAttributes(3, AdditionalAttributes);
        // The upload control lives inside the header, so turning off ShowHeader also removes
        // uploading, whatever ShowUpload says.
        if (ShowHeader)
        {
            __builder.OpenElement(4, "header");
            __builder.AddAttribute(5, "class", "neo-attachment-panel-header");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "neo-attachment-panel-heading");
            if (!string.IsNullOrWhiteSpace(Title))
            {
                __builder.OpenElement(8, "h3");
                __builder.AddContent(9, Title);
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Description))
            {
                __builder.OpenElement(10, "p");
                __builder.AddContent(11, Description);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // When Disabled is set, the upload control is left out entirely rather than drawn in a
            // disabled state.
            if (ShowUpload && !Disabled)
            {
                __builder.OpenElement(12, "label");
                __builder.AddAttribute(13, "class", "neo-attachment-panel-upload");
                __builder.OpenComponent<NeoIcon>(14);
                __builder.AddComponentParameter(15, "Name", "document");
                __builder.CloseComponent();
                __builder.AddMarkupContent(16, "\n                    ");
                __builder.OpenElement(17, "span");
                __builder.AddContent(18, UploadText);
                __builder.CloseElement();
                __builder.AddMarkupContent(19, "\n                    ");
                // Placing InputFile inside the label lets a click on the icon or the text open the
                // file picker. "multiple" and "accept" reach the input element as extra
                // attributes.
                __builder.OpenComponent<InputFile>(20);
                __builder.AddComponentParameter(21, "class", "neo-attachment-panel-file-input");
                __builder.AddComponentParameter(22, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFilesSelected));
                __builder.AddComponentParameter(23, "multiple", AllowMultiple);
                __builder.AddComponentParameter(24, "accept", Accept);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // Both a null Items and an empty one show the same empty message with EmptyText.
        if (Items == null || Items.Count == 0)
        {
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "neo-attachment-panel-empty");
            __builder.OpenComponent<NeoIcon>(27);
            __builder.AddComponentParameter(28, "Name", "document");
            __builder.CloseComponent();
            __builder.AddMarkupContent(29, "\n            ");
            __builder.OpenElement(30, "span");
            __builder.AddContent(31, EmptyText);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "neo-attachment-panel-list");
            __builder.AddAttribute(34, "role", "list");
            // Each iteration has its own item variable, so the download and remove lambdas below
            // report their own row. Rows carry no key, so Blazor diffs them by position.
            foreach (var item in Items)
            {
                __builder.OpenElement(35, "article");
                __builder.AddAttribute(36, "class", GetItemClasses(item));
                __builder.AddAttribute(37, "role", "listitem");
                __builder.OpenElement(38, "div");
                __builder.AddAttribute(39, "class", "neo-attachment-panel-file-icon");
                __builder.AddAttribute(40, "aria-hidden", "true");
                __builder.OpenComponent<NeoIcon>(41);
                __builder.AddComponentParameter(42, "Name", "document");
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(43, "\n                    ");
                __builder.OpenElement(44, "div");
                __builder.AddAttribute(45, "class", "neo-attachment-panel-file-copy");
                __builder.OpenElement(46, "strong");
                __builder.AddAttribute(47, "title", item.Name);
                __builder.AddContent(48, item.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(49, "\n                        ");
                __builder.OpenElement(50, "div");
                __builder.AddAttribute(51, "class", "neo-attachment-panel-file-meta");
                if (!string.IsNullOrWhiteSpace(item.ContentType))
                {
                    __builder.OpenElement(52, "span");
                    __builder.AddContent(53, item.ContentType);
                    __builder.CloseElement();
                }
                __builder.OpenElement(54, "span");
                __builder.AddContent(55, FormatSize(item.SizeBytes));
                __builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(item.UploadedBy))
                {
                    __builder.OpenElement(56, "span");
                    __builder.AddContent(57, item.UploadedBy);
                    __builder.CloseElement();
                }
                // Leaves the date span out when neither a preset text nor an UploadedAt value
                // gives visible text.
                if (!string.IsNullOrWhiteSpace(GetUploadedAtText(item)))
                {
                    __builder.OpenElement(58, "span");
                    __builder.AddContent(59, GetUploadedAtText(item));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // The progress bar appears only while an item is Uploading or Processing. Its
                // width comes from GetProgress, so a progress of 42.5 gives "width:42.5%".
                if (item.Status is NeoAttachmentStatus.Uploading or NeoAttachmentStatus.Processing)
                {
                    __builder.OpenElement(60, "div");
                    __builder.AddAttribute(61, "class", "neo-attachment-panel-progress");
                    __builder.AddAttribute(62, "aria-label", GetStatusText(item.Status));
                    __builder.OpenElement(63, "span");
                    // Written invariant: a comma decimal separator would be rejected by CSS.
                    __builder.AddAttribute(64, "style", FormattableString.Invariant($"width:{GetProgress(item)}%"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The error text is shown only for the Error status, and only when a message
                // exists. Its alert role lets assistive tools announce it.
                if (item.Status == NeoAttachmentStatus.Error && !string.IsNullOrWhiteSpace(item.ErrorMessage))
                {
                    __builder.OpenElement(65, "span");
                    __builder.AddAttribute(66, "class", "neo-attachment-panel-error");
                    __builder.AddAttribute(67, "role", "alert");
                    __builder.AddContent(68, item.ErrorMessage);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(69, "\n                    ");
                __builder.OpenElement(70, "div");
                __builder.AddAttribute(71, "class", "neo-attachment-panel-actions");
                __builder.OpenElement(72, "span");
                __builder.AddAttribute(73, "class", "neo-attachment-panel-status");
                __builder.AddContent(74, GetStatusText(item.Status));
                __builder.CloseElement();
                // Download needs three things at once: the panel switch, the item's CanDownload
                // flag and the Available status. Disabled is not consulted here, so downloads stay
                // offered on a disabled panel.
                if (ShowDownload && item.CanDownload && item.Status == NeoAttachmentStatus.Available)
                {
                    __builder.OpenElement(75, "button");
                    __builder.AddAttribute(76, "type", "button");
                    __builder.AddAttribute(77, "class", "neo-attachment-panel-action");
                    __builder.AddAttribute(78, "title", "Descargar " + item.Name);
                    __builder.AddAttribute(79, "aria-label", "Descargar " + item.Name);
                    __builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAsync(item)));
                    __builder.OpenComponent<NeoIcon>(81);
                    __builder.AddComponentParameter(82, "Name", "download");
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                // Remove needs the panel switch, the item's CanRemove flag and a panel that is not
                // Disabled. The item's status is not checked, so rows that are still uploading or
                // that failed can also be removed.
                if (ShowRemove && item.CanRemove && !Disabled)
                {
                    __builder.OpenElement(83, "button");
                    __builder.AddAttribute(84, "type", "button");
                    __builder.AddAttribute(85, "class", "neo-attachment-panel-action is-danger");
                    __builder.AddAttribute(86, "title", "Eliminar " + item.Name);
                    __builder.AddAttribute(87, "aria-label", "Eliminar " + item.Name);
                    __builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(item)));
                    __builder.OpenComponent<NeoIcon>(89);
                    __builder.AddComponentParameter(90, "Name", "delete");
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
