/*
 * Registers settings protection in the service container. SettingsModel is bound from the
 * AgentSettings section and validated by data annotations when the host starts. A post-configure
 * step passes it through the protection service's Unprotect, and a hosted background service is
 * added.
 */
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.Core;

namespace Gallerel.Agent.PickupService.Core.Models;

public static class SettingProtectionExtensions
{
    public static void AddSettingsProtectionService(this WebApplicationBuilder builder)
    {
        // As a singleton, one protection instance serves every options build and every other
        // consumer.
        builder.Services.AddSingleton<ISettingsProtectionService<SettingsModel>, SettingsModelProtectionService>();

        // Register strongly-typed settings with validation
        builder.Services
               .AddOptions<SettingsModel>()
               .Bind(builder.Configuration.GetSection(
                   "AgentSettings"))
               .ValidateDataAnnotations()
               .ValidateOnStart()
               .PostConfigure<IServiceProvider>((settings, sp) =>
               {
                   // Options run post-configure before validation, so the data annotations check
                   // the values after this step.
                   var protector = sp.GetRequiredService<ISettingsProtectionService<SettingsModel>>();
                   settings = protector.Unprotect(settings);
               });

        // add ProtectSettingsBackgroundService
        builder.Services.AddHostedService<SettingsModelProtectSettingsBackgroundService>();

    }
}
