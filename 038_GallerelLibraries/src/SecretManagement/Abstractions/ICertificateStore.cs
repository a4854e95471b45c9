using System.Security.Cryptography.X509Certificates;

using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SecretManagement.Abstractions;
/// <summary>
/// Provides interface for certificate store operations.
/// </summary>
public interface ICertificateStore
{
    /// <summary>
    /// The identifier of the certificate store implementation.
    /// </summary>
    string CertificateStoreId { get; }

    /// <summary>
    /// The display name of the certificate store implementation.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Create a new certificate in the certificate store and imports it, if a
    /// thumbprint is not set in the options.
    /// This method always write a new certificate to the certificate store.
    /// </summary>
    /// <param name="certificateCreationData">The certificate creation data.</param>
    Task<X509Certificate2?> CreateNewCertificateAsync(CertificateCreationData? certificateCreationData = null);

    /// <summary>
    /// Gets the certificate used for encryption operations.
    /// </summary>
    Task<X509Certificate2?> GetEncryptionCertificateAsync();

    /// <summary>
    /// Get a certificate by thumbprint, it it exists in the store.
    /// </summary>
    Task<X509Certificate2?> GetCertificateByThumbprintAsync(string thumbprint);

    /// <summary>
    /// Determines if the encryption certificate needs to be rotated based on its expiration date and the configured certificate rotation age.
    /// </summary>
    Task<bool> IsCertificateRotationNeededAsync();
}
