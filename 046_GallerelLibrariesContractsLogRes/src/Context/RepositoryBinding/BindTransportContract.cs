/*
 * Holds the top of a binding tree: a name with an optional service and an optional contract. It
 * turns the tree into a compact JSON string. The public ToJson sets up a writer over a
 * StringBuilder and passes it to the internal overload. The nested parts then share that same
 * writer to write themselves in place.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.IO;
using System.Text;

/// <summary>
/// The Transport Contract
/// </summary>
public class BindTransportContract
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    [StringLength(256)]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the service.
    /// </summary>
    /// <value>The service.</value>
    public BindService Service { get; set; }

    /// <summary>
    /// Gets or sets the contract.
    /// </summary>
    /// <value>The contract.</value>
    public BindContract Contract { get; set; }

    /// <summary>
    /// Repositories to json.
    /// </summary>
    /// <returns></returns>
    public string ToJson()
    {
        var sb = new StringBuilder();
        // Disposing the writer at the end of the using block flushes it, which is why sb is read
        // only after the block, once the text is complete.
        using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb)))
        {
            // Disable output pretty JSON
            writer.Formatting = Newtonsoft.Json.Formatting.None;

            this.ToJson(writer);
        }

        return sb.ToString();
    }

    internal void ToJson(JsonWriter writer)
    {
        writer.WriteStartObject();

        writer.WritePropertyName("Name");
        writer.WriteValue(this.Name);
            
        // Service and Contract are optional; a null one leaves its key out rather than writing
        // null.
        if (this.Service is not null)
        {
            writer.WritePropertyName("Service");
            this.Service.ToJson(writer);
        }

        if (this.Contract is not null)
        {
            writer.WritePropertyName("Contract");
            this.Contract.ToJson(writer);
        }

        writer.WriteEndObject();
    }
}
