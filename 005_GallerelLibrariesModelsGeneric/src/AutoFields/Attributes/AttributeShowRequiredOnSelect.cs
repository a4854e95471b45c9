/*
 * Shows a field and makes it required while a select on $data equals one of up to three values,
 * with the tests joined by ||.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [show="mySelect == selectValue", required="mySelect == selectValue"]
public class AttributeShowRequiredOnSelect : IAttribute
{
	public AttributeShowRequiredOnSelect(string select, string selectValue)
	{
		NgShow = "$data." + select + " == " + selectValue;
		// NgRequired holds the same expression as NgShow, so the same condition drives both; this
		// holds in every constructor.
		NgRequired = NgShow;
	}

	public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2)
	{
		NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
		NgRequired = NgShow;
	}

	public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
	{
		NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
		NgRequired = NgShow;
	}

	[JsonProperty("ngShow")]
	public string NgShow { get; set; }

	[JsonProperty("ngRequired")]
	public string NgRequired { get; set; }
}
