/*
 * Tests the overlay components and the two overlay services by rendering them, driving them with
 * simulated clicks, key presses and service calls, and checking markup, callbacks and the tasks
 * the services return. Dialogs, drawers and confirmations are opened through NeoDialogService and
 * shown by a rendered NeoOverlayHost, toasts go through NeoToastService, and the remaining
 * components are rendered on their own with their parameters and callbacks. Service calls run
 * inside InvokeAsync so they happen on the renderer's dispatcher. Closing and timers finish
 * asynchronously, so checks use WaitForAssertion or WaitAsync with a timeout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SolleVo.UiKit.Blazor.Components.Overlays;

namespace SolleVo.UiKit.Blazor.Tests;

public class OverlaysTests : TestBase
{
    /// <summary>
    /// Runs once per test, because xUnit builds a new instance for each test, so every test starts
    /// with freshly registered overlay services.
    /// </summary>
    public OverlaysTests() => Services.AddNeoOverlays();

    /// <summary>
    /// Resolved on every access; GetRequiredService throws if AddNeoOverlays did not register the
    /// type. The tests expect this to be the same service the rendered host reacts to.
    /// </summary>
    private NeoDialogService Dialogs => Services.GetRequiredService<NeoDialogService>();
    private NeoToastService Toasts => Services.GetRequiredService<NeoToastService>();

    /// <summary>
    /// Wraps the text in a paragraph with class "content" so assertions can select it with
    /// ".content". AddMarkupContent inserts raw markup, so the text is not HTML-encoded.
    /// </summary>
    private static RenderFragment Text(string text) => b => b.AddMarkupContent(0, $"<p class=\"content\">{text}</p>");

    /// <summary>
    /// Clicks the first fluent-button whose trimmed text equals the label. First throws when
    /// nothing matches, which fails the calling test.
    /// </summary>
    private static void ClickButton(IRenderedComponent<IComponent> cut, string text) =>
        cut.FindAll("fluent-button").First(b => b.TextContent.Trim() == text).Click();

    // ---------- Overlays opened from code ----------

    [Fact]
    public async Task ShowDialog_renders_in_the_host_and_Closed_completes_with_the_close_result()
    {
        var host = Render<NeoOverlayHost>();
        // Set to null! because the handle is only assigned inside the dispatcher lambda; awaiting
        // InvokeAsync guarantees it is set before it is read.
        NeoOverlayHandle handle = null!;
        await host.InvokeAsync(() => handle = Dialogs.ShowDialog(new NeoOverlayOptions { Title = "Cliente", Content = Text("Ana") }));

        // Retries until the host has rerendered with the dialog, since ShowDialog only requests
        // it.
        host.WaitForAssertion(() => Assert.Equal("Cliente", host.Find(".neo-overlay .neo-overlay-title").TextContent));
        Assert.Equal("Ana", host.Find(".neo-overlay-body .content").TextContent);

        // A second dialog keeps its own component when the first one closes.
        await host.InvokeAsync(() => Dialogs.ShowDialog(new NeoOverlayOptions { Title = "Segundo" }));
        host.WaitForAssertion(() => Assert.Equal(2, host.FindAll(".neo-overlay").Count));
        // Single throws unless exactly one title reads "Segundo". Its id is captured now so it can
        // be compared after the first dialog is removed.
        var secondTitleId = host.FindAll(".neo-overlay-title").Single(t => t.TextContent == "Segundo").Id;

        // Closing with the value true must make the handle's Closed task yield true.
        await host.InvokeAsync(() => Dialogs.Close(handle.Id, true));
        Assert.True(await handle.Closed);
        host.WaitForAssertion(() => Assert.Equal("Segundo", host.Find(".neo-overlay .neo-overlay-title").TextContent));
        // The id captured before the first dialog closed must still match, which is how the test
        // tells that the surviving title element was not rebuilt.
        Assert.Equal(secondTitleId, host.Find(".neo-overlay .neo-overlay-title").Id);
    }

    /// <summary>
    /// Each case closes the dialog through a different user path; every path is expected to yield
    /// null, unlike a Close call from code that passes a result.
    /// </summary>
    [Theory]
    [InlineData("dismiss")]
    [InlineData("escape")]
    [InlineData("backdrop")]
    public async Task A_dialog_closed_by_the_user_completes_Closed_with_null(string how)
    {
        var host = Render<NeoOverlayHost>();
        NeoOverlayHandle handle = null!;
        await host.InvokeAsync(() => handle = Dialogs.ShowDialog(new NeoOverlayOptions { Title = "Cliente" }));
        host.WaitForElement(".neo-overlay");

        switch (how)
        {
            case "dismiss": host.Find(".neo-overlay-dismiss").Click(); break;
            case "escape": host.Find(".neo-overlay").KeyDown(new KeyboardEventArgs { Key = "Escape" }); break;
            // The default branch covers "backdrop" and would also catch any unlisted value.
            default: host.Find(".neo-overlay-backdrop").Click(); break;
        }

        // WaitAsync bounds the wait to five seconds, so a task that never completes fails with a
        // TimeoutException instead of hanging the run.
        Assert.Null(await handle.Closed.WaitAsync(TimeSpan.FromSeconds(5)));
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".neo-overlay")));
    }

    [Fact]
    public async Task A_dialog_that_refuses_Escape_and_outside_clicks_stays_open()
    {
        var host = Render<NeoOverlayHost>();
        NeoOverlayHandle handle = null!;
        // Both flags are turned off, so neither Escape nor a backdrop click may close this dialog.
        await host.InvokeAsync(() => handle = Dialogs.ShowDialog(new NeoOverlayOptions { Title = "X", CloseOnEscape = false, CloseOnClickOutside = false }));
        host.WaitForElement(".neo-overlay");

        host.Find(".neo-overlay").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        host.Find(".neo-overlay-backdrop").Click();

        Assert.Single(host.FindAll(".neo-overlay"));
        // Checked straight after the events: Closed still running means the handle was never
        // completed.
        Assert.False(handle.Closed.IsCompleted);
    }

    [Fact]
    public async Task ShowDrawer_opens_a_drawer_with_the_given_width_and_Escape_closes_it()
    {
        var host = Render<NeoOverlayHost>();
        NeoOverlayHandle handle = null!;
        // Width is given as a plain number and is expected to appear in the panel style as a pixel
        // custom property.
        await host.InvokeAsync(() => handle = Dialogs.ShowDrawer(new NeoDrawerOptions { Title = "Filtros", Width = 520, Content = Text("f") }));

        var panel = host.WaitForElement(".neo-drawer-panel");
        Assert.Contains("--neo-drawer-width:520px", panel.GetAttribute("style"));
        // No placement is set here, so the "placement-right" class is the default the test
        // expects.
        Assert.Contains("placement-right", host.Find(".neo-drawer").ClassName);

        // Escape is sent to the panel element itself, not to the outer drawer.
        panel.KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Null(await handle.Closed.WaitAsync(TimeSpan.FromSeconds(5)));
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".neo-drawer")));
    }

    [Theory]
    [InlineData("Eliminar", true)]
    [InlineData("Cancelar", false)]
    public async Task ConfirmAsync_returns_the_button_pressed(string button, bool expected)
    {
        var host = Render<NeoOverlayHost>();
        Task<bool> answer = null!;
        // The block body makes this an Action. An expression lambda returning Task<bool> would
        // make InvokeAsync await the answer, which only comes after a button press, so the test
        // would stall here.
        await host.InvokeAsync(() => { answer = Dialogs.ConfirmAsync(new NeoConfirmOptions { Title = "Eliminar", Message = "¿Seguro?", ConfirmText = "Eliminar" }); });

        host.WaitForAssertion(() => Assert.Equal("¿Seguro?", host.Find(".neo-confirm-dialog-message").TextContent));
        // Title and confirm button both read "Eliminar", but only fluent-button elements are
        // searched, so the confirm button is the one clicked.
        ClickButton(host, button);

        Assert.Equal(expected, await answer.WaitAsync(TimeSpan.FromSeconds(5)));
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".neo-confirm-dialog")));
    }

    [Fact]
    public async Task Only_one_confirmation_at_a_time_and_ConfirmAction_decides_the_answer()
    {
        var host = Render<NeoOverlayHost>();
        Task<bool> first = null!, second = null!;
        await host.InvokeAsync(() =>
        {
            // Its ConfirmAction returns false, so even pressing the confirm button answers false:
            // the action's result decides the answer.
            first = Dialogs.ConfirmAsync(new NeoConfirmOptions { Title = "A", ConfirmAction = _ => Task.FromResult(false) });
            // Requested while the first confirmation is still open, so it is expected to be
            // refused.
            second = Dialogs.ConfirmAsync(new NeoConfirmOptions { Title = "B" });
        });

        // Checked before any await: the refusal must complete the task synchronously, with false.
        Assert.True(second.IsCompleted);
        Assert.False(await second);
        host.WaitForAssertion(() => Assert.Single(host.FindAll(".neo-confirm-dialog")));
        // The cancel button is expected first among the actions; with no ConfirmText set, the
        // confirm button carries the default label "Confirmar" used below.
        Assert.Equal("Cancelar", host.FindAll(".neo-confirm-dialog-actions fluent-button")[0].TextContent.Trim());

        ClickButton(host, "Confirmar");
        Assert.False(await first.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task CloseAll_and_navigation_complete_every_handle_and_refuse_the_confirmation()
    {
        var host = Render<NeoOverlayHost>();
        NeoOverlayHandle dialog = null!, drawer = null!;
        Task<bool> confirm = null!;
        await host.InvokeAsync(() =>
        {
            dialog = Dialogs.ShowDialog(new NeoOverlayOptions { Title = "D" });
            drawer = Dialogs.ShowDrawer(new NeoDrawerOptions { Title = "W" });
            confirm = Dialogs.ConfirmAsync(new NeoConfirmOptions { Title = "C" });
        });
        host.WaitForElement(".neo-confirm-dialog");

        // Navigating with the NavigationManager is expected to close every open overlay, just as
        // closing them all would.
        await host.InvokeAsync(() => Services.GetRequiredService<NavigationManager>().NavigateTo("/otra"));

        // Awaited without a timeout because navigation is expected to have completed these handles
        // already.
        Assert.Null(await dialog.Closed);
        Assert.Null(await drawer.Closed);
        Assert.False(await confirm);
        // The comma selector matches either kind, so both dialogs and drawers must be gone.
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".neo-overlay, .neo-drawer")));
    }

    // ---------- Toasts ----------

    [Fact]
    public async Task Toasts_show_newest_first_keep_at_most_MaxToasts_and_replace_duplicates_in_place()
    {
        // The toast limit is lowered to 3 so the fifth toast forces the oldest one out.
        var host = Render<NeoOverlayHost>(p => p.Add(x => x.MaxVisibleToasts, 3));
        await host.InvokeAsync(() =>
        {
            Toasts.ShowSuccess("1");
            Toasts.ShowWarning("2", deduplicationKey: "red");
            Toasts.ShowError("3");
            // Reuses the key "red", so it replaces toast "2" where it stands instead of adding a
            // new entry.
            Toasts.ShowWarning("2 otra vez", deduplicationKey: "red");
            Toasts.ShowInfo("4");
        });

        // Trace, newest first: 1; 2,1; 3,2,1; then the key "red" swaps 2 in place giving 3,"2 otra
        // vez",1; then 4 gives 4,3,"2 otra vez",1, and the limit of 3 drops the oldest, "1".
        host.WaitForAssertion(() => Assert.Equal(["4", "3", "2 otra vez"], host.FindAll(".neo-toast-title").Select(t => t.TextContent)));
        // Index 1 is toast "3", shown with ShowError, so it must carry the error intent class.
        Assert.Contains("intent-error", host.FindAll(".neo-toast")[1].ClassName);

        await host.InvokeAsync(() => Toasts.ClearAll());
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".neo-toast")));
    }

    [Fact]
    public async Task Dismiss_by_id_the_close_button_and_the_action_button()
    {
        // The container is rendered on its own, without a host, to test toasts in isolation.
        var host = Render<NeoToastContainer>();
        var shown = new List<NeoToastMessage>();
        // Subscribed before any toast is shown so the list captures each message and its id in
        // show order; shown[0] is toast "a".
        Toasts.ShowRequested += shown.Add;
        var acted = 0;
        await host.InvokeAsync(() =>
        {
            Toasts.ShowInfo("a");
            Toasts.ShowSuccess("b", actionText: "Deshacer", action: () => { acted++; return Task.CompletedTask; });
            // A progress toast at 40 percent; the fill width is checked below.
            Toasts.ShowProgress("c", 40);
        });

        await host.InvokeAsync(() => Toasts.Dismiss(shown[0].Id));
        // After "a" is dismissed by id, the remaining toasts show newest first: c then b.
        host.WaitForAssertion(() => Assert.Equal(["c", "b"], host.FindAll(".neo-toast-title").Select(t => t.TextContent)));
        Assert.Equal("width:40%", host.Find(".neo-toast-progress-fill").GetAttribute("style"));

        // Only toast "b" was given an action, so this is its action button and the counter must
        // become 1.
        host.Find(".neo-toast-action").Click();
        Assert.Equal(1, acted);

        // The first close button belongs to the newest toast, "c", so only "b" remains.
        host.FindAll(".neo-toast-close")[0].Click();
        host.WaitForAssertion(() => Assert.Equal(["b"], host.FindAll(".neo-toast-title").Select(t => t.TextContent)));
    }

    [Fact]
    public async Task Each_toast_closes_itself_after_its_own_duration()
    {
        var host = Render<NeoToastContainer>();
        // Two renders: the newer toast must not take over the older one's component and timer.
        await host.InvokeAsync(() => Toasts.ShowInfo("breve", duration: 150));
        await host.InvokeAsync(() => Toasts.ShowInfo("larga", duration: 60000));

        host.WaitForAssertion(() => Assert.Equal(["larga"], host.FindAll(".neo-toast-title").Select(t => t.TextContent)), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task A_progress_toast_has_no_timer_and_outlives_a_7500_ms_toast()
    {
        var host = Render<NeoToastContainer>();
        // A progress toast gets no duration, so it must stay while the 7500 ms toast expires
        // inside the ten-second wait.
        await host.InvokeAsync(() => Toasts.ShowProgress("exportando", 40));
        await host.InvokeAsync(() => Toasts.ShowInfo("larga", duration: 7500));

        host.WaitForAssertion(() => Assert.Equal(["exportando"], host.FindAll(".neo-toast-title").Select(t => t.TextContent)), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Hovering_a_toast_pauses_its_countdown()
    {
        var host = Render<NeoToastContainer>();
        await host.InvokeAsync(() => Toasts.ShowInfo("pausa", duration: 300));

        // Entering pauses the 300 ms countdown; the 600 ms delay is twice the duration, so an
        // unpaused toast would already be gone.
        host.Find(".neo-toast").MouseEnter();
        await Task.Delay(600);
        Assert.Single(host.FindAll(".neo-toast"));

        // Leaving resumes the countdown, and the toast must then close by itself.
        host.Find(".neo-toast").MouseLeave();
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".neo-toast")), TimeSpan.FromSeconds(5));
    }

    // ---------- NeoConfirmDialog, NeoDrawer ----------

    [Fact]
    public void ConfirmDialog_raises_Confirm_then_closes_and_Escape_closes_without_Cancel()
    {
        var events = new List<string>();
        var cut = Render<NeoConfirmDialog>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.Title, "Borrar")
            .Add(x => x.Message, "¿Borrar?")
            .Add(x => x.Intent, "Danger")
            .Add(x => x.Confirm, () => events.Add("confirm"))
            .Add(x => x.Cancel, () => events.Add("cancel"))
            .Add(x => x.IsOpenChanged, open => events.Add("open:" + open)));

        Assert.Contains("intent-danger", cut.Find(".neo-confirm-dialog-body").ClassName);
        // The second button is the confirm button, expected to use the accent appearance.
        Assert.Equal("accent", cut.FindAll("fluent-button")[1].GetAttribute("appearance"));

        ClickButton(cut, "Confirmar");
        // IsOpen is never updated from IsOpenChanged here, so the dialog is still rendered and can
        // receive Escape.
        cut.Find(".neo-overlay").KeyDown(new KeyboardEventArgs { Key = "Escape" });

        // Confirm raises Confirm and then IsOpenChanged(false); Escape raises only
        // IsOpenChanged(false), never Cancel, hence "open:False" twice.
        Assert.Equal(["confirm", "open:False", "open:False"], events);
    }

    [Fact]
    public void Drawer_cycles_sizes_toggles_mode_and_maximizes()
    {
        string? size = null, mode = null;
        bool? maximized = null;
        var cut = Render<NeoDrawer>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.Title, "Panel")
            .Add(x => x.ShowSizeToggle, true)
            .Add(x => x.ShowModeToggle, true)
            .Add(x => x.ShowMaximizeToggle, true)
            .Add(x => x.SizeChanged, s => size = s)
            .Add(x => x.ModeChanged, m => mode = m)
            .Add(x => x.IsMaximizedChanged, m => maximized = m));

        // The default size is quarter; one press of the size button moves it to half.
        Assert.Contains("size-quarter", cut.Find(".neo-drawer").ClassName);
        cut.Find("button[title='Cambiar tamaño']").Click();
        Assert.Equal("Half", size);
        Assert.Contains("size-half", cut.Find(".neo-drawer").ClassName);

        cut.Find("button[title='Maximizar/restaurar']").Click();
        Assert.True(maximized);
        // Maximizing is expected to show the full size along with the is-maximized flag.
        Assert.Contains("size-full", cut.Find(".neo-drawer").ClassName);
        Assert.Contains("is-maximized", cut.Find(".neo-drawer").ClassName);

        cut.Find("button[title='Cambiar inline/overlay']").Click();
        Assert.Equal("Inline", mode);
        // Inline mode turns the panel into a region with no backdrop.
        Assert.Equal("region", cut.Find(".neo-drawer-panel").GetAttribute("role"));
        Assert.Empty(cut.FindAll(".neo-drawer-backdrop"));
    }

    // ---------- NeoDrawerStack ----------

    private sealed class StackHarness
    {
        /// <summary>
        /// Mirrors the stack's Items the way two-way binding would, updated from ItemsChanged.
        /// </summary>
        public List<NeoDrawerStackItem> Items = [];
        public List<NeoDrawerResult> Closed = [];
        /// <summary>
        /// Null leaves the confirmation handler's Cancel untouched; true or false sets Cancel to
        /// the opposite.
        /// </summary>
        public bool? Discard;
        /// <summary>
        /// Records each confirmation message, with an empty string standing in for a null message.
        /// </summary>
        public List<string> Asked = [];
    }

    private IRenderedComponent<NeoDrawerStack> RenderStack(StackHarness h, NeoDrawerCloseBehavior behavior = NeoDrawerCloseBehavior.CascadeChildren)
    {
        // Declared before Render so the ItemsChanged lambda can capture it; the callback only
        // fires after rendering, when cut has been assigned.
        IRenderedComponent<NeoDrawerStack> cut = null!;
        cut = Render<NeoDrawerStack>(p => p
            .Add(x => x.Items, h.Items)
            .Add(x => x.CloseBehavior, behavior)
            .Add(x => x.ItemsChanged, items =>
            {
                h.Items = items.ToList();
                // Feeds the new list back as the Items parameter, as @bind-Items would, so later
                // renders and pushes see the current stack.
                cut.Render(q => q.Add(x => x.Items, h.Items));
            })
            .Add(x => x.DrawerClosed, r => h.Closed.Add(r))
            .Add(x => x.CloseConfirmationRequested, args =>
            {
                h.Asked.Add(args.Message ?? "");
                // When Discard is null the handler sets nothing, so Cancel keeps its default and
                // the close is refused.
                if (h.Discard is { } discard) args.Cancel = !discard;
            }));
        return cut;
    }

    /// <summary>
    /// Builds a drawer titled with the upper-cased id; only drawers with unsaved changes get a
    /// confirmation message such as "¿Descartar b?".
    /// </summary>
    private static NeoDrawerStackItem Item(string id, string? parent = null, bool unsaved = false) =>
        new() { DrawerId = id, Title = id.ToUpperInvariant(), ParentDrawerId = parent, HasUnsavedChanges = unsaved, CloseConfirmationMessage = unsaved ? "¿Descartar " + id + "?" : null, Content = Text(id) };

    [Fact]
    public async Task DrawerStack_pushes_pops_and_replaces_showing_only_the_top_as_active()
    {
        var h = new StackHarness();
        var cut = RenderStack(h);
        await cut.InvokeAsync(() => cut.Instance.PushAsync(Item("a")));
        await cut.InvokeAsync(() => cut.Instance.PushAsync(Item("b")));

        // "b" was pushed without a parent and is expected to receive the previous top, "a", as its
        // parent.
        Assert.Equal("a", h.Items[1].ParentDrawerId);
        // With two drawers already open, MaxDepth 2 makes the next push throw.
        cut.Render(p => p.Add(x => x.MaxDepth, 2));
        await Assert.ThrowsAsync<InvalidOperationException>(() => cut.InvokeAsync(() => cut.Instance.PushAsync(Item("x"))));
        var sections = cut.FindAll(".neo-drawer-stack-item");
        Assert.Equal(2, sections.Count);
        // Covered drawers are marked inactive and hidden from assistive technology; only the top
        // one is active.
        Assert.Contains("is-inactive", sections[0].ClassName);
        Assert.Equal("true", sections[0].GetAttribute("aria-hidden"));
        Assert.Contains("is-active", sections[1].ClassName);

        // Replace swaps the top drawer "b" for "c" and reports "b" as closed.
        await cut.InvokeAsync(() => cut.Instance.ReplaceAsync(Item("c")));
        Assert.Equal(["a", "c"], h.Items.Select(i => i.DrawerId));
        Assert.Equal("b", h.Closed.Single().DrawerId);

        cut.Find(".neo-drawer-stack-item.is-active .neo-drawer-stack-back").Click();
        Assert.Equal(["a"], h.Items.Select(i => i.DrawerId));
        Assert.Equal("c", h.Closed.Last().DrawerId);
        // Only "a" is left, so no back button is shown.
        Assert.Empty(cut.FindAll(".neo-drawer-stack-back"));
    }

    [Fact]
    public async Task DrawerStack_asks_before_closing_unsaved_changes_and_Escape_closes_all_as_canceled()
    {
        var h = new StackHarness();
        var cut = RenderStack(h);
        await cut.InvokeAsync(() => cut.Instance.PushAsync(Item("a")));
        await cut.InvokeAsync(() => cut.Instance.PushAsync(Item("b", unsaved: true)));

        // The handler leaves Cancel at its default (true): the drawer stays.
        await cut.InvokeAsync(() => cut.Instance.PopAsync());
        Assert.Equal(["¿Descartar b?"], h.Asked);
        Assert.Equal(2, h.Items.Count);

        h.Discard = true;
        // With Discard true, Escape on the stack closes every drawer, reported in the order a, b
        // and all as canceled, and the stack is then removed from the markup.
        cut.Find(".neo-drawer-stack").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(h.Items);
        Assert.Equal(["a", "b"], h.Closed.Select(r => r.DrawerId));
        Assert.All(h.Closed, r => Assert.True(r.IsCanceled));
        Assert.Empty(cut.FindAll(".neo-drawer-stack"));
    }

    [Theory]
    [InlineData(NeoDrawerCloseBehavior.ActiveOnly, "a,c,d")]
    [InlineData(NeoDrawerCloseBehavior.CascadeChildren, "a,c")]
    [InlineData(NeoDrawerCloseBehavior.All, "")]
    public async Task DrawerStack_CloseAsync_by_id_follows_the_close_behavior(NeoDrawerCloseBehavior behavior, string left)
    {
        var h = new StackHarness();
        // Tree: "a" is the root, "b" and "c" are children of "a", and "d" is a child of "b".
        // Closing "b" leaves a,c,d with ActiveOnly, drops the child "d" too with CascadeChildren,
        // and empties the stack with All.
        h.Items = [Item("a"), Item("b", "a"), Item("c", "a"), Item("d", "b")];
        var cut = RenderStack(h, behavior);

        await cut.InvokeAsync(() => cut.Instance.CloseAsync("b"));

        Assert.Equal(left, string.Join(",", h.Items.Select(i => i.DrawerId)));
    }

    [Fact]
    public async Task DrawerStack_CloseAsync_by_id_and_ReplaceAsync_confirm_every_drawer_that_would_close()
    {
        var h = new StackHarness();
        // Only "d" has unsaved changes, and it sits below "b" and on top of the stack.
        h.Items = [Item("a"), Item("b", "a"), Item("d", "b", unsaved: true)];
        var cut = RenderStack(h);

        // The handler leaves Cancel at its default (true): nothing closes.
        await cut.InvokeAsync(() => cut.Instance.CloseAsync("b"));
        // Closing "b" would cascade to "d", and replacing the top would close "d", so each call
        // asks once; both are refused and the stack stays a,b,d.
        await cut.InvokeAsync(() => cut.Instance.ReplaceAsync(Item("c")));

        Assert.Equal(["¿Descartar d?", "¿Descartar d?"], h.Asked);
        Assert.Equal("a,b,d", string.Join(",", h.Items.Select(i => i.DrawerId)));
    }

    [Fact]
    public void DrawerStack_refuses_duplicate_ids_and_a_non_right_placement()
    {
        // Two drawers with the same id, or any placement other than right, are expected to make
        // rendering throw.
        Assert.Throws<InvalidOperationException>(() => Render<NeoDrawerStack>(p => p.Add(x => x.Items, [Item("a"), Item("a")])));
        Assert.Throws<InvalidOperationException>(() => Render<NeoDrawerStack>(p => p.Add(x => x.Items, [Item("a")]).Add(x => x.Placement, "Left")));
    }

    // ---------- NeoContextPane ----------

    [Fact]
    public void ContextPane_opens_runs_its_commands_resizes_within_bounds_and_cancel_closes()
    {
        var events = new List<string>();
        var cut = Render<NeoContextPane>(p => p
            .Add(x => x.PaneMode, NeoContextPaneMode.Filter)
            .Add(x => x.HasActiveFilters, true)
            .Add(x => x.ActiveFilterCount, 2)
            .Add(x => x.AllowResize, true)
            .Add(x => x.ShowApplyButton, true)
            .Add(x => x.ShowClearButton, true)
            .Add(x => x.ShowRefreshButton, true)
            .Add(x => x.ShowCancelButton, true)
            .Add(x => x.ApplyClicked, () => events.Add("apply"))
            .Add(x => x.ClearClicked, () => events.Add("clear"))
            .Add(x => x.RefreshClicked, () => events.Add("refresh"))
            .Add(x => x.PaneClosed, () => events.Add("closed"))
            .Add(x => x.ChildContent, Text("filtros")));

        // The badge shows the active filter count given as a parameter.
        Assert.Equal("2", cut.Find(".neo-context-pane-badge").TextContent);
        cut.Find(".neo-context-pane-compact-btn").Click();
        Assert.Contains("is-open", cut.Find(".neo-context-pane").ClassName);
        // Opening is expected to import the pane's JavaScript module from the library's static
        // content path.
        Assert.Contains(JSInterop.Invocations, i => i.Identifier == "import" && (string?)i.Arguments[0] == "./_content/SolleVo.UiKit.Blazor/js/neo-context-pane.js");

        ClickButton(cut, "Aplicar");
        ClickButton(cut, "Limpiar");
        cut.FindAll("fluent-button").First(b => b.GetAttribute("title") == "Refrescar").Click();

        cut.Find(".neo-context-pane-resize-grip").MouseDown(new MouseEventArgs { ClientX = 300 });
        // Pressing on the grip is expected to start the resize in JavaScript.
        Assert.Contains(JSInterop.Invocations, i => i.Identifier == "NeoContextPane.startResize");
        cut.InvokeAsync(() => cut.Instance.UpdateWidth(900));
        // UpdateWidth(900) is expected to be clamped to 480 px, and UpdateWidth(100) to 260 px,
        // the bounds the test checks.
        Assert.Contains("width:480px", cut.Find(".neo-context-pane").GetAttribute("style"));
        cut.InvokeAsync(() => cut.Instance.UpdateWidth(100));
        Assert.Contains("width:260px", cut.Find(".neo-context-pane").GetAttribute("style"));

        ClickButton(cut, "Cancelar");
        Assert.Contains("is-closed", cut.Find(".neo-context-pane").ClassName);
        // Cancel closes the pane and raises only PaneClosed, so the events follow the click order
        // with no separate cancel entry.
        Assert.Equal(["apply", "clear", "refresh", "closed"], events);
    }

    // ---------- Popover, tooltip, progress, PWA prompt, microphone ----------

    [Fact]
    public void Popover_opens_from_the_anchor_and_closes_on_Escape_and_backdrop()
    {
        var cut = Render<NeoPopover>(p => p
            .Add(x => x.Placement, NeoPopoverPlacement.Top)
            .Add(x => x.AnchorContent, Text("Más"))
            .Add(x => x.PopupContent, Text("Detalle")));

        // Clicking the anchor opens the popup with the given content.
        cut.Find(".neo-popover-anchor").Click();
        Assert.Equal("Detalle", cut.Find(".neo-popover-popup .content").TextContent);
        Assert.Contains("placement-top", cut.Find(".neo-popover").ClassName);

        cut.Find(".neo-popover").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(cut.FindAll(".neo-popover-popup"));

        // Enter on the anchor reopens the popup, so the backdrop is present to be clicked.
        cut.Find(".neo-popover-anchor").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        cut.Find(".neo-popover-backdrop").Click();
        Assert.Empty(cut.FindAll(".neo-popover-popup"));
    }

    [Fact]
    public void Tooltip_and_progress_overlay_render_their_text_and_blocking_state()
    {
        var tip = Render<NeoTooltip>(p => p.Add(x => x.Text, "Ayuda").Add(x => x.ChildContent, Text("?")));
        // The tooltip text is expected in the element's title attribute.
        Assert.Equal("Ayuda", tip.Find(".neo-tooltip").GetAttribute("title"));

        var blocking = Render<NeoProgressOverlay>(p => p.Add(x => x.Message, "Guardando").Add(x => x.ChildContent, Text("form")));
        // No IsBlocking is passed, so blocking is the default the test expects.
        Assert.Contains("is-blocking", blocking.Find(".neo-progress-overlay").ClassName);
        Assert.Equal("Guardando", blocking.Find(".neo-progress-overlay-message").TextContent);

        var passive = Render<NeoProgressOverlay>(p => p.Add(x => x.IsBlocking, false).Add(x => x.Message, " "));
        Assert.DoesNotContain("is-blocking", passive.Find(".neo-progress-overlay").ClassName);
        // A whitespace-only message renders no message element.
        Assert.Empty(passive.FindAll(".neo-progress-overlay-message"));
    }

    [Fact]
    public void Progress_overlay_takes_its_aria_label_from_Description()
    {
        var cut = Render<NeoProgressOverlay>(p => p.Add(x => x.Message, "Guardando").Add(x => x.Description, "Guardando la factura"));
        // When a Description is given, the progressbar's aria-label uses it rather than the
        // Message.
        Assert.Equal("Guardando la factura", cut.Find("[role=progressbar]").GetAttribute("aria-label"));
    }

    [Fact]
    public void PwaPrompt_postpones_unless_the_update_is_mandatory()
    {
        var events = new List<string>();
        var optional = Render<NeoPwaUpdatePrompt>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.Version, "2.1")
            .Add(x => x.OnReload, () => events.Add("reload"))
            .Add(x => x.OnPostpone, () => events.Add("postpone"))
            .Add(x => x.IsOpenChanged, open => events.Add("open:" + open)));
        Assert.Contains("Versión: 2.1", optional.Markup);
        ClickButton(optional, "Posponer");
        ClickButton(optional, "Recargar ahora");
        // Postpone raises OnPostpone and then closes through IsOpenChanged; reload raises only
        // OnReload.
        Assert.Equal(["postpone", "open:False", "reload"], events);

        var mandatory = Render<NeoPwaUpdatePrompt>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.IsMandatory, true)
            .Add(x => x.OnReload, () => { }));
        Assert.Empty(mandatory.FindAll(".neo-overlay-dismiss"));
        // A mandatory update shows no dismiss button and leaves reload as the only button.
        Assert.Equal(["Recargar ahora"], mandatory.FindAll("fluent-button").Select(b => b.TextContent.Trim()));
    }

    [Theory]
    [InlineData(MediaPermissionState.Prompt, "Permitir micrófono", "request")]
    [InlineData(MediaPermissionState.Denied, "Abrir configuración", "settings")]
    [InlineData(MediaPermissionState.Granted, "Continuar", "open:False,dismiss")]
    public void MicrophoneDialog_offers_the_action_of_its_state(MediaPermissionState state, string button, string expected)
    {
        var events = new List<string>();
        var cut = Render<NeoMicrophonePermissionDialog>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.State, state)
            .Add(x => x.OnRequest, () => events.Add("request"))
            .Add(x => x.OnOpenBrowserSettings, () => events.Add("settings"))
            .Add(x => x.OnDismiss, () => events.Add("dismiss"))
            .Add(x => x.IsOpenChanged, open => events.Add("open:" + open)));

        // Required (the default) and not granted: no way to dismiss.
        Assert.Equal(state == MediaPermissionState.Granted, cut.FindAll(".neo-overlay-dismiss").Count == 1);
        ClickButton(cut, button);
        // Each permission state offers one button with its own callback; only Granted closes the
        // dialog and then raises OnDismiss.
        Assert.Equal(expected, string.Join(",", events));
    }

    [Fact]
    public void SearchPanel_searches_only_past_the_minimum_length_and_clears()
    {
        string? text = null;
        int searches = 0, clears = 0;
        var cut = Render<SolleVo.UiKit.Blazor.Components.Overlays.NeoSearchPanel>(p => p
            .Add(x => x.SearchTextChanged, (string v) => text = v)
            .Add(x => x.SearchClicked, () => searches++)
            .Add(x => x.ClearClicked, () => clears++));

        cut.Find(".neo-searchbox-input").Input("a");
        // One character shows the minimum-length hint, and the search button raises nothing.
        Assert.Contains("al menos 2 caracteres", cut.Markup);
        cut.Find(".neo-searchbox-search-btn").Click();
        Assert.Equal(0, searches);

        cut.Find(".neo-searchbox-input").Input("ana");
        cut.Find(".neo-searchbox-search-btn").Click();
        // Three characters pass the minimum: the text is reported and one search is raised.
        Assert.Equal(("ana", 1), (text, searches));

        cut.Find(".neo-searchbox-clear").Click();
        // Clearing reports a null text and raises ClearClicked once, leaving the search count at
        // 1.
        Assert.Equal((null, 1), (text, clears));
    }
}
