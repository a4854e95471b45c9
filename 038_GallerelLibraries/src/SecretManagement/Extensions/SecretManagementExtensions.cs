using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Algorithms;
using Gallerel.Libraries.SecretManagement.CertificateStores;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Providers;
using Gallerel.Libraries.SecretManagement.Services;

namespace Gallerel.Libraries.SecretManagement.Extensions;

/// <summary>
/// Registers the secret management services.
/// </summary>
public static class SecretManagementExtensions
{
    /// <summary>
    /// Binds <see cref="SecretManagementModel"/> to the given section and registers the certificate
    /// stores, algorithms, providers, certificate creation service and <see cref="SecretManager"/>.
    /// </summary>
    public static IServiceCollection AddSecretManagement(this IServiceCollection services, IConfigurationSection configurationSection)
    {
        services.Configure<SecretManagementModel>(configurationSection);
        // Needed by DataProtectionApiAlgorithm for values protected before certificates were used.
        services.AddDataProtection();

        // Stores are resolvable by their own type and as ICertificateStore for the provider.
        services.AddScoped<WindowsCertificateStore>();
        services.AddScoped<FileCertificateStore>();
        services.AddScoped<ICertificateStore>(sp => sp.GetRequiredService<WindowsCertificateStore>());
        services.AddScoped<ICertificateStore>(sp => sp.GetRequiredService<FileCertificateStore>());
        services.AddScoped<CertificateStoreProvider>();
        services.AddScoped<ICertificateStoreProvider>(sp => sp.GetRequiredService<CertificateStoreProvider>());

        services.AddScoped<IEncryptionAlgorithm, AesRsaOaepAlgorithm>();
        services.AddScoped<DataProtectionApiAlgorithm>();
        services.AddScoped<EncryptionAlgorithmProvider>();

        services.AddScoped<AutomaticCertificateCreationService>();
        services.AddScoped<SecretManager>();

        return services;
    }

    /// <summary>
    /// Creates the encryption certificate at startup when automatic creation is enabled and none exists.
    /// </summary>
    public static async Task CreateCertificateIfNonExistAsync(this Microsoft.Extensions.Hosting.IHost app)
    {
        using var scope = app.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<AutomaticCertificateCreationService>().CreateCertificateIfNeededAsync();
    }
}
