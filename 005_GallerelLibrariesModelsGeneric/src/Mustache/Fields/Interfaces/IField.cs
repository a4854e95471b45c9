/*
 * Field contract with a name, description and type, each a read-write string.
 */
namespace Gallerel.Libraries.Models.Generic.Mustache.Fields.Interfaces
{
	public interface IField
	{
		// https://json-schema.org/understanding-json-schema/basics.html

		string Name { get; set; }
		string Description { get; set; }
		string Type { get; set; }
	}
}
