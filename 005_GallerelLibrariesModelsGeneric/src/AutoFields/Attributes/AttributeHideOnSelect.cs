/*
 * Hides a field while a select on $data equals one of up to three values, producing only the
 * ngHide expression.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [hide="mySelect == selectValue"]
public class AttributeHideOnSelect : IAttribute
{
	public AttributeHideOnSelect(string select, string selectValue)
	{
		NgHide = "$data." + select + " == " + selectValue;
	}

	/// <summary>
	/// E.g. ("kind", "1", "2") gives "$data.kind == 1 || $data.kind == 2".
	/// </summary>
	public AttributeHideOnSelect(string select, string selectValue1, string selectValue2)
	{
		NgHide = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
	}

	public AttributeHideOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
	{
		NgHide = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
	}

	[JsonProperty("ngHide")]
	public string NgHide { get; set; }
}
