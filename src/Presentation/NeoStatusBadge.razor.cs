/*
 * Wraps NeoBadge to display a transaction status. Status picks both the badge color and a default
 * Spanish label, and every other parameter is forwarded unchanged to NeoBadge. A non-blank Text
 * replaces only the label; the color is still driven by Status.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;

namespace SolleVo.UiKit.Blazor.Components.Presentation
{
    public class NeoStatusBadge : ComponentBase
    {
        [Parameter] public NeoTransactionStatus Status { get; set; }
        [Parameter] public string? Text { get; set; }
        [Parameter] public NeoBadgeAppearance Appearance { get; set; } = NeoBadgeAppearance.Tint;
        [Parameter] public NeoBadgeSize BadgeSize { get; set; } = NeoBadgeSize.Medium;
        [Parameter] public NeoBadgeShape Shape { get; set; }
        [Parameter] public RenderFragment? Icon { get; set; }
        [Parameter] public IconPosition IconPosition { get; set; }
        [Parameter] public bool IsInteractive { get; set; } = false;
        [Parameter] public EventCallback Click { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Parameter] public string? Description { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The label reaches NeoBadge as its ChildContent fragment, and DisplayText is read
            // whenever NeoBadge renders that fragment.
            RenderFragment childContent = content => content.AddContent(13, DisplayText);

            builder.OpenComponent<NeoBadge>(0);
            builder.AddComponentParameter(1, "Color", _resolvedColor);
            builder.AddComponentParameter(2, "Appearance", Appearance);
            builder.AddComponentParameter(3, "BadgeSize", BadgeSize);
            builder.AddComponentParameter(4, "Shape", Shape);
            builder.AddComponentParameter(5, "Icon", Icon);
            builder.AddComponentParameter(6, "IconPosition", IconPosition);
            builder.AddComponentParameter(7, "IsInteractive", IsInteractive);
            builder.AddComponentParameter(8, "Click", EventCallback.Factory.Create(this, Click));
            builder.AddComponentParameter(9, "Style", Style);
            // The fixed neo-status-badge class always comes first, ahead of the caller's Class.
            builder.AddComponentParameter(10, "Class", "neo-status-badge " + Class);
            builder.AddComponentParameter(11, "AdditionalAttributes", AdditionalAttributes);
            builder.AddAttribute(12, "ChildContent", childContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Explicit Text wins, even if it disagrees with Status. Otherwise each listed status has
        /// its own label, and any unlisted value shows "Completado", consistent with the Success
        /// color below.
        /// </summary>
        private string DisplayText
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Text))
                    return Text;

                return Status switch
                {
                    NeoTransactionStatus.Completed => "Completado",
                    NeoTransactionStatus.Pending => "Pendiente",
                    NeoTransactionStatus.Failed => "Rechazado",
                    NeoTransactionStatus.Cancelled => "Anulado",
                    NeoTransactionStatus.Processing => "Procesando",
                    _ => "Completado"
                };
            }
        }

        /// <summary>
        /// Each of the five listed statuses maps to its own badge color. The default branch mirrors
        /// Completed, so an unlisted status value looks completed.
        /// </summary>
        private NeoBadgeColor _resolvedColor => Status switch
        {
            NeoTransactionStatus.Completed => NeoBadgeColor.Success,
            NeoTransactionStatus.Pending => NeoBadgeColor.Warning,
            NeoTransactionStatus.Failed => NeoBadgeColor.Danger,
            NeoTransactionStatus.Cancelled => NeoBadgeColor.Cancelled,
            NeoTransactionStatus.Processing => NeoBadgeColor.Info,
            _ => NeoBadgeColor.Success
        };
    }
}
