using Gallerel.Libraries.Azure.Models.KeyVault;

namespace Gallerel.Libraries.Azure.Models.KeyVault;

/// <summary>
/// DTO for Key
/// </summary>
public class KeyVaultKeyDto : KeyVaultKeySecretBase
{
    /// <summary>
    /// Instantiates a new instance of the <see cref="KeyVaultKeyDto"/> class.
    /// </summary>
    public KeyVaultKeyDto()
    {
    }
}
