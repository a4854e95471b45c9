using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.SecretManagement;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Read-only provider that returns another provider's raw value, decrypting values that start with
/// the protected prefix and caching the plaintext per ciphertext.
/// </summary>
public class DecryptionConfigurationProvider : ConfigurationProvider
{
    private const string ProtectedPrefix = "PROTECTED_";
    private readonly IConfigurationRoot _root;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Keyed by the full protected string, so two keys that hold the same ciphertext share one
    /// decryption, and a changed ciphertext misses the cache and is decrypted again.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _cache = new(StringComparer.Ordinal);

    // Decryption calls back into IConfiguration (secret manager configuration), which re-enters
    // this provider. A thread-static guard short-circuits that re-entrant lookup instead of
    // recursing. Config reads happen on the request's thread, so a [ThreadStatic] flag is safe.
    [ThreadStatic]
    private static bool _decrypting;

    public DecryptionConfigurationProvider(IConfigurationRoot root, IServiceProvider serviceProvider)
    {
        _root = root;
        _serviceProvider = serviceProvider;
    }

    public override bool TryGet(string key, out string? value)
    {
        value = null;

        // Defensive: if a lookup re-enters from inside decryption, refuse to recurse.
        if (_decrypting)
        {
            return false;
        }

        // Walk providers from highest to lowest priority, skipping decryption providers,
        // and take the first raw value found. This reads the raw values of the other providers
        // without walking the whole configuration tree.
        IList<IConfigurationProvider> providers = _root.Providers as IList<IConfigurationProvider>
            ?? _root.Providers.ToList();

        // Later providers override earlier ones, so scanning from the end returns the same raw
        // value the root would return.
        for (int i = providers.Count - 1; i >= 0; i--)
        {
            var provider = providers[i];

            // Skipping every decryption provider, including this one, keeps the lookup from
            // calling itself without end.
            if (provider is DecryptionConfigurationProvider)
            {
                continue;
            }

            if (provider.TryGet(key, out var raw))
            {
                // The prefix test ignores case here, while the save path's test is case-sensitive;
                // a null raw value is returned as null and still counts as found.
                value = raw != null && raw.StartsWith(ProtectedPrefix, StringComparison.OrdinalIgnoreCase)
                    ? _cache.GetOrAdd(raw, Decrypt)
                    : raw;

                return true;
            }
        }

        return false;
    }

    public override void Load()
    {
        // Nothing to load; values are resolved on demand from the other providers.
    }

    /// <summary>
    /// Runs inside GetOrAdd, so two threads can decrypt the same value at once; only one result is
    /// kept.
    /// </summary>
    private string Decrypt(string encryptedValue)
    {
        _decrypting = true;

        try
        {
            // SecretManager is resolved from a new scope on each decryption so that no scoped
            // instance outlives this call.
            using var scope = _serviceProvider.CreateScope();
            var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

            return secretManager.DecryptAsync(encryptedValue).GetAwaiter().GetResult();
        }
        finally
        {
            // Cleared in finally so that a failed decryption does not leave this thread's lookups
            // returning false.
            _decrypting = false;
        }
    }
}
