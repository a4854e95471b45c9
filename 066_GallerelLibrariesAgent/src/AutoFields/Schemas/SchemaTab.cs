/*
 * Describes a tab container: a named node with the fixed tab container type, an empty description
 * and an empty child schema list. Callers fill that list, as SchemaContainers does with AddRange.
 * Assigning type throws NotSupportedException.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;

public class SchemaTab : Schema, ISchemaContainer
{
	public SchemaTab(string property, string name)
	{
		this.property = property;
		this.name = name;
		this.fieldType = ContainerType.tab;
		this.description = "";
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
