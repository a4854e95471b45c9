#region

#endregion

using Newtonsoft.Json;

namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
///     Configuration for the Azure EventHub 
/// </summary>
public class AzureEventHubSourceConfiguration : LogSourceConfig
{
    /// <summary>
    ///     Azure Event Hub Connection String, Entity Name
    /// </summary>
    public string EventHubConnectionString { get; set; } = string.Empty;

    /// <summary>
    ///     Azure Key for Storage Account for EventHub source.
    /// </summary>
    public string StorageAccountKey { get; set; } = string.Empty;

    /// <summary>
    ///     Client Secret from Azure SPN, for Storage Account for EventHub source.
    /// </summary>
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>
    ///     WebProxy used to access EventHub, IP:PORT.
    /// </summary>
    public string WebProxy { get; set; } = string.Empty;

    /// <summary>
    ///     EventHub Name
    /// </summary>
    public string EventHubName { get; set; } = string.Empty;

    /// <summary>
    ///     Azure Storage account container name (for Checkpoint considerations) for EventHub source.
    /// </summary>
    public string StorageContainerName { get; set; } = string.Empty;

    /// <summary>
    ///     Azure Storage account name for EventHub source.
    /// </summary>
    public string StorageAccountName { get; set; } = string.Empty;

    /// <summary>
    ///     Azure tenant id for EventHub source.
    /// </summary>
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    ///     Azure client id for EventHub source.
    /// </summary>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    ///     <c>true</c> to use client secret credentials to set up the amqp link; otherwise <c>false</c>.
    /// </summary>
    public bool EnableAmqpLinkRedirect { get; set; } = false;

    /// <summary>
    /// There is no doc comment. The value defaults to empty like the other strings.
    /// </summary>
    public string BlobContainerUri { get; set; } = string.Empty;

    /// <summary>
    ///     The fully qualified EventHub namespace.
    /// </summary>
    public string EventHubFullyQualifiedNamespace { get; set; } = string.Empty;

    /// <summary>
    ///     <c>true</c> to use ClientSecretCredential.
    /// </summary>
    public bool ClientSecretCredential { get; set; } = false;



}
