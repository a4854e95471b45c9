namespace Gallerel.Agent.Azure.Services;

using global::Gallerel.Libraries.Agent.Dtos.Monitoring;

/// <summary>
/// Result from subscription status evaluation.
/// </summary>
public class SubscriptionEvaluationResult
{
    /// <summary>
    /// Gets or sets the status code.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the status reason/message.
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the subscription ID.
    /// </summary>
    public string SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the subscription name.
    /// </summary>
    public string SubscriptionName { get; set; }

    /// <summary>
    /// Gets or sets the subscription state.
    /// </summary>
    public string State { get; set; }

    /// <summary>
    /// Gets or sets whether the subscription is enabled.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets whether the subscription is disabled.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// Gets or sets whether there was an error retrieving the subscription.
    /// </summary>
    public bool HasException { get; set; }

    /// <summary>
    /// Gets or sets any exception message that occurred.
    /// </summary>
    public string ExceptionMessage { get; set; }

    /// <summary>
    /// Creates an OK result.
    /// </summary>
    public static SubscriptionEvaluationResult Ok(string subscriptionId, string subscriptionName, string state)
    {
        // An OK result always reports the subscription as enabled and not disabled, with an empty
        // reason and no exception. Callers cannot override these flags.
        return new SubscriptionEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Ok,
            StatusReason = string.Empty,
            SubscriptionId = subscriptionId,
            SubscriptionName = subscriptionName,
            State = state,
            IsEnabled = true,
            IsDisabled = false,
            HasException = false
        };
    }

    /// <summary>
    /// Creates a Warning result.
    /// </summary>
    public static SubscriptionEvaluationResult Warning(string reason, string subscriptionId, string subscriptionName, string state, bool isEnabled = true, bool isDisabled = false)
    {
        // A warning defaults to enabled and not disabled, but the caller may pass other flag
        // values. The two flags are independent, so any combination the caller supplies is stored
        // as given. HasException stays false.
        return new SubscriptionEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Warning,
            StatusReason = reason,
            SubscriptionId = subscriptionId,
            SubscriptionName = subscriptionName,
            State = state,
            IsEnabled = isEnabled,
            IsDisabled = isDisabled,
            HasException = false
        };
    }

    /// <summary>
    /// Creates an Error result.
    /// </summary>
    public static SubscriptionEvaluationResult Error(string reason, string subscriptionId, string subscriptionName, string state, bool isDisabled = true)
    {
        // An error always clears IsEnabled. IsDisabled defaults to true but can be passed as
        // false, so an error can be neither enabled nor disabled. HasException stays false.
        return new SubscriptionEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Error,
            StatusReason = reason,
            SubscriptionId = subscriptionId,
            SubscriptionName = subscriptionName,
            State = state,
            IsEnabled = false,
            IsDisabled = isDisabled,
            HasException = false
        };
    }

    /// <summary>
    /// Creates an Unavailable result.
    /// </summary>
    public static SubscriptionEvaluationResult Unavailable(string reason, string subscriptionId, string subscriptionName, string exceptionMessage = null)
    {
        // This is the only subscription factory that sets HasException. It does so even when
        // exceptionMessage is null, so HasException true does not guarantee a message. State is
        // null and both enabled flags are false, because no state was read.
        return new SubscriptionEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Unavailable,
            StatusReason = reason,
            SubscriptionId = subscriptionId,
            SubscriptionName = subscriptionName,
            State = null,
            IsEnabled = false,
            IsDisabled = false,
            HasException = true,
            ExceptionMessage = exceptionMessage
        };
    }
}
