namespace Gallerel.Libraries.Azure.Models.KeyVault;

/// <summary>
/// DTO for Secret
/// </summary>
public class KeyVaultSecretDto : KeyVaultKeySecretBase
{
    /// <summary>
    /// Gets or sets the ContentType.
    /// </summary>
    public string ContentType { get; set; }

    /// <summary>
    /// Gets or sets the KeyId.
    /// </summary>
    public object KeyId { get; set; }
}
