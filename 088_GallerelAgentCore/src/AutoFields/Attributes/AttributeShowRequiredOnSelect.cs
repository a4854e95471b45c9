/*
 * Shows and requires a field while a select equals one of up to three values.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeShowRequiredOnSelect : IAttribute
    {
        public AttributeShowRequiredOnSelect(string select, string selectValue)
        {
            this.NgShow = "$data." + select + " == " + selectValue;
            // NgRequired is the same string as NgShow, so the field is required exactly when it is
            // visible, e.g. "$data.type == 2" for both.
            this.NgRequired = NgShow;
        }


        public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2)
        {
            // Extra values are OR-ed, and each one is inserted unquoted, as given.
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
            this.NgRequired = NgShow;
        }

        public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
        {
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
            this.NgRequired = NgShow;
        }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }
    }
}
