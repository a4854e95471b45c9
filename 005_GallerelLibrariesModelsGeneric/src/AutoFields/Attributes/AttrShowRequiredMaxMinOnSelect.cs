/*
 * Shows a field and makes it required while a select on $data equals one of up to three values.
 * Each constructor joins the equality tests with || and copies the result into NgRequired.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

// [show="mySelect == selectValue", required="mySelect == selectValue"]
public class AttrShowRequiredMaxMinOnSelect : IAttribute
{
	/// <summary>
	/// selectValue is inserted as written, so a text value must carry its own quotes, e.g. ("mode",
	/// "'x'") gives "$data.mode == 'x'".
	/// </summary>
	public AttrShowRequiredMaxMinOnSelect(string select, string selectValue)
	{
		NgShow = "$data." + select + " == " + selectValue;
		NgRequired = NgShow;
	}

	public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2)
	{
		NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
		NgRequired = NgShow;
	}

	public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
	{
		NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
		NgRequired = NgShow;
	}

	[JsonProperty("ngRequired")]
	public string NgRequired { get; set; }

	[JsonProperty("ngShow")]
	public string NgShow { get; set; }

	/// <summary>
	/// No constructor sets NgFocus, Max or Min, so they stay null, 0 and 0 unless assigned.
	/// </summary>
	[JsonProperty("ngFocus")]
	public string NgFocus { get; set; }

	[JsonProperty("max")]
	public long Max { get; set; }

	[JsonProperty("min")]
	public long Min { get; set; }
}
