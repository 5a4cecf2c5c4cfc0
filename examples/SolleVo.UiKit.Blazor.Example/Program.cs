using Microsoft.FluentUI.AspNetCore.Components;
using SolleVo.UiKit.Blazor.Example.Components;

var builder = WebApplication.CreateBuilder(args);
// The example has its own wwwroot: without this, `dotnet run` outside Development serves only it
// and not the library's _content/ files.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
