/*
 * Writes the service of a contract as a JSON object with Name, an optional Direction and an
 * optional System.
 */
using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

/// <summary>
/// BindService_Contract
/// </summary>
/// <seealso cref="BindBaseService" />
/// <inheritdoc />
public class BindService_Contract : BindBaseService
{
    /// <summary>
    /// Toes the json.
    /// </summary>
    internal override void ToJson(JsonWriter writer)
    {
        writer.WriteStartObject();

        writer.WritePropertyName("Name");
        writer.WriteValue(this.Name);

        if (this.Direction is not null)
        {
            writer.WritePropertyName("Direction");
            // Direction is written as the enum name, so TwoWaySend becomes "TwoWaySend". A value
            // with no name, such as 5, becomes "5", and a null Direction leaves the key out.
            writer.WriteValue(this.Direction.Value.ToString());
        }

        if (this.System is not null)
        {
            writer.WritePropertyName("System");
            this.System.ToJson(writer);
        }

        writer.WriteEndObject();
    }
}
