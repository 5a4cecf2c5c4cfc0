/*
 * Renders a pager footer for a paged list: a result count and visible range, a page-size select,
 * and previous/next buttons around a windowed row of page numbers with ellipses. It never changes
 * its own page or size. Clicks and selections are checked against the normalised current state and
 * then reported through PageIndexChanged or PageSizeChanged, so the parent has to feed the new
 * PageIndex and PageSize back in. Every displayed number comes from computed properties that
 * repair the inputs: a non-positive page size falls back to the first default option, and the page
 * index is clamped into range. Loading, disabled or empty states block every interaction.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Actions;
using SolleVo.UiKit.Blazor.Components.Inputs;
using SolleVo.UiKit.Blazor.Components.Presentation;
using System.Collections;
using System.Linq.Expressions;

namespace SolleVo.UiKit.Blazor.Components.Data;

    public partial class NeoDataPagerFooter : ComponentBase
    {
        /// <summary>
        /// The first entry doubles as the fallback page size, so reordering this list changes what
        /// a non-positive PageSize becomes.
        /// </summary>
        private static readonly IReadOnlyList<int> DefaultPageSizeOptions = [10, 25, 50, 100];

        [Parameter] public int TotalItems { get; set; }
        /// <summary>
        /// One-based and not trusted as given; all rendering and navigation go through
        /// EffectivePageIndex instead.
        /// </summary>
        [Parameter] public int PageIndex { get; set; } = 1;
        [Parameter] public int PageSize { get; set; } = 10;
        [Parameter] public bool IsLoading { get; set; }
        [Parameter] public bool Disabled { get; set; }

        /// <summary>
        /// Cleaned before use by EffectivePageSizeOptions, so null, zero, negative or duplicate
        /// entries are tolerated.
        /// </summary>
        [Parameter]
        public IReadOnlyList<int> PageSizeOptions { get; set; }
            = DefaultPageSizeOptions;

        [Parameter] public string ItemLabelSingular { get; set; } = "resultado encontrado";
        [Parameter] public string ItemLabelPlural { get; set; } = "resultados encontrados";
        [Parameter] public bool ShowVisibleRange { get; set; } = true;
        [Parameter] public bool ShowPageSummary { get; set; } = true;
        [Parameter] public int MaxVisiblePages { get; set; } = 5;
        [Parameter] public string EmptyText { get; set; } = "No se encontraron resultados";
        [Parameter] public EventCallback<int> PageIndexChanged { get; set; }
        [Parameter] public EventCallback<int> PageSizeChanged { get; set; }
        [Parameter] public string Class { get; set; }

        /// <summary>
        /// Keeps the division in TotalPages away from zero; PageSize 0 or -5 both behave as 10.
        /// </summary>
        private int EffectivePageSize =>
            PageSize <= 0
                ? DefaultPageSizeOptions[0]
                : PageSize;

        /// <summary>
        /// Rounds up so a partial last page counts, e.g. 101 items at 25 per page gives 5 pages;
        /// zero or negative totals still report one page so the clamp below has a valid upper
        /// bound.
        /// </summary>
        private int TotalPages
            => TotalItems > 0
                ? (int)Math.Ceiling(TotalItems / (double)EffectivePageSize)
                : 1;

        /// <summary>
        /// Pulls stale or out-of-range indexes back into 1..TotalPages, for example after the
        /// parent shrinks TotalItems or enlarges the page size without resetting PageIndex.
        /// </summary>
        private int EffectivePageIndex
            => Math.Clamp(PageIndex, 1, TotalPages);

        /// <summary>
        /// One-based position of the first item on the page, e.g. page 3 at 25 per page starts at
        /// 51; zero items yield 0 so the range never reads "1–0".
        /// </summary>
        private int StartItem
            => TotalItems == 0
                ? 0
                : ((EffectivePageIndex - 1) * EffectivePageSize) + 1;

        /// <summary>
        /// Capped by the total so the last page ends on the real count, e.g. page 5 of 101 items at
        /// 25 per page shows 101–101.
        /// </summary>
        private int EndItem
            => Math.Min(EffectivePageIndex * EffectivePageSize, TotalItems);

        /// <summary>
        /// Singular is used only for exactly one item; zero also takes the plural, though the empty
        /// text is shown instead in that case.
        /// </summary>
        private string ItemLabel
            => TotalItems == 1
                ? ItemLabelSingular
                : ItemLabelPlural;

        /// <summary>
        /// Shared gate for the select, every button and both change handlers.
        /// </summary>
        private bool InteractionsDisabled
            => Disabled || IsLoading || TotalItems == 0;

        private IReadOnlyList<int> EffectivePageSizeOptions
        {
            get
            {
                // Drops non-positive and repeated sizes; a null list becomes empty here.
                var options = PageSizeOptions?
                    .Where(size => size > 0)
                    .Distinct()
                    .ToList() ?? [];

                // An empty or fully invalid list falls back to the defaults so the select always
                // has choices.
                if (options.Count == 0)
                    options.AddRange(DefaultPageSizeOptions);

                // Makes sure the select can display the current size even when the parent passed a
                // size that isn't among the options, e.g. options [50, 10] with PageSize 30 become
                // [10, 30, 50].
                if (!options.Contains(EffectivePageSize))
                    options.Add(EffectivePageSize);

                return options
                    .OrderBy(size => size)
                    .ToArray();
            }
        }

        /// <summary>
        /// Null entries from inactive states and a blank Class are filtered out so the attribute
        /// carries no stray spaces.
        /// </summary>
        private string CssClass
            => string.Join(" ", new[]
            {
                "neo-data-pager-footer",
                Disabled ? "is-disabled" : null,
                IsLoading ? "is-loading" : null,
                Class
            }.Where(value => !string.IsNullOrWhiteSpace(value)));

        /// <summary>
        /// Page numbers to render, where null marks an ellipsis; page 1 and the last page are
        /// always kept and a window around the current page fills the middle.
        /// </summary>
        private IReadOnlyList<int?> VisiblePages
        {
            get
            {
                // No buttons at all for an empty result, even though TotalPages reports 1.
                if (TotalItems == 0)
                    return [];

                // The window plus both end pages already covers everything, so no ellipsis is
                // needed; with the default of 5 this holds up to 7 pages.
                if (TotalPages <= MaxWindowPages + 2)
                    return Enumerable.Range(1, TotalPages).Cast<int?>().ToArray();

                var current = EffectivePageIndex;
                var maxWindow = MaxWindowPages;
                // The middle window reaches half pages either side of the current one.
                var half = maxWindow / 2;

                // Kept inside 2..TotalPages-1 because the first and last pages are added
                // separately.
                var start = Math.Max(2, current - half);
                var end = Math.Min(TotalPages - 1, current + half);

                // Near either end the window is pinned to that edge so it keeps its full width
                // instead of shrinking; with 20 pages and a window of 5, pages 1–4 give 1 2 3 4 5
                // … 20 and pages 17–20 give 1 … 16 17 18 19 20.
                if (current <= half + 2)
                {
                    start = 2;
                    end = Math.Min(TotalPages - 1, maxWindow);
                }
                else if (current >= TotalPages - half - 1)
                {
                    start = Math.Max(2, TotalPages - maxWindow + 1);
                    end = TotalPages - 1;
                }

                // Traced for 20 pages at current 10: start 8, end 12, six pages hidden on the left
                // and seven on the right, giving 1 … 8 9 10 11 12 … 20; at current 5 exactly one
                // page (2) is hidden and it is shown instead of a gap.
                var pages = new List<int?> { 1 };
                AddGapOrPage(pages, start - 2);

                for (var page = start; page <= end; page++)
                    pages.Add(page);

                // Pages strictly between the window end and the last page.
                AddGapOrPage(pages, TotalPages - end - 1);
                pages.Add(TotalPages);

                return pages;
            }
        }

        /// <summary>
        /// Hidden pages between the last added page and the next one: none adds nothing, a single
        /// page is shown as itself (a gap would hide no more than the page), more become a gap.
        /// </summary>
        private static void AddGapOrPage(List<int?> pages, int hiddenCount)
        {
            if (hiddenCount <= 0)
                return;

            // The last entry is always a real page number here, since a gap is only added right
            // after page 1 or the window end, so adding one yields the hidden page.
            pages.Add(hiddenCount == 1 ? pages[^1] + 1 : null);
        }

        /// <summary>
        /// Floors the window at 3 so the windowed row always has room around the current page.
        /// </summary>
        private int MaxWindowPages
            => Math.Max(3, MaxVisiblePages);

        private Task PreviousAsync(MouseEventArgs _)
            => GoToPageAsync(EffectivePageIndex - 1);

        private Task NextAsync(MouseEventArgs _)
            => GoToPageAsync(EffectivePageIndex + 1);

        /// <summary>
        /// Out-of-range targets, such as page 0 from Previous on the first page, and the current
        /// page itself are ignored rather than raised.
        /// </summary>
        private Task GoToPageAsync(int page)
        {
            if (InteractionsDisabled || page < 1 || page > TotalPages || page == EffectivePageIndex)
                return Task.CompletedTask;

            return PageIndexChanged.InvokeAsync(page);
        }

        /// <summary>
        /// Rejects a repeat of the current size so selecting it again raises no event; the page
        /// index isn't adjusted here and relies on the parent or the clamp.
        /// </summary>
        private Task OnPageSizeChangedAsync(int pageSize)
        {
            if (InteractionsDisabled || pageSize <= 0 || pageSize == EffectivePageSize)
                return Task.CompletedTask;

            return PageSizeChanged.InvokeAsync(pageSize);
        }

        /// <summary>
        /// Wraps a NeoIcon in a fragment so it can be passed as a button's ChildContent.
        /// </summary>
        private static RenderFragment RenderIcon(string name)
            => builder =>
            {
                builder.OpenComponent<NeoIcon>(0);
                builder.AddComponentParameter(1, "Name", name);
                builder.CloseComponent();
            };

        /// <summary>
        /// Sequence numbers are fixed literals per source position, as Blazor's diffing expects;
        /// keep each one tied to its line when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "footer");
            builder.AddAttribute(1, "class", CssClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "neo-data-pager-footer-summary");
            builder.AddAttribute(4, "aria-live", "polite");
            // Count, range and empty text sit in a polite live region so screen readers announce
            // changes in the results.
            if (TotalItems == 0)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "neo-data-pager-footer-empty");
                builder.AddContent(7, EmptyText);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "neo-data-pager-footer-count");
                builder.AddContent(10, TotalItems);
                builder.AddContent(11, " ");
                builder.AddContent(12, ItemLabel);
                builder.CloseElement();

                // Example: page 2 of 101 items at 25 per page renders "Mostrando 26–50 de 101".
                if (ShowVisibleRange)
                {
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "class", "neo-data-pager-footer-range");
                    builder.AddContent(15, "Mostrando ");
                    builder.AddContent(16, StartItem);
                    builder.AddMarkupContent(17, "–");
                    builder.AddContent(18, EndItem);
                    builder.AddContent(19, " de ");
                    builder.AddContent(20, TotalItems);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n\n    ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "neo-data-pager-footer-page-size");
            builder.AddMarkupContent(24, "<span class=\"neo-data-pager-footer-page-size-label\">Resultados por página</span>\n        ");
            builder.OpenComponent<NeoSelect<int>>(25);
            // Options and value both use the normalised size, so the value is always one of the
            // items.
            builder.AddComponentParameter(26, "Items", EffectivePageSizeOptions);
            builder.AddComponentParameter(27, "Value", EffectivePageSize);
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChangedAsync));
            builder.AddComponentParameter(29, "AriaLabel", "Resultados por página");
            builder.AddComponentParameter(30, "Disabled", InteractionsDisabled);
            builder.AddComponentParameter(31, "Class", "neo-data-pager-footer-select");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n\n    ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "neo-data-pager-footer-navigation-wrap");

            builder.OpenElement(35, "nav");
            builder.AddAttribute(36, "class", "neo-data-pager-footer-navigation");
            builder.AddAttribute(37, "aria-label", "Navegación de páginas");

            builder.OpenComponent<NeoButton>(38);
            builder.AddComponentParameter(39, "Variant", "Subtle");
            builder.AddComponentParameter(40, "Size", "Small");
            builder.AddComponentParameter(41, "Class", "neo-data-pager-footer-nav-button neo-data-pager-footer-previous");
            // Disabled on the first page; GoToPageAsync also rejects page 0 if a click gets
            // through.
            builder.AddComponentParameter(42, "Disabled", InteractionsDisabled || EffectivePageIndex <= 1);
            builder.AddComponentParameter(43, "AriaLabel", "Ir a la página anterior");
            builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousAsync));
            builder.AddComponentParameter(45, "ChildContent", RenderIcon("chevron-left"));
            builder.CloseComponent();
            builder.AddMarkupContent(48, "\n\n            ");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "neo-data-pager-footer-pages");
            // Ellipses are decorative and hidden from assistive tech; page buttons carry their own
            // labels.
            foreach (var page in VisiblePages)
            {
                if (page is not int pageNumber)
                {
                    builder.AddMarkupContent(51, "<span class=\"neo-data-pager-footer-ellipsis\" aria-hidden=\"true\">…</span>");
                    continue;
                }

                // Compared with the clamped index so an out-of-range PageIndex still highlights a
                // real page.
                var isCurrent = pageNumber == EffectivePageIndex;

                builder.OpenComponent<NeoButton>(52);
                builder.AddComponentParameter(53, "Variant", isCurrent ? "Secondary" : "Subtle");
                builder.AddComponentParameter(54, "Size", "Small");
                builder.AddComponentParameter(55, "Class", isCurrent ? "neo-data-pager-footer-page-button is-current" : "neo-data-pager-footer-page-button");
                builder.AddComponentParameter(56, "Disabled", InteractionsDisabled || isCurrent);
                builder.AddComponentParameter(57, "AriaLabel", isCurrent ? $"Página actual, {pageNumber}" : $"Ir a la página {pageNumber}");
                builder.AddComponentParameter(58, "AriaCurrent", isCurrent ? "page" : null);
                // pageNumber is declared inside the loop body, so each click handler captures its
                // own page rather than the last one.
                builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => GoToPageAsync(pageNumber)));
                builder.AddComponentParameter(60, "ChildContent", (RenderFragment)(content => content.AddContent(61, pageNumber)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n\n            ");

            builder.OpenComponent<NeoButton>(63);
            builder.AddComponentParameter(64, "Variant", "Subtle");
            builder.AddComponentParameter(65, "Size", "Small");
            builder.AddComponentParameter(66, "Class", "neo-data-pager-footer-nav-button neo-data-pager-footer-next");
            // Disabled on the last page; with zero items TotalPages is 1, so this also stays
            // disabled.
            builder.AddComponentParameter(67, "Disabled", InteractionsDisabled || EffectivePageIndex >= TotalPages);
            builder.AddComponentParameter(68, "AriaLabel", "Ir a la página siguiente");
            builder.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextAsync));
            builder.AddComponentParameter(70, "ChildContent", RenderIcon("chevron-right"));
            builder.CloseComponent();

            builder.CloseElement();

            // Shown after the navigation inside the same wrapper; hidden for empty results, where
            // "Página 1 de 1" would mislead.
            if (ShowPageSummary && TotalItems > 0)
            {
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "neo-data-pager-footer-page-summary");
                builder.AddMarkupContent(75, "Página ");
                builder.AddContent(76, EffectivePageIndex);
                builder.AddContent(77, " de ");
                builder.AddContent(78, TotalPages);
                builder.CloseElement();
            }

            // Adds a status region with a progress ring while loading; the controls are already
            // disabled through InteractionsDisabled.
            if (IsLoading)
            {
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "neo-data-pager-footer-loading");
                builder.AddAttribute(81, "role", "status");
                builder.AddAttribute(82, "aria-live", "polite");
                builder.OpenComponent<FluentProgressRing>(83);
                builder.AddComponentParameter(84, "Class", "neo-data-pager-footer-progress");
                builder.CloseComponent();
                builder.AddMarkupContent(85, "\n                ");
                builder.AddMarkupContent(86, "<span>Actualizando resultados</span>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
