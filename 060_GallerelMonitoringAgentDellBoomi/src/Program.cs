/*
 * Starts the older Boomi agent: its settings file (Settings.json beside the program), the Boomi
 * platform API client at the settings' ApiUri, the worker that reads each account into the
 * BoomiStateHolder, the Razor templates the actions render and X-ApiKey sign-in on every route.
 */
using System.Reflection;

using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Authentication.XApiKey;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Gallerel.MonitoringAgent.DellBoomi.App.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.WorkerItems;

namespace Gallerel.MonitoringAgent.DellBoomi.App
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);

            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly()));

            var settingsService = new SettingsService<SettingsModel>(Path.Combine(builder.Environment.ContentRootPath, "Settings.json"));
            builder.Services.AddSingleton<ISettingsService<SettingsModel>>(settingsService);

            builder.Services.AddHttpClient(BoomiApiHelper.HttpClientName, client =>
                client.BaseAddress = new Uri(settingsService.CurrentValue.ApiUri.TrimEnd('/') + "/"));
            builder.Services.AddSingleton<BoomiStateHolder>();
            builder.Services.AddHostedService<TimedHostedService>();

            builder.Services.AddHttpContextAccessor();
            builder.Services.AddScoped<IViewRenderService, ViewRenderService>();
            builder.Services.AddScoped<IDiagnosticsService, DiagnosticsService>();
            builder.Services.AddControllersWithViews().AddNewtonsoftJson();
            builder.Services.AddXApiKeyAuthentication();

            var app = builder.Build();

            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();

            app.Run();
        }
    }
}
