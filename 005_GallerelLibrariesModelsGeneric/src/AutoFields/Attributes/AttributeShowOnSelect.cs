/*
 * Shows a field while a select on $data equals one of up to three values, with the tests joined by
 * ||.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [show="mySelect == selectValue"]
public class AttributeShowOnSelect : IAttribute
{
	public AttributeShowOnSelect(string select, string selectValue)
	{
		NgShow = "$data." + select + " == " + selectValue;
	}

	public AttributeShowOnSelect(string select, string selectValue1, string selectValue2)
	{
		NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
	}

	/// <summary>
	/// E.g. ("t", "a", "b", "c") gives "$data.t == a || $data.t == b || $data.t == c"; the values
	/// go in unquoted.
	/// </summary>
	public AttributeShowOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
	{
		NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
	}

	[JsonProperty("ngShow")]
	public string NgShow { get; set; }
}
