/*
 * Tests the security guard components by rendering them through the bunit context from TestBase
 * and checking the CSS classes, text, attributes and callbacks found in their markup.
 * Authorization and approval cases check which denial behaviour keeps, marks or drops the content.
 * The session guard cases hold validation open with a TaskCompletionSource, so the validating
 * state can be checked before a result arrives. A host component then checks that a parent which
 * re-renders does not cause a second validation.
 */
using Microsoft.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Security;
using SolleVo.UiKit.Blazor.Tests.Hosts;

namespace SolleVo.UiKit.Blazor.Tests;

public class SecurityTests : TestBase
{
    /// <summary>
    /// Each row pairs a denial behaviour with the class the content wrapper must carry, or null
    /// when the content is not rendered at all, and says whether the fallback appears. For example,
    /// Disabled keeps the content with "is-disabled" and shows no fallback, while Placeholder drops
    /// the content and shows the fallback.
    /// </summary>
    [Theory]
    [InlineData(NeoAuthorizeBehavior.Hidden, null, false)]
    [InlineData(NeoAuthorizeBehavior.Disabled, "is-disabled", false)]
    [InlineData(NeoAuthorizeBehavior.ReadOnly, "is-readonly", false)]
    [InlineData(NeoAuthorizeBehavior.Placeholder, null, true)]
    public void Authorize_treats_denied_content_by_its_behaviour(NeoAuthorizeBehavior behavior, string? contentClass, bool fallback)
    {
        var cut = Render<NeoAuthorize>(p => p.Add(x => x.IsAuthorized, false).Add(x => x.UnauthorizedBehavior, behavior)
            .Add(x => x.RequiredPermission, "ventas.aprobar")
            .Add(x => x.ChildContent, "Aprobar").Add(x => x.FallbackContent, "Sin acceso"));
        // The root class comes from the lowered enum name, so Placeholder gives
        // "behavior-placeholder".
        Assert.Contains($"behavior-{behavior.ToString().ToLowerInvariant()}", cut.Find(".neo-authorize").ClassName);
        // The permission label appears for every behaviour, including Hidden.
        Assert.Equal("Requiere permiso: ventas.aprobar", cut.Find(".neo-authorize-permission").TextContent);
        Assert.Equal(fallback, cut.FindAll(".neo-authorize-fallback").Any());
        var content = cut.FindAll(".neo-authorize-content");
        Assert.Equal(contentClass is not null, content.Any());
        // Indexing content[0] relies on the previous assert having proved the list is non-empty.
        if (contentClass is not null) Assert.Contains(contentClass, content[0].ClassName);
    }

    [Fact]
    public void Authorize_and_approval_guard_default_to_hiding_denied_content()
    {
        // No UnauthorizedBehavior is passed, so the default is under test, and the text must be
        // missing from the whole markup, not just styled away.
        var authorize = Render<NeoAuthorize>(p => p.Add(x => x.IsAuthorized, false).Add(x => x.ChildContent, "Secreto"));
        Assert.DoesNotContain("Secreto", authorize.Markup);
        // Only IsAuthorized is supplied, so the ChildContent from the first render stays set on
        // the component.
        authorize.Render(p => p.Add(x => x.IsAuthorized, true));
        Assert.Equal("Secreto", authorize.Find(".neo-authorize-content").TextContent.Trim());

        var approval = Render<NeoApprovalGuard>(p => p.Add(x => x.IsApproved, false).Add(x => x.RequiredApprover, "Gerencia")
            .Add(x => x.ChildContent, "Pagar"));
        Assert.DoesNotContain("Pagar", approval.Markup);
        Assert.Contains("Gerencia", approval.Find(".neo-approval-guard-approver").TextContent);
        // The same instance switches behaviour, and the content comes back marked "is-disabled".
        approval.Render(p => p.Add(x => x.UnauthorizedBehavior, NeoApprovalGuardBehavior.Disabled));
        Assert.Contains("is-disabled", approval.Find(".neo-approval-guard-content").ClassName);
    }

