using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;

namespace SolleVo.UiKit.Blazor.Tests;

/// <summary>
/// bunit context with the services the library's callers register (FluentUI), and JS interop in
/// loose mode, since the browser modules do not run under bunit.
/// </summary>
public abstract class TestBase : BunitContext
{
    protected TestBase()
    {
        Services.AddFluentUIComponents();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }
}
