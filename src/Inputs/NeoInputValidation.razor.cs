/*
 * Holds the parameters for a field's validation area: an id, an error flag with its text, and
 * helper and description text.
 */
using Microsoft.AspNetCore.Components;


#nullable enable

namespace SolleVo.UiKit.Blazor.Components.Inputs;



public partial class NeoInputValidation : ComponentBase
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public bool HasError { get; set; }
    [Parameter] public string? ErrorText { get; set; }

    [Parameter] public string? HelperText { get; set; }
    [Parameter] public string? Description { get; set; }
}
