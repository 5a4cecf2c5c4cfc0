/*
 * Renders a keyboard-focusable span that combines an optional icon, a visible text and child
 * content. The icon key is either normalized from IconKey or chosen by Intent. The tooltip falls
 * back from ToolTip to TargetAction to the visible text. The aria-label joins the visible text and
 * the tooltip, except in IconOnly mode, where it is the tooltip alone. CSS classes encode the
 * intent, display mode, compactness and whether a target action is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SolleVo.UiKit.Blazor.Components.Presentation;

namespace SolleVo.UiKit.Blazor.Components.Security;

public class NeoPermissionHint : ComponentBase
{
	[Parameter]
	public string? Text { get; set; }

	[Parameter]
	public string? ToolTip { get; set; }

	[Parameter]
	public string? IconKey { get; set; }

	[Parameter]
	public string? TargetAction { get; set; }

	[Parameter]
	public NeoPermissionHintDisplayMode DisplayMode { get; set; }

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	[Parameter]
	public string? Class { get; set; }

	[Parameter]
	public string? Style { get; set; }

	[Parameter(CaptureUnmatchedValues = true)]
	public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
	[Parameter]
	public string? Description { get; set; }

	private bool IsIconOnly => DisplayMode == NeoPermissionHintDisplayMode.IconOnly;
	private string? IconKeyOrDefault
	{
		get
		{
			var normalized = NormalizeIconKey(IconKey);

			// Warning and Error intents get their own icon, and every other intent, Neutral
			// included, gets "info". Because this always yields a non-null key, the blank check in
			// BuildRenderTree never drops the icon.
			normalized ??= Intent switch
			{
				NeoPermissionHintIntent.Warning => "warning",
				NeoPermissionHintIntent.Error => "error",
				_ => "info"
			};

			return normalized;
		}
	}

	private static string? NormalizeIconKey(string? iconKey)
	{
		if (string.IsNullOrWhiteSpace(iconKey))
			return null;

		// Example: " Dark_Mode Icon" is trimmed, lowercased and hyphenated into "dark-mode-icon".
		// Each inner space becomes its own hyphen.
		return iconKey
			.Trim()
			.ToLowerInvariant()
			.Replace('_', '-')
			.Replace(' ', '-');
	}
	private string? resolvedToolTip
	{
		get
		{
			// A whitespace-only ToolTip counts as missing. The chain always ends in non-blank text
			// because visibleText has a default.
			if (string.IsNullOrWhiteSpace(ToolTip))
				return string.IsNullOrWhiteSpace(TargetAction) ? visibleText : TargetAction;
			return ToolTip;
		}
	}

	private string visibleText
	{
		get
		{
			if (!string.IsNullOrWhiteSpace(Text))
				return Text!;
			return "No disponible";
		}
	}

	private string accessibleText
	{
		get
		{
			if (!IsIconOnly)
			{
				// The tooltip is appended only when it differs from the visible text. This avoids
				// a doubled phrase when neither ToolTip nor TargetAction is set.
				if (!string.Equals(resolvedToolTip, visibleText, StringComparison.Ordinal))
					return $"{visibleText}. {resolvedToolTip}";
				return visibleText;
			}
			else
				return resolvedToolTip!;
		}
	}

	[Parameter]
	public NeoPermissionHintIntent Intent { get; set; } = NeoPermissionHintIntent.Info;

	[Parameter]
	public bool IsCompact { get; set; } = true;

	[Parameter]
	public bool ShowIcon { get; set; } = true;

	[Parameter]
	public bool ShowText { get; set; } = true;

	private string GetClasses()
	{
		var classes = new List<string>
		{
			"neo-permission-hint",
			Intent switch
			{
				NeoPermissionHintIntent.Neutral => "intent-neutral",
				NeoPermissionHintIntent.Warning => "intent-warning",
				NeoPermissionHintIntent.Error => "intent-error",
				_ => "intent-info"
			},
			DisplayMode switch
			{
				NeoPermissionHintDisplayMode.Inline => "display-inline",
				NeoPermissionHintDisplayMode.IconOnly => "display-icononly",
				_ => "display-badge"
			}
		};

		if (IsCompact)
			classes.Add("compact");

		if (!string.IsNullOrWhiteSpace(TargetAction))
			classes.Add("has-target-action");

		if (!string.IsNullOrWhiteSpace(Class))
			classes.Add(Class);

		return string.Join(" ", classes);
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// IconOnly mode shows the icon even when ShowIcon is false, so that mode is not left
		// without both icon and text.
		var hasIcon = (ShowIcon || IsIconOnly) && !string.IsNullOrWhiteSpace(IconKeyOrDefault);

		__builder.OpenElement(0, "span");
		__builder.AddAttribute(1, "class", GetClasses());
		__builder.AddAttribute(2, "style", Style);
		__builder.AddMultipleAttributes(3, AdditionalAttributes);
		// tabindex 0 puts the hint in the keyboard focus order, so focus can reach the element
		// that carries the title and aria-label.
		__builder.AddAttribute(4, "tabindex", "0");
		__builder.AddAttribute(5, "title", resolvedToolTip);
		__builder.AddAttribute(6, "aria-label", accessibleText);

		if (hasIcon)
		{
			__builder.OpenElement(7, "span");
			__builder.AddAttribute(8, "class", "neo-permission-hint-icon");
			__builder.AddAttribute(9, "aria-hidden", "true");

			__builder.OpenComponent<NeoIcon>(10);
			__builder.AddComponentParameter(11, nameof(NeoIcon.Name), IconKeyOrDefault);
			__builder.CloseComponent();

			__builder.CloseElement();
		}

		if (!IsIconOnly && ShowText)
		{
			__builder.OpenElement(12, "span");
			__builder.AddAttribute(13, "class", "neo-permission-hint-text");
			__builder.AddContent(14, visibleText);
			__builder.CloseElement();
		}

		__builder.AddContent(15, ChildContent);
		__builder.CloseElement();
	}
}
