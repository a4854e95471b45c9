using System;

namespace Gallerel.Libraries.Azure.Models.KeyVault;

/// <summary>
/// Key Vault Key Secret Base DTO
/// </summary>
public class KeyVaultKeySecretBase
{
    /// <summary>
    /// Gets or set the Id.
    /// </summary>
    public Uri Id { get; set; }

    /// <summary>
    /// Gets or set the VaultUri.
    /// </summary>
    public Uri VaultUri { get; set; }

    /// <summary>
    /// Gets or set the Name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or set the Version.
    /// </summary>
    public object Version { get; set; }

    /// <summary>
    /// Gets or set if it is a managed key or secret.
    /// </summary>
    public bool Managed { get; set; }

    /// <summary>
    /// Gets or sets if is Enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Gets or sets when can be used it.
    /// </summary>
    public DateTimeOffset? NotBefore { get; set; }

    /// <summary>
    /// Gets or sets the ExpiresOn.
    /// </summary>
    public DateTimeOffset? ExpiresOn { get; set; }

    /// <summary>
    /// Gets or sets the CreatedOn.
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the UpdatedOn.
    /// </summary>
    public DateTimeOffset? UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets the RecoverableDays.
    /// </summary>
    public int? RecoverableDays { get; set; }

    /// <summary>
    /// Gets or sets the RecoveryLevel.
    /// </summary>
    public string RecoveryLevel { get; set; }

    /// <summary>
    /// Gets or sets if the Exportable.
    /// </summary>
    public bool? Exportable { get; internal set; }
}
