namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating Key Vault certificate monitoring data.
/// </summary>
public interface ICertificateEvaluationService
{
    /// <summary>
    /// Evaluates a certificate's expiration date against warning and error thresholds.
    /// </summary>
    /// <param name="certificateName">The certificate name.</param>
    /// <param name="expirationDate">The certificate expiration date in UTC.</param>
    /// <param name="warningThresholdDays">The warning threshold in days before expiration.</param>
    /// <param name="errorThresholdDays">The error threshold in days before expiration.</param>
    /// <param name="clearDateTime">The optional date/time until which evaluation should be skipped.</param>
    /// <returns>A CertificateEvaluationResult with the evaluation status and reason.</returns>
    CertificateEvaluationResult EvaluateCertificateExpiry(
        string certificateName,
        DateTimeOffset expirationDate,
        int warningThresholdDays,
        int errorThresholdDays,
        DateTimeOffset? clearDateTime = null);
}
