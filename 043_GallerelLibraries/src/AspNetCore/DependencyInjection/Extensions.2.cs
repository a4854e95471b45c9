/*
 * Registers a scoped factory for T that builds each instance from the config database connection
 * string and the current domain user name. Each DI scope (each request in ASP.NET Core) reads
 * fresh settings through IOptionsSnapshot and gets its own instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Utils.Helpers;
using System;

namespace Gallerel.Libraries.AspNetCore.DependencyInjection;

public static class Extensions
{
    public static IServiceCollection RegisterManager<T>(this IServiceCollection services, Func<string, string, T> factory, bool isWebApp = true) where T : class
    {
        services.AddScoped(sp =>
        {
            var options = sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value;

            string gallerelConfigDatabaseConnectionstring = options.GallerelConfigDatabaseConnectionString;
            // A missing connection string or user name throws ArgumentNullException when T is
            // resolved, not at registration. The factory receives the connection string first and
            // the account name second.
            ArgumentNullException.ThrowIfNull(gallerelConfigDatabaseConnectionstring, nameof(gallerelConfigDatabaseConnectionstring));

            string accountName = DomainUserNameHelper.GetCurrentDomainUserName(sp);
            ArgumentNullException.ThrowIfNull(accountName, nameof(accountName));

            return factory(gallerelConfigDatabaseConnectionstring, accountName);
        });

        return services;
    }
}
