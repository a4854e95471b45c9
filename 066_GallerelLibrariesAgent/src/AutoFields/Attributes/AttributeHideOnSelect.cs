/*
 * Hides a field when a select equals any of one to three values, joining the tests with ||. Values
 * are inserted as written, with no quotes added, so select S and value 'A' yield "$data.S == 'A'".
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttributeHideOnSelect : IAttribute
{
	public AttributeHideOnSelect(string select, string selectValue)
	{
		this.NgHide = "$data." + select + " == " + selectValue;
	}
	public AttributeHideOnSelect(string select, string selectValue1, string selectValue2)
	{
		this.NgHide = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
	}
	public AttributeHideOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
	{
		this.NgHide = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
	}
	[JsonPropertyName("ngHide")]
	public string NgHide { get; set; }
}
