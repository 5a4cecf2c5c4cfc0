/*
 * Renders each presentation component with the test renderer, sets parameters through builder
 * lambdas, and checks the resulting markup, classes, ARIA attributes and callbacks. Most tests
 * render once, then either click an element or re-render with changed parameters, and assert on
 * the new markup. That way they check that state kept inside a component, such as a dismissed
 * alert or the active carousel slide, survives or resets as intended. Shared setup lives in the
 * base class, and the carousel tests share a helper that builds a three-slide carousel and records
 * every change of the active value.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Tests;

public class PresentationTests : TestBase
{
    /// <summary>
    /// Each case pairs a requested size with the viewBox the chosen icon must have. Sizes 16, 20
    /// and 32 map to themselves, while 18 falls to the 20-pixel variant, so the viewBox is 0 0 20
    /// 20.
    /// </summary>
    [Theory]
    [InlineData("chevron-down", 16, "0 0 16 16")]
    [InlineData("arrow-sync", 18, "0 0 20 20")]
    [InlineData("Person", 32, "0 0 32 32")]
    [InlineData("download", 20, "0 0 20 20")]
    [InlineData("console-keyboard", 20, "0 0 20 20")]
    public void Icon_renders_the_fluent_icon_of_its_key_at_the_nearest_size(string key, int size, string viewBox)
    {
        var cut = Render<NeoIcon>(p => p.Add(x => x.Name, key).Add(x => x.Size, size).Add(x => x.Class, "mi-icono"));
        var svg = cut.Find("svg");
        Assert.Equal(viewBox, svg.GetAttribute("viewBox"));
        Assert.Contains("mi-icono", svg.ClassName);
        // Having at least one path element shows that real icon geometry was emitted, not just an
        // empty svg shell.
        Assert.NotEmpty(svg.QuerySelectorAll("path"));
    }

    [Fact]
    public void Icon_names_itself_takes_colour_and_attributes_and_skips_unknown_keys()
    {
        // Alt, Color and an unmatched attribute are passed together, so one svg shows that all
        // three reach the root element.
        var cut = Render<NeoIcon>(p => p.Add(x => x.Name, "info").Add(x => x.Alt, "Información").Add(x => x.Color, "#c00")
            .AddUnmatched("data-id", "i1"));
        var svg = cut.Find("svg");
        Assert.Equal("Información", svg.GetAttribute("aria-label"));
        Assert.Contains("fill: #c00", svg.GetAttribute("style"));
        Assert.Equal("i1", svg.GetAttribute("data-id"));

        // A name that looks like a path is rendered as an img with that src instead of being
        // looked up as an icon key.
        Assert.Equal("/img/logo.png", Render<NeoIcon>(p => p.Add(x => x.Name, "/img/logo.png")).Find("img").GetAttribute("src"));
        // Both an unknown key and a whitespace-only name must produce no markup at all rather than
        // a placeholder.
        Assert.Empty(Render<NeoIcon>(p => p.Add(x => x.Name, "no-such-icon-anywhere")).Markup.Trim());
        Assert.Empty(Render<NeoIcon>(p => p.Add(x => x.Name, " ")).Markup.Trim());
    }

    [Fact]
    public void Alert_shows_its_intent_icon_and_closes()
    {
        var cut = Render<NeoAlert>(p => p.Add(x => x.Intent, NeoAlertIntent.Error).Add(x => x.Title, "Error").Add(x => x.Message, "No se guardó"));
        // The intent enum value becomes an intent-error class on the element with role alert.
        Assert.Contains("intent-error", cut.Find("[role=alert]").ClassName);
        Assert.Equal("No se guardó", cut.Find(".neo-alert-message").TextContent);
        Assert.NotNull(cut.Find(".neo-alert-icon svg"));
        // Clicking close must remove the whole alert from the markup, with no hidden wrapper left
        // behind.
        cut.Find(".neo-alert-close").Click();
        Assert.Empty(cut.Markup.Trim());
    }

    [Fact]
    public void A_closed_alert_shows_again_when_Visible_returns_and_a_closed_summary_when_new_Errors_arrive()
    {
        var alert = Render<NeoAlert>(p => p.Add(x => x.Message, "Aviso"));
        // After close, re-rendering with Visible false and then true must reset the dismissed
        // state, so the message appears again.
        alert.Find(".neo-alert-close").Click();
        alert.Render(p => p.Add(x => x.Visible, false));
        alert.Render(p => p.Add(x => x.Visible, true));
        Assert.Equal("Aviso", alert.Find(".neo-alert-message").TextContent);

        var summary = Render<NeoValidationSummary>(p => p.Add(x => x.IsDismissible, true).Add(x => x.Errors, ["Falta el nombre"]));
        // The summary is dismissed while it shows one error.
        summary.Find(".neo-validation-summary-dismiss").Click();
        // Passing an equal error list again must keep it hidden, because nothing new arrived.
        summary.Render(p => p.Add(x => x.Errors, ["Falta el nombre"]));
        Assert.Empty(summary.Markup.Trim());
        // A different error list counts as new, so the summary reappears, and the count shows one
        // item.
        summary.Render(p => p.Add(x => x.Errors, ["Falta el correo"]));
        Assert.Equal("1", summary.Find(".neo-validation-summary-count").TextContent);
    }

    [Fact]
    public void Inline_message_renders_a_message_bar_with_its_text()
    {
        var cut = Render<NeoInlineMessage>(p => p.Add(x => x.Intent, MessageIntent.Warning).Add(x => x.Title, "Atención")
            .Add(x => x.Message, "Revise los datos"));
        // The check is on raw markup rather than a selector, so the warning intent class and the
        // text only need to appear somewhere in the rendered message bar.
        Assert.Contains("intent-warning", cut.Markup);
        Assert.Contains("Revise los datos", cut.Markup);
        // Visible false must remove the message bar entirely.
        cut.Render(p => p.Add(x => x.Visible, false));
        Assert.Empty(cut.Markup.Trim());
    }

    [Fact]
    public void Badges_status_badges_and_tags_render_their_state_and_report_clicks()
    {
        var clicks = 0;
        // The badge gets a Click handler but is not interactive yet.
        var badge = Render<NeoBadge>(p => p.Add(x => x.Color, NeoBadgeColor.Success).Add(x => x.Click, () => clicks++).AddChildContent("Activo"));
        badge.Find("span").Click();
        // A click on a non-interactive badge must not call the handler, so the count stays 0.
        Assert.Equal(0, clicks);
        // Once IsInteractive is true, the badge exposes role button and the same click raises the
        // handler once.
        badge.Render(p => p.Add(x => x.IsInteractive, true));
        badge.Find("[role=button]").Click();
        Assert.Equal(1, clicks);

        // The Failed transaction status maps to the label Rechazado and the danger colour class.
        var status = Render<NeoStatusBadge>(p => p.Add(x => x.Status, NeoTransactionStatus.Failed));
        Assert.Equal("Rechazado", status.Find(".neo-badge").TextContent);
        Assert.Contains("color-danger", status.Find(".neo-badge").ClassName);

        var dismissed = 0;
        var tag = Render<NeoTag>(p => p.Add(x => x.Text, "Urgente").Add(x => x.Variant, "urgent").Add(x => x.Dismissible, true)
            .Add(x => x.OnDismiss, () => dismissed++));
        // The dismiss button's accessible name is Quitar followed by the tag text, so each dismiss
        // button in a list is named after its tag.
        Assert.Equal("Quitar Urgente", tag.Find(".neo-tag-dismiss").GetAttribute("aria-label"));
        // The urgent variant is expressed as a CSS custom property pointing at the danger surface
        // token, not as a class.
        Assert.Contains("--neo-tag-bg:var(--neo-surface-danger)", tag.Find(".neo-tag").GetAttribute("style"));
        tag.Find(".neo-tag-dismiss").Click();
        Assert.Equal(1, dismissed);
    }

    [Fact]
    public void Avatar_shows_initials_or_image_and_presence()
    {
        // Initials come from the first two words of the name, upper-cased: ana maría lópez gives
        // AM, and the third word is ignored.
        var cut = Render<NeoAvatar>(p => p.Add(x => x.Name, "ana maría lópez").Add(x => x.Presence, PersonaPresence.DoNotDisturb));
        Assert.Equal("AM", cut.Find(".neo-avatar-initials").TextContent);
        Assert.Contains("presence-do-not-disturb", cut.Find(".neo-avatar").ClassName);
        // The presence badge label uses the enum member name as is, DoNotDisturb, while the class
        // uses its kebab-case form.
        Assert.Equal("Presence: DoNotDisturb", cut.Find(".neo-avatar-badge").GetAttribute("aria-label"));

        // Without a Presence value no badge is rendered, and CustomSize becomes a pixel size in an
        // inline custom property.
        var plain = Render<NeoAvatar>(p => p.Add(x => x.ImageUrl, "/a.png").Add(x => x.CustomSize, 48));
        Assert.Empty(plain.FindAll(".neo-avatar-badge"));
        Assert.Equal("/a.png", plain.Find("img").GetAttribute("src"));
        Assert.Equal("--neo-avatar-size:48px", plain.Find(".neo-avatar").GetAttribute("style"));
    }

    [Theory]
    [InlineData(AvatarGroupOverflowIndicator.Plus, "+2")]
    [InlineData(AvatarGroupOverflowIndicator.Count, "2")]
    public void Avatar_group_cuts_off_at_max_and_shows_the_overflow(AvatarGroupOverflowIndicator indicator, string text)
    {
        // Five items with MaxAvatars 3 leave three avatars shown and two in the overflow. The Plus
        // indicator writes +2, and Count writes just 2.
        var items = Enumerable.Range(1, 5).Select(i => new NeoAvatarGroupItem { Name = $"Persona {i}" }).ToList();
        var cut = Render<NeoAvatarGroup>(p => p.Add(x => x.Items, items).Add(x => x.MaxAvatars, 3).Add(x => x.OverflowIndicator, indicator));
        Assert.Equal(3, cut.FindAll(".neo-avatar").Count);
        Assert.Equal(text, cut.Find(".neo-avatar-group-overflow").TextContent);
    }

    [Fact]
    public void Avatar_group_defaults_to_the_plus_indicator()
    {
        // Three items with MaxAvatars 2 overflow by one; with no indicator set, the text is +1,
        // which shows that Plus is the default.
        var items = Enumerable.Range(1, 3).Select(i => new NeoAvatarGroupItem { Name = $"P {i}" }).ToList();
        Assert.Equal("+1", Render<NeoAvatarGroup>(p => p.Add(x => x.Items, items).Add(x => x.MaxAvatars, 2))
            .Find(".neo-avatar-group-overflow").TextContent);
    }

    [Theory]
    [InlineData(DataViewState.Loading, "state-loading", "neo-skeleton")]
    [InlineData(DataViewState.Empty, "state-empty", "neo-empty-state")]
    [InlineData(DataViewState.Error, "state-error", "neo-data-state-trace")]
    [InlineData(DataViewState.Forbidden, "state-forbidden", "neo-inline-message")]
    [InlineData(DataViewState.Ready, "state-content", "fila")]
    public void Data_state_host_renders_the_block_of_its_state(DataViewState state, string hostClass, string blockClass)
    {
        // Every case passes the same trace id, items and template. Only the view state changes
        // which block appears, and the template output is expected only in Ready.
        var cut = Render<NeoDataStateHost<string>>(p => p.Add(x => x.ViewState, state).Add(x => x.TraceId, "T-1")
            .Add(x => x.Items, ["a", "b"])
            .Add(x => x.ContentTemplate, items => b =>
            {
                // The template writes one paragraph with class fila per item, which the Ready case
                // looks for.
                foreach (var item in items)
                {
                    b.OpenElement(0, "p");
                    b.AddAttribute(1, "class", "fila");
                    b.AddContent(2, item);
                    b.CloseElement();
                }
            }));
        var host = cut.Find(".neo-data-state-host");
        Assert.Contains(hostClass, host.ClassName);
        Assert.NotEmpty(cut.FindAll("." + blockClass));
        // Error and Forbidden are announced with role alert, and every other state uses role
        // status.
        Assert.Equal(state is DataViewState.Error or DataViewState.Forbidden ? "alert" : "status", host.GetAttribute("role"));
        // aria-busy is true only while loading and false in every other state.
        Assert.Equal(state == DataViewState.Loading ? "true" : "false", host.GetAttribute("aria-busy"));
    }

    /// <summary>
    /// Variation is (value − previous) / previous: (120 − 100) / 100 gives +20.0% and (80 − 100) /
    /// 100 gives −20.0%. RedDown flips which direction counts as good. A previous value of 0 gives
    /// the no-data text and a stable trend instead of a division by zero.
    /// </summary>
    [Theory]
    [InlineData(120, 100, "GreenUp", "+20.0% vs periodo anterior", "trend-good")]
    [InlineData(120, 100, "RedDown", "+20.0% vs periodo anterior", "trend-bad")]
    [InlineData(80, 100, "GreenUp", "-20.0% vs periodo anterior", "trend-bad")]
    [InlineData(50, 0, "GreenUp", "Sin dato del periodo anterior", "trend-stable")]
    public void Kpi_card_reports_the_variation_and_its_trend(double value, double previous, string trend, string text, string trendClass)
    {
        var cut = Render<NeoKpiCard>(p => p.Add(x => x.Title, "Ventas").Add(x => x.Value, value).Add(x => x.PreviousValue, previous)
            .Add(x => x.TrendColor, trend).Add(x => x.Format, "C"));
        // The expected value is S/ followed by the number as the test culture prints it, so 120
        // must render as S/ 120 with no decimals.
        Assert.Equal("S/ " + value, cut.Find(".neo-kpi-card-value").TextContent);
        var variation = cut.Find(".neo-kpi-card-variation");
        Assert.Equal(text, variation.TextContent);
        Assert.Contains(trendClass, variation.ClassName);
    }

    [Fact]
    public void Kpi_card_shows_target_status_sparkline_and_click()
    {
        var clicks = 0;
        // A value of 90 against a target of 100 is 90.0% of the goal, which the card classes as
        // warning.
        var cut = Render<NeoKpiCard>(p => p.Add(x => x.Title, "Cobranza").Add(x => x.Value, 90).Add(x => x.TargetValue, 100)
            .Add(x => x.SparklineData, [1, 3, 2]).Add(x => x.IconKey, "arrow-sync").Add(x => x.OnClick, () => clicks++));
        Assert.Contains("status-warning", cut.Find(".neo-kpi-card-target").ClassName);
        Assert.Contains("90.0% de meta", cut.Find(".neo-kpi-card-target").TextContent);
        // The sparkline's accessible label lists the raw data points in order, joined by commas.
        Assert.Equal("Tendencia: 1, 3, 2", cut.Find(".neo-kpi-card-sparkline svg").GetAttribute("aria-label"));
        // Setting OnClick makes the card itself expose role button; one click raises it once.
        cut.Find("[role=button]").Click();
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void Stat_summary_cards_and_sparkline_render_their_figures()
    {
        var stat = Render<NeoStatCard>(p => p.Add(x => x.Title, "Pedidos").Add(x => x.Value, "128").Add(x => x.DeltaText, "+4")
            .Add(x => x.DeltaDirection, NeoDeltaDirection.Up));
        Assert.Equal("128", stat.Find(".neo-stat-card-value").TextContent);
        Assert.Contains("delta-up", stat.Find(".neo-stat-card").ClassName);
        // In the loading state the value element is not rendered at all.
        stat.Render(p => p.Add(x => x.IsLoading, true));
        Assert.Empty(stat.FindAll(".neo-stat-card-value"));

        var summary = Render<NeoSummaryCard>(p => p.Add(x => x.Title, "Caja").Add(x => x.Value, "S/ 1,200").Add(x => x.DeltaText, "+5%"));
        // The summary card shows its delta text inside a badge.
        Assert.Equal("+5%", summary.Find(".neo-badge").TextContent);

        // With data 2 and 4 in a 20-pixel-high box, the smaller value gets a 1-pixel bar and the
        // larger a 16-pixel bar, so the tallest bar does not fill the whole height.
        var bars = Render<NeoSparkline>(p => p.Add(x => x.Data, [2, 4]).Add(x => x.Type, NeoSparklineType.Bar).Add(x => x.Width, 100).Add(x => x.Height, 20));
        Assert.Equal(["1", "16"], bars.FindAll("rect").Select(r => r.GetAttribute("height")));
        // Three equal values have no range, so every point sits at y 10, half of the height 20.
        // The x positions are spread evenly as 0, 50 and 100 across the width of 100.
        var line = Render<NeoSparkline>(p => p.Add(x => x.Data, [5, 5, 5]).Add(x => x.Width, 100).Add(x => x.Height, 20));
        Assert.Equal("0,10 50,10 100,10", line.Find("polyline").GetAttribute("points"));
    }

    [Fact]
    public void Approval_chain_marks_each_step_and_the_current_one()
    {
        // The first step is approved with a timestamp and a comment, and the second is pending, so
        // both status styles and the comment can be checked.
        var steps = new List<NeoApprovalStep>
        {
            new() { Role = "Jefe", User = "Ana", Status = NeoApprovalStepStatus.Approved, Timestamp = new DateTime(2024, 3, 5, 14, 7, 0), Comment = "Conforme" },
            new() { Role = "Gerencia", Status = NeoApprovalStepStatus.Pending },
        };
        // CurrentStep is a zero-based index, so 1 marks the second step as current.
        var cut = Render<NeoApprovalChain>(p => p.Add(x => x.Steps, steps).Add(x => x.CurrentStep, 1));
        var items = cut.FindAll("[role=listitem]");
        Assert.Contains("status-approved", items[0].ClassName);
        Assert.Contains("is-current", items[1].ClassName);
        Assert.Equal(["Aprobado", "Pendiente"], cut.FindAll(".neo-approval-chain-status-badge").Select(x => x.TextContent));
        // The comment is shown wrapped in double quotes.
        Assert.Equal("\"Conforme\"", cut.Find(".neo-approval-chain-comment").TextContent);
        // Connectors sit between steps, so two steps give exactly one.
        Assert.Single(cut.FindAll(".neo-approval-chain-connector"));
        // An empty step list shows a Sin pasos message instead of an empty list.
        Assert.Contains("Sin pasos", Render<NeoApprovalChain>(p => p.Add(x => x.Steps, [])).Markup);
    }

    [Theory]
    [InlineData(NeoAuditPanelVariant.Timeline, true)]
    [InlineData(NeoAuditPanelVariant.Compact, false)]
    public void Audit_panel_lists_entries_with_changes_except_in_compact(NeoAuditPanelVariant variant, bool showsDetail)
    {
        var entries = new List<NeoAuditEntry>
        {
            new() { Action = NeoAuditAction.Updated, UserName = "Ana", TimestampText = "hoy", Description = "Cambio de precio",
                Changes = [new() { FieldName = "Precio", OldValue = "10", NewValue = "12" }] },
        };
        // The same single Updated entry is rendered in both variants. Its title and tone must not
        // depend on the variant.
        var cut = Render<NeoAuditPanel>(p => p.Add(x => x.Title, "Auditoría").Add(x => x.Items, entries).Add(x => x.Variant, variant));
        Assert.Equal("Actualizó", cut.Find(".neo-audit-entry-title strong").TextContent);
        // The Updated action maps to the label Actualizó and the info tone.
        Assert.Contains("tone-info", cut.Find(".neo-audit-entry").ClassName);
        // The compact variant drops both the field-level changes and the description, and the
        // timeline variant keeps both.
        Assert.Equal(showsDetail, cut.FindAll(".neo-audit-change-new").Any());
        Assert.Equal(showsDetail, cut.FindAll(".neo-audit-entry-description").Any());
        // Rendering with no parameters must fall back to the no-entries message.
        Assert.Contains("No se registran", Render<NeoAuditPanel>().Markup);
    }

    [Fact]
    public void Compliance_panel_counts_checks_by_status()
    {
        var checks = new List<NeoComplianceCheck>
        {
            new() { CheckName = "RUC válido", Status = NeoComplianceStatus.Passed },
            new() { CheckName = "Contrato firmado", Status = NeoComplianceStatus.Failed, Comment = "Falta firma" },
            new() { CheckName = "Póliza", Status = NeoComplianceStatus.Passed },
        };
        // Two checks passed and one failed, so the four summary counters read 2, 1, 0 and 0, and
        // each row's pill shows its own status label.
        var cut = Render<NeoCompliancePanel>(p => p.Add(x => x.Title, "Cumplimiento").Add(x => x.Items, checks));
        Assert.Equal(["2", "1", "0", "0"], cut.FindAll(".neo-compliance-summary-count").Select(x => x.TextContent));
        Assert.Equal(["Cumple", "Incumple", "Cumple"], cut.FindAll(".neo-compliance-status-pill").Select(x => x.TextContent));
        // A check that has a Comment shows it in its own comment element.
        Assert.Equal("Falta firma", cut.Find(".neo-compliance-comment span").TextContent);
    }

    [Fact]
    public void Attachment_panel_offers_download_and_remove_by_status()
    {
        NeoAttachmentItem? downloaded = null, removed = null;
        var items = new List<NeoAttachmentItem>
        {
            new() { Name = "contrato.pdf", SizeBytes = 1536, Status = NeoAttachmentStatus.Available },
            new() { Name = "foto.jpg", SizeBytes = 512, Status = NeoAttachmentStatus.Uploading, Progress = 40 },
        };
        // The download and remove callbacks store the item they receive, so the assertions can
        // tell which row raised each one.
        var cut = Render<NeoAttachmentPanel>(p => p.Add(x => x.Items, items)
            .Add(x => x.DownloadRequested, i => downloaded = i).Add(x => x.RemoveRequested, i => removed = i));
        // Sizes are scaled by 1024: 1536 bytes gives 1.5 KB, and 512 stays in bytes as 512 B.
        Assert.Equal(["1.5 KB", "512 B"], cut.FindAll(".neo-attachment-panel-file-meta span").Select(x => x.TextContent));
        Assert.Equal("width:40%", cut.Find(".neo-attachment-panel-progress span").GetAttribute("style"));
        // Only the Available file offers a download button; the uploading file shows progress and
        // a remove button instead.
        Assert.Single(cut.FindAll("[aria-label^=Descargar]"));
        cut.Find("[aria-label='Descargar contrato.pdf']").Click();
        cut.Find("[aria-label='Eliminar foto.jpg']").Click();
        Assert.Equal(("contrato.pdf", "foto.jpg"), (downloaded?.Name, removed?.Name));
        Assert.NotNull(cut.Find("input[type=file]"));

        // Disabled removes every remove button and the file input, so no files can be changed.
        cut.Render(p => p.Add(x => x.Disabled, true));
        Assert.Empty(cut.FindAll("[aria-label^=Eliminar]"));
        Assert.Empty(cut.FindAll("input[type=file]"));
    }

    [Fact]
    public async Task Attachment_panel_takes_at_most_MaxFiles_and_writes_the_progress_width_invariant()
    {
        // Set inside an async test, so the culture does not leak to other tests.
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        IReadOnlyList<IBrowserFile>? picked = null;
        var cut = Render<NeoAttachmentPanel>(p => p.Add(x => x.MaxFiles, 2).Add(x => x.FilesSelected, f => picked = f)
            .Add(x => x.Items, [new NeoAttachmentItem { Name = "a.pdf", Status = NeoAttachmentStatus.Uploading, Progress = 12.5 }]));
        // Under es-ES the number 12.5 would print as 12,5; the expected width:12.5% shows the
        // style is written with invariant formatting.
        Assert.Equal("width:12.5%", cut.Find(".neo-attachment-panel-progress span").GetAttribute("style"));

        // Three files are uploaded through the InputFile component inside the renderer's
        // dispatcher, so the selection handler runs as it would in the browser.
        await cut.InvokeAsync(() => cut.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromText("1", "1.txt"), InputFileContent.CreateFromText("2", "2.txt"), InputFileContent.CreateFromText("3", "3.txt")));
        // With MaxFiles 2, only the first two files in upload order reach FilesSelected, and the
        // third is dropped.
        Assert.Equal(["1.txt", "2.txt"], picked!.Select(f => f.Name));
    }

    /// <summary>
    /// Builds a carousel with slides uno, dos and tres, each titled Slide plus its value. Every
    /// ActiveValueChanged call is appended to the given list, so tests can assert on the order of
    /// changes.
    /// </summary>
    private IRenderedComponent<NeoCarousel> Carousel(bool circular, List<string?> changes) =>
        Render<NeoCarousel>(p => p.Add(x => x.Title, "Novedades").Add(x => x.Circular, circular)
            .Add(x => x.ActiveValueChanged, v => changes.Add(v)).AddChildContent(b =>
            {
                foreach (var v in new[] { "uno", "dos", "tres" })
                {
                    b.OpenComponent<NeoCarouselItem>(0);
                    b.AddComponentParameter(1, "Value", v);
                    b.AddComponentParameter(2, "Title", "Slide " + v);
                    b.CloseComponent();
                }
            }));

    [Fact]
    public void Carousel_moves_between_slides_and_stops_at_the_ends()
    {
        var changes = new List<string?>();
        var cut = Carousel(false, changes);
        // One indicator is rendered per slide. A non-circular carousel on its first slide has no
        // previous button.
        Assert.Equal(3, cut.FindAll(".neo-carousel-indicator").Count);
        Assert.Empty(cut.FindAll(".neo-carousel-button-previous"));
        cut.Find(".neo-carousel-button-next").Click();
        // The track is moved by whole slide widths: the second slide gives translateX(-100%). The
        // test keeps only the text after the first colon-space in the style.
        Assert.Equal("translateX(-100%);", cut.Find(".neo-carousel-track").GetAttribute("style")!.Split(": ")[1]);
        Assert.Equal("Slide dos", cut.Find(".neo-carousel-item.is-active h3").TextContent);
        // Jumping straight to the third indicator reaches the last slide, so the non-circular
        // carousel hides its next button.
        cut.FindAll(".neo-carousel-indicator")[2].Click();
        Assert.Empty(cut.FindAll(".neo-carousel-button-next"));
        Assert.Equal("true", cut.FindAll(".neo-carousel-indicator")[2].GetAttribute("aria-current"));
        // The list shows the two moves in order, dos and then tres; the initial slide raised no
        // change.
        Assert.Equal(["dos", "tres"], changes);
    }

    [Fact]
    public void Circular_carousel_wraps_around()
    {
        var changes = new List<string?>();
        var cut = Carousel(true, changes);
        // On a circular carousel, previous from the first slide wraps to the last one, tres.
        cut.Find(".neo-carousel-button-previous").Click();
        Assert.Equal(["tres"], changes);
        Assert.Equal("Slide tres", cut.Find(".neo-carousel-item.is-active h3").TextContent);
    }

    [Fact]
    public void Carousel_autoplay_advances_while_the_parent_re_renders()
    {
        var changes = new List<string?>();
        var cut = Carousel(false, changes);
        // Autoplay is turned on with a 300-millisecond interval.
        cut.Render(p => p.Add(x => x.Autoplay, true).Add(x => x.AutoplayInterval, 300));
        // The loop polls for up to 30 rounds of 100 milliseconds and re-renders the parent with a
        // new title each round. This checks that the parent's re-renders do not stop or reset the
        // autoplay timer before it advances.
        for (var i = 0; i < 30 && changes.Count == 0; i++)
        {
            Thread.Sleep(100);
            cut.Render(p => p.Add(x => x.Title, $"Novedades {i}"));
        }

        // The first automatic change must be to the second slide.
        Assert.Equal("dos", changes.FirstOrDefault());
    }

    [Fact]
    public void Quick_view_lays_out_fields_in_a_clamped_grid()
    {
        // The fields cover each value style: an icon key, a badge, an empty value with an
        // oversized span, and a path used as an image.
        var fields = new List<NeoQuickViewField>
        {
            new("Cliente", "Ana López", Icon: "Person"),
            new("Estado", "Activo", Badge: NeoBadgeColor.Success),
            new("Notas", "", Span: 5),
            new("Logo", "ACME", Icon: "/img/acme.png"),
        };
        var cut = Render<NeoQuickView>(p => p.Add(x => x.Title, "Resumen").Add(x => x.Fields, fields).Add(x => x.Columns, 3));
        // Columns is passed to CSS as a custom property on the definition list.
        Assert.Equal("--neo-quick-view-columns:3", cut.Find("dl").GetAttribute("style"));
        var values = cut.FindAll("dd");
        Assert.NotNull(values[0].QuerySelector("svg"));
        Assert.Equal("Activo", values[1].QuerySelector(".neo-badge")!.TextContent);
        // An empty value is shown as an em dash.
        Assert.Equal("—", values[2].TextContent);
        // A span of 5 is clamped to the 3 columns, so the field gets span-3.
        Assert.Contains("span-3", cut.FindAll(".neo-quick-view-field")[2].ClassName);
        Assert.Equal("/img/acme.png", values[3].QuerySelector("img")!.GetAttribute("src"));
        // The section is labelled by its heading through matching ids.
        Assert.Equal(cut.Find("h3").Id, cut.Find("section").GetAttribute("aria-labelledby"));
        // With no fields, the quick view shows the Sin datos. text.
        Assert.Equal("Sin datos.", Render<NeoQuickView>().Find(".neo-quick-view-empty").TextContent);
    }

    [Fact]
    public void Typography_renders_the_chosen_element_and_classes()
    {
        // As chooses the HTML element, so h2 is rendered; the DOM reports its tag name in upper
        // case as H2.
        var text = Render<NeoText>(p => p.Add(x => x.As, "h2").Add(x => x.Size, TextSize.Size600).Add(x => x.Weight, TextWeight.Bold)
            .AddChildContent("Título"));
        Assert.Equal("H2", text.Find(".neo-text").TagName);
        Assert.Contains("size-600", text.Find("h2").ClassName);
        // For is copied to the label's for attribute, and Required adds an asterisk marker.
        var label = Render<NeoLabel>(p => p.Add(x => x.For, "campo").Add(x => x.Required, true).AddChildContent("Nombre"));
        Assert.Equal("campo", label.Find("label").GetAttribute("for"));
        Assert.Equal("*", label.Find(".neo-label-required").TextContent);

        var info = Render<NeoInfoLabel>(p => p.Add(x => x.Info, "Dato del RUC").AddChildContent("RUC"));
        // The info popover is not rendered until the button is clicked; after the click, it shows
        // the Info text with role tooltip.
        Assert.Empty(info.FindAll(".neo-infolabel-popover"));
        info.Find(".neo-infolabel-button").Click();
        Assert.Equal("Dato del RUC", info.Find("[role=tooltip]").TextContent);
    }

    [Fact]
    public void Rating_shows_filled_stars_and_reports_a_click_unless_read_only()
    {
        double value = 0;
        // A value of 2.5 gives two full stars, one half star and two empty stars.
        var cut = Render<NeoRating>(p => p.Add(x => x.Value, 2.5).Add(x => x.ValueChanged, v => value = v));
        Assert.Equal("★★◐☆☆", string.Concat(cut.FindAll("button").Select(b => b.TextContent)));
        Assert.Contains("color-base", cut.Find(".neo-rating").ClassName);
        Assert.Contains("shape-star", cut.Find(".neo-rating").ClassName);
        // The buttons are zero-based, so clicking index 3 reports a value of 4 and marks that
        // button as checked.
        cut.FindAll("button")[3].Click();
        Assert.Equal(4, value);
        Assert.Equal("true", cut.FindAll("button")[3].GetAttribute("aria-checked"));

        // Read-only turns the group into an image role and disables every button.
        cut.Render(p => p.Add(x => x.ReadOnly, true));
        Assert.Equal("img", cut.Find(".neo-rating").GetAttribute("role"));
        Assert.All(cut.FindAll("button"), b => Assert.True(b.HasAttribute("disabled")));
    }

    [Fact]
    public void Spinner_and_skeleton_defaults_become_classes_and_sizes()
    {
        // With no appearance given, the spinner uses the neutral appearance, and its status
        // element is labelled by the visible label's id.
        var spinner = Render<NeoSpinner>(p => p.Add(x => x.Label, "Cargando"));
        Assert.Contains("appearance-neutral", spinner.Find("[role=status]").ClassName);
        Assert.Equal(spinner.Find(".neo-spinner-label").Id, spinner.Find("[role=status]").GetAttribute("aria-labelledby"));
        // For three lines, every line but the last is full width, and the last line is shortened
        // to 68%, all at the same height.
        var skeleton = Render<NeoSkeleton>(p => p.Add(x => x.Lines, 3));
        Assert.Equal(["width: 100%; height: 0.9rem;", "width: 100%; height: 0.9rem;", "width: 68%; height: 0.9rem;"],
            skeleton.FindAll(".neo-skeleton-item").Select(x => x.GetAttribute("style")));
    }

    [Fact]
    public void ValidationSummary_closed_errors_show_again_after_Errors_was_emptied()
    {
        // Dismissing an error list and then clearing Errors must reset the dismissed state.
        var summary = Render<NeoValidationSummary>(p => p.Add(x => x.IsDismissible, true).Add(x => x.Errors, ["Falta el nombre"]));
        summary.Find(".neo-validation-summary-dismiss").Click();
        summary.Render(p => p.Add(x => x.Errors, []));
        // When the same error returns after the empty list, the summary shows it again, unlike the
        // case where the same list is passed twice in a row.
        summary.Render(p => p.Add(x => x.Errors, ["Falta el nombre"]));
        Assert.Equal("Falta el nombre", summary.Find(".neo-validation-summary-item").TextContent);
    }
}
