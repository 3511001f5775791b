using CommunityToolkit.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;
using Tarantula_MAUI.Models;

namespace Tarantula_MAUI
{
    /// <summary>
    /// What the app's start sets up before the first view opens: the settings store, the language
    /// data and the services the views inject.
    /// </summary>
    public static class AppServices
    {
        public static IServiceCollection AddTarantula(this IServiceCollection services)
        {
            Globals.Settings = new TarantulaDb.SettingsManager(Globals.SettingsFile);
            Globals.Belrolia = new Belrolia.Belrolia("en");
            Spider.RemoteHosts.Base = Environment.GetEnvironmentVariable("TARANTULA_SERVICES");
            services.AddScoped<Invoke>();
            services.AddSingleton<IFileSaver>(FileSaver.Default);
            return services;
        }
    }
}
