using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields;

/// <summary>
/// Holds the values and schema that are passed to the page together. AddSchema creates the schema
/// list when none has been assigned.
/// </summary>
public class AutoFieldsContainer
{
	public IValues values { get; set; }

	public List<ISchema> schema { get; set; }

	public void AddSchema(ISchema schema)
	{
		// Creates the list on first use when none has been assigned yet.
		if (this.schema == null) this.schema = new List<ISchema>();
		this.schema.Add(schema);
	}
}
