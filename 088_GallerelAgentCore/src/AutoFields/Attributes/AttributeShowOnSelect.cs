/*
 * Shows a field while a select matches one of one to three values; each constructor joins the
 * comparisons with ||.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeShowOnSelect : IAttribute
    {
        public AttributeShowOnSelect(string select, string selectValue)
        {
            this.NgShow = "$data." + select + " == " + selectValue;
        }


        public AttributeShowOnSelect(string select, string selectValue1, string selectValue2)
        {
            // The constructor does not quote values, e.g. select "s" with "x" and "y" gives
            // "$data.s == x || $data.s == y".
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
        }

        public AttributeShowOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
        {
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
        }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }
    }
}
