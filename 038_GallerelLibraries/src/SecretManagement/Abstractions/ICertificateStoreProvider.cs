using System.Security.Cryptography.X509Certificates;

namespace Gallerel.Libraries.SecretManagement.Abstractions;

/// <summary>
/// Provides interface for certificate store providers.
/// </summary>
public interface ICertificateStoreProvider
{
    /// <summary>
    /// Gets the certificate store for encryption operations.
    /// </summary>
    ICertificateStore GetEncryptionCertificateStore();

    /// <summary>
    /// Gets a certificate store by its identifier.
    /// </summary>
    ICertificateStore? GetCertificateStore(string certificateStoreId);
}
