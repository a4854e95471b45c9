/*
 * Registers a manager type as scoped, built by a caller-supplied factory from the config database
 * connection string and the current domain user name.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Utils.Helpers;

namespace Gallerel.Libraries.AspNetCore.DependencyInjection;

public static class Extensions
{
    public static IServiceCollection RegisterManager<T>(
        this IServiceCollection services,
        Func<string, string, T> factory,
        bool cachable = true) where T : class
    {
        services.AddScoped(sp =>
        {
            // IOptionsSnapshot is read per scope, so each scope sees the latest connection string.
            // A null value or account name throws when the manager is resolved, not when it is
            // registered.
            var connectionstring = sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value.GallerelConfigDatabaseConnectionString;
            ArgumentNullException.ThrowIfNull(connectionstring, "gallerelConfigDatabaseConnectionstring");
            var accountName = DomainUserNameHelper.GetCurrentDomainUserName(sp);
            ArgumentNullException.ThrowIfNull(accountName, "accountName");

            return factory(connectionstring, accountName);
        });
        return services;
    }
}
