/*
 * Sets ApplicationName on the connection-strings settings model through PostConfigure.
 * PostConfigure runs after all regular Configure actions, so this value overrides whatever
 * configuration binding supplied. A null or whitespace name is rejected when this method is
 * called, not later when the options are first built.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.AspNetCore.SettingModels;
using System;

namespace Gallerel.Libraries.AspNetCore.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="ConnectionStringsSettingsModel"/>.
    /// </summary>
    public static class ConfigConnectionNamingExtensions
    {
        /// <summary>
        /// Sets the application name on the <see cref="ConnectionStringsSettingsModel"/> so that connection names include the application name.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/> to configure.</param>
        /// <param name="applicationName">The application name to use for connection naming.</param>
        /// <returns>The <see cref="IServiceCollection"/> for chaining.</returns>
        public static IServiceCollection NameConfigConnection(this IServiceCollection services, string applicationName)
        {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentException.ThrowIfNullOrWhiteSpace(applicationName);

            return services.PostConfigure<ConnectionStringsSettingsModel>(model => model.ApplicationName = applicationName);
        }
    }
}
