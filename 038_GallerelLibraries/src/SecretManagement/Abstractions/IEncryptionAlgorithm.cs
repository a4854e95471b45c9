using System.Security.Cryptography.X509Certificates;

namespace Gallerel.Libraries.SecretManagement.Abstractions;
/// <summary>
/// Represents an encryption algorithm.
/// </summary>
public interface IEncryptionAlgorithm
{
    /// <summary>
    /// Gets the identifier of the encryption algorithm.
    /// </summary>
    string AlgorithmId { get; }

    /// <summary>
    /// Gets the display name of the encryption algorithm.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Encrypts the specified data using the provided public certificate.
    /// </summary>
    /// <param name="data">The data to encrypt.</param>
    /// <param name="certificate">The public certificate.</param>
    Task<byte[]> EncryptAsync(byte[] data, X509Certificate2 certificate);

    /// <summary>
    /// Decrypts the specified encrypted data using the provided private certificate.
    /// </summary>
    /// <param name="encryptedData">The encrypted data.</param>
    /// <param name="certificate">The private certificate.</param>
    Task<byte[]> DecryptAsync(byte[] encryptedData, X509Certificate2 certificate);

    /// <summary>
    /// Determines whether the certificate is compatible with this encryption algorithm.
    /// </summary>
    /// <param name="certificate">The certificate to check.</param>
    Task<bool> IsCompatibleWithAsync(X509Certificate2 certificate);
}
