// Stand-in for the remote services the program calls and that cannot be reached from here: the
// licence and free-licence servers, the credits server, the update server, the CSS validator, and
// the page-speed audit and field-data services, and the chat-completions service.
// Each is served on the path the program calls, so one base address (the TARANTULA_SERVICES
// environment variable of the program) points them all here. Listens on 127.0.0.1:5090 unless
// --urls says otherwise.
using System.Reflection;

namespace RemoteServices;

public static class StandIn
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>The stand-in, not yet started; a test starts it on "--urls http://127.0.0.1:0".</summary>
    public static WebApplication Create(params string[] args)
    {
        var folder = typeof(StandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "StandInFolder").Value;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = folder });
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5090");
        builder.Services.AddSingleton<Credits>();
        builder.Services.AddSingleton(new CssValidator(folder));
        builder.Services.AddSingleton<SpeedAudit>();

        var app = builder.Build();
        Licence.Map(app);
        app.Services.GetRequiredService<Credits>().Map(app);
        new ChatCompletions().Map(app);
        app.Services.GetRequiredService<SpeedAudit>().Map(app);
        app.MapGet("/appcasts/tarantula.json", () => Results.File(Path.Combine(folder, "appcasts", "tarantula.json"), "application/json"));
        app.MapGet("/nu/", async (string doc, CssValidator validator) => Results.Text(await validator.Check(doc), "text/plain; charset=utf-8"));
        return app;
    }
}
