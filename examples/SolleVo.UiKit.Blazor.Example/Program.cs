using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Example.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the library's and FluentUI's static web assets from the build output in any environment
// (dotnet run without launch settings runs as Production).
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
