/*
 * Input field kinds, mostly lowercase; text is 0, the default.
 */
namespace Gallerel.Libraries.Models.Generic.AutoFields.Types
{
	public enum FieldType
	{
		text,
		number,
		checkbox,
		repeat,
		textarea,
		codemirror,
		select,
		password,
		NotSet,
		guid,
		checkboxes
	}
}
