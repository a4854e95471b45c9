using System.Text.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// Enum representing the different types of sources that can be used as input.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
[System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter<SourceType>))]
public enum SourceType
{
    /// <summary>
    /// File system source.
    /// </summary>
    File = 0,
    /// <summary>
    /// Azure Event Hub source.
    /// </summary>
    EventHub = 1,
    /// <summary>
    /// AMQP source.
    /// </summary>
    Amqp = 2,
    /// <summary>
    /// Blob container source.
    /// </summary>
    BlobContainer = 3,
    /// <summary>
    /// SQL Server source.
    /// </summary>
    Sql = 4,
    /// <summary>
    /// ActiveMQ source.
    /// </summary>
    ActiveMq = 5,
    /// <summary>
    /// PostgreSQL source.
    /// </summary>
    PostgreSql = 6,
    /// <summary>
    /// Azure Service Bus Queue source.
    /// </summary>
    ServiceBusQueue = 7,
    /// <summary>
    /// Salesforce MuleSoft Anypoint MQ source.
    /// </summary>
    AnypointMq = 8
}
