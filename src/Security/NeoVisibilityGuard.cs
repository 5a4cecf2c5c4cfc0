/*
 * Renders its child content inside an outer and an inner div only when IsContentVisible is true.
 * When it is false, the component renders nothing at all rather than a hidden element.
 * RequiredPermission is not evaluated here and only adds a marker class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolleVo.UiKit.Blazor.Components.Security;

public class NeoVisibilityGuard : ComponentBase
{
	[Parameter]
	public bool IsContentVisible { get; set; } = true;
	[Parameter]
	public string? RequiredPermission { get; set; }

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	// ---------------- FluentUI Common Parameters ----------------
	/// <summary>
	/// Obtiene o establece clases CSS adicionales.
	/// </summary>
	[Parameter]
	public string? Class { get; set; }

	/// <summary>
	/// Obtiene o establece estilos CSS inline.
	/// </summary>
	[Parameter]
	public string? Style { get; set; }

	/// <summary>
	/// Captura atributos no reconocidos.
	/// </summary>
	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object>? AdditionalAttributes { get; set; }
	[Parameter]
	public string? Description { get; set; }

	private string GetClasses()
	{
		var classes = new List<string>
		{
			"neo-visibility-guard"
		};

		if (IsContentVisible)
			classes.Add("is-visible");
		else
			classes.Add("is-hidden");

		// Only presence matters: any non-blank RequiredPermission adds has-required-permission,
		// whatever its value.
		if (!string.IsNullOrWhiteSpace(RequiredPermission))
			classes.Add("has-required-permission");

		if (!string.IsNullOrWhiteSpace(Class))
			classes.Add(Class);

		return string.Join(" ", classes);
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// Returning before OpenElement leaves the render tree empty. Hidden children are therefore
		// removed from the tree, and they are created anew when shown again.
		if (!IsContentVisible)
			return;

		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", GetClasses());
		__builder.AddAttribute(2, "style", Style);
		__builder.AddMultipleAttributes(3, AdditionalAttributes);

		__builder.OpenElement(4, "div");
		__builder.AddAttribute(5, "class", "neo-visibility-guard-content");
		__builder.AddContent(6, ChildContent);
		__builder.CloseElement();

		__builder.CloseElement();
	}
}
