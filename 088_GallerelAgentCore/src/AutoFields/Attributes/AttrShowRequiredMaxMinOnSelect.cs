/*
 * Shows and requires a field while a select equals one of up to three values; each constructor
 * builds the expression and copies it to NgRequired.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttrShowRequiredMaxMinOnSelect : IAttribute
    {
        public AttrShowRequiredMaxMinOnSelect(string select, string selectValue)
        {
            // Values are pasted in as written, so string options need their own quotes, e.g.
            // select "mode" and value "'a'" give "$data.mode == 'a'".
            this.NgShow = "$data." + select + " == " + selectValue;
            this.NgRequired = NgShow;
        }


        public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2)
        {
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
            this.NgRequired = NgShow;
        }

        public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
        {
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
            this.NgRequired = NgShow;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }

        /// <summary>
        /// No constructor sets Max, Min or NgFocus, so they serialize as 0, 0 and null unless
        /// assigned.
        /// </summary>
        [JsonPropertyName("max")]
        public long Max { get; set; }

        [JsonPropertyName("min")]
        public long Min { get; set; }
    }
}
