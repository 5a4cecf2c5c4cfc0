/*
 * Holds the result of a console clipboard operation as a success flag, an optional error code and
 * a message, created through the two factory methods.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed record NeoConsoleClipboardResult(bool Ok, string? ErrorCode, string? Message)
{
    public static NeoConsoleClipboardResult Success(string? message = null) => new(true, null, message);
    public static NeoConsoleClipboardResult Failure(string code, string message) => new(false, code, message);
}
