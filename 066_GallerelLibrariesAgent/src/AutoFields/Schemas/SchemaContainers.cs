/*
 * Groups schemas into tab or accordion containers. The constructor fixes the container type and
 * starts with an empty property, an empty description and an empty container list. Each
 * AddSchemaInContainer call wraps the given schemas in a new SchemaTab or SchemaAcordion and
 * appends it. The single-schema overload wraps its argument in a one-item list and forwards it.
 * SchemaContainersWithTestId only adds an optional testId.
 */
using Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Schemas;

public class SchemaContainers : Schema
{
	public SchemaContainers(ContainerType fieldType)
	{
		this.property = "";
		this.containerType = fieldType;
		this.description = "";
		this.containers = new List<ISchemaContainer>();
	}

	public override string property { get; set; }

	public override string type
	{
		get { return Enum.GetName(this.containerType); }
		set { throw new NotSupportedException(); }
	}

	public override string description { get; set; }

	public List<ISchemaContainer> containers { get; set; }

	[JsonIgnore]
	public Gallerel.Libraries.Agent.AutoFields.Types.ContainerType containerType { get; set; }

	public void AddSchemaInContainer(string containerId, string containerName, ISchema schema)
	{
		List<ISchema> schemas = new List<ISchema>();
		schemas.Add(schema);
		AddSchemaInContainer(containerId, containerName, schemas);
	}

	/// <summary>
	/// The children are copied into the new container's own list, so items added to the caller's
	/// list afterwards do not reach the container. Any container type other than tab or accordion
	/// throws, and in that case nothing is appended.
	/// </summary>
	public void AddSchemaInContainer(string label, string labelRenderUi, List<ISchema> children)
	{
		string containerId = label, containerName = labelRenderUi;
		var schemas = children;
		ISchemaContainer? schemaContainer = null;

		if (this.containerType == Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.tab)
		{
			SchemaTab newSchemaTab = new SchemaTab(property: containerId, name: containerName);
			newSchemaTab.schema.AddRange(schemas);

			schemaContainer = newSchemaTab;
		}
		else if (this.containerType == Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.accordion)
		{
			SchemaAcordion newSchemaAccordion = new SchemaAcordion(property: containerId, name: containerName);
			newSchemaAccordion.schema.AddRange(schemas);

			schemaContainer = newSchemaAccordion;
		}
		else
		{
			throw new Exception("Missing Container Type In Schema Containers AddSchemaInContainer method!");
		}

		if (schemaContainer != null)
		{
			this.containers.Add(schemaContainer);
		}
	}
}

public class SchemaContainersWithTestId : SchemaContainers
{
	public SchemaContainersWithTestId(
		ContainerType containerType,
		string? testId = null)
		: base(containerType)
	{
		this.testId = testId;
	}
	public string? testId { get; set; }
}
