/*
 * Wraps child content in an outer and an inner div. While IsReadOnly is true (the default), it
 * adds the is-readonly class and uses ToolTipText as the title. It does not disable or intercept
 * the children itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Security;

public class NeoReadonlyGuard : ComponentBase
{
	[Parameter]
	public bool IsReadOnly { get; set; } = true;
	[Parameter]
	public string? ToolTipText { get; set; }

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	[Parameter]
	public string? Class { get; set; }

	[Parameter]
	public string? Style { get; set; }

	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object>? AdditionalAttributes { get; set; }
	[Parameter]
	public string? Description { get; set; }

	private string GetClasses()
	{
		var classes = new List<string>
		{
			"neo-readonly-guard"
		};

		if (IsReadOnly)
			classes.Add("is-readonly");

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
		// A null title while editable makes Blazor omit the attribute, so no tooltip remains after
		// IsReadOnly turns false.
		__builder.AddAttribute(4, "title", IsReadOnly ? ToolTipText : null);

		__builder.OpenElement(5, "div");
		__builder.AddAttribute(6, "class", "neo-readonly-guard-content");
		__builder.AddContent(7, ChildContent);
		__builder.CloseElement();

		__builder.CloseElement();
	}
}
