using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions
{
    /// <summary>
    /// Result of getting Azure Key Vault details.
    /// Standardized response model for Key Vault detail operations.
    /// </summary>
    public class KeyVaultDetailsResult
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
        /// The Key Vault name.
        /// </summary>
        public required string VaultName { get; set; }

        /// <summary>
        /// The vault URI.
        /// </summary>
        public string? VaultUri { get; set; }

        /// <summary>
        /// Azure AD tenant ID.
        /// </summary>
        public string? TenantId { get; set; }

        /// <summary>
        /// The SKU name.
        /// </summary>
        public string? SkuName { get; set; }

        /// <summary>
        /// The SKU family.
        /// </summary>
        public string? SkuFamily { get; set; }

        /// <summary>
        /// Provisioning state (e.g., Succeeded).
        /// </summary>
        public string? ProvisioningState { get; set; }

        /// <summary>
        /// Whether soft delete is enabled.
        /// </summary>
        public bool? SoftDeleteEnabled { get; set; }

        /// <summary>
        /// Soft delete retention policy in days.
        /// </summary>
        public int? SoftDeleteRetentionInDays { get; set; }

        /// <summary>
        /// Whether purge protection is enabled.
        /// </summary>
        public bool? PurgeProtectionEnabled { get; set; }

        /// <summary>
        /// Whether Azure Resource Manager is allowed to retrieve secrets from the key vault.
        /// </summary>
        public bool? EnabledForTemplateDeployment { get; set; }

        /// <summary>
        /// Whether Azure Disk Encryption is allowed to retrieve secrets from the key vault.
        /// </summary>
        public bool? EnabledForDiskEncryption { get; set; }

        /// <summary>
        /// Whether Azure VM is allowed to retrieve certificates stored as secrets from the key vault.
        /// </summary>
        public bool? EnabledForDeployment { get; set; }

        /// <summary>
        /// Whether RBAC authorization is enabled (newer than access policies).
        /// </summary>
        public bool? EnableRbacAuthorization { get; set; }

        /// <summary>
        /// Network access mode: Enabled, Disabled, or SecuredByPerimeter.
        /// </summary>
        public string? PublicNetworkAccess { get; set; }

        /// <summary>
        /// Default action when network rules are evaluated.
        /// </summary>
        public string? NetworkDefaultAction { get; set; }

        /// <summary>
        /// Services that can bypass network rules.
        /// </summary>
        public string? NetworkBypass { get; set; }

        /// <summary>
        /// IP rules for network access.
        /// </summary>
        public List<string> IpRules { get; set; } = new();

        /// <summary>
        /// Virtual network rules.
        /// </summary>
        public List<string> VirtualNetworkRules { get; set; } = new();

        /// <summary>
        /// The vault location.
        /// </summary>
        public string? Location { get; set; }

        /// <summary>
        /// Vault tags.
        /// </summary>
        public Dictionary<string, string> Tags { get; set; } = new();

        /// <summary>
        /// Count of access policies (legacy auth).
        /// </summary>
        public int? AccessPolicyCount { get; set; }

        /// <summary>
        /// Creation timestamp from system data.
        /// </summary>
        public DateTimeOffset? CreatedAtUtc { get; set; }

        /// <summary>
        /// Last modification timestamp.
        /// </summary>
        public DateTimeOffset? UpdatedAtUtc { get; set; }

        /// <summary>
        /// The vault resource ID.
        /// </summary>
        public string? ResourceId { get; set; }

        /// <summary>
        /// Warning threshold in days.
        /// </summary>
        public int? WarningDaysThreshold { get; set; }

        /// <summary>
        /// Error threshold in days.
        /// </summary>
        public int? ErrorDaysThreshold { get; set; }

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
        public static KeyVaultDetailsResult Succeeded(
            string vaultName,
            string message,
            string? vaultUri = null,
            string? tenantId = null,
            string? skuName = null,
            string? skuFamily = null,
            string? provisioningState = null,
            bool? softDeleteEnabled = null,
            int? softDeleteRetentionInDays = null,
            bool? purgeProtectionEnabled = null,
            bool? enabledForTemplateDeployment = null,
            bool? enabledForDiskEncryption = null,
            bool? enabledForDeployment = null,
            bool? enableRbacAuthorization = null,
            string? publicNetworkAccess = null,
            string? networkDefaultAction = null,
            string? networkBypass = null,
            List<string>? ipRules = null,
            List<string>? virtualNetworkRules = null,
            string? location = null,
            Dictionary<string, string>? tags = null,
            int? accessPolicyCount = null,
            DateTimeOffset? createdAtUtc = null,
            DateTimeOffset? updatedAtUtc = null,
            string? resourceId = null,
            int? warningDaysThreshold = null,
            int? errorDaysThreshold = null) => new()
        {
            Success = true,
            VaultName = vaultName,
            Message = message,
            VaultUri = vaultUri,
            TenantId = tenantId,
            SkuName = skuName,
            SkuFamily = skuFamily,
            ProvisioningState = provisioningState,
            SoftDeleteEnabled = softDeleteEnabled,
            SoftDeleteRetentionInDays = softDeleteRetentionInDays,
            PurgeProtectionEnabled = purgeProtectionEnabled,
            EnabledForTemplateDeployment = enabledForTemplateDeployment,
            EnabledForDiskEncryption = enabledForDiskEncryption,
            EnabledForDeployment = enabledForDeployment,
            EnableRbacAuthorization = enableRbacAuthorization,
            PublicNetworkAccess = publicNetworkAccess,
            NetworkDefaultAction = networkDefaultAction,
            NetworkBypass = networkBypass,
            IpRules = ipRules ?? new(),
            VirtualNetworkRules = virtualNetworkRules ?? new(),
            Location = location,
            Tags = tags ?? new(),
            AccessPolicyCount = accessPolicyCount,
            CreatedAtUtc = createdAtUtc,
            UpdatedAtUtc = updatedAtUtc,
            ResourceId = resourceId,
            WarningDaysThreshold = warningDaysThreshold,
            ErrorDaysThreshold = errorDaysThreshold
        };

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static KeyVaultDetailsResult Failed(
            string vaultName,
            string message,
            string? errorMessage = null) => new()
        {
            Success = false,
            VaultName = vaultName,
            Message = message,
            ErrorMessage = errorMessage
        };

        /// <summary>
        /// Indicates whether the key vault is provisioned.
        /// </summary>
        public bool IsProvisioned =>
            string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Result of an edit operation.
    /// Standardized response model for Key Vault edit operations.
    /// </summary>
    public class KeyVaultEditResult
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
        /// The Key Vault name that was updated.
        /// </summary>
        public required string VaultName { get; set; }

        /// <summary>
        /// The warning days threshold that was set.
        /// </summary>
        public int? WarningDaysThreshold { get; set; }

        /// <summary>
        /// The error days threshold that was set.
        /// </summary>
        public int? ErrorDaysThreshold { get; set; }

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Timestamp when the result was created (UTC).
        /// </summary>
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static KeyVaultEditResult Succeeded(
            string vaultName,
            string message,
            int warningDaysThreshold,
            int errorDaysThreshold) => new()
        {
            Success = true,
            VaultName = vaultName,
            Message = message,
            WarningDaysThreshold = warningDaysThreshold,
            ErrorDaysThreshold = errorDaysThreshold
        };

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static KeyVaultEditResult Failed(
            string vaultName,
            string message,
            string? errorMessage = null) => new()
        {
            Success = false,
            VaultName = vaultName,
            Message = message,
            ErrorMessage = errorMessage
        };

        /// <summary>
        /// Indicates whether thresholds are configured.
        /// </summary>
        public bool HasThresholdsConfigured =>
            WarningDaysThreshold.HasValue && ErrorDaysThreshold.HasValue;
    }
}
