/*
 * Gates child content behind an asynchronous session check. While validating, it shows
 * LoadingContent or a skeleton; after a true result it shows the children; otherwise it shows an
 * alert with FallbackContent or a warning message. OnParametersSetAsync validates until a first
 * result exists, and afterwards, only when ValidateOnParametersSet is true, whenever the validator
 * delegate changes. RefreshAsync forces a new check. ValidateAsync alone writes the validation
 * state and reports through SessionValidated, and through ValidationFailed on exceptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Security;

public class NeoSessionGuard : ComponentBase
{
	[Parameter]
	public Func<Task<bool>>? OnValidateSession { get; set; }

	[Parameter]
	public bool ValidateOnParametersSet { get; set; } = true;

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	[Parameter]
	public RenderFragment? LoadingContent { get; set; }

	[Parameter]
	public RenderFragment? FallbackContent { get; set; }

	[Parameter]
	public int LoadingLines { get; set; } = 2;

	[Parameter]
	public string InvalidSessionTitle { get; set; } = "Sesión no válida";

	[Parameter]
	public string InvalidSessionMessage { get; set; } = "Vuelve a iniciar sesión para continuar.";

	[Parameter]
	public string ValidationErrorMessage { get; set; } = "No fue posible validar la sesión.";

	[Parameter]
	public EventCallback<bool> SessionValidated { get; set; }

	[Parameter]
	public EventCallback<Exception?> ValidationFailed { get; set; }

	[Parameter]
	public bool TreatMissingValidatorAsValid { get; set; }

	[Parameter]
	public string? Class { get; set; }

	[Parameter]
	public string? Style { get; set; }
	[Parameter]
	public string? Description { get; set; }

	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object>? AdditionalAttributes { get; set; }

	/// <summary>
	/// Starts true so that any render before the first check finishes shows the loading state
	/// instead of the fallback.
	/// </summary>
	private bool _isValidating = true;
	private bool? _isValidSession;
	private Exception? _validationException;
	private Func<Task<bool>>? _lastValidator;

	private string EffectiveInvalidSessionMessage =>
		_validationException is null
			? InvalidSessionMessage
			: ValidationErrorMessage;

	protected override async Task OnParametersSetAsync()
	{
		// With ValidateOnParametersSet false, parameter updates validate only until a first result
		// exists. After that, only RefreshAsync starts a check.
		if (!ValidateOnParametersSet && _isValidSession is not null)
			return;

		// Skips revalidation when an equal delegate (same target and method) is passed again; a
		// lambda with a new closure on each parent render forces a new check.
		if (Equals(_lastValidator, OnValidateSession) && _isValidSession is not null)
			return;

		_lastValidator = OnValidateSession;
		await ValidateAsync();
	}

	public async Task RefreshAsync()
	{
		// Starting ValidateAsync before the first StateHasChanged lets its synchronous part set
		// _isValidating, so the loading view renders while the check is pending. The second render
		// shows the outcome.
		var validation = ValidateAsync();
		await InvokeAsync(StateHasChanged);
		await validation;
		await InvokeAsync(StateHasChanged);
	}

	private async Task ValidateAsync()
	{
		_isValidating = true;
		_validationException = null;

		try
		{
			// Without a validator, TreatMissingValidatorAsValid decides the result. It defaults to
			// false, so a guard with no OnValidateSession shows the fallback unless configured
			// otherwise.
			var isValid = OnValidateSession is null
				? TreatMissingValidatorAsValid
				: await OnValidateSession();

			_isValidSession = isValid;
			await SessionValidated.InvokeAsync(isValid);
		}
		catch (Exception exception)
		{
			// Any exception lands here, including one thrown by a SessionValidated handler after a
			// success. It marks the session invalid, switches the fallback text to
			// ValidationErrorMessage and raises SessionValidated with false.
			_validationException = exception;
			_isValidSession = false;
			await ValidationFailed.InvokeAsync(exception);
			await SessionValidated.InvokeAsync(false);
		}
		finally
		{
			// The loading flag is cleared even when a callback inside the catch block throws.
			_isValidating = false;
		}
	}

	private string GetClasses()
	{
		var classes = new List<string> { "neo-session-guard" };

		// Exactly one state class is added. is-validating comes first, then is-valid, then
		// has-error for a caught exception or is-invalid for a plain false result.
		if (_isValidating)
			classes.Add("is-validating");
		else if (_isValidSession == true)
			classes.Add("is-valid");
		else
			classes.Add(_validationException is null ? "is-invalid" : "has-error");

		if (!string.IsNullOrWhiteSpace(Class))
			classes.Add(Class);

		return string.Join(" ", classes);
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", GetClasses());
		__builder.AddAttribute(2, "style", Style);
		__builder.AddMultipleAttributes(3, AdditionalAttributes);

		if (_isValidating)
		{
			if (LoadingContent is not null)
			{
				__builder.AddContent(4, LoadingContent);
			}
			else
			{
				__builder.OpenComponent<NeoSkeleton>(5);
				__builder.AddComponentParameter(6, nameof(NeoSkeleton.Lines), LoadingLines);
				__builder.CloseComponent();
			}
		}
		else if (_isValidSession == true)
		{
			__builder.OpenElement(7, "div");
			__builder.AddAttribute(8, "class", "neo-session-guard-content");
			__builder.AddContent(9, ChildContent);
			__builder.CloseElement();
		}
		else
		{
			__builder.OpenElement(10, "div");
			__builder.AddAttribute(11, "class", "neo-session-guard-fallback");
			__builder.AddAttribute(12, "role", "alert");

			if (FallbackContent is not null)
			{
				__builder.AddContent(13, FallbackContent);
			}
			else
			{
				__builder.OpenComponent<NeoInlineMessage>(14);
				__builder.AddComponentParameter(15, nameof(NeoInlineMessage.Intent), MessageIntent.Warning);
				__builder.AddComponentParameter(16, nameof(NeoInlineMessage.Title), InvalidSessionTitle);
				__builder.AddComponentParameter(17, nameof(NeoInlineMessage.Message), EffectiveInvalidSessionMessage);
				__builder.CloseComponent();
			}

			__builder.CloseElement();
		}

		__builder.CloseElement();
	}
}
