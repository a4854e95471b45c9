using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure Event Hub Namespace body.
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class EventHubNamespaceEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "Event Hub Namespace provisioningState is not Succeeded".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// The name of the Event Hub Namespace.
    /// </summary>
    public string NamespaceName { get; set; }

    /// <summary>
    /// The provisioning state of the namespace from Azure Resource Manager.
    /// Expected value: "Succeeded" for healthy namespaces.
    /// </summary>
    public string ProvisioningState { get; set; }

    /// <summary>
    /// The status of the namespace from Azure.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// True when the namespace is provisioned.
    /// </summary>
    public bool IsProvisioned { get; set; }

    /// <summary>
    /// True when the namespace is active.
    /// </summary>
    public bool IsActive { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied namespace status.</summary>
    public static EventHubNamespaceEvaluationResult Ok(string namespaceName, string provisioningState, string status) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = "Event Hub Namespace is provisioned and active",
            NamespaceName = namespaceName,
            ProvisioningState = provisioningState,
            Status = status,
            IsProvisioned = true,
            IsActive = true
        };

    /// <summary>Returns a WARNING result with the namespace status.</summary>
    public static EventHubNamespaceEvaluationResult Warning(string reason, string namespaceName, string provisioningState, string status, bool isProvisioned = true, bool isActive = true) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            NamespaceName = namespaceName,
            ProvisioningState = provisioningState,
            Status = status,
            IsProvisioned = isProvisioned,
            IsActive = isActive
        };

    /// <summary>Returns an ERROR result with the namespace status.</summary>
    public static EventHubNamespaceEvaluationResult Error(string reason, string namespaceName, string provisioningState, string status, bool isProvisioned = false, bool isActive = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            NamespaceName = namespaceName,
            ProvisioningState = provisioningState,
            Status = status,
            IsProvisioned = isProvisioned,
            IsActive = isActive
        };
}
