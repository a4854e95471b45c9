namespace Gallerel.Libraries.AspNetCore.Services;

using Microsoft.Extensions.Options;

using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Exceptions;

/// <summary>
/// Wraps a <see cref="IDataRotationService"/> and skips data rotation until a certificate exists.
/// </summary>
/// <remarks>
/// A <see cref="NoCertificateFoundException"/> of the wrapped service is swallowed while
/// <c>AutoGenerateCertificate</c> is enabled, since the certificate is then expected to be created later.
/// </remarks>
public sealed class CertificatePendingDataRotationService : IDataRotationService
{
    private readonly IDataRotationService _inner;
    private readonly IOptionsMonitor<SecretManagementModel> _secretManagementOptions;
    private readonly ILogger<CertificatePendingDataRotationService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="CertificatePendingDataRotationService"/> class.
    /// </summary>
    /// <param name="inner">The data rotation service to wrap, called unchanged once a certificate exists.</param>
    /// <param name="secretManagementOptions">The secret management configuration, consulted to detect the
    /// "certificate not created yet" state without a secret access.</param>
    /// <param name="logger">The logger.</param>
    public CertificatePendingDataRotationService(
        IDataRotationService inner,
        IOptionsMonitor<SecretManagementModel> secretManagementOptions,
        ILogger<CertificatePendingDataRotationService> logger)
    {
        ArgumentNullException.ThrowIfNull(inner);
        ArgumentNullException.ThrowIfNull(secretManagementOptions);
        ArgumentNullException.ThrowIfNull(logger);

        this._inner = inner;
        this._secretManagementOptions = secretManagementOptions;
        this._logger = logger;
    }

    /// <summary>
    /// Gets the wrapped data rotation service.
    /// </summary>
    public IDataRotationService Inner => this._inner;

    /// <inheritdoc />
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        try
        {
            // ConfigureAwait(false) keeps the wrapper free of any captured context, as the inner
            // call is awaited on library code.
            return await this._inner.IsDataRotationNeededAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (NoCertificateFoundException) when (this.IsCertificatePending())
        {
            // No rotation while the host waits for the first certificate.
            return false;
        }
    }

    /// <inheritdoc />
    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        try
        {
            // A NoCertificateFoundException is swallowed only when the filter holds; with
            // AutoGenerateCertificate off it reaches the caller as before.
            await this._inner.RotateDataAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (NoCertificateFoundException) when (this.IsCertificatePending())
        {
        }
    }

    /// <summary>
    /// Determines whether <c>AutoGenerateCertificate</c> is enabled, so the missing certificate is
    /// expected rather than an outage.
    /// </summary>
    /// <returns><c>true</c> when the absence of a certificate is expected; otherwise <c>false</c>.</returns>
    private bool IsCertificatePending()
    {
        // Read through CurrentValue on every exception, so turning AutoGenerateCertificate on or
        // off at runtime takes effect on the next pass.
        if (!this._secretManagementOptions.CurrentValue.AutoGenerateCertificate)
        {
            return false;
        }

        // Logging sits inside the exception filter, so it runs only for a swallowed exception and
        // once per skipped pass.
        this._logger.LogInformation(
            "Data rotation for {DataRotationService}: certificate not created yet, skipping this pass.",
            this._inner.GetType().Name);

        return true;
    }
}
