/*
 * Describes one relation in a BPM diagram. It carries connector layout settings plus the inherited
 * name, direction and system, and writes itself as a JSON object when BindBPM walks its
 * ServiceRelations array.
 */
using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using Libraries.Model.Config;
using Newtonsoft.Json;

/// <summary>
/// A BPM Service Relation containing a Direction and a System
/// </summary>
/// <seealso cref="BindBaseService" />
public class BindBPM_ServiceRelation : BindBaseService
{
    /// <summary>
    /// Gets or sets the artifact renaming. (Format of [ARTIFACTFILENAME:DISPLAYEDNAME] ... example "OrderServices.odx:OrderService|New Renamed OrderService Name")
    /// </summary>
    /// <value>The artifact renaming.</value>
    public string ArtifactRenaming { get; set; }
    /// <summary>
    /// Gets or sets the domain.
    /// </summary>
    /// <value>The domain.</value>
    public BindDomain Domain { get; set; }
    /// <summary>
    /// Gets or sets the step.
    /// </summary>
    /// <value>The step.</value>
    public int Step { get; set; }

    /// <summary>
    /// Gets or sets the label on the connector.
    /// </summary>
    /// <value>The Label.</value>
    public string Label { get; set; }

    /// <summary>
    /// Gets or sets the connector style.
    /// </summary>
    /// <value>The connector style.</value>
    public BPMConnectorStyle ConnectorStyle { get; set; }

    /// <summary>
    /// Gets or sets the source attachment point.
    /// </summary>
    /// <value>The source attachment point.</value>
    public BPMConnectorPort? SourceAttachmentPoint { get; set; }

    /// <summary>
    /// Gets or sets the target attachment point.
    /// </summary>
    /// <value>The target attachment point.</value>
    public BPMConnectorPort? TargetAttachmentPoint { get; set; }

    /// <summary>
    /// Toes the json.
    /// </summary>
    internal override void ToJson(JsonWriter writer)
    {
        // The output holds only Name, Domain and System; Direction, Step, Label, ArtifactRenaming,
        // ConnectorStyle and both attachment points are not written.
        writer.WriteStartObject();

        writer.WritePropertyName("Name");
        // Written even when null, so each relation object always has a Name key.
        writer.WriteValue(this.Name);

        if (this.Domain is not null)
        {
            writer.WritePropertyName("Domain");
            // Domain writes only its Name, through BindBaseItem's writer.
            this.Domain.ToJson(writer);
        }

        if (this.System is not null)
        {
            writer.WritePropertyName("System");
            // System is a BindSystem and uses the base writer, giving "System":{"Name":...}; a
            // null System leaves the key out.
            this.System.ToJson(writer);
        }

        // Closes this relation's object so the next relation in BindBPM's array starts as a new
        // element.
        writer.WriteEndObject();

    }
};
