/*
 * Hides a field while a select equals one of one to three given values, joined with ||.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeHideOnSelect : IAttribute
    {
        public AttributeHideOnSelect(string select, string selectValue)
        {
            this.NgHide = "$data." + select + " == " + selectValue;
        }


        public AttributeHideOnSelect(string select, string selectValue1, string selectValue2)
        {
            // Two values give e.g. "$data.kind == 1 || $data.kind == 2"; the values are inserted
            // as written, without quoting.
            this.NgHide = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
        }

        public AttributeHideOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
        {
            this.NgHide = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
        }

        [JsonPropertyName("ngHide")]
        public string NgHide { get; set; }
    }
}
