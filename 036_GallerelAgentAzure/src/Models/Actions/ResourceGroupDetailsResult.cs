using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions
{
    /// <summary>
    /// Result of getting Azure Resource Group details.
    /// Standardized response model for Resource Group detail operations.
    /// </summary>
    public class ResourceGroupDetailsResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// A human-readable message describing the result.
        /// </summary>
        public required string Message { get; set; }

        /// <summary>
        /// The resource group name.
        /// </summary>
        public required string ResourceGroupName { get; set; }

        /// <summary>
        /// The subscription ID.
        /// </summary>
        public string? SubscriptionId { get; set; }

        /// <summary>
        /// The resource group location/region.
        /// </summary>
        public string? Location { get; set; }

        /// <summary>
        /// Provisioning state (e.g., Succeeded, Deleting).
        /// </summary>
        public string? ProvisioningState { get; set; }

        /// <summary>
        /// Managed by service (e.g., LogicApps, AppService).
        /// </summary>
        public string? ManagedBy { get; set; }

        /// <summary>
        /// The resource ID.
        /// </summary>
        public string? ResourceId { get; set; }

        /// <summary>
        /// Tags applied to the resource group.
        /// </summary>
        public Dictionary<string, string> Tags { get; set; } = new();

        /// <summary>
        /// Total count of resources in the group.
        /// </summary>
        public int? ResourceCount { get; set; }

        /// <summary>
        /// Count of resources by type.
        /// </summary>
        public Dictionary<string, int> ResourceTypeCounts { get; set; } = new();

        /// <summary>
        /// List of resource names in the group.
        /// </summary>
        public List<string> ResourceNames { get; set; } = new();

        /// <summary>
        /// List of resource IDs in the group.
        /// </summary>
        public List<string> ResourceIds { get; set; } = new();

        /// <summary>
        /// Creation timestamp (from system data).
        /// </summary>
        public DateTimeOffset? CreatedOn { get; set; }

        /// <summary>
        /// Last modified timestamp.
        /// </summary>
        public DateTimeOffset? LastModifiedOn { get; set; }

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Timestamp when the result was retrieved (UTC).
        /// </summary>
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static ResourceGroupDetailsResult Succeeded(
            string resourceGroupName,
            string message,
            string? subscriptionId = null,
            string? location = null,
            string? provisioningState = null,
            string? managedBy = null,
            string? resourceId = null,
            Dictionary<string, string>? tags = null,
            int? resourceCount = null,
            Dictionary<string, int>? resourceTypeCounts = null,
            List<string>? resourceNames = null,
            List<string>? resourceIds = null,
            DateTimeOffset? createdOn = null,
            DateTimeOffset? lastModifiedOn = null) => new()
        {
            Success = true,
            ResourceGroupName = resourceGroupName,
            Message = message,
            SubscriptionId = subscriptionId,
            Location = location,
            ProvisioningState = provisioningState,
            ManagedBy = managedBy,
            ResourceId = resourceId,
            Tags = tags ?? new(),
            ResourceCount = resourceCount,
            ResourceTypeCounts = resourceTypeCounts ?? new(),
            ResourceNames = resourceNames ?? new(),
            ResourceIds = resourceIds ?? new(),
            CreatedOn = createdOn,
            LastModifiedOn = lastModifiedOn
        };

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static ResourceGroupDetailsResult Failed(
            string resourceGroupName,
            string message,
            string? errorMessage = null) => new()
        {
            Success = false,
            ResourceGroupName = resourceGroupName,
            Message = message,
            ErrorMessage = errorMessage
        };

        /// <summary>
        /// Indicates whether the resource group is provisioned.
        /// </summary>
        public bool IsProvisioned =>
            string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Indicates whether the resource group is deleting.
        /// </summary>
        public bool IsDeleting =>
            string.Equals(ProvisioningState, "Deleting", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Indicates whether the resource group is managed by a service.
        /// </summary>
        public bool IsManagedByService => !string.IsNullOrEmpty(ManagedBy);

        /// <summary>
        /// Indicates whether the resource group has resources.
        /// </summary>
        public bool HasResources => ResourceCount.HasValue && ResourceCount.Value > 0;

        /// <summary>
        /// Indicates whether the resource group has tags.
        /// </summary>
        public bool HasTags => Tags.Count > 0;

        /// <summary>
        /// Indicates whether the resource group is empty.
        /// </summary>
        public bool IsEmpty => ResourceCount.HasValue && ResourceCount.Value == 0;
    }
}
