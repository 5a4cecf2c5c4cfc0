/*
 * Registers the dialog and toast services as scoped, so each dependency-injection scope shares one
 * instance of each between callers and subscribing components.
 */
using Microsoft.Extensions.DependencyInjection;

namespace SolleVo.UiKit.Blazor.Components.Overlays;

public static class NeoOverlayServiceCollectionExtensions
{
    public static IServiceCollection AddNeoOverlays(this IServiceCollection services)
    {
        services.AddScoped<NeoDialogService>();
        services.AddScoped<NeoToastService>();
        return services;
    }
}
