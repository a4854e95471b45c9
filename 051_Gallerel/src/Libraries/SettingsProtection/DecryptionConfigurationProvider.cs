/*
 * Answers configuration lookups by asking the other providers of the live configuration root for
 * the key and returning the first hit. Values beginning with PROTECTED_ (any case) are decrypted
 * through a SecretManager from a fresh DI scope, and each result is cached per ciphertext. A
 * thread-static flag makes this provider report nothing while a decryption runs on the same
 * thread.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection
{
    public class DecryptionConfigurationProvider : ConfigurationProvider
    {
        private const string ProtectedPrefix = "PROTECTED_";

        /// <summary>
        /// Keyed by the whole protected string, so equal ciphertexts are decrypted once per
        /// provider instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _cache =
            new(StringComparer.Ordinal);

        private readonly IConfigurationRoot _root;
        private readonly IServiceProvider _serviceProvider;

        [ThreadStatic] private static bool _decrypting;

        public DecryptionConfigurationProvider(IConfigurationRoot root, IServiceProvider serviceProvider)
        {
            _root = root;
            _serviceProvider = serviceProvider;
        }

        public override bool TryGet(string key, out string? value)
        {
            value = null;

            
            if (_decrypting)
            {
                return false;
            }

            var providers = _root.Providers as IList<IConfigurationProvider> ?? _root.Providers.ToList();

            // Walks from last to first because later providers override earlier ones, so the first
            // hit is the effective value.
            for (var i = providers.Count - 1; i >= 0; i--)
            {
                var provider = providers[i];
                // Skipping decryption providers keeps TryGet from calling itself endlessly.
                if (provider is DecryptionConfigurationProvider)
                {
                    continue;
                }

                if (!provider.TryGet(key, out var raw))
                {
                    continue;
                }

                value = raw is not null && raw.StartsWith(ProtectedPrefix, StringComparison.OrdinalIgnoreCase)
                    ? _cache.GetOrAdd(raw, Decrypt)
                    : raw;
                return true;
            }

            return false;
        }

        public override void Load()
        {
        }

        private string Decrypt(string encryptedValue)
        {
            _decrypting = true;
            try
            {
                using var scope = _serviceProvider.CreateScope();
                var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

                // Blocks on the async call because TryGet is synchronous.
                return secretManager.DecryptAsync(encryptedValue).GetAwaiter().GetResult();
            }
            finally
            {
                // Cleared in finally so a throwing decryption doesn't leave lookups disabled on
                // this thread.
                _decrypting = false;
            }
        }
    }
}
