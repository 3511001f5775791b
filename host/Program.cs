// Stands in for the MAUI BlazorWebView host (MauiProgram): it sets up the app's start and serves
// its components with interactive server rendering on the address given by --urls.
using Microsoft.Extensions.FileProviders;
using Tarantula_MAUI;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
// The app's BlazorWebView has one window that never leaves one behind; here a window whose
// connection is gone is disposed at once (none is kept for a reconnect), so its components stop
// answering the Controller's events.
builder.Services.AddRazorComponents().AddInteractiveServerComponents(o => o.DisconnectedCircuitMaxRetained = 0);
builder.Services.AddTarantula();

var app = builder.Build();
app.UseStaticFiles();
// The images the markup names, in their images/ and Images/ folders (paths are case-sensitive here).
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "assets")) });
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "node_modules", "bootstrap", "dist")),
    RequestPath = "/lib/bootstrap",
});
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<Host.App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(Tarantula_MAUI.Views.Shared.MainLayout).Assembly);
app.Run();
