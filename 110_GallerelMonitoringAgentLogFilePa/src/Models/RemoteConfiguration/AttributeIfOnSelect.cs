/*
 * An attribute whose ngShow and ngRequired expressions both test a select field in $data against
 * one, two or three values joined with ||. The field is therefore shown and required only when one
 * of those values is selected.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.RemoteConfiguration
{
    using Newtonsoft.Json;

    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

    public class AttributeIfOnSelect : IAttribute
    {
        public AttributeIfOnSelect(string select, string selectValue)
        {
            // With select "Mode" and value "2" this gives "$data.Mode == 2"; the value is inserted
            // as written, with no quotes added.
            this.NgShow = "$data." + select + " == " + selectValue;
            this.NgRequired = this.NgShow;
        }

        public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
        {
            // Each alternative repeats the full comparison, e.g. "$data.Mode == 2 || $data.Mode ==
            // 3".
            this.NgShow = "$data." + select + " == " + selectValue + " || $data." + select + " == " + selectValue2;
            this.NgRequired = this.NgShow;
        }

        public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
        {
            this.NgShow = "$data." + select + " == " + selectValue + " || $data." + select + " == " + selectValue2 + " || $data." + select + " == " + selectValue3;
            this.NgRequired = this.NgShow;
        }

        [JsonProperty("ngShow")]
        public string NgShow { get; set; }

        [JsonProperty("ngRequired")]
        public string NgRequired { get; set; }
    }
}
