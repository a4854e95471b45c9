/*
 * Picks a certificate store from the injected stores by comparing ids without regard to case. The
 * encryption store's id is read from the current options on each call, so a changed default
 * applies to the next lookup.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SecretManagement.Providers;

/// <summary>
/// Picks one registered certificate store by id; the encryption store is the configured default.
/// </summary>
public sealed class CertificateStoreProvider : ICertificateStoreProvider
{
    /// <summary>
    /// With two stores sharing an id, the lookup returns the first one in enumeration order.
    /// </summary>
    private readonly IEnumerable<ICertificateStore> _certificateStores;
    private readonly IOptionsMonitor<SecretManagementModel> _optionsMonitor;

    public CertificateStoreProvider(IEnumerable<ICertificateStore> certificateStores, IOptionsMonitor<SecretManagementModel> optionsMonitor)
    {
        _certificateStores = certificateStores;
        _optionsMonitor = optionsMonitor;
    }

    /// <inheritdoc/>
    public ICertificateStore GetEncryptionCertificateStore()
    {
        string certificateStoreId = _optionsMonitor.CurrentValue.DefaultCertificateStoreId;
        // A missing match becomes an exception here, so this method never returns null.
        return GetCertificateStore(certificateStoreId)
            ?? throw new InvalidOperationException($"No certificate store found with ID '{certificateStoreId}'.");
    }

    /// <inheritdoc/>
    public ICertificateStore? GetCertificateStore(string certificateStoreId)
    {
        // Matching ignores case, like the algorithm lookup.
        return _certificateStores.FirstOrDefault(s => s.CertificateStoreId.Equals(certificateStoreId, StringComparison.OrdinalIgnoreCase));
    }
}
