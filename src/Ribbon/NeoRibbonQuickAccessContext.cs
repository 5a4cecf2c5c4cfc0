namespace SolleVo.UiKit.Blazor.Components.Ribbon;

/// <summary>
/// Connects quick-access button state with the ribbon host.
/// </summary>
internal sealed class NeoRibbonQuickAccessContext
{
    internal event Func<NeoRibbonCommand, Task>? AddRequested;

    /// <summary>
    /// With no subscriber this completes immediately; with several, only the last handler's task is
    /// returned.
    /// </summary>
    internal Task RequestAddAsync(NeoRibbonCommand command)
        => AddRequested?.Invoke(command) ?? Task.CompletedTask;
}

/// <summary>
/// Provides lifecycle information to a quick-access item control.
/// </summary>
internal sealed class NeoRibbonQuickAccessItemContext { }
