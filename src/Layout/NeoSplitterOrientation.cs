/*
 * Orientation choices for the splitter: horizontal or vertical.
 */
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json.Serialization;

namespace SolleVo.UiKit.Blazor.Components.Layout;

public enum NeoSplitterOrientation
{
    Horizontal,
    Vertical
}
