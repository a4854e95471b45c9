/*
 * Describes an internal relation as a name plus an optional direction, and writes it as one JSON
 * object.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// BindService_InternalRelation
/// </summary>
/// <seealso cref="BindBaseItem" />
/// <inheritdoc />
public class BindService_InternalRelation : BindBaseItem
{
    /// <summary>
    /// Gets or sets the direction.
    /// </summary>
    /// <value>The direction.</value>
    public LogEventEndPointDirection? Direction { get; set; }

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
            // Writes the enum name rather than its number, so Receive becomes "Receive", not 0. A
            // null Direction leaves the key out, giving just {"Name":"R"}.
            writer.WriteValue(this.Direction.Value.ToString());
        }
        writer.WriteEndObject();
    }
}
