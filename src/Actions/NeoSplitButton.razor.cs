/*
 * Holds one secondary action of a split button: its label, disabled flag and click callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SolleVo.UiKit.Blazor.Components.Actions;

public sealed class NeoSplitButtonItem
{
    public string Label { get; set; } = string.Empty;
    public bool Disabled { get; set; }
    public EventCallback<MouseEventArgs> OnClick { get; set; }
}
