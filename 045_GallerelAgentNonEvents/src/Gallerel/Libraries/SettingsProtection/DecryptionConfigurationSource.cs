using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;

using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Decrypt settings source.
/// </summary>
/// <seealso cref="Microsoft.Extensions.Configuration.IConfigurationSource" />
public class DecryptionConfigurationSource : IConfigurationSource
{
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="DecryptionConfigurationSource"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    public DecryptionConfigurationSource(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Builds the specified builder.
    /// </summary>
    /// <param name="builder">The builder.</param>
    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        var provider = new DecryptionConfigurationProvider(builder, _serviceProvider);
        return provider;
    }
}

/// <summary>
/// Decrypt settings provider.
/// </summary>
/// <seealso cref="Microsoft.Extensions.Configuration.ConfigurationProvider" />
public class DecryptionConfigurationProvider : ConfigurationProvider
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IConfiguration _configuration;
    private IDisposable _changeTokenRegistration;

    /// <summary>
    /// Initializes a new instance of the <see cref="DecryptionConfigurationProvider"/> class.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="serviceProvider">The service provider.</param>
    public DecryptionConfigurationProvider(IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Builds every other source into a private root; skipping this type keeps the provider
        // from building and reading itself recursively.
        var providers = builder.Sources
            .Where(s => s is not DecryptionConfigurationSource).Select(s => s.Build(builder)).ToList();
        _configuration = new ConfigurationRoot(providers);
        Load();
        RegisterChangeToken();
    }

    /// <summary>
    /// Load settings from chained sources and Decrypts if necessary.
    /// </summary>
    public override void Load()
    {
        var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        var settings = _configuration.AsEnumerable();
        foreach (var (key, value) in settings)
        {
            // Only values carrying the PROTECTED_ prefix, matched case-insensitively, are stored
            // here; plain and empty values come from the other providers.
            if (!string.IsNullOrEmpty(value) && value.StartsWith("PROTECTED_", StringComparison.OrdinalIgnoreCase))
            {
                var decryptedValue = Decrypt(value);
                data[key] = decryptedValue;
            }
        }

        // Data is replaced as a whole, so a key whose value is no longer protected drops out of
        // this provider on reload.
        Data = data;
    }

    private void RegisterChangeToken()
    {
        // Disposing the earlier registration keeps a second call from leaving two callbacks
        // attached.
        _changeTokenRegistration?.Dispose();
        // Fires whenever any inner source reloads; Load runs before OnReload so consumers see the
        // new decrypted values.
        _changeTokenRegistration = ChangeToken.OnChange(
            () => _configuration.GetReloadToken(),
            () =>
            {
                Load();
                OnReload();
            });
    }

    private string Decrypt(string encryptedValue)
    {
        // A new scope per value gives each decryption its own scoped SecretManager.
        using var scope = _serviceProvider.CreateScope();
        var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();
        // Blocks on the async call because Load is synchronous; a decryption failure propagates
        // and stops the load.
        var decryptedValue = secretManager.DecryptAsync(encryptedValue).GetAwaiter().GetResult();

        return decryptedValue;
    }
}
