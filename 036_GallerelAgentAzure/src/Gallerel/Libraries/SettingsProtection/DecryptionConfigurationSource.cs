/*
 * Configuration source whose Build passes the live configuration root and the stored service
 * provider to DecryptionConfigurationProvider. It throws InvalidOperationException unless the
 * builder is also an IConfigurationRoot, as a ConfigurationManager is.
 */
using Microsoft.Extensions.Configuration;

using System;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Configuration source that supplies the DecryptionConfigurationProvider.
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
        // A plain ConfigurationBuilder is not a root, so it fails here instead of yielding a
        // provider.
        if (builder is not IConfigurationRoot configurationRoot)
        {
            throw new InvalidOperationException(
                "AddDecryption must be called on builder.Configuration (a ConfigurationManager) " +
                "so the decryption provider can read the live configuration providers.");
        }

        return new DecryptionConfigurationProvider(configurationRoot, _serviceProvider);
    }
}
