using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.SecretManagement;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// Configuration source that wraps <see cref="DecryptionConfigurationProvider"/>.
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
            // The builder passed to Build is a ConfigurationManager when AddDecryption is called
            // on builder.Configuration, and only that type exposes the live provider list this
            // provider reads from.
            if (builder is not IConfigurationRoot root)
            {
                throw new InvalidOperationException(
                    "AddDecryption must be called on builder.Configuration (a ConfigurationManager) " +
                    "so the decryption provider can read the live configuration providers.");
            }

            return new DecryptionConfigurationProvider(root, _serviceProvider);
        }
    }

    /// <summary>
    /// Configuration provider that decrypts values stored with the <c>PROTECTED_</c> prefix
    /// at read time via <see cref="SecretManager"/>. Reads are delegated to the other (underlying)
    /// configuration providers, searched in reverse registration order so later providers override
    /// earlier ones, matching normal .NET configuration precedence.
    /// Decrypted results are memoized so repeated reads do not decrypt again.
    /// </summary>
    public class DecryptionConfigurationProvider : ConfigurationProvider
    {
        private const string ProtectedPrefix = "PROTECTED_";

        private readonly IConfigurationRoot _root;
        private readonly IServiceProvider _serviceProvider;

        // Guards against re-entrancy: SecretManager may itself read configuration,
        // which would land back in this provider. We signal "leave the value alone" by returning false.
        [ThreadStatic]
        private static bool _decrypting;

        // Maps an encrypted (protected) value to its decrypted plain value so repeated
        // reads of the same setting are decrypted only once per ciphertext.
        private readonly ConcurrentDictionary<string, string> _cache = new(StringComparer.Ordinal);

        public DecryptionConfigurationProvider(IConfigurationRoot root, IServiceProvider serviceProvider)
        {
            _root = root;
            _serviceProvider = serviceProvider;
        }

        public override bool TryGet(string key, out string value)
        {
            value = null;

            // A lookup made while a decryption is running on this thread reports "not found", so
            // the secret manager sees the underlying providers' values and not this provider
            // again.
            if (_decrypting)
            {
                return false;
            }

            // Reverse registration order so later-added providers take precedence over earlier ones,
            // matching normal .NET configuration layering.
            var underlying = _root.Providers as System.Collections.Generic.IList<IConfigurationProvider>
                ?? _root.Providers.ToList();

            for (var i = underlying.Count - 1; i >= 0; i--)
            {
                var provider = underlying[i];

                // Never recurse into one of our own decryption providers.
                if (provider is DecryptionConfigurationProvider)
                {
                    // Skipping these providers, this one included, avoids infinite recursion,
                    // since the root also lists them.
                    continue;
                }

                if (provider.TryGet(key, out var rawValue))
                {
                    // The cache is keyed by ciphertext, so a changed protected value in the file
                    // is decrypted again, while an unchanged one is served from memory. GetOrAdd
                    // may run Decrypt more than once for one key under concurrency, but only one
                    // result is stored.
                    value = IsProtected(rawValue)
                        ? _cache.GetOrAdd(rawValue, Decrypt)
                        : rawValue;

                    return true;
                }
            }

            return false;
        }

        public override void Load()
        {
            // No data of our own to load; all reads are delegated to the underlying providers.
        }

        private static bool IsProtected(string value)
        {
            // The prefix check ignores case, so "protected_..." is also treated as encrypted.
            return value != null && value.StartsWith(ProtectedPrefix, StringComparison.OrdinalIgnoreCase);
        }

        private string Decrypt(string encryptedValue)
        {
            // The flag is thread-static, so only lookups on this thread are short-circuited, and
            // the finally block clears it even when decryption throws.
            _decrypting = true;
            try
            {
                // SecretManager is resolved from a fresh scope.
                using var scope = _serviceProvider.CreateScope();
                var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

                // TryGet is synchronous, so the async decrypt is blocked on here.
                return secretManager.DecryptAsync(encryptedValue).GetAwaiter().GetResult();
            }
            finally
            {
                _decrypting = false;
            }
        }
    }
}
