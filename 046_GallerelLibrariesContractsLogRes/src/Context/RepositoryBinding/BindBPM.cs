/*
 * Describes a BPM item with a domain and a list of service relations, and writes itself as one
 * object into a JsonWriter shared with its parent.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using Libraries.Model.Config;
using Newtonsoft.Json;
using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

/// <seealso cref="BindBaseItem" />
public class BindBPM : BindBaseItem
{
    /// <summary>
    /// Gets or sets the artifact renaming. (Format of [ARTIFACTFILENAME|DISPLAYEDNAME] ... example "OrderServices.odx:OrderService|New Renamed OrderService Name")
    /// </summary>
    /// <value>The artifact renaming.</value>
    public string ArtifactRenaming { get; set; }

    /// <summary>
    /// Gets or sets the step.
    /// </summary>
    /// <value>The step.</value>
    public int Step { get; set; }

    /// <summary>
    /// Gets or sets the domain.
    /// </summary>
    /// <value>The domain.</value>
    public BindDomain Domain { get; set; }

    public List<BindBPM_ServiceRelation> ServiceRelations { get; set; }

    /// <summary>
    /// Toes the json.
    /// </summary>
    /// <param name="writer"></param>
    internal override void ToJson(JsonWriter writer)
    {
        // Only Name, Domain and ServiceRelations are written; ArtifactRenaming and Step do not
        // appear in the output.
        writer.WriteStartObject();

        writer.WritePropertyName("Name");
        // Name is always written, as JSON null when it is unset.
        writer.WriteValue(Name);

        if (Domain is not null)
        {
            writer.WritePropertyName("Domain");
            // BindDomain uses BindBaseItem's writer, so the domain appears as {"Name":...} without
            // Index.
            Domain.ToJson(writer);
        }

        // A null or empty list leaves the key out entirely. Two relations give
        // "ServiceRelations":[{...},{...}], each element written by the relation itself.
        if (ServiceRelations is not null && ServiceRelations.Count > 0)
        {
            writer.WritePropertyName("ServiceRelations");
            writer.WriteStartArray();

            foreach (var rel in this.ServiceRelations)
            {
                rel.ToJson(writer);
            }

            writer.WriteEndArray();
        }

        writer.WriteEndObject();
    }
}
