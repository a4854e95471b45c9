namespace Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models;

/// <summary>
/// Represents the monitoring state of an Azure Key Vault resource.
/// </summary>
public class KeyVaultMonitoringUnionType
{
    /// <summary>
    /// Indicates whether the initial data collection has been completed.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Collection of discovered Azure Key Vaults.
    /// </summary>
    public List<KeyVaultData> KeyVaults { get; set; } = [];
}

/// <summary>
/// Represents an Azure Key Vault resource.
/// </summary>
public class KeyVaultData
{
    /// <summary>
    /// Gets or sets the name of the Azure Key Vault.
    /// </summary>
    public required string VaultName { get; set; }

    /// <summary>
    /// Gets or sets the resource group containing the Key Vault.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// Gets or sets the subscription ID containing the Key Vault.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the display name of the Azure subscription.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// Gets or sets the URI of the Key Vault.
    /// </summary>
    public string? VaultUri { get; set; }

    /// <summary>
    /// Gets or sets the Azure region where the Key Vault is deployed.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// Gets or sets the SKU name of the Key Vault (e.g. "Standard", "Premium").
    /// </summary>
    public string? SkuName { get; set; }

    /// <summary>
    /// Gets or sets the tenant ID of the Key Vault.
    /// </summary>
    public string? TenantId { get; set; }

    /// <summary>
    /// Gets or sets whether soft delete is enabled for the Key Vault.
    /// </summary>
    public bool? SoftDeleteEnabled { get; set; }

    /// <summary>
    /// Gets or sets the soft delete retention period in days.
    /// </summary>
    public int? SoftDeleteRetentionDays { get; set; }

    /// <summary>
    /// Gets or sets whether purge protection is enabled for the Key Vault.
    /// </summary>
    public bool? PurgeProtectionEnabled { get; set; }

    /// <summary>
    /// Gets or sets whether RBAC authorization is enabled for the Key Vault.
    /// </summary>
    public bool? EnableRbacAuthorization { get; set; }

    /// <summary>
    /// Gets or sets whether the vault is enabled for deployment (used by ARM).
    /// </summary>
    public bool? EnabledForDeployment { get; set; }

    /// <summary>
    /// Gets or sets whether the vault is enabled for disk encryption.
    /// </summary>
    public bool? EnabledForDiskEncryption { get; set; }

    /// <summary>
    /// Gets or sets whether the vault is enabled for template deployment.
    /// </summary>
    public bool? EnabledForTemplateDeployment { get; set; }

    /// <summary>
    /// Gets or sets the public network access setting.
    /// </summary>
    public string? PublicNetworkAccess { get; set; }

    /// <summary>
    /// Gets or sets the number of secrets in the vault.
    /// </summary>
    public int SecretCount { get; set; }

    /// <summary>
    /// Gets or sets the number of certificates in the vault.
    /// </summary>
    public int CertificateCount { get; set; }

