namespace Gallerel.Agent.Azure.Services;

using global::Gallerel.Libraries.Agent.Dtos.Monitoring;

/// <summary>
/// Result from resource group status evaluation.
/// </summary>
public class ResourceGroupEvaluationResult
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
    /// Gets or sets the resource group name.
    /// </summary>
    public string ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the subscription ID.
    /// </summary>
    public string SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets whether the resource group exists.
    /// </summary>
    public bool Exists { get; set; }

    /// <summary>
    /// Gets or sets the provisioning state.
    /// </summary>
    public string ProvisioningState { get; set; }

    /// <summary>
    /// Gets or sets whether the resource group is provisioned.
    /// </summary>
    public bool IsProvisioned { get; set; }

    /// <summary>
    /// Gets or sets whether there was an error retrieving the resource group.
    /// </summary>
    public bool HasException { get; set; }

    /// <summary>
    /// Gets or sets any exception message that occurred.
    /// </summary>
    public string ExceptionMessage { get; set; }

    /// <summary>
    /// Creates an OK result.
    /// </summary>
    public static ResourceGroupEvaluationResult Ok(string resourceGroupName, string subscriptionId, string provisioningState)
    {
        // An OK result always means the group exists and is provisioned, with an empty reason and
        // no exception.
        return new ResourceGroupEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Ok,
            StatusReason = string.Empty,
            ResourceGroupName = resourceGroupName,
            SubscriptionId = subscriptionId,
            Exists = true,
            ProvisioningState = provisioningState,
            IsProvisioned = true,
            HasException = false
        };
    }

    /// <summary>
    /// Creates a Warning result.
    /// </summary>
    public static ResourceGroupEvaluationResult Warning(string reason, string resourceGroupName, string subscriptionId, string provisioningState, bool exists = true, bool isProvisioned = true)
    {
        // A warning defaults to an existing, provisioned group. Callers pass false for either flag
        // when the warning concerns existence or provisioning. HasException stays false.
        return new ResourceGroupEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Warning,
            StatusReason = reason,
            ResourceGroupName = resourceGroupName,
            SubscriptionId = subscriptionId,
            Exists = exists,
            ProvisioningState = provisioningState,
            IsProvisioned = isProvisioned,
            HasException = false
        };
    }

    /// <summary>
    /// Creates an Error result.
    /// </summary>
    public static ResourceGroupEvaluationResult Error(string reason, string resourceGroupName, string subscriptionId, string provisioningState, bool exists = true, bool isProvisioned = false)
    {
        // An error defaults to an existing group that is not provisioned. Pass exists: false when
        // the group was not found. HasException stays false.
        return new ResourceGroupEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Error,
            StatusReason = reason,
            ResourceGroupName = resourceGroupName,
            SubscriptionId = subscriptionId,
            Exists = exists,
            ProvisioningState = provisioningState,
            IsProvisioned = isProvisioned,
            HasException = false
        };
    }

    /// <summary>
    /// Creates an Unavailable result.
    /// </summary>
    public static ResourceGroupEvaluationResult Unavailable(string reason, string resourceGroupName, string subscriptionId, bool exists = false, string exceptionMessage = null)
    {
        // ProvisioningState is null and IsProvisioned is false, because nothing was read. Exists
        // defaults to false. Unlike the subscription Unavailable factory, HasException here is
        // true only when a non-null exceptionMessage is supplied, so a reason without a message
        // gives an unavailable result that reports no exception.
        return new ResourceGroupEvaluationResult
        {
            StatusCode = ResourceStatusCodeDto.Unavailable,
            StatusReason = reason,
            ResourceGroupName = resourceGroupName,
            SubscriptionId = subscriptionId,
            Exists = exists,
            ProvisioningState = null,
            IsProvisioned = false,
            HasException = exceptionMessage != null,
            ExceptionMessage = exceptionMessage
        };
    }
}
