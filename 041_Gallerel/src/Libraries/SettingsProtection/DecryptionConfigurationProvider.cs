using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.SecretManagement;
using System.Collections.Concurrent;

namespace Gallerel.Libraries.SettingsProtection
{
  /// <summary>
  /// A configuration provider which decrypts protected settings values.
  /// 
  /// Looks up a protected setting value, and if that is not found then proceeds
  /// to look up an unprotected value. If the protected value is found, the value
  /// is returned decrypted.
  /// </summary>
  /// <param name="root">IConfiguration root (provided via dependency injection)</param>
  /// <param name="serviceProvider">Service provider (provided via dependency injection)</param>
  public class DecryptionConfigurationProvider(IConfigurationRoot root, IServiceProvider serviceProvider) : ConfigurationProvider
  {
    private const string ProtectedPrefix = "PROTECTED_";

    private readonly IConfigurationRoot _root = root;
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    /// <summary>
    /// Keyed by the full protected string, so equal ciphertexts under different keys decrypt once;
    /// an entry is never evicted.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _cache = new(StringComparer.Ordinal);

    // Guards against re-entrance: the SecretManager is resolved from this same
    // configuration. If a secret ever needs to be decrypted while decrypting a
    // secret, the raw protected value is returned instead of recursing forever.
    // A ThreadStatic field is used because the re-entrance is synchronous.
    [ThreadStatic]
    private static bool _decrypting;

    public override bool TryGet(string key, out string value)
    {
      value = null;

      // Set only while Decrypt runs on this thread; reporting "not found" here lets lookups made
      // while resolving the SecretManager fall through to other providers.
      if (_decrypting)
      {
        return false;
      }

      // First look up the value in the other providers. Skip this provider
      // itself to avoid infinite recursion.
      var providers = _root.Providers as IList<IConfigurationProvider> ?? _root.Providers.ToList();
      // Walks from last to first so the provider added last wins, matching the normal
      // configuration precedence.
      for (var i = providers.Count - 1; i >= 0; i--)
      {
        var provider = providers[i];

        if (provider is DecryptionConfigurationProvider)
        {
          continue;
        }

        if (provider.TryGet(key, out var unprotectedValue))
        {
          // The prefix match ignores case, so "protected_..." is decrypted as well; a null value
          // is returned as found but null.
          value = unprotectedValue switch
          {
            not null when unprotectedValue.StartsWith(ProtectedPrefix, StringComparison.OrdinalIgnoreCase) => _cache.GetOrAdd(unprotectedValue, Decrypt),
            _ => unprotectedValue
          };

          return true;
        }
      }

      return false;
    }

    public override void Load()
    {
      // Nothing to do.
    }

    private string Decrypt(string encryptedValue)
    {
      // Reset in finally so a failed decryption does not leave lookups on this thread disabled.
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
        _decrypting = false;
      }
    }
  }
}
