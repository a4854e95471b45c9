using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Exceptions;

namespace Gallerel.Libraries.SecretManagement.Services;

/// <summary>
/// Service responsible for automatically creating encryption certificates based on configuration settings.
/// </summary>
public sealed class AutomaticCertificateCreationService
{
    private readonly ILogger<AutomaticCertificateCreationService> _logger;
    private readonly ICertificateStoreProvider _certificateStoreProvider;
    private readonly IOptionsSnapshot<SecretManagementModel> _secretManagementOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomaticCertificateCreationService"/> class.
    /// </summary>
    /// <param name="logger">The logger for this service.</param>
    /// <param name="certificateStoreProvider">The certificate store provider.</param>
    /// <param name="secretManagementOptions">The secret management configuration options.</param>
    public AutomaticCertificateCreationService(
        ILogger<AutomaticCertificateCreationService> logger,
        ICertificateStoreProvider certificateStoreProvider,
        IOptionsSnapshot<SecretManagementModel> secretManagementOptions)
    {
        _logger = logger;
        _certificateStoreProvider = certificateStoreProvider;
        _secretManagementOptions = secretManagementOptions;
    }

    /// <summary>
    /// Creates encryption certificate if automatic creation is enabled and certificate is needed.
    /// </summary>
    /// <returns>A task that completes when the operation is finished.</returns>
    public async Task CreateCertificateIfNeededAsync()
    {
        ICertificateStore certificateStore = _certificateStoreProvider.GetEncryptionCertificateStore();
        SecretManagementModel options = _secretManagementOptions.Value;

        // Check if certificate exists before `IsCertificateRotationNeededAsync` since it may throw NoCertificateFoundException
        // which we want to handle separately to prevent exceptions being thrown when no certificate exists
        bool certificateExists = false;
        // Existence is probed first because the rotation check can throw
        // NoCertificateFoundException; catching it here turns a missing certificate into a flag
        // instead of a failure.
        try
        {
            await certificateStore.GetEncryptionCertificateAsync().ConfigureAwait(false);
            certificateExists = true;
        }
        catch (NoCertificateFoundException)
        {
            certificateExists = false;
        }
        catch (Exception ex)
        {
            // Any other store error ends the method quietly after logging, so a broken store never
            // throws out of this call.
            _logger.LogError(
                ex,
                "An error occurred while checking if a certificate exists.");

            return;
        }

        bool needToCreateNewCertificate = true;
        try
        {
            // Errors here are also logged and swallowed; only the missing-certificate case with
            // auto-generation off ever throws.
            if (certificateExists)
            {
                needToCreateNewCertificate = await certificateStore.IsCertificateRotationNeededAsync().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "An error occurred while checking if a new certificate is needed.");

            return;
        }
        if (!needToCreateNewCertificate)
        {
            _logger.LogDebug("No need to create a new certificate at this time.");
            return;
        }

        // Reaching here means rotation is needed; with no certificate and auto-generation off
        // there is nothing to fall back on, so the caller gets an exception.
        if (!certificateExists && !options.AutoGenerateCertificate)
        {
            string errorMessage = $"No encryption certificate found and AutoGenerateCertificate is set to false. " +
                                    $"CertificateStoreId: {certificateStore.CertificateStoreId}. " +
                                    $"Please set AutoGenerateCertificate to true in the SecretManagement configuration or manually create a certificate.";
            _logger.LogError(errorMessage);

            throw new NoCertificateFoundException(errorMessage);
        }

        // An existing certificate still works, so only a warning is logged and no certificate is
        // created.
        if (certificateExists && !options.AutoGenerateCertificate)
        {
            // Log warning if a certificate exists but is nearing expiration and AutoGenerateCertificate is disabled
            _logger.LogWarning("Certificate is nearing expiration but AutoGenerateCertificate is set to false. " +
                                "CertificateStoreId: {CertificateStoreId}. " +
                                "Please set AutoGenerateCertificate to true or manually create a new certificate before the current one expires.",
                                certificateStore.CertificateStoreId);
            return;
        }

        _logger.LogInformation("Creating a new certificate as the current one is nearing expiration or has expired.");

        // A null result is logged as a warning, not thrown, so callers cannot tell a failed
        // creation from success by the return alone.
        System.Security.Cryptography.X509Certificates.X509Certificate2? newCertificate = await certificateStore.CreateNewCertificateAsync(null).ConfigureAwait(false);
        if(newCertificate is null)
        {
            _logger.LogWarning("Failed to create a new certificate.");
        }
        else
        {
            _logger.LogInformation("New certificate created successfully with thumbprint: " + newCertificate.Thumbprint);
        }
    }
}