    /// <summary>
    /// Gets or sets the number of keys in the vault.
    /// </summary>
    public int KeyCount { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the Key Vault was created in UTC format.
    /// </summary>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether the Key Vault should be deleted.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    /// Gets or sets the warning threshold in days before expiration. Items expiring within this window produce a warning.
    /// </summary>
    public int WarningLimit { get; set; } = 14;

    /// <summary>
    /// Gets or sets the error threshold in days before expiration. Items expiring within this window produce an error.
    /// </summary>
    public int ErrorLimit { get; set; } = 7;

    /// <summary>
    /// Gets or sets the list of keys in the Key Vault.
    /// </summary>
    public List<KeyVaultKeyData> Keys { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of secrets in the Key Vault.
    /// </summary>
    public List<KeyVaultSecretData> Secrets { get; set; } = [];

    /// <summary>
    /// Gets or sets the list of certificates in the Key Vault.
    /// </summary>
    public List<KeyVaultCertificateData> Certificates { get; set; } = [];
}

/// <summary>
/// Represents an Azure Key Vault key.
/// </summary>
public class KeyVaultKeyData
{
    /// <summary>
    /// Gets or sets the name of the key.
    /// </summary>
    public required string KeyName { get; set; }

    /// <summary>
    /// Gets or sets whether the key is enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Gets or sets the expiration date of the key.
    /// </summary>
    public DateTimeOffset? ExpiresOn { get; set; }

    /// <summary>
    /// Gets or sets whether the key is managed by a service.
    /// </summary>
    public bool? Managed { get; set; }
}

/// <summary>
/// Represents an Azure Key Vault secret.
/// </summary>
public class KeyVaultSecretData
{
    /// <summary>
    /// Gets or sets the name of the secret.
    /// </summary>
    public required string SecretName { get; set; }

    /// <summary>
    /// Gets or sets the name of the Key Vault.
    /// </summary>
    public required string VaultName { get; set; }

    /// <summary>
    /// Gets or sets the resource group containing the Key Vault.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// Gets or sets the display name of the Azure subscription.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// Gets or sets the content type of the secret.
    /// </summary>
    public string? ContentType { get; set; }

    /// <summary>
    /// Gets or sets whether the secret is enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Gets or sets the expiration date of the secret.
    /// </summary>
    public DateTimeOffset? ExpiresOn { get; set; }

    /// <summary>
    /// Gets or sets the not-before date of the secret.
    /// </summary>
    public DateTimeOffset? NotBefore { get; set; }

    /// <summary>
    /// Gets or sets the creation date of the secret.
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the last update date of the secret.
    /// </summary>
    public DateTimeOffset? UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets whether the secret is managed by a service.
    /// </summary>
    public bool? Managed { get; set; }

    /// <summary>
    /// Gets or sets the recovery level of the secret.
    /// </summary>
    public string? RecoveryLevel { get; set; }

    /// <summary>
    /// Gets or sets whether the secret should be deleted.
    /// </summary>
    public bool Delete { get; set; }
}

/// <summary>
/// Represents an Azure Key Vault certificate.
/// </summary>
public class KeyVaultCertificateData
{
    /// <summary>
    /// Gets or sets the name of the certificate.
    /// </summary>
    public required string CertificateName { get; set; }

    /// <summary>
    /// Gets or sets the name of the Key Vault.
    /// </summary>
    public required string VaultName { get; set; }

    /// <summary>
    /// Gets or sets the resource group containing the Key Vault.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// Gets or sets the display name of the Azure subscription.
    /// </summary>
    public string? SubscriptionDisplayName { get; set; }

    /// <summary>
    /// Gets or sets whether the certificate is enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Gets or sets the expiration date of the certificate.
    /// </summary>
    public DateTimeOffset? ExpiresOn { get; set; }

    /// <summary>
    /// Gets or sets the not-before date of the certificate.
    /// </summary>
    public DateTimeOffset? NotBefore { get; set; }

    /// <summary>
    /// Gets or sets the creation date of the certificate.
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the last update date of the certificate.
    /// </summary>
    public DateTimeOffset? UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets the recovery level of the certificate.
    /// </summary>
    public string? RecoveryLevel { get; set; }

    /// <summary>
    /// Gets or sets the subject of the certificate.
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// Gets or sets the issuer name of the certificate.
    /// </summary>
    public string? IssuerName { get; set; }

    /// <summary>
    /// Gets or sets the thumbprint of the certificate.
    /// </summary>
    public string? Thumbprint { get; set; }

    /// <summary>
    /// Gets or sets the key type of the certificate.
    /// </summary>
    public string? KeyType { get; set; }

    /// <summary>
    /// Gets or sets the key size of the certificate.
    /// </summary>
    public int? KeySize { get; set; }

    /// <summary>
    /// Gets or sets whether auto-renew is enabled for the certificate.
    /// </summary>
    public bool? AutoRenew { get; set; }

    /// <summary>
    /// Gets or sets the number of days before expiry to trigger renewal.
    /// </summary>
    public int? RenewalDaysBeforeExpiry { get; set; }

    /// <summary>
    /// Gets or sets the validity period in months.
    /// </summary>
    public int? ValidityInMonths { get; set; }

    /// <summary>
    /// Gets or sets whether the certificate should be deleted.
    /// </summary>
    public bool Delete { get; set; }
}
