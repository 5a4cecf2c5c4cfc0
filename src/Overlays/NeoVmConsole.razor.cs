namespace SolleVo.UiKit.Blazor.Components.Overlays;

/// <summary>
/// Fit is the default view mode because it is declared first.
/// </summary>
public enum NeoVmConsoleViewMode
{
    Fit,
    ActualSize,
    Scale
}

/// <summary>
/// String constants identifying NeoVmConsole commands the JS bridge accepts.
/// Stored as <see cref="string"/> so they're stable across JS reflection
/// and easier to wire from other Razor markup.
/// </summary>
public static class NeoVmConsoleCommands
{
    /// <summary>
    /// These strings are matched on the JS side, so renaming a value breaks the bridge.
    /// </summary>
    public const string PasteText = "paste-text";
    public const string CtrlAltDel = "ctrl-alt-del";
    public const string VirtualKeyboard = "virtual-keyboard";
    public const string ViewMode = "view-mode";
    public const string Focus = "focus";
}
