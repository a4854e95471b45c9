/*
 * Encrypts bytes under a fresh random AES-256 key with AES-GCM and wraps that key with the
 * certificate's RSA public key using OAEP-SHA256. Nonce, wrapped key, tag and ciphertext are
 * packed into one length-prefixed envelope, and decryption reads them back in the same order.
 * Decryption unwraps the key with the RSA private key and checks the tag while decrypting. Both
 * directions first call IsCompatibleWithAsync, which requires a private key and an RSA key of at
 * least 2048 bits. Failures inside the try blocks are logged and rethrown, while the compatibility
 * check logs and returns false instead.
 */
using System.IO;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.SecretManagement.Abstractions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.Libraries.SecretManagement.Algorithms;
/// <summary>
/// Represents an encryption algorithm that uses AES-256-GCM for content encryption and
/// <see href="https://en.wikipedia.org/wiki/Optimal_asymmetric_encryption_padding"/> with RSA for key wrapping.
/// </summary>
public sealed class AesRsaOaepAlgorithm : IEncryptionAlgorithm
{
    /// <inheritdoc/>
    public string AlgorithmId => "AES256-RSA-OAEP";

    /// <inheritdoc/>
    public string DisplayName => "AES-256-GCM with RSA-OAEP Key Wrapping";

    private readonly ILogger<AesRsaOaepAlgorithm> _logger;
    /// <summary>
    /// Used both for the tag buffer and for constructing AesGcm in each direction; the tag length
    /// stored in the envelope is never used to configure AesGcm.
    /// </summary>
    private const int _tagSize = 16;
    /// <summary>
    /// With a 2048-bit key, OAEP-SHA256 can wrap at most 256 - 2*32 - 2 = 190 bytes, well above the
    /// 32-byte AES key.
    /// </summary>
    private const int _minimumCertificateKeySize = 2048;

    /// <summary>
    /// Initializes a new instance of the <see cref="AesRsaOaepAlgorithm"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    public AesRsaOaepAlgorithm(ILogger<AesRsaOaepAlgorithm> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc/>
    public async Task<byte[]> EncryptAsync(byte[] data, X509Certificate2 certificate)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(certificate);
        // A certificate without a private key fails here, so even encryption is refused. The
        // exception is raised before the try, so only the warning logged by the check records it.
        if (!await IsCompatibleWithAsync(certificate).ConfigureAwait(false))
        {
            throw new InvalidOperationException("The provided certificate is not compatible with this encryption algorithm.");
        }

