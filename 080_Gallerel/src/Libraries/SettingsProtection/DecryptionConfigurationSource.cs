using Microsoft.Extensions.Configuration;

using System;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Configuration source that builds the decrypting provider; it keeps the service provider so the
/// provider can resolve SecretManager when a value is first read.
/// </summary>
public class DecryptionConfigurationSource : IConfigurationSource
{
    private readonly IServiceProvider _serviceProvider;

    public DecryptionConfigurationSource(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        // The decryption provider reads the other configuration providers, so it must be added
        // via builder.Configuration.AddDecryption(...). That ConfigurationManager is both the
        // builder and the IConfigurationRoot; a plain IConfigurationBuilder is not a root.
        if (builder is not IConfigurationRoot configurationRoot)
        {
            throw new InvalidOperationException(
                "AddDecryption must be called on builder.Configuration (a ConfigurationManager) so the decryption provider can read the live configuration providers.");
        }

        // The root passed here is the same object still being built, so providers added after this
        // one are seen too.
        return new DecryptionConfigurationProvider(configurationRoot, _serviceProvider);
    }
}
