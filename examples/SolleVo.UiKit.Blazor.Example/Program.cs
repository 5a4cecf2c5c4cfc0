using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Example.Components;
using SolleVo.UiKit.Blazor.Components.Overlays;

var builder = WebApplication.CreateBuilder(args);
// Serves the library's _content files when the example runs from its build output in any environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();
builder.Services.AddNeoOverlays();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