        try
        {
            using var aes = Aes.Create();
            // Setting 256 bits before GenerateKey yields a new 32-byte key on every call, so no
            // two envelopes share a content key.
            aes.KeySize = 256; // AES-256
            aes.GenerateKey();

            // The nonce travels in the envelope in clear, so decryption can reuse it.
            byte[] nonce = new byte[12]; // 12-byte nonce for AES-GCM
            RandomNumberGenerator.Fill(nonce);

            // GCM adds no padding, so the ciphertext is exactly as long as the input; empty input
            // still produces an envelope carrying nonce, key and tag.
            byte[] encryptedData = new byte[data.Length];
            byte[] tag = new byte[_tagSize]; // 16-byte tag (128 bits)

            using (var gcm = new AesGcm(aes.Key, _tagSize))
            {
                gcm.Encrypt(nonce, data, encryptedData, tag);
            }

            // The compatibility check already confirmed an RSA public key, so this is not null
            // here.
            using var rsa = certificate.GetRSAPublicKey();
            // Encrypt the AES key using RSA-OAEP with SHA256 padding.
            var encryptedKey = rsa.Encrypt(aes.Key, RSAEncryptionPadding.OaepSHA256);
            // With a 2048-bit key the envelope is 4+12+4+256+4+16 = 296 bytes of header plus the
            // ciphertext, since RSA output equals the modulus size.
            using var envelope = new MemoryStream();
            using var writer = new BinaryWriter(envelope);
            writer.Write(nonce.Length);
            writer.Write(nonce);
            writer.Write(encryptedKey.Length);
            writer.Write(encryptedKey);
            writer.Write(tag.Length);
            writer.Write(tag);
            // The ciphertext has no length prefix; decryption takes every remaining byte, so it
            // must stay the last field.
            writer.Write(encryptedData);
            var encryptedEnvelope = envelope.ToArray();

            return encryptedEnvelope;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error encrypting data with {AlgorithmId}.", AlgorithmId);
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<byte[]> DecryptAsync(byte[] encryptedData, X509Certificate2 certificate)
    {
        if (encryptedData is null)
        {
            _logger.LogError("Encrypted data is null. Cannot decrypt with {AlgorithmId}.", AlgorithmId);
            throw new ArgumentNullException(nameof(encryptedData), "Encrypted data cannot be null.");
        }

        if (certificate is null)
        {
            _logger.LogError("Certificate is null. Cannot decrypt with {AlgorithmId}.", AlgorithmId);
            throw new ArgumentNullException(nameof(certificate), "Certificate cannot be null.");
        }

        // Decryption does need the private key checked for here.
        if (!await IsCompatibleWithAsync(certificate).ConfigureAwait(false))
        {
            throw new InvalidOperationException("The provided certificate is not compatible with this encryption algorithm.");
        }

        try
        {
            // encryptedData format: [4-byte nonce length][nonce][4-byte encrypted key length][encrypted key][4-byte tag length][tag][encrypted data]
            using var envelope = new MemoryStream(encryptedData);
            using var reader = new BinaryReader(envelope);
            // BinaryWriter lengths are little-endian int32s. A truncated length field throws
            // EndOfStreamException; a negative length makes ReadBytes throw
            // ArgumentOutOfRangeException; too few bytes come back short and later fail in AesGcm.
            int nonceLength = reader.ReadInt32();
            byte[] nonce = reader.ReadBytes(nonceLength);
            int encryptedKeyLength = reader.ReadInt32();
            byte[] encryptedKey = reader.ReadBytes(encryptedKeyLength);
            int tagLength = reader.ReadInt32();
            byte[] tag = reader.ReadBytes(tagLength);
            // For a 300-byte envelope built with a 2048-bit key this is 300 - 296 = 4 bytes of
            // ciphertext.
            int dataLength = (int)(envelope.Length - envelope.Position);
            byte[] data = reader.ReadBytes(dataLength);
            using var rsa = certificate.GetRSAPrivateKey();
            // Decrypt the AES key using RSA-OAEP with SHA256 padding.
            var aesKey = rsa.Decrypt(encryptedKey, RSAEncryptionPadding.OaepSHA256);
            var decryptedData = new byte[data.Length];
            using (var gcm = new AesGcm(aesKey, _tagSize))
            {
                // The tag is verified before any plaintext is returned; tampered data or a wrong
                // key throws AuthenticationTagMismatchException.
                gcm.Decrypt(nonce, data, tag, decryptedData);
                return decryptedData;
            }
        }
        catch (ArgumentOutOfRangeException ex)
        {
            // This catch must stay above the ArgumentException one, since
            // ArgumentOutOfRangeException derives from it and would otherwise be caught there.
            _logger.LogError(ex, "Argument out of range error during decryption with {AlgorithmId}.", AlgorithmId);
            throw;
        }
        catch (EndOfStreamException ex)
        {
            _logger.LogError(ex, "End of stream error during decryption with {AlgorithmId}. Encrypted data may be truncated or corrupted.", AlgorithmId);
            throw;
        }
        catch (ArgumentException ex)
        {
            _logger.LogError(ex, "Argument error during decryption with {AlgorithmId}.", AlgorithmId);
            throw;
        }
        catch (AuthenticationTagMismatchException ex)
        {
            // This catch must stay above the CryptographicException one, from which
            // AuthenticationTagMismatchException derives.
            _logger.LogError(ex, "Authentication tag mismatch during decryption with {AlgorithmId}.", AlgorithmId);
            throw;
        }
        catch (CryptographicException ex)
        {
            _logger.LogError(ex, "Cryptographic error during decryption with {AlgorithmId}.", AlgorithmId);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error decrypting data with {AlgorithmId}.", AlgorithmId);
            throw;
        }
    }

    /// <inheritdoc/>
    public Task<bool> IsCompatibleWithAsync(X509Certificate2 certificate)
    {
        try
        {
            // Returning false instead of throwing lets the callers turn any incompatibility into
            // one InvalidOperationException.
            if (certificate is null)
            {
                _logger.LogWarning("Certificate is null. Cannot check compatibility with {AlgorithmId}.", AlgorithmId);
                return Task.FromResult(false);
            }

            if (!certificate.HasPrivateKey)
            {
                _logger.LogWarning("Certificate {Thumbprint} does not have a private key. Cannot check compatibility with {AlgorithmId}.", certificate.Thumbprint, AlgorithmId);
                return Task.FromResult(false);
            }

            // Returns null for certificates whose key is not RSA, such as ECDSA ones.
            using var rsaPublicKey = certificate.GetRSAPublicKey();
            if (rsaPublicKey is not null)
            {
                // A 1024-bit key is rejected, while a 2048-bit key and every size in
                // CertificateConstants passes.
                if (rsaPublicKey.KeySize < _minimumCertificateKeySize)
                {
                    _logger.LogWarning("Certificate {Thumbprint} has an RSA key size of {KeySize} bits, which is less than the minimum required size of {MinimumKeySize} bits for {AlgorithmId}.", certificate.Thumbprint, rsaPublicKey.KeySize, _minimumCertificateKeySize, AlgorithmId);
                    return Task.FromResult(false);
                }

                _logger.LogDebug("Certificate {Thumbprint} is compatible with {AlgorithmId}.", certificate.Thumbprint, AlgorithmId);
                return Task.FromResult(true);
            }
            else
            {
                _logger.LogWarning("Certificate {Thumbprint} does not contain an RSA public key. Cannot check compatibility with {AlgorithmId}.", certificate.Thumbprint, AlgorithmId);
                return Task.FromResult(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking compatibility of certificate {Thumbprint} with {AlgorithmId}.", certificate.Thumbprint, AlgorithmId);
            return Task.FromResult(false);
        }
    }
}
