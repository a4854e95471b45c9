namespace Gallerel.Libraries.Azure.Models.KeyVault;

using System;
using System.Collections.Generic;
using Gallerel.Libraries.Azure.Models.Base;

/// <summary>
/// DTO for Key Vault Resource
/// </summary>
/// <seealso cref="AzureResource" />
public class KeyVaultResourceDto : AzureResource
{
    /// <summary>
    /// Gets or sets the key vault url.
    /// </summary>
    public Uri KeyVaultUrl { get; set; }

    /// <summary>
    /// Gets or sets the name of the resource group.
    /// </summary>
    public string ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the subscription id.
    /// </summary>
    public string SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the keys.
    /// </summary>
    public List<KeyVaultKeyDto> Keys { get; set; }

    /// <summary>
    /// Gets or sets the secrets.
    /// </summary>
    public List<KeyVaultSecretDto> Secrets { get; set; }
}
