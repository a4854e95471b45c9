/*
 * Describes an external relation as a name plus an optional system, and writes it as one JSON
 * object.
 */
using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// BindService_ExternalRelation
/// </summary>
/// <seealso cref="BindBaseItem" />
/// <inheritdoc />
public class BindService_ExternalRelation : BindBaseItem
{
    /// <summary>
    /// Gets or sets the system.
    /// </summary>
    /// <value>The system.</value>
    public BindSystem System { get; set; }

    /// <summary>
    /// Toes the json.
    /// </summary>
    internal override void ToJson(JsonWriter writer)
    {
        writer.WriteStartObject();

        writer.WritePropertyName("Name");
        // Name is always written, null included, so the object always has this key.
        writer.WriteValue(this.Name);

        if (this.System is not null)
        {
            // Skipped when System is null; otherwise BindSystem's base writer nests its name, e.g.
            // {"Name":"R","System":{"Name":"ERP"}}.
            writer.WritePropertyName("System");
            this.System.ToJson(writer);
        }

        writer.WriteEndObject();
    }
}
