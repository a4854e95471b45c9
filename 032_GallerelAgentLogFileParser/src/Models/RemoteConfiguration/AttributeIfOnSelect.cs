/*
 * Builds a JSON-serialized field attribute that shows a field, and makes it required, only when a
 * select on $data equals one of up to three given values, joined with ||.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Agent.LogFileParser.Models.RemoteConfiguration
{
    /// <summary>
    /// Attribut to show/hide and make required/optional on selected value.
    /// </summary>
    public class AttributeIfOnSelect : IAttribute
    {
        public AttributeIfOnSelect(string select, string selectValue)
        {
            // Values are inserted verbatim, without added quotes; for select "Mode" and value "2"
            // this gives "$data.Mode == 2".
            NgShow = "$data." + select + " == " + selectValue;
            NgRequired = NgShow;
        }

        public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
        {
            NgShow = $"$data.{@select} == {selectValue} || $data.{@select} == {selectValue2}";
            NgRequired = NgShow;
        }

        public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
        {
            NgShow = $"$data.{@select} == {selectValue} || $data.{@select} == {selectValue2} || $data.{@select} == {selectValue3}";
            NgRequired = NgShow;
        }

        [JsonProperty("ngShow")]
        public string NgShow { get; set; }

        [JsonProperty("ngRequired")]
        public string NgRequired { get; set; }
    }
}
