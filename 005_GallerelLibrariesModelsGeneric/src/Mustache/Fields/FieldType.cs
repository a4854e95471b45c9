/*
 * Field kinds numbered 0 to 7 in order; Object is the default.
 */
namespace Gallerel.Libraries.Models.Generic.Mustache.Fields
{
	public enum FieldType
	{
		Object,
		Bool,
		Int,
		String,
		JSON,
		HiddenField,
		Hidden,
		TEXTBOX
	}
}
