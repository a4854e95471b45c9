/*
 * Describes a contract with its system, service and integration, and writes it as one JSON object,
 * nesting each part that is present through that part's own writer.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using Newtonsoft.Json;
using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

/// <summary>
/// The "Contract" of the transport
/// </summary>
public class BindContract : BindBaseItem
{
    /// <summary>
    /// Gets or sets the system.
    /// </summary>
    /// <value>The system.</value>
    public BindSystem System { get; set; }

    /// <summary>
    /// Gets or sets the service.
    /// </summary>
    /// <value>The service.</value>
    public BindService_Contract Service { get; set; }

    /// <summary>
    /// Gets or sets the integration.
    /// </summary>
    public BindIntegration Integration { get; set; }

    /// <summary>
    /// The contract inside the transport (of all types) to JSON.
    /// </summary>
    /// <returns></returns>
    internal override void ToJson(JsonWriter writer)
    {
        // Example with Service and Integration unset: {"Name":"C","System":{"Name":"S"}}. Parts
        // that are absent are skipped, not written as null.
        writer.WriteStartObject();

        writer.WritePropertyName("Name");
        writer.WriteValue(this.Name);

        if (this.System is not null)
        {
            writer.WritePropertyName("System");
            this.System.ToJson(writer);
        }

        if (this.Service is not null)
        {
            writer.WritePropertyName("Service");
            // BindService_Contract adds Direction and System to the nested object.
            this.Service.ToJson(writer);
        }

        if (this.Integration is not null)
        {
            writer.WritePropertyName("Integration");
            // Integration has no fields of its own, so it nests as just {"Name":...}.
            this.Integration.ToJson(writer);
        }

        writer.WriteEndObject();
    }
}
