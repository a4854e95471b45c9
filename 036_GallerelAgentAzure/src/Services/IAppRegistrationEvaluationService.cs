namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating app registration credential expiration status.
/// </summary>
public interface IAppRegistrationEvaluationService
{
    /// <summary>
    /// Evaluates an app registration's overall status.
    /// </summary>
    /// <param name="appRegistrationName">The app registration name.</param>
    /// <param name="isDisabled">Whether the app is disabled.</param>
    /// <param name="hasCredentials">Whether the app has any credentials.</param>
    /// <param name="clearDateTime">Optional date/time until which evaluation should be skipped.</param>
    /// <returns>An AppRegistrationEvaluationResult with the evaluation status and reason.</returns>
    AppRegistrationEvaluationResult EvaluateAppRegistration(
        string appRegistrationName,
        bool isDisabled,
        bool hasCredentials,
        DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates a credential expiration status.
    /// </summary>
    /// <param name="credentialName">The credential name (e.g., legacy secret name).</param>
    /// <param name="credentialType">The credential type (e.g., "legacy_secret").</param>
    /// <param name="expirationDate">The expiration date of the credential. Pass null for legacy secrets.</param>
    /// <param name="warningThresholdDays">The warning threshold in days.</param>
    /// <param name="errorThresholdDays">The error threshold in days.</param>
    /// <param name="clearDateTime">Optional date/time until which evaluation should be skipped.</param>
    /// <returns>A CredentialEvaluationResult with the evaluation status and reason.</returns>
    CredentialEvaluationResult EvaluateCredentialExpiry(
        string credentialName,
        string credentialType,
        DateTimeOffset? expirationDate,
        int warningThresholdDays,
        int errorThresholdDays,
        DateTimeOffset? clearDateTime = null);
}
