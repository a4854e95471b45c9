namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.DependencyInjection;
    using Gallerel.Agent.Core;

    /// <summary>
    /// Wires up protection: the file is encrypted by a background service and decrypted when
    /// options are built.
    /// </summary>
    public static class SettingProtectionExtensions
    {
        /// <summary>
        /// This must be called before the app is built, since it registers services and options.
        /// </summary>
        public static void AddSettingsProtectionService(this WebApplicationBuilder builder)
        {
            // Singleton, so the options post-configure step and the hosted service resolve the
            // same protector.
            builder.Services.AddSingleton<ISettingsProtectionService<SettingsModel>, SettingsModelProtectionService>();

            // Need to register SettingsModel as a dependency injection service to be able to use it in the AddSettingsProtectionService method
            builder.Services.AddOptions<SettingsModel>()
                .Bind(builder.Configuration.GetSection("AgentSettings"))
                .ValidateDataAnnotations()
                .ValidateOnStart()
                .PostConfigure<IServiceProvider>((settings, sp) =>
                {
                    // PostConfigure runs after binding, so the bound values still carry the
                    // "PROTECTED_" prefix at this point.
                    var protectionService = sp.GetRequiredService<ISettingsProtectionService<SettingsModel>>();
                    // Unprotect edits and returns the same instance, so the options object ends up
                    // holding plain values.
                    settings = protectionService.Unprotect(settings);
                });

            // DapperContext reads the agent database's connection string from the scope's snapshot.
            builder.Services.AddScoped<Interfaces.IAgentDatabaseSettings>(sp => sp.GetRequiredService<Microsoft.Extensions.Options.IOptionsSnapshot<SettingsModel>>().Value);

            // Need to register the SettingsModelProtectSettingsBackgroundService as a background service to be able to use it in the AddSettingsProtectionService method
            builder.Services.AddHostedService<SettingsModelProtectSettingsBackgroundService>();
        }

    }
}
