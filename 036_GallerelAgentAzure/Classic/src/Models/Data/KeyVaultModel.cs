/*
 * Describes a Key Vault's SKU, tenant, soft-delete, access and network settings, plus counts of
 * its secrets, certificates and keys. Flags and summaries are derived on read from these values
 * and inherited fields.
 */
using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Data;

public class KeyVaultModel : AzureResourceModel
{
    public string? VaultUri { get; set; }
    public string? SkuName { get; set; }
    public string? TenantId { get; set; }
    public bool? SoftDeleteEnabled { get; set; }
    public int? SoftDeleteRetentionDays { get; set; }
    public bool? PurgeProtectionEnabled { get; set; }
    public bool? EnableRbacAuthorization { get; set; }
    public bool? EnabledForDeployment { get; set; }
    public bool? EnabledForDiskEncryption { get; set; }
    public bool? EnabledForTemplateDeployment { get; set; }
    public string? PublicNetworkAccess { get; set; }
    public string? NetworkAclDefaultAction { get; set; }
    public int SecretCount { get; set; }
    public int CertificateCount { get; set; }
    public int KeyCount { get; set; }

    public bool IsActive => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// The comparison ignores case, so any casing of Standard matches.
    /// </summary>
    public bool IsStandardSku => string.Equals(SkuName, "Standard", StringComparison.OrdinalIgnoreCase) || string.Equals(SkuName, "standard", StringComparison.OrdinalIgnoreCase);
    public bool IsPremiumSku => string.Equals(SkuName, "Premium", StringComparison.OrdinalIgnoreCase) || string.Equals(SkuName, "premium", StringComparison.OrdinalIgnoreCase);
    public bool IsPrivateNetworkOnly => string.Equals(PublicNetworkAccess, "Disabled", StringComparison.OrdinalIgnoreCase);
    public bool UsesRbacAuthorization => EnableRbacAuthorization == true;
    /// <summary>
    /// Needs both soft delete and purge protection to be explicitly true; purge protection with
    /// soft delete null gives false.
    /// </summary>
    public bool HasPurgeProtection => SoftDeleteEnabled == true && PurgeProtectionEnabled == true;
    /// <summary>
    /// True as soon as any one of the three counts is positive.
    /// </summary>
    public bool HasItems => SecretCount > 0 || CertificateCount > 0 || KeyCount > 0;
    /// <summary>
    /// Example: 5 secrets, 2 certificates and 1 key give 8, and ContentsSummary shows them as "5
    /// secrets, 2 certificates, 1 keys".
    /// </summary>
    public int TotalItemCount => SecretCount + CertificateCount + KeyCount;

    public string ContentsSummary => $"{SecretCount} secrets, {CertificateCount} certificates, {KeyCount} keys";
    /// <summary>
    /// 90 days become a 90-day TimeSpan; null when the retention is unknown.
    /// </summary>
    public TimeSpan? SoftDeleteRetentionPeriod => SoftDeleteRetentionDays.HasValue ? TimeSpan.FromDays(SoftDeleteRetentionDays.Value) : null;
}
