using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields;

/// <summary>
/// Holds the values and schema that are passed to the page together. AddSchema assumes schema has
/// already been assigned.
/// </summary>
public class AutoFieldsContainer
{
	public IValues values { get; set; }

	public List<ISchema> schema { get; set; }

	public void AddSchema(ISchema schema)
	{
		// Throws NullReferenceException if schema was never set, because nothing here initialises
		// the list.
		this.schema.Add(schema);
	}
}
