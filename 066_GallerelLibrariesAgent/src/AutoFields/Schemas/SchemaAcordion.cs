/*
 * Describes an accordion container: a named node holding its own child schema list, which the
 * constructor creates empty so callers can AddRange into it. Its type string comes from the fixed
 * accordion container value, and assigning type throws NotSupportedException.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;

public class SchemaAcordion : Schema, ISchemaContainer
{
	public SchemaAcordion(string property, string name)
	{
		this.property = property;
		this.name = name;
		this.fieldType = ContainerType.accordion;
		this.description = this.description;
		this.schema = new List<ISchema>();
	}

	[JsonIgnore]
	public ContainerType fieldType { get; private set; }

	public override string property { get; set; }

	public override string type
	{
		get { return Enum.GetName(this.fieldType); }
		set { throw new NotSupportedException(); }
	}

	public override string description { get; set; }

	public string name { get; set; }

	public List<ISchema> schema { get; set; }
}