    [Fact]
    public void Readonly_visibility_action_guards_and_permission_hint_render_their_state()
    {
        var ro = Render<NeoReadonlyGuard>(p => p.Add(x => x.ToolTipText, "Solo lectura").Add(x => x.ChildContent, "Campo"));
        Assert.Contains("is-readonly", ro.Find(".neo-readonly-guard").ClassName);
        Assert.Equal("Solo lectura", ro.Find(".neo-readonly-guard").GetAttribute("title"));

        var hidden = Render<NeoVisibilityGuard>(p => p.Add(x => x.IsContentVisible, false).Add(x => x.ChildContent, "X"));
        // Invisible content leaves no wrapper element behind either.
        Assert.Empty(hidden.Markup.Trim());

        var action = Render<NeoActionGuard>(p => p.Add(x => x.ConfirmationTitle, "¿Anular?").Add(x => x.ReasonRequired, true)
            .Add(x => x.ChildContent, "Anular"));
        Assert.Contains("is-pending", action.Find(".neo-action-guard").ClassName);
        Assert.Equal("(Se requiere justificación)", action.Find(".neo-action-guard-reason-label").TextContent);

        var hint = Render<NeoPermissionHint>(p => p.Add(x => x.Text, "Bloqueado").Add(x => x.TargetAction, "Eliminar")
            .Add(x => x.Intent, NeoPermissionHintIntent.Warning));
        // The aria-label joins Text and TargetAction with ". ".
        Assert.Equal("Bloqueado. Eliminar", hint.Find(".neo-permission-hint").GetAttribute("aria-label"));
        Assert.NotNull(hint.Find(".neo-permission-hint-icon svg"));
    }

    [Fact]
    public async Task Session_guard_shows_loading_then_content_for_a_valid_session()
    {
        var check = new TaskCompletionSource<bool>();
        var validated = new List<bool>();
        // The lambda captures the variable check itself, so reassigning check later makes the
        // validator return the new task.
        var cut = Render<NeoSessionGuard>(p => p.Add(x => x.OnValidateSession, () => check.Task)
            .Add(x => x.SessionValidated, v => validated.Add(v)).Add(x => x.ChildContent, "Panel"));
        Assert.Contains("is-validating", cut.Find(".neo-session-guard").ClassName);
        Assert.NotEmpty(cut.FindAll(".neo-skeleton"));

        // Completing the task through InvokeAsync runs the guard's continuation on the renderer's
        // dispatcher.
        await cut.InvokeAsync(() => check.SetResult(true));
        // WaitForAssertion retries, because the render that follows the result may land after
        // InvokeAsync returns.
        cut.WaitForAssertion(() => Assert.Equal("Panel", cut.Find(".neo-session-guard-content").TextContent));
        Assert.Equal([true], validated);

        // RefreshAsync called from outside shows the new check and then its result.
        check = new TaskCompletionSource<bool>();
        // The refresh task is kept and awaited only after the pending check is resolved, so the
        // validating state can be seen first.
        var refresh = cut.InvokeAsync(() => cut.Instance.RefreshAsync());
        cut.WaitForAssertion(() => Assert.Contains("is-validating", cut.Find(".neo-session-guard").ClassName));
        await cut.InvokeAsync(() => check.SetResult(false));
        await refresh;
        Assert.Contains("is-invalid", cut.Find(".neo-session-guard").ClassName);

        // A parent that renders again after each result, passing its method again, is not checked again.
        var host = Render<SessionGuardHost>();
        // SessionGuardHost re-renders after each result; Checks staying at 1 shows the same
        // validator was not run again.
        host.WaitForAssertion(() => Assert.Equal([true], host.Instance.Results));
        Assert.Equal(1, host.Instance.Checks);
    }

    [Theory]
    [InlineData(false, "is-invalid", "Vuelve a iniciar sesión para continuar.")]
    [InlineData(true, "has-error", "No fue posible validar la sesión.")]
    public void Session_guard_shows_the_fallback_for_an_invalid_or_failed_check(bool throws, string stateClass, string message)
    {
        Exception? failure = null;
        // When throws is true, the delegate throws before any Task exists, so the guard must
        // handle a synchronous exception as a failure.
        var cut = Render<NeoSessionGuard>(p => p.Add(x => x.ChildContent, "Panel")
            .Add(x => x.ValidationFailed, e => failure = e)
            .Add(x => x.OnValidateSession, () => throws ? throw new InvalidOperationException("caído") : Task.FromResult(false)));
        Assert.Contains(stateClass, cut.Find(".neo-session-guard").ClassName);
        Assert.Contains(message, cut.Find("[role=alert]").TextContent);
        Assert.DoesNotContain("Panel", cut.Markup);
        // ValidationFailed receives an exception only in the throwing case; a plain false result
        // does not raise it.
        Assert.Equal(throws, failure is not null);
    }

    [Fact]
    public void Session_guard_without_a_validator_follows_its_setting()
    {
        // With no OnValidateSession and the default setting, the fallback is shown.
        Assert.NotEmpty(Render<NeoSessionGuard>(p => p.Add(x => x.ChildContent, "Panel")).FindAll(".neo-session-guard-fallback"));
        var valid = Render<NeoSessionGuard>(p => p.Add(x => x.TreatMissingValidatorAsValid, true).Add(x => x.ChildContent, "Panel"));
        Assert.Equal("Panel", valid.Find(".neo-session-guard-content").TextContent);
    }
}
