using System.Collections.Concurrent;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Configuration provider that exposes decrypted values for keys stored as
/// "PROTECTED_*". It reads from the other configuration providers already
/// added to the builder and transparently presents the decrypted value
/// under the original key. As long as DecryptionConfigurationProvider is
/// registered after the providers that hold the protected values, the rest
/// of the application can read the settings as usual.
/// </summary>
public class DecryptionConfigurationProvider(
    IConfigurationRoot root,
    IServiceProvider serviceProvider) : ConfigurationProvider
{
    private const string ProtectedPrefix = "PROTECTED_";

    private readonly IConfigurationRoot _root = root;
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly ConcurrentDictionary<string, string> _cache = new(StringComparer.Ordinal);

    // Guards against recursion: decrypting can call back into configuration.
    [ThreadStatic]
    private static bool _decrypting;

    public override bool TryGet(string key, out string value)
    {
        value = null;

        // A lookup made while this thread is decrypting skips this provider, so configuration
        // reads from the secret manager cannot re-enter Decrypt and recurse.
        if (_decrypting)
        {
            return false;
        }

        var providers = _root.Providers as IList<IConfigurationProvider>
            ?? _root.Providers.ToList();

        // Last registered wins, mirroring IConfiguration's precedence rules.
        for (var i = providers.Count - 1; i >= 0; i--)
        {
            var provider = providers[i];

            // Skips itself and any other decryption provider, which would otherwise loop back
            // through the same provider list.
            if (provider is DecryptionConfigurationProvider)
            {
                continue;
            }

            if (!provider.TryGet(key, out var raw))
            {
                continue;
            }

            // Prefix match ignores case, so "protected_..." is decrypted too. The cache is keyed
            // by the full encrypted text, so each distinct ciphertext is decrypted once per
            // provider instance, even when several keys share it.
            value = raw is not null
                && raw.StartsWith(ProtectedPrefix, StringComparison.OrdinalIgnoreCase)
                ? _cache.GetOrAdd(raw, Decrypt)
                : raw;

            return true;
        }

        return false;
    }

    /// <summary>
    /// The provider has no backing store of its own; values are fetched on
    /// demand from the other providers. Nothing to load.
    /// </summary>
    public override void Load()
    {
    }

    private string Decrypt(string encryptedValue)
    {
        _decrypting = true;
        try
        {
            // A scope per call lets SecretManager be registered as scoped; the scope is disposed
            // before the value is returned.
            using var scope = _serviceProvider.CreateScope();

            var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

            // Blocks on the async call because TryGet is synchronous.
            return secretManager.DecryptAsync(encryptedValue).GetAwaiter().GetResult();
        }
        finally
        {
            _decrypting = false;
        }
    }
}
