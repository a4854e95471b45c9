/*
 * Schema entry with lowercase property, type and description names, each a read-write string.
 */
namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces
{
	public interface ISchema
	{
		// https://json-schema.org/understanding-json-schema/basics.html

		string property { get; set; }
		string type { get; set; }
		string description { get; set; }
	}
}
