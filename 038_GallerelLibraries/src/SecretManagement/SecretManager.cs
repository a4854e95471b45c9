using System.Text;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Algorithms;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Exceptions;
using Gallerel.Libraries.SecretManagement.Models;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Libraries.SecretManagement;

/// <summary>
/// Encrypts values with the encryption certificate of the default certificate store into
/// "PROTECTED_" envelopes, and decrypts envelopes and older Data Protection API values.
/// </summary>
public sealed class SecretManager
{
    private const string ProtectedPrefix = "PROTECTED_";

    private readonly ILogger<SecretManager> _logger;
    private readonly CertificateStoreProvider _certificateStoreProvider;
    private readonly EncryptionAlgorithmProvider _encryptionAlgorithmProvider;
    private readonly DataProtectionApiAlgorithm _dataProtectionApiAlgorithm;
    private readonly IOptionsMonitor<SecretManagementModel> _optionsMonitor;

    public SecretManager(
        ILogger<SecretManager> logger,
        CertificateStoreProvider certificateStoreProvider,
        EncryptionAlgorithmProvider encryptionAlgorithmProvider,
        DataProtectionApiAlgorithm dataProtectionApiAlgorithm,
        IOptionsMonitor<SecretManagementModel> optionsMonitor)
    {
        _logger = logger;
        _certificateStoreProvider = certificateStoreProvider;
        _encryptionAlgorithmProvider = encryptionAlgorithmProvider;
        _dataProtectionApiAlgorithm = dataProtectionApiAlgorithm;
        _optionsMonitor = optionsMonitor;
    }

    /// <summary>
    /// Encrypts a value with the current encryption certificate. A value that is already protected
    /// is decrypted first, so rotation services can pass stored values to re-encrypt them.
    /// </summary>
    /// <exception cref="NoCertificateFoundException">Thrown when the store holds no encryption certificate.</exception>
    public async Task<string> EncryptAsync(string value)
    {
        if (IsProtected(value))
        {
            value = await DecryptAsync(value).ConfigureAwait(false);
        }

        ICertificateStore certificateStore = _certificateStoreProvider.GetEncryptionCertificateStore();
        var certificate = await certificateStore.GetEncryptionCertificateAsync().ConfigureAwait(false)
            ?? throw new NoCertificateFoundException($"No encryption certificate found in '{certificateStore.CertificateStoreId}'.");
        IEncryptionAlgorithm algorithm = _encryptionAlgorithmProvider.GetEncryptionAlgorithm(_optionsMonitor.CurrentValue.DefaultAlgorithmId);

        byte[] encryptedData = await algorithm.EncryptAsync(Encoding.UTF8.GetBytes(value), certificate).ConfigureAwait(false);

        return new EncryptedEnvelope(1, certificateStore.CertificateStoreId, certificate.Thumbprint, algorithm.AlgorithmId, encryptedData).ToEncryptedString();
    }

    /// <summary>
    /// Decrypts a protected value with the certificate and algorithm its envelope names; a value
    /// without the "PROTECTED_" prefix is returned unchanged.
    /// </summary>
    /// <exception cref="DecryptionFailedException">Thrown when the value cannot be decrypted.</exception>
    public async Task<string> DecryptAsync(string value)
    {
        if (!IsProtected(value))
        {
            return value;
        }

        try
        {
            // Envelopes have five dot-separated parts; Data Protection API values have no dots.
            if (value.Split('.').Length < 5)
            {
                return await _dataProtectionApiAlgorithm.DecryptAsync(value).ConfigureAwait(false);
            }

            var envelope = EncryptedEnvelope.FromEncryptedString(value);
            ICertificateStore certificateStore = _certificateStoreProvider.GetCertificateStore(envelope.CertificateStoreId)
                ?? throw new ArgumentException($"No certificate store found with ID '{envelope.CertificateStoreId}'.");
            var certificate = await certificateStore.GetCertificateByThumbprintAsync(envelope.CertificateThumbprint).ConfigureAwait(false);
            IEncryptionAlgorithm algorithm = _encryptionAlgorithmProvider.GetEncryptionAlgorithm(envelope.AlgorithmId);

            byte[] data = await algorithm.DecryptAsync(envelope.EncryptedData, certificate!).ConfigureAwait(false);

            return Encoding.UTF8.GetString(data);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to decrypt a protected value.");
            throw new DecryptionFailedException("The protected value could not be decrypted.", ex);
        }
    }

    private static bool IsProtected(string value)
    {
        return value?.StartsWith(ProtectedPrefix, StringComparison.Ordinal) == true;
    }
}
